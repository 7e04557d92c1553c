/*
 * Runs the report window's row context-menu commands against rows that are ticked in the embedded
 * browser page, and loads the window's data in the background. Every command that needs a
 * selection first runs the page's getChecked script and then parses row ids out of
 * selectHtmlcheckBox. Bulk commands take every ticked id, while single-row commands take only the
 * first. Delete and restore calls go through cisf.Instance with the current cateId, and pageSearch
 * then reloads the page. LoadingMainWindow prepares data on a pool thread, then returns to the
 * dispatcher to set the title, hook the browser, build the context menu and render.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using CyvaVel.WcfCommon.DTO;
using System.Threading;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfClient.ClientCore.Caching;
using System.Data;
using MahApps.Metro.Controls;
using CyvaVel.WcfCommon.Entities;
namespace CyvaVel.WcfClient
{
    public partial class ReportWnd : MetroWindow
    {
        /// <summary>
        /// Tag is dynamic, so ID and cateId are bound at runtime. The CreateWindow opens only when
        /// the first ticked row gives a positive id.
        /// </summary>
        void muSp_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var mu = ((System.Windows.Controls.MenuItem)(sender));
            dynamic para = mu.Tag;
            int id = Convert.ToInt32(para.ID);
            int paraCateId = Convert.ToInt32(para.cateId);
            int itemId = this.GetCheckbox();
            if (itemId > 0)
            {
                var wnd = new CreateWindow(id, paraCateId, itemId);
                wnd.Show();
            }
        }
        
        /// <summary>
        /// Returns every ticked id in the order it appears in the selection string. It returns an
        /// empty list when Context.C is empty or the string is blank, so callers only need to check
        /// Count.
        /// </summary>
        private List<int> GetCheckboxList()
        {
            var list = new List<int>();
            if (Context.C.Count == 0)
            {
                return list;
            }

            // selectHtmlcheckBox is read right after this script call, so it must hold the current
            // selection by the time the call returns.
            mainBrowser.InvokeScript("getChecked");
            if (string.IsNullOrWhiteSpace(selectHtmlcheckBox))
            {
                return list;
            }

            // The optional comma lets both the first and later entries match. For example,
            // ",checkbox_12,Checkbox_7" yields [12, 7], because IgnoreCase accepts either casing.
            Regex rgx = new Regex(@",?checkbox_(\d+)", RegexOptions.IgnoreCase);
            MatchCollection matches = rgx.Matches(selectHtmlcheckBox);

            foreach (Match item in matches)
            {
                list.Add(Convert.ToInt32(item.Groups[1].Value));
            }

            return list;
        }
        
        /// <summary>
        /// Returns only the first ticked id. A result of 0 means there is no selection, which is
        /// why most callers test for a value greater than 0.
        /// </summary>
        private int GetCheckbox()
        {
            if (Context.C.Count == 0)
            {
                return 0;
            }

            mainBrowser.InvokeScript("getChecked");
            if (string.IsNullOrWhiteSpace(selectHtmlcheckBox))
            {
                return 0;
            }

            // The ^ anchor keeps only the leading entry, so ",checkbox_12,checkbox_7" gives 12.
            Regex rgx = new Regex(@"^,?checkbox_(\d+)", RegexOptions.IgnoreCase);
            string value = rgx.Match(selectHtmlcheckBox).Groups[1].Value;
            return Convert.ToInt32(value);
        }
        
        /// <summary>
        /// Asks for confirmation first, and the Yes/No dialog defaults to No. Rows are then deleted
        /// one service call per id.
        /// </summary>
        private void del1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show(ClientCore.S.G("delAlert"), "确定", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            if (result == MessageBoxResult.Yes)
            {
                var ids = this.GetCheckboxList(); 
                if (ids.Count == 0)
                {
                    return;
                }
                    
                // The loop makes one DeleteItemByID call per id under the current category. The
                // message and the refresh come only after every id has been sent.
                foreach (var one in ids)
                {
                    this.cisf.Instance.DeleteItemByID(one, this.cateId);
                }

                MessageBox.Show(ClientCore.S.G("deleted"));
                this.pageSearch();
            }
        }
        
        /// <summary>
        /// Sends all ticked ids to FindBack in a single call, then reloads the page so the result
        /// shows.
        /// </summary>
        private void del3_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            List<int> ids = this.GetCheckboxList();
            if (ids.Count == 0)
            {
                return;
            }

            cisf.Instance.FindBack(ids, this.cateId);
            MessageBox.Show(ClientCore.S.G("find"));
            this.pageSearch();
        }
        
        /// <summary>
        /// Unlike del1_Click, there is no confirmation dialog here. The whole id list goes to
        /// FakeDeleteItemByID in one call.
        /// </summary>
        private void del2_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var ids = this.GetCheckboxList();
            if (ids.Count == 0)
            {
                return;
            }

            this.cisf.Instance.FakeDeleteItemByID(ids, this.cateId);
            MessageBox.Show(ClientCore.S.G("deleted"));
            this.pageSearch();
        }
        
        /// <summary>
        /// The menu item's Tag carries the flow id. The viewer opens only for a positive first
        /// ticked row.
        /// </summary>
        void qViewItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var mu = ((System.Windows.Controls.MenuItem)(sender));
            var flowId = Convert.ToInt32(mu.Tag);
            int itemId = this.GetCheckbox();
            if (itemId > 0)
            {
                var wnd = new ViewFlow(flowId, this.cateId, itemId);
                wnd.Show();
            }
        }

        protected void itemLog_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var itemId = this.GetCheckbox();
            if (itemId > 0)
            {
                var wnd = new DataLog(itemId, this.cateId);
                wnd.Show();
            }
        }
        
        /// <summary>
        /// No row selection is needed here; the only requirement is a positive cateId.
        /// </summary>
        void qItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var mu = ((System.Windows.Controls.MenuItem)(sender));
            var flowId = Convert.ToInt32(mu.Tag);
            if (this.cateId > 0)
            {
                var wnd = new QuickIWindow(this.cateId, flowId);
                wnd.Show();
            }
        }
        
        /// <summary>
        /// Every ticked id is passed to QuickEditWindow as a string, for example [12, 7] becomes
        /// ["12", "7"].
        /// </summary>
        void qEditItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var mu = ((System.Windows.Controls.MenuItem)(sender));
            var pid = Convert.ToInt32(mu.Tag);
            if (this.cateId > 0 && Context.C.Count > 0)
            {
                var sbp = this.subpats.Where(x => x.pTypeId != null && x.pTypeId == ConstValue.PatternType.Index).FirstOrDefault();
                var sel = this.GetCheckboxList();
                var ssel = sel.Select(b => b.ToString()).ToList();
                var wnd = new QuickEditWindow(this.cateId, pid, ssel);
                wnd.Show();
            }
        }
        
        /// <summary>
        /// ShowDialog blocks this window until the export closes. The export window receives the
        /// current search conditions, page id and sub-patterns.
        /// </summary>
        void qExportItem_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var mu = ((System.Windows.Controls.MenuItem)(sender));
            var pid = Convert.ToInt32(mu.Tag);
            if (this.cateId > 0)
            {
                var wnd = new ExportData(this.listSearchConditions, pid, this.cateId, this.pageId, this.subpats);
                wnd.ShowDialog();
            }
        }
        
        /// <summary>
        /// The first ticked id goes to WorkFlowLog as returned by GetCheckbox.
        /// </summary>
        protected void workFlowLog_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            int itemId = this.GetCheckbox();
            var wnd = new WorkFlowLog(itemId, this.cateId);
            wnd.Show();
        }
        
        protected void MenuSingle_click(object sender, System.Windows.RoutedEventArgs e)
        {
            List<int> itemIds = this.GetCheckboxList();
        }
        
        /// <summary>
        /// Opens MessageWindow modally for the first ticked row, with 0 as its first argument.
        /// </summary>
        protected void itemMsg_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var itemId = this.GetCheckbox();
            var wnd = new MessageWindow(0, this.cateId, itemId);
            wnd.ShowDialog();
        }
        
        /// <summary>
        /// Builds a filter string such as "itemId=12" for ComplexWnd, using the Tag value as the
        /// pid.
        /// </summary>
        protected void MenuEdit_Click2(object sender, System.Windows.RoutedEventArgs e)
        {
            var mu = ((System.Windows.Controls.MenuItem)(sender));
            var para = mu.Tag;
            var pid = Convert.ToInt32(para);
            var itemId = this.GetCheckbox();
            if (itemId > 0)
            {
                ComplexWnd wnd = new ComplexWnd(this.cateId, pid, "itemId=" + itemId.ToString(), string.Empty);
                wnd.Show();
            }
        }
        
        /// <summary>
        /// PopWindow receives the ticked item id, the Tag converted to int, and the category.
        /// </summary>
        protected void MenuEdit_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var mu = ((System.Windows.Controls.MenuItem)(sender));
            var para = mu.Tag;
            var itemId = this.GetCheckbox();
            if (itemId > 0)
            {
                var wnd = new PopWindow(itemId, Convert.ToInt32(para), this.cateId);
                wnd.Show();
            }
        }
        
        protected void MenuStatus_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (Context.C.Count == 0)
            {
                return;
            }
        }
        
        /// <summary>
        /// Walks up the visual tree through VisualTreeHelper.GetParent until it reaches a Window.
        /// It returns null when no Window ancestor exists or when element starts as null.
        /// </summary>
        static System.Windows.Window GetWindowElement(System.Windows.DependencyObject element)
        {
            while (element != null && !(element is System.Windows.Window))
                element = System.Windows.Media.VisualTreeHelper.GetParent(element);
            return element as System.Windows.Window;
        }
        
        /// <summary>
        /// Closing the window disposes it, so its resources are released with it.
        /// </summary>
        void MetroWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Dispose();
        }
        
        /// <summary>
        /// Resets pageT to 0, then does the cache start and data preparation on a thread-pool
        /// thread so the UI thread is not blocked.
        /// </summary>
        public void LoadingMainWindow()
        {
            this.pageT = 0;
            var li = new ThreadStart(() =>
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                }));
                // The work goes through SysLog.Run together with the Dispatcher. If Run returns
                // false, the thread returns early and none of the UI setup below happens.
                if (!SysLog.Run(() =>
                {
                    z.checkCacheTime(this.cisf.Instance.startCache());
                    this.dataPrepare();
                }, this.Dispatcher))
                {
                    return;
                }

                // Title, browser and menu changes must run on the UI thread, so they are queued
                // through Dispatcher.BeginInvoke after data preparation finishes.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.companyId = this.idCM.Get<int>("company");
                    CompanyDTO company = ClientCore.CacheDataService.GetCurrentAdmin();
                    String nickname = ClientCore.CacheDataService.GetCurrentXingming();
                    this.Title = ClientCore.S.G("preTitle") + ClientCore.S.G("split") + nickname + ClientCore.S.G("split") + company.cname;
                    // The LoadCompleted handler is attached before RenderHtml so that the rendered
                    // page's completion reaches it. Each call to LoadingMainWindow adds another
                    // subscription.
                    this.mainBrowser.LoadCompleted += new System.Windows.Navigation.LoadCompletedEventHandler(this.mainBrowser_LoadCompleted);
                    this.ContextMenuInit();
                    this.RenderHtml();
                }
                    ));
            }
            );

            // Queuing the work item returns at once, and the window stays responsive while the
            // data loads.
            ThreadPool.QueueUserWorkItem(state => li());
        }
        
        public void LoadingMainWindow2()
        {
        }
    }
}
