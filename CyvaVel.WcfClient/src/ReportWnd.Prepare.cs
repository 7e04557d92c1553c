/*
 * Prepares a report window for one page of one category, taking all data from CacheDataService.
 * dataPrepare sets the window title and page name, builds a new ListContext2 and fills its source
 * dictionary with drop-down options: one list per search field of the report, plus the
 * "_sys_group" and "_sys_calculate" lists. It then calls ItemOrderInit and loadListCooItem2, which
 * resets the results and the pager to an empty first page. The ip pager and Context are shared
 * fields, so loadListCooItem2 relies on dataPrepare having created them first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfCommon.Entities;


namespace CyvaVel.WcfClient
{
    /// <summary>
    /// ReportWnd.xaml 的交互逻辑
    /// </summary>
    public partial class ReportWnd : MetroWindow
    {
        private void dataPrepare()
        {
            ip = new IcustomPage();
            pageNumber = 1;
            // Find returns null when pageId is not among the category's cached pages, so the page
            // must be cached or reading UIname throws.
            string pt = CacheDataService.listCooPageDTOs(cateId).Find(x => x.ID == pageId).UIname;
            // BeginInvoke queues the title change on the window's UI thread without waiting for
            // it, so this method can run off that thread.
            this.Dispatcher.BeginInvoke(new Action(() => this.Title = pt));
            pageName = CacheDataService.listCooPageDTOs(cateId).Find(x => x.ID == pageId).pageName;
            var pats = CacheDataService.listPatternDTOs(cateId);
            var status = CacheDataService.listStatus(cateId);
            var listcUsr = CacheDataService.listCusers();
            // Each call starts from a new context with an empty source dictionary; entries are
            // added with Add, which throws on a repeated key.
            Context = new ListContext2();
            Context.statisticStr = "";
            Context.cateId = this.cateId;
            Context.source = new Dictionary<string, List<ComboBoxPairs>>();
            Context.lsc = this.listSearchConditions;
            Context.queryString = String.Empty;
            //查询状态
            var elements = (from c in CacheDataService.listCooPageDTOs().Where(x => x.parentId == pageId && x.pageType == ConstValue.PageType.ReportSearch)
                            from d in CacheDataService.listCooPageElementDTOs()
                            where c.ID == d.pageId
                            select d).ToList();
            // Joining with the category's patterns drops search elements whose pattern is outside
            // this category, and brings along each pattern's type and ID so the field can be given
            // its option list.
            var eles = (from c in elements
                        from d in pats
                        where c.patternId == d.ID
                        select new { c, d.pTypeId, d.eName, d.ID }).ToList();
            foreach (var ele in eles)
            {
                switch (ele.pTypeId)
                {
                    case ConstValue.PatternType.MultiSelect://时间选择框
                    case ConstValue.PatternType.MultiSelectWord:
                    case ConstValue.PatternType.MultiStatus:

                        // All three selection types get the same list: statuses of type Date,
                        // sorted by statusOrder, after a placeholder whose value is "0".
                        var status1 = status.Where(x => x.statusType == "Date").ToList();
                        var cbds1 = new List<ComboBoxPairs>();
                        cbds1.Add(new ComboBoxPairs("请选择", "0"));
                        cbds1.AddRange(from s in status1.OrderBy(x => x.statusOrder)
                                      select new ComboBoxPairs(s.statusName, s.ID.ToString()));
                        // The key is "__c" plus the pattern ID, so pattern 7 gives "__c7"; two
                        // search elements sharing one pattern would make Add throw.
                        Context.source.Add("__c" + ele.ID, cbds1);
                        break;
                    case ConstValue.PatternType.NamePlus:
                    case ConstValue.PatternType.MultiUser:
                        var status2 = status.Where(x => x.statusType == "User").ToList();
                        var status3 = status2;
                        // A user is listed under a User status when their RoleIds contains the
                        // status name, ignoring case; a user matching several statuses appears
                        // once per match.
                        var empUser = from c in status3
                                      from d in listcUsr
                                      where d.RoleIds.ToLower().Contains(c.statusName.ToLower())
                                      select new
                                      {
                                          ID = d.UserId.ToString(),
                                          statusName = d.XingMing
                                      };
                        var cbds2 = new List<ComboBoxPairs>();
                        // Here the placeholder value is the empty Guid, in the same format as the
                        // user IDs that follow.
                        cbds2.Add(new ComboBoxPairs("请选择", Guid.Empty.ToString()));
                        cbds2.AddRange(from s in empUser
                                       select new ComboBoxPairs(s.statusName, s.ID));

                        Context.source.Add("__c" + ele.ID, cbds2);
                        break;

                }

            }
            var cElement = (from c in CacheDataService.listCooPageDTOs().Where(x => x.parentId == pageId && x.pageType == ConstValue.PageType.ReportGroup)
                            from d in CacheDataService.listCooPageElementDTOs()
                            where c.ID == d.pageId
                            select d).ToList();
            // Unlike the search fields, group elements are matched against the patterns of every
            // category.
            var statisitc = (from c in cElement
                             from d in CacheDataService.listPatternDTOs()
                             where c.patternId == d.ID
                             select new { c, d }).ToList();
            var statisitc1 = new List<ComboBoxPairs>();
            var statisitc2 = new List<ComboBoxPairs>();
            foreach (var s in statisitc)
            {
                if (s.d.pTypeId == ConstValue.PatternType.MultiSelect || s.d.pTypeId == ConstValue.PatternType.SmallText || s.d.pTypeId == ConstValue.PatternType.NamePlus || s.d.pTypeId == ConstValue.PatternType.MultiSelectWord)
                {
                    statisitc1.Add(new ComboBoxPairs(s.d.pName, s.c.patternId.ToString()));
                }
                // A date field offers four groupings (year, quarter, month, day), told apart by a
                // suffix: pattern 12 yields the values "12_1" to "12_4".
                if (s.d.pTypeId == ConstValue.PatternType.Date)
                {
                    statisitc1.Add(new ComboBoxPairs(s.d.pName + "(年)", s.c.patternId.ToString() + "_1"));
                    statisitc1.Add(new ComboBoxPairs(s.d.pName + "(季)", s.c.patternId.ToString() + "_2"));
                    statisitc1.Add(new ComboBoxPairs(s.d.pName + "(月)", s.c.patternId.ToString() + "_3"));
                    statisitc1.Add(new ComboBoxPairs(s.d.pName + "(日)", s.c.patternId.ToString() + "_4"));
                }
                // Only Number and Decimal fields go to "_sys_calculate"; types not named in these
                // checks appear in neither list.
                if (s.d.pTypeId == ConstValue.PatternType.Number || s.d.pTypeId == ConstValue.PatternType.Decimal)
                {
                    statisitc2.Add(new ComboBoxPairs(s.d.pName, s.c.patternId.ToString()));
                }
            }
            Context.source.Add("_sys_group", statisitc1);
            Context.source.Add("_sys_calculate", statisitc2);
            ItemOrderInit();
            // Loading comes last so it uses the ip pager and the context built above.
            this.loadListCooItem2(listSearchConditions, pageNumber, pSize);
        }

        protected int loadListCooItem2(List<SearchCondition> lsc, int pageIndex, int pageSize)
        {
            // Columns, rows and statistics are cleared, so the window shows no records.
            Context.C = new List<Object>();
            Context.R = new Dictionary<string, List<Object>>();
            Context.IsTagEditable = false;
            Context.statisticStr = "";
            // The pager is set to page one with pSize items and zero totals, and its rendered
            // string is stored in Context.pageStr.
            ip.PageNumber = 1;
            ip.PageSize = pSize;
            ip.StatisticsSTR = Context.statisticStr;
            ip.totalCount = 0;
            ip.TotalPages = 0;
            Context.pageStr = CustomPager.cpager(ip, "", "");
            Context.totalCount = 0;
            // 0 is the record count for this empty page.
            return 0;
        }


    }

}
