/*
 * Serves the client's design-time lists from one store: categories, view items, views, page
 * elements and events, item patterns, apps, statuses, workflows and access rules, plus the current
 * company. Each whole-list method calls idCM.GetP with a key made of a company id and a suffix,
 * and passes a lambda that fetches the full list from bsf.Instance. The overloads that take an id
 * filter that whole list in memory and keep its order. listCategory, CategoryName and
 * readablePatterns also use GetCurrentRoles to keep only what the user's roles are allowed to see.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfClient.ClientCore.Caching;
using CyvaVel.WcfClient.ClientCore.Service;

namespace CyvaVel.WcfClient.ClientCore
{
    /// <summary>
    /// 缓存数据服务 封装了后台数据获取方法，统一从缓存中获取后台数据。
    /// </summary>
    public static partial class CacheDataService
    {
        /// <summary>
        /// 返回当前缓存中的根据用户名称
        /// </summary>
        /// <param name="g">用户guid</param>
        /// <returns>用户名称</returns>
        public static string UserName(Guid? g)
        {
            // A null guid gives an empty string rather than an error, and so does a guid that
            // matches no user.
            if (!(g.HasValue))
                return "";
            var lu = listUsers();
            var r = lu.Find(x => x.UserId == g);
            return r != null ? r.xingming : "";
        }

        /// <summary>
        /// 返回当前缓存中的根据分类权限
        /// </summary>
        /// <returns>分类权限集</returns>
        public static List<CooCategoryAuthDTO> listCategoryAuth()
        {
            // The new list only holds a value until GetP's result replaces it; the lambda assigns
            // the fetched list to the same variable before returning it.
            var listc = new List<CooCategoryAuthDTO>();
            listc= idCM.GetP<List<CooCategoryAuthDTO>>(companyId+":categoryAuth", () =>
                        {
                            listc = bsf.Instance.listCategoryAuth(string.Empty);
                            return listc;
                        }
                        );
            return listc;
        }

        /// <summary>
        /// 返回当前缓存中的所有分类
        /// </summary>
        /// <returns>没有筛选的分类</returns>
        public static List<CooCategoryDTO> listRawCategory()
        {
            // Uses the same ":category" key as listCategory, so both methods read the same stored
            // list and apply their filters afterwards.
            var listc = new List<CooCategoryDTO>();
                     listc= idCM.GetP<List<CooCategoryDTO>>(companyId+":category", () =>
                        {
                            listc = bsf.Instance.listCategory(string.Empty);
                            return listc;
                        }
                        );

                    // Only categories whose status is true are kept, so disabled categories never
                    // reach callers even in this unrestricted list.
                    listc = listc.Where(x => x.status == true).ToList();
            return listc;
        }
        /// <summary>
        /// 返回当前缓存中的所有分类
        /// </summary>
        /// <returns>当前登录用户的分类权限限制过的分类</returns>
        public static List<CooCategoryDTO> listCategory()
        {
            var listc = new List<CooCategoryDTO>();
            listc= idCM.GetP<List<CooCategoryDTO>>(companyId+":category", () =>
                               {
                                   listc = bsf.Instance.listCategory(string.Empty);
                                   return listc;
                               });
            // Disabled categories are dropped before the role check, so a category the user is
            // allowed to see but that is disabled is still excluded.
            listc = listc.Where(x => x.status == true).ToList();
            var roles = GetCurrentRoles(); //筛选符合权限的列表
            var roleIds = roles.Select(x => x.RoleId).ToList();
            var listAuth = listCategoryAuth();

            // Collects the category ids granted to any of the user's roles; Distinct removes
            // repeats from several roles. For example, auth rows (R1, 3), (R2, 5) and (R1, 3) with
            // roles {R1} give idsel {3}.
            var idsel = (from y in listAuth where roleIds.Contains(y.roleId.Value) select y.categoryId.Value).Distinct().ToList();
            // Keeps the active categories whose ID is in idsel, in their stored order. With no
            // roles, or no matching auth rows, the result is empty.
            var r1 = (from x in listc where idsel.Contains(x.ID) select x).ToList();
            return r1;
        }

        /// <summary>
        /// 返回当前缓存中的根据分类ID
        /// </summary>
        /// <param name="cateId">分类id</param>
        /// <returns>分类名</returns>
        public static string CategoryName(int? cateId)
        {
            // A null id and an id that matches nothing both give "unknown", so callers always get
            // a displayable string.
            if (!(cateId.HasValue))
                return "unknown";
            // The lookup uses the permission-filtered list, so a disabled category or one the user
            // has no rights to also resolves to "unknown".
            var listc = listCategory();
            var r = listc.Find(x => x.ID == cateId);
            return r != null ? r.categoryName : "unknown";
        }

        /// <summary>
        /// 返回当前缓存中的视图字段
        /// </summary>
        /// <returns>视图字段集</returns>
        public static List<CooViewItemDTO> listViewItems()
        {
            var list = new List<CooViewItemDTO>();
            list = idCM.GetP<List<CooViewItemDTO>>(companyId + ":ViewItem", () =>
                {
                    list = bsf.Instance.listViewItem(string.Empty);
                    return list;
                });
            return list;
        }

        /// <summary>
        /// 返回当前分类的所有视图字段
        /// </summary>
        /// <param name="cateId">分类Id</param>
        /// <returns>本分类的视图字段</returns>
        public static List<CooViewItemDTO> listViewItems(int cateId)
        {
            var listc = listViewItems();
            // Filters the full view-item list by categoryId. An id with no items gives an empty
            // list, not null.
            return listc.Where(x => x.categoryId == cateId).ToList<CooViewItemDTO>();
        }

        /// <summary>
        /// 返回当前缓存中的视图
        /// </summary>
        /// <returns>所有视图</returns>
        public static List<CooViewListDTO> ListViews()
        {
            var list = new List<CooViewListDTO>();
            list = idCM.GetP<List<CooViewListDTO>>(companyId + ":ViewList", () =>
            {
                list = bsf.Instance.listViewList(string.Empty);
                return list;
            });
            return list;
        }

        /// <summary>
        /// 返回本分类的视图
        /// </summary>
        /// <param name="cateId">分类的Id</param>
        /// <returns>本分类的视图</returns>
        public static List<CooViewListDTO> ListViews(int cateId)
        {
            var listc = ListViews();
            // Filtering happens in memory on the list returned by the parameterless ListViews.
            return listc.Where(x => x.categoryId == cateId).ToList<CooViewListDTO>();
        }

        /// <summary>
        /// 返回所有页面元素
        /// </summary>
        /// <returns>所有页面元素</returns>
        public static List<CooPageElementDTO> listCooPageElementDTOs()
        {
            var lcpe = new List<CooPageElementDTO>();
            lcpe = idCM.GetP<List<CooPageElementDTO>>(companyId + ":Element", () =>
            {
                lcpe = bsf.Instance.listCooPageElements(string.Empty);
                return lcpe;
            });
            return lcpe;
        }
        /// <summary>
        /// 返回本分类的页面元素
        /// </summary>
        /// <param name="cateId">本分类的Id</param>
        /// <returns>本分类的页面元素</returns>
        public static List<CooPageElementDTO> listCooPageElementDTOs(int cateId)
        {
            var listc = listCooPageElementDTOs();
            // Keeps the page elements whose categoryId equals cateId, in their stored order.
            return listc.Where(x=>x.categoryId==cateId).ToList<CooPageElementDTO>();
        }

        /// <summary>
        /// 返回所有页面事件
        /// </summary>
        /// <returns>所有页面事件</returns>
        public static List<CooPageEventDTO> listCooPageEvenDTOs()
        {
            var lcpn = new List<CooPageEventDTO>();
            lcpn = idCM.GetP<List<CooPageEventDTO>>(companyId + ":Event", () =>
            {
                lcpn = bsf.Instance.listCooPageEvents(string.Empty);
                return lcpn;
            });
            return lcpn;
        }
        /// <summary>
        /// 返回本页面的事件
        /// </summary>
        /// <param name="pageId">页面的Id</param>
        /// <returns>本页面的事件</returns>
        public static List<CooPageEventDTO> listCooPageEvenDTOs(int pageId)
        {
            var listn = listCooPageEvenDTOs();
            // Filters events by pageId rather than by category, unlike the other filtering
            // overloads.
            return listn.Where(x => x.pageId == pageId).ToList<CooPageEventDTO>();
        }


        /// <summary>
        /// 返回一个公司
        /// </summary>
        /// <returns>本公司的描述</returns>
        public static CompanyDTO GetCurrentAdmin()
        {
            CompanyDTO cd;
            // The key here is built from Idcompany() instead of the companyId field that the list
            // methods use.
            var id = Idcompany();
             cd = idCM.GetP<CompanyDTO>(id+":currentCompanyGuid", () =>
            {
                cd = bsf.Instance.GetCurrentCompany();
                return cd;
            });
            return cd;
        }

        /// <summary>
        /// 返回所有字段格式
        /// </summary>
        /// <returns>字段格式集</returns>
        public static List<CooItemPatternDTO> listPatternDTOs()
        {
            var lcpD = new List<CooItemPatternDTO>();
            lcpD = idCM.GetP<List<CooItemPatternDTO>>(companyId + ":pattern", () =>
            {
                lcpD = bsf.Instance.listPattern(string.Empty);
                return lcpD;
            });
            // Both false and null count as enabled, so only patterns explicitly marked disabled
            // are removed.
            lcpD = lcpD.Where(x => x.disabled == false || x.disabled == null).ToList(); //就算没被用到可以删除，如果用到了设置为禁用
            return lcpD;
        }
        /// <summary>
        /// 返回本分类的字段格式集
        /// </summary>
        /// <param name="cateId">本分类Id</param>
        /// <returns>本分类的字段格式集</returns>
        public static List<CooItemPatternDTO> listPatternDTOs(int cateId)
        {
            var listc = listPatternDTOs();
            // Builds on the already-filtered pattern list, so disabled patterns are excluded for
            // every category.
            return listc.Where(x => x.categoryId == cateId).ToList<CooItemPatternDTO>();
        }

        /// <summary>
        /// 返回所有CooApp列表
        /// </summary>
        /// <returns>所有CooApp列表</returns>
        public static List<CooAppDTO> listAppDTOs()
        {
            var lcsD = new List<CooAppDTO>();
            lcsD = idCM.GetP<List<CooAppDTO>>(companyId + ":app", () =>
            {
                lcsD = bsf.Instance.listApps(string.Empty);
                return lcsD;
            });
            return lcsD;
        }

        /// <summary>
        /// 返回所有状态类别
        /// </summary>
        /// <returns>状态类别</returns>
        public static List<CooStatusDTO> listStatus()
        {
            var lcsD = new List<CooStatusDTO>();
            // The lambda fetches every status for the company; the two StatusName overloads and
            // the category overload all read this list.
            lcsD = idCM.GetP<List<CooStatusDTO>>(companyId + ":status", () =>
            {
                lcsD = bsf.Instance.listStatus(string.Empty);
                return lcsD;
            });
            return lcsD;
        }

        /// <summary>
        /// 返回本分类的状态类别
        /// </summary>
        /// <param name="cateId">本分类的Id</param>
        /// <returns>本分类的状态类别</returns>
        public static List<CooStatusDTO> listStatus(int cateId)
        {
            var listc = listStatus();
            return listc.Where(x => x.categoryId == cateId).ToList<CooStatusDTO>();
        }

        /// <summary>
        /// 返回当前缓存中的根据分类状态Id
        /// </summary>
        /// <param name="statusId">状态类别id</param>
        /// <param name="cateId">分类ID</param>
        /// <returns>状态类名</returns>
        public static string StatusName(int statusId, int cateId)
        {
            var listc = listStatus();
            // Matches on both category and status id; if several rows match, the first one in list
            // order supplies the name.
            var r = (from x in listc where (x.categoryId == cateId && x.ID == statusId) select x).ToList();
            // The miss value is "unknown" here, while the single-argument overload returns an
            // empty string.
            return r.Count > 0 ? r[0].statusName : "unknown";
        }
        /// <summary>
        /// 返回当前缓存中的根据分类状态Id
        /// </summary>
        /// <param name="statusId">状态类别Id</param>
        /// <returns>状态类名</returns>
        public static string StatusName(int statusId)
        {
            var listc = listStatus();
            // Ignores category, so when status ids repeat across categories the first match in
            // list order wins.
            var r = (from x in listc where (x.ID == statusId) select x).ToList();
            return r.Count > 0 ? r[0].statusName : "";
        }

        /// <summary>
        /// 返回该分类中当前用户有权限访问的字段格式集
        /// </summary>
        /// <param name="cateId">分类Id</param>
        /// <returns>字段格式集</returns>
        public static List<CooItemPatternDTO> readablePatterns(int cateId)
        {
            var lcp = new List<CooItemPatternDTO>();  //结果集
            // Starts from this category's enabled patterns; a pattern id granted by a rule but
            // missing here, for example because it is disabled, is skipped below.
            var lSP = listPatternDTOs(cateId);
            var lcv = listViewItems(cateId);
            var lCA = listColumnAuth(cateId);
            var roles = GetCurrentRoles(); //筛选符合权限的列表
            // A column rule counts only if its roleId equals one of the user's roles and
            // isReadable is true. Rules for other roles and non-readable rules are ignored.
            var patternIds = (from c in lCA
                              join r in roles on c.roleId equals r.RoleId
                              where c.isReadable == true
                              select new { patternId = c.patternId }).ToList();
            // Anonymous types compare by their property values, so Distinct collapses repeated
            // patternIds. For example, grants {7, 7, 2} become {7, 2}.
            patternIds = patternIds.Distinct().ToList();
            foreach (var pi in patternIds)
            {
                // Takes the first pattern with the granted id from the category list, so each
                // granted id adds at most one pattern.
                var sp = lSP.Where(x => x.ID == pi.patternId).ToList();
                if (sp.Count > 0)
                {
                    lcp.Add(sp[0]);
                }
            }
            // Ordering by ID makes the result independent of role and rule order. Grants {7, 2}
            // come back as patterns 2 then 7.
            lcp = lcp.OrderBy(x => x.ID).ToList();
            return lcp;
        }

        /// <summary>
        /// 返回当前缓存中的工作流
        /// </summary>
        /// <returns>工作流集</returns>
        public static List<CyvaVelFlowDTO> listWorkFlow()
        {
            var lcwfD = new List<CyvaVelFlowDTO>();
            lcwfD = idCM.GetP<List<CyvaVelFlowDTO>>(companyId + ":WorkFlow", () =>
            {
                lcwfD = bsf.Instance.listCyvaVelFlows(string.Empty);
                return lcwfD;
            });
            return lcwfD;
        }

        /// <summary>
        /// 返回本分类的工作流集
        /// </summary>
        /// <param name="cateId">本分类的Id</param>
        /// <returns>本分类的工作流集</returns>
        public static List<CyvaVelFlowDTO> listWorkFlow(int cateId)
        {
            var listc = listWorkFlow();
            // An unknown cateId yields an empty list.
            return listc.Where(x => x.categoryId == cateId).ToList<CyvaVelFlowDTO>();
        }

        /// <summary>
        /// 返回当前缓存中的字段访问权限
        /// </summary>
        /// <returns>字段访问权限</returns>
        public static List<CooItemColumnAuthDTO> listColumnAuth()
        {
            var list = new List<CooItemColumnAuthDTO>();
            // The lambda fetches column rules for all categories; the filtering overload and
            // readablePatterns narrow them afterwards.
            list = idCM.GetP<List<CooItemColumnAuthDTO>>(companyId + ":columnAuth", () =>
            {
                list = bsf.Instance.listColumnAuth(string.Empty);
                return list;
            });
            return list;
        }

        /// <summary>
        /// 返回本分类当前缓存中的字段访问权限
        /// </summary>
        /// <param name="cateId">分类id</param>
        /// <returns>字段访问权限</returns>
        public static List<CooItemColumnAuthDTO> listColumnAuth(int cateId)
        {
            var listc = listColumnAuth();
            // Filters the column rules to one category before readablePatterns joins them with the
            // user's roles.
            return listc.Where(x => x.categoryId == cateId).ToList<CooItemColumnAuthDTO>();
        }

        /// <summary>
        /// 返回当前缓存中的条目访问权限
        /// </summary>
        /// <returns>条目访问权限</returns>
        public static List<CooItemAuthDTO> listAuth()
        {
            var list = new List<CooItemAuthDTO>();
            // Returns every item access rule for the company, with no role or category filter
            // applied.
            list = idCM.GetP<List<CooItemAuthDTO>>(companyId + ":Auth", () =>
            {
                list = bsf.Instance.listAuth(string.Empty);
                return list;
            }
                        );
            return list;
        }


    }
}
