/*
 * Window that shows the change log of one item within a category. The two-argument constructor
 * stores the ids, creates the service factory and schedules Bind. Bind fetches the log entries,
 * turns each into readable text with Logview and binds the list, newest first, to the grid.
 * Logview either returns the text as stored or parses it as a JSON list of pattern/value pairs,
 * joins them with the category's patterns and formats each by pattern type, using htmlTempConvert
 * to strip markup from plain values.
 */
using CyvaVel.Core;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.DTO;
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// DataLog.xaml 的交互逻辑
    /// </summary>
    public partial class DataLog : MetroWindow
    {
        private int itemId;
        private int cateId;
        CooItemServiceFactory cisf;
        /// <summary>
        /// Only builds the UI; it sets no ids, creates no service factory and schedules no loading.
        /// </summary>
        public DataLog()
        {
            InitializeComponent();
        }

        public DataLog(int itemId, int cateId)
        {
            this.itemId = itemId;
            this.cateId = cateId;
            InitializeComponent();
            cisf = new CooItemServiceFactory();
            this.RunAsync(()=> Bind());
        }

        /// <summary>
        /// The work itself never runs on the background thread: after a 300 ms pause the worker
        /// only queues the action on the window's Dispatcher, so Bind, including its service call,
        /// executes on the UI thread.
        /// </summary>
        protected void RunAsync(Action function)
        {
            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            worker.RunWorkerCompleted += (sender, e) =>
            {
            };
            worker.DoWork += delegate(object sender, System.ComponentModel.DoWorkEventArgs e)
            {
                System.Threading.Thread.Sleep(300);
                this.Dispatcher.BeginInvoke(new Action(() => { function(); }));
            };
            worker.RunWorkerAsync();
        }

        protected void Bind()
        {
            var categoryName = CacheDataService.CategoryName(cateId);
            h1.Text = categoryName + "  相关编号 :" + itemId.ToString();
            var list = cisf.Instance.GetLogByItemId(itemId,cateId);
            // Entries whose text has three or fewer characters are dropped, so a two-character
            // text such as "[]" never reaches Logview.
            var olist = list.Where(o=>o.Logtxt.Length>3).Select(o => new
            {
                itemId = this.itemId,
                LogTime = o.LogTime,
                Logtxt = Logview(o.Logtxt, o.Logpattern),
                username = CacheDataService.UserName(o.Loguser)
            }).OrderByDescending(x=>x.LogTime).ToList();
            this.dataLogGrid.DataContext = olist;
        }

        public string Logview(string logtxt, int? logpattern)
        {
            // Pattern 1 means the stored text is shown as is; null or any other value takes the
            // JSON path.
            if (logpattern.HasValue && logpattern.Value==1)
            {
                return logtxt;
            }
            var kvs= JsonConvert.DeserializeObject<List<ItemValuePair>>(logtxt);
            var stxt = string.Empty;
            var patterns = CacheDataService.listPatternDTOs(cateId);
            // This is an inner join, so a pair whose patternId matches no pattern of the category
            // is left out without notice.
            var pVs = from c in kvs
                      join d in patterns on c.patternId equals d.ID
                      select new
                      {
                          ptyeId=c.ptyeId,
                          patternId = c.patternId,
                          pName = d.pName,
                          value = c.value
                      };
            foreach (var item in pVs.ToList())
            {
                switch (item.ptyeId)
                {
                    case ConstValue.PatternType.NamePlus:
                        // A NamePlus value that is not a Guid string adds nothing to the output.
                        if (item.value.ToString().IsGuid()) {
                            stxt = stxt + ";" + item.pName + ":" + CacheDataService.UserName(new Guid(item.value.ToString()));
                        }
                        break;
                    // Attachments and MultiSelect values are both converted to an integer and
                    // looked up as a status name of the category.
                    case ConstValue.PatternType.Attachments:
                        stxt = stxt + ";" + item.pName + ":" + CacheDataService.StatusName(Convert.ToInt32(item.value),cateId);
                        break;
                    case ConstValue.PatternType.MultiSelect:
                        stxt = stxt + ";" + item.pName + ":" + CacheDataService.StatusName(Convert.ToInt32(item.value),cateId);
                        break;
                    case ConstValue.PatternType.Date:
                    case ConstValue.PatternType.HTML:
                        stxt = stxt + ";" + item.pName + ":" + P.LN(item.value.ToString());
                        break;
                    default:
                        stxt = stxt + ";" + item.pName + ":" + htmlTempConvert(item.value.ToString());
                        break;
                }
            }
            // Each part starts with a semicolon, so two pairs give ";A:x;B:y" with a leading
            // separator, and no matched pairs give an empty string.
            return stxt;
        }

        /// <summary>
        /// 去除无用HTML标记
        /// </summary>
        public string htmlTempConvert(string tt)
        {
            // Breaks become CRLF before tags are stripped; entities are removed, not decoded:
            // "<p>a&nbsp;b</p>" gives "ab\r\n".
            tt = Regex.Replace(tt, @"(<\/p>|<br\/?>)", "\r\n", RegexOptions.IgnoreCase);
            tt = Regex.Replace(tt, "&[\\S]+?;", "", RegexOptions.IgnoreCase);
            tt = Regex.Replace(tt, "<[^>]+>", "", RegexOptions.IgnoreCase);
            return tt;
        }
    }
}
