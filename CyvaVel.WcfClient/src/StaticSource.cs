/*
 * Turns lookup data into lists of label/value pairs. Each static method does one of three things:
 * returns a fixed list written in the code, asks a fresh BusinessServiceFactory's Instance for
 * records with an empty string argument, or reads records from CacheDataService. Each record's
 * name and ID then become a ComboBoxPairsInt (integer value) or a ComboBoxPairs (string value).
 * The methods keep no state and share nothing, so they can be called in any order, and each call
 * builds a new list. Methods taking cateId return an empty list when it is zero or negative;
 * CooViewData.getViews, by contrast, uses pageId only to narrow its result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// Groups the general lookups; the classes after it hold the lookups for statuses, views, pages
    /// and controls.
    /// </summary>
    public class StaticSource
    {
        /// <summary>
        /// Pairs every app's pName with its ID, unfiltered, so the contents and order are whatever
        /// listApps returns for an empty argument.
        /// </summary>
        public static List<ComboBoxPairsInt> getApps()
        {
            var bs = new BusinessServiceFactory();

            var apps = bs.Instance.listApps(string.Empty);
            List<ComboBoxPairsInt> list = new List<ComboBoxPairsInt>();
            list = apps.Select(c => new ComboBoxPairsInt(c.pName, c.ID)).ToList();

            return list;
        }

        /// <summary>
        /// Three fixed entries valued 1 to 3; anything stored from this list keeps the number, not
        /// the position.
        /// </summary>
        public static List<ComboBoxPairsInt> getEventTypes()
        {
            return new List<ComboBoxPairsInt>() 
            {
               new ComboBoxPairsInt("加载",1),
               new ComboBoxPairsInt("提交",2),
               new ComboBoxPairsInt("自定义",3)
            };
        }

        /// <summary>
        /// Relation kinds valued 1 to 4, in the order 1:1, 1:N, N:1, N:M.
        /// </summary>
        public static List<ComboBoxPairsInt> getRelations()
        {
            return new List<ComboBoxPairsInt>() 
            {
               new ComboBoxPairsInt("1:1",1),
               new ComboBoxPairsInt("1:N",2),
               new ComboBoxPairsInt("N:1",3),
               new ComboBoxPairsInt("N:M",4)
            };
        }

        /// <summary>
        /// UserId becomes the string value through ToString, so a selection must be compared
        /// against that string form rather than the original id.
        /// </summary>
        public static List<ComboBoxPairs> getUsers()
        {
            var list = CacheDataService.listUsers();

            List<ComboBoxPairs> users = new List<ComboBoxPairs>();
            foreach (var item in list)
            {
                ComboBoxPairs p = new ComboBoxPairs(item.xingming, item.UserId.ToString());
                users.Add(p);
            }

            return users;
        }

        /// <summary>
        /// Same shape as getApps, built with a loop instead of a projection: departmentName is the
        /// label and ID the integer value.
        /// </summary>
        public static List<ComboBoxPairsInt> getDepartments()
        {
            var bs = new BusinessServiceFactory();

            var departments = bs.Instance.listDepartment(string.Empty);
            List<ComboBoxPairsInt> list = new List<ComboBoxPairsInt>();

            foreach (var item in departments)
            {
                ComboBoxPairsInt p = new ComboBoxPairsInt(item.departmentName, item.ID);
                list.Add(p);
            }

            return list;
        }

        /// <summary>
        /// The first entry has value 0 and serves as the unselected choice. The values skip 8, 9,
        /// 14 and 15, so position is not the value: the ninth entry, at index 8, carries 10.
        /// </summary>
        public static List<ComboBoxPairsInt> getPatterns()
        {
            return new List<ComboBoxPairsInt>() 
            {
               new ComboBoxPairsInt("请选择类别",0),
               new ComboBoxPairsInt("布尔型（是/否)",1),
               new ComboBoxPairsInt("枚举型（状态）",2),
               new ComboBoxPairsInt("整数型",3),
               new ComboBoxPairsInt("小数型",4),
               new ComboBoxPairsInt("字符串",5),
               new ComboBoxPairsInt("日期",6),
               new ComboBoxPairsInt("文本(长字符串）",7),
               new ComboBoxPairsInt("多个非图片附件",10),
               new ComboBoxPairsInt("图片附件",11),
               new ComboBoxPairsInt("用户权限列",12),
               new ComboBoxPairsInt("应用状态列",13),
               new ComboBoxPairsInt("ID",16),
               new ComboBoxPairsInt("标签",17),
               new ComboBoxPairsInt("继承列",18),
               new ComboBoxPairsInt("多用户列(参与人模型)",19),
               new ComboBoxPairsInt("多状态列",20) ,    
               new ComboBoxPairsInt("权限公开",21)
            };
        }

        /// <summary>
        /// Returns the tag permissions of one category; when cateId is 0 or below, the cache is not
        /// read and the list stays empty.
        /// </summary>
        public static List<ComboBoxPairsInt> getTagAuths(int cateId)
        {
            List<ComboBoxPairsInt> lst = new List<ComboBoxPairsInt>();

            if (cateId > 0)
            {
                var tagAuths = CacheDataService.listTagAuth(cateId);
                foreach (var item in tagAuths)
                {
                    ComboBoxPairsInt p = new ComboBoxPairsInt(item.tagName, item.ID);
                    lst.Add(p);
                }
            }

            return lst;
        }

        /// <summary>
        /// Builds one mixed list from three sources in a fixed order: all cached roles, then all
        /// cached users with a "(*)" suffix, then the category's NamePlus patterns with a "(**)"
        /// suffix. The suffixes are the only sign in the labels of which kind an entry is, while
        /// each value is a plain id from its own source. Only the pattern part actually depends on
        /// cateId, yet roles and users are also left out when cateId is 0 or less.
        /// </summary>
        public static List<ComboBoxPairs> getUserRoles(int cateId)
        {
            List<ComboBoxPairs> l = new List<ComboBoxPairs>();

            if (cateId > 0)
            {
                var roles = CacheDataService.listRoles();
                foreach (var item in roles)
                {
                    // The value is RoleId's string form as is; getRoles lowercases the same value.
                    ComboBoxPairs p = new ComboBoxPairs(z.XHeader(item.RoleName), item.RoleId.ToString());
                    l.Add(p);
                }

                //user,选申请人，审核人
                var users = CacheDataService.listUsers();
                foreach (var item in users)
                {
                    ComboBoxPairs p = new ComboBoxPairs(item.xingming + "(*)", item.UserId.ToString());
                    l.Add(p);
                }

                //权限列,#可以表达任何属性类：，部门，
                var patterns = CacheDataService.listPatternDTOs(cateId);
                // Of the category's patterns, keeps only those of type NamePlus.
                patterns = patterns.Where(x => x.pTypeId == ConstValue.PatternType.NamePlus).ToList();
                foreach (var item in patterns)
                {
                    ComboBoxPairs p = new ComboBoxPairs(item.pName + "(**)", item.ID.ToString());
                    l.Add(p);
                }
            }
            return l;
        }

        /// <summary>
        /// Reads categories from the cache with no status filter and no leading placeholder, unlike
        /// getCategories.
        /// </summary>
        public static List<ComboBoxPairs> getRawCategories()
        {
            var categories = CacheDataService.listRawCategory();
            List<ComboBoxPairs> list = new List<ComboBoxPairs>();
            foreach (var item in categories)
            {
                ComboBoxPairs p = new ComboBoxPairs(item.categoryName, item.ID.ToString());
                list.Add(p);
            }

            return list;
        }

        /// <summary>
        /// Fetches categories from the service, keeps only those whose status is true, and puts a
        /// "0" pair first so the default choice sits at index 0 ahead of the real categories.
        /// </summary>
        public static List<ComboBoxPairs> getCategories()
        {
            var bs = new BusinessServiceFactory();

            var categories = bs.Instance.listCategory(string.Empty);
            categories = categories.Where(x => x.status == true).ToList();
            List<ComboBoxPairs> list = new List<ComboBoxPairs>();
            list.Add(new ComboBoxPairs("请选择分类", "0"));
            foreach (var item in categories)
            {
                ComboBoxPairs p = new ComboBoxPairs(item.categoryName, item.ID.ToString());
                list.Add(p);
            }

            return list;
        }

        /// <summary>
        /// The value is RoleId's string form lowercased, so stored values matched against it need
        /// the same casing.
        /// </summary>
        public static List<ComboBoxPairs> getRoles()
        {
            var roles = CacheDataService.listRoles();
            List<ComboBoxPairs> list = new List<ComboBoxPairs>();
            foreach(var item in roles)
            {
                ComboBoxPairs p = new ComboBoxPairs(z.XHeader(item.RoleName), item.RoleId.ToString().ToLower());
                list.Add(p);
            }

            return list;
        }

        /// <summary>
        /// Lists the statuses of a category's workflow. It finds the category's MultiSelectWord
        /// patterns and keeps only the cached statuses whose patternId equals the first one's ID.
        /// The list is empty when no such pattern exists or cateId is not positive.
        /// </summary>
        public static List<ComboBoxPairsInt> getWorkFlow(int cateId)
        {
            List<ComboBoxPairsInt> lst = new List<ComboBoxPairsInt>();

            if (cateId > 0)
            {
                var patterns = CacheDataService.listPatternDTOs(cateId);
                patterns = patterns.Where(x => x.pTypeId == ConstValue.PatternType.MultiSelectWord).ToList();

                //默认一个应用只有一个状态轴
                if (patterns.Count > 0)
                {
                    var statusData = CacheDataService.listStatus(cateId);
                    // Statuses tied to a second MultiSelectWord pattern of the same category are
                    // dropped here.
                    statusData = statusData.Where(x => x.patternId == patterns[0].ID).ToList();
                    foreach (var item in statusData)
                    {
                        ComboBoxPairsInt p = new ComboBoxPairsInt(item.statusName, item.ID);
                        lst.Add(p);
                    }
                }
            }
            return lst;
        }
    }
    public class CooStatusData
    {
        /// <summary>
        /// Lists the category's patterns of the four types MultiSelect, MultiSelectWord, NamePlus
        /// and MultiUser, pairing pName with ID; a cateId of 0 or below gives an empty list.
        /// </summary>
        public static List<ComboBoxPairsInt> getStatusData(int cateId)
        {
            List<ComboBoxPairsInt> lst = new List<ComboBoxPairsInt>();

            if (cateId > 0)
            {
                var patterns = CacheDataService.listPatternDTOs(cateId);
                patterns = patterns.Where(x => x.pTypeId == ConstValue.PatternType.MultiSelect
                                   || x.pTypeId == ConstValue.PatternType.MultiSelectWord
                                   || x.pTypeId == ConstValue.PatternType.NamePlus
                                   || x.pTypeId == ConstValue.PatternType.MultiUser).ToList();

                foreach (var item in patterns)
                {
                    ComboBoxPairsInt p = new ComboBoxPairsInt(item.pName, item.ID);
                    lst.Add(p);
                }
            }
            return lst;
        }
    }

    public class CooViewData
    {
        /// <summary>
        /// A pageId of 0 or below skips the filter and returns every cached view, while a positive
        /// pageId keeps only the views of that page; panelName is the label.
        /// </summary>
        public static List<ComboBoxPairsInt> getViews(int pageId)
        {
            List<ComboBoxPairsInt> lst = new List<ComboBoxPairsInt>();
            var views = CacheDataService.ListViews();

            if (pageId > 0)
            {
                views = views.Where(x => x.pageId == pageId).ToList();
            }

            foreach (var item in views)
            {
                ComboBoxPairsInt p = new ComboBoxPairsInt(item.panelName, item.ID);
                lst.Add(p);
            }

            return lst;
        }
    }

    public class CooPageType
    {
        public static List<ComboBoxPairsInt> getParentPages()
        {
            //上级菜单可选类型，排除只有编辑类型的页面不能出现在上级菜单里
            List<int> allowedTypes = new List<int>();
            // Every allowed id here (6, 10, 14, 16, 99, 100, 101) is also a value listed by
            // getPageTypes.
            allowedTypes.Add(6);
            allowedTypes.Add(10);
            allowedTypes.Add(14);
            allowedTypes.Add(16);
            allowedTypes.Add(99);
            allowedTypes.Add(100);
            allowedTypes.Add(101);

            var bs = new BusinessServiceFactory();

            var pages = bs.Instance.listCooPages(string.Empty);
            // The null check runs first through && short-circuiting, because casting a null
            // pageType to int would throw.
            List<ComboBoxPairsInt> list = pages.Where(c => c.pageType != null && allowedTypes.Contains((int)c.pageType)).Select(c => new ComboBoxPairsInt(c.UIname, c.ID)).ToList();

            return list;
        }
        /// <summary>
        /// Values rise from 2 to 102 in list order. That order follows the Add calls, not the
        /// variable suffixes: p2 (value 7) is added fifth, after p10 (value 6). A new type needs
        /// both a pair and its own Add call.
        /// </summary>
        public static List<ComboBoxPairsInt> getPageTypes()
        {
            List<ComboBoxPairsInt> lst = new List<ComboBoxPairsInt>();
            ComboBoxPairsInt p = new ComboBoxPairsInt("编辑页", 2);
            ComboBoxPairsInt p8 = new ComboBoxPairsInt("单列状态编辑",3);
            ComboBoxPairsInt p9 = new ComboBoxPairsInt("快速录入多行", 5);
            ComboBoxPairsInt p10 = new ComboBoxPairsInt("快速编辑多行", 6);
            ComboBoxPairsInt p2 = new ComboBoxPairsInt("数据导出",7);
            ComboBoxPairsInt p3 = new ComboBoxPairsInt("展示页", 8);
            ComboBoxPairsInt p7 = new ComboBoxPairsInt("工作流", 9);
            ComboBoxPairsInt p4 = new ComboBoxPairsInt("列表搜索页", 10);
            ComboBoxPairsInt p5 = new ComboBoxPairsInt("搜索 - 列表搜索页", 11);
            ComboBoxPairsInt p6 = new ComboBoxPairsInt("排序 - 列表搜索页", 12);
            ComboBoxPairsInt p11 = new ComboBoxPairsInt("统计 - 列表搜索页", 13);
            ComboBoxPairsInt p15 = new ComboBoxPairsInt("列表 - 列表搜索页", 14);
            ComboBoxPairsInt p12 = new ComboBoxPairsInt("新建页", 15);
            ComboBoxPairsInt p13 = new ComboBoxPairsInt("报表页", 16);
            ComboBoxPairsInt p14 = new ComboBoxPairsInt("搜索-报表页", 17);
            ComboBoxPairsInt p16 = new ComboBoxPairsInt("分组统计-报表页", 18);
            ComboBoxPairsInt p17 = new ComboBoxPairsInt("列表创建页", 19);
            ComboBoxPairsInt p18 = new ComboBoxPairsInt("列表编辑页", 20);
            ComboBoxPairsInt p19 = new ComboBoxPairsInt("组合创建页", 99);
            ComboBoxPairsInt p20 = new ComboBoxPairsInt("组合编辑页", 100);
            ComboBoxPairsInt p21 = new ComboBoxPairsInt("组合查看页", 101);
            ComboBoxPairsInt p22 = new ComboBoxPairsInt("系统信息", 102);
            lst.Add(p);
            lst.Add(p8);
            lst.Add(p9);
            lst.Add(p10);
            lst.Add(p2);
            lst.Add(p3);
            lst.Add(p7);
            lst.Add(p4);
            lst.Add(p5);
            lst.Add(p6);
            lst.Add(p11);
            lst.Add(p15);
            lst.Add(p12);
            lst.Add(p13);
            lst.Add(p14);
            lst.Add(p16);
            lst.Add(p17);
            lst.Add(p18);
            lst.Add(p19);
            lst.Add(p20);
            lst.Add(p21);
            lst.Add(p22);
            return lst;
        }
    }

    public class CooPageList
    {
        //所有页面列表
        public static List<ComboBoxPairsInt> getPages(int cateId)
        {
            // Lists the category's cached pages with UIname as the label; a cateId of 0 or below
            // returns an empty list.
            List<ComboBoxPairsInt> lst = new List<ComboBoxPairsInt>();

            if (cateId > 0)
            {
                var pages = CacheDataService.listCooPageDTOs(cateId);
                foreach (var item in pages)
                {
                    ComboBoxPairsInt p = new ComboBoxPairsInt(item.UIname, item.ID);
                    lst.Add(p);
                }
            }

            return lst;
        }
        //只加载列表搜索页
        public static List<ComboBoxPairsInt> getPages14(int cateId)
        {
            // Same as getPages, except that only pages whose pageType equals
            // ConstValue.PageType.List are kept.
            List<ComboBoxPairsInt> lst = new List<ComboBoxPairsInt>();

            if (cateId > 0)
            {
                var pages = CacheDataService.listCooPageDTOs(cateId);
                pages = pages.Where(x => x.pageType == ConstValue.PageType.List).ToList();
                foreach (var item in pages)
                {
                    ComboBoxPairsInt p = new ComboBoxPairsInt(item.UIname, item.ID);
                    lst.Add(p);
                }
            }

            return lst;
        }
    }

    public class CommonControl
    {
        /// <summary>
        /// Label and value are the same text for each of the four controls, so the selected value
        /// equals what is displayed.
        /// </summary>
        public static List<ComboBoxPairs> getControls()
        {
            return new List<ComboBoxPairs>() 
            {
               new ComboBoxPairs("Button","Button"),
               new ComboBoxPairs("Label","Label"),
               new ComboBoxPairs("ComboBox","ComboBox"),
               new ComboBoxPairs("Submit","Submit")

            };
        }
    }


}
