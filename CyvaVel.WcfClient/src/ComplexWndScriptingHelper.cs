/*
 * Serves as the script bridge for the page shown in a ComplexWnd's browser: the page calls its
 * public methods with string arguments, and results go back through InvokeScript on the window's
 * mainBrowser. Lookups read cached statuses, patterns, categories, pages and view joins through
 * CacheDataService. Dialogs opened here raise events, and their handlers write the chosen values
 * into the page's "__c"-prefixed fields. ComplexUpdate gathers the page's JSON into one
 * ListItemValuePair with related child-page items and a per-category deletion map. It may pass
 * that through a page event script, then sends it to the item service and closes the window.
 */
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon.DTO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using CyvaVel.Core;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// ComVisible lets the hosted browser's script reach this object's public methods through COM.
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    [ComVisible(true)]
    public class ComplexWndScriptingHelper : BaseScriptingHelper
    {
        /// <summary>
        /// The window this helper serves; every callback writes into its mainBrowser and Close and
        /// Reflesh act on it.
        /// </summary>
        private ComplexWnd mExternalWPF;
        /// <summary>
        /// Page and category ids are copied from the window once, so later changes on the window
        /// are not seen here; firstTime makes only the first pageInit refresh.
        /// </summary>
        public ComplexWndScriptingHelper(ComplexWnd w)
        {
            mExternalWPF = w;
            pageId = w.pageId;
            cateId = w.cateId;
            wb = w.mainBrowser;
            cisf = new CooItemServiceFactory();
            listJoins = new List<CooItemJoinDTO>();
            firstTime = true;
        }

        /// <summary>
        /// Fills a dependent list: statuses of this category whose parentId is the given id, e.g.
        /// id "5" selects children of status 5, sent as JSON ComboBoxPairs (name, ID) to the page's
        /// selectSource with the target name.
        /// </summary>
        public void subSelectList(string name, string id)
        {
            // A non-integer id returns silently, which also keeps the Convert.ToInt32 in the
            // filter below from failing.
            if (!id.IsInt())
            {
                return;
            }
            var subStatus = CacheDataService.listStatus(cateId).Where(x => x.parentId == Convert.ToInt32(id)).ToList();
            var cpairs = subStatus.Select(a => new ComboBoxPairs(a.statusName, a.ID.ToString())).ToList();
            var ccpairs = JsonConvert.SerializeObject(cpairs);
            mExternalWPF.mainBrowser.InvokeScript("selectSource", name, ccpairs);
        }

        /// <summary>
        /// The refresh runs at most once per helper; later calls do nothing.
        /// </summary>
        public void pageInit()
        {
            if (firstTime == true)
            {
                mExternalWPF.Reflesh();
                firstTime = false;
            }
        }

        public void CloseWindow()
        {
            mExternalWPF.Close();
        }
        /// <summary>
        /// Opens the HTML editor for one pattern, seeded with the field's current value; nothing
        /// happens for a non-integer patternId or when this window has category 0.
        /// </summary>
        public void OpenTextarea(string value, string patternId)
        {
            if (!patternId.IsInt())
            {
                return;
            }

            if (cateId == 0)
            {
                return;
            }
            var ipatternId = Convert.ToInt32(patternId);
            // Any page's field: the child pages' fields may be of other categories.
            var pattern = CacheDataService.listPatternDTOs();
            pattern = pattern.Where(x => x.ID == ipatternId).ToList();
            // An unknown pattern ID opens no editor.
            if (pattern.Count > 0)
            {
                var html = new CooHtmlEditor(value, pattern[0]);
                html.contentEvent += che_contentEvent;
                html.ShowDialog();
            }
        }
        /// <summary>
        /// Writes the edited HTML into the field named "__c" plus the pattern ID, e.g. pattern 12
        /// targets "__c12".
        /// </summary>
        private void che_contentEvent(object sender, ContentEventArgs e)
        {
            mExternalWPF.mainBrowser.InvokeScript("setHtmlContent", "__c" + e.Cpat.ID, e.Data);
        }

        /// <summary>
        /// Multi-user picker; the name must be exactly "__c" plus a pattern ID, and the picker is
        /// shown without blocking.
        /// </summary>
        public void selectUsers(string ename)
        {
            if (String.IsNullOrWhiteSpace(ename))
            {
                return;
            }
            // The field is named "__c" plus its pattern ID, as the generated pages name it; child
            // pages' fields may be of other categories.
            var pattern = CacheDataService.listPatternDTOs().Where(x => "__c" + x.ID == ename).ToList();
            if (pattern.Count == 0)
            {
                return;
            }
            var uss = new UserSelection(pattern[0]);
            uss.userEvent += uss_userEvent;
            uss.Show();

        }
        /// <summary>
        /// Single-user picker; the pattern ID is the first digit run in the name, e.g. "__c12"
        /// gives 12.
        /// </summary>
        public void selectSingleUser(string ename)
        {
            if (String.IsNullOrWhiteSpace(ename))
            {
                return;
            }
            if (!Regex.IsMatch(ename, @"\d+"))
            {
                return;
            }
            var pattern = CacheDataService.listPatternDTOs().Where(x => x.ID == Convert.ToInt32(Regex.Match(ename, @"\d+").Value)).ToList();
            if (pattern.Count == 0)
            {
                return;
            }
            var uss = new UserSelection(pattern[0]);
            uss.userEvent += us_userEvent;
            uss.Show();

        }
        /// <summary>
        /// A blank selection becomes the empty Guid string, and a comma-separated list keeps only
        /// its first entry, e.g. "a,b" gives "a", so setVal always gets one value.
        /// </summary>
        private void us_userEvent(object sender, UserEventArgs e)
        {
            var users = e.Users;
            if (string.IsNullOrWhiteSpace(users))
            {
                users = Guid.Empty.ToString();
            }
            if (users.Contains(","))
            {
                users = users.Split(',')[0];
            }
            mExternalWPF.mainBrowser.InvokeScript("setVal", users, "__c" + e.Pat.ID);
        }

        /// <summary>
        /// Unlike the single-user handler, the whole comma-separated list goes to setUsers
        /// unchanged.
        /// </summary>
        private void uss_userEvent(object sender, UserEventArgs e)
        {

            var users = e.Users;
            if (string.IsNullOrWhiteSpace(users))
            {
                users = Guid.Empty.ToString();
            }
            mExternalWPF.mainBrowser.InvokeScript("setUsers", users, "__c" + e.Pat.ID);
        }
        /// <summary>
        /// jsonStr and relatedSTR are arrays of { key, value } where key is "__p" plus a page ID
        /// and value is the page's field pairs; delSTR is a list of pairs whose keys and values
        /// carry page and row IDs as digits.
        /// </summary>
        public void ComplexUpdate(string jsonStr, string relatedSTR, string delSTR)
        {
            var def = new[] { new { key = string.Empty, value = new List<ComboBoxPairs>() } };
            var newjsonitems = JsonConvert.DeserializeAnonymousType(jsonStr, def);

            List<ComboBoxPairs> delpages = JsonConvert.DeserializeObject<List<ComboBoxPairs>>(delSTR);
            var relatedjsonitems = JsonConvert.DeserializeAnonymousType(relatedSTR, def);
            // This page's own fields sit under "__p" plus pageId, e.g. page 7 reads "__p7"; only
            // the first such entry is used.
            var relateList = newjsonitems.Where(x => x.key == "__p" + pageId.ToString()).Select(y => y.value).ToList();

            // Placeholder used when the page sent no own entry, so relatedList is non-null either
            // way.
            var updTmp = new ListItemValuePair();
            updTmp.relatedList = new List<ListItemValuePair>();
            List<ComboBoxPairs> rel = new List<ComboBoxPairs>();
            if (relateList.Count > 0)
            {
                rel = relateList[0];
                updTmp = makeClientItem(relateList[0], cateId);
                // relatedList is set again after makeClientItem so child items can be added to it
                // below.
                updTmp.relatedList = new List<ListItemValuePair>();
            }

            // _sys_rid carries the ID of the record to join to, possibly wrapped in double quotes,
            // e.g. "\"42\"" is read as 42.
            var rid = rel.Where(x => x._Key == @"_sys_rid").ToList();
            if (rid.Count > 0)
            {
                if (!string.IsNullOrWhiteSpace(rid[0]._Value.Trim(new char[] { '"' })))
                {
                    if (Convert.ToInt32(rid[0]._Value.Trim(new char[] { '"' })) > 0)
                    {
                        var cates = CacheDataService.listCategory();
                        // The join entry is added only when this window's own category has a
                        // positive parent. The join category is set to that parent category.
                        var matchCate = cates.Where(x => x.ID == cateId && x.parentId.HasValue && x.parentId > 0).ToList();
                        if (matchCate.Count > 0)
                        {
                            CooItemJoinMultiDTO joinDTO = new CooItemJoinMultiDTO();
                            joinDTO.baseCategoryId = cateId;
                            joinDTO.joinCategoryId = matchCate[0].parentId.Value;
                            joinDTO.joinId = rid[0]._Value.Trim(new char[] { '"' });
                            var itemValue = new ItemValuePair();
                            itemValue.ptyeId = ConstValue.PatternType.Join;
                            itemValue.value = joinDTO;
                            updTmp.list.Add(itemValue);
                        }
                    }
                }
            }
            //remove page

            var page = CacheDataService.listCooPageDTOs();
            var viewjoins = CacheDataService.listViewJoins(cateId);
            // Only direct children of this page can receive deletions or supply related items.
            var subpages = page.Where(x => x.parentId == pageId).ToList();
            var delPageList = new List<KeyValuePair<int, int>>();
            foreach (var del in delpages)
            {
                if (!string.IsNullOrWhiteSpace(del._Value))
                {
                    var tmpList = Regex.Matches(del._Value, @"\d+");
                    for (int i = 0; i < tmpList.Count; i++)
                    {
                        // Each digit run in the value becomes one entry keyed by the first digit
                        // run of the key, e.g. "del_35" with "61,62" gives (35, 61) and (35, 62).
                        delPageList.Add(new KeyValuePair<int, int>(Convert.ToInt32(Regex.Match(del._Key, @"\d+").Value), Convert.ToInt32(tmpList[i].Value)));
                    }
                }
            }
            var delPageDic = new Dictionary<int, int>();
            // Only deletions whose key matches the ID of a direct child page of this page survive,
            // re-keyed by that page's category. The service takes one deleted row per category;
            // the other rows are deleted one by one after it.
            var delRows = subpages.SelectMany(c => delPageList, (c, d) => new { c, d }).Where(a => a.c.ID == a.d.Key).Select(a => new { categoryId = a.c.categoryId, Value = a.d.Value }).ToList();
            // One row per category is kept, the first in order, e.g. rows (category 4, 61) and
            // (category 4, 62) give {4: 61}; the row 62 is deleted afterwards by DeleteItemByID.
            delPageDic = delRows.GroupBy(x => x.categoryId.Value).ToDictionary(g => g.Key, g => g.First().Value);


            //instance pages
            var formPages = viewjoins.SelectMany(c => subpages, (c, d) => new { c, d }).Where(a => a.c.categoryId == cateId && a.c.joinCategoryId == a.d.categoryId
            && (a.d.pageType == ConstValue.PageType.Edit || a.d.pageType == ConstValue.PageType.Create)).Select(a => a.d).ToList();

            // Related pages are child pages joined from this category with nRelation 2 or 4; their
            // rows come from relatedSTR, not jsonStr.
            var relPages = viewjoins.SelectMany(c => subpages, (c, d) => new { c, d }).Where(a => a.c.categoryId == cateId && a.c.joinCategoryId == a.d.categoryId
            && (a.c.nRelation == 2 || a.c.nRelation == 4)).Select(a => a.d).ToList();

            // Edit and Create child pages add one related item from their first "__p" entry, and
            // only when at least one field is non-blank, so an untouched child form adds nothing.
            foreach (var page1 in formPages)
            {
                var vt = newjsonitems.Where(x => x.key == "__p" + page1.ID.ToString()).ToList().Select(y => y.value).ToList();
                var has = false;
                foreach (var de in vt)
                {
                    foreach (var dv in de)
                    {
                        if (!string.IsNullOrWhiteSpace(dv._Value))
                        {
                            has = true;
                            break;
                        }
                    }
                    if (has)
                    {
                        break;
                    }
                }
                if (vt.Count > 0)
                {

                    if (@has)
                    {
                        updTmp.relatedList.Add(makeClientItem(vt[0], page1.categoryId.Value));

                    }
                }
            }

            // Every entry of a related page becomes its own related item, with no check for blank
            // fields.
            foreach (var page1 in relPages)
            {
                var vt = relatedjsonitems.Where(x => x.key == "__p" + page1.ID.ToString()).ToList().Select(y => y.value).ToList();
                foreach (var de in vt)
                {
                    updTmp.relatedList.Add(makeClientItem(de, page1.categoryId.Value));
                }
            }

            // With no own values, no deletions and only empty related items, a message is shown
            // and the method returns without saving or closing the window.
            if (updTmp.list.Count == 0 && delPageDic.Count == 0)
            {
                var has = false;
                foreach (var val in updTmp.relatedList)
                {
                    if (val.list.Count != 0)
                    {
                        has = true;
                        break;
                    }
                }
                if (has == false)
                {
                    System.Windows.MessageBox.Show("空数据");
                    return;
                }
            }

            var javascript = new List<CooPageEventDTO>();
            {
                {
                    // The event script is taken from page events whose page is this page and also
                    // listed among the pages of this category.
                    var cooPages = CacheDataService.listCooPageEvenDTOs();
                    var cooPageFromDb = CacheDataService.listCooPageDTOs(cateId);
                    javascript = cooPages.SelectMany(c => cooPageFromDb, (c, d) => new { c, d }).Where(a => a.c.pageId == a.d.ID && a.d.ID == pageId).Select(a => a.c).ToList();
                }

            }
            {
                {
                    {
                        // When a script exists, only the first is run: updTmp goes out as JSON
                        // with "__currentTime" set first, and the script's JSON result replaces
                        // updTmp.
                        if (javascript.Count > 0)
                        {
                            var inscript = javascript[0].eventSource;
                            var inser = JsonConvert.SerializeObject(updTmp);
                            JsFile.Instance.setSystemParameter("__currentTime", DateTime.Now.ToString());
                            var jremote = JsFile.Instance.InjectMethod(inser, inscript);
                            updTmp = JsonConvert.DeserializeObject<ListItemValuePair>(jremote);
                            // After the JSON round trip, item values are untyped JSON, so Join and
                            // Tag values are turned back into their DTO types; other values stay
                            // as JSON.
                            foreach (var item in updTmp.list)
                            {
                                if (item.ptyeId == ConstValue.PatternType.Join)
                                {
                                    var stritem = item.value.ToString();
                                    item.value = JsonConvert.DeserializeObject<CooItemJoinMultiDTO>(stritem);
                                }
                                if (item.ptyeId == ConstValue.PatternType.Tag)
                                {
                                    var stritem = item.value.ToString();
                                    item.value = JsonConvert.DeserializeObject<CooTagNormalDTO>(stritem);
                                }
                            }
                            foreach (var itemex in updTmp.relatedList)
                            {
                                foreach (var item in itemex.list)
                                {
                                    if (item.ptyeId == ConstValue.PatternType.Join)
                                    {
                                        var stritem = item.value.ToString();
                                        item.value = JsonConvert.DeserializeObject<CooItemJoinMultiDTO>(stritem);
                                    }
                                    if (item.ptyeId == ConstValue.PatternType.Tag)
                                    {
                                        var stritem = item.value.ToString();
                                        item.value = JsonConvert.DeserializeObject<CooTagNormalDTO>(stritem);
                                    }
                                }
                            }
                        }
                        // The service gets the page ID, the assembled item and the
                        // one-row-per-category map; the remaining deleted rows go one at a time,
                        // and every key looked up exists because the map was built from these same
                        // rows.
                        cisf.Instance.UpdateComplexItem(pageId, updTmp, delPageDic);
                        foreach (var d in delRows.Where(x => delPageDic[x.categoryId.Value] != x.Value))
                        {
                            cisf.Instance.DeleteItemByID(d.Value, d.categoryId.Value);
                        }

                        // Success is announced and the window closes only after the service calls
                        // return.
                        System.Windows.MessageBox.Show("已提交!");
                        mExternalWPF.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Unlike pageInit, this refreshes on every call.
        /// </summary>
        public void Reflesh()
        {
            mExternalWPF.Reflesh();
        }

        /// <summary>
        /// Returns true whatever its arguments.
        /// </summary>
        public bool checkDataId(string id, string cateId)
        {
            return true;
        }

        /// <summary>
        /// Returns false for a non-blank, non-integer id or a blank or non-integer cateId,
        /// otherwise true.
        /// </summary>
        public bool checkData(string id, string cateId)
        {
            var ret = true;

            if (!string.IsNullOrWhiteSpace(id) && !id.IsInt())
            {
                return false;
            }
            if (string.IsNullOrWhiteSpace(cateId) || !cateId.IsInt())
            {
                return false;
            }

            var icateId = Convert.ToInt32(cateId);
            var patterns = CacheDataService.listPatternDTOs(icateId);
            var categoryPattern = patterns.Where(x => x.pTypeId == ConstValue.PatternType.Index).ToList();
            if (categoryPattern.Count > 0)
            {
                // As a side effect, when the category has an Index pattern and id is blank, the
                // first join held for that category is dropped from listJoins.
                var pjoin = listJoins.Where(x => x.joinCategoryId == icateId).ToList();
                if (pjoin.Count > 0 && string.IsNullOrWhiteSpace(id))
                {
                    listJoins.Remove(pjoin[0]);
                }
            }
            return ret;
        }
    }
}
