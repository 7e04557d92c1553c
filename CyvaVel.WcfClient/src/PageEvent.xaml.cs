/*
 * A window for editing page events in one category, and optionally one page, shown in a grid. bind
 * loads events from the business service, keeps those on the chosen pages, keeps a snapshot in
 * originalList and binds a fresh collection. On submit, the first row's script may be test-run
 * through the item service. The grid is then compared with the snapshot to build add, update and
 * delete lists, which go out in one bulk call before reloading. The combo handlers change cateId
 * and pageId and rebind, and the editor dialog writes edited source back into its row.
 */
using System.Windows; using CyvaVel.WcfClient.ClientCore.Caching; using System.Collections.Generic; using System.Text; using CyvaVel.WcfClient.ClientCore.Service; using CyvaVel.WcfCommon.DTO; using System.Collections.ObjectModel; using System.Text.RegularExpressions; using System.ServiceModel; using CyvaVel.WcfClient.ClientCore; using System.ServiceModel.Description; using System.ServiceModel.Dispatcher; using System.Windows.Input; using System.Windows.Controls; using System.Windows.Data; 
using System; 
using System.Linq;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient {
    /// <summary>
    /// PageEvent.xaml 的交互逻辑
    /// </summary>
    public partial class PageEvent : MahApps.Metro.Controls.MetroWindow {


        /// <summary>
        /// 0 means no category is chosen; it is set by InitCombo and the category combo, and bind
        /// and submit both query with it.
        /// </summary>
        private int cateId;
        /// <summary>
        /// 0 shows every page of the category; a positive value narrows bind to that page and
        /// becomes the pageId of rows added on submit.
        /// </summary>
        private int pageId;
        private ICooCacheManager icCm;
        private BusinessServiceFactory bsf;
        /// <summary>
        /// Snapshot from the last bind; submit classifies the grid rows by comparing IDs and fields
        /// against it.
        /// </summary>
        private List<CooPageEventDTO> originalList;
        /// <summary>
        /// Collection bound to the grid; rows added, edited or removed here are what submit
        /// compares with the snapshot.
        /// </summary>
        private ObservableCollection<CooPageEventDTO> pageEventList;
        private CooItemServiceFactory cisf;
        public PageEvent() {
            bsf = new BusinessServiceFactory();
            cisf = new CooItemServiceFactory();
            icCm = new IsolatedCacheManager();
            z.checkCacheTime(cisf.Instance.startCache());
            cateId = 0;
            pageId = 0;
            // InitCombo sets controls, so it must follow InitializeComponent; it also sets cateId
            // to the first category before bind reads it.
            InitializeComponent();
            InitCombo();
            bind();
        }

        /// <summary>
        /// Example: category pages {3,5} and events with pageId 3, 5, 7 and null keep 3 and 5; with
        /// pageId 5 only that event remains.
        /// </summary>
        protected void bind() {
            List<CooPageEventDTO> cdtos = bsf.Instance.listCooPageEvents(string.Empty);

            var pages = CacheDataService.listCooPageDTOs(cateId);

            //筛选 当前分类页面
            HashSet<int> pageIds = new HashSet<int>(pages.Select(x => x.ID));
            cdtos = cdtos.Where(x => x.pageId.HasValue && pageIds.Contains(x.pageId.Value)).ToList();
            if (pageId > 0) {
                cdtos = cdtos.Where(x => x.pageId == pageId).ToList();
            }

            // Each row becomes a new DTO with only these five fields copied, and any other
            // properties are left at their defaults.
            cdtos = cdtos.Select(c => new CooPageEventDTO() { companyId = c.companyId, pageId = c.pageId, eventType = c.eventType, ID = c.ID, eventSource = c.eventSource }).ToList();

            // The snapshot must stay apart from the bound rows; if it shared their objects, grid
            // edits would show in it too and submit would find no updates.
            originalList = CyvaVel.WcfClient.ClientCore.S.DeepClone(cdtos);//原始副本

            pageEventList = new ObservableCollection<CooPageEventDTO>(cdtos);//绑定集合
            DataGrid_PageElement.DataContext = pageEventList;
        }

        private void submit_Click(object sender, RoutedEventArgs e) {
            // Index 0 of both combos is the placeholder entry, so a real category and page are
            // required.
            if (Cb_category.SelectedIndex <= 0 || Cb_col.SelectedIndex <= 0) {
                MessageBox.Show("请选择页面后设置对应控件!");
                return;
            }
            // The page is looked up among the current category's cached pages, and its pageType
            // picks which test, if any, runs.
            var tempPage = ClientCore.CacheDataService.listCooPageDTOs(cateId).Find(x => x.ID == pageId);

            // Only the first row's script is test-run: a statistics script with no search
            // conditions, a search script with the conditions its {n} marks name.
            if (tempPage.pageType == ConstValue.PageType.ListStatistics && pageEventList.Count > 0) {
                bool isok = cisf.Instance.TestListCooItem(new List<SearchCondition>(), cateId, ClientCore.CacheDataService.listPatternDTOs(cateId), new List<CooViewJoinDTO> { }, pageId, pageEventList[0].eventSource);
                if (!isok) {
                    MessageBox.Show("统计代码未通过测试！");
                    return;
                }
            }

            if (tempPage.pageType == ConstValue.PageType.CommonRequire && pageEventList.Count > 0) {
                // Each match reads "[field] op {index}" with an optional operator; for example
                // "[12] = {0}" gives field 12 in group 1 and index 0 in group 3.
                MatchCollection res = Regex.Matches(pageEventList[0].eventSource, @"\[(\d+)\]\s+(=|<|>|in|like)?\s*?\{(\d+)\}");
                Dictionary<int, int> did = new Dictionary<int, int>();
                // Example: "[12] = {0} and [15] like {1}" yields {0:12, 1:15}.
                for (int i = 0; i < res.Count; i++) {
                    // Keyed by index: a {n} used again keeps one condition, its last field.
                    did[Convert.ToInt32(res[i].Groups[3].Value)] = Convert.ToInt32(res[i].Groups[1].Value);
                }
                // Every cached pattern is paired with every entry and kept when its ID equals the
                // field number; field numbers that match no pattern produce no condition.
                var patternIds = ClientCore.CacheDataService.listPatternDTOs().SelectMany(c => did, (c, d) => new { c, d }).Where(a => a.c.ID == a.d.Value).Select(a => new { c = a.c, d = a.d }).ToList();
                List<SearchCondition> list = new List<SearchCondition>();
                foreach (var pid in patternIds) {
                    SearchCondition scon = new SearchCondition();
                    scon.findex = pid.d.Key;
                    // Every condition gets operation 1 and a placeholder value chosen by pattern
                    // type; types not listed here leave val1 unset.
                    scon.operation = 1;
                    scon.patternId = pid.c.ID;
                    scon.pTypeId = pid.c.pTypeId.Value;
                    switch (scon.pTypeId) {
                        case ConstValue.PatternType.CheckBox: scon.val1 = "false";
                            break;
                        case ConstValue.PatternType.Number: scon.val1 = 0;
                            break;
                        case ConstValue.PatternType.Decimal: scon.val1 = 0;
                            break;
                        case ConstValue.PatternType.SmallText: scon.val1 = "0";
                            break;
                        case ConstValue.PatternType.HTML: scon.val1 = "";
                            break;
                        case ConstValue.PatternType.NamePlus: scon.val1 = "0";
                            break;
                        // Dates are tested with a value thirty years before now.
                        case ConstValue.PatternType.Date: scon.val1 = DateTime.Now.AddYears(-30);
                            break;
                        case ConstValue.PatternType.Join: scon.val1 = Guid.Empty.ToString();
                            break;
                        case ConstValue.PatternType.Inherit: scon.val1 = Guid.Empty.ToString();
                            break;
                        case ConstValue.PatternType.MultiSelectWord: scon.val1 = "0";
                            break;
                        case ConstValue.PatternType.MultiSelect: scon.val1 = "0";
                            break;
                        case ConstValue.PatternType.Attachments: scon.val1 = "";
                            break;
                    }
                    list.Add(scon);
                }
                bool isok = cisf.Instance.TestSearch(list, cateId, 1, 1, ClientCore.CacheDataService.listPatternDTOs(cateId), new List<CooViewJoinDTO> { }, pageId, pageEventList[0].eventSource);
                if (!isok) {
                    MessageBox.Show("代码未通过测试！");
                    return;
                }
            }
            // From here the grid is compared with the snapshot by ID.
            HashSet<int> existIds = new HashSet<int>(originalList.Select(x => x.ID));

            // New rows are those whose ID is not in the snapshot and that have a positive
            // eventType; rows without a type are dropped without notice. They are rebuilt with
            // only type, source and the current pageId.
            var EAdd = pageEventList.Where(x => !existIds.Contains(x.ID) && x.eventType.HasValue && x.eventType.Value > 0).ToList();
            EAdd = EAdd.Select(c => new CooPageEventDTO() { eventType = c.eventType, eventSource = c.eventSource, pageId = pageId }).ToList();


            // Rows whose ID is still in the snapshot are candidates for update.
            var ENew = pageEventList.Where(x => existIds.Contains(x.ID)).ToList();

            List<CooPageEventDTO> EUpdate = new List<CooPageEventDTO>();
            foreach (var o in ENew) {
                // A row counts as unchanged only if the snapshot holds the same ID with the same
                // source and type; changes to other fields are not detected.
                bool isModify = originalList.Exists(x => x.ID == o.ID && x.eventSource == o.eventSource && x.eventType == o.eventType);
                if (!isModify) {
                    EUpdate.Add(o);
                }
            }

            // IDs in the snapshot that no longer appear in the grid are sent for deletion.
            List<int> EDelete = existIds.Except(ENew.Select(x => x.ID)).ToList();

            if (EAdd.Count + EUpdate.Count + EDelete.Count > 0) {
                bsf.Instance.BulkAdapterPageEvents(EAdd, EUpdate, EDelete);
                // Rebinding reloads from the service, so the next submit compares against the
                // saved state.
                bind();
                MessageBox.Show("数据已更新");
            }
            else {
                MessageBox.Show("数据无变化");
            }
        }

        private void exit_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        /// <summary>
        /// The category list starts with a placeholder whose value is "0", so the first real
        /// category sits at index 1 and is selected when one exists.
        /// </summary>
        protected void InitCombo() {
            //分类选择列表
            cateId = 0;
            List<CooCategoryDTO> cc_lists = ClientCore.CacheDataService.listRawCategory();
            List<ComboBoxPairs> xs = new List<ComboBoxPairs>();
            xs.Add(new ComboBoxPairs("请选择分类", "0"));
            foreach (var item in cc_lists) {
                xs.Add(new ComboBoxPairs(item.categoryName, item.ID.ToString()));
            }

            Cb_category.ItemsSource = xs;
            Cb_category.DisplayMemberPath = "_Key";
            Cb_category.SelectedValuePath = "_Value";
            // With no categories, cateId stays 0 and the page combo is built empty.
            if (cc_lists.Count > 0) {
                Cb_category.SelectedValue = cc_lists[0].ID.ToString();
                cateId = cc_lists[0].ID;
            }

            InitPageCombo();
            ChangeStaticSource();
        }

        /// <summary>
        /// 获取当前分类的所有页面配置
        /// </summary>
        private void InitPageCombo() {
            // Pages come from the full cache filtered by category; the placeholder with value 0 is
            // added only when a category is chosen.
            List<ComboBoxPairsInt> xs_page = new List<ComboBoxPairsInt>();
            if (cateId > 0) {
                var temp = ClientCore.CacheDataService.listCooPageDTOs();

                temp = temp.Where(x => x.categoryId == cateId).ToList();

                xs_page.Add(new ComboBoxPairsInt("请选择应用页面", 0));
                foreach (var item in temp) {
                    ComboBoxPairsInt tt = new ComboBoxPairsInt(item.UIname, item.ID);
                    xs_page.Add(tt);
                }
            }

            Cb_col.ItemsSource = xs_page;
            Cb_col.DisplayMemberPath = "_Key";
            Cb_col.SelectedValuePath = "_Value";
            // Selecting index 0 is ignored by the page handler, so this does not change pageId.
            Cb_col.SelectedIndex = 0;
        }

        /// <summary>
        /// 改变填充数据的分类参数
        /// </summary>
        protected void ChangeStaticSource() {
            // The resource provider's method argument is replaced with cateId and refreshed so its
            // data is fetched again for the new category.
            var c = mainGrid.FindResource("pagesDataProvider") as ObjectDataProvider;
            c.MethodParameters.Clear();
            c.MethodParameters.Add(cateId);
            c.Refresh();
        }

        private void Cb_category_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // The placeholder "0" is ignored; pageId is reset before the page combo is rebuilt, so
            // bind then shows every event in the new category.
            if (Cb_category.SelectedValue != null && Cb_category.SelectedValue.ToString() != "0") {
                cateId = Convert.ToInt32(Cb_category.SelectedValue);
                ChangeStaticSource();
                pageId = 0;
                InitPageCombo();
                bind();
            }
        }

        private void Cb_col_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Choosing the placeholder at index 0 leaves pageId at its last value instead of
            // widening back to all pages.
            if (Cb_col.SelectedIndex > 0 && cateId > 0) {
                pageId = Convert.ToInt32(Cb_col.SelectedValue);
                bind();
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            if (pageId == 0) {
                MessageBox.Show("先选择页面！");
                return;
            }
            Button bt = (Button)sender;
            // The clicked button's Tag holds the row's event ID; only rows with a positive ID
            // found in the grid open the editor.
            int id = Convert.ToInt32(bt.Tag);
            List<CooPageEventDTO> cs = pageEventList.Where(x => x.ID == id).ToList();

            if (cs.Count > 0 && id > 0) {
                CooEventHtmlEditor che = new CooEventHtmlEditor(cs[0].eventSource, cs[0]);
                // The editor reports edited source through eeEvent, handled by che_eeEvent below.
                che.eeEvent += new EventHandler<EeEventArgs>(che_eeEvent);
                che.ShowDialog();
            }
        }

        private void che_eeEvent(object sender, EeEventArgs e) {
            //修改列表
            List<CooPageEventDTO> cs = pageEventList.Where(x => x.ID == e.CpEvent.ID).ToList();
            if (cs.Count > 0) {
                cs[0].eventSource = e.Data;
            }
            DataGrid_PageElement.DataContext = this.pageEventList;
            // The refresh makes the grid redraw the changed source.
            DataGrid_PageElement.Items.Refresh();
        }


    }



}
