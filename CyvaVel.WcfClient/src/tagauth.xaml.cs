/*
 * Edits the tag-auth records of one category in a grid. The constructor queues ComboInit and bind
 * through RunAsync. bind loads every record, keeps those whose categoryId matches cateId and
 * stores originalList as the comparison base. submit_Click diffs the grid collection against that
 * base into lists of new, changed and deleted records. It sends them in one bulk call and then
 * rebinds.
 */
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Caching;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon.DTO;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// tagauth.xaml 的交互逻辑
    /// </summary>
    public partial class TagAuth 
    {
        private ICooCacheManager icCm;
        private BusinessServiceFactory bsf;
        private CooItemServiceFactory cisf;
        private List<CooTagAuthDTO> originalList;
        private System.Collections.ObjectModel.ObservableCollection<CooTagAuthDTO> tagAuthList;
        private int cateId;
        public TagAuth()
        {
            bsf = new BusinessServiceFactory();
            icCm = new IsolatedCacheManager();
            cisf = new CooItemServiceFactory();
            z.checkCacheTime(cisf.Instance.startCache());
            InitializeComponent();
            // The two workers are independent, so nothing forces ComboInit to set cateId before
            // bind filters with it.
            RunAsync(ComboInit);
            RunAsync(bind);
        }
        protected void ComboInit()
        {
            cateId = 0;
            List<CooCategoryDTO> cc = CacheDataService.listCategory();
            List<ComboBoxPairs> source = new List<ComboBoxPairs>();

            // The placeholder value "0" is skipped by Cb_category_SelectionChanged.
            source.Add(new ComboBoxPairs("请选择分类", "0"));//添加一个默认值选项

            foreach (CooCategoryDTO aCategory in cc)
            {
                source.Add(new ComboBoxPairs(aCategory.categoryName, aCategory.ID.ToString()));
            }
            Cb_category.ItemsSource = source;
            Cb_category.DisplayMemberPath = "_Key";
            Cb_category.SelectedValuePath = "_Value";

            if (cc.Count > 0)
            {
                // Setting SelectedValue here can raise SelectionChanged, which calls bind for this
                // category.
                Cb_category.SelectedValue = cc[0].ID.ToString();
                cateId = cc[0].ID;
            }
        }
        protected void bind()
        {
            List<CooTagAuthDTO> cc = bsf.Instance.listTagAuth(string.Empty);

            // Filtering happens on the client; listTagAuth is called with an empty string.
            cc = cc.Where(x => x.categoryId == cateId).ToList();

            tagAuthList = new System.Collections.ObjectModel.ObservableCollection<CooTagAuthDTO>(cc);
            originalList = S.DeepClone(cc);
            this.DataGrid_Pattern.DataContext = tagAuthList;
        }
        private void submit_Click(object sender, RoutedEventArgs e)
        {
            //验证数据
            if (!S.IsValid(this.DataGrid_Pattern))
            {
                MessageBox.Show("有数据格式不对，请检查!");
                return;
            }
            //原来的数据
            HashSet<int> existIds = new HashSet<int>(originalList.Select(x => x.ID));
            //要新增的数据
            List<CooTagAuthDTO> newlist = tagAuthList.Where(x => !existIds.Contains(x.ID) && !string.IsNullOrWhiteSpace(x.tagName)).ToList();
            // Rows whose ID is not in the snapshot (for example 0 for a grid-added row) and that
            // have a non-blank tagName are rebuilt. Only tagName, tagGroupId and tagNote are kept,
            // and categoryId is forced to the current cateId.
            newlist = newlist.Select(c => new CooTagAuthDTO() { categoryId = cateId, tagName = c.tagName, tagGroupId = c.tagGroupId, tagNote = c.tagNote }).ToList();
            //要update 和 可能要delete 的 数据集
            List<CooTagAuthDTO> ncc = tagAuthList.Where(x => existIds.Contains(x.ID)).ToList();
            List<CooTagAuthDTO> uplist = new List<CooTagAuthDTO>();
            foreach (CooTagAuthDTO a in ncc)
            {
                var originalData = originalList;
                // A row is an update unless the snapshot holds one with the same ID and identical
                // tagName, tagGroupId and tagNote. If row 5 changed only its tagNote, it is added.
                if (!originalData.Exists(
                    (x) => x.ID == a.ID && x.tagName == a.tagName && x.tagGroupId == a.tagGroupId && x.tagNote == a.tagNote
                    ))
                {
                    uplist.Add(a);
                }
            }
            //要delete的数据Id
            List<int> dellist = existIds.Except(ncc.Select(x => x.ID)).ToList();
            // The delete list holds snapshot IDs no longer in the grid. With a snapshot of {1,2,3}
            // and a grid of {1,3,0}, it is [2].
            if (newlist.Count + uplist.Count + dellist.Count > 0)
            {

                bsf.Instance.BulkAdapterTagAuths(newlist, uplist, dellist);

                // Rebinding reloads from the service, so the next diff compares against the saved
                // state.
                bind();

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

        private void Cb_category_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Choosing the placeholder keeps the previous cateId and grid.
            if (Cb_category.SelectedValue != null && Cb_category.SelectedValue.ToString() != "0")
            {
                cateId = Convert.ToInt32(Cb_category.SelectedValue);
                bind();
            }

        }
        /// <summary>
        /// The worker thread only waits; function itself runs on the UI thread via Dispatcher, so
        /// it may touch controls. Completion can fire once the call is queued, before function
        /// finishes, and the first of several workers to complete hides LoadingGif.
        /// </summary>
        protected void RunAsync(Action function)
        {
            var bw = new BackgroundWorker();
            bw.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
            {
                LoadingGif.Visibility = System.Windows.Visibility.Hidden;
            };
            bw.DoWork += delegate(object sender, DoWorkEventArgs args)
            {
                System.Threading.Thread.Sleep(300);
                this.Dispatcher.BeginInvoke(
                    (new Action(() =>
                    {
                        function();
                    }))
                );
            };
            ///先显示
            LoadingGif.Visibility = System.Windows.Visibility.Visible;
            ///执行
            bw.RunWorkerAsync();
        }
    }
}
