/*
 * Lets JavaScript in the report window's browser call into C#. Most methods check the arguments
 * sent by the page, store them on the owning ReportWnd (query string, page number, page size, log
 * search conditions, selected checkboxes) and then ask it to reload either the search list
 * (pageSearch) or the log list (logPageSearch). The rest open dialogs or editors, save a
 * navigation tag, or push message HTML back to the page through InvokeScript. The constructor
 * copies the browser, cateId and pageId from the window into base-class fields. Those copies are
 * what ReplyMsg and qLink read later.
 */
using mshtml;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using CyvaVel.Core;
using System.Windows;
using System.Runtime.InteropServices;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon.DTO;
using System.Timers;
using CyvaVel.WcfCommon;
using System.Data;
using CyvaVel.WcfCommon.Entities;
namespace CyvaVel.WcfClient.ClientCore
{
    /// <summary>
    /// 对象交互类，此类可以在js中直接调用c#方法
    /// </summary>
    [ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class ReportWndScriptingHelper : BaseScriptingHelper
    {
        /// <summary>
        /// The window this helper drives. List state is read from it and written to it, and its
        /// reload methods are called after each change.
        /// </summary>
        private ReportWnd mExternalWPF;

        public ReportWndScriptingHelper(ReportWnd w)
        {
            mExternalWPF = w;
            wb = w.mainBrowser;
            subpats = subpats;
            cateId = w.cateId;
            pageId = w.pageId;
            // Makes pageInit run the first pageSearch only once, however many times the page calls
            // it.
            firstTime = true;
            // Its Instance serves the remote calls in FileBack and ReadMsg.
            cisf = new CooItemServiceFactory();
        }
        public void ListView()
        {
            mExternalWPF.LoadingMainWindow();
        }
        public void LogView()
        {
            mExternalWPF.logLoadingMainWindow();
        }
        //生成toDoList html代码
        //将获取相应列，生成checklist
        //s中每个checkbox格式为 checkbox_itemId
       public void GetCheckList(string s)
       {
           // Only the first Index-type pattern is used, and it serves as the row key read from
           // each result row.
           var filedList =  mExternalWPF.subpats.Where(x => x.pTypeId == ConstValue.PatternType.Index).ToList();
           Type type;
           // The row type is found by name from the pattern count plus three. Because throwOnError
           // is true, an unknown type throws instead of returning null.
           type = Type.GetType("CyvaVel.Core.StupidDynamic_" + (mExternalWPF.subpats.Count + 3).ToString() + ",CyvaVel.Core", true);
           object obj = Activator.CreateInstance(type);
           List<int> principalIds = new List<int>();
           // Pulls the numeric ids out of the checkbox names. For example,
           // "checkbox_5,checkbox_12" gives 5 and 12.
           Regex reg = new Regex(@",?checkbox_(\d+)", RegexOptions.IgnoreCase);
           MatchCollection mc = reg.Matches(s);
           for (int i = 0; i < mc.Count; i++)
           {
               principalIds.Add(Convert.ToInt32(mc[i].Groups[1].Value));
           }
           var showIds = mExternalWPF.Context.C.Select(
               x =>
               {
                   // The column read is the first Index pattern (the row key), so this fails when
                   // the page has none.
                   int op = (int)obj.GetType().GetProperty("v" + mExternalWPF.patternMapping[filedList[0].ID]).GetValue(x, null);
                   return op;
               }).ToList();

          // The join keeps only ids that are both checked and present in the current rows, in row
          // order. For example, rows [3,5,7] with checked [7,5,9] give "5","7". An id that repeats
          // on either side repeats in the result.
          var showAndPrincipalIds=  showIds.Join(principalIds,c=>c,d=>d,(c,d)=>c.ToString()).ToList();
           string  principalIdsStr=string.Empty;
           foreach(string p in showAndPrincipalIds)
           {
               principalIdsStr+=",checkbox_"+p.ToString();
           }
           
           // Rebuilt in the same ",checkbox_id" form the regex accepts, leading comma included. So
           // with the example above it becomes ",checkbox_5,checkbox_7".
           mExternalWPF.selectHtmlcheckBox = principalIdsStr;
       }
        //show Source Code
        public void Html()
        {
            // Reads outerHTML of the live DOM, so changes made by script since load are included.
            // The editor is opened without blocking.
            HTMLDocument doc = (HTMLDocument)mExternalWPF.mainBrowser.Document;
            string s = doc.documentElement.outerHTML;
            ShowEditor sEditor = new ShowEditor(s);
            sEditor.Show();
        }
        public void LogSearch(string logStr)
        {
            // logStr is a JSON array of key/value pairs. Keys not listed in the switch are
            // ignored, and values that fail their check add no condition.
            List<ComboBoxPairs> strList = JsonConvert.DeserializeObject<List<ComboBoxPairs>>(logStr);
            List<LogSearchCondition> logSearchCondition = new List<LogSearchCondition>();
            foreach (ComboBoxPairs s in strList)
            {
                LogSearchCondition lSearch = new LogSearchCondition();
                switch (s._Key)
                {
                    case "ID":
                        // Only a positive integer id becomes a condition.
                        if (s._Value.IsInt() && Convert.ToInt32(s._Value) > 0)
                        {
                            lSearch.pname = "ID";
                            lSearch.val1 = s._Value;
                            logSearchCondition.Add(lSearch);
                        }
                        break;
                    case "mContent":
                        // Content text must be at least two characters long.
                        if (!string.IsNullOrWhiteSpace(s._Value) && s._Value.Length > 1)
                        {
                            lSearch.pname = "mContent";
                            lSearch.val1 = s._Value;
                            logSearchCondition.Add(lSearch);
                        }
                        break;
                    case "mUser":
                        // An empty GUID means no user was chosen, so it is skipped.
                        if (!string.IsNullOrWhiteSpace(s._Value) && s._Value != Guid.Empty.ToString())
                        {
                            lSearch.pname = "mUser";
                            lSearch.val1 = s._Value;
                            logSearchCondition.Add(lSearch);
                        }
                        break;
                    case "mDate1":
                        if (!string.IsNullOrWhiteSpace(s._Value) && s._Value.IsDateTIme())
                        {
                            // mDate1 and mDate2 share one "mDate" condition, holding mDate1 in
                            // val1 and mDate2 in val2. Whichever arrives first creates it, and the
                            // other fills the remaining value.
                            var filedList = logSearchCondition.Where(x => x.pname == "mDate").ToList();
                            if (filedList.Count > 0)
                            {
                                filedList[0].val1 = s._Value;
                            }
                            else
                            {
                                lSearch.pname = "mDate";
                                lSearch.val1 = s._Value;
                                logSearchCondition.Add(lSearch);
                            }
                        }
                        break;
                    case "mDate2":
                        if (!string.IsNullOrWhiteSpace(s._Value) && s._Value.IsDateTIme())
                        {
                            var filedList = logSearchCondition.Where(x => x.pname == "mDate").ToList();
                            if (filedList.Count > 0)
                            {
                                filedList[0].val2 = s._Value;
                            }
                            else
                            {
                                lSearch.pname = "mDate";
                                lSearch.val2 = s._Value;
                                logSearchCondition.Add(lSearch);
                            }
                        }
                        break;
                    case "upDate1":
                        if (!string.IsNullOrWhiteSpace(s._Value) && s._Value.IsDateTIme())
                        {
                            // Same merging as mDate, for the "upDate" pair.
                            var filedList = logSearchCondition.Where(x => x.pname == "upDate").ToList();
                            if (filedList.Count > 0)
                            {
                                filedList[0].val1 = s._Value;
                            }
                            else
                            {
                                lSearch.pname = "upDate";
                                lSearch.val1 = s._Value;
                                logSearchCondition.Add(lSearch);
                            }
                        }
                        break;
                    case "upDate2":
                        if (!string.IsNullOrWhiteSpace(s._Value) && s._Value.IsDateTIme())
                        {
                            var filedList = logSearchCondition.Where(x => x.pname == "upDate").ToList();
                            if (filedList.Count > 0)
                            {
                                filedList[0].val2 = s._Value;
                            }
                            else
                            {
                                lSearch.pname = "upDate";
                                lSearch.val2 = s._Value;
                                logSearchCondition.Add(lSearch);
                            }
                        }
                        break;
                    case "mCategory":
                        // Category and tag filters only count when they are positive integers.
                        if (s._Value.IsInt() && Convert.ToInt32(s._Value) > 0)
                        {
                            lSearch.pname = "mCategory";
                            lSearch.val1 = s._Value;
                            logSearchCondition.Add(lSearch);
                        }
                        break;
                    case "tagAuth":
                        if (s._Value.IsInt() && Convert.ToInt32(s._Value) > 0)
                        {
                            lSearch.pname = "tagAuth";
                            lSearch.val1 = s._Value;
                            logSearchCondition.Add(lSearch);
                        }
                        break;
                }
            }
            // A new condition set resets to the first page. The conditions are stored before
            // logPageSearch is called.
            mExternalWPF.pageNumber = 1;
            mExternalWPF.listLogSearchConditions = logSearchCondition;
            mExternalWPF.logPageSearch();

        }
        public void SearchDfn(string searchStr)
        {
            mExternalWPF.SearchDfn(searchStr);
        }
        //search
        public void Search(string searchStr)
        {
            // Parameters added earlier through Q are dropped before the new search.
            mExternalWPF.qstring = string.Empty;
            mExternalWPF.Search(searchStr);
        }
        public void pageSize(string s)
        {
            // Values that are not integers, and values of zero or less, are ignored. The page
            // number is left as it is.
            if (s.IsInt() && Convert.ToInt32(s) > 0)
            {
                mExternalWPF.pSize = Convert.ToInt32(s);
                mExternalWPF.pageSearch();
            }
        }
        public void pageInit()
        {
            if (firstTime)
            {
                mExternalWPF.pageSearch();
                firstTime = false;
            }
        }
        //qstring add
        public void Q(string o)
        {
            // Splits "key=value" pairs, where neither side may contain '&', '?' or '='. For
            // example, "?a=2&b=3" gives (a,2) and (b,3).
            MatchCollection mc = System.Text.RegularExpressions.Regex.Matches(o, @"([^&\?=]+)=([^&\?=]+)", RegexOptions.IgnoreCase);
            for (int i = 0; i < mc.Count; i++)
            {
                // Replaces the existing "&key=value" for this key in qstring, or appends
                // "&key=value" at the end when the key is absent. The lookbehind stops the
                // end-of-string branch from matching once "&key=" already occurs; a key that is
                // only part of another key or of a value doesn't count. For example, "&a=1&ba=5"
                // with o = "a=2&b=3" becomes "&a=2&ba=5&b=3".
                mExternalWPF.qstring = System.Text.RegularExpressions.Regex.Replace(mExternalWPF.qstring, @"(?<!&" + mc[i].Groups[1].Value.toRegex() + @"=[\s\S]*)((&" + mc[i].Groups[1].Value.toRegex() + @"=([^&\?=]+))|$)"
                    , "&" + mc[i].Groups[1].Value + "=" + mc[i].Groups[2].Value, RegexOptions.IgnoreCase);
            }
            // A single reload runs after all pairs are merged into qstring.
            mExternalWPF.pageSearch();
        }
        public void Reflesh()
        {
            mExternalWPF.pageSearch();
        }

        public void LogReflesh()
        {
            mExternalWPF.logPageSearch();
        }
        //set pageNumber
        public void pageNumber(string p)
        {
            // Input that is not an integer falls back to page 1. Zero and negative integers are
            // passed through unchanged.
            if (!p.IsInt())
            {
                p = "1";
            }
            mExternalWPF.pageNumber = Convert.ToInt32(p);
            // A pageT other than 0 or 1 stores the number without reloading anything.
            switch (mExternalWPF.pageT)
            {
                case 0: // search list
                    mExternalWPF.pageSearch();
                    break;
                case 1: // log list
                    mExternalWPF.logPageSearch();
                    break;
            }
        }

        public void ReplyMsg(string id)
        {
            if (!id.IsInt())
            {
                return;
            }
            // Uses the cateId copied at construction and blocks until the reply window closes.
            ReplyWindow rw = new ReplyWindow(Convert.ToInt32(id), cateId);
            rw.ShowDialog();
        }
        //external tag
        public void tagExternal(string s, string ii)
        {
            mExternalWPF.tagExternal(s, ii);
        }
        public void tagRemoveExternal(string s, string ii)
        {
            mExternalWPF.tagRemoveExternal(s, ii);
        }
        //addRredback
        public void FileBack(string id)
        {
            if (!id.IsInt())
            {
                return;
            }
            // An id that is not an integer is silently ignored.
            cisf.Instance.Fileback(Convert.ToInt32(id));
        }
        public void qLink(string s)
        {
            // Blank names are ignored, and the name is trimmed before the duplicate checks.
            if (string.IsNullOrWhiteSpace(s))
            {
                return;
            }
            s = s.Trim();
            var Qs= GlobalNavigate.Instance.navList;
            // The serialized category, page, search conditions and page index identify the saved
            // view. The duplicate check below compares this string.
            var MetaData = new Dictionary<string, string>();
            MetaData.Add("cateId", mExternalWPF.cateId.ToString());
            MetaData.Add("pageId", mExternalWPF.pageId.ToString());
            MetaData.Add("listSearchConditions", JsonConvert.SerializeObject(mExternalWPF.listSearchConditions));

            MetaData.Add("PageIndex", mExternalWPF.pageNumber.ToString());
            var MetaStr = JsonConvert.SerializeObject(MetaData);
            // Within one pageId, a tag name may be used only once.
            if (Qs.Any(x => x.navigateName == s && x.pageId==pageId))
            {
                System.Windows.MessageBox.Show("标签名已存在");
                return;
            }
            // The view string is compared case-insensitively, so the same view cannot be saved
            // twice under different names on the same page.
            if (Qs.Any(x => x.MetaData.ToLower() == MetaStr.ToLower()
                &&x.pageId==pageId))
            {
                System.Windows.MessageBox.Show("页面重复");
                return;
            }

            CooNavigateTagDTO navData = new CooNavigateTagDTO();
            navData.categoryId = cateId;
            navData.MetaData = MetaStr;
            navData.navigateName =s;

            navData.pageId = pageId;
            // A new tag starts with zero for both times and vorder.
            navData.times = 0;
            navData.UserId =CacheDataService.GetCurrentUser();
            navData.vorder = 0;

            // Added to the shared GlobalNavigate list held by its Instance.
            Qs.Add(navData);
            System.Windows.MessageBox.Show("已保存");
        }
        //message read 
        public void ReadMsg(string id, string b)
        {
            if (!id.IsInt())
            {
                return;
            }
            // Only "true", in any letter case, requests all messages. Any other value gives false.
            bool isAll = b.ToString().ToLower() == "true" ? true : false;
            var ms = cisf.Instance.SingleMessage(Convert.ToInt32(id), isAll);
            string htmlStr = "<table class='msgDetail'>";
            if (ms.Count > 0)
            {
                foreach (var m in ms)
                {
                    // Every cell goes through HtmlText, so '<' and '&' in message text or names
                    // show as text and are not parsed as markup.
                    htmlStr += "<tr><td class='td1' >" + HtmlText(m.mContent) + "</td><td class='td2'><i> " + HtmlText(CacheDataService.UserName(m.creator)) + "</i></td><td class='td3'><i>" + HtmlText(m.createTime) + "</i></td></tr>";
                }
            }
            htmlStr += "</table>";
            // Calls the page's showMsg function with the id and the table. When there are no
            // messages, an empty table is sent.
            mExternalWPF.mainBrowser.InvokeScript("showMsg", new object[] { id, htmlStr});
        }
        public void selectIndex(string selectRow)
        {

        }

        private static string HtmlText(object value)
        {
            // Convert.ToString turns null into an empty string, so a missing field produces an
            // empty cell.
            return WebUtility.HtmlEncode(Convert.ToString(value));
        }
    }
}
