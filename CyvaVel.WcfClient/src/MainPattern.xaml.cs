/*
 * A WPF window for editing the column patterns of one category in a grid and saving only what
 * changed. The constructor starts two background workers that each wait briefly and then queue
 * work on the dispatcher: one fills the type list and category combo box, the other loads the
 * grid. bind keeps originalList as the loaded snapshot, and patternList is the collection the grid
 * edits. submit_Click compares the two into insert, update and delete lists, gives sort/statistic
 * columns a slot from 0 to 9 within each type group, sends everything in one bulk call and then
 * reloads. cateId and typelist are shared by every step.
 */
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Caching;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon.DTO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Threading;
using System.Windows.Controls.Primitives;
using System.Linq;
using CyvaVel.WcfCommon.Entities;


namespace CyvaVel.WcfClient
{
    public partial class MainPattern : MahApps.Metro.Controls.MetroWindow
    {
        private ICooCacheManager icCm;
         /// <summary>
        /// 服务工厂
        /// </summary>
        private BusinessServiceFactory bsf;
        /// <summary>
        /// Used at startup for startCache and in submit_Click for ListCount, whose result decides
        /// whether existing columns may change type or sort flag.
        /// </summary>
        private CooItemServiceFactory cisf;
        /// <summary>
        /// Snapshot of the patterns loaded for cateId; submit_Click diffs the grid against it, and
        /// every reload after a save replaces it.
        /// </summary>
        private List<CooItemPatternDTO> originalList;
        /// <summary>
        /// Rows bound to DataGrid_Pattern; the user's edits, additions and removals land here.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<CooItemPatternView2> patternList;

        /// <summary>
        /// Type id/label pairs; every grid row shares this list as its listType.
        /// </summary>
        private List<ComboBoxPairsInt> typelist;
        /// <summary>
        /// Selected category id; 0 means none, and then bind loads nothing.
        /// </summary>
        int cateId;

        /// <summary>
        /// InitializeComponent must run before the two loaders because both set
        /// LoadingGif.Visibility synchronously.
        /// </summary>
        public MainPattern()
        {
            this.bsf = new BusinessServiceFactory();
            this.icCm = new IsolatedCacheManager();
            this.cisf = new CooItemServiceFactory();
            z.checkCacheTime(cisf.Instance.startCache());
            InitializeComponent();
            // The combo setup is started first, but each worker sleeps on its own thread, so the
            // order of the two dispatcher calls is not fixed; if bind runs first with cateId still
            // 0 it shows an empty grid, and the selection set in ComboInit then reloads through
            // Cb_category_SelectionChanged.
            LoadingComboInit();
            LoadingBind();

        }

        /// <summary>
        /// Type ids 8 to 10 and 15 are absent from typelist, so GetTypeString cannot resolve them.
        /// </summary>
        protected void ComboInit()
        {
            typelist = new List<ComboBoxPairsInt>();
            typelist.Add(new ComboBoxPairsInt("请选择类别", 0));
            typelist.Add(new ComboBoxPairsInt("布尔型（是/否)", 1));
            typelist.Add(new ComboBoxPairsInt("枚举型（状态）", 2));
            typelist.Add(new ComboBoxPairsInt("整数型", 3));
            typelist.Add(new ComboBoxPairsInt("小数型", 4));
            typelist.Add(new ComboBoxPairsInt("字符串", 5));
            typelist.Add(new ComboBoxPairsInt("日期", 6));
            typelist.Add(new ComboBoxPairsInt("文本(长字符串）", 7));
            typelist.Add(new ComboBoxPairsInt("附件", 11));
            typelist.Add(new ComboBoxPairsInt("用户权限列", 12));
            typelist.Add(new ComboBoxPairsInt("应用状态列", 13));
            typelist.Add(new ComboBoxPairsInt("关联列", 14));
            typelist.Add(new ComboBoxPairsInt("ID", 16));
            // Reset first, so with no categories cateId stays 0 and the grid stays empty.
            cateId = 0;
            List<CooCategoryDTO> categories = CacheDataService.listRawCategory();
            List<ComboBoxPairs> list = new List<ComboBoxPairs>();
            list.Add(new ComboBoxPairs("请选择分类", "0"));
            foreach (var cate in categories)
            {
                list.Add(new ComboBoxPairs(cate.categoryName, cate.ID.ToString()));

            }
            Cb_category.ItemsSource = list;
            Cb_category.DisplayMemberPath = "_Key";
            Cb_category.SelectedValuePath = "_Value";


            // Setting SelectedValue raises SelectionChanged, whose handler sets cateId and reloads
            // the grid; the direct assignment below keeps cateId right even before that.
            if (categories.Count > 0)
            {
                Cb_category.SelectedValue = categories[0].ID.ToString();
                cateId = categories[0].ID;
            }
        }

