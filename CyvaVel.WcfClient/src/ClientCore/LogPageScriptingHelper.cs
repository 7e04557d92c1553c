/*
 * Bridges script calls from the log page's embedded browser to the WPF LogPage and the item
 * service. Script passes every argument as a string, so each public method first checks it
 * (integer or date tests) and quietly ignores or defaults bad input instead of throwing. Search,
 * refresh and paging all end the same way: they set state on the LogPage (page number, condition
 * list) and call its logPageSearch, so the page, not this helper, holds the query state. ReadMsg
 * goes the other way, rendering a message thread as an HTML table and handing it back to the
 * page's showMsg script function.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging; //for SystemIcons
using System.Windows.Controls;
using System.Windows.Media.Animation;//for Storyboard


using System.Collections.Generic;
using System.Linq;


using System.Runtime.Serialization.Formatters.Binary;



using Microsoft.CSharp.RuntimeBinder;
using binder = Microsoft.CSharp.RuntimeBinder.Binder;

using CyvaVel.Core;


using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.DTO;

using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Service;

using Newtonsoft.Json;

namespace CyvaVel.WcfClient.ClientCore
{
    // Define a class to be exposed to the Web Browser as a COM object  
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public class LogPageScriptingHelper : BaseScriptingHelper
    {
        /// <summary>
        /// The owning page; every action reads its browser or writes its search state through this
        /// reference, so it has to be set before script can call in.
        /// </summary>
        LogPage mExternalWPF = null;

        /// <summary>
        /// Copies the page's browser, category and page identifiers into the base fields and
        /// creates the service factory that FileBack and ReadMsg call through.
        /// </summary>
        public  LogPageScriptingHelper(LogPage w)
        {
            mExternalWPF = w;
            wb = w.mainBrowser;

            this.subpats = subpats;

            this.cateId = w.cateId;

            this.pageId = w.pageId;

            this.firstTime = true;

            cisf = new CooItemServiceFactory();
        }

        public void LogView()
        {
            this.mExternalWPF.logLoadingMainWindow();
        }

        public void Html()
        {
            // Reads the live DOM of the embedded browser, so the editor shows the markup as script
            // has changed it since load.
            mshtml.HTMLDocument doc = (mshtml.HTMLDocument)this.mExternalWPF.mainBrowser.Document;
            string i = doc.documentElement.outerHTML;

            ShowEditor editor = new ShowEditor(i);
            editor.Show();
        }

        public void LogSearch(string logStr)
        {
            // Parses the script's JSON into key/value pairs; any key not handled by the switch
            // below yields no condition.
            List<ComboBoxPairs> lmodels = (List<ComboBoxPairs>)Newtonsoft.Json.JsonConvert.DeserializeObject<List<ComboBoxPairs>>(logStr);
            List<LogSearchCondition> lcs = new List<LogSearchCondition> { };
            foreach (var x in lmodels)
            {
                LogSearchCondition lc = new LogSearchCondition { };
                switch (x._Key)
                {
                    case "ID":
                        {
                            // Zero or negative ids mean no filter, so a value of "0" adds nothing.
                            if (x._Value.IsInt() && Convert.ToInt32(x._Value) > 0)
                            {
                                lc.pname = "ID";
                                lc.val1 = x._Value;
                                lcs.Add(lc);
                            }
                            break;
                        }
                    case "mContent":
                        {
                            // A content filter needs at least two characters: "a" is dropped, "ab"
                            // becomes a condition.
                            if (!String.IsNullOrWhiteSpace(x._Value) && x._Value.Length > 1)
                            {
                                lc.pname = "mContent";
                                lc.val1 = x._Value;
                                lcs.Add(lc);
                            }
                            break;
                        }
                    case "mUser":
                        {
                            if (!String.IsNullOrWhiteSpace(x._Value))
                            {
                                // The all-zero Guid string stands for no user chosen, so it adds
                                // no condition.
                                if (x._Value != Guid.Empty.ToString())
                                {
                                    lc.pname = "mUser";
                                    lc.val1 = x._Value;
                                    lcs.Add(lc);
                                }
                            }
                            break;
                        }
                    case "mDate1":
                        {
                            if (string.IsNullOrWhiteSpace(x._Value) || !x._Value.IsDateTIme())
                            {
                                break;
                            }

                            // mDate1 and mDate2 share one "mDate" condition: whichever arrives
                            // first creates it and the other only fills its own bound, so input
                            // order does not matter; mDate2 then mDate1 still gives one condition
                            // with val2 and then val1 set.
                            List<LogSearchCondition> e = lcs.Where(_x => _x.pname == "mDate").ToList();
                            if (e.Count > 0)
                            {
                                e[0].val1 = x._Value;
                            }
                            else
                            {
                                lc.pname = "mDate";
                                lc.val1 = x._Value;
                                lcs.Add(lc);
                            }

                            break;
                        }
                    case "mDate2":
                        {
                            if (string.IsNullOrWhiteSpace(x._Value) || !x._Value.IsDateTIme())
                            {
                                break;
                            }

                            List<LogSearchCondition> e = lcs.Where(_x => _x.pname == "mDate").ToList();
                            if (e.Count > 0)
                            {
                                e[0].val2 = x._Value;
                            }
                            else
                            {
                                lc.pname = "mDate";
                                lc.val2 = x._Value;
                                lcs.Add(lc);
                            }

                            break;
                        }
                    case "upDate1":
                        {
                            if (string.IsNullOrWhiteSpace(x._Value) || !x._Value.IsDateTIme())
                            {
                                break;
                            }

                            // Same pairing for "upDate": upDate1 fills val1 and upDate2 fills
                            // val2 on one shared condition.
                            List<LogSearchCondition> e = lcs.Where(_x => _x.pname == "upDate").ToList();
                            if (e.Count > 0)
                            {
                                e[0].val1 = x._Value;
                            }
                            else
                            {
                                lc.pname = "upDate";
                                lc.val1 = x._Value;
                                lcs.Add(lc);
                            }

                            break;
                        }
                    case "upDate2":
                        {
                            if (string.IsNullOrWhiteSpace(x._Value) || !x._Value.IsDateTIme())
                            {
                                break;
                            }

                            List<LogSearchCondition> e = lcs.Where(_x => _x.pname == "upDate").ToList();
                            if (e.Count > 0)
                            {
                                e[0].val2 = x._Value;
                            }
                            else
                            {
                                lc.pname = "upDate";
                                lc.val2 = x._Value;
                                lcs.Add(lc);
                            }

                            break;
                        }
                    case "mCategory":
                        {
                            if (x._Value.IsInt() && Convert.ToInt32(x._Value) > 0)
                            {
                                lc.pname = "mCategory";
                                lc.val1 = x._Value;
                                lcs.Add(lc);
                            }
                            break;
                        }
                    case "tagAuth":
                        {
                            //pick out by id
                            if (x._Value.IsInt() && Convert.ToInt32(x._Value) > 0)
                            {
                                lc.pname = "tagAuth";
                                lc.val1 = x._Value;
                                lcs.Add(lc);
                            }
                            break;
                        }                    
                }
            }

            // Resets to page 1 because the new filter may yield fewer pages than the page
            // currently shown; the condition list is replaced as a whole, not merged with earlier
            // conditions.
            this.mExternalWPF.pageNumber = 1;
            this.mExternalWPF.listLogSearchConditions = lcs;
            this.mExternalWPF.logPageSearch();
        }

        public void LogReflesh()
        {
            // Reruns the search with the page's stored conditions and page number unchanged.
            this.mExternalWPF.logPageSearch();
        }

        public void pageNumber(string p)
        {
            // Non-numeric input such as "" or "abc" falls back to page 1; numeric values are used
            // as given.
            if (!p.IsInt())
            {
                p = "1";
            }
            this.mExternalWPF.pageNumber = Convert.ToInt32(p);
            this.mExternalWPF.logPageSearch();
        }

        public void ReplyMsg(string id)
        {
            if (!id.IsInt())
            {
                return;
            }

            ReplyWindow innerReplyWindow = new ReplyWindow(Convert.ToInt32(id),this.cateId);
            // ShowDialog blocks this script call until the reply window closes.
            innerReplyWindow.ShowDialog();
               
        }

        public void FileBack(string id)
        {
            if (!id.IsInt())
            {
                return;
            }

            // Reached only with a numeric id; anything else returns early without calling the
            // service.
            this.cisf.Instance.Fileback(Convert.ToInt32(id));
        }

        public void ReadMsg(string id, string b)
        {
            if (!id.IsInt())
            {
                return;
            }

            int _id = Convert.ToInt32(id);

            // Compared case-insensitively: "True" or "TRUE" give true, anything else, including
            // "1", gives false.
            bool _b = b.ToString().ToLower() == "true";

            List<CooMessageRWDTO> a = this.cisf.Instance.SingleMessage(_id, _b);

            #region render-html

            string h = "<table class='msgDetail'>";
            // Sorted oldest first so the thread reads in time order whatever order the service
            // returns.
            a = a.OrderBy(x => x.createTime).ToList();
            // With no messages the empty table markup is still sent to the page.
            if (a.Count > 0)
            {
                foreach (var x in a)
                {
                    // Content and user name are HTML-encoded because the string is injected into
                    // the page as markup; the timestamp is concatenated as it is.
                    h += "<tr>"
                        + "<td class='td1' >"
                        + System.Net.WebUtility.HtmlEncode(x.mContent)
                        + "</td>"
                        + "<td class='td2'><i> " + System.Net.WebUtility.HtmlEncode(CacheDataService.UserName(x.creator)) + "</i></td>"
                        + "<td class='td3'><i>" + x.createTime + "</i></td>"
                        + "</tr>";  
                }
            }
           

            h += "</table>";

            #endregion

            // Passes the id string as received, together with the markup, to the page's showMsg
            // function.
            this.mExternalWPF.mainBrowser.InvokeScript("showMsg", id, h);
        }

    }

}
