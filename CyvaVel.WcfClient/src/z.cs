/*
 * Provides static helpers that resolve the signed-in user and their roles from cached lists,
 * convert small values, pick one field out of a colon-separated record, and refresh cached server
 * data when its timestamps change. All state is shared through IsolatedCacheManager keys made of
 * the cached "company" id plus a name, such as "7:status" or "7:3:stringSET". checkCacheTime
 * writes those keys from service calls. D reads the per-category dictionaries that checkCacheTime
 * builds and uses the position of a pattern ID among their keys to choose a segment of the record,
 * so D depends on the pattern entries already being cached. CurrentUser feeds CurrentRoles and
 * CurrentRolesDTO, and all three match against the cached "username" value.
 */
namespace CyvaVel.WcfClient
{
    using CyvaVel.WcfClient.ClientCore;
    using CyvaVel.WcfClient.ClientCore.Caching;
    using CyvaVel.WcfClient.ClientCore.Service;
    using CyvaVel.WcfCommon.DTO;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Xml.Linq;
using CyvaVel.WcfCommon.Entities;

    /// <summary>
    /// 縮寫
    /// </summary>
    public static class z
    {
        /// <summary>
        /// 取得目前登入者GUID
        /// </summary>
        /// <returns>GUID</returns>
        public static Guid CurrentUser()
        {
            // The signed-in name is read from the "username" cache key; without that key the
            // method skips the lookup and returns Guid.Empty.
            ICooCacheManager cm = new IsolatedCacheManager();
            if (cm.IsSet("username"))
            {
                string uname = cm.Get<string>("username");
                List<aspnet_UsersDTO> ltUsers = CacheDataService.listUsers();
                // Both sides are lowered before comparing, so "ADMIN" in the cache matches "admin"
                // in the user list; Find returns the first such user, so of two names that differ
                // only by case the earlier one wins.
                if (ltUsers.Any(x => x.UserName.ToLower() == uname.ToLower()))
                {
                    return ltUsers.Find(x => x.UserName.ToLower() == uname.ToLower()).UserId;
                }
            }
            // Guid.Empty stands for "no cached name or no match", and CurrentRoles and
            // CurrentRolesDTO use it unchanged as the user id to filter by.
            return Guid.Empty;
        }

        /// <summary>
        /// Same case-insensitive lookup as CurrentUser but over the cUser list, returning the
        /// matching object; when nothing matches it returns a new cUser rather than null, so
        /// callers always get an object.
        /// </summary>
        public static cUser CurrentcUser()
        {
            ICooCacheManager cm = new IsolatedCacheManager();
            if (cm.IsSet("username"))
            {
                string uname = cm.Get<string>("username");
                List<cUser> ltUsers = CacheDataService.listCusers();
                if (ltUsers.Any(x => x.UserName.ToLower() == uname.ToLower()))
                {
                    return ltUsers.Find(x => x.UserName.ToLower() == uname.ToLower());
                }
            }
            return new cUser();
        }

        /// <summary>
        /// 取得目前登入者Roles
        /// </summary>
        /// <returns>List Role GUID</returns>
        public static List<Guid> CurrentRoles()
        {
            ICooCacheManager cm = new IsolatedCacheManager();
            // Memberships are filtered by the id from CurrentUser, which is Guid.Empty when no
            // signed-in user was found.
            Guid u = CurrentUser();
            var aspnet_UsersInRoles = CacheDataService.listUserInRole();
            var ltUsersInRole = aspnet_UsersInRoles.Where(x => x.UserId == u).ToList();
            // Yields one RoleId per matching membership row in row order; nothing removes repeats,
            // so duplicate rows give duplicate ids.
            var ltRoles = ltUsersInRole.Select(x => x.RoleId).ToList();
            return ltRoles;
        }

        /// <summary>
        /// 取得目前登入者Roles
        /// </summary>
        /// <returns>List Role DTO</returns>
        public static List<CooItemRoleDTO> CurrentRolesDTO()
        {
            ICooCacheManager cm = new IsolatedCacheManager();
            Guid u = CurrentUser();
            var lstar = CacheDataService.listUserInRole();
            var roles = CacheDataService.listRoles();
            var ltUsersInRole = lstar.Where(x => x.UserId == u).ToList();
            // The cross join filtered on equal RoleId acts as an inner join: each membership row
            // yields the role DTO with the same id in membership order, a membership whose role is
            // missing from the role list yields nothing, and repeated membership rows repeat the
            // role.
            var ltRoles = (from c in ltUsersInRole
                           from d in roles
                           select new { c, d }).Where(a => a.c.RoleId == a.d.RoleId).Select(a => a.d).ToList();
            return ltRoles;
        }

