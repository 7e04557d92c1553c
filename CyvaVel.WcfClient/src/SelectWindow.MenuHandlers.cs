/*
 * Handles the context-menu, button and tab events of the selection window. It turns the rows
 * ticked in the embedded browser page into item IDs, then opens the matching dialog (export, quick
 * edit, logs, messages, edit popup) or deletes the items through cisf.Instance. The selection is
 * read through GetCheckbox and GetCheckboxList, which run the page script "getChecked" and then
 * parse the "checkbox_N" tokens held in selectHtmlcheckBox. Most handlers return early when cateId
 * is not positive, so a category has to be chosen first. loadSearchView and the message-tab branch
 * call clearRegisterName and empty the canvases before they add and register new named controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CyvaVel.Core;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon.DTO;
using Xceed.Wpf.Toolkit;
using CyvaVel.WcfCommon.Entities;
using MessageBox = System.Windows.MessageBox;

namespace CyvaVel.WcfClient
{
    /// <summary>
    ///     SelectWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SelectWindow
    {
        private void qExportItem_Click(object sender, RoutedEventArgs e)
        {
            var item = (MenuItem) sender;
            // Tag is converted before the category check, so a null Tag gives 0 and a non-numeric
            // Tag throws FormatException even when no category is chosen.
            var id = Convert.ToInt32(item.Tag);
            if (cateId <= 0)
            {
                return;
            }
            // The export dialog gets the current search conditions.
            
            var exportData = new ExportData(listSearchConditions, id, this.cateId,this.pageId, subpats);
            exportData.ShowDialog();


        }

        private void qEditItem_Click(object sender, RoutedEventArgs e)
        {
            var item = (MenuItem) sender;
            var id = Convert.ToInt32(item.Tag);
            // Quick edit also needs Context.C to be non-empty, the same guard that GetCheckbox and
            // GetCheckboxList apply before touching the browser.
            if (cateId <= 0 || Context.C.Count <= 0)
            {
                return;
            }
            var list = subpats.Where(x => x.pTypeId == ConstValue.PatternType.Attachments).ToList();
            // Null if the category has no pattern of the upload type; quick edit does not need one.
            var uploadPattern = list.FirstOrDefault();
            List<int> idList = GetCheckboxList();
            // QuickEditWindow takes the ticked IDs as strings; when nothing is ticked it gets an
            // empty list rather than null.
            var strList = idList.Select(c => c.ToString()).ToList();
            // Show is non-modal, so this handler returns at once and does not refresh the grid
            // after the edit.
            var qew = new QuickEditWindow(this.cateId,id,strList);
            qew.Show();
        }

        private void qItem_Click(object sender, RoutedEventArgs e)
        {
            var item = (MenuItem) sender;
            var id = Convert.ToInt32(item.Tag);
            if (cateId <= 0)
            {
                return;
            }
             
            var qew = new QuickIWindow(this.cateId,id);
            qew.Show();
        }


        private void del1_Click(object sender, RoutedEventArgs e)
        {
            // The default button is No, so only an explicit Yes goes on to delete anything.
            MessageBoxResult result = MessageBox.Show(S.G("delAlert"), "确定", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            if (result != MessageBoxResult.Yes)
            {
                return;
            }
            List<int> list = GetCheckboxList();
            if (list.Count == 0)
            {
                return;
            }
            // Each ticked ID is deleted with a separate call under the current cateId; for
            // example, "checkbox_3,checkbox_8" issues two calls, for IDs 3 and 8.
            foreach (var l in list)
            {
                cisf.Instance.DeleteItemByID(l, this.cateId);
            }
            MessageBox.Show(S.G("deleted"));
            // SearchProcess reloads the results so that the deleted rows disappear from the page.
            SearchProcess();
        }

        public void tagRemoveExternal(string s, string ii)
        {
            var flag = StringExtensions.IsInt(ii);
        }

        public void tagExternal(string s, string ii)
        {
            var flag = StringExtensions.IsInt(ii);
        }
#pragma warning disable 168
#pragma warning disable 219
        protected void btn_Click(object sender, RoutedEventArgs e)
        {
        }

        protected void workFlowLog_Click(object sender, RoutedEventArgs e)
        {
            // This handler has no id check, unlike itemLog_Click, so WorkFlowLog receives 0 when
            // nothing is ticked.
            var id = GetCheckbox();
            var wfl = new WorkFlowLog(id,this.cateId);
            wfl.Show();
        }

        protected void itemLog_Click(object sender, RoutedEventArgs e)
        {
            // Only the first ticked row is used; the log window opens only when that ID is
            // positive.
            int id = GetCheckbox();
            if (id >0)
            {
                var dl = new DataLog(id,this.cateId);
                dl.Show();
            }
        }

        protected void itemMsg_Click(object sender, RoutedEventArgs e)
        {
            int id = GetCheckbox();
            // The first constructor argument is 0 and the ticked item is passed third; ShowDialog
            // blocks until the message window closes.
            var dl = new MessageWindow(0,this.cateId,id);
            dl.ShowDialog();
        }
#pragma warning restore 168       
#pragma warning restore 219

#pragma warning disable 168
        protected void MenuEdit_Click(object sender, RoutedEventArgs e)
        {
            var sdr = (MenuItem) sender;
            // The raw Tag is converted and passed as PopWindow's second argument, next to the
            // first ticked item ID.
            var z = sdr.Tag;
           var id = GetCheckbox();
            if (id > 0)
            {
                var pw = new PopWindow(id,Convert.ToInt32(z),this.cateId);
                pw.Show();

            }
        }
        protected void mlItem_Click(object sender, RoutedEventArgs e)
        {
            // The selected log row is read dynamically, so its ID property is resolved at run
            // time; when no row is selected, nothing opens.
            dynamic s= this.logGrid.SelectedItem;
            if (s != null)
            {
                var id = Convert.ToInt32(s.ID);
                var pw = new MessageWindow(id, this.cateId);
                pw.Show();
            }

        }

        protected void MenuSingle_click(object sender, RoutedEventArgs e)
        {
            var list = GetCheckboxList();
        }
#pragma warning restore 168
        /// <summary>
        /// Returns only the first ticked ID, or 0 when Context.C is empty or the page reports
        /// nothing. The regex is anchored at the start and allows one leading comma, so
        /// ",checkbox_12,checkbox_40" yields 12.
        /// </summary>
        private int GetCheckbox()
        {
            if (Context.C.Count == 0)
                return 0;
            // selectHtmlcheckBox is read only after InvokeScript returns, so the script call has
            // to come before the check below for the current ticks to be seen.
            this.mainBrowser.InvokeScript("getChecked");
            if (string.IsNullOrWhiteSpace(selectHtmlcheckBox))
            {
                return 0;
            }
            Regex regCheckbox = new Regex("^,?checkbox_(\\d+)", RegexOptions.IgnoreCase);
            string checkBoxNo = regCheckbox.Match(selectHtmlcheckBox).Groups[1].Value;
            return Convert.ToInt32(checkBoxNo);
        }

        /// <summary>
        /// Same source as GetCheckbox but collects every ticked ID; it never returns null, only an
        /// empty list.
        /// </summary>
        private List<int> GetCheckboxList()
        {
            var list = new List<int>();
            if (Context.C.Count == 0)
                return list;
            this.mainBrowser.InvokeScript("getChecked");
            if (string.IsNullOrWhiteSpace(selectHtmlcheckBox))
            {
                return list;
            }
            // Unanchored, so Matches finds every token in page order; "checkbox_3,checkbox_8"
            // gives [3, 8], and repeated tokens would give repeated IDs.
            Regex regCheckbox = new Regex(",?checkbox_(\\d+)", RegexOptions.IgnoreCase);
            var matches = regCheckbox.Matches(selectHtmlcheckBox);
            for (int i = 0; i < matches.Count; i++)
            {
                var checkBoxNo = matches[i].Groups[1].Value;
                list.Add(Convert.ToInt32(checkBoxNo));
            }
            return list;
        }
        protected void MenuStatus_Click(object sender, RoutedEventArgs e)
        {
            if ( Context.C.Count == 0)
                return;
        }
        /// <summary>
        ///     ChangeIndex事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnChangeIndexCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // Reruns the ordered search when the grid's paging command fires.
            orderProcess();
        }

        private void OnLogChangeIndexCommandHandler(object sender, ExecutedRoutedEventArgs e)
        {
            // The message-log grid has its own paging command, routed to the log search instead of
            // the item search.
            LogSearchProcess();
        }

        /// <summary>
        /// Rebuilds the search bar: a recycle-bin label and checkbox above three buttons, all
        /// placed relative to cvs_search.Height, which has to be a set number for these positions
        /// to be valid.
        /// </summary>
        protected void loadSearchView()
        {
            this.clearRegisterName();
            this.cvs_search.Children.Clear();
            this.cvs_CooItem.Children.Clear();

            var z1 = new Label();
            z1.Content = "回收站";
            z1.SetValue(Canvas.TopProperty, this.cvs_search.Height - 70d);
            z1.SetValue(Canvas.RightProperty, 80d);
            this.cvs_search.Children.Add(z1);

            var CheckBox2 = new CheckBox();
            CheckBox2.Name = "_status";
            CheckBox2.SetValue(Canvas.TopProperty, this.cvs_search.Height - 70.0);
            CheckBox2.SetValue(Canvas.RightProperty, 30.0);
            this.cvs_search.Children.Add(CheckBox2);
            this.searchRegisterNames.Add(CheckBox2.Name);
            // Registering the name and recording it in searchRegisterNames lets "_status" be found
            // by name later and removed by clearRegisterName on the next rebuild.
            this.cvs_search.RegisterName(CheckBox2.Name, CheckBox2);
            var bt = new Button()
            {
                Content = " 查 询 "
            };
            bt.Width = 80;
            bt.Height = 30;
            this.cvs_search.Children.Add(bt);
            bt.SetValue(Canvas.TopProperty, this.cvs_search.Height - 40.0);
            bt.SetValue(Canvas.RightProperty, 180.0);
            bt.Click += btSearch_Click;

            var bt2 = new Button()
            {
                Content = " 刷 新 "
            };
            bt2.Width = 60;
            bt2.Height = 30;
            this.cvs_search.Children.Add(bt2);
            bt2.SetValue(Canvas.TopProperty, this.cvs_search.Height - 40.0);
            bt2.SetValue(Canvas.RightProperty, 20.0);
            bt2.Click += btSearch2_Click;
            var bt3 = new Button()
            {
                Content = "清空查询"
            };
            bt3.Width = 80;
            bt3.Height = 30;
            this.cvs_search.Children.Add(bt3);
            bt3.SetValue(Canvas.TopProperty, this.cvs_search.Height - 40.0);
            // Right offsets of 20, 90 and 180 with widths of 60, 80 and 80 put refresh at 20–80,
            // clear at 90–170 and search at 180–260 from the right edge, leaving 10-pixel gaps.
            bt3.SetValue(Canvas.RightProperty, 90 + 0.0);
            bt3.Click += btClear_Click;
        }

        private void btSearch2_Click(object sender, RoutedEventArgs e)
        {
            orderProcess();
        }

        private void btClear_Click(object sender, RoutedEventArgs e)
        {
            // Clearing only rebuilds the controls, which resets their inputs; no search runs until
            // a button is pressed again.
            loadSearchView();
        }

        private void btSearch_Click(object sender, RoutedEventArgs eee)
        {
            // The page index goes back to 1 before searching, so new conditions show their results
            // from the first page.
            this.gridPaging1.PageIndex = 1;
            SearchProcess();

        }

        private void log_submit_Click(object sender, RoutedEventArgs e)
        {
            // The log search likewise restarts from its first page when resubmitted.
            this.logPaging1.ResetPageIndex();
            LogSearchProcess();
        }

        private void TabItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Double-clicking while the first tab is selected sets up the message view; any other
            // tab goes on to the category item view below.
            if (this.mainTab.SelectedIndex == 0)
            {
                var list = CacheDataService.listCategory();
                this.listCooCategories = list;
                var listsource =
                    list.Select(s => new {s.categoryName, s.ID}).ToList();
                // The placeholder has the same property names and types, so it shares the
                // anonymous type and can be added; with cateId 0 it becomes the selected entry.
                listsource.Add(new {categoryName = "请选择分类", ID = 0});
                this.log_category.ItemsSource = listsource;
                this.log_category.DisplayMemberPath = "categoryName";
                this.log_category.SelectedValuePath = "ID";
                this.log_category.SelectedValue = cateId;
                var userList = CacheDataService.listUsers();
                // UserId is turned into a string so that the placeholder can use "" as its value,
                // which is also selected below.
                var listsource2 = userList.Select(u => new {u.xingming, UserId = u.UserId.ToString()}).ToList();
                listsource2.Add(new {xingming = "请选择", UserId = ""});
                this.log_user.ItemsSource = listsource2;
                this.log_user.DisplayMemberPath = "xingming";
                this.log_user.SelectedValuePath = "UserId";
                this.log_user.SelectedValue = "";
                LogSearchProcess();
                this.clearRegisterName();
                this.cvs_CooItem.Children.Clear();
                this.cvs_search.Children.Clear();

                var replyMessage = new WatermarkTextBox();
                replyMessage.Watermark = "请输入回复内容!";
                replyMessage.Name = "replyMessage";
                replyMessage.Width = 400;
                replyMessage.Height = 120;

           
                replyMessage.SetValue(Canvas.TopProperty, 60.0);
                replyMessage.SetValue(Canvas.LeftProperty, 520.0);
                this.cvs_CooItem.Children.Add(replyMessage);
                // The reply box is registered by name because b_Click retrieves it through
                // cvs_CooItem.FindName("replyMessage").
                this.cvs_CooItem.RegisterName(replyMessage.Name, replyMessage);
                this.registerNames.Add(replyMessage.Name);

                var label = new Label();
                label.Content = "";
                label.Width = 480;
                label.Name = "MessageContent";
            
                label.SetValue(Canvas.TopProperty, 60.0);
                label.SetValue(Canvas.LeftProperty, 20.0);
                this.cvs_CooItem.Children.Add(label);
                this.cvs_CooItem.RegisterName(label.Name, label);
                this.registerNames.Add(label.Name);


                var b = new Button();
                b.Content = "回复";
                b.Width = 100;
                b.Height = 30;
                b.Click += b_Click;
                b.SetValue(Canvas.TopProperty,200.0);
                b.SetValue(Canvas.LeftProperty, 520.0);

                this.cvs_CooItem.Children.Add(b);
                // First throws if the layout has no rows with these names; the two rows are then
                // split 60:40 by star sizing.
                var grid_r1 = this.LayoutRoot.RowDefinitions.First(x => x.Name == "grid_r1");
                var grid_r3 = this.LayoutRoot.RowDefinitions.First(x => x.Name == "grid_r3");
                grid_r1.Height = new GridLength(60, GridUnitType.Star);
                grid_r3.Height = new GridLength(40, GridUnitType.Star);
                var list44 = CacheDataService.listTagAuth( );
                var list6 = list44.Select(c => c.tagName).ToList();

                return;
            }
            // The item view needs a category, so the other tabs do nothing until cateId is
            // positive.
            if (this.cateId <= 0)
            {
                return;
            }
  
            FramePart(2);

            this.loadSearchView();
           
            this.MyOwnProcess();
        }
        private void b_Click(object sender, RoutedEventArgs e)
        {
            
            var replyMessage = ( WatermarkTextBox ) cvs_CooItem.FindName("replyMessage");
            // Trimmed length must be 3–500 inclusive; for example, "  hi  " trims to 2 characters
            // and is rejected.
            if (replyMessage.Text.Trim().Length <3 || replyMessage.Text.Trim().Length > 500)
            {
                MessageBox.Show("限制字符长度（3-500）");
                return;
            }
            if (cateId <= 0)
            {
                MessageBox.Show("未指定分类!");
                return;
            }
            dynamic s = this.logGrid.SelectedItem;
            if (s == null)
            {
                MessageBox.Show("未指定对应消息!");
                return;
            }
            // The reply's parentId is the selected message's ID and its itemId comes from the same
            // row; after a successful send the box is cleared and BindMessageDetails reloads the
            // thread.
            var toId = s.ID;
            var messageItemId = s.itemId;
            var cooMessage = new CooMessageRWDTO {categoryId = cateId, itemId = Convert.ToInt32(messageItemId)};
            cooMessage.mContent = replyMessage.Text.Trim();
            cooMessage.parentId = Convert.ToInt32(toId);
            var flag = cisf.Instance.ReplyMessage(cooMessage);
            if (flag)
            {
                MessageBox.Show("消息已发送!");
                replyMessage.Text = "";
                BindMessageDetails();
            }

        }

    }
}
