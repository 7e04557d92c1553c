/*
 * Lets the user edit, for one category, the view items that link views to patterns on list-type
 * pages, and save all edits in one call. Picking a category reloads its views, page combo and
 * grid; picking a page narrows the grid to that page. bind loads the rows into viewitemList for
 * the grid and keeps originalList as the baseline that submit_Click diffs against. cateId and
 * pageId are shared by the combo handlers, the data providers and bind, so they must be set before
 * ChangeStaticSource and bind run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using MahApps.Metro.Controls;
using CyvaVel.WcfCommon.DTO;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Windows.Controls;
using CyvaVel.WcfClient.ClientCore.Caching;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// Interaction logic for ViewItemWindow.xaml
    /// </summary>
    public partial class ViewItemWindow : MetroWindow
    {


        private ICooCacheManager icCm;
        private BusinessServiceFactory bsf;
        private CooItemServiceFactory cisf;
        /// <summary>
        /// Baseline of the rows as loaded; submit_Click compares the grid against it to sort rows
        /// into adds, updates and deletes.
        /// </summary>
        private List<CooViewItemDTO> originalList;
        private ObservableCollection<CooViewItemDTO> viewitemList;
        /// <summary>
        /// 0 means no category chosen; pageId likewise uses 0 for no page, which makes bind show
        /// the whole category.
        /// </summary>
        private int cateId;
        private int pageId;
        private List<CooViewListDTO> vlist;
        /// <summary>
        /// The cache check runs before ComboInit's CacheDataService lookups, and ComboInit runs
        /// after InitializeComponent because it fills the named combos; bind comes last because it
        /// reads the vlist that ComboInit loads.
        /// </summary>
        public ViewItemWindow()
        {
            bsf = new BusinessServiceFactory();
            icCm = new IsolatedCacheManager();
            cisf = new CooItemServiceFactory();
            z.checkCacheTime(cisf.Instance.startCache());
            InitializeComponent();
            ComboInit();
            bind();
        }
        protected void ComboInit()
        {
            cateId = 0;
            List<CooCategoryDTO> catelist = CacheDataService.listRawCategory();
            List<ComboBoxPairs> cateSources = new List<ComboBoxPairs>();
            cateSources.Add(new ComboBoxPairs("请选择分类", "0"));
            foreach (var item in catelist)
            {
                cateSources.Add(new ComboBoxPairs(item.categoryName, item.ID.ToString()));
            }
            Cb_category.ItemsSource = cateSources;
            Cb_category.DisplayMemberPath = "_Key";
            Cb_category.SelectedValuePath = "_Value";
            // With no categories cateId stays 0, so InitPageCombo leaves the page combo empty and
            // vlist is loaded for id 0.
            if (catelist.Count > 0)
            {
                Cb_category.SelectedValue = catelist[0].ID.ToString();
                cateId = catelist[0].ID;
            }
            //change category 
            vlist = CacheDataService.ListViews(cateId);

            
            InitPageCombo(); ;
            ChangeStaticSource();
        }
        private void Cb_col_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 is the placeholder entry, so picking it leaves pageId and the grid as they
            // are.
            if (Cb_col.SelectedIndex > 0)
            {
                if (cateId > 0)
                {

                    pageId = Convert.ToInt32(Cb_col.SelectedValue);
                    ChangeStaticSource();
                    bind();

                }

            }
        }
        /// <summary>
        /// Only list-type pages of the current category are offered, after a placeholder with value
        /// 0; with cateId 0 the combo gets no entries at all.
        /// </summary>
        private void InitPageCombo()
        {
            List<ComboBoxPairsInt> pagesSources = new List<ComboBoxPairsInt>();
            if (cateId > 0)
            {
                List<CooPageDTO> pages = CacheDataService.listCooPageDTOs(cateId).Where(x => x.pageType == ConstValue.PageType.List).ToList();
                pages = pages.Where(x => x.categoryId == cateId).ToList();
                pagesSources.Add(new ComboBoxPairsInt("请选择应用页面", 0));
                foreach (var item in pages)
                {
                    var d = new ComboBoxPairsInt(item.UIname, item.ID);
                    pagesSources.Add(d);
                }
            }
            Cb_col.ItemsSource = pagesSources;
            Cb_col.DisplayMemberPath = "_Key";
            Cb_col.SelectedValuePath = "_Value";
            // Resetting to the placeholder does not rebind, because the selection handler skips
            // index 0.
            Cb_col.SelectedIndex = 0; 

        }
        /// <summary>
        /// Reloads every view item from the service, then keeps only those whose viewId belongs to
        /// a view of the current category on a list-type page.
        /// </summary>
        protected void bind()
        {
            List<CooViewItemDTO> alist = bsf.Instance.listViewItem(string.Empty);//获得所有API接口;
            //获得分类下页面的api关联
            List<int> pages = CacheDataService.listCooPageDTOs(cateId).Where(x => x.pageType == ConstValue.PageType.List).Select(y => y.ID).ToList();
            // The cross join pairs each view with each item and keeps pairs whose ids match; e.g.
            // views {ID 5 on page 10, ID 6 on page 11} keep items with viewId 5 or 6, and with
            // pageId 11 the next filter keeps only viewId 6.
            alist = vlist.SelectMany(c => alist, (c, d) => new { c, d }).Where(a => a.c.pageId != null && pages.Contains((int)a.c.pageId) && a.c.ID == a.d.viewId).Select(a => a.d).ToList();
            if (pageId > 0)
            {
                //获得某个page的api关联
                alist = vlist.SelectMany(c => alist, (c, d) => new { c, d }).Where(a => a.c.pageId == pageId && a.c.ID == a.d.viewId).Select(a => a.d).ToList();
            }

            viewitemList = new ObservableCollection<CooViewItemDTO>(alist);


            // Built on every bind, so after a save the baseline matches the reloaded rows.
            originalList = S.DeepClone(alist);
            DataGrid_Pattern.DataContext = viewitemList;
        }
        private void submit_Click(object sender, RoutedEventArgs e)
        {
            HashSet<int> existIds = new HashSet<int>(originalList.Select(x => x.ID));
            // A new row is saved only once both viewId and patternId are set; incomplete new rows
            // are left out without notice.
            List<CooViewItemDTO> addItems = viewitemList.Where(x => !existIds.Contains(x.ID) && x.viewId != null && x.patternId != null).ToList();//new added
            // New rows are copied into fresh DTOs that take the current cateId and leave out the
            // row's ID.
            addItems = addItems.Select(c => new CooViewItemDTO() { categoryId=cateId, itemProperty = c.itemProperty, vorder = c.vorder, patternId = c.patternId, viewId = c.viewId }).ToList();

            List<CooViewItemDTO> updateItems = viewitemList.Where(x => existIds.Contains(x.ID)).ToList();//changed in view
            List<CooViewItemDTO> changedUpdateItems = new List<CooViewItemDTO>();
            foreach (var item in updateItems)
            {
                // A known row counts as changed only if any of itemProperty, patternId, viewId or
                // vorder differs from the baseline.
                if (originalList.Exists(x => x.ID == item.ID && x.itemProperty == item.itemProperty && x.patternId == item.patternId && x.viewId == item.viewId && x.vorder == item.vorder))
                {
                    continue;//no change
                }
                changedUpdateItems.Add(item);
            }
            // IDs in the baseline but gone from the grid are deletes; e.g. baseline {1,2,3} and
            // grid {1,3} give [2].
            List<int> deleteItems = existIds.Except(updateItems.Select(x => x.ID)).ToList();//deleted in view

            if (addItems.Count + changedUpdateItems.Count + deleteItems.Count > 0)
            {
                // All three lists go in a single call, and bind then reloads the grid and resets
                // the baseline so later saves diff against the stored data.
                bsf.Instance.BulkAdapterViewItems(addItems, changedUpdateItems, deleteItems);//update changes at once
                bind();//refresh from database

                MessageBox.Show("数据已更新");
            }
            else
            {
                MessageBox.Show("数据无变化");
                
            }
        }
        /// <summary>
        /// Each provider's parameters are cleared before the add so it holds exactly one argument;
        /// the pattern and view providers take pageId, the pages provider takes cateId, and Refresh
        /// reruns each with the new value.
        /// </summary>
        protected void ChangeStaticSource()
        {
            //combobox change the item we need to change the list 
            ((ObjectDataProvider)this.mainGrid.FindResource("patternDataProvider")).MethodParameters.Clear();
            ((ObjectDataProvider)this.mainGrid.FindResource("patternDataProvider")).MethodParameters.Add(this.pageId);
            ((ObjectDataProvider)this.mainGrid.FindResource("patternDataProvider")).Refresh();

            //viewIem change source

            ((ObjectDataProvider)this.mainGrid.FindResource("viewDataProvider")).MethodParameters.Clear();
            ((ObjectDataProvider)this.mainGrid.FindResource("viewDataProvider")).MethodParameters.Add(this.pageId);
            ((ObjectDataProvider)this.mainGrid.FindResource("viewDataProvider")).Refresh();

            //page list changed
            ((ObjectDataProvider)DataGrid_Pattern.FindResource("pagesDataProvider")).MethodParameters.Clear();
            ((ObjectDataProvider)DataGrid_Pattern.FindResource("pagesDataProvider")).MethodParameters.Add(this.cateId);
            ((ObjectDataProvider)DataGrid_Pattern.FindResource("pagesDataProvider")).Refresh();

        }

        private void exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();

        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.Close();

        }
        //change cateogry id ,need to change pageids
        private void Cb_category_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The placeholder with value "0" is ignored, so the previous category stays in force.
            if (Cb_category.SelectedValue != null && Cb_category.SelectedValue.ToString() != "0")
            {
                cateId = Convert.ToInt32(Cb_category.SelectedValue);
                vlist = CacheDataService.ListViews(cateId);
                // Cleared before the providers and bind() read it, so they show the whole
                // category until a page is picked.
                pageId = 0;
                ChangeStaticSource();
                // Runs after ChangeStaticSource and resets the page combo to its placeholder; bind
                // then reads the new vlist with pageId 0.
                InitPageCombo();
                bind();
            }
        }

        
    }
}
