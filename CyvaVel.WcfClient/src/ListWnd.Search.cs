/*
 * Runs the list window's startup load and turns a JSON search form into search conditions.
 * LoadingMainWindow and LoadingMainWindow2 each reset pageT and start a BackgroundWorker whose
 * DoWork only queues the loading onto the window's dispatcher. Each worker's completion handler
 * then renders the HTML; the first method also sets the title, the LoadCompleted handler and the
 * context menu. Search reads key/value pairs and matches them against the patterns used on the
 * current page's CommonRequire child pages, building zero, one or two SearchCondition objects per
 * pattern plus optional sort and system-status conditions. It stores them in listSearchConditions
 * with pageNumber reset to 1 before calling pageSearch, the same two fields lscClear resets before
 * pageClear.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

using System.Text.RegularExpressions;
using System.ComponentModel;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using MahApps.Metro.Controls;
using System.Windows.Navigation;

using CyvaVel.Core;
using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Caching;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// ListWnd.xaml 的交互逻辑
    /// </summary>
    public partial class ListWnd : MetroWindow, IDisposable
    {
        public void LoadingMainWindow()
        {
            pageT = 0;
            // DoWork runs on a pool thread but only queues an action onto the UI dispatcher, so
            // the cache check and dataPrepare run on the UI thread; DoWork returns as soon as the
            // action is queued and does not wait for it.
            BackgroundWorker loadingWorkerProcessor = new BackgroundWorker();
            loadingWorkerProcessor.DoWork += new DoWorkEventHandler(
             delegate(object o, DoWorkEventArgs ea)
             {
                 this.Dispatcher.BeginInvoke(
                   new Action(() =>
                   {
                       // The cache check is queued in the same action as dataPrepare and runs
                       // before it.
                       z.checkCacheTime(cisf.Instance.startCache());
                       dataPrepare();

                   })
                 );
             }
            );
            loadingWorkerProcessor.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
               delegate(object o, RunWorkerCompletedEventArgs ea)
               {
                   // The completion handler reads the company id from idCM under the key "company"
                   // and builds the title as preTitle, split, the current xingming, split and the
                   // admin company's cname, all joined in that order.
                   companyId = this.idCM.Get<Int32>("company");
                   var company = CacheDataService.GetCurrentAdmin();
                   String xingming = CacheDataService.GetCurrentXingming();
                   this.Title = S.G("preTitle") + S.G("split") + xingming + S.G("split") + company.cname;

                   // The browser's LoadCompleted handler is subscribed before RenderHtml(true) is
                   // called; the subscription is added on each run of this method.
                   mainBrowser.LoadCompleted += new LoadCompletedEventHandler(mainBrowser_LoadCompleted);
                   this.ContextMenuInit();
                   this.RenderHtml(true);
               }
            );
            loadingWorkerProcessor.RunWorkerAsync();
        }

        /// <summary>
        /// Same dispatcher pattern as LoadingMainWindow but without the cache check, title, browser
        /// handler or context menu; completion calls RenderHtml with no argument.
        /// </summary>
        public void LoadingMainWindow2()
        {
            pageT = 0;
            BackgroundWorker loadingWorkerProcessor = new BackgroundWorker();
            loadingWorkerProcessor.DoWork += new DoWorkEventHandler(
             delegate(object o, DoWorkEventArgs ea)
             {
                 this.Dispatcher.BeginInvoke(
                   new Action(() =>
                   {
                       dataPrepare();

                   })
                 );
             }
            );
            loadingWorkerProcessor.RunWorkerCompleted += new RunWorkerCompletedEventHandler(
               delegate(object o, RunWorkerCompletedEventArgs ea)
               {
                   this.RenderHtml();
               }
            );
            loadingWorkerProcessor.RunWorkerAsync();
        }

        /// <summary>
        /// Drops every stored condition and returns to page 1, so the next pageClear or pageSearch
        /// works from an empty filter.
        /// </summary>
        public void lscClear()
        {
            pageNumber = 1;
            listSearchConditions = new List<SearchCondition>();
            pageClear();
        }

        /// <summary>
        /// Builds the full condition list from scratch on every call, so conditions from an earlier
        /// search never carry over; the result replaces listSearchConditions and triggers
        /// pageSearch.
        /// </summary>
        public void Search(String searchStr)
        {
            // Cross-joins cached pages with cached page elements and keeps the elements whose
            // pageId is the ID of a CommonRequire page whose parentId is the current pageId, i.e.
            // the fields on this page's search child pages.
            var pageeles1 =
              from x in CacheDataService.listCooPageDTOs()
              from c in CacheDataService.listCooPageElementDTOs()
              where x.parentId == pageId && x.pageType == ConstValue.PageType.CommonRequire
              select new
              {
                  C1 = x,
                  Pageele1 = c
              } into a
              where a.C1.ID == a.Pageele1.pageId
              select a.Pageele1;
            var pageeles = pageeles1.ToList();

            var patterns = CacheDataService.listPatternDTOs();
            // Each pair's _Key is a pattern ID as text, sometimes with a suffix such as "f", "t",
            // "_operation", "_a" or "_i", or one of the special keys "_order" and "_sys_status"; a
            // null result becomes an empty list.
            var searchPair = JsonConvert.DeserializeObject<List<ComboBoxPairs>>(searchStr) ?? new List<ComboBoxPairs>();

            // Pairs every element with every pattern, keeps the pattern each element points to and
            // sorts by pTypeId; an element with no matching pattern drops out, and a pattern used
            // by two elements appears twice and can yield duplicate conditions.
            var xitem1 = pageeles.SelectMany(c => patterns, (c, d) => new { C = c, D = d });
            var xitem2 = xitem1.Where(a => a.C.patternId == a.D.ID);
            var xitem3 = xitem2.Select(y => new { d = y.D });
            var xx1 = xitem3.OrderBy(y => y.d.pTypeId);
            var xx = xx1.ToList();

            List<SearchCondition> listsc = new List<SearchCondition>();
            // With no pairs, no pattern conditions are made; the _order and _sys_status lookups
            // below then also find nothing, so the search runs with an empty list.
            if ((searchPair != null) && (searchPair.Count > 0))
            {
                foreach (var inp in xx)
                {
                    // A new condition is made for each pattern but added only when its input holds
                    // a usable value.
                    SearchCondition sc = new SearchCondition();
                    switch (inp.d.pTypeId)
                    {
                        case ConstValue.PatternType.Tag:
                            // Only the first pair with a matching key is used; the tag name is
                            // resolved through the tags of the current cateId, and an unknown name
                            // adds nothing.
                            var v17 = searchPair.Where(x => x._Key == inp.d.ID.ToString()).ToList();
                            if (v17.Count <= 0)
                            {
                                // Nothing follows the switch in the loop, so continue here has the
                                // same effect as break.
                                continue;
                            }
                            var tags = CacheDataService.listTags(this.cateId);
                            var _tag = tags.Where(o => o.tagName == v17[0]._Value).ToList();
                            if (_tag.Count <= 0)
                            {
                                continue;
                            }
                            // A tag condition carries both the tag ID in val1 and the tag name in
                            // val2, with operation 1.
                            sc.val1 = (Object)_tag[0].ID;
                            sc.val2 = (Object)v17[0]._Value;
                            sc.patternId = inp.d.ID;
                            sc.operation = 1;
                            sc.pTypeId = inp.d.pTypeId.Value;
                            listsc.Add(sc);
                            break;
                        case ConstValue.PatternType.PublicPermission:
                            var v21 = searchPair.Where(x => x._Key == inp.d.ID.ToString()).ToList();
                            // The value is compared to "true" without case, and val1 is stored as
                            // the string form of true rather than the bool.
                            if ((v21.Count > 0) && (v21[0]._Value.ToLower() == "true"))
                            {
                                sc.val1 = (Object)true.ToString();
                                sc.patternId = inp.d.ID;
                                sc.operation = 1;
                                sc.pTypeId = inp.d.pTypeId.Value;
                                listsc.Add(sc);
                            }
                            break;
                        // Same rule as PublicPermission: only a case-insensitive "true" adds a
                        // condition, with operation 1.
                        case ConstValue.PatternType.CheckBox:
                            var v01 = searchPair.Where(x => x._Key == inp.d.ID.ToString()).ToList();
                            if ((v01.Count > 0) && (v01[0]._Value.ToLower() == "true"))
                            {
                                sc.val1 = (Object)true.ToString();
                                sc.patternId = inp.d.ID;
                                sc.operation = 1;
                                sc.pTypeId = inp.d.pTypeId.Value;
                                listsc.Add(sc);
                            }
                            break;
                        case ConstValue.PatternType.SmallText:
                        case ConstValue.PatternType.HTML:
                            var v15 = searchPair.Where(x => x._Key == inp.d.ID.ToString()).ToList();
                            // Empty or whitespace text adds no condition; otherwise the text is
                            // passed with operation 6.
                            if (v15.Count <= 0 || String.IsNullOrWhiteSpace(v15[0]._Value))
                            {
                                continue;
                            }
                            sc.val1 = (Object)v15[0]._Value;
                            sc.patternId = inp.d.ID;
                            sc.operation = 6;
                            sc.pTypeId = inp.d.pTypeId.Value;
                            listsc.Add(sc);
                            break;
                        case ConstValue.PatternType.Number:
                        case ConstValue.PatternType.Decimal:
                        case ConstValue.PatternType.Date:
                            // Range fields use two keys: for pattern ID 7, "7f" gives a condition
                            // with operation 7 and "7t" one with operation 8, so filling both
                            // bounds adds two conditions for the same pattern.
                            var v34 = searchPair.Where(x => x._Key == inp.d.ID.ToString() + "f").ToList();
                            var v36 = searchPair.Where(x => x._Key == inp.d.ID.ToString() + "t").ToList();
                            if (v34.Count > 0 && !String.IsNullOrWhiteSpace(v34[0]._Value))
                            {
                                sc.val1 = (Object)v34[0]._Value;
                                sc.patternId = inp.d.ID;
                                sc.operation = 7;
                                sc.pTypeId = inp.d.pTypeId.Value;
                                listsc.Add(sc);
                            }
                            if (v36.Count > 0 && !String.IsNullOrWhiteSpace(v36[0]._Value))
                            {
                                // A new object is needed because the first bound's condition is
                                // already in listsc; reusing sc would overwrite it.
                                sc = new SearchCondition();
                                sc.val1 = (Object)v36[0]._Value;
                                sc.patternId = inp.d.ID;
                                sc.operation = 8;
                                sc.pTypeId = inp.d.pTypeId.Value;
                                listsc.Add(sc);
                            }
                            break;
                        case ConstValue.PatternType.MultiSelect:
                        case ConstValue.PatternType.MultiSelectWord:
                            var v24 = searchPair.Where(x => x._Key == inp.d.ID.ToString()).ToList();
                            // "0" counts as no selection, as does blank text.
                            if ((v24.Count > 0) && !String.IsNullOrWhiteSpace(v24[0]._Value) && (v24[0]._Value != "0"))
                            {
                                sc.val1 = (Object)v24[0]._Value;
                                sc.patternId = inp.d.ID;
                                sc.operation = 5;
                                sc.pTypeId = inp.d.pTypeId.Value;
                                listsc.Add(sc);
                            }
                            break;
                        case ConstValue.PatternType.NamePlus:
                            var v28 = searchPair.Where(x => x._Key == inp.d.ID.ToString()).ToList();
                            if ((v28.Count > 0) && !String.IsNullOrWhiteSpace(v28[0]._Value))
                            {
                                // The empty Guid in text form counts as no selection.
                                if (v28[0]._Value != Guid.Empty.ToString())
                                {
                                    sc.val1 = (Object)v28[0]._Value;
                                    sc.patternId = inp.d.ID;
                                    sc.operation = 5;
                                    sc.pTypeId = inp.d.pTypeId.Value;
                                    listsc.Add(sc);
                                }
                            }
                            break;
                        case ConstValue.PatternType.Index:
                            var v16 = searchPair.Where(x => x._Key == inp.d.ID.ToString()).ToList();
                            if ((v16.Count > 0) && !String.IsNullOrWhiteSpace(v16[0]._Value))
                            {
                                sc.val1 = (Object)v16[0]._Value;
                                sc.patternId = inp.d.ID;
                                sc.operation = 5;
                                sc.pTypeId = inp.d.pTypeId.Value;

                                // The optional "{id}_operation" pair replaces the default
                                // operation 5; Convert.ToInt32 throws on text that is not an
                                // integer.
                                var v166 = searchPair.Where(x => x._Key == inp.d.ID.ToString() + "_operation").ToList();
                                if (v166.Count > 0)
                                {
                                    sc.operation = Convert.ToInt32(v166[0]._Value);
                                }
                                listsc.Add(sc);
                            }
                            break;
                        case ConstValue.PatternType.Inherit:
                            var v18 = searchPair.Where(x => x._Key == inp.d.ID.ToString()).ToList();
                            // The flag must be "true" in any case; val1 stays unset and the data
                            // goes in val2.
                            if ((v18.Count > 0) && (v18[0]._Value.ToLower() == "true"))
                            {
                                sc.patternId = inp.d.ID;
                                sc.operation = 1;
                                sc.pTypeId = inp.d.pTypeId.Value;
                                // val2 becomes "a,i" from the "_a" and "_i" pairs: "_a"=3 and
                                // "_i"=5 give "3,5", a missing or non-integer "_a" gives "0,5",
                                // and a missing "_i" gives "3,".
                                var v181 = searchPair.Where(x => x._Key == inp.d.ID.ToString() + "_a").ToList();
                                var v182 = searchPair.Where(x => x._Key == inp.d.ID.ToString() + "_i").ToList();
                                if ((v181.Count > 0) && v181[0]._Value.IsInt())
                                {
                                    sc.val2 = (Object)(v181[0]._Value + ",");
                                }
                                else
                                {
                                    sc.val2 = (Object)"0,";
                                }
                                if ((v182.Count > 0) && v182[0]._Value.IsInt())
                                {
                                    // val2 is typed as Object holding a string, so + here
                                    // concatenates text.
                                    sc.val2 = sc.val2 + v182[0]._Value;
                                }
                                listsc.Add(sc);
                            }
                            break;
                        case ConstValue.PatternType.MultiUser:
                        case ConstValue.PatternType.MultiStatus:
                            var v19 = searchPair.Where(x => x._Key == inp.d.ID.ToString()).ToList();
                            // Both "0" and blank are treated as no selection here, and the empty
                            // Guid is excluded below.
                            if ((v19.Count > 0) && !String.IsNullOrWhiteSpace(v19[0]._Value) && (v19[0]._Value != "0"))
                            {
                                if (v19[0]._Value != Guid.Empty.ToString())
                                {
                                    sc.val1 = (Object)v19[0]._Value;
                                    sc.patternId = inp.d.ID;
                                    sc.operation = 5;
                                    sc.pTypeId = inp.d.pTypeId.Value;
                                    listsc.Add(sc);
                                }
                            }
                            break;
                        default:
                            break;
                    }// end switch
                } // end foreach
            }

            // searchPair is dereferenced here outside the null check above; a searchStr that
            // deserializes to null has already been replaced by an empty list.
            var _order = searchPair.Where(x => x._Key == "_order").ToList();
            if ((_order.Count > 0) && (_order[0]._Value != null) && (_order[0]._Value != "0"))
            {
                String orderStr = _order[0]._Value;
                // The sort key is a pattern eName followed by a single trailing 1 or 2; the
                // greedy first group takes everything before that last digit, so "dueDate2" gives
                // eName "dueDate" and orderBy 2.
                Regex XQuery = new Regex(@"([\s\S]+)(1|2)$", RegexOptions.IgnoreCase);
                Match XMatch = XQuery.Match(orderStr);

                // Only the first pattern whose eName equals the captured name is used; if none
                // match, the sort request is ignored.
                var orderPattern = patterns.Where(x => (x.eName == XMatch.Groups[1].Value)).ToList();
                if (orderPattern.Count > 0)
                {
                    // If the pattern already has a condition, the first one found gets the sort
                    // direction; for a range field with both bounds, only that first bound's
                    // condition is marked.
                    var tsc = listsc.Where(o => o.patternId == orderPattern[0].ID).ToList();
                    if (tsc.Count > 0)
                    {
                        tsc[0].orderBy = Convert.ToInt32(XMatch.Groups[2].Value);
                    }
                    else
                    {
                        // Without a filter on that pattern, a sort-only condition is added with no
                        // operation or values.
                        SearchCondition sc = new SearchCondition();
                        sc.patternId = orderPattern[0].ID;
                        sc.orderBy = Convert.ToInt32(XMatch.Groups[2].Value);
                        sc.pTypeId = orderPattern[0].pTypeId.Value;
                        listsc.Add(sc);
                    }
                }
            }
            var _sys_status = searchPair.Where(x => x._Key == "_sys_status").ToList();
            // "true" or "on", in any case, adds a SystemStatus condition with operation 1 and val1
            // holding the integer 0, not a string.
            if ((_sys_status.Count > 0) && ((_sys_status[0]._Value.ToLower() == "true") || (_sys_status[0]._Value.ToLower() == "on")))
            {
                SearchCondition sc = new SearchCondition();
                sc.pTypeId = ConstValue.PatternType.SystemStatus;
                sc.operation = 1;
                sc.val1 = (Object)0;
                listsc.Add(sc);
            }

            // A new search always starts from the first page; pageSearch then reads these two
            // fields.
            this.pageNumber = 1;
            this.listSearchConditions = listsc;

            this.pageSearch();
        }
    }
}
