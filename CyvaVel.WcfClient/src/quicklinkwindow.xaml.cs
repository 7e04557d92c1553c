/*
 * A WPF window for editing the current user's navigation tags in a data grid, filtered by a
 * category combo and a page combo. Selecting a category reloads the page list, the page data
 * provider and the grid, and selecting a page narrows the grid to that page. On submit, del_nav
 * compares the grid with the server's tags for the page and with the snapshot taken at bind time,
 * then sends adds, edits and deletes in one BulkAdapterNavigate call before refreshing the
 * isolated cache and GlobalNavigate. The template button merges the server list into
 * GlobalNavigate's list and pushes the differences back the same way.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Caching;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon.DTO;
using MahApps.Metro.Controls;

namespace CyvaVel.WcfClient {
    /// <summary>
    /// QuickLinkWindow.xaml 的交互逻辑
    /// </summary>
    public partial class QuickLinkWindow : MetroWindow {
        private BusinessServiceFactory bsf = new BusinessServiceFactory();
        /// <summary>
        /// Deep copy of the grid rows taken in bind; del_nav compares against it to find rows
        /// edited since then.
        /// </summary>
        private List<CooNavigateTagDTO> originalList;
        /// <summary>
        /// Collection bound to the grid; rows with ID 0 are new rows, rows with ID &gt; 0 already
        /// exist on the server.
        /// </summary>
        private ObservableCollection<CooNavigateTagDTO> pageElementList;
        private CooItemServiceFactory cisf = new CooItemServiceFactory();
        private ICooCacheManager icCm = new IsolatedCacheManager();
        /// <summary>
        /// 0 means no category or page chosen; bind filters on these two values.
        /// </summary>
        private int cateId;
        private int pageId;

        public QuickLinkWindow() {
            z.checkCacheTime(cisf.Instance.startCache());
            cateId = 0;
            pageId = 0;

            InitializeComponent();
            // InitCombo is queued to run about 300 ms later, so the bind below runs first with
            // cateId 0 and shows only tags whose categoryId is 0.
            this.RunAsync(InitCombo);
            bind();
        }

        protected void bind() {
            Guid? user = CacheDataService.GetCurrentUser();
            // Without a current user the grid and originalList are left as they were.
            if (!user.HasValue) return;
            List<CooNavigateTagDTO> lists = CacheDataService.listNavigate(user.Value);
            lists = lists.Where(x => x.categoryId == cateId).ToList(); //过滤出分类内数据
            // pageId 0 means no page filter, so every tag in the category is shown.
            if (pageId > 0) {
                lists = lists.Where(x => x.pageId == pageId).ToList(); //过滤出页面数据
            }
            // The grid edits the same objects held in pageElementList, so a shallow copy would
            // change with them and del_nav would find no edits.
            originalList = lists.DeepClone(); //保留原来的list,用于比较修改
            pageElementList = new ObservableCollection<CooNavigateTagDTO>(lists);
            DataGrid_PageElement.DataContext = pageElementList;
        }

        private void setTemplate() {
            String cid = CacheDataService.Idcompany().ToString();
            Guid? uid = CacheDataService.GetCurrentUser();
            //原始数据，缓存中的
            List<CooNavigateTagDTO> oldList = GlobalNavigate.Instance.navList;
            //当前数据
            List<CooNavigateTagDTO> newList = bsf.Instance.listNavigate(string.Empty);

            #region 同步导航中心模板数据
            // A server tag missing from the cached list is added unless a cached entry has the
            // same times and navigateName, e.g. an unsaved cached entry with ID 0.
            foreach (CooNavigateTagDTO item in newList) {
                //在缓存data中找到数据库中的每一个记录判断是否缓存中有，没有就添加
                if (!oldList.Any(x => x.ID == item.ID)) {
                    if (!oldList.Any(x => x.times == item.times && x.navigateName == item.navigateName)) {
                        oldList.Add(item);
                    }
                }
            }
            #endregion

            #region 执行增删改
            List<int> ids = oldList.Select(x => x.ID).Distinct().ToList();

            List<CooNavigateTagDTO> newLists = new List<CooNavigateTagDTO>();
            // Cached entries with ID 0 have never been saved and are sent as inserts.
            foreach (CooNavigateTagDTO item in oldList.Where(x => x.ID == 0)) {

                newLists.Add(item);
            }

            List<CooNavigateTagDTO> editLists = new List<CooNavigateTagDTO>();
            // If no cached entry matches a server tag on ID, pageId, times and navigateName, every
            // cached entry with that ID is queued as an edit, so the cached values win.
            foreach (CooNavigateTagDTO item in newList.Where(x => ids.Contains(x.ID))) {
                //判断修改了哪些
                if (!oldList.Any(x => x.ID == item.ID && x.pageId == item.pageId && x.times == item.times && x.navigateName == item.navigateName)) {
                    editLists.AddRange(oldList.Where(x => x.ID == item.ID));
                }
            }

            List<int> delIds = newList.Select(x => x.ID).Distinct().ToList();
            // Server IDs still absent from the cache are deleted; after the merge above these are
            // only the skipped duplicates, e.g. server tag 7 named A and a cached ID 0 tag named A
            // with equal times delete 7 and insert the cached one.
            List<int> idLists = delIds.Except(ids).ToList();

            // The service is only called when at least one list is non-empty.
            if (newLists.Count + editLists.Count + idLists.Count > 0) {
                bsf.Instance.BulkAdapterNavigate(newLists, editLists, idLists);
            }
            #endregion

            // Rebinds the grid from CacheDataService with the current category and page filter.
            bind();
            MessageBox.Show("同步完成");
        }

        private void template_Click(object sender, RoutedEventArgs e) {
            setTemplate();
        }

        private void exit_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        /// <summary>
        /// 初始化分类选择框
        /// </summary>
        protected void InitCombo() {
            // Reset first so that with no categories the page combo stays empty and the data
            // provider gets 0.
            cateId = 0;
            List<CooCategoryDTO> lists = CacheDataService.listCategory();
            List<ComboBoxPairs> comboxlist = new List<ComboBoxPairs>();
            // Placeholder with value "0"; Cb_category_SelectionChanged ignores it.
            comboxlist.Add(new ComboBoxPairs("请选择分类", "0"));
            foreach (var item in lists) {
                comboxlist.Add(new ComboBoxPairs(item.categoryName, item.ID.ToString()));
            }
            Cb_category.ItemsSource = comboxlist;
            Cb_category.DisplayMemberPath = "_Key";
            Cb_category.SelectedValuePath = "_Value";
            if (lists.Count > 0) {
                // Changing the selection can raise Cb_category_SelectionChanged, which queues its
                // own page-combo load and bind.
                Cb_category.SelectedValue = lists[0].ID.ToString(); //默认选中
                cateId = lists[0].ID;
            }
            InitPageCombo();
            //--替换静态数据--
            ChangeStaticSource();
        }

        protected void ChangeStaticSource() {
            // Replaces the provider's single method argument with cateId; Refresh makes the
            // ObjectDataProvider call its method again.
            ObjectDataProvider resource = ((ObjectDataProvider)mainGrid.FindResource("pagesDataProvider"));
            resource.MethodParameters.Clear();
            resource.MethodParameters.Add(cateId);
            resource.Refresh();
        }

        /// <summary>
        /// 初始化页面选择框
        /// </summary>
        private void InitPageCombo() {
            List<ComboBoxPairsInt> comboxlist = new List<ComboBoxPairsInt>();
            // With no category the page combo gets an empty list, without even the placeholder.
            if (cateId > 0) {
                List<CooPageDTO> pageLists = CacheDataService.listCooPageDTOs(cateId);
                comboxlist.Add(new ComboBoxPairsInt("请选择应用页面", 0));
                foreach (CooPageDTO p in pageLists) {
                    ComboBoxPairsInt pair = new ComboBoxPairsInt(p.UIname, p.ID);
                    comboxlist.Add(pair);
                }
            }
            Cb_col.ItemsSource = comboxlist;
            Cb_col.DisplayMemberPath = "_Key";
            Cb_col.SelectedValuePath = "_Value";
            // Index 0 is the placeholder, which Cb_col_SelectionChanged ignores.
            Cb_col.SelectedIndex = 0;
        }

        private void Cb_category_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (Cb_category.SelectedValue != null && Cb_category.SelectedValue.ToString() != "0") {
                cateId = Convert.ToInt32(Cb_category.SelectedValue);
                ChangeStaticSource();
                // Cleared before the queued bind so the grid shows the whole new category rather
                // than a page of the old one.
                pageId = 0;
                this.RunAsync(InitPageCombo);
                this.RunAsync(bind);
            }
        }

        private void Cb_col_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Only a real page selected within a chosen category changes the filter; picking the
            // placeholder leaves pageId as it was.
            if (Cb_col.SelectedIndex > 0 && cateId > 0) {
                pageId = Convert.ToInt32(Cb_col.SelectedValue);
                bind();
            }
        }

        /// <summary>
        /// 异步执行命令
        /// </summary>
        /// <param name="function"></param>
        protected void RunAsync(Action function) {
            BackgroundWorker backgroundWorker = new BackgroundWorker();
            backgroundWorker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e) {
                this.LoadingGif.Visibility = Visibility.Hidden;
            };
            backgroundWorker.DoWork += delegate(object sender, DoWorkEventArgs e) {
                // The worker thread only waits and then posts the action to the UI dispatcher,
                // because the actions touch controls and must run on the UI thread.
                Thread.Sleep(300);
                Dispatcher.BeginInvoke(new Action(() => {
                    function();
                }));
            };
            // Each call shows the same LoadingGif, and each worker's completion hides it again.
            this.LoadingGif.Visibility = Visibility.Visible;
            backgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// 删除导航中心的数据
        /// </summary>
        private void del_nav() {
            // Deletes server entries of the current page that are no longer rows in the grid, e.g.
            // server {4,5,6} and grid {4,6} give [5]; new rows (ID 0) are added and rows changed
            // since bind are updated in the same call.
            List<CooNavigateTagDTO> newList = bsf.Instance.listNavigate(string.Empty);
            // Server tags are narrowed by page only, not by category or user.
            newList = newList.Where(x => x.pageId == pageId).ToList();
            List<int> oldIdList = pageElementList.Select(x => x.ID).Distinct().ToList();
            List<int> newIdList = newList.Select(x => x.ID).Distinct().ToList();
            List<int> idLists = newIdList.Except(oldIdList).ToList();
            // New rows get the selected category, the current user and an empty MetaData before
            // being sent.
            List<CooNavigateTagDTO> addList = pageElementList.Where(x => x.ID == 0).ToList();
            foreach (CooNavigateTagDTO item in addList) {
                item.categoryId = cateId;
                item.UserId = CacheDataService.GetCurrentUser();
                item.MetaData = string.Empty;
            }
            List<CooNavigateTagDTO> editList = new List<CooNavigateTagDTO>();
            // A saved row counts as edited when no snapshot row matches it on ID, pageId, times
            // and navigateName.
            foreach (CooNavigateTagDTO item in pageElementList.Where(x => x.ID > 0)) {
                if (!originalList.Any(x => x.ID == item.ID && x.pageId == item.pageId && x.times == item.times && x.navigateName == item.navigateName)) {
                    editList.Add(item);
                }
            }
            if (addList.Count + editList.Count + idLists.Count > 0) {
                bsf.Instance.BulkAdapterNavigate(addList, editList, idLists);
            }
        }

        /// <summary>
        /// 页面元素提交
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void submit_Click(object sender, RoutedEventArgs e) {
            // Any invalid grid cell blocks the whole submit.
            if (S.IsValid(DataGrid_PageElement) == false) {
                MessageBox.Show("有数据格式不对，请检查!");
            } else {
                //获取旧数据
                List<CooPageDTO> pageLists = CacheDataService.listCooPageDTOs(cateId);
                CooPageDTO pageSelect = pageLists.Find(x => x.ID == pageId);
                // Both combos must be past their placeholders, so a category and a page are
                // chosen.
                if (Cb_category.SelectedIndex > 0 && Cb_col.SelectedIndex > 0) {
                    //先删除该对应的数据库元素数据 导航中心
                    Guid? uid = CacheDataService.GetCurrentUser();
                    del_nav();
                    //更新导航中心的内存缓存
                    List<CooNavigateTagDTO> GlobalNavigates = bsf.Instance.listNavigate(string.Empty);
                    String cid = CacheDataService.Idcompany().ToString();
                    // The key combines company ID, user ID and "Navigate"; the entry is removed
                    // and stored again with the fresh server list.
                    String key = cid + ":" + uid + ":Navigate";
                    icCm.Remove(key);
                    icCm.SetP(key, GlobalNavigates);
                    // Keeps the global list in step with the server so a later template sync
                    // starts from the saved data.
                    GlobalNavigate.Instance.navList = GlobalNavigates;
                    MessageBox.Show("设置完成");
                } else {
                    MessageBox.Show("请选择页面后设置对应控件!");
                }

            }

        }
    }
}
