/*
 * Partial code-behind for a Metro-style window that drives a paged item list, its column sort
 * buttons, a paged message log and the row layout. Sort buttons are built from cached page and
 * pattern data; clicking one stores a SearchCondition in currentOrder, and orderProcess merges it
 * into listSearchConditions before reloading the current page. SearchProcess reloads with the same
 * list after taking currentOrder out, and LogSearchProcess rebuilds logSearchConditions before
 * reloading the log pager. All three reloads wait briefly on a BackgroundWorker, then do the query
 * and rendering on the UI thread through the Dispatcher while LoadingGif is shown.
 */
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon.DTO;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using MahApps.Metro.Controls;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using CyvaVel.WcfClient.ClientCore;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
namespace CyvaVel.WcfClient
{
    /// <summary>
    /// SelectWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SelectWindow : MetroWindow
    {
        /// <summary>
        /// Handles a change of selection in the log grid: repaints the selected row white, then
        /// refreshes the detail view for the new selection.
        /// </summary>
        private void logGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // ContainerFromItem returns null when nothing is selected or the row has no generated
            // container, for example when it is virtualized off screen; the repaint is then
            // skipped but the details are still rebound.
            DataGridRow row = (DataGridRow)logGrid.ItemContainerGenerator.ContainerFromItem(logGrid.SelectedItem);
            if (row != null)
            {
                row.Background = new SolidColorBrush(Colors.White);
            }

            BindMessageDetails();
        }
        /// <summary>
        /// 消息归档
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Label_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock label_cate = sender as TextBlock;
            MessageBoxResult result = MessageBox.Show("确定归档?", "消息归档", MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
            {
                // The archive call runs only after a Yes answer; the TextBlock's Tag carries the
                // id, and Convert.ToInt32 turns a null Tag into 0.
                cisf.Instance.Fileback(Convert.ToInt32(label_cate.Tag));
            }
        }
        /// <summary>
        /// 关闭当前窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Places a control on a Canvas from a JSON-like string of quoted key/value pairs, adding
        /// the given padding to each coordinate; an empty or whitespace string changes nothing.
        /// </summary>
        protected void setProperty(Control c, string propertyStr, double leftpadding, double toppadding)
        {
            if (string.IsNullOrWhiteSpace(propertyStr))
            {
                return;
            }
            //"{"TopProperty":"158.0","LeftProperty":"616.2"}"
            Regex regex = new Regex(@"""([a-z0-9_]+)"":""([a-z0-9\._%]+)""", RegexOptions.IgnoreCase);
            // Each match yields a key in group 1 and a number in group 2; pairs not written as
            // "key":"value" produce no match and are silently ignored.
            MatchCollection m = regex.Matches(propertyStr);
            for (int i = 0; i < m.Count; i++)
            {
                // The regex ignores case but this switch does not, so only the exact spellings
                // TopProperty and LeftProperty take effect; for example "LeftProperty":"616.2"
                // with leftpadding 10 sets Canvas.Left to 626.2.
                switch (m[i].Groups[1].Value)
                {
                    case "TopProperty":
                        c.SetValue(Canvas.TopProperty, double.Parse(m[i].Groups[2].Value) + toppadding);
                        break;
                    case "LeftProperty":
                        c.SetValue(Canvas.LeftProperty, double.Parse(m[i].Groups[2].Value) + leftpadding);
                        break;
                    default:
                        continue;
                }
            }
        }
        /// <summary>
        /// 绑定
        /// </summary>
        private void BindCurrentList()
        {

            RenderHtml();
        }
        /// <summary>
        /// Rebuilds the sort bar: clears orderCanvas, finds the matching ordering page in the cache
        /// for cateId, and adds a descending and ascending button pair for each of its qualifying
        /// patterns.
        /// </summary>
        private void ItemOrderInit()
        {
            orderCanvas.Children.Clear();
            // Only patterns whose pTypeId is in this set get sort buttons.
            HashSet<int> ids = new HashSet<int>();
            ids.Add(16);
            ids.Add(3);
            ids.Add(4);
            ids.Add(6);
            ids.Add(2);

            // Derives the ordering page name from the search page name, for example "Item_Search"
            // becomes "Item_ItemOrder"; if no cached page has that name the canvas stays empty.
            string orderName = Regex.Replace(pageName, "_Search", "_ItemOrder", RegexOptions.IgnoreCase);

            List<CooPageDTO> page = CacheDataService.listCooPageDTOs(cateId);
            page = page.Where(x => x.pageName == orderName).ToList();
            if (page.Count > 0)
            {
                List<CooPageElementDTO> pageElements = CacheDataService.listCooPageElementDTOs(cateId);
                pageElements = pageElements.Where(x => x.pageId == page[0].ID).ToList();
                List<CooItemPatternDTO> patterns = CacheDataService.listPatternDTOs(cateId);
                // Inner join of the page's elements to the filtered patterns on patternId, so
                // buttons follow element order, elements with a null patternId are dropped, and a
                // pattern referenced twice gets two pairs.
                List<CooItemPatternDTO> pattern_filter = pageElements
                    .Join(patterns.Where(x => x.pTypeId != null && ids.Contains(x.pTypeId.Value))
                    , c => c.patternId
                    , d => (int?)d.ID
                    , (c, d) => d).ToList();
                /*
                 * columns head
                 * */
                Label l_1 = new Label();
                l_1.Content = " 排序列：";
                orderCanvas.Children.Add(l_1);
                setProperty(l_1, "{\"TopProperty\":\"0.0\",\"LeftProperty\",\"0.0\"}", 0, 0);
                // The label is measured before layout so its desired width can serve as the x
                // offset of the first button.
                l_1.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                double left = l_1.DesiredSize.Width;

                foreach (CooItemPatternDTO pt in pattern_filter)
                {
                    Button b1 = new Button();
                    /*排序按钮设置*/
                    b1.Content = "↓" + pt.pName;
                    b1.Width = 60;
                    b1.Height = 24;
                    b1.Tag = pt;
                    b1.Click += new RoutedEventHandler(b1_Click);

                    Button b2 = new Button();
                    b2.Content = "↑" + pt.pName;
                    b2.Width = 60;
                    b2.Height = 24;
                    b2.Tag = pt;
                    b2.Click += new RoutedEventHandler(b2_Click);

                    // Each pair takes 120 units: with a label width of 70, the first pair sits at
                    // 70 and 130, the next at 190 and 250.
                    Canvas.SetLeft(b1, left);
                    Canvas.SetLeft(b2, left + b1.Width);
                    left += b1.Width + b2.Width;

                    orderCanvas.Children.Add(b1);
                    orderCanvas.Children.Add(b2);
                }
            }
        }

