/*
 * A WPF window that edits read and edit authorization rows for one category and saves additions,
 * changes and removals in one batch. The constructor builds service factories and loads cached
 * patterns, then starts two background loaders that each wait 300 ms and queue InitCombo and bind
 * onto the UI thread. InitCombo fills the category combo and sets cateId; bind fetches rows for
 * cateId, keeps a deep copy as a baseline and shows an observable copy in the grid. On submit the
 * grid rows are compared with that baseline by ID, and after saving the rows are loaded again.
 * cateId, originalList and authList are shared by all these steps.
 */
using CyvaVel.Core;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Caching;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon.DTO;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace CyvaVel.WcfClient {
    /// <summary>
    /// ListAuth.xaml 的交互逻辑
    /// </summary>
    public partial class ListAuth : MetroWindow
    {
        /// <summary>
        /// Category currently shown; 0 means none is chosen. It filters bind and is the sole
        /// parameter passed to the data provider.
        /// </summary>
        private int cateId;
        private ICooCacheManager icCm;
        BusinessServiceFactory bsf;
        CooItemServiceFactory cisf;

        /// <summary>
        /// Snapshot taken at the last bind. Grid edits change the objects in authList, so without
        /// this separate copy submit could not see what changed.
        /// </summary>
        List<CooItemAuthView> originalList;
        System.Collections.ObjectModel.ObservableCollection<CooItemAuthView> authList;
        /// <summary>
        /// Read once at construction and used by GetUserColumn.
        /// </summary>
        List<CooItemPatternDTO> listPatterns;
        
        public ListAuth()
        {
            bsf = new BusinessServiceFactory();
            icCm = new IsolatedCacheManager();
            cisf = new CooItemServiceFactory();
            z.checkCacheTime(cisf.Instance.startCache());
            listPatterns = CacheDataService.listPatternDTOs();

            // Must run before the loaders, which touch LoadingGif, Cb_category and DataGrid_Auth.
            InitializeComponent();
            LoadingInitCombo();
            LoadingBind();
        }

        // 界面组件初始化；预览后bind
        private void LoadingInitCombo()
        {
            BackgroundWorker bw1 = new BackgroundWorker();

            bw1.DoWork += new DoWorkEventHandler((object o, DoWorkEventArgs ea) =>
            {
                // The worker thread only waits, and InitCombo runs on the UI thread because it
                // touches controls. BeginInvoke only queues the call, so the completed handler
                // does not wait for InitCombo to finish.
                System.Threading.Thread.Sleep(300);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    InitCombo();
                }));
            });
            bw1.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object o, RunWorkerCompletedEventArgs ea) =>
            {
                // Both loaders share one LoadingGif, so whichever completes first hides it.
                LoadingGif.Visibility = Visibility.Hidden;
            });

            LoadingGif.Visibility = Visibility.Visible;
            bw1.RunWorkerAsync();
        }

        private void LoadingBind()
        {
            BackgroundWorker bw1 = new BackgroundWorker();

            bw1.DoWork += new DoWorkEventHandler((object o, DoWorkEventArgs ea) =>
            {
                System.Threading.Thread.Sleep(300);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    bind();
                }));
            });
            bw1.RunWorkerCompleted += new RunWorkerCompletedEventHandler((object o, RunWorkerCompletedEventArgs ea) =>
            {
                LoadingGif.Visibility = Visibility.Hidden;
            });

            LoadingGif.Visibility = Visibility.Visible;
            bw1.RunWorkerAsync();
        }

        protected void bind()
        {
            // Fetches all rows with an empty argument, then keeps only those of cateId on the
            // client.
            var list = bsf.Instance.listAuth(string.Empty);
            list = list.Where(x => x.categoryId == cateId).ToList();

            // authStr is the cRole text passed through XHeader, or the userPatternId as text when
            // cRole is blank. A numeric authStr therefore stands for a pattern and anything else
            // for a role, and a row with a blank cRole must carry a userPatternId.
            List<CooItemAuthView> view = list.Select(c => new CooItemAuthView()
            {
                categoryId = c.categoryId,
                companyId = c.companyId,
                ID = c.ID,
                isReadable = c.isReadable,
                isEditable = c.isEditable,
                authStr = string.IsNullOrWhiteSpace(c.cRole) ? c.userPatternId.Value.ToString() : c.cRole.XHeader()
            }).ToList();

            // Cloned before wrapping, so the baseline keeps the loaded values.
            originalList = view.DeepClone();
            authList = new System.Collections.ObjectModel.ObservableCollection<CooItemAuthView>(view);
            DataGrid_Auth.DataContext = authList;
        }

        /// <summary>
        /// Returns the eName of the first cached pattern with this category and ID, or an empty
        /// string when id is null or nothing matches.
        /// </summary>
        private string GetUserColumn(int cateid,int? id) {
            string userColumn = string.Empty;
            if (id.HasValue)
            {
                List<CooItemPatternDTO> list = listPatterns.Where(x => x.categoryId == cateid && x.ID == id.Value).ToList();
                if (list.Count > 0)
                    userColumn = list[0].eName;
            }
            return userColumn;
        }

        /// <summary>
        /// Role names carry a company prefix; for company 5 and "Admin" the name searched is
        /// "5:Admin". Returns Guid.Empty when no role matches.
        /// </summary>
        private Guid GetRoleId(string s) {
            Guid roleId = Guid.Empty;
            int companyId = CacheDataService.Idcompany();
            List<CooItemRoleDTO> dtos = CacheDataService.listRoles();
            List<CooItemRoleDTO> list = dtos.Where(x => x.RoleName == companyId.ToString() + ":" + s).ToList();
            if (list.Count > 0) {
                roleId = list[0].RoleId;
            }
            return roleId;
        }

        // 操作按扭处理
        private void submit_Click(object sender, RoutedEventArgs e)
        {
            HashSet<int> existIds = new HashSet<int>(originalList.Select(x => x.ID));
            // 符合条件的新增信息
            List<CooItemAuthView> addtionAuths = authList.Where(x => (existIds.Contains(x.ID) == false && string.IsNullOrWhiteSpace(x.authStr) == false)).ToList();
            // New rows are rebuilt with the current cateId and without their ID. A numeric authStr
            // (IsInt) gets Guid.Empty, and any other text gets the looked-up role.
            addtionAuths = addtionAuths.Select(a => 
                new CooItemAuthView() { 
                    categoryId = cateId,
                    authStr= a.authStr,
                    isReadable = a.isReadable,
                    isEditable = a.isEditable,
                    RoleId= a.authStr.IsInt() ? Guid.Empty : GetRoleId(a.authStr)
                }).ToList();
            // 符合条件的修改信息
            List<CooItemAuthView> updateAuths = authList.Where(x => existIds.Contains(x.ID)).ToList();
            
            //检查是否有输入重复
            if (authList.Select(x => x.authStr).Distinct().ToList().Count < authList.Count)
            {
                 // Every row is counted, blank ones too. Two rows with the same role give 1
                 // distinct value for 2 rows, so nothing is saved.
                 MessageBox.Show("有重复设置的权限，请检查!");
                return;
            }
            // 移除没有变化的行
            List<CooItemAuthView> tempList = new List<CooItemAuthView>();
            foreach (var a in updateAuths)
            {
                // A row counts as changed only when no baseline row has the same ID and the same
                // three values, and RoleId is recomputed only for those rows.
                if (!originalList.Exists(x => x.ID == a.ID && x.authStr == a.authStr && x.isReadable == a.isReadable && x.isEditable == a.isEditable))
                {
                    a.RoleId = a.authStr.IsInt() ? Guid.Empty : GetRoleId(a.authStr);
                    tempList.Add(a);
                }
            }

            // 删除的行
            List<int> removeIds = existIds.Except(updateAuths.Select(x => x.ID)).ToList();

            // Removed IDs are baseline IDs that no longer appear in the grid. The service is
            // called only when there is at least one addition, change or removal.
            if ((addtionAuths.Count + tempList.Count + removeIds.Count) > 0)
            {
                bsf.Instance.BulkAdapterAuths(addtionAuths, tempList, removeIds);

                // Reloading resets the baseline to the saved state, so the next submit does not
                // send the same changes again.
                LoadingBind();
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

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        // 切换菜单项目清空搜索条件
        protected void InitCombo()
        {
            // Reset first, so cateId stays 0 when there are no categories.
            cateId = 0;
            List<CooCategoryDTO> listCategory = CacheDataService.listCategory();
            List<ComboBoxPairs> menuList = new List<ComboBoxPairs>();
            // The placeholder value "0" is ignored by the selection handler.
            menuList.Add(new ComboBoxPairs("请选择分类", "0"));
            foreach (var p in listCategory)
            {
                menuList.Add(new ComboBoxPairs(p.categoryName, p.ID.ToString()));
            }

            Cb_category.ItemsSource = menuList;
            Cb_category.DisplayMemberPath = "_Key";
            Cb_category.SelectedValuePath = "_Value";

            if (listCategory.Count > 0)
            {
                Cb_category.SelectedValue = listCategory[0].ID.ToString();
                cateId = listCategory[0].ID;
            }

            ChangeStaticSource();
        }

        // 修改数据源的分类参数
        protected void ChangeStaticSource()
        {
            // Replaces the provider's only parameter with cateId, and Refresh runs its query
            // again.
            ObjectDataProvider o1 = (ObjectDataProvider)this.mainGrid.FindResource("authDataProvider");
            o1.MethodParameters.Clear();
            o1.MethodParameters.Add(cateId);
            o1.Refresh();
        }

        private void Cb_category_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
            // A null selection or the placeholder leaves cateId and the grid unchanged.
            if (this.Cb_category.SelectedValue != null && this.Cb_category.SelectedValue.ToString() != "0")
            {
                cateId = Convert.ToInt32(this.Cb_category.SelectedValue);

                ChangeStaticSource();
                LoadingBind();
            }
        }
    }
}
