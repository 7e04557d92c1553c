/*
 * Fetches one page of messages from a service, turns each into a display row, fills the shared
 * logContext with that page and its paging and count data, then runs a Razor template over
 * logContext and shows the HTML in an embedded WebBrowser. logPageSearch does fetch and render in
 * sequence on the calling thread. logLoadingMainWindow runs the setup of the logAsb assembly and
 * logDataPrepare on a BackgroundWorker, then renders on completion. Rendering needs logAsb set and
 * logContext filled first.
 */
using System;
using RazorHosting;
using System.Windows;
using System.Reflection;
using System.Windows.Controls;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using MahApps.Metro.Controls;
using CyvaVel.WcfClient;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Service;
using System.Windows.Shell;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using CyvaVel.WcfCommon.DTO;
using System.Linq;
using System.ComponentModel;
using Microsoft.CSharp.RuntimeBinder;
using System.Runtime.CompilerServices;

namespace CyvaVel.WcfClient
{
    public partial class ListWnd:MetroWindow, IDisposable
    {
        public void logPageSearch()
        {
            // Must run before rendering, because logRenderHtml reads only what this step leaves in
            // logContext.
            logDataChange();
            logRenderHtml();
        }

        public event EventHandler<LWNEventArgs> lwnEvent
        {
            add { cgm += value; }
            remove { cgm -= value; }
        }

        public void OnLwnEvent(LWNEventArgs e)
        {
            // Copying the delegate first means a handler removed after the null check cannot make
            // the call fail.
            var ch = cgm;
            if (ch != null)
                ch(this, e);
        }

        private void logDataChange()
        {
            // Cleared so the render does not show statistics left from an earlier page.
            logContext.statisticStr = "";
            logContext.cateId = cateId;
            logContext.lsc  = listLogSearchConditions ; 
            int pageNumber = this.pageNumber;
            // Page size is fixed here, so every request and the page count below use 20 rows.
            int pageSize = 20;

            CooMessageRWListDTO cmbs =  cisf.Instance.ListCooMessage( listLogSearchConditions,  cateId,
                pageNumber, pageSize );

            var list = from c in cmbs.listItems
                              select new CooMessageViewDTO()
                              {
                                  categoryName = CacheDataService.CategoryName(c.categoryId) ,
                                  ID = c.ID, 
                                  mContent = "(" + c.mCount + ")" + lenTrim(Regex.Replace(c.mContent, "<[^>]*?>", ""), 100), 
                                  creator = CacheDataService.UserName(c.creator),
                                  replyUser = CacheDataService.UserName(c.replyUser),
                                  createTime = c.createTime,
                                  updateTime = c.updateTime,
                                  itemId = c.itemId,
                                  tag = TagStrs(c.tagAuthList),
                                  BooleanPropertyOnObjectBoundToRow = c.isRead,
                                  mCount = c.mCount,
                                  BoolNeedFeedBack = c.needFeedBack,
                                  FileBack = c.status > 0 ? S.G("guiDang") : S.G("yiGuiDang")
                              };

            // Enumerating here runs the query once, and the rows end up in a plain object list.
            var listObj = new List<Object>();
            foreach (var v in list )
            {
                listObj.Add(v);
            }

            logContext.C = listObj;

            ip.PageNumber = pageNumber;
            ip.PageSize = pageSize;
            ip.StatisticsSTR = logContext.statisticStr;

            ip.totalCount = cmbs.itemCount;
            // Ceiling division: 45 items give 45 / 20 + 1 = 3 pages, 40 give 2, and 0 gives 0.
            ip.TotalPages = cmbs.itemCount % pageSize == 0 ? cmbs.itemCount / pageSize : cmbs.itemCount / pageSize + 1;

            logContext.pageStr =  CustomPager.cpager(ip, "", "");

            logContext.totalCount = cmbs.itemCount;
            logContext.feedbackCount = cmbs.feedbackCount;
            logContext.unreadCount = cmbs.unreadCount;
        }

        private void logRenderHtml()
        {
            // Pads every comma with spaces for display.
            if (!string.IsNullOrWhiteSpace(logContext.statisticStr))
                logContext.statisticStr = logContext.statisticStr.Replace(",", "     ,      ");
            
            var codeTypes = logAsb.GetTypes();

            // The template is the first type found in the assembly held in logAsb.
            var razorTemplate = Activator.CreateInstance(codeTypes[0]) as RazorTemplateBase;

            try
            {
                razorTemplate.Context = logContext;
                razorTemplate.Execute();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                razorTemplate.Response.Dispose();
            }
            var output = razorTemplate.Response.ToString();
            var errorMessage = Host.ErrorMessage;
            // A null result falls back to the host's error message.
            if (output == null)
            {
                MessageBox.Show(errorMessage);
                return;
            }

            // The template output replaces the {{body}} placeholder in the surrounding page
            // markup.
            output = logNonBodyPart.Replace("{{body}}", output);

            // Queued on the browser's dispatcher, so navigation happens on its thread even when
            // this method runs after a worker.
            mainBrowser.Dispatcher.BeginInvoke(
                (Action)(() =>
                {
                    this.mainBrowser.NavigateToString(output);
                })
                );
        }

        private bool IsMainBrowserSink(System.Windows.Interop.IKeyboardInputSite s)
        {
            // True only for this exact browser instance, compared by reference.
            return ReferenceEquals(s.Sink, this.mainBrowser);
        }

        public void logLoadingMainWindow()
        {
            pageT = 1;

            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += delegate(object o, DoWorkEventArgs ea)
            {
                // Assembly creation and data preparation run on the worker thread, so the window
                // stays responsive.
                ea.Result = SysLog.Run(() =>
                {
                    // The assembly is built on the first load only and reused afterwards.
                    if (logAsb == null )
                        logCreateAssembly();

                    logDataPrepare();
                }, Dispatcher);
            };

            // Rendering runs on completion, after the worker has filled the context.
            bw.RunWorkerCompleted +=  delegate(object o, RunWorkerCompletedEventArgs ea)
            {
                // Renders only when the value that SysLog.Run returned is true.
                if ((bool)ea.Result)
                    logRenderHtml();
            };

            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Builds the window in code: the WebBrowser fills the window and shares one context menu
        /// with it.
        /// </summary>
        public void InitializeComponent()
        {
            Closing += MetroWindow_Closing;
            SizeChanged += MetroWindow_SizeChanged;

            var contextMenu = new ContextMenu();
            contextMenu.Opened += ContextMenu_Opened;
            ContextMenu = contextMenu;
            // ContextMenuInit fills the menu under this key; the page's oncontextmenu opens it.
            Resources["GirdContextMenu"] = contextMenu;

            mainBrowser = new WebBrowser();
            mainBrowser.ContextMenu = contextMenu;
            Content = mainBrowser;
        }
    }
}
