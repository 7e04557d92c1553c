/*
 * Renders the list window's page by filling a ListContext2 from cached categories, pages,
 * patterns, statuses and users, then running a Razor template from asb against it. The template
 * output is wrapped in nonBodyPart, and partial-page placeholders are expanded in the result.
 * pageClear and pageSearch run dataChange on a thread-pool thread through SysLog.Run; when that
 * returns true, they marshal RenderHtml back to the window's dispatcher. A refresh render replaces
 * the browser's whole document, while a plain render passes only the listing table's inner markup
 * to the page's updateTable script. dataPrepare creates the Context and ip objects that the other
 * paths read.
 */
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfCommon.DTO;

using MahApps.Metro.Controls;
using Microsoft.Win32;
using Newtonsoft.Json;
using RazorHosting;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using System.Windows.Threading;
using CyvaVel.WcfCommon.Entities;


namespace CyvaVel.WcfClient
{
    public partial class ListWnd : MetroWindow, IDisposable
    {
        /// <summary>
        /// Each actionStr key that equals "__p" plus the ID of a cached List-type page is rendered
        /// with PartialRender, and the output replaces every "{CooPage:__p&lt;ID&gt;}" placeholder
        /// in the body. Keys matching no page, and pages of other types, leave the body unchanged.
        /// </summary>
        private string ReplacePartialPage(string body)
        {
            foreach (KeyValuePair<string, string> keyValuePair in actionStr)
            {
                // Key "__p12", for example, matches only the cached page whose ID is 12.
                CooPageDTO temp = CacheDataService.listCooPageDTOs().Find((x) => { return "__p" + x.ID == keyValuePair.Key; });
                if (temp != null)
                {
                    if (temp.pageType == ConstValue.PageType.List)
                    {

                        SystemContext context = new SystemContext();
                        context.allowedCategories = CacheDataService.listCategory();
                        context.allowedPages = CacheDataService.allowPages();
                        // The partial context gets a fixed cacheSecs of 900 and an empty query
                        // string, not this window's qstring.
                        context.cacheSecs = 900;
                        context.currentRoles = z.CurrentRolesDTO();
                        context.currentUser = z.CurrentcUser();
                        context.queryString = String.Empty;
                        PartialRender pr = new PartialRender(context, temp.ID, Host);
                        // The lazy \s*? lets whitespace sit before the closing brace, and
                        // Regex.Replace substitutes every occurrence.
                        body = Regex.Replace(body, "{CooPage:__p" + temp.ID + "\\s*?}", pr.Render());
                    }
                }
            }
            return body;
        }
        private void RenderHtml(bool reflesh)
        {
            if (!String.IsNullOrWhiteSpace(Context.statisticStr))
            {
                // Commas in the statistics text get runs of spaces on both sides, so "a,b" shows
                // with a wide gap around the comma.
                Context.statisticStr = Context.statisticStr.Replace(",", "     ,      ");
            }

            // The first type in the compiled assembly asb is taken as the template class and
            // created through its parameterless constructor.
            Type type = asb.GetTypes()[0];
            var instance = Activator.CreateInstance(type) as RazorTemplateBase;
            try
            {
                instance.Context = Context;

                instance.Execute();
            }
            catch (Exception ex)
            {
                // A template exception shows its message and leaves the browser as it was; the
                // finally block still disposes the Response.
                System.Windows.MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                instance.Response.Dispose();//释放输出浏览器的内容，不然会保留一些重复的一遍内容在新的页面上
            }

            string result = instance.Response.ToString();

            if (result == null)
            {
                // When the template yields null, the host's ErrorMessage is shown instead and
                // nothing is rendered.
                System.Windows.MessageBox.Show(Host.ErrorMessage);
                return;
            }

            // Partials are expanded after wrapping, so placeholders in the nonBodyPart frame are
            // replaced as well as those in the template output.
            result = nonBodyPart.Replace("{{body}}", result);
            result = ReplacePartialPage(result);

            if (reflesh)
            {
                if (this.mainBrowser.Dispatcher != null)
                {

                    // Navigation is posted with BeginInvoke, so it runs after the dispatcher's
                    // current work.
                    this.mainBrowser.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.mainBrowser.NavigateToString(result);
                    }));
                }
            }
            else
            {
                // The lookbehind needs an opening table tag whose attributes contain
                // class="listing. The Open balancing group then counts nested table tags, and
                // (?(Open)(?!)) rejects unbalanced input. The lookahead stops before the matching
                // </table>, so the result is that table's inner HTML without its own tags.
                var regex = new Regex(@"(?isx)(?<=<table[^>]*class=""listing[^>]*>)(?><table[^>]*>(?<Open>)|</table>(?<-Open>)|(?:(?!</?table\b).)*)*(?(Open)(?!))(?=</table>)", RegexOptions.IgnoreCase);
                // With no listing table, Value is an empty string and updateTable receives "".
                result = regex.Match(result).Value;

                // InvokeScript calls updateTable in the loaded document, so a page defining that
                // function must already be shown, as after a refresh render.
                mainBrowser.InvokeScript("updateTable", new Object[] { result });
            }
        }
        /// <summary>
        /// Default render updates only the listing table, keeping the surrounding page.
        /// </summary>
        private void RenderHtml()
        {
            RenderHtml(false);
        }

        /// <summary>
        /// Reloads the data off the UI thread, then re-renders the whole document.
        /// </summary>
        public void pageClear()
        {
            ThreadPool.QueueUserWorkItem((state) =>
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                }));
                // A false result from SysLog.Run stops the render.
                if (!SysLog.Run(dataChange, this.Dispatcher))
                {
                    return;
                }

                this.Dispatcher.BeginInvoke(new Action(() =>
                 {

                     RenderHtml(true);
                 }));
            });//线程池启动
        }
        /// <summary>
        /// Same flow as pageClear, but the render swaps only the table contents.
        /// </summary>
        public void pageSearch()
        {
            ThreadPool.QueueUserWorkItem((state) =>
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                }));
                if (!SysLog.Run(dataChange, this.Dispatcher))
                {
                    return;
                }

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    RenderHtml();
                }));

            });//线程池启动
        }
        /// <summary>
        /// Refreshes Context from the window's current cateId, search conditions and qstring,
        /// keeping the sources built by dataPrepare. Find returns null when no page in the category
        /// has pageId, so .UIname then throws NullReferenceException.
        /// </summary>
        private void dataChange()
        {
            string uiname = CacheDataService.listCooPageDTOs(this.cateId).Find((x) => { return x.ID == this.pageId; }).UIname;
            this.pageName = CacheDataService.listCooPageDTOs(this.cateId).Find((x) => { return x.ID == this.pageId; }).pageName;

            List<CooItemPatternDTO> pats = CacheDataService.listPatternDTOs(this.cateId);
            List<CooStatusDTO> status = CacheDataService.listStatus(this.cateId);

            Context.statisticStr = "";
            Context.cateId = this.cateId;
            Context.lsc = this.listSearchConditions;
            Context.queryString = qstring;

            loadListCooItem(listSearchConditions, pageNumber, pSize);

        }

        /// <summary>
        /// Joins the list's tagAuthId values with the cached tag auths by ID and comma-joins their
        /// names in list order; IDs without a match are skipped. Names A and B build ",A,B", and
        /// dropping the first character gives "A,B"; an empty list gives "".
        /// </summary>
        private String TagStrs(List<CooTagAuthListDTO> list)
        {
            var str = string.Empty;
            var authDtoList = CacheDataService.listTagAuth();
            var names = from c in list
                        join d in authDtoList on c.tagAuthId equals d.ID
                        select new { tagName = d.tagName };
            foreach (var a in names)
            {
                str += "," + a.tagName;
            }
            if (str.Length > 1)
            {
                str = str.Substring(1);
            }
            return str;
        }

        /// <summary>
        /// Resets paging to the first page, creates a fresh Context, builds dropdown sources for
        /// the fields of child list pages, and then runs ItemOrderInit and loadListCooItem2.
        /// </summary>
        private void dataPrepare()
        {
            ip = new IcustomPage();
            this.pageNumber = 1;
            
            string uiname = CacheDataService.listCooPageDTOs(this.cateId).Find((x) => { return x.ID == this.pageId; }).UIname;
            this.pageName = CacheDataService.listCooPageDTOs(this.cateId).Find((x) => { return x.ID == this.pageId; }).pageName;

            List<CooItemPatternDTO> pats = CacheDataService.listPatternDTOs(this.cateId);
            List<CooStatusDTO> status = CacheDataService.listStatus(this.cateId);
            List<cUser> listcUsr = CacheDataService.listCusers();
            Context = new ListContext2();
            Context.statisticStr = "";
            Context.cateId = this.cateId;
            Context.source = new Dictionary<string, List<ComboBoxPairs>>();
            Context.lsc = this.listSearchConditions;
            Context.queryString = String.Empty;

            // Collects the elements of List-type pages whose parentId is this page, within the
            // same category.
            var peles = (from d in CacheDataService.listCooPageDTOs(this.cateId)
                         where d.parentId == pageId && d.pageType == ConstValue.PageType.List
                         from ele in CacheDataService.listCooPageElementDTOs(cateId)
                         where d.ID == ele.pageId
                         select ele).ToList();
            // Pairs each element with its pattern by patternId, carrying the pattern's ID as ID;
            // elements whose pattern is not in this category are dropped.
            var pElements = (from a in peles
                             from b in pats
                             where a.patternId == b.ID
                             select new { ID = b.ID, pTypeId = b.pTypeId, eName = b.eName, CooPageElementDTO = a }).ToList();
            foreach(var l in pElements)
            {

                switch (l.pTypeId)
                {
                    case ConstValue.PatternType.MultiSelectWord:
                    case ConstValue.PatternType.SystemStatus:
                    case ConstValue.PatternType.MultiSelect:

                        // Status choices are the field's own statuses, as S lists them for a
                        // page's status fields.
                        var statusSub = status.Where(x => x.patternId == l.ID).ToList();

                        List<ComboBoxPairs> sourcestatus = new List<ComboBoxPairs>();
                        // A placeholder entry with value "0" heads the list.
                        sourcestatus.Add(new ComboBoxPairs("请选择", "0"));
                        // Statuses follow statusOrder, each entry's value being the status ID as a
                        // string.
                        sourcestatus.AddRange(from s in statusSub.OrderBy(x => x.statusOrder) select new ComboBoxPairs(s.statusName, s.ID.ToString()));

                        // If two elements share the same pattern ID the later one replaces the
                        // earlier, since the key is "__c" plus that ID.
                        Context.source["__c" + l.ID] = sourcestatus;
                        break;

                    case ConstValue.PatternType.MultiUser:
                    case ConstValue.PatternType.NamePlus:

                        // Uses the statuses of the group named by the element's rtTypeId.
                        var statusSub2 = status.Where(x => x.statusGroupId == l.CooPageElementDTO.rtTypeId).ToList();
                        // A user is listed for every status whose name occurs, case-insensitively,
                        // inside the user's RoleIds. RoleIds "Admin,Editor" with statuses "admin"
                        // and "editor" lists the user twice, and status "Edit" also matches
                        // "Editor".
                        var cusers = from a in statusSub2
                                     from b in listcUsr
                                     where b.RoleIds.ToLower().Contains(a.statusName.ToLower())
                                     select new { ID = b.UserId.ToString(), statusName = b.XingMing };


                        var sourceusers = new List<ComboBoxPairs>();
                        // The placeholder's value is the empty Guid string, not "0".
                        sourceusers.Add(new ComboBoxPairs("请选择", Guid.Empty.ToString()));
                        sourceusers.AddRange(from s in cusers select new ComboBoxPairs(s.statusName, s.ID));

                        Context.source["__c" + l.ID] = sourceusers;


                        break;

                    default: break;
                }
            }
            ItemOrderInit();
            loadListCooItem2(listSearchConditions, pageNumber, pSize);

        }

        /// <summary>
        /// Ignores lsc, pageIndex and pageSize. It sets empty rows, zero counts and a page-1 pager
        /// sized by the pSize field, then returns 0.
        /// </summary>
        protected int loadListCooItem2(List<SearchCondition> lsc, int pageIndex, int pageSize)
        {
            #region apply
            Context.C = new List<object>();
            Context.R = new Dictionary<string, List<object>>();
            Context.IsTagEditable = false;
            Context.statisticStr = "";
            ip.PageNumber = 1;
            ip.PageSize = pSize;
            ip.StatisticsSTR = Context.statisticStr;
            ip.totalCount = 0;
            ip.TotalPages = 0;
            // The pager markup is built from ip with empty extra strings.
            Context.pageStr = CustomPager.cpager(ip, "", "");
            Context.totalCount = 0;
            return 0;
            #endregion
        }

    }
}
