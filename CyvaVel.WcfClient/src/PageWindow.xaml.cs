/*
 * Edits the page definitions and the per-role page permissions of one company category in two
 * tabs. Each tab loads rows from the business service, keeps them in an observable collection
 * bound to its grid, and keeps a DeepClone snapshot. On submit, the edited collection is compared
 * with that snapshot to build insert, update and delete lists, which go to the service in one bulk
 * call before the tab is reloaded. The page tab is filtered by cateId and parentId, and the role
 * tab by cateId2 and userauthStr. The combo handlers set those fields first and then rebind.
 * Loading is queued through RunAsync, which shows a loading image and later runs the work on the
 * UI thread.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Caching;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon.DTO;
using MahApps.Metro.Controls;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// PageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PageWindow : MetroWindow
    {
        /// <summary>
        /// Built in the constructor but not read anywhere in this window.
        /// </summary>
        private ICooCacheManager icCm;
        private BusinessServiceFactory bsf;
        private CooItemServiceFactory cisf;
        /// <summary>
        /// Live rows of the page grid; originalList is the snapshot of the same rows taken at bind
        /// time, and submit_Click diffs the two.
        /// </summary>
        private ObservableCollection<CooPageView> pageList;
        private List<CooPageView> originalList;
        /// <summary>
        /// Live rows of the role-permission grid, paired with originalList2 as its bind-time
        /// snapshot for submit_Click2.
        /// </summary>
        private ObservableCollection<CooPageAuthView> pageList2;
        private List<CooPageAuthView> originalList2;
        /// <summary>
        /// Loaded once in the constructor; GetAuthName looks up numeric auth strings in it.
        /// </summary>
        private List<CooItemPatternDTO> listPatterns;
        private int cateId;
        // The role tab's category; cateId is the page tab's.
        private int cateId2;
        /// <summary>
        /// Role id string chosen in the role combo; empty means bind2 shows every permission row of
        /// cateId2.
        /// </summary>
        private string userauthStr;
        /// <summary>
        /// Parent page chosen in the parent combo; 0 means no parent filter in bind.
        /// </summary>
        private int parentId;

        public PageWindow()
        {
            bsf = new BusinessServiceFactory();
            icCm = new IsolatedCacheManager();
            cisf = new CooItemServiceFactory();
            userauthStr = string.Empty;
            // The cache is started before listPatterns reads CacheDataService on the next line.
            z.checkCacheTime(cisf.Instance.startCache());

            listPatterns = CacheDataService.listPatternDTOs();
            // Controls must exist before ComboInit, bind or RunAsync touch them, so this comes
            // before the RunAsync calls.
            InitializeComponent();
            RunAsync(ComboInit);
            RunAsync(bind);
        }

        #region 正文页面配置
        protected void ComboInit()
        {
            // If the category list is empty, cateId stays 0 and bind then shows only pages whose
            // categoryId is 0.
            cateId = 0;
            var cate = CacheDataService.listRawCategory();//获取所有的企业分类
            var pairsList = new List<ComboBoxPairs>();
            // Entry "0" is the placeholder; Cb_category_SelectionChanged ignores it.
            var pair = new ComboBoxPairs("请选择分类", "0");
            pairsList.Add(pair);
            foreach (var c in cate)
            {
                pair = new ComboBoxPairs(c.categoryName, c.ID.ToString());
                pairsList.Add(pair);
            }
            Cb_category.ItemsSource = pairsList;
            Cb_category.DisplayMemberPath = "_Key";
            Cb_category.SelectedValuePath = "_Value";
            if (cate.Count > 0)
            {
                // Preselects the first real category and stores its ID so the first bind has a
                // category to filter by.
                Cb_category.SelectedValue = cate[0].ID.ToString();
                cateId = cate[0].ID;
            }
        }
        /// <summary>
        /// Fills the role tab the same way as ComboInit, then resets the role combo and reloads the
        /// page choices for cateId2. In the shown code it runs only from a tab double-click.
        /// </summary>
        protected void ComboInit2()
        {
            // Checks the cache before the category and role lists are read from CacheDataService.
            z.checkCacheTime(cisf.Instance.startCache());
            cateId2 = 0;
            var cate = CacheDataService.listRawCategory();//获取所有的企业分类
            var pairsList = new List<ComboBoxPairs>();
            var pair = new ComboBoxPairs("请选择分类", "0");
            pairsList.Add(pair);
            foreach (var c in cate)
            {
                pair = new ComboBoxPairs(c.categoryName, c.ID.ToString());
                pairsList.Add(pair);
            }
            Cb_category2.ItemsSource = pairsList;
            Cb_category2.DisplayMemberPath = "_Key";
            Cb_category2.SelectedValuePath = "_Value";
            if (cate.Count > 0)
            {
                Cb_category2.SelectedValue = cate[0].ID.ToString();
                cateId2 = cate[0].ID;
            }
            InitAuth();
            ChangeStaticSource();
        }
        protected void InitAuth()
        {
            var roleList = CacheDataService.listRoles();
            var pairsList = new List<ComboBoxPairs>();
            // Value "0" marks the placeholder; Cb_userAuth_SelectionChanged2 and submit_Click2
            // treat index 0 as no role chosen.
            var pair = new ComboBoxPairs("请选择角色", "0");
            pairsList.Add(pair);
            foreach (var c in roleList)
            {
                // Values are RoleId strings, so bind2's authStr can be compared with the selected
                // value.
                pair = new ComboBoxPairs(z.XHeader(c.RoleName), c.RoleId.ToString());
                pairsList.Add(pair);
            }
            Cb_userAuth2.ItemsSource = pairsList;
            Cb_userAuth2.DisplayMemberPath = "_Key";
            Cb_userAuth2.SelectedValuePath = "_Value";
            Cb_userAuth2.SelectedIndex = 0;
        }
        /// <summary>
        /// 初始化父页面
        /// </summary>
        protected void InitParentPage()
        {
            // Only list-window and combo-view pages can be chosen as parents.
            var allowedTypes=new List<int>();
            allowedTypes.Add(ConstValue.PageType.ListWindow);
            allowedTypes.Add(ConstValue.PageType.ComboView);

            // The page list is not filtered by cateId, so matching pages from every category are
            // offered.
            var pages = CacheDataService.listCooPageDTOs();
            var pairsList = new List<ComboBoxPairsInt>();
            pairsList.Add(new ComboBoxPairsInt("请选择", 0));
            var pairsList2 = pages
                .Where(x => x.pageType.HasValue && allowedTypes.Contains(x.pageType.Value))
                .Select(c =>
            {
                    return new ComboBoxPairsInt(c.UIname, c.ID);
            }).ToList();
            pairsList.AddRange(pairsList2);
            Cb_parentPage.ItemsSource = pairsList;
            Cb_parentPage.DisplayMemberPath = "_Key";
            Cb_parentPage.SelectedValuePath = "_Value";
            // Selecting 0 shows the placeholder, which Cb_parent_SelectionChanged ignores because
            // its index is 0.
            Cb_parentPage.SelectedValue = 0;

        }
        #endregion
        protected void bind()
        {
            // Fetches every page and filters on the client. Only rows of the current category are
            // kept.
            var bos=bsf.Instance.listCooPages(string.Empty);
            bos = bos.Where(x => x.categoryId == this.cateId).ToList();
            var list1 = bos.Select(a => new CooPageView
            {
                categoryId = a.categoryId,
                ID = a.ID,
                companyId = a.companyId,
                isEditable = a.isEditable,
                pageName = a.pageName,
                pageProperty = a.pageProperty,
                UIname = a.UIname,
                pageType = a.pageType == null ? (int?)null : a.pageType,
                parentId = a.parentId,
                pageOrder = a.pageOrder
            }).ToList();
            if (this.parentId > 0)
            {
                // Keeps the chosen parent and its direct children. With parentId 5, page 5 and
                // every page whose parentId is 5 remain.
                list1 = list1.Where(x => x.parentId == this.parentId || x.ID == this.parentId).ToList();
            }
            pageList = new ObservableCollection<CooPageView>(list1);
            // The snapshot is taken from the same filtered list, so pages filtered out here are
            // never seen as deleted by submit_Click.
            this.originalList = list1.DeepClone();
            DataGrid_Pattern.DataContext = pageList;
        }
        protected void bind2()
        {
            // Same client-side filtering as bind, on cateId2.
            var bos2 = bsf.Instance.listPageAuth(string.Empty);
            bos2 = bos2.Where(x => x.categoryId == this.cateId2).ToList();
            var list2 = bos2.Select(c => new CooPageAuthView
            {
                categoryId = c.categoryId,
                companyId = c.companyId,
                ID = c.ID,
                isReadable = c.isReadable,
                isEditable = c.isEditable,
                authStr = c.roleId.HasValue ? c.roleId.Value.ToString() : c.userPatternId.Value.ToString(),
                authName = this.GetAuthName(c.roleId.HasValue ? c.roleId.Value.ToString() : c.userPatternId.Value.ToString()),
                pageId = c.pageId,
            }).ToList();
            if (!string.IsNullOrWhiteSpace(this.userauthStr))
            {
                // Narrows the rows to the role chosen in Cb_userAuth2.
                list2 = list2.Where(x => x.authStr == this.userauthStr).ToList();
            }
            pageList2 = new ObservableCollection<CooPageAuthView>(list2);
            this.originalList2 = list2.DeepClone();
            DataGrid_PageAuth.DataContext = pageList2;
        }
        /// <summary>
        /// An all-digit string is read as a user pattern ID and resolves to that pattern's pName.
        /// Any other string is parsed as a Guid and matched against the cached role ids. For
        /// example, "12" looks up pattern 12, and a role Guid string yields that role's name passed
        /// through z.XHeader. When nothing matches, the result is an empty string.
        /// </summary>
        protected string GetAuthName(string authStr)
        {
            string authName = string.Empty;
            Regex reg = new Regex("^\\d+$");
            if (reg.IsMatch(authStr))
            {
                var pattern = listPatterns.Where(x => x.ID == Convert.ToInt32(authStr)).ToList();
                if (pattern.Count > 0)
                {
                    authName = pattern[0].pName;
                }
            }
            else
            {
                var roles = CacheDataService.listRoles();
                Guid guid = new Guid(authStr);
                var subRoles = roles.Where(x => x.RoleId == guid).ToList();
                if (subRoles.Count > 0)
                {
                    authName = z.XHeader(subRoles[0].RoleName);
                }
            }
            return authName;
        }

        private void submit_Click2(object sender, RoutedEventArgs e)
        {
            // Index 0 of each combo is the placeholder, so both a category and a role must be
            // picked.
            if (Cb_category2.SelectedIndex <= 0 || Cb_userAuth2.SelectedIndex <= 0)
            {
                MessageBox.Show("请选择角色后设置对应权限!");
                return;
            }
            var existIds = new HashSet<int>(originalList2.Select(x => x.ID));
            // Rows whose ID is not in the snapshot and that have a page chosen count as new.
            var insertList = pageList2.Where(x => !existIds.Contains(x.ID) && x.pageId.HasValue).ToList();
            // New rows are rebuilt with only the current category, the selected role string, the
            // flags and the page, so anything else typed in the grid row is dropped.
            insertList = insertList.Select(a => new CooPageAuthView
            {
                categoryId = this.cateId2,
                authStr = this.userauthStr,
                isReadable = a.isReadable,
                isEditable = a.isEditable,
                pageId = a.pageId,
            }).ToList();

            // These are rows still present that existed at bind time; deleted rows are the
            // snapshot IDs missing from this set.
            var updateList = pageList2.Where(x => existIds.Contains(x.ID)).ToList();
            var pageIds = pageList2.Select(x=>x.pageId).Distinct().ToList();
            // Each page may appear once per role. With rows for pages 4, 4 and 7 there are 2
            // distinct ids for 3 rows, so the save is rejected. Rows without a page also collapse
            // into one null value.
            if (pageIds.Count < pageList2.Count)
            {
                MessageBox.Show("有重复设置的权限列，请检查!");
                return;
            }

            var realUpdateList = new List<CooPageAuthView>();
            foreach (var a in updateList)
            {
                // A row is resent only if no snapshot row with the same ID has identical flags and
                // page.
                if (!originalList2.Exists(x => x.ID == a.ID && x.isReadable == a.isReadable && x.isEditable == a.isEditable && x.pageId == a.pageId))
                {
                    realUpdateList.Add(a);
                }
            }
            var deleteIdList = existIds.Except(updateList.Select(x => x.ID)).ToList();
            if (insertList.Count + realUpdateList.Count + deleteIdList.Count > 0)
            {
                // Inserts, changed rows and deletions go out in one call, followed by a reload so
                // the snapshot matches the stored data.
                bsf.Instance.BulkAdapterPageAuths(insertList, realUpdateList, deleteIdList);
                RunAsync(bind2);
                MessageBox.Show("数据已更新");
            }
            else
            {
                MessageBox.Show("数据无变化");
            }
        }

        private void submit_Click(object sender, RoutedEventArgs e)
        {
            // Rejects the save while any grid cell fails validation.
            if (!DataGrid_Pattern.IsValid()) //数据格式不对
            {
                MessageBox.Show("有数据格式不对，请检查!");
                return;
            }
            var existIds = new HashSet<int>(originalList.Select(x => x.ID));
            // Rows with a blank pageName are not inserted.
            var insertList = pageList.Where(x => !existIds.Contains(x.ID) && !string.IsNullOrWhiteSpace(x.pageName)).ToList();
            // New pages take cateId from the current tab, and their ID is not copied.
            insertList = insertList.Select(a => new CooPageView
            {
                UIname = a.UIname,
                pageType = a.pageType,
                pageProperty = a.pageProperty,
                pageName = a.pageName,
                isEditable = a.isEditable,
                categoryId = this.cateId,
                parentId=a.parentId,
                pageOrder=a.pageOrder,
            }).ToList();
            var updateList = pageList.Where(x => existIds.Contains(x.ID)).ToList();
            var realUpdateList = new List<CooPageView>();
            foreach (var a in updateList)
            {
                // A row counts as changed if any edited column differs from its snapshot row with
                // the same ID.
                if (!originalList.Exists(x => x.ID == a.ID && x.pageName == a.pageName && x.pageType == a.pageType && x.pageProperty == a.pageProperty &&
                    x.UIname == a.UIname && x.isEditable == a.isEditable&&x.parentId==a.parentId&&x.pageOrder==a.pageOrder))
                {
                    realUpdateList.Add(a);
                }
            }
            var deleteIdList = existIds.Except(updateList.Select(x => x.ID)).ToList();
            // The whole save is aborted if any page to be removed is still referenced.
            if (!CheckPageDeletable(deleteIdList))
            {
                MessageBox.Show("删除页面对应的权限、元素和事件后，才能删除页面.");
                return;
            }
            if (insertList.Count + realUpdateList.Count + deleteIdList.Count > 0)
            {
                var wrapChangeButton = true;
                bsf.Instance.BulkAdapterPages(insertList, realUpdateList, deleteIdList, wrapChangeButton);
                // Rebinding also resets originalList, so a second submit without edits reports no
                // change.
                RunAsync(bind);
                MessageBox.Show("数据已更新");
            }
            else
            {
                MessageBox.Show("数据无变化");
            }


        }
        private void exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void exit_Click2(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }



        private void Cb_category_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Skips the null value and the "0" placeholder.
            if (Cb_category.SelectedValue != null && Cb_category.SelectedValue.ToString() != "0")
            {
                cateId = Convert.ToInt32(Cb_category.SelectedValue);
                // Clears the parent filter so a parent from the previous category does not hide
                // all rows.
                parentId = 0;
                InitParentPage();
                RunAsync(bind);
            }
        }
        private void Cb_category_SelectionChanged2(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Index 0 is the placeholder entry.
            if (Cb_category2.SelectedIndex>0)
            {
                cateId2 = Convert.ToInt32(Cb_category2.SelectedValue);
                // Rebuilding the role list and clearing userauthStr makes bind2 show every
                // permission row of the new category.
                InitAuth();
                Cb_userAuth2.SelectedIndex = 0;
                userauthStr = "";
                // Reloads the page choices of the grid's combo column for the new category before
                // the rows are rebound.
                ChangeStaticSource();
                RunAsync(bind2);
            }
        }
        private void Cb_userAuth_SelectionChanged2(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A role filter only applies once a category is chosen.
            if (Cb_userAuth2.SelectedIndex > 0 && cateId2>0)
            {
                userauthStr = Cb_userAuth2.SelectedValue.ToString();
                RunAsync(bind2);
            }
        }
        protected void ChangeStaticSource()
        {
            // The page combo column in the role grid takes its items from this provider. Its
            // single parameter is replaced with the current category, and Refresh calls
            // listCooPageDTOs again.
            var provider = (System.Windows.Data.ObjectDataProvider)this.mainGrid.FindResource("pagesDataProvider");
            provider.MethodParameters.Clear();
            // cateId2 must be set before this call, because it is the category the provider's
            // method receives.
            provider.MethodParameters.Add(cateId2);
            provider.Refresh();
        }
        /// <summary>
        /// Returns true when the list is empty, without reading any cache. Otherwise it checks the
        /// cached permission, element and event rows in that order and returns false at the first
        /// one that refers to any of the given page IDs.
        /// </summary>
        protected bool CheckPageDeletable(List<int> pageIds)
        {
            bool deletable = true;
            //权限表不存在可以删除
            //页面元素表不存在可以删除
            //页面事物表不存在可以删除
            //否则无法删除
            if (pageIds.Count == 0)
            {
                return deletable;
            }
            var listpageAuths = CacheDataService.listCooPageAuthDTOs();
            var listelems = CacheDataService.listCooPageElementDTOs();
            var listevents = CacheDataService.listCooPageEvenDTOs();
            bool existsPageAuthBind = listpageAuths.Any(x => x.pageId.HasValue && pageIds.Contains(x.pageId.Value));
            if (existsPageAuthBind)
            {
                return false;
            }
            bool existsPageElemBind = listelems.Any(x => x.pageId.HasValue && pageIds.Contains(x.pageId.Value));
            if (existsPageElemBind)
            {
                return false;
            }
            bool existsPageEventBind = listevents.Any(x => x.pageId.HasValue && pageIds.Contains(x.pageId.Value));
            if (existsPageEventBind)
            {
                return false;
            }
            return deletable;
        }
        /// <summary>
        /// 选项卡双击重置datagrid列数值
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TabItemMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Tab 0 is taken here as the role-permission tab and any other index as the page tab;
            // each branch resets that tab's category combo and rebinds its grid.
            if (this.mainTab.SelectedIndex == 0)
            {
                // Both calls post their work to the dispatcher separately; ComboInit2 sets
                // cateId2, which bind2 filters on.
                RunAsync(ComboInit2);
                RunAsync(this.bind2);
            }
            else
            {
                RunAsync(ComboInit);
                RunAsync(this.bind);
            }
        }
        /// <summary>
        /// The background thread only waits 300 ms and then posts the function to the dispatcher
        /// with BeginInvoke. The function therefore runs on the UI thread and can touch controls.
        /// RunWorkerCompleted fires once DoWork returns, which happens right after posting, not
        /// after the function has run.
        /// </summary>
        protected void RunAsync(Action function)
        {
            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            worker.RunWorkerCompleted += (sender, e) =>
            {
                this.LoadingGif.Visibility = System.Windows.Visibility.Hidden;
            };
            worker.DoWork += delegate (object sender, System.ComponentModel.DoWorkEventArgs e)
            {
                System.Threading.Thread.Sleep(300);
                this.Dispatcher.BeginInvoke(new Action
                (
                    () =>
                    {
                        function();
                    }
                ));
                return;
            };
            // The loading image is shown on the calling thread before the worker starts; the
            // completion handler hides it.
            this.LoadingGif.Visibility = System.Windows.Visibility.Visible;
            worker.RunWorkerAsync();
        }

        private void Cb_parent_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

            // Ignores the placeholder and needs a category, because bind filters on cateId first.
            if (Cb_parentPage.SelectedIndex > 0 && cateId>0)
            {

                parentId = Convert.ToInt32(Cb_parentPage.SelectedValue);
                // Runs bind directly rather than through RunAsync, so the grid refreshes
                // immediately on the UI thread.
                this.bind();
            }
        }
    }
}
