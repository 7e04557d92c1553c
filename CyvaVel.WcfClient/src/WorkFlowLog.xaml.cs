/*
 * Shows the workflow log of one item in one category. The constructor stores both ids, creates the
 * service factory and schedules Bind. Bind sets the heading, fetches the log entries and maps ids
 * to cached names. It then binds the rows, newest first, to the grid.
 */
using CyvaVel.WcfCommon.DTO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MahApps.Metro.Controls;
using CyvaVel.WcfCommon;
using CyvaVel.WcfClient.ClientCore;
using System.ComponentModel;
using CyvaVel.WcfClient.ClientCore.Service;

namespace CyvaVel.WcfClient {
	/// <summary>
	/// WorkFlowLog.xaml 的交互逻辑
	/// </summary>
	public partial class WorkFlowLog : MetroWindow {
		private int itemId,cateId;
		public WorkFlowLog() {
			InitializeComponent();
		}

        public WorkFlowLog(int itemId,int cateId)
		{
			InitializeComponent();
            this.itemId = itemId;
            this.cateId = cateId;
            InitializeComponent();
            // cisf must be set before RunAsync, because Bind uses it.
            cisf = new CooItemServiceFactory();
           RunAsync(Bind);
           
        }
        private CooItemServiceFactory cisf;
        protected void Bind()
		{
            string cate = CacheDataService.CategoryName(cateId);
            h1.Text = cate + "  相关编号 :" + this.itemId;
            List<CyvaVelFlowLogDTO> list = cisf.Instance.GetWorkFlowLogByItemId(itemId,cateId);
            // tagId1.Value throws if an entry has no tag id.
            var jwList = list.Select(o =>
                 new { itemId, o.logTime, statusName = CacheDataService.StatusName(o.tagId1.Value,cateId), userName = CacheDataService.UserName(o.logUser) }

                ).OrderByDescending(x=>x.logTime).ToList();

			// The anonymous rows are bound through DataContext, so the grid's bindings must use
			// these property names.
			dataLogGrid.DataContext = jwList;
		}

        protected void RunAsync(Action function)
        {
            BackgroundWorker bk = new BackgroundWorker();
            // The completion handler does nothing.
            bk.RunWorkerCompleted += (sender, e) =>
            {
            };
            bk.DoWork += (sender, e) =>
            {
                // The worker thread only waits 300 ms, then queues the function on the UI
                // dispatcher. Bind, including its service call, therefore runs on the UI thread,
                // where touching controls is allowed.
                System.Threading.Thread.Sleep(300);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    function.Invoke();
                }));
               
            };
            bk.RunWorkerAsync();
        }
	}
}
