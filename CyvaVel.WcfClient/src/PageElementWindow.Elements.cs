/*
 * Maintains the list of item patterns attached to one page as page elements, with two tabs that
 * each pick a category and then a page. The Cb_category/Cb_col controls and bind serve one tab,
 * and the Cb_category2/Cb_col2 controls and bind2 serve the other. Both tabs write the same cateId
 * and pageId fields. Picking a category refreshes the page combo, the ObjectDataProvider filters
 * and the pattern picker (ccb_pats). Picking a page reloads the grid. Button_Click appends chosen
 * patterns to pageElementList, and submit_Click compares that list with originalList and sends
 * additions, changes and removals in one bulk call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Service;
using System.Windows.Data;
using System.Collections;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// PageElementWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PageElementWindow : MahApps.Metro.Controls.MetroWindow
    {
        private void submit_Click2(object sender, RoutedEventArgs e)
        {
        }

        private void submit_Click(object sender, RoutedEventArgs e)
        {
            // Stops before any comparison when a grid row fails validation, so nothing is sent
            // while a cell holds a bad value.
            if (!DataGrid_PageElement.IsValid())
            {
                MessageBox.Show("有数据格式不对，请检查!");
                return;
            }
            CooPageDTO ppage=CacheDataService.listCooPageDTOs(cateId).Find(x=>x.ID==pageId);
            // Index 0 of both combos is the placeholder entry, so a real category and a real page
            // must both be selected.
            if (Cb_category.SelectedIndex <= 0 || Cb_col.SelectedIndex <= 0)
            {
                MessageBox.Show("请选择页面后设置对应控件!");
                return;
            }
            // originalList is the snapshot the grid was loaded from; its IDs decide which current
            // rows count as new and which count as existing.
            HashSet<int> existIds = new HashSet<int>(
                originalList.Select(x => x.ID));
            // New rows are those whose ID is absent from the snapshot. Rows without a chosen
            // pattern are left out of the additions.
            List<CooPageElementDTO> addData = this.pageElementList.Where(x => !existIds.Contains(x.ID) && x.patternId.HasValue).ToList();
            List<CooItemPatternDTO> allPatterns = CacheDataService.listPatternDTOs();
            foreach (CooPageElementDTO element in addData)
            {
                element.pageId = this.pageId;
                CooItemPatternDTO pattern = allPatterns.Find(x => x.ID == element.patternId);
                // Each new element takes its categoryId from its pattern, which may be a related
                // category rather than cateId.
                element.categoryId = pattern.categoryId;
            }

            List<CooPageElementDTO> existData = this.pageElementList.Where(x => existIds.Contains(x.ID)).ToList();
            List<CooPageElementDTO> updateData = new List<CooPageElementDTO>();
            foreach (CooPageElementDTO data in existData)
            {
                // An existing row counts as changed only when no snapshot entry has the same ID,
                // patternId and eorder. For example, snapshot {ID 5, pattern 9, eorder 1} against
                // current {ID 5, pattern 9, eorder 2} puts ID 5 into updateData.
                if (!originalList.Exists(x => x.ID == data.ID && x.patternId == data.patternId && x.eorder == data.eorder))
                {
                    updateData.Add(data);
                }
            }
            foreach (CooPageElementDTO element in updateData)
            {
                CooItemPatternDTO pattern = allPatterns.Find(x => x.ID == element.patternId);
                if (pattern != null)
                {
                    element.categoryId = pattern.categoryId;
                }
            }
            // IDs in the snapshot but no longer in the grid are deletions. For example, existIds
            // {5,6,7} with current rows 5 and 7 gives deadIds {6}.
            List<int> deadIds = existIds.Except(existData.Select(x => x.ID)).ToList();
            // The server is only called when at least one of the three lists is non-empty.
            if (addData.Count + updateData.Count + deadIds.Count > 0)
            {
                bsf.Instance.BulkAdapterPageElements(addData, updateData, deadIds);
                // Reloads the grid after the write so originalList matches the stored state for
                // the next comparison.
                RunAsync(bind);
                MessageBox.Show("数据已更新,请清除相关模板文件中的对应项");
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

       
      
        protected void InitCombo2()
        {
            // cateId is reset first, so it stays 0 when no categories come back and the page combo
            // is then built empty.
            cateId = 0;
            List<CooCategoryDTO> cateList = CacheDataService.listRawCategory();
            List<ComboBoxPairs> list = new List<ComboBoxPairs>();
            // The placeholder value "0" lets Cb_category_SelectionChanged2 ignore it. Values are
            // strings because ComboBoxPairs holds them as text.
            list.Add(new ComboBoxPairs("请选择分类", "0"));
            foreach (CooCategoryDTO c in cateList)
            {
                list.Add(new ComboBoxPairs(c.categoryName, c.ID.ToString()));
            }
            this.Cb_category2.ItemsSource = list;
            this.Cb_category2.DisplayMemberPath = "_Key";
            this.Cb_category2.SelectedValuePath = "_Value";
            if (cateList.Count > 0)
            {
                // Preselects the first real category so the page combo and data providers below
                // are built for it rather than for the placeholder.
                this.Cb_category2.SelectedValue = cateList[0].ID.ToString();
                cateId = cateList[0].ID;

            }
            InitPageCombo2();
            ChangeStaticSource();
        }
        protected List<int> getRelatedCategories()
        {

            List<int> results = new List<int>();
            // relatedCategories exposes its selection as one comma-separated string of category
            // names.
            if (string.IsNullOrWhiteSpace(this.relatedCategories.SelectedValue))
            {
                return results;
            }
            string[] values = this.relatedCategories.SelectedValue.Split(new char[] { ',' });
            foreach (string value in values)
            {
                // Skips the placeholder, names missing from mappingCategories and the current
                // category. For example, "A,B" with A→3 and B→cateId yields [3]. Callers add
                // cateId themselves afterwards.
                if (value != "请选择" && mappingCategories.Keys.Contains(value)&&mappingCategories[value]!=cateId)
                {
                    results.Add(mappingCategories[value]);
                }
            }
            return results;

        }
        protected void InitRelateCategories()
        {
            List<CooCategoryDTO> cateList = CacheDataService.listCategory().ToList();
            List<ComboBoxPairs> list = new List<ComboBoxPairs>();
            List<string> ls = new List<string>();
            this.mappingCategories = new Dictionary<string, int>();
            foreach (CooCategoryDTO c in cateList)
            {
                // Dictionary.Add throws if two categories share a name.
                this.mappingCategories.Add(c.categoryName, c.ID);
                ls.Add(c.categoryName);
            }
            // The placeholder is appended after the real names and starts selected, so
            // getRelatedCategories initially returns an empty list.
            ls.Add("请选择");
            this.relatedCategories.ItemsSource = ls;
            this.relatedCategories.SelectedValue = "请选择";
        }

        protected void InitNRelateCategories()
        {
        }

        protected void InitCombo()
        {
            cateId = 0;
            List<CooCategoryDTO> cateList = CacheDataService.listRawCategory();
            List<ComboBoxPairs> list = new List<ComboBoxPairs>();
            list.Add(new ComboBoxPairs("请选择分类", "0"));
            foreach (CooCategoryDTO c in cateList)
            {
                list.Add(new ComboBoxPairs(c.categoryName, c.ID.ToString()));
            }
            this.Cb_category.ItemsSource = list;
            this.Cb_category.DisplayMemberPath = "_Key";
            this.Cb_category.SelectedValuePath = "_Value";
            if (cateList.Count > 0)
            {
                this.Cb_category.SelectedValue = cateList[0].ID.ToString();
                cateId = cateList[0].ID;
                // InitAddCol runs only when a real category exists, because it needs cateId to be
                // positive.
                InitAddCol();
             
            }
            InitPageCombo();
            ChangeStaticSource();
            // mappingCategories is rebuilt here, after ChangeStaticSource has already read the
            // previous related-category selection.
            InitRelateCategories();
        }

        protected void ChangePage()
        {
            // "2=1" is always false, so each appended "or categoryId= n" clause alone decides the
            // match. For example, cateId 4 with related category 7 gives "( 2=1  or categoryId= 7
            // or categoryId= 4) ".
            string filters = "( 2=1 ";
            if (cateId > 0)
            {
                List<CooPageDTO> pageList = this.pageList.Where(x => x.ID == pageId).ToList();
                List<int> rids=getRelatedCategories();
                rids.Add(cateId);
                foreach (int id in rids)
                {
                    filters += " or categoryId= " + id;
                }
                filters += ") ";
                if (pageList.Count > 0)
                {
                    // For a ReportGroup page the category filter is replaced entirely by a fixed
                    // set of pTypeId values.
                    if (pageList[0].pageType == ConstValue.PageType.ReportGroup)
                    {
                        filters = " (pTypeId = 2 or  pTypeId = 3  or  pTypeId = 4  or  pTypeId = 5  or  pTypeId = 6 or  pTypeId = 12 or  pTypeId = 13)";
                    }
                }
            }
            ((ObjectDataProvider)this.mainGrid.FindResource("patternsDataProvider")).MethodParameters.Clear();
            ((ObjectDataProvider)this.mainGrid.FindResource("patternsDataProvider")).MethodParameters.Add(filters);
            ((ObjectDataProvider)this.mainGrid.FindResource("patternsDataProvider")).Refresh();
        }
        /// <summary>
        /// Points pagesDataProvider at cateId and patternsDataProvider at the category filter.
        /// Refresh re-invokes each provider's method with the new parameters.
        /// </summary>
        protected void ChangeStaticSource()
        {
            ((ObjectDataProvider)this.mainGrid.FindResource("pagesDataProvider")).MethodParameters.Clear();
            ((ObjectDataProvider)this.mainGrid.FindResource("pagesDataProvider")).MethodParameters.Add(cateId);
            ((ObjectDataProvider)this.mainGrid.FindResource("pagesDataProvider")).Refresh();

            List<int> rids = getRelatedCategories();
            rids.Add(cateId);
            // Same false-seed pattern as ChangePage but without parentheses, e.g. "2=1 or
            // categoryId= 3 or categoryId= 5".
            string filters = "2=1";
            foreach (int id in rids)
            {
                filters += " or categoryId= " + id;
            }
            ((ObjectDataProvider)this.mainGrid.FindResource("patternsDataProvider")).MethodParameters.Clear();
            ((ObjectDataProvider)this.mainGrid.FindResource("patternsDataProvider")).MethodParameters.Add(filters);
            ((ObjectDataProvider)this.mainGrid.FindResource("patternsDataProvider")).Refresh();
        }
        
        private void InitPageCombo()
        {
            List<ComboBoxPairsInt> list = new List<ComboBoxPairsInt>();   
            // With no category the list stays empty and gets no placeholder.
            if (cateId > 0)
            {
                List<CooPageDTO> pages = CacheDataService.listCooPageDTOs();
                pages = pages.Where(x => x.categoryId == cateId).ToList();
                // The placeholder value 0 is filtered out by the SelectedIndex > 0 check in
                // Cb_col_SelectionChanged.
                list.Add(new ComboBoxPairsInt("请选择应用页面", 0));
                foreach (CooPageDTO p in pages)
                {
                    ComboBoxPairsInt ctrpairs = new ComboBoxPairsInt(p.UIname, p.ID);
                    list.Add(ctrpairs);
                }
            }
            this.Cb_col.ItemsSource = list;
            this.Cb_col.DisplayMemberPath = "_Key";
            this.Cb_col.SelectedValuePath = "_Value";
            this.Cb_col.SelectedIndex = 0;
        }
        private void InitPageCombo2()
        {
            List<ComboBoxPairsInt> list = new List<ComboBoxPairsInt>();
            if (cateId > 0)
            {
                List<int> ptys = new List<int>();
                ptys.Add(15);
                ptys.Add(16);
                ptys.Add(2);
                ptys.Add(10);
                ptys.Add(99);
                ptys.Add(100);
                ptys.Add(101);
                ptys.Add(102);
                List<CooPageDTO> pages = CacheDataService.listCooPageDTOs();
                // Keeps only top-level pages, meaning parentId is null or 0, whose pageType is in
                // the fixed ptys list.
                pages = pages.Where(x => x.categoryId == cateId&&ptys.Contains(x.pageType.Value) && (! x.parentId.HasValue || x.parentId.Value==0)).ToList();
                pages.RemoveAll(x => x.pageType == 1&&!x.pageName.EndsWith("_List")&&!x.pageName.EndsWith("_Create"));
                list.Add(new ComboBoxPairsInt("请选择应用页面", 0));
                foreach (CooPageDTO p in pages)
                {

                    ComboBoxPairsInt ctrpairs = new ComboBoxPairsInt(p.UIname, p.ID);
                    list.Add(ctrpairs);
                }
            }
            this.Cb_col2.ItemsSource = list;
            this.Cb_col2.DisplayMemberPath = "_Key";
            this.Cb_col2.SelectedValuePath = "_Value";
            this.Cb_col2.SelectedIndex = 0;
        }

        private void Cb_category_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A null value or the placeholder "0" leaves cateId and pageId untouched.
            if (this.Cb_category.SelectedValue != null && this.Cb_category.SelectedValue.ToString() != "0")
            {
                cateId = Convert.ToInt32(this.Cb_category.SelectedValue);
                ChangeStaticSource();
                // pageId is cleared before InitAddCol, so the _ItemOrder narrowing there does not
                // apply to a page from the previous category.
                pageId = 0;
                RunAsync(InitPageCombo);
                RunAsync(bind);
                // Runs synchronously and so before the two queued RunAsync actions.
                InitAddCol();
                
            }
        }
        private void Cb_category_SelectionChanged2(object sender, SelectionChangedEventArgs e)
        {
            if (this.Cb_category2.SelectedValue != null && this.Cb_category2.SelectedValue.ToString() != "0")
            {
                cateId = Convert.ToInt32(this.Cb_category2.SelectedValue);
                ChangeStaticSource();
                pageId = 0;
                RunAsync(InitPageCombo2);
                RunAsync(bind2);
            }
        }
        private void InitAddCol()
        {
            List<CooItemPatternDTO> patterns = new List<CooItemPatternDTO>();
            if (cateId > 0)
            {
                List<int> rids = getRelatedCategories();
                rids.Add(cateId);
                // Takes patterns from the selected category plus its related ones, grouped by
                // categoryId so the picker lists them category by category.
                patterns = CacheDataService.listPatternDTOs()
                    .Where(x => rids.Contains(x.categoryId.Value))
                    .OrderBy(y=>y.categoryId)
                    .ToList();
                List<ComboBoxPairs> list = new List<ComboBoxPairs>();
                if (pageId > 0)
                {
                    CooPageDTO page = CacheDataService.listCooPageDTOs(cateId)
                   .Find(x => x.ID == pageId);
                    List<int> cols = new List<int>();
                    cols.Add(2);
                    cols.Add(3);
                    cols.Add(4);
                    cols.Add(6);

                    // On a page whose name ends with "_ItemOrder", only patterns whose pTypeId is
                    // in the cols list are offered.
                    if (page!=null&&page.pageName.EndsWith("_ItemOrder"))
                    {
                        patterns = patterns
                            .Where(x => cols.Contains(x.pTypeId.Value))
                            .ToList();
                    }
                }
                
                List<string> pks = new List<string>();
                mapping = new Dictionary<string, int>();
                foreach (CooItemPatternDTO p in patterns)
                {
                    // Keys take the form "categoryId-pName", e.g. "3-Title". Button_Click and
                    // Button2_Click rely on this format, and Dictionary.Add throws on a duplicate
                    // key.
                    mapping.Add(p.categoryId+"-"+p.pName, p.ID);
                    pks.Add(p.categoryId+"-"+p.pName);
                }
                // The placeholder is appended last and selected, so no pattern starts checked.
                pks.Add("请选择");
                this.ccb_pats.ItemsSource = pks;
                this.ccb_pats.SelectedValue = "请选择";

            }

        }
        private void exit_Click2(object sender, RoutedEventArgs e)
        {
            
            this.Close();
        }

        private void Cb_col_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.Cb_col.SelectedIndex > 0 && cateId > 0)
            {
                pageId = Convert.ToInt32(Cb_col.SelectedValue);
                // InitAddCol runs after pageId is set so the _ItemOrder narrowing can apply. Here
                // bind runs synchronously rather than through RunAsync.
                InitAddCol();
                bind();
                ChangePage();
            }
        }

        private void Cb_col_SelectionChanged2(object sender, SelectionChangedEventArgs e)
        {
            if (this.Cb_col2.SelectedIndex > 0 && cateId > 0)
            {
                pageId = Convert.ToInt32(Cb_col2.SelectedValue);
                bind2();
            }
        }

        protected bool CheckElementDeletable(List<int> elementIds)
        {
            Boolean checkR = true;

            return checkR;
        }

        protected void RunAsync(Action function)
        {
            // Shows LoadingGif, waits 300 ms on a worker thread, then queues the action on the UI
            // thread, where it can touch the controls.
            BackgroundWorker worker = new BackgroundWorker();
            worker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
            {
                // BeginInvoke does not wait for the queued action, so the indicator can be hidden
                // before that action has finished.
                LoadingGif.Visibility = Visibility.Hidden;
            };
            worker.DoWork += delegate(object sender, DoWorkEventArgs e)
            {
                Thread.Sleep(300);
                this.Dispatcher.BeginInvoke((Action)(() => { function(); }), null);
            };
            LoadingGif.Visibility = Visibility.Visible;
            worker.RunWorkerAsync();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            string values = this.ccb_pats.SelectedValue;
            if (string.IsNullOrWhiteSpace(values))
            {
                return;
            }
            List<int> patternIds = new List<int>();
            string[] v = values.Split(new char[] { ',' });
            foreach (string s in v)
            {
                // Entries are mapped back to pattern IDs through mapping. The placeholder, unknown
                // keys and non-positive IDs are dropped.
                if (s != "请选择" && mapping.Keys.Contains(s))
                {
                    int t = Convert.ToInt32(mapping[s]);
                    if (t > 0)
                    {
                        patternIds.Add(t);
                    }
                }
            }
            // Except also removes duplicates, so each pattern is attached at most once, and
            // patterns already on the page are skipped.
            IEnumerable<int> attachIds = patternIds.Except(this.pageElementList.Where(x =>
                x.patternId.HasValue).Select(x => x.patternId.Value));
            foreach (int i in attachIds)
            {
                // The new element's ID is left unset, so submit_Click treats it as an addition
                // because that ID is not in originalList.
                this.pageElementList.Add(new CooPageElementDTO
                {
                    categoryId = cateId,
                    pageId = pageId,
                    patternId = i
                });
            }
        }

        private void Button2_Click(object sender, RoutedEventArgs e)
        {
            if (this.cateId > 0 && this.pageId > 0)
            {

                // Only patterns of cateId itself are considered here, not those of related
                // categories.
                List<CooItemPatternDTO> pats = CacheDataService.listPatternDTOs(cateId);

                HashSet<int> hs = new HashSet<int>(this.pageElementList.Where(x => x.patternId.HasValue).Select(x => x.patternId.Value));
                pats = pats.Where(x => !hs.Contains(x.ID)).ToList();
                string pks = string.Empty;
                foreach (CooItemPatternDTO p in pats)
                {
                    // Builds the same key format as InitAddCol. For example, patterns 3-A and 3-B
                    // give ",3-A,3-B", which is trimmed to "3-A,3-B". The patterns are only ticked
                    // in ccb_pats, not added to pageElementList.
                    pks = pks + "," + p.categoryId + "-" + p.pName;
                }
                pks = pks.Trim(new char[] { ',' });
                this.ccb_pats.SelectedValue = pks;
            }
        }

        private void TabItemMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Tab index 0 reloads the Cb_category2/Cb_col2 set, and any other tab reloads the
            // Cb_category/Cb_col set. The two actions are queued separately.
            if (this.mainTab.SelectedIndex == 0)
            {
                RunAsync(InitCombo2);
                RunAsync(bind2);
            }
            else {
                RunAsync(InitCombo);
                RunAsync(bind);

            }
        }

        private void sync_Click(object sender, RoutedEventArgs e)
        {
            // The confirmation is shown after synFile returns.
            CacheDataService.synFile();
            MessageBox.Show("已同步模板");
        }

        private void relatedCategories_LostFocus(object sender, RoutedEventArgs e)
        { 
        }

     
    }
}
