/*
 * Bridges script running in the list window's embedded browser to the host WPF window, so every
 * public method here is meant to be called from page script with string arguments. Most calls
 * check or parse those strings and then pass control to ListWnd, which runs the item or log
 * queries, paging and tagging. Row selection works through dynamic rows in Context.C, whose index
 * column is read by reflection through a numbered property. The firstTime flag makes pageInit run
 * the initial search once, and pageNumber sends paging to the item or log search based on the
 * window's pageT.
 */
using CyvaVel.Core;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon.DTO;
using mshtml;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Security.Permissions;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml.Serialization;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient.ClientCore
{
    /// <summary>
    /// ComVisible lets the browser control expose this object to page script, which calls its
    /// public methods by name.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class ListWndScriptingHelper : BaseScriptingHelper
    {
        /// <summary>
        /// Host window that owns the browser, the sub-patterns, the search state and the result
        /// rows used by every method below.
        /// </summary>
        private ListWnd mExternalWPF;
         public ListWndScriptingHelper(ListWnd w)
            : base()
        {
            this.mExternalWPF = w;
            this.wb = w.mainBrowser;
            this.subpats = this.subpats;
            // The category and page ids are copied once here, so later changes to the window's own
            // cateId or pageId are not seen by ReplyMsg or by qLink's duplicate checks.
            this.cateId = w.cateId;
            this.pageId = w.pageId;
            // Arms pageInit so that the first call from the page runs a search.
            firstTime = true;
            this.cisf = new CooItemServiceFactory();
        }

         public void ListView()
         {
             this.mExternalWPF.Loading2();
         }
         public void LogView()
         {
             this.mExternalWPF.logLoadingMainWindow();
         }
         /// <summary>
         /// Keeps only the requested checkbox ids that match a loaded row and stores them back on
         /// the window as a ",checkbox_N" string.
         /// </summary>
         public void GetCheckList(string s)
         {
             // Index-type sub-patterns; only the first one is used to pick the id column, so at
             // least one must exist or pl[0] throws.
             List<CooItemPatternDTO> pl = this.mExternalWPF.subpats.Where(x => x.pTypeId == ConstValue.PatternType.Index).ToList();
             // The property type is looked up by name as StupidDynamic_ plus (number of
             // sub-patterns + 3), so 5 sub-patterns need StupidDynamic_8 in CyvaVel.Core;
             // throwOnError true makes a missing type throw instead of returning null.
             Type type = Type.GetType("CyvaVel.Core.StupidDynamic_" + (mExternalWPF.subpats.Count + 3).ToString() + ",CyvaVel.Core", true);
             object dynObj = Activator.CreateInstance(type);

             List<int> colIndexs = new List<int>();
             // Matches both "checkbox_3,checkbox_7" and ",checkbox_3,checkbox_7"; the match
             // ignores case and text between matches is skipped.
             Regex rx = new Regex(@",?checkbox_(\d+)", RegexOptions.IgnoreCase);
             MatchCollection matches = rx.Matches(s);
             for (int i = 0; i < matches.Count; i++)
             {
                 // A digit run too large for Int32 makes Convert.ToInt32 throw OverflowException.
                 colIndexs.Add(Convert.ToInt32(matches[i].Groups[1].Value));
             }


             // Reads each row's index value from property "v" plus the mapped column number, and
             // the value must be a boxed int for the cast to succeed.
             List<int> tmpl = this.mExternalWPF.Context.C.Select(x=>(int)dynObj.GetType().GetProperty("v" + this.mExternalWPF.patternMapping[pl[0].ID].ToString()).GetValue(x, null)).ToList();
             // The inner join keeps row ids that also appear in the request. For example, rows 3
             // and 5 with request "checkbox_3,checkbox_7" give ["3"], and an id requested twice is
             // kept twice.
             List<string> data =tmpl.Join( colIndexs,c=>c,d=>d,(c,d)=>c.ToString() ).ToList();
             string selectIds = string.Empty;
             foreach (string r in data)
             {
                 selectIds += ",checkbox_" + r.ToString();
             }
             this.mExternalWPF.selectHtmlcheckBox = selectIds;
         }
         /// <summary>
         /// Opens the live page markup, as the browser's DOM now holds it, in a separate editor
         /// window.
         /// </summary>
         public void Html()
         {
             HTMLDocument doc = (HTMLDocument)this.mExternalWPF.mainBrowser.Document;
             string html = doc.documentElement.outerHTML;
             ShowEditor c = new ShowEditor(html);
             c.Show();
         }
         /// <summary>
         /// Turns a JSON array of key/value pairs into log search conditions, then reruns the log
         /// search from the first page.
         /// </summary>
         public void LogSearch(string logStr)
         {
             List<ComboBoxPairs> l = JsonConvert.DeserializeObject<List<ComboBoxPairs>>(logStr);
             List<LogSearchCondition> lsc = new List<LogSearchCondition>();
             foreach (ComboBoxPairs c in l)
             {
                 LogSearchCondition tmp = new LogSearchCondition();
                 // Keys not listed below are skipped, and a value that fails its check adds no
                 // condition.
                 switch (c._Key)
                 {
                     case "ID":
                         if (c._Value.IsInt() && Convert.ToInt32(c._Value) > 0)
                         {
                             tmp.pname = "ID";
                             tmp.val1 = c._Value;
                             lsc.Add(tmp);
                         }
                         break;
                     case "mContent":
                         // Content text needs at least two characters, so a single letter does not
                         // filter.
                         if (!string.IsNullOrWhiteSpace(c._Value) && c._Value.Length>1)
                         {
                             tmp.pname = "mContent";
                             tmp.val1 = c._Value;
                             lsc.Add(tmp);
                         }
                         break;
                     case "mUser":
                         if (!string.IsNullOrWhiteSpace(c._Value) && c._Value != Guid.Empty.ToString())
                         {
                             tmp.pname = "mUser";
                             tmp.val1 = c._Value;
                             lsc.Add(tmp);
                         }
                         break;
                     // The two ends of a date range share one "mDate" condition: the first key
                     // seen creates it, and the second fills the other end of that same entry. For
                     // example, mDate2 then mDate1 gives one condition with val2 set first and
                     // val1 set later.
                     case "mDate1":
                         if (!string.IsNullOrWhiteSpace(c._Value) && c._Value.IsDateTIme())
                         {
                             List<LogSearchCondition> items = lsc.Where(x => x.pname == "mDate").ToList();
                             if (items.Count > 0)
                             {
                                 items[0].val1 = c._Value;
                             }
                             else
                             {
                                 tmp.pname = "mDate";
                                 tmp.val1 = c._Value;
                                 lsc.Add(tmp);
                             }
                         }
                         break;
                     case "mDate2":
                         if (!string.IsNullOrWhiteSpace(c._Value) && c._Value.IsDateTIme())
                         {
                             List<LogSearchCondition> items = lsc.Where(x => x.pname == "mDate").ToList();

                             if (items.Count > 0)
                             {
                                 items[0].val2 = c._Value;
                             }
                             else
                             {
                                 tmp.pname = "mDate";
                                 tmp.val2 = c._Value;
                                 lsc.Add(tmp);
                             }
                         }
                         break;
                     // Same merging as mDate, on a separate "upDate" condition for the second date
                     // field.
                     case "upDate1":
                         if (!string.IsNullOrWhiteSpace(c._Value) && c._Value.IsDateTIme())
                         {
                             List<LogSearchCondition> items = lsc.Where(x => x.pname == "upDate").ToList();

                             if (items.Count > 0)
                             {
                                 items[0].val1 = c._Value;
                             }
                             else
                             {
                                 tmp.pname = "upDate";
                                 tmp.val1 = c._Value;
                                 lsc.Add(tmp);
                             }
                         }
                         break;
                     case "upDate2":
                         if (!string.IsNullOrWhiteSpace(c._Value) && c._Value.IsDateTIme())
                         {
                             List<LogSearchCondition> items = lsc.Where(x => x.pname == "upDate").ToList();

                             if (items.Count > 0)
                             {
                                 items[0].val2 = c._Value;
                             }
                             else
                             {
                                 tmp.pname = "upDate";
                                 tmp.val2 = c._Value;
                                 lsc.Add(tmp);
                             }
                         }
                         break;
                     case "mCategory":
                         if (c._Value.IsInt() && Convert.ToInt32(c._Value) > 0)
                         {
                             tmp.pname = "mCategory";
                             tmp.val1 = c._Value;
                             lsc.Add(tmp);
                         }
                         break;

                     case "tagAuth":
                         if (c._Value.IsInt() && Convert.ToInt32(c._Value) > 0)
                         {
                             {
                                 tmp.pname = "tagAuth";
                                 tmp.val1 = c._Value;
                                 lsc.Add(tmp);
                             }
                         }
                         break;
                 }

             }

             // Filter changes reset paging, so the new results start at page one.
             this.mExternalWPF.pageNumber = 1;
             this.mExternalWPF.listLogSearchConditions = lsc;
             this.mExternalWPF.logPageSearch();
         }

         public void SearchDfn(string searchStr)
         {
             this.mExternalWPF.SearchDfn(searchStr);

         }
         public void Clear()
         {
             this.mExternalWPF.lscClear();
         }

         public void Search(string searchStr)
         {
             this.mExternalWPF.Search(searchStr);


         }
         /// <summary>
         /// Non-integer or non-positive sizes are ignored; a valid size reruns the item search
         /// without resetting the page number.
         /// </summary>
         public void pageSize(string s)
         {
             if (!s.IsInt() || Convert.ToInt32(s) <= 0)
                 return;
             this.mExternalWPF.pSize = Convert.ToInt32(s);
             this.mExternalWPF.pageSearch();

         }
         /// <summary>
         /// The page may call this more than once, but only the first call after construction
         /// searches.
         /// </summary>
         public void pageInit()
         {
             if (firstTime)
             {
                 this.mExternalWPF.pageSearch();
                 firstTime = false;
             }

         }
         public void Reflesh()
         {

             this.mExternalWPF.pageSearch();
         }

         public void LogReflesh()
         {
             this.mExternalWPF.logPageSearch();
         }
         /// <summary>
         /// Text that is not an integer falls back to page 1; zero or negative integers pass
         /// through unchanged.
         /// </summary>
         public void pageNumber(string p)
         {

             if (!p.IsInt())
             {
                 p = "1";

             }
             this.mExternalWPF.pageNumber = Convert.ToInt32(p);

             // pageT 0 reruns the item search and 1 reruns the log search; any other value only
             // stores the page number.
             switch (this.mExternalWPF.pageT) { 
                 case 0:
                     this.mExternalWPF.pageSearch();
                     break;
                 case 1:
                     this.mExternalWPF.logPageSearch();
                     break;
             }
             
         }

         public void ReplyMsg(string id)
         {
             if (!id.IsInt())
                 return;
             // The reply window gets the category id captured at construction.
             ReplyWindow replyWindow = new ReplyWindow(Convert.ToInt32(id),cateId);
             replyWindow.Show();
         }

         public void tagExternal(string s,string ii)
         {
             this.mExternalWPF.tagExternal(s, ii);
         }
         public void tagRemoveExternal(string s, string ii)
         {
             this.mExternalWPF.tagRemoveExternal(s, ii);
         }
         /// <summary>
         /// Non-integer ids are ignored; otherwise the id goes to the item service's Fileback call.
         /// </summary>
         public void FileBack(string id)
         {
             if (!id.IsInt())
                 return;
             this.cisf.Instance.Fileback(Convert.ToInt32(id));

         }

         /// <summary>
         /// Saves the current view as a named navigation tag in the shared GlobalNavigate list.
         /// </summary>
         public void qLink(string s)
         {
             if (string.IsNullOrWhiteSpace(s))
                 return;
             s = s.Trim();
             List<CooNavigateTagDTO> naviList = GlobalNavigate.Instance.navList;
             // The metadata records category, page, current search conditions and page index, so
             // two tags with the same filters and page match.
             Dictionary<string, string> data = new Dictionary<string, string>();
             data.Add("cateId", this.mExternalWPF.cateId.ToString());
             data.Add("pageId", this.mExternalWPF.pageId.ToString());
             data.Add("listSearchConditions", JsonConvert.SerializeObject(this.mExternalWPF.listSearchConditions));
             data.Add("PageIndex", this.mExternalWPF.pageNumber.ToString());
             string MetaStr = JsonConvert.SerializeObject(data);
             // A name already used on this page is refused, and the list is not changed.
             if (naviList.Any(x => x.navigateName == s && x.pageId == this.pageId))
             {
                 System.Windows.MessageBox.Show("标签名已存在");
                 return;
             }
             // The same view saved under another name is refused too; the comparison ignores case
             // in the whole JSON text.
             if (naviList.Any(x => x.MetaData.ToLower() == MetaStr.ToLower() && x.pageId == this.pageId))
             {

                 System.Windows.MessageBox.Show("页面重复");
                 return;
             }
             CooNavigateTagDTO tag = new CooNavigateTagDTO();
             tag.categoryId = cateId;
             tag.MetaData = MetaStr;
             tag.navigateName = s;
             tag.pageId = this.pageId;
             tag.times = 0;
             tag.UserId = CacheDataService.GetCurrentUser();
             tag.vorder = 0;
             // The tag is only added to the in-memory list held by GlobalNavigate; nothing here
             // sends it to the service.
             naviList.Add(tag);
             System.Windows.MessageBox.Show("已保存");
         }

         public void ReadMsg(string id,string b)
         {
             if (!id.IsInt())
                 return;
             // Only "true" in any letter case counts as read; any other text means false.
             bool isRead=b.ToString().ToLower() == "true"?true : false ;
             List<CooMessageRWDTO> msgList = cisf.Instance.SingleMessage(Convert.ToInt32(id), isRead);
             string ms = "<table class='msgDetail'>";
             if (msgList.Count > 0)
             {
                 foreach (CooMessageRWDTO d in msgList)
                 {
                     // Content, creator name and time are HTML-encoded before being placed in the
                     // table markup sent to the page.
                     ms += "<tr><td class='td1' >" + WebUtility.HtmlEncode(d.mContent) + "</td><td class='td2'><i> " + WebUtility.HtmlEncode(CacheDataService.UserName(d.creator)) + "</i></td><td class='td3'><i>" + WebUtility.HtmlEncode(Convert.ToString(d.createTime)) + "</i></td></tr>";
                 }
             }

             ms += "</table>";
             // Hands the message id and the built table to the page's showMsg function; an empty
             // result still sends an empty table.
             this.mExternalWPF.mainBrowser.InvokeScript("showMsg", new object[] { id, ms });
         }
         /// <summary>
         /// Returns the chosen rows to whoever listens to the window's event, then closes the
         /// window.
         /// </summary>
         public void selectIndex(string selectRow)
         {
             // Every entry must carry a leading comma, as in ",checkbox_4,checkbox_9"; a bare
             // "checkbox_4" or an empty string fails.
             Regex reg = new Regex(@"^(,checkbox_(\d+)){1,}$");
             if (!reg.IsMatch(selectRow))
             {
                 // Input that fails the check is treated as no selection: the event is raised with
                 // null rows and the window closes.
                 this.mExternalWPF.OnLwnEvent(new LWNEventArgs(null, this.mExternalWPF._cj, this.mExternalWPF.subpats, this.mExternalWPF.htmlSelect));
                 this.mExternalWPF.Close();
                 return;
             }
             // ",checkbox_4,checkbox_9" becomes "checkbox_4,checkbox_9" and then ids [4, 9].
             selectRow = selectRow.Trim(',');
             List<int> ids = new List<int>();
             foreach (string id in selectRow.Split(','))
             {

                 ids.Add(Convert.ToInt32(Regex.Match(id, @"checkbox_(\d+)").Groups[1].Value));
             }
             List<CooItemPatternDTO> pl = this.mExternalWPF.subpats.Where(x => x.pTypeId == ConstValue.PatternType.Index).ToList();
             Type type = Type.GetType("CyvaVel.Core.StupidDynamic_" + (mExternalWPF.subpats.Count + 3).ToString() + ",CyvaVel.Core", true);
             object dynObj = Activator.CreateInstance(type);
             // Rows are returned only when a join config with a positive joinPatternId exists;
             // otherwise the window stays open and no event is raised.
             if (this.mExternalWPF._cj != null && this.mExternalWPF._cj.joinPatternId >0)
             {
                 List<dynamic> cj = this.mExternalWPF.Context.C;
                 // Uses the same index-column lookup as GetCheckList, keeping the rows whose id is
                 // among the parsed ids.
                 List<object> cs = cj.Where(x => ids.Contains((int)dynObj.GetType().GetProperty("v" + this.mExternalWPF.patternMapping[pl[0].ID].ToString()).GetValue(x, null))).ToList();

                 // If none of the ids match a loaded row, nothing is raised and the window stays
                 // open.
                 if (cs.Count > 0)
                 {
                     this.mExternalWPF.OnLwnEvent(new LWNEventArgs(cs, this.mExternalWPF._cj, this.mExternalWPF.subpats, this.mExternalWPF.htmlSelect));
                     this.mExternalWPF.Close();
                 }
             }

         }
    }
}