        /// <summary>
        /// Ascending button: builds a condition for the pattern in the button's Tag with orderBy 1
        /// and applies it through orderProcess.
        /// </summary>
        private void b2_Click(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender;
            dynamic tag = b.Tag;
            // The Tag holds the pattern DTO; its pTypeId is non-null because ItemOrderInit only
            // builds buttons for patterns that passed the pTypeId filter.
            int patternId = Convert.ToInt32(tag.ID);
            int pTypeId = Convert.ToInt32(tag.pTypeId);
            SearchCondition sc = new SearchCondition();
            sc.patternId = patternId;
            sc.orderBy = 1;
            sc.pTypeId = pTypeId;
            this.currentOrder = sc;
            orderProcess();
        }

        /// <summary>
        /// Descending button: same as b2_Click but with orderBy 2.
        /// </summary>
        private void b1_Click(object sender, RoutedEventArgs e)
        {
            Button b = (Button)sender;
            dynamic tag = b.Tag;
            int patternId = Convert.ToInt32(tag.ID);
            int pTypeId = Convert.ToInt32(tag.pTypeId);
            SearchCondition sc = new SearchCondition();
            sc.patternId = patternId;
            //1 is asc  2 is desc
            sc.orderBy = 2;
            sc.pTypeId = pTypeId;
            this.currentOrder = sc;
            orderProcess();
        }


        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {

        }
        //0 is nothing 1 is 日志  2 is 内容
        private void FramePart(int i)
        {
            // First throws InvalidOperationException if the layout has no row with this name.
            RowDefinition left = LayoutRoot.RowDefinitions.First(x => x.Name == "grid_r1");
            RowDefinition right = LayoutRoot.RowDefinitions.First(x => x.Name == "grid_r3");
            // Any value other than 1 or 2 leaves both row heights as they are.
            switch (i)
            {
                case 1:
                    left.Height = new GridLength(0);
                    right.Height = new GridLength(1, GridUnitType.Star);
                    break;
                case 2:
                    left.Height = new GridLength(1, GridUnitType.Star);
                    right.Height = new GridLength(0);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Builds C# source text for case labels 1 through 128, each deserializing the variable a
        /// into the matching StupidDynamic_ type and adding it to list, and writes that text to the
        /// log.
        /// </summary>
        protected void generateCoding()
        {
            string content = string.Empty;
            for (int i = 1; i < 129; i++)
            {
                content = content + @"case " + i.ToString() + @":
                          var castedObject" + i.ToString() + @" = JsonConvert.DeserializeObject<" + "StupidDynamic_" + i.ToString() + @">(a);          
                          list.Add(castedObject" + i.ToString() + @");
                        break;";
            }
            SysLog.LogTxt(content);
        }
        /// <summary>
        /// Initialises the window in order: custom setup, context menu, sort bar, then the category
        /// selector fed from the cached category list.
        /// </summary>
        protected void Bind()
        {
            MyOwnProcess();
            ContextMenuInit();
            ItemOrderInit();
            List<CooCategoryDTO> result = CacheDataService.listCategory();
            listCooCategories = result;
            List<dj<string, int>> li = result.Select(s => new dj<string, int>(s.categoryName, s.ID)).ToList();
            // The placeholder carries value 0 and is appended last, so it appears at the end of
            // the list and is selected by the SelectedValue of 0 below.
            li.Add(new dj<string, int>("请选择分类", 0));
            log_category.ItemsSource = li;
            log_category.DisplayMemberPath = "categoryName";
            log_category.SelectedValuePath = "ID";
            log_category.SelectedValue = 0;
        }

        /// <summary>
        /// Applies currentOrder to the item list and reloads the current page with the loading
        /// indicator shown.
        /// </summary>
        private void orderProcess()
        {
            BackgroundWorker bk = new BackgroundWorker();
            bk.DoWork += new DoWorkEventHandler((object o, DoWorkEventArgs ea) =>
            {
                // The worker thread only waits; the condition merge, the query and RenderHtml all
                // run on the UI thread via BeginInvoke.
                Thread.Sleep(300);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    bool flag = true;
                    List<SearchCondition> conditions = (from x in listSearchConditions
                                                        where x.patternId == currentOrder.patternId
                                                        select x).ToList();
                    // A condition already present for the same pattern only gets its orderBy
                    // replaced; otherwise currentOrder itself is added to the list.
                    if (conditions.Count > 0)
                    {
                        conditions[0].orderBy = currentOrder.orderBy;
                    }
                    else
                    {
                        listSearchConditions.Add(currentOrder);
                    }
                    if (flag)
                    {
                        int page = gridPaging1.PageIndex;
                        int size = gridPaging1.PageSize;
                        // loadListCooItem returns the total row count, which resets the pager's
                        // TotalCount while it keeps its page index and size.
                        gridPaging1.TotalCount = loadListCooItem(listSearchConditions, gridPaging1.PageIndex, size);
                        RenderHtml();
                    }
                }));

            });
            bk.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object o, RunWorkerCompletedEventArgs ea) =>
            {
                LoadingGif.Visibility = Visibility.Hidden;
            });
            LoadingGif.Visibility = Visibility.Visible;
            bk.RunWorkerAsync();
        }
        /// <summary>
        /// Reruns the item query with the current filter conditions on the current page, with the
        /// loading indicator shown.
        /// </summary>
        private void SearchProcess()
        {
            BackgroundWorker bk = new BackgroundWorker();
            bk.DoWork += new DoWorkEventHandler((object o, DoWorkEventArgs ea) =>
            {
                Thread.Sleep(300);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    bool flag = true;
                    // A new search keeps the filter conditions and drops the active sort column.
                    listSearchConditions.Remove(currentOrder);
                    // A fresh empty condition replaces the removed one, so the next sort click
                    // starts from a new currentOrder.
                    currentOrder = new SearchCondition();
                    if (flag)
                    {
                        int page = gridPaging1.PageIndex;
                        int size = gridPaging1.PageSize;
                        gridPaging1.TotalCount = loadListCooItem(listSearchConditions, gridPaging1.PageIndex, size);
                        RenderHtml();
                    }
                }));

            });
            bk.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object o, RunWorkerCompletedEventArgs ea) =>
            {
                LoadingGif.Visibility = Visibility.Hidden;
            });
            LoadingGif.Visibility = Visibility.Visible;
            bk.RunWorkerAsync();
        }
        /// <summary>
        /// Reloads the message log on the log pager's current page using conditions rebuilt from
        /// the current inputs.
        /// </summary>
        private void LogSearchProcess()
        {
            BackgroundWorker bk = new BackgroundWorker();
            bk.DoWork += new DoWorkEventHandler((object o, DoWorkEventArgs ea) =>
            {
                Thread.Sleep(300);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The old conditions are cleared before the field is reassigned to the newly
                    // built list.
                    logSearchConditions.Clear();
                    logSearchConditions = CurrentLogSearchConditions();
                    int page = logPaging1.PageIndex;
                    int size = logPaging1.PageSize;
                    // LoadMsg's return value becomes the log pager's total count.
                    logPaging1.TotalCount = LoadMsg(page, size);
                }));
            });
            bk.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object o, RunWorkerCompletedEventArgs ea) =>
            {
                LoadingGif.Visibility = Visibility.Hidden;
            });
            LoadingGif.Visibility = Visibility.Visible;
            bk.RunWorkerAsync();
        }
        /// <summary>
        /// Loads the first page (index 0) with ten rows for the given conditions.
        /// </summary>
        protected int loadListCooItem(List<SearchCondition> lsc)
        {
            return loadListCooItem(lsc, 0, 10);
        }


        /// <summary>
        /// Plain cast: throws InvalidCastException when the object is not a T, and fails on null
        /// when T is a value type.
        /// </summary>
        public static T Cast<T>(object o)
        { return (T)o; }

    }
}
