/*
 * Edits the join rows (CooViewJoinDTO) that link one category to a join category. The constructor
 * creates the service factories and cache manager, fills two combo boxes from a shared category
 * list, and binds. bind loads all view joins, filters them by the selected category and, if one is
 * set, the join category. It keeps a deep-cloned snapshot and shows an observable copy in the
 * grid. On submit, the grid collection is compared with the snapshot to find added, changed and
 * removed rows, which are sent in one bulk call before rebinding. Changing either combo updates
 * the filter and rebinds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Threading;
using MahApps.Metro.Controls;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfClient.ClientCore.Caching;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// Interaction logic for ViewJoins.xaml
    /// </summary>
    public partial class ViewJoins : MetroWindow
    {
        /// <summary>
        /// Selected category ID; 0 means none is chosen, and submit refuses to run.
        /// </summary>
        private int cateId;
        /// <summary>
        /// Join category ID; 0 means bind applies no join-category filter.
        /// </summary>
        private int joinCategoryId;
        ClientCore.Caching.ICooCacheManager icCm;
        CyvaVel.WcfClient.ClientCore.Service.BusinessServiceFactory bsf;
        /// <summary>
        /// Snapshot taken at bind time; submit diffs the grid against it.
        /// </summary>
        List<CooViewJoinDTO> originalList;
        ObservableCollection<CooViewJoinDTO> currentList;
        ClientCore.Service.CooItemServiceFactory cisf;
        public ViewJoins()
        {
            bsf = new CyvaVel.WcfClient.ClientCore.Service.BusinessServiceFactory();
            cisf = new CyvaVel.WcfClient.ClientCore.Service.CooItemServiceFactory();
            icCm = new IsolatedCacheManager();
            z.checkCacheTime(cisf.Instance.startCache());
            this.cateId = 0;
            this.joinCategoryId = 0;
            InitializeComponent();
            // InitCombo runs before bind because it sets cateId to the first category, which bind
            // filters on.
            this.InitCombo();
        
            bind();
        }
      
        protected void bind()
        {
            // The fetch returns everything and the filtering is done here: with cateId 3 and
            // joinCategoryId 0 all rows of category 3 are kept; with joinCategoryId 5 only those
            // that also have joinCategoryId 5.
            List<CooViewJoinDTO> list = bsf.Instance.listViewJoins(string.Empty);
            list = list.Where(x => x.categoryId == cateId).ToList();
            if (joinCategoryId > 0)
            {
                list = list.Where(x => x.joinCategoryId == joinCategoryId).ToList();
            }
          
            
            // The grid collection holds the same instances as list, so the snapshot must be a deep
            // clone; otherwise edits in the grid would also change originalList and no update
            // would be detected.
            this.originalList = S.DeepClone(list);
            this.currentList = new ObservableCollection<CooViewJoinDTO>(list);
            this.DataGrid_PageElement.DataContext = this.currentList;
        }
   
        private void exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        protected void InitCombo()
        {
            cateId = 0;
            List<CooCategoryDTO> listCat = CacheDataService.listRawCategory();
            List<ComboBoxPairs> pairs = new List<ComboBoxPairs>();
            // A placeholder with value "0" leads the list; both combos share this same list.
            pairs.Add(new ComboBoxPairs("请选择分类", "0"));
         
            foreach (CooCategoryDTO category in listCat)
            {
                pairs.Add(new ComboBoxPairs(category.categoryName, category.ID.ToString()));
            }
            this.Cb_category.ItemsSource = pairs;
            this.Cb_category.DisplayMemberPath = "_Key";
            this.Cb_category.SelectedValuePath = "_Value";

            this.Cb_joincategory.ItemsSource = pairs;
            this.Cb_joincategory.DisplayMemberPath = "_Key";
            this.Cb_joincategory.SelectedValuePath = "_Value";
            this.Cb_joincategory.SelectedValue = "0";
            // With at least one category, the first is preselected so cateId is nonzero; with
            // none, cateId stays 0.
            if (listCat.Count > 0)
            {
                this.Cb_category.SelectedValue = listCat[0].ID.ToString();
                cateId = listCat[0].ID;
               
            }
        
        }

    
        protected void ChangeStaticSource()
        {
            // The filter is "1=1" with no join category, or for example "categoryId=5" when
            // joinCategoryId is 5. It is passed as the single parameter to patternsDataProvider,
            // which is cleared first and then refreshed.
            string filter = "1=1";
            if (joinCategoryId > 0)
            {
                filter = "categoryId=" + joinCategoryId;
            }
            ((System.Windows.Data.ObjectDataProvider)mainGrid.FindResource("patternsDataProvider")).MethodParameters.Clear();
            ((System.Windows.Data.ObjectDataProvider)mainGrid.FindResource("patternsDataProvider")).MethodParameters.Add(filter);
            ((System.Windows.Data.ObjectDataProvider)mainGrid.FindResource("patternsDataProvider")).Refresh();
        }

   

        private void Cb_category_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null selection or the "0" placeholder is ignored, so cateId keeps its previous
            // value; choosing a real category clears joinCategoryId so bind shows every join of
            // that category.
            if (this.Cb_category.SelectedValue != null && this.Cb_category.SelectedValue.ToString() != "0")
            {
                cateId = Convert.ToInt32(this.Cb_category.SelectedValue);
                joinCategoryId = 0;
                this.bind();
            }
        }
        /// <summary>
        /// The worker sleeps 300 ms and then queues the action on the UI thread with BeginInvoke.
        /// The completion handler hides LoadingGif on its own schedule, separately from when the
        /// queued action runs.
        /// </summary>
        protected void RunAsync(Action function)
        {//异步执行
            BackgroundWorker bw = new BackgroundWorker();
            bw.RunWorkerCompleted += (sender, e) => { LoadingGif.Visibility = Visibility.Hidden; };
            bw.DoWork += delegate(object sender, DoWorkEventArgs e)
            {

                Thread.Sleep(300);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    function.Invoke();
                }));
            };
            LoadingGif.Visibility = Visibility.Visible;
            bw.RunWorkerAsync();
        }
        private void submit_Click(object sender, RoutedEventArgs e)
        {
            this.joinCategoryId = Convert.ToInt32(this.Cb_joincategory.SelectedValue);
            if (cateId == 0 || joinCategoryId == 0)
            {
                MessageBox.Show("请选择下拉框后设置！");
                return;
            }
            // When rows already exist, the first one's joinCategoryId must equal the selected one;
            // for example, saved rows with 4 and a selection of 5 are rejected.
            if (this.originalList.Count > 0)
            {
                if (this.originalList[0].joinCategoryId != this.joinCategoryId)
                {
                    MessageBox.Show("每列只能关联一个分类!");
                    return;
                }
            }
            HashSet<int> existIds = new HashSet<int>(this.originalList.Select(x=>x.ID));
            // New rows are grid items whose ID is not in the snapshot and that have a
            // joinPatternId; rows without a pattern are skipped. The copies carry only category,
            // relation, join category and pattern.
            List<CooViewJoinDTO> Adding = this.currentList.Where(x => !existIds.Contains(x.ID) && x.joinPatternId.HasValue).ToList();
            Adding = Adding.Select(c => new CooViewJoinDTO()
            {
                categoryId = cateId,
                nRelation = c.nRelation,
                joinCategoryId = joinCategoryId,
                joinPatternId = c.joinPatternId,
            }).ToList();
            List<CooViewJoinDTO> updating = this.currentList.Where(x=>existIds.Contains(x.ID)).ToList();

            //检查变更的
            List<CooViewJoinDTO> updated = new List<CooViewJoinDTO>();
            foreach(CooViewJoinDTO item in updating)
            {
                // A row counts as changed when no snapshot row has the same ID together with an
                // equal joinCategoryId, nRelation and joinPatternId.
                if (!this.originalList.Exists(x => x.ID == item.ID && x.joinCategoryId == item.joinCategoryId
                 && x.nRelation == item.nRelation && x.joinPatternId == item.joinPatternId))
                {
                    updated.Add(item);
                }
            }
            //检查删除的
            List<int> deleting = existIds.Except(updating.Select(x=>x.ID)).ToList();
       
            if (Adding.Count + updated.Count + deleting.Count > 0)
            {
                bsf.Instance.BulkAdapterViewJoins(Adding, updated, deleting);
                // Rebinding after the bulk call refreshes the snapshot, so a second submit sees no
                // change.
                bind();
                MessageBox.Show("数据已更新");
            }
            else
            {
                MessageBox.Show("数据无变化");
            }
        }

        private void Cb_join_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {//关联的分类切换
            // Choosing the "0" placeholder gives the "1=1" filter and no join-category filter in
            // bind.
            this.joinCategoryId = Convert.ToInt32(this.Cb_joincategory.SelectedValue);
            this.ChangeStaticSource();
            this.bind();
        }


    }
}