        /// <summary>
        /// id must be one of typelist's values; Find returns null otherwise and reading _Key then
        /// throws.
        /// </summary>
        private string GetTypeString(int id)
        {

            return typelist.Find(x => x._Value == id)._Key;
        }

        /// <summary>
        /// DoWork only queues bind on the UI thread, because bind touches controls, so
        /// RunWorkerCompleted can hide the spinner before bind has actually run.
        /// </summary>
        private void LoadingBind()
        {

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate(object o, DoWorkEventArgs ea)
            {
                Thread.Sleep(300);
                base.Dispatcher.BeginInvoke((System.Action)delegate()
                {

                    bind();
                });
            };
            worker.RunWorkerCompleted += delegate(object o, RunWorkerCompletedEventArgs ea)
            {
                LoadingGif.Visibility = Visibility.Hidden;
            };
            LoadingGif.Visibility = Visibility.Visible;
            worker.RunWorkerAsync();
        }
        private void LoadingComboInit()
        {

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate(object o, DoWorkEventArgs ea)
            {
                Thread.Sleep(300);
                base.Dispatcher.BeginInvoke((System.Action)delegate()
                {

                    ComboInit();
                });
            };
            worker.RunWorkerCompleted += delegate(object o, RunWorkerCompletedEventArgs ea)
            {
                LoadingGif.Visibility = Visibility.Hidden;
            };
            LoadingGif.Visibility = Visibility.Visible;
            worker.RunWorkerAsync();
        }
        /// <summary>
        /// Loads the patterns of cateId through the service, turns each into a grid row whose int
        /// slot becomes a nullable bool via make2bool, and rebinds the grid.
        /// </summary>
        protected void bind()
        {

            List<CooItemPatternDTO> lp = new List<CooItemPatternDTO>();

            if (cateId > 0)
            {
                // The filter is passed as a text condition built from the numeric id.
                lp = bsf.Instance.listPattern("categoryId = " + cateId);
            }
            List<CooItemPatternView2> clst = lp.Select(a => new CooItemPatternView2
            {
                categoryId = a.categoryId,
                companyId = a.companyId,
                eName = a.eName,
                ID = a.ID,
                pName = a.pName,
                pOrder = a.pOrder,
                pTypeId = a.pTypeId,
                required = a.required,
                validator = a.validator,
                listType = typelist,
                disabled = a.disabled,
                isUnique = a.isUnique,
                isSortStatistic = make2bool(a.isSortStatistic)
            }).ToList();
            patternList = new System.Collections.ObjectModel.ObservableCollection<CooItemPatternView2>(clst);
            // Taken from lp, the DTO list, so the int slot numbers are kept for the diff in
            // submit_Click.
            originalList = S.DeepClone(lp);

            DataGrid_Pattern.DataContext = patternList;
        }



        /// <summary>
        /// Returns the smallest free slot of the pool that matches ptypeId and removes it from that
        /// pool, so successive calls share and use up the same lists; for example, with a pool of
        /// [0,2,3], two flagged columns get 0 and then 2. It returns -1 when f is not true, when
        /// the pool is empty, or when the type has no pool.
        /// </summary>
        private int make2int(bool? f, ref List<int> available23Ints, ref List<int> available4Ints,ref List<int> available6Ints,ref List<int> available12Ints, int? ptypeId)
        {
            int i = -1;
            var availablelist = new List<int>();
            switch (ptypeId)
            {
                case 3:
                case 2:
                    availablelist = available23Ints;
                    break;
                case 4:
                    availablelist = available4Ints;
                    break;
                // Type 5 and any unlisted type keep the fresh empty list, so they always get -1.
                case 5:
                    break;
                case 6:
                    availablelist = available6Ints;
                    break;
                case 12:
                    availablelist = available12Ints;
                    break;

            }
            if (f==true && availablelist.Count>0)
            {
                i = availablelist.Min();
                availablelist.Remove(i);

            }
            return i;
        }



