/*
 * Drives a window for editing the status words of a chosen category and status column. The
 * category, status column, parent and sub-status combo boxes narrow the selection step by step.
 * Each change updates the shared ids and calls bind, which loads the matching rows into the grid
 * and keeps a deep copy as a baseline. On submit, the grid rows are compared with that baseline to
 * build add, update and delete sets, which go to one bulk service call. Initial loading goes
 * through RunAsync, which shows a loading image while the work is queued back onto the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using CyvaVel.WcfClient.ClientCore;
using MahApps.Metro.Controls;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfClient.ClientCore.Caching;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient {
    /// <summary>
    /// StatusWindow.xaml 的交互逻辑
    /// </summary>
    public partial class StatusWindow:MetroWindow {
        private ICooCacheManager icCm;
        private BusinessServiceFactory bsf;
        private CooItemServiceFactory cisf;
        /// <summary>
        /// Deep copy of the rows as last loaded. Submit compares grid edits against it, so it must
        /// not share objects with statusList.
        /// </summary>
        private List<CooStatusDTO> originalList;
        /// <summary>
        /// Rows shown and edited in the grid. Its items are the same objects as the list they were
        /// built from in bind.
        /// </summary>
        private ObservableCollection<CooStatusDTO> statusList;
        /// <summary>
        /// The three ids use 0 for "nothing selected", which matches the value of each combo box's
        /// first placeholder entry.
        /// </summary>
        private Int32 cateId;
        private Int32 patternId;
        private Int32 parentId;

        public StatusWindow() {
            bsf = new BusinessServiceFactory();
            icCm = new IsolatedCacheManager();
            cisf = new CooItemServiceFactory();
            // Runs in the constructor before InitializeComponent, so the item service cache is
            // started before any combo box is filled.
            z.checkCacheTime(cisf.Instance.startCache());
            patternId = 0;
            InitializeComponent();
            RunAsync(InitCombo);
            RunAsync(bind);
        }
        #region 初始化
        /// <summary>
        /// 初始化分类
        /// </summary>
        protected void InitCombo()
        {
            // Resets the category so it stays 0 when the cache has no categories, and then neither
            // patterns nor the data provider are loaded.
            cateId = 0;
            //查内存
            List<CyvaVel.WcfCommon.DTO.CooCategoryDTO> c = CacheDataService.listCategory();
            List<ComboBoxPairs> originList = new List<ComboBoxPairs>();
            // The placeholder uses value "0", which Cb_category_SelectionChanged ignores.
            originList.Add(new ComboBoxPairs("请选择分类", "0"));
            foreach (var single in c)
            {
                originList.Add(new ComboBoxPairs(single.categoryName, single.ID.ToString()));
            }
            Cb_category.ItemsSource = originList;
            Cb_category.DisplayMemberPath = "_Key";
            Cb_category.SelectedValuePath = "_Value";
            if (c.Count > 0)
            {
                // Preselects the first real category, not the placeholder, so the window opens
                // with patterns already listed.
                Cb_category.SelectedValue = c[0].ID.ToString();
                cateId = c[0].ID;
            }
            if (cateId > 0)
            {
                InitPatterns(cateId);
                ChangeStaticSource();
            }
        }
        /// <summary>
        /// 初始化分类对应的状态词列表
        /// </summary>
        /// <param name="cateId"></param>
        private void InitPatterns(int cateId)
        {
            List<CooItemPatternDTO> patterns=CacheDataService.listPatternDTOs(cateId);
            // Only these multi-value pattern types can own status words, so columns of any other
            // type are not offered.
            patterns=patterns.Where(x => x.pTypeId == ConstValue.PatternType.MultiSelect || x.pTypeId == ConstValue.PatternType.MultiSelectWord || x.pTypeId == ConstValue.PatternType.NamePlus || x.pTypeId == ConstValue.PatternType.MultiUser || x.pTypeId == ConstValue.PatternType.MultiStatus).ToList();
            List<ComboBoxPairsInt> originList = new List<ComboBoxPairsInt>();
            originList.Add(new ComboBoxPairsInt("请选择状态列", 0));
            foreach (var single in patterns)
            {
                var temp=new ComboBoxPairsInt(single.pName, single.ID);
                originList.Add(temp);
            }
            Cb_statusCol.ItemsSource = originList;
            Cb_statusCol.DisplayMemberPath = "_Key";
            Cb_statusCol.SelectedValuePath = "_Value";
            Cb_statusCol.SelectedIndex = 0;
            // The sub-status box gets the same list as the status column box, so a sub-status is
            // picked from the same columns.
            Cb_substatus.ItemsSource = originList;
            Cb_substatus.DisplayMemberPath = "_Key";
            Cb_substatus.SelectedValuePath = "_Value";
            Cb_substatus.SelectedIndex = 0;
        }
        /// <summary>
        /// 初始化父及其平级
        /// </summary>
        private void InitParent(Int32 pid,Int32 cid) {
            // Parent candidates are the existing status rows returned for the given ids. Their ids
            // become the values of Cb_parent.
            List<CooStatusDTO> originalList = bsf.Instance.listStatusSplit(cid,pid).ToList();
            List<ComboBoxPairsInt> originList = new List<ComboBoxPairsInt>();
            originList.Add(new ComboBoxPairsInt("请选择父节点", 0));
            foreach (var single in originalList) {
                var temp = new ComboBoxPairsInt(single.statusName, single.ID);
                originList.Add(temp);
            }
            Cb_parent.ItemsSource = originList;
            Cb_parent.DisplayMemberPath = "_Key";
            Cb_parent.SelectedValuePath = "_Value";
            Cb_parent.SelectedIndex = 0;
        }

        protected void bind()
        {
            if (patternId > 0){
                // Results are also filtered on the client by category, pattern and, if one is
                // chosen, parent.
                List<CooStatusDTO> allList = bsf.Instance.listStatusSplit(0, patternId);
                allList = allList.Where(x => x.categoryId == cateId).ToList();
                allList = allList.Where(x => x.patternId == patternId).ToList();
                if (parentId > 0) {
                    allList = allList.Where(x => x.parentId == parentId).ToList();
                }
                //下面这句话必须保存
                originalList = allList.DeepClone();
                statusList = new ObservableCollection<CooStatusDTO>(allList);
                //datagrid
                DataGrid_Status.DataContext = statusList;
            }
        }
        #endregion
        private void submit_Click(object sender, RoutedEventArgs e) {
            if (!DataGrid_Status.IsValid()) {
                MessageBox.Show("有数据格式不对，请检查!");
                return;
            }
            // A sub-status and a parent must be chosen together or both left unset. Choosing only
            // one of them is rejected.
            if ((Cb_substatus.SelectedIndex == 0 && Cb_parent.SelectedIndex>0) || (Cb_substatus.SelectedIndex>0 && Cb_parent.SelectedIndex ==0)) {
                MessageBox.Show("子项不匹配。");
                return;
            }
            if (Cb_category.SelectedIndex <= 0 || Cb_statusCol.SelectedIndex <= 0) {
                MessageBox.Show("请选择状态列后设置对应权限!");
                return;
            }
            // Always null here, so new rows get no parent unless a parent node is selected.
            Int32? jin = null;
            // Grid rows whose ID is not in the baseline are new. This includes new rows whose ID
            // is still at its default.
            var existIds=new HashSet<Int32>(originalList.Select(x => x.ID));
            //添加的
            var addList = statusList.Where(x => !existIds.Contains(x.ID) && !string.IsNullOrWhiteSpace(x.statusName)).ToList();
            // New rows are rebuilt with only the fields the window controls, and take category,
            // pattern and parent from the current selection.
            addList =addList.Select(a => {
                return new CooStatusDTO()
                {
                    categoryId = cateId,
                    patternId = patternId,
                    statusName = a.statusName,
                    statusOrder = a.statusOrder,
                    parentId = parentId>0? parentId:jin
                };
            }).ToList();
            //存在的状态词，可能修改了属性
            var updateList = statusList.Where(x => existIds.Contains(x.ID)).ToList();
            // Counts distinct names across every grid row, blank ones included. For names A, B, A
            // there are 2 distinct out of 3 rows, so the submit is rejected.
            if (statusList.Select(x => x.statusName).Distinct().ToList().Count < statusList.Count) {
                MessageBox.Show("有重复名称，请检查!");
                return;
            }
            List<CooStatusDTO> realUpdateList = new List<CooStatusDTO>();
            foreach (var tempA in updateList) {
                // A row counts as changed only if no baseline row has the same ID, name, order and
                // parent. For example, ID 5 with its order moved from 1 to 2 has no match, so it
                // is sent.
                if (!originalList.Exists(x => x.ID == tempA.ID && x.statusName == tempA.statusName && x.statusOrder == tempA.statusOrder && x.parentId == tempA.parentId)) {
                    realUpdateList.Add(tempA);
                }
            }
            // Baseline ids no longer present in the grid are the rows the user removed.
            var deleteIds = existIds.Except(updateList.Select(x => x.ID)).ToList();
            if (addList.Count + realUpdateList.Count + deleteIds.Count > 0) {
                // Adds, updates and deletes go in a single call, and bind then reloads the
                // baseline so a second submit sees no changes.
                bsf.Instance.BulkAdapterStatus(addList, realUpdateList, deleteIds);
                bind();
                MessageBox.Show("数据已更新");
            } else {
                MessageBox.Show("数据无变化");
            }
        }
        private void MenuItem_Click(Object sender, RoutedEventArgs e) {
            this.Close();
        }

        private void exit_Click(Object sender, RoutedEventArgs e) {
            this.Close();
        }
        /// <summary>
        /// Replaces the data provider's parameters with the current category id and re-runs its
        /// method. The Clear keeps exactly one parameter.
        /// </summary>
        protected void ChangeStaticSource()
        {
            (mainGrid.FindResource("statusDataProvider") as System.Windows.Data.ObjectDataProvider).MethodParameters.Clear();
            (mainGrid.FindResource("statusDataProvider") as System.Windows.Data.ObjectDataProvider).MethodParameters.Add(cateId);
            (mainGrid.FindResource("statusDataProvider") as System.Windows.Data.ObjectDataProvider).Refresh();
        }

        private void Cb_category_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skips the placeholder and the null value seen while ItemsSource is being replaced.
            if (Cb_category.SelectedValue != null && Cb_category.SelectedValue.ToString() != "0")
            {
                cateId = Convert.ToInt32(Cb_category.SelectedValue);
                InitPatterns(cateId);
                // Pattern and parent are reset because they belong to the previous category. bind
                // then does nothing until a column is chosen.
                patternId = 0;
                parentId = 0;
                ChangeStaticSource();
                bind();
            }
        }

        private void Cb_statusCol_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Cb_statusCol.SelectedIndex > 0 && cateId > 0)
            {
                patternId = Convert.ToInt32(Cb_statusCol.SelectedValue);
                parentId = 0;
                // Arguments go in as pid = patternId and cid = cateId. InitParent then passes them
                // to listStatusSplit as (cid, pid).
                InitParent(patternId, cateId);
                bind();
            }
        }

        /// <summary>
        /// The worker waits 300 ms on a background thread and then queues the action on the UI
        /// dispatcher. The action itself runs on the UI thread, so it can touch the controls.
        /// </summary>
        protected void RunAsync(Action function)
        {
            BackgroundWorker workerObject = new BackgroundWorker();
            workerObject.RunWorkerCompleted += (sender, e) =>
            {
                // Hides the loading image that was shown just before the worker started.
                LoadingGif.Visibility = Visibility.Hidden;
            };
            workerObject.DoWork += delegate(object sender, DoWorkEventArgs e)
            {
                System.Threading.Thread.Sleep(300);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    function();
                }), new object[0]);
            };
            LoadingGif.Visibility = Visibility.Visible;
            workerObject.RunWorkerAsync();
        }

        private void Cb_parent_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Going back to the placeholder removes the parent filter and reloads all rows of the
            // column.
            if (Cb_parent.SelectedIndex == 0) {
                parentId = 0;
                bind();
                return;
            }
            if (Cb_statusCol.SelectedIndex > 0 && cateId > 0 && Cb_parent.SelectedIndex>0) {
                parentId =Convert.ToInt32(Cb_parent.SelectedValue);
                bind();
            }
        }

        private void Cb_substatus_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (Cb_substatus.SelectedIndex > 0 && cateId>0) {
                // Changes only the pattern and keeps parentId, so the grid lists that column's
                // rows under the selected parent.
                patternId = Convert.ToInt32(Cb_substatus.SelectedValue);
                bind();
            }
        }
    }
}
