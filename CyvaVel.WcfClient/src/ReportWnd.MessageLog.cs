/*
 * Drives the message-log view of ReportWnd. logDataChange asks the service for one page of
 * messages, maps each into a display DTO with resolved names and shortened text, and stores the
 * rows and pager figures in logContext. logRenderHtml then runs the compiled Razor template in
 * logAsb against logContext, splices the output into logNonBodyPart and shows it in mainBrowser.
 * logContext must be filled before rendering, which logPageSearch does in order on the calling
 * thread. logLoadingMainWindow does the compile and data work on a background worker and renders
 * only when that succeeded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ServiceModel;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfClient.ClientCore;
using System.Reflection;
using System.Runtime.InteropServices.ComTypes;
using CyvaVel.WcfClient.ClientCore.Service;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using RazorHosting;
using System.Resources;
using System.Windows.Threading;
using System.ComponentModel;
using MahApps.Metro.Controls;
namespace CyvaVel.WcfClient
{
    public partial class ReportWnd : MetroWindow 
    {
        private void logDataChange()
        {
            // Cleared here, so the comma padding in logRenderHtml is skipped unless something
            // refills it before rendering.
            logContext.statisticStr = "";
            logContext.cateId = cateId;
            logContext.lsc = listLogSearchConditions;
            int lpageNumber = pageNumber;
            // The fixed page size of 20 is used for the request, ip.PageSize and the page count
            // alike.
            int lpageSize = 20;
            CooMessageRWListDTO xx = cisf.Instance.ListCooMessage(listLogSearchConditions, cateId, pageNumber, lpageSize);
            // mContent drops anything matching <...>, keeps the count as a prefix and passes the
            // rest to lenTrim with 100, e.g. mCount 3 and "<p>Hi</p>" give "(3)" + lenTrim("Hi",
            // 100); a null needFeedBack stays null, and a null or non-positive status picks the
            // "yiGuiDang" text, otherwise "guiDang".
            List<CooMessageViewDTO> nitems = xx.listItems.Select(c => new CooMessageViewDTO
                                                              {
                                                                  categoryName = CacheDataService.CategoryName(c.categoryId),
                                                                  ID = c.ID,
                                                                  mContent = "(" + c.mCount + ")" + lenTrim(System.Text.RegularExpressions.Regex.Replace(c.mContent, "<[^>]*?>", ""), 100),
                                                                  creator = CacheDataService.UserName(c.creator),
                                                                  replyUser = CacheDataService.UserName(c.replyUser),
                                                                  createTime = c.createTime,
                                                                  updateTime = c.updateTime,
                                                                  itemId = c.itemId,
                                                                  tag = TagStrs(c.tagAuthList),
                                                                  BooleanPropertyOnObjectBoundToRow = c.isRead,
                                                                  mCount=c.mCount,
                                                                  BoolNeedFeedBack = c.needFeedBack==null?(int?)null:(int)c.needFeedBack,
                                                                  FileBack = c.status == null || c.status <= 0 ? S.G("yiGuiDang") : S.G("guiDang")
                                                              }).ToList();
            List<object> logItems = new List<object>();
            foreach (CooMessageViewDTO i in nitems)
            {
                logItems.Add(i);
            }
            logContext.C = logItems;
            ip.PageNumber = lpageNumber;
            ip.PageSize = lpageSize;
            ip.StatisticsSTR = logContext.statisticStr;
            ip.totalCount = xx.itemCount;
            // Rounds the page count up: 45 items gives 45 % 20 = 5, so 2 + 1 = 3 pages; 40 gives
            // 2; 0 gives 0.
            ip.TotalPages = (xx.itemCount % lpageSize == 0) ? xx.itemCount / lpageSize : (xx.itemCount / lpageSize) + 1;
            // Built after every ip field above is set, since the pager text is generated from ip.
            logContext.pageStr = CustomPager.cpager(ip, "", "");
            logContext.totalCount = xx.itemCount;
            logContext.feedbackCount = xx.feedbackCount;
            logContext.unreadCount = xx.unreadCount;
        }

        void logRenderHtml()
        {
            if (!string.IsNullOrWhiteSpace(logContext.statisticStr))
            {
                logContext.statisticStr = logContext.statisticStr.Replace(",", "     ,      ");
            }
            // Only the first type in the assembly is instantiated as the template; logAsb must
            // already be compiled, which logPageSearch does not check.
            Type[] types = logAsb.GetTypes();
            var template = Activator.CreateInstance(types[0]) as RazorTemplateBase;
            try
            {
                template.Context = logContext;
                template.Execute();
            }
            catch (Exception ex)
            {
                // On a template error the message is shown and nothing is navigated; the finally
                // block still runs.
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            { 
                template.Response.Dispose();
            }
            string s = template.Response.ToString();

            if (s == null)
            {
                // A null result shows Host.ErrorMessage instead of rendering.
                MessageBox.Show(Host.ErrorMessage);
                return;
            }
            // The template output replaces the {{body}} placeholder in the surrounding page text.
            s = logNonBodyPart.Replace("{{body}}", s);
            // Queued on the browser's dispatcher so navigation runs on the thread owning the
            // control, whichever thread called this.
            mainBrowser.Dispatcher.BeginInvoke(new Action(() =>
            {
                mainBrowser.NavigateToString(s);
            }));
        }
        public void logPageSearch()
        {
            // Data must be refreshed first because the render reads only logContext.
            logDataChange();
            logRenderHtml();
        }
        #region 加载主窗体
        public void logLoadingMainWindow()
        {
            pageT = 1;
            BackgroundWorker m = new BackgroundWorker();
            m.DoWork += new DoWorkEventHandler(delegate(object o, DoWorkEventArgs ea)
            {
                // Compiling and the server query run on this pool thread, so the window stays
                // responsive; the render waits for them.
                ea.Result = SysLog.Run(() =>
                {
                    // The template assembly is compiled once and reused on later loads.
                    if (logAsb == null)
                        logCreateAssembly();
                    logDataPrepare();
                }, this.Dispatcher);
            });
            m.RunWorkerCompleted += delegate(object o, RunWorkerCompletedEventArgs ea)
            {
                // Result holds SysLog.Run's outcome; rendering happens only when it reports
                // success.
                if ((bool)ea.Result)
                    logRenderHtml();
            };
            m.RunWorkerAsync();
        }
        #endregion

        /// <summary>
        /// The _contentLoaded flag makes repeated calls do nothing; the window and the browser
        /// share one ContextMenu instance.
        /// </summary>
        public void InitializeComponent()
        {
            if (_contentLoaded)
                return;
            _contentLoaded = true;
            this.Closing += MetroWindow_Closing;
            this.SizeChanged += MetroWindow_SizeChanged;
            ContextMenu menu = new ContextMenu();
            menu.Opened += ContextMenu_Opened;
            this.ContextMenu = menu;
            // ContextMenuInit fills the menu under this key; the page's oncontextmenu opens it.
            this.Resources["GirdContextMenu"] = menu;
            mainBrowser = new WebBrowser();
            mainBrowser.ContextMenu = menu;
            Grid root = new Grid();
            root.Children.Add(mainBrowser);
            this.Content = root;
        }

    }

}
