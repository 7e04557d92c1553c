/*
 * A WPF window for editing the view-list panel rows of one category and one list-type page.
 * Choosing a category sets cateId, rebuilds the page and pattern choices and reloads the grid.
 * Choosing a page sets pageId and narrows both. The pattern buttons add rows to viewList. bind
 * stores the loaded rows in originalList, and submit_Click compares viewList with that baseline to
 * send inserts, updates and deletes in one call, then reloads.
 */
using CyvaVel.WcfClient.ClientCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace CyvaVel.WcfClient
{
    using WcfCommon.DTO;
using CyvaVel.WcfCommon.Entities;

    /// <summary>
    /// ViewWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ViewWindow : MahApps.Metro.Controls.MetroWindow
    {
        private CyvaVel.WcfClient.ClientCore.Caching.ICooCacheManager icCm;

        private CyvaVel.WcfClient.ClientCore.Service.BusinessServiceFactory bsf;

        private CyvaVel.WcfClient.ClientCore.Service.CooItemServiceFactory cisf;

        /// <summary>
        /// Baseline from the last bind; submit_Click treats IDs found here as existing rows.
        /// </summary>
        private List<CooViewListDTO> originalList;
        /// <summary>
        /// Rows shown in the grid; edits and Button_Click additions land here until bind replaces
        /// the collection.
        /// </summary>
        private ObservableCollection<WcfCommon.DTO.CooViewListDTO> viewList;

        /// <summary>
        /// 0 means no category chosen; most methods then do nothing.
        /// </summary>
        private int cateId;

        /// <summary>
        /// 0 means no page chosen; bind then shows rows from every list page of the category.
        /// </summary>
        private int pageId;

        /// <summary>
        /// Pattern name to pattern ID, rebuilt by InitAddCol; Dictionary.Add throws if two patterns
        /// share a pName.
        /// </summary>
        private Dictionary<string, int> mapping;

        public ViewWindow()
        {
            bsf = new ClientCore.Service.BusinessServiceFactory();
            icCm = new ClientCore.Caching.IsolatedCacheManager();
            cisf = new ClientCore.Service.CooItemServiceFactory();
            cateId = 0;
            pageId = 0;
            z.checkCacheTime(cisf.Instance.startCache());
            // InitializeComponent must run before ComboInit and bind, because both set control
            // properties.
            InitializeComponent();
            ComboInit();
            bind();
        }

        /// <summary>
        /// Builds the pattern choices for the current category, limited to patterns that the
        /// selected page's elements reference; with cateId 0 the old items stay.
        /// </summary>
        private void InitAddCol()
        {
            if (cateId > 0)
            {
                List<CooItemPatternDTO> lst1 = CacheDataService.listPatternDTOs(cateId);
                if (pageId > 0)
                {
                    var elements = CacheDataService.listCooPageElementDTOs(cateId).Where(x => x.pageId == pageId).ToList();
                    // A pattern used by several elements of the page matches once per element, so
                    // Distinct keeps one copy.
                    lst1 = (from c in lst1
                            from d in elements
                            where c.ID == d.patternId
                            select c).Distinct().ToList();
                }

                var std = new List<string>();
                mapping = new Dictionary<string, int>();
                foreach (var item in lst1)
                {
                    mapping.Add(item.pName, item.ID);
                    std.Add(item.pName);
                }
                // Placeholder, added last and selected so no pattern starts selected.
                std.Add("请选择");

                this.ccb_pats.ItemsSource = std;
                this.ccb_pats.SelectedValue = "请选择";
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var value = ccb_pats.SelectedValue;
            if (string.IsNullOrWhiteSpace(value) || pageId <= 0)
            {
                return;
            }
            // The selection is comma-separated; Except also drops repeated names. Example:
            // "A,B,请选择" with B already in the grid adds only A.
            var ss = value.Split(',');
            var def = ss.Except(viewList.Select(x => x.panelName)).Except(new[] { "请选择" });
            foreach (var sss in def)
            {
                // New rows keep the default ID, which submit_Click does not find in the baseline,
                // so they are inserted.
                viewList.Add(new CooViewListDTO
                {
                    categoryId = cateId,
                    pageId = pageId,
                    panelName = sss
                });
            }
        }

        /// <summary>
        /// Selects every pattern of the category not yet in the grid. This uses all category
        /// patterns, not only the page-filtered list from InitAddCol.
        /// </summary>
        private void Button2_Click(object sender, RoutedEventArgs e)
        {
            if (cateId > 0 && pageId > 0)
            {
                List<CooItemPatternDTO> lct = CacheDataService.listPatternDTOs(cateId);
                var std = viewList.Select(x => x.panelName).ToList();
                lct = lct.Where(x => !std.Contains(x.pName)).ToList();
                string val = string.Empty;
                foreach (var item in lct)
                {
                    val += "," + item.pName;
                }

                // Example: patterns A, B, C with B in the grid gives ",A,C", trimmed to "A,C".
                this.ccb_pats.SelectedValue = val.Trim(',');
            }
        }

        private void Cb_col_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 is the placeholder; choosing it again leaves pageId unchanged.
            if (Cb_col.SelectedIndex > 0)
            {
                if (cateId > 0)
                {
                    // pageId is set first because InitAddCol and bind both read it.
                    pageId = System.Convert.ToInt32(Cb_col.SelectedValue);
                    InitAddCol();
                    bind();
                }
            }
        }

        private void InitPageCombo()
        {
            List<ComboBoxPairsInt> lct = new List<ComboBoxPairsInt>();
            if (cateId > 0)
            {
                // Only pages of type List are offered, matching the filter in bind.
                var lst0 = CacheDataService.listCooPageDTOs(cateId).Where(x => x.pageType == ConstValue.PageType.List).ToList();
                lct.Add(new ComboBoxPairsInt("请选择应用页面", 0));
                foreach (var item in lst0)
                {
                    var cct = new ComboBoxPairsInt(item.UIname, item.ID);
                    lct.Add(cct);
                }
            }

            // With cateId 0 the combo gets an empty list.
            Cb_col.ItemsSource = lct;
            Cb_col.DisplayMemberPath = "_Key";
            Cb_col.SelectedValuePath = "_Value";
            Cb_col.SelectedIndex = 0;
        }

        /// <summary>
        /// Clear comes before Add so the provider gets cateId as its only parameter, then Refresh
        /// reruns it.
        /// </summary>
        protected void ChangeStaticSource()
        {
            (this.DataGrid_Pattern.FindResource("pagesDataProvider") as ObjectDataProvider).MethodParameters.Clear();
            (this.DataGrid_Pattern.FindResource("pagesDataProvider") as ObjectDataProvider).MethodParameters.Add(cateId);
            (this.DataGrid_Pattern.FindResource("pagesDataProvider") as ObjectDataProvider).Refresh();
        }

        protected void ComboInit()
        {
            cateId = 0;

            var lst0 = CacheDataService.listCategory();

            List<ComboBoxPairs> lct = new List<ComboBoxPairs>();
            // Values are strings, so Cb_category_SelectionChanged compares against "0".
            lct.Add(new ComboBoxPairs("请选择分类", "0"));
            foreach (var item in lst0)
            {
                var cct = new ComboBoxPairs(item.categoryName, item.ID.ToString());
                lct.Add(cct);
            }

            Cb_category.ItemsSource = lct;
            Cb_category.DisplayMemberPath = "_Key";
            Cb_category.SelectedValuePath = "_Value";
            // Preselects the first category so the window opens with data instead of the
            // placeholder.
            if (lst0.Count > 0)
            {
                Cb_category.SelectedValue = lst0[0].ID.ToString();
                cateId = lst0[0].ID;
            }

            InitPageCombo();
            ChangeStaticSource();
            
        }

        protected void bind()
        { 
            // Loads every row, then keeps only those of the current category on its list pages,
            // and of pageId when one is set.
            var lst0 = bsf.Instance.listViewList(string.Empty);
            List<int> pages = CacheDataService.listCooPageDTOs(cateId).Where(x => x.pageType == ConstValue.PageType.List).Select(y => y.ID).ToList();
            lst0 = lst0.Where(x => x.categoryId == cateId && x.pageId.HasValue && pages.Contains(x.pageId.Value)).ToList();
            if (this.pageId > 0)
            {
                lst0 = lst0.Where(x => x.pageId == this.pageId).ToList();
            }
            // A new collection replaces the grid's DataContext, so unsaved edits are lost on every
            // bind.
            viewList = new ObservableCollection<WcfCommon.DTO.CooViewListDTO>(lst0);
            originalList = S.DeepClone(lst0);
            this.DataGrid_Pattern.DataContext = viewList;
        }

        private void submit_Click(object sender, RoutedEventArgs e)
        {
            HashSet<int> existIds = new HashSet<int>(originalList.Select(x => x.ID));
            // New rows with a blank panelName are dropped. The rest are rebuilt with only name,
            // property, vorder and the current cateId and pageId.
            List<CooViewListDTO> insertViewList = viewList.Where(x => !existIds.Contains(x.ID) && !string.IsNullOrWhiteSpace(x.panelName)).ToList();
            insertViewList = insertViewList.Select(c => new CooViewListDTO { panelName = c.panelName, panelProperty = c.panelProperty,vorder=c.vorder, categoryId= cateId, pageId = pageId }).ToList();

            List<CooViewListDTO> updateViewList = viewList.Where(x => existIds.Contains(x.ID)).ToList();

            List<CooViewListDTO> updateList = new List<CooViewListDTO>();
            foreach (var item in updateViewList)
            {
                // A baseline row counts as changed when the baseline entry with its ID differs in
                // name, property or vorder.
                if (!originalList.Exists(x => x.ID == item.ID 
                    && x.panelName==item.panelName 
                    && x.panelProperty == item.panelProperty
                    && x.vorder == item.vorder))
                {
                    updateList.Add(item);
                }
            }

            // Example: baseline IDs {1,2,3} and a grid with 1 unchanged, 2 with a new vorder and a
            // new row X gives insert X, update 2, delete 3.
            List<int> deleteIds = existIds.Except(updateViewList.Select(x => x.ID)).ToList();
            if (insertViewList.Count + updateList.Count + deleteIds.Count > 0)
            {
                bsf.Instance.BulkAdapterViews(insertViewList, updateList, deleteIds);
                // Reloads so the new baseline includes the saved rows and their IDs.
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
            // Ignores null and the "0" placeholder.
            if (Cb_category.SelectedValue != null && Cb_category.SelectedValue.ToString() != "0")
            {
                cateId = System.Convert.ToInt32(Cb_category.SelectedValue);
                ChangeStaticSource();
                // pageId is reset before the page combo, patterns and grid are rebuilt, so they
                // use no page. Button_Click then does nothing until a page is chosen.
                pageId = 0;
                InitPageCombo();
                InitAddCol();
                bind();
            }
        }
    }
}