        /// <summary>
        /// Maps a stored slot to the grid checkbox: null stays null, a negative value gives false,
        /// and 0 or more gives true.
        /// </summary>
        private bool? make2bool(int? i)
        {
            bool? b = null;
            if (i != null)
            {
                b = i < 0 ? false : true;
            }

            return b;
        }
        private void submit_Click(object sender, RoutedEventArgs e)
        {
            List<SearchCondition> findlist = new List<SearchCondition>();


            List<CooItemPatternDTO> cipdList = CacheDataService.listPatternDTOs(cateId).Where(x => x.pTypeId == ConstValue.PatternType.Index).ToList();
            Dictionary<string, string> initialList = new Dictionary<string, string>();
            // A positive count blocks changes to the type or sort flag of existing columns below.
            int count = cisf.Instance.ListCount(cateId);


            // If this check fails, a message is shown and nothing is sent.
            if (!S.IsValid(DataGrid_Pattern))
            {
                MessageBox.Show("有数据格式不对，请检查!");
                return;
            }
            // Ten is the size of the slot pool 0 to 9 built below; these checks show a message but
            // do not stop the save.
            if (patternList.Where(x => (x.pTypeId == ConstValue.PatternType.MultiSelect || x.pTypeId == ConstValue.PatternType.Number) && x.isSortStatistic == true).Count() > 10)
            {
                MessageBox.Show("计算统计索引列数超出目前限制。");
            }
            if (patternList.Where(x => (x.pTypeId == ConstValue.PatternType.Decimal) && x.isSortStatistic == true).Count() > 10)
            {
                MessageBox.Show("计算统计索引列数超出目前限制。");
            }
            if (patternList.Where(x => (x.pTypeId == ConstValue.PatternType.Date) && x.isSortStatistic == true).Count() > 10)
            {
                MessageBox.Show("计算统计索引列数超出目前限制。");
            }
            if (patternList.Where(x => (x.pTypeId == ConstValue.PatternType.NamePlus) && x.isSortStatistic == true).Count() > 10)
            {
                MessageBox.Show("计算统计索引列数超出目前限制。");
            }
            var existIds = new HashSet<int>(originalList.Select(x => x.ID));


            // New rows are those with an ID not loaded before; blank names and Index-type rows are
            // skipped, and sorting by eName fixes the order in which make2int gives out slots.
            List<CooItemPatternView2> addList = patternList.Where(x => !existIds.Contains(x.ID) && !string.IsNullOrWhiteSpace(x.pName) && x.pTypeId != ConstValue.PatternType.Index).OrderBy(y => y.eName).ToList();

            // Cross join that keeps the original DTOs which already hold a slot (0 or more) and
            // whose grid row is still flagged; these slots stay taken.
            List<CooItemPatternDTO> editList = originalList
                .SelectMany(c => patternList, (c, d) => new { c, d })
                .Where(a => a.c.ID == a.d.ID && a.c.isSortStatistic >= 0 && a.d.isSortStatistic == true)
                .Select(a => a.c)
                .ToList();

            // Slots in use per group, grouped by the type stored in the original DTO.
            List<int> used23Ints = editList
                .Where((x => x.pTypeId == ConstValue.PatternType.MultiSelect || x.pTypeId == ConstValue.PatternType.Number))
                .Select(a => a.isSortStatistic.Value)
                .OrderBy(y => y)
                .ToList();
            List<int> used4Ints = editList
                .Where((x => x.pTypeId == ConstValue.PatternType.Decimal))
                .Select(a => a.isSortStatistic.Value)
                .OrderBy(y => y)
                .ToList();
            List<int> used6Ints = editList
                .Where((x => x.pTypeId == ConstValue.PatternType.Date))
                .Select(a => a.isSortStatistic.Value)
                .OrderBy(y => y)
                .ToList();
            List<int> used12Ints = editList
                .Where((x => x.pTypeId == ConstValue.PatternType.NamePlus))
                .Select(a => a.isSortStatistic.Value)
                .OrderBy(y => y)
                .ToList();
            // The free pools start as 0 to 9, minus the slots in use in each group.
            List<int> allInts = new List<int>();
            for (int i = 0; i < 10; i++)
            {
                allInts.Add(i);
            }
            List<int> available23Ints = allInts.Except(used23Ints).OrderBy(x=>x).ToList();
            List<int> available4Ints = allInts.Except(used4Ints).OrderBy(x => x).ToList();
            List<int> available6Ints = allInts.Except(used6Ints).OrderBy(x => x).ToList();
            List<int> available12Ints = allInts.Except(used12Ints).OrderBy(x => x).ToList();


            List<CooItemPatternView> inserList = addList.Select(c => new CooItemPatternView
            {
                categoryId = cateId,
                eName = c.eName,
                pName = c.pName,
                pOrder = c.pOrder,
                pTypeId = c.pTypeId,
                required = c.required,
                validator = c.validator,
                disabled = c.disabled,
                isUnique = c.isUnique,
                isSortStatistic = make2int(c.isSortStatistic, ref available23Ints, ref available4Ints, ref available6Ints, ref available12Ints, c.pTypeId)
            }).ToList();

            List<CooItemPatternView2> curList = patternList.Where(x => existIds.Contains(x.ID)).ToList();
            List<CooItemPatternView> updataList = new List<CooItemPatternView>();
            List<int> idlist16 = originalList.Where(x => x.pTypeId == ConstValue.PatternType.Index).Select(x => x.ID).ToList();
            foreach (CooItemPatternView2 c in curList)
            {
                // A row is updated only if at least one compared field differs from its original;
                // a row with no change is left out.
                if (originalList.Exists(x => x.ID == c.ID && x.pName == c.pName && x.pTypeId == c.pTypeId && x.eName == c.eName && x.validator == c.validator && x.required == c.required && x.disabled == c.disabled && (x.isUnique == c.isUnique) && make2bool(x.isSortStatistic) == c.isSortStatistic) == false)
                {
                    // When count is positive, changing the type or the sort flag aborts the whole
                    // save, including inserts and deletes.
                    if (count > 0)
                    {
                        if (c.pTypeId == originalList.Find(x => x.ID==c.ID).pTypeId)
                        {
                            if (make2bool(originalList.Find(x => x.ID==c.ID ).isSortStatistic) != c.isSortStatistic)
                            {
                                MessageBox.Show(S.G("cant"));
                                return;
                            }
                        }
                        else
                        {
                            MessageBox.Show(S.G("cant"));
                            return;
                        }
                    }
                    CooItemPatternView cv = new CooItemPatternView();
                    cv.ID = c.ID;
                    cv.categoryId = c.categoryId;
                    cv.companyId = c.companyId;
                    cv.disabled = c.disabled;
                    cv.eName = c.eName;
                    // A column that keeps its type and flag keeps its old slot, e.g. slot 3 stays
                    // 3; otherwise a new one comes from the type's pool, or -1 if the flag is off.
                    CooItemPatternDTO kept = editList.Find(x => x.ID == c.ID && x.pTypeId == c.pTypeId);
                    cv.isSortStatistic = kept != null ? kept.isSortStatistic.Value : make2int(c.isSortStatistic,ref available23Ints,ref available4Ints,ref available6Ints,ref available12Ints,c.pTypeId);
                    cv.isUnique = c.isUnique;
                    cv.listType = c.listType;
                    cv.pName = c.pName;
                    cv.pOrder = c.pOrder;
                    cv.pTypeId = c.pTypeId;
                    cv.pTypeName = c.pTypeName;
                    cv.required = c.required;
                    cv.validator = c.validator;
                    updataList.Add(cv);
                }
            }
            // Loaded IDs missing from the grid are deleted, except Index-type rows, which are
            // never deleted even if removed.
            List<int> delIds = existIds.Except(curList.Select(x => x.ID)).ToList();
            delIds = delIds.Except(idlist16).ToList();
            List<CooItemPatternDTO> delist = originalList.Where(x => delIds.Contains(x.ID)).ToList();
            
            if (inserList.Count + updataList.Count + delIds.Count > 0)
            {
                bool empty = false;
                // Tells the bulk call that the category had no patterns before these inserts.
                if (originalList.Count == 0 && inserList.Count > 0)
                {
                    empty = true;
                 
                }
                bsf.Instance.BulkAdapterPatterns(inserList, updataList, delist, empty);
                
                // Reloading replaces originalList, so the next submit diffs against the saved
                // state.
                LoadingBind();
                MessageBox.Show("数据已更新!请注意，删除添加基础数据后，目前需要在相应模板页再生成相应模板（列表页，创建页面，更新页面）。");
            }
            else
            {
                MessageBox.Show("数据无变化");
            }

            
        }
        /// <summary>
        /// The button and the menu item both just close the window.
        /// </summary>
        private void exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The "0" placeholder is ignored, so picking it keeps the current category and grid.
        /// </summary>
        private void Cb_category_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Cb_category.SelectedValue != null && Cb_category.SelectedValue.ToString() != "0")
            {
                cateId = Convert.ToInt32(Cb_category.SelectedValue);

                LoadingBind();
            }

        }
    }
}