        /// <summary>
        /// Extension that strips a leading run of digits and the colon after it, so "12:Title"
        /// becomes "Title"; ^ anchors only at the start, so "12:34:x" becomes "34:x", and text
        /// without such a prefix comes back unchanged. Null, empty or whitespace-only input returns
        /// an empty string.
        /// </summary>
        public static string XHeader(this string s)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                return string.Empty;
            }

            return System.Text.RegularExpressions.Regex.Replace(s, @"^\d+:", "");
        }

        /// <summary>
        /// 空值判斷
        /// </summary>
        /// <param name="c">任何可NULL值</param>
        /// <returns>DBNULL.VALUE</returns>
        public static object N(object c)
        {
            // Only null is replaced by DBNull.Value; empty strings, zero and every other value are
            // returned as they are.
            if (c == null)
            {
                return DBNull.Value;
            }

            return c;
        }

        /// <summary>
        /// 取得cache key (old func)
        /// </summary>
        /// <param name="key">目前member id</param>
        /// <param name="cp">cachepattern</param>
        /// <returns>string of cachekey</returns>
        public static string C(object key, CachePattern cp)
        {
            string ret = string.Empty;
            ICooCacheManager cm = new IsolatedCacheManager();
            switch (cp)
            {
                case CachePattern.User:
                    break;
                case CachePattern.Category:
                    break;

                default:
                    break;
            }

            return ret;
        }

        /// <summary>
        /// 取得cache 樣板設定資料，型態轉換
        /// </summary>
        /// <param name="s">來源字串</param>
        /// <param name="d">型態</param>
        /// <param name="patternId">patternId</param>
        /// <param name="companyId">cpmpanyId</param>
        /// <param name="cateId">cateId</param>
        /// <returns>轉換後OBJ</returns>
        public static object D(string s, dtype d, int patternId, int companyId, int cateId)
        {
            // ret stays null unless a case assigns it, which is what the default branch returns
            // and what boolSET returns when patternId is not among the dictionary's keys.
            object ret = null;
            ICooCacheManager cacheMan = new IsolatedCacheManager();

            Dictionary<int, bool> dicBool;
            string[] strings;
            int i;

            Dictionary<int, int> dicStat;
            string resultStat = string.Empty;
            List<CooStatusDTO> ltStat;
            CooStatusDTO tstat;

            Dictionary<int, string> dicString;
            string resultString = string.Empty;

            Dictionary<int, string> dicWiki;
            string resultWiki = string.Empty;

            Dictionary<int, int> dicAttach;
            string resultAttach = string.Empty;

            Dictionary<int, string> dicUserSET;
            string resultUserSet = string.Empty;

            // Each case follows one scheme: enumerate the cached dictionary stored under
            // "companyId:cateId:xxxSET", count in i the position of patternId among its keys, and
            // use that position as an index into s split on ':'. For keys 5, 9 and 12 with
            // patternId 9 and s "a:b:c", i reaches 1 and the segment is "b". Only the key order
            // matters here; the dictionary values are never read.
            switch (d)
            {
                case dtype.boolSET:
                    dicBool = cacheMan.Get<Dictionary<int, bool>>(companyId + ":" + cateId + ":boolSET");
                    strings = s.Split(':');
                    i = 0;
                    foreach (var b in dicBool)
                    {
                        if (b.Key == patternId)
                        {
                            // The segment text is returned as is, so boolSET yields a string such
                            // as "b", not a bool.
                            ret = strings[i];
                            break;
                        }

                        i++;
                    }

                    break;

                case dtype.statSET:
                    dicStat = cacheMan.Get<Dictionary<int, int>>(companyId + ":" + cateId + ":statSET");
                    strings = s.Split(':');
                    i = 0;
                    resultStat = string.Empty;
                    foreach (var b in dicStat)
                    {
                        if (b.Key == patternId)
                        {
                            resultStat = strings[i];
                            break;
                        }

                        i++;
                    }

                    // The chosen segment is taken as a status ID and looked up in the company's
                    // cached status list, restricted to this category; the matching statusName is
                    // returned, or an empty string when no status matches.
                    ltStat = cacheMan.Get<List<CooStatusDTO>>(companyId + ":status");
                    tstat = ltStat.Find(x => x.categoryId == cateId && x.ID == Convert.ToInt32(resultStat));
                    if (tstat != null)
                    {
                        ret = tstat.statusName;
                    }
                    else
                    {
                        ret = string.Empty;
                    }

                    break;

                case dtype.stringSET:
                    dicString = cacheMan.Get<Dictionary<int, string>>(companyId + ":" + cateId + ":stringSET");
                    strings = s.Split(':');
                    i = 0;
                    resultString = string.Empty;
                    foreach (var b in dicString)
                    {
                        if (b.Key == patternId)
                        {
                            // When patternId's position lies past the last segment, for example
                            // index 3 for "a:b", the result is an empty string. A patternId that
                            // is not a key also leaves the result empty.
                            if (i >= strings.Length)
                            {
                                resultString = string.Empty;
                            }
                            else
                            {
                                resultString = strings[i];
                                break;
                            }
                            resultString = string.Empty;
                            break;
                        }

                        i++;
                    }

                    ret = resultString;

                    break;

                case dtype.wikiSET:
                    dicWiki = cacheMan.Get<Dictionary<int, string>>(companyId + ":" + cateId + ":wikiSET");
                    strings = s.Split(':');
                    i = 0;
                    resultWiki = string.Empty;
                    foreach (var b in dicWiki)
                    {
                        if (b.Key == patternId)
                        {
                            resultWiki = strings[i];
                            break;
                        }

                        i++;
                    }

                    // Colons separate the segments, so a colon inside wiki text is stored as '^'
                    // and restored here; "x^y" becomes "x:y".
                    resultWiki = resultWiki.Replace('^', ':');
                    ret = resultWiki;

                    break;

                case dtype.attachmentSET:
                    dicAttach = cacheMan.Get<Dictionary<int, int>>(companyId + ":" + cateId + ":attachmentSET");
                    strings = s.Split(':');
                    i = 0;
                    resultAttach = string.Empty;
                    foreach (var b in dicAttach)
                    {
                        if (b.Key == patternId)
                        {
                            resultAttach = strings[i];
                            break;
                        }

                        i++;
                    }

                    // The attachment segment is converted to an int, so the caller receives a
                    // boxed int; "42" gives 42.
                    ret = Convert.ToInt32(resultAttach);

                    break;

                case dtype.userSET:
                    // The dictionary is fetched before the empty check, but a null or empty s
                    // returns null without enumerating it.
                    dicUserSET = cacheMan.Get<Dictionary<int, string>>(companyId + ":" + cateId + ":userSET");

                    if (string.IsNullOrEmpty(s))
                    {
                        return null;
                    }

                    strings = s.Split(':');
                    i = 0;
                    resultUserSet = string.Empty;
                    foreach (var b in dicUserSET)
                    {
                        // Enumeration stops once i passes the last segment, so with "a:b" only the
                        // first two keys are compared; a patternId further along leaves the result
                        // empty.
                        if (i > strings.Length - 1)
                        {
                            break;
                        }
                        if (b.Key == patternId)
                        {
                            resultUserSet = strings[i];
                            break;
                        }

                        i++;
                    }

                    ret = resultUserSet;

                    break;

                default:
                    break;
            }

            return ret;
        }

        /// <summary>
        /// 檢查字串是否為數字
        /// </summary>
        /// <param name="value">字串</param>
        /// <returns>是否為數字</returns>
        public static bool IsNumber(string value)
        {
            // Counts the characters that are not digits, and any one of them makes the result
            // false. An empty string has none and returns true. A sign or a decimal point makes
            // the value non-numeric, while Char.IsDigit also accepts Unicode decimal digits beyond
            // 0-9.
            return value.ToCharArray().Where(x => !Char.IsDigit(x)).Count() == 0;
        }

        /// <summary>
        /// 更新快取
        /// </summary>
        /// <param name="lccRemote">遠端快取時間</param>
        public static void checkCacheTime(List<CooCacheTimeDTO> lccRemote)
        {
            // The service factories are created once per call and shared by every case below; bzz
            // is used only for template file downloads.
            ICooCacheManager cm = new IsolatedCacheManager();
            BusinessServiceFactory biz = new BusinessServiceFactory();
            CooFileServiceFactory bzz = new CooFileServiceFactory();
            List<CooCacheTimeDTO> lccLocal = new List<CooCacheTimeDTO>();
            bool bchange = false;
            // Without a cached company id nothing is compared or refreshed, because every key
            // below starts with that id.
            if (!cm.IsSet("company"))
            {
                return;
            }

            int ncompany = cm.Get<int>("company");

            // The remote timestamps last stored live under a key such as "7:cacheTime2"; when it
            // is absent the local list stays empty and every remote entry counts as changed.
            if (cm.IsSet(ncompany + ":cacheTime2"))
            {
                lccLocal = cm.Get<List<CooCacheTimeDTO>>(ncompany + ":cacheTime2");
            }

            foreach (var rcc in lccRemote)
            {
                // An entry is refreshed when its name is unknown locally or its time differs; only
                // equal cacheTime values skip it.
                bool update = true;
                if (lccLocal.Exists(x => x.cacheName == rcc.cacheName))
                {
                    CooCacheTimeDTO f = lccLocal.Find(x => x.cacheName == rcc.cacheName);
                    if (f.cacheTime.Value == rcc.cacheTime.Value)
                    {
                        update = false;
                    }
                }

                string ckey = ncompany.ToString() + ":";
                string d = string.Empty;

                if (update)
                {
                    // bchange is set for every changed entry, including names that match no case
                    // below, so the stored timestamp list is rewritten in that case too.
                    bchange = true;
                    // Each case removes the existing entry under "company:name" if present, then
                    // stores a freshly fetched list from the business service, and each service
                    // call is passed string.Empty.
                    switch (rcc.cacheName)
                    {
                        #region 公司部門
                        case "department":
                            d = ckey + "department";
                            if (cm.IsSet(d))
                            {
                                cm.Remove(d);
                            }

                            List<DepartmentDTO> ltdp = biz.Instance.listDepartment(string.Empty);
                            cm.SetP(d, ltdp);

                            break;
                        #endregion
                        #region 類別樣板
                        case "category":
                            d = ckey + "category";
                            if (cm.IsSet(d))
                            {
                                cm.Remove(d);
                            }

                            List<CooCategoryDTO> ltc = biz.Instance.listCategory(string.Empty);
                            cm.SetP(d, ltc);
                            d = ckey + "categoryAuth";
                            if (cm.IsSet(d))
                            {
                                cm.Remove(d);
                            }

                            List<CooCategoryAuthDTO> ltca = biz.Instance.listCategoryAuth(string.Empty);
                            cm.SetP(d, ltca);

                            // The category name also reloads the categoryAuth and app lists, so
                            // all three are refreshed under one timestamp.
                            d = ckey + "app";
                            if (cm.IsSet(d))
                            {
                                cm.Remove(d);
                            }

                            List<CooAppDTO> ltapps = biz.Instance.listApps(string.Empty);
                            cm.SetP(d, ltapps);

                            break;
                        #endregion
                        #region Pattern
                        case "pattern":
                            d = ckey + "pattern";
                            if (cm.IsSet(d))
                            {
                                cm.Remove(d);
                            }

                            List<CooItemPatternDTO> ltp = biz.Instance.listPattern(string.Empty);
                            cm.SetP(d, ltp);

                            // Besides the full pattern list, six dictionaries are rebuilt for each
                            // distinct category id, one per field kind, and D reads them later;
                            // patterns with a null categoryId form their own group.
                            var tcid = ltp.Select(c => c.categoryId).Distinct();

                            foreach (int? id in tcid)
                            {
                                List<CooItemPatternDTO> tdel = ltp.Where(x => x.categoryId == id && x.pTypeId == ConstValue.PatternType.SmallText).ToList();
                                Dictionary<int, string> dstr = new Dictionary<int, string>();

                                foreach (var d2 in tdel)
                                {
                                    // Keys are the pattern IDs in list order, which gives the
                                    // positions D counts; the values are empty defaults that D
                                    // does not read. Two patterns with the same ID in one category
                                    // would make Add throw.
                                    dstr.Add(d2.ID, string.Empty);
                                }

                                // With company 7 and category 3 the key is "7:3:stringSET"; a null
                                // category id concatenates as nothing, giving "7::stringSET".
                                if (cm.IsSet(ckey + id + ":stringSET"))
                                {
                                    cm.Remove(ckey + id + ":stringSET");
                                }

                                cm.SetP(ckey + id + ":stringSET", dstr);

                                // HTML patterns feed wikiSET, MultiSelect feeds statSET, NamePlus
                                // feeds userSET, CheckBox feeds boolSET and Picture feeds
                                // attachmentSET, each rebuilt with the same remove-then-store step
                                // as stringSET.
                                List<CooItemPatternDTO> tdw = ltp.Where(x => x.categoryId == id && x.pTypeId == ConstValue.PatternType.HTML).ToList();
                                Dictionary<int, string> dwiki = new Dictionary<int, string>();

                                foreach (var d3 in tdw)
                                {
                                    dwiki.Add(d3.ID, string.Empty);
                                }

                                if (cm.IsSet(ckey + id + ":wikiSET"))
                                {
                                    cm.Remove(ckey + id + ":wikiSET");
                                }

                                cm.SetP(ckey + id + ":wikiSET", dwiki);

                                List<CooItemPatternDTO> tsp = ltp.Where(x => x.categoryId == id && x.pTypeId == ConstValue.PatternType.MultiSelect).ToList();
                                Dictionary<int, int> dstat = new Dictionary<int, int>();

                                foreach (var d5 in tsp)
                                {
                                    dstat.Add(d5.ID, 0);
                                }

                                if (cm.IsSet(ckey + id + ":statSET"))
                                {
                                    cm.Remove(ckey + id + ":statSET");
                                }

                                cm.SetP(ckey + id + ":statSET", dstat);

                                //create userSET dic
                                List<CooItemPatternDTO> tus = ltp.Where(x => x.categoryId == id && x.pTypeId == ConstValue.PatternType.NamePlus).ToList();
                                Dictionary<int, string> dus = new Dictionary<int, string>();

                                foreach (var du in tus)
                                {
                                    dus.Add(du.ID, string.Empty);
                                }

                                if (cm.IsSet(ckey + id + ":userSET"))
                                {
                                    cm.Remove(ckey + id + ":userSET");
                                }

                                cm.SetP(ckey + id + ":userSET", dus);

                                //create boolSET
                                List<CooItemPatternDTO> tbool = ltp.Where(x => x.categoryId == id && x.pTypeId == ConstValue.PatternType.CheckBox).ToList();
                                Dictionary<int, bool> dbool = new Dictionary<int, bool>();

                                foreach (var db in tbool)
                                {
                                    dbool.Add(db.ID, false);
                                }

                                if (cm.IsSet(ckey + id + ":boolSET"))
                                {
                                    cm.Remove(ckey + id + ":boolSET");
                                }

                                cm.SetP(ckey + id + ":boolSET", dbool);

                                //create attachmentSET dic
                                List<CooItemPatternDTO> tda = ltp.Where(x => x.categoryId == id && x.pTypeId == ConstValue.PatternType.Picture).ToList();
                                Dictionary<int, int> dda = new Dictionary<int, int>();

                                foreach (var da in tda)
                                {
                                    dda.Add(da.ID, 0);
                                }

                                if (cm.IsSet(ckey + id + ":attachmentSET"))
                                {
                                    cm.Remove(ckey + id + ":attachmentSET");
                                }

                                cm.SetP(ckey + id + ":attachmentSET", dda);
                            }

                            break;
                        #endregion
                        #region Status
                        case "status":
                            d = ckey + "status";
                            if (cm.IsSet(d))
                            {
                                cm.Remove(d);
                            }

                            // D's statSET case resolves status names from this list by category
                            // and ID.
                            List<CooStatusDTO> ltstat = biz.Instance.listStatus(string.Empty);
                            cm.SetP(d, ltstat);
                            break;
                        #endregion
                        #region Column Auth
                        case "columnAuth":
                            d = ckey + "columnAuth";
                            if (cm.IsSet(d))
                            {
                                cm.Remove(d);
                            }

                            List<CooItemColumnAuthDTO> ltcolAuth = biz.Instance.listColumnAuth(string.Empty);
                            cm.SetP(d, ltcolAuth);
                            break;
                        #endregion
                        #region Auth
                        case "Auth":
                            d = ckey + "Auth";
                            if (cm.IsSet(d))
                            {
                                cm.Remove(d);
                            }

                            List<CooItemAuthDTO> ltuser = biz.Instance.listAuth(string.Empty);
                            cm.SetP(d, ltuser);

                            break;
                        #endregion
                        #region 角色
                        // One cache name refreshes both the role DTO list and the user-in-role
                        // rows.
                        case "roles":
                            d = ckey + "roles";
                            if (cm.IsSet(d))
                            {
                                cm.Remove(d);
                            }

                            List<CooItemRoleDTO> ltroles = biz.Instance.listRolesDTO(string.Empty);
                            cm.SetP(d, ltroles);

                            d = ckey + "aspnet_UsersInRoles";
                            if (cm.IsSet(d))
                            {
                                cm.Remove(d);
                            }

                            List<aspnet_UsersInRolesDTO> ltr = biz.Instance.listAspnet_UsersInRoles(string.Empty);
                            cm.SetP(d, ltr);
                            break;
                        #endregion
                        #region View
                        // ViewList reloads three lists together: view lists, view items and view
                        // joins.
                        case "ViewList":
                            d = ckey + "ViewList";
                            if (cm.IsSet(d))
                            {
                                cm.Remove(d);
                            }

                            List<CooViewListDTO> ltvl = biz.Instance.listViewList(string.Empty);
                            cm.SetP(d, ltvl);

                            d = ckey + "ViewItem";
                            if (cm.IsSet(d))
                            {
                                cm.Remove(d);
                            }

                            List<CooViewItemDTO> ltvi = biz.Instance.listViewItem(string.Empty);
                            cm.SetP(d, ltvi);

                            d = ckey + "ViewJoin";
                            if (cm.IsSet(d))
                            {
                                cm.Remove(d);
                            }

                            List<CooViewJoinDTO> ltvj = biz.Instance.listViewJoins(string.Empty);
                            cm.SetP(d, ltvj);
                            break;
                        #endregion
                        #region CooPage
                        case "Page":
                            d = ckey + "Page";
                            if (cm.IsSet(d))
                            {
                                cm.Remove(d);
                            }

                            List<CooPageDTO> ltpa = biz.Instance.listCooPages(string.Empty);
                            cm.SetP(d, ltpa);
                            break;
                        #endregion
                        #region CooPageAuth
                        case "PageAuth":
                            d = ckey + "PageAuth";
                            if (cm.IsSet(d))
                            {
                                cm.Remove(d);
                            }

                            List<CooPageAuthDTO> ltpaut = biz.Instance.listPageAuth(string.Empty);
                            cm.SetP(d, ltpaut);
                            break;
                        #endregion
                        #region CooPageElement
                        case "Element":
                            d = ckey + "Element";
                            if (cm.IsSet(d))
                            {
                                cm.Remove(d);
                            }

                            List<CooPageElementDTO> ltpEle = biz.Instance.listCooPageElements(string.Empty);
                            cm.SetP(d, ltpEle);
                            break;
                        #endregion
                        #region CooPageEvent
                        case "Event":
                            d = ckey + "Event";
                            if (cm.IsSet(d))
                            {
                                cm.Remove(d);
                            }

                            List<CooPageEventDTO> ltpE = biz.Instance.listCooPageEvents(string.Empty);
                            cm.SetP(d, ltpE);
                            break;
                        #endregion
                        #region Users
                        // The Users name refreshes both the aspnet user list and the cUser list,
                        // so they always change together.
                        case "Users":
                            d = ckey + "Users";
                            if (cm.IsSet(d))
                            {
                                cm.Remove(d);
                            }

                            List<aspnet_UsersDTO> ltu = biz.Instance.listUsers(string.Empty);
                            cm.SetP(d, ltu);
                            d = ckey + "cUsers";
                            if (cm.IsSet(d))
                            {
                                cm.Remove(d);
                            }

                            List<cUser> ltcu = biz.Instance.listCusers(string.Empty);
                            cm.SetP(d, ltcu);
                            break;
                        #endregion
                        #region workflow
                        case "WorkFlow":
                            d = ckey + "WorkFlow";
                            if (cm.IsSet(d))
                            {
                                cm.Remove(d);
                            }

                            List<CyvaVelFlowDTO> ltWf = biz.Instance.listCyvaVelFlows(string.Empty);
                            cm.SetP(d, ltWf);

                            break;
                        #endregion
                        #region tag
                        case "Tag":
                            d = ckey + "Tag";
                            if (cm.IsSet(d))
                            {
                                cm.Remove(d);
                            }

                            List<CooTagNormalDTO> lTags = biz.Instance.listTags(string.Empty);
                            cm.SetP(d, lTags);

                            break;
                        #endregion
                        #region tag auth
                        // TagAuth reloads both the tag auth list and the tag auth user-role list.
                        case "TagAuth":
                            d = ckey + "TagAuth";
                            if (cm.IsSet(d))
                            {
                                cm.Remove(d);
                            }

                            List<CooTagAuthDTO> lta1 = biz.Instance.listTagAuth(string.Empty);
                            cm.SetP(d, lta1);

                            d = ckey + "TagAuthUserRole";
                            if (cm.IsSet(d))
                            {
                                cm.Remove(d);
                            }

                            List<CooTagAuthUserRoleDTO> lta2 = biz.Instance.listTagAuthUserRole(string.Empty);
                            cm.SetP(d, lta2);
                            break;
                        #endregion
                        #region Template
                        case "Template":
                            d = ckey + "Template";
                            // The previous template list is kept before it is removed so files can
                            // be compared by ID and checksum; when there was none, every template
                            // is downloaded.
                            List<CooTemplateFileDTO> lLttbkDel = new List<CooTemplateFileDTO>();
                            if (cm.IsSet(d))
                            {
                                lLttbkDel = cm.Get<List<CooTemplateFileDTO>>(d);
                                cm.Remove(d);
                            }

                            List<CooTemplateFileDTO> lLttbk = biz.Instance.listTemplates(string.Empty);
                            cm.SetP(d, lLttbk);

                            // templateDir is made absolute and ends with a separator, so the
                            // prefix test below matches only paths inside this folder and not a
                            // sibling such as "template2".
                            string templateDir = Path.GetFullPath(Environment.CurrentDirectory + "\\template\\");
                            if (!templateDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                            {
                                templateDir += Path.DirectorySeparatorChar;
                            }

                            foreach (var lr in lLttbk)
                            {
                                // A known template is skipped only when no previous entry with the
                                // same ID has a different checkSum; new IDs and changed checksums
                                // lead to a download.
                                if (lLttbkDel.Any(x => x.ID == lr.ID))
                                {
                                    if (!lLttbkDel.Any(x => x.ID == lr.ID && x.checkSum != lr.checkSum))
                                    {
                                        continue;
                                    }
                                }
                                // Filenames may include subfolders; the combined path is
                                // normalized, and one that resolves outside templateDir, for
                                // example through "..\", is skipped without a download.
                                string path = Path.GetFullPath(templateDir + lr.filename);
                                if (!path.StartsWith(templateDir, StringComparison.OrdinalIgnoreCase))
                                {
                                    continue;
                                }
                                Stream sdow = bzz.Instance.GetTemplateFile(lr.filename);
                                string foldername = Path.GetDirectoryName(path);
                                // Subfolders named in the filename are created before the file is
                                // written.
                                if (!System.IO.Directory.Exists(foldername))
                                {
                                    System.IO.Directory.CreateDirectory(foldername);
                                }
                                // FileMode.Create replaces any existing file at the path with the
                                // downloaded content.
                                using (FileStream fs = new FileStream(path, FileMode.Create))
                                {
                                    sdow.CopyTo(fs);
                                }

                                sdow.Close();
                            }
                            break;
                        #endregion
                        // Cache names not listed above refresh nothing.
                        default:
                            break;
                    }
                }
            }

            // The stored timestamps are replaced by the whole remote list rather than merged, so
            // local names missing from the remote list are dropped; when nothing changed, the old
            // list stays in place.
            if (bchange)
            {
                //刷新local CacheTime
                if (cm.IsSet(ncompany + ":cacheTime2"))
                {
                    cm.Remove(ncompany + ":cacheTime2");
                }

                cm.SetP(ncompany + ":cacheTime2", lccRemote);
            }
        }
    }
}
