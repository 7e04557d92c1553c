/*
 * Loads and shows paged item and message data for a selection window. loadListCooItem fetches one
 * page through cisf.Instance.ListCooItem, picks field patterns for each related join, and puts the
 * items, related rows, tag editability and statistics text on Context, returning the total count
 * for the pager. On the message tab, CurrentLogSearchConditions turns the filter controls into
 * LogSearchCondition entries and LoadMsg binds one projected page to logGrid. MyOwnProcess and
 * RunAsync wait briefly on a BackgroundWorker, then queue their UI work on the Dispatcher while
 * toggling the loading images. Warning 1591 (missing XML comment on a visible member) is
 * suppressed until the restore at the end of the file.
 */
#pragma warning disable 1591

using System.Linq;
using System.Windows;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient {
    
    
    /// <summary>
    /// SelectWindow
    /// </summary>
    public partial class SelectWindow : MahApps.Metro.Controls.MetroWindow, global::System.Windows.Markup.IComponentConnector, global::System.Windows.Markup.IStyleConnector {
        /// <summary>
        /// Returns the total item count that the pager needs, not the number of items on this page.
        /// Along the way it replaces Context.C and Context.R, so bindings on Context see only the
        /// page loaded by the latest call.
        /// </summary>
        protected int loadListCooItem(System.Collections.Generic.List<CyvaVel.WcfCommon.DTO.SearchCondition> lsc, int pageIndex, int pageSize) {
            // The service fills this through its out parameter. Each key is a JSON-serialized
            // KeyValuePair of a string and a CooItemJoinDTO, and each value is the raw data for
            // that join.
            System.Collections.Generic.Dictionary<string, string> joinItems = new System.Collections.Generic.Dictionary<string, string>();
            System.Collections.Generic.List<CyvaVel.WcfCommon.DTO.CooItemPatternDTO> patterns = subpats;
            System.Collections.Generic.List<CyvaVel.WcfCommon.DTO.CooViewJoinDTO> viewJoins = outViewJoins;
            // The statistics page is found by name: for example, a pageName of "Orders_Search"
            // looks for a page in this category named "Orders_Statistics".
            System.Collections.Generic.List<CyvaVel.WcfCommon.DTO.CooPageDTO> statisticPages = System.Linq.Enumerable.ToList<CyvaVel.WcfCommon.DTO.CooPageDTO>(System.Linq.Enumerable.Where<CyvaVel.WcfCommon.DTO.CooPageDTO>(CyvaVel.WcfClient.ClientCore.CacheDataService.listCooPageDTOs(cateId), (CyvaVel.WcfCommon.DTO.CooPageDTO x) => { return (x.pageName == pageName.Replace("_Search", "_Statistics")); }));
            // Stays 0 when no page of that name exists, and 0 is what gets passed to ListCooItem
            // in that case.
            int statisticPageId = 0;
            if ((statisticPages.Count > 0)) {
                statisticPageId = statisticPages[0].ID;
            }
            CyvaVel.WcfCommon.DTO.DynamicPage page = cisf.Instance.ListCooItem(lsc, cateId, pageIndex, pageSize, patterns, viewJoins, out joinItems, statisticPageId, pageId);
            System.Collections.Generic.Dictionary<string, object> related = new System.Collections.Generic.Dictionary<string, object>();
            // Builds one entry in related for each join key that names a category; keys whose
            // joinCategoryId is null are skipped without an entry.
            foreach (string joinKey in joinItems.Keys) {
                {
                    System.Collections.Generic.KeyValuePair<string, CyvaVel.WcfCommon.DTO.CooItemJoinDTO> join = Newtonsoft.Json.JsonConvert.DeserializeObject<System.Collections.Generic.KeyValuePair<string, CyvaVel.WcfCommon.DTO.CooItemJoinDTO>>(joinKey);
                    int? joinCateId = join.Value.joinCategoryId;
                    if (joinCateId.HasValue) {
                        System.Collections.Generic.List<CyvaVel.WcfCommon.DTO.CooItemPatternDTO> joinPatterns = CyvaVel.WcfClient.ClientCore.CacheDataService.listPatternDTOs(joinCateId.Value);
                        // Limits the view joins to those that point at this join's category.
                        System.Collections.Generic.List<CyvaVel.WcfCommon.DTO.CooViewJoinDTO> cateJoins = System.Linq.Enumerable.ToList<CyvaVel.WcfCommon.DTO.CooViewJoinDTO>(System.Linq.Enumerable.Where<CyvaVel.WcfCommon.DTO.CooViewJoinDTO>(outViewJoins, (CyvaVel.WcfCommon.DTO.CooViewJoinDTO x) => { return (x.joinCategoryId == joinCateId); }));
                        // Keeps only the joined category's patterns whose ID matches a view join's
                        // joinPatternId. Enumerable.Join emits one result per matching pair, so a
                        // pattern named by two view joins appears twice.
                        joinPatterns = System.Linq.Enumerable.ToList<CyvaVel.WcfCommon.DTO.CooItemPatternDTO>(System.Linq.Enumerable.Join<CyvaVel.WcfCommon.DTO.CooItemPatternDTO, CyvaVel.WcfCommon.DTO.CooViewJoinDTO, int?, CyvaVel.WcfCommon.DTO.CooItemPatternDTO>(joinPatterns, cateJoins, (CyvaVel.WcfCommon.DTO.CooItemPatternDTO c) => { return new System.Nullable<int>(c.ID); }, (CyvaVel.WcfCommon.DTO.CooViewJoinDTO d) => { return d.joinPatternId; }, (CyvaVel.WcfCommon.DTO.CooItemPatternDTO c, CyvaVel.WcfCommon.DTO.CooViewJoinDTO d) => { return c; }));
                        // Sorts the kept patterns by ID so that their order does not depend on the
                        // order of the view joins.
                        joinPatterns = System.Linq.Enumerable.ToList<CyvaVel.WcfCommon.DTO.CooItemPatternDTO>(System.Linq.Enumerable.OrderBy<CyvaVel.WcfCommon.DTO.CooItemPatternDTO, int>(joinPatterns, (CyvaVel.WcfCommon.DTO.CooItemPatternDTO x) => { return x.ID; }));
                        int? checkCateId = joinCateId;
                        int currentCateId = cateId;
                        // True only when the join points back to the window's own category; in
                        // that case the window's own subpats are used instead of the filtered
                        // list.
                        if (((checkCateId.GetValueOrDefault() == currentCateId) 
                                    && checkCateId.HasValue)) {
                            joinPatterns = subpats;
                        }
                        // Dictionary.Add throws if two join keys deserialize to the same Key
                        // string.
                        related.Add(join.Key, CyvaVel.WcfClient.ClientCore.S.MakeStupid(joinItems[joinKey], joinPatterns));
                    }
                }
            }
            System.Collections.Generic.List<object> items = new System.Collections.Generic.List<object>();
            // Each item arrives as a JSON string and is handed to S.MakeStupid together with this
            // category's own patterns.
            foreach (string itemJson in page.listItems) {
                items.Add(CyvaVel.WcfClient.ClientCore.S.MakeStupid(itemJson, patterns));
            }
            Context.C = items;
            Context.R = related;
            // IsTagEditable is written only when a Tag pattern exists; otherwise it keeps whatever
            // value an earlier call left. Find returns the first Tag pattern, so any further Tag
            // patterns are ignored.
            if (System.Linq.Enumerable.Any<CyvaVel.WcfCommon.DTO.CooItemPatternDTO>(subpats, (CyvaVel.WcfCommon.DTO.CooItemPatternDTO x) => { return (x.pTypeId == ConstValue.PatternType.Tag); })) {
                CyvaVel.WcfCommon.DTO.CooItemPatternDTO tagPattern = subpats.Find((CyvaVel.WcfCommon.DTO.CooItemPatternDTO x) => { return (x.pTypeId == ConstValue.PatternType.Tag); });
                // Only a checkColumnAuth result of exactly 2 makes tags editable; every other
                // value sets the flag to false.
                if ((CyvaVel.WcfClient.ClientCore.CacheDataService.checkColumnAuth(tagPattern.ID, cateId) == 2)) {
                    Context.IsTagEditable = true;
                }
                else {
                    Context.IsTagEditable = false;
                }
            }
            // The statistics text is shown only if the matching "_Statistics" page is among the
            // pages allowPages returns for this category with argument 1; otherwise it is blanked.
            if (System.Linq.Enumerable.Any<CyvaVel.WcfCommon.DTO.CooPageDTO>(CyvaVel.WcfClient.ClientCore.CacheDataService.allowPages(cateId, 1), (CyvaVel.WcfCommon.DTO.CooPageDTO x) => { return (x.pageName == pageName.Replace("_Search", "_Statistics")); })) {
                Context.statisticStr = page.StatisticsSTR;
            }
            else {
                Context.statisticStr = "";
            }
            return page.itemCount;
        }
        
        /// <summary>
        /// Clears the names registered on cvs_search and cvs_CooItem and empties both tracking
        /// lists. The lists then match the canvases again, so the same names can be registered once
        /// more on a later rebuild.
        /// </summary>
        protected void clearRegisterName() {
            if ((searchRegisterNames.Count > 0)) {
                foreach (string searchReg in searchRegisterNames) {
                    cvs_search.UnregisterName(searchReg);
                }
                searchRegisterNames.Clear();
            }
            if ((registerNames.Count > 0)) {
                foreach (string reg in registerNames) {
                    cvs_CooItem.UnregisterName(reg);
                }
                registerNames.Clear();
            }
        }
        
        /// <summary>
        /// Resets the item view on a worker thread: it sleeps 500 ms, then queues the reset on the
        /// UI thread because the controls belong to that thread.
        /// </summary>
        private void MyOwnProcess() {
            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            worker.DoWork += new System.ComponentModel.DoWorkEventHandler((o, ea) => {
                // BeginInvoke only queues the delegate, so DoWork returns right after this delay
                // without waiting for the load.
                System.Threading.Thread.Sleep(500);
                Dispatcher.BeginInvoke(((System.Action)(() => {
                    gridPaging1.ResetPageIndex();
                    currentOrder = new CyvaVel.WcfCommon.DTO.SearchCondition();
                    // Reloads from scratch: no search conditions, page index 0, page size 10. The
                    // returned total sets the pager's count.
                    gridPaging1.TotalCount = loadListCooItem(new System.Collections.Generic.List<CyvaVel.WcfCommon.DTO.SearchCondition>(), 0, 10);
                    loadSearchView();
                })));
            });
            worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler((o, ea) => {
                LoadingGif.Visibility = Visibility.Hidden;
            });
            // Shown before the worker starts; the RunWorkerCompleted handler above hides it again.
            LoadingGif.Visibility = Visibility.Visible;
            worker.RunWorkerAsync();
        }
        
        /// <summary>
        /// Joins the message's tag-auth entries to the cached tag list on ID and returns the tag
        /// names separated by commas, keeping the order of list.
        /// </summary>
        private string TagStrs(System.Collections.Generic.List<CyvaVel.WcfCommon.DTO.CooTagAuthListDTO> list) {
            string str = string.Empty;
            System.Collections.Generic.List<CyvaVel.WcfCommon.DTO.CooTagAuthDTO> tags = CyvaVel.WcfClient.ClientCore.CacheDataService.listTagAuth();
            // Entries whose tagAuthId is null or matches no cached tag give no name.
            var q = from c in list
                    join d in tags on c.tagAuthId equals (int?)d.ID
                    select new { d.tagName };
            foreach (var dy in q) {
                str = (str + ("," 
                            + dy.tagName));
            }
            // Removes the leading comma: two tags "A" and "B" build ",A,B", which becomes "A,B".
            // When nothing matched, the result stays an empty string.
            if ((str.Length > 1)) {
                str = str.Substring(1);
            }
            return str;
        }
        
        /// <summary>
        /// Reads the logSearchConditions field rather than building the filter itself, so callers
        /// must set that field before paging. Returns the total message count for the pager.
        /// </summary>
        private int LoadMsg(int pageIndex, int pageSize) {
            CyvaVel.WcfCommon.DTO.CooMessageRWListDTO ret = cisf.Instance.ListCooMessage(logSearchConditions, cateId, pageIndex, pageSize);
            // The names of the anonymous properties here are the names that logGrid's column
            // bindings see, so renaming any of them changes what the grid can bind to.
            logGrid.DataContext = (from c in ret.listItems
                                  let categoryName = CyvaVel.WcfClient.ClientCore.CacheDataService.CategoryName(c.categoryId)
                                  let cooId = c.ID
                                  let content = c.mContent
                                  let user = CyvaVel.WcfClient.ClientCore.CacheDataService.UserName(c.creator)
                                  let replyUser = CyvaVel.WcfClient.ClientCore.CacheDataService.UserName(c.replyUser)
                                  let createDate = c.createTime
                                  let updateDate = c.updateTime
                                  let itemId = c.itemId
                                  let tags = TagStrs(c.tagAuthList)
                                  let isRead = c.isRead
                                  let ct = "(" + (c.mCount.HasValue ? c.mCount.Value.ToString() : "0") + ")"
                                  let needFB = c.needFeedBack
                                  let status = ((c.status.HasValue && (c.status > 0)) ? CyvaVel.WcfClient.ClientCore.S.G("guiDang") : CyvaVel.WcfClient.ClientCore.S.G("yiGuiDang"))
                                  select new { categoryName = categoryName, ID = cooId, mContent = content, mUser = user, mReplyUser = replyUser, createTime = createDate, updateTime = updateDate, itemId = itemId, tags = tags, isRead = isRead, mcount = ct, needFeedBack = needFB, status = status }).ToList();
            return ret.itemCount;
        }
        
        /// <summary>
        /// Builds one LogSearchCondition for each filled-in filter control; an empty result means
        /// no filtering.
        /// </summary>
        private System.Collections.Generic.List<CyvaVel.WcfCommon.DTO.LogSearchCondition> CurrentLogSearchConditions() {
            System.Collections.Generic.List<CyvaVel.WcfCommon.DTO.LogSearchCondition> result = new System.Collections.Generic.List<CyvaVel.WcfCommon.DTO.LogSearchCondition>();
            // The ID filter is used only when the trimmed text passes z.IsNumber.
            if ((!string.IsNullOrWhiteSpace(log_ID.Text.Trim()) 
                        && z.IsNumber(log_ID.Text.Trim()))) {
                result.Add(new CyvaVel.WcfCommon.DTO.LogSearchCondition() {
                            val1 = log_ID.Text.Trim(),
                            pname = "ID"
                        });
            }
            // The content filter needs at least two characters after trimming, so a single letter
            // is ignored.
            if ((!string.IsNullOrWhiteSpace(log_Content.Text.Trim()) 
                        && (log_Content.Text.Trim().Length > 1))) {
                result.Add(new CyvaVel.WcfCommon.DTO.LogSearchCondition() {
                            val1 = log_Content.Text.Trim(),
                            pname = "mContent"
                        });
            }
            // The user filter is added only when a user is selected and its value has visible
            // text.
            if (((log_user.SelectedValue != null) 
                        && !string.IsNullOrWhiteSpace(log_user.SelectedValue.ToString()))) {
                result.Add(new CyvaVel.WcfCommon.DTO.LogSearchCondition() {
                            val1 = log_user.SelectedValue,
                            pname = "mUser"
                        });
            }
            // Either end of the range may be missing: choosing only the first date sets val1 and
            // leaves val2 unset.
            if (((log_date1.SelectedDate != null) 
                        || (log_date2.SelectedDate != null))) {
                CyvaVel.WcfCommon.DTO.LogSearchCondition lsc = new CyvaVel.WcfCommon.DTO.LogSearchCondition();
                lsc.pname = "mDate";
                if ((log_date1.SelectedDate != null)) {
                    lsc.val1 = log_date1.SelectedDate;
                }
                if ((log_date2.SelectedDate != null)) {
                    lsc.val2 = log_date2.SelectedDate;
                }
                result.Add(lsc);
            }
            // Works the same as the range above, but for the update date under pname "upDate".
            if (((update_date1.SelectedDate != null) 
                        || (update_date2.SelectedDate != null))) {
                CyvaVel.WcfCommon.DTO.LogSearchCondition lsc = new CyvaVel.WcfCommon.DTO.LogSearchCondition();
                lsc.pname = "upDate";
                if ((update_date1.SelectedDate != null)) {
                    lsc.val1 = update_date1.SelectedDate;
                }
                if ((update_date2.SelectedDate != null)) {
                    lsc.val2 = update_date2.SelectedDate;
                }
                result.Add(lsc);
            }
            // A selected value of "0" counts as no category filter.
            if (((log_category.SelectedValue != null) 
                        && (log_category.SelectedValue.ToString() != "0"))) {
                result.Add(new CyvaVel.WcfCommon.DTO.LogSearchCondition() {
                            val1 = log_category.SelectedValue,
                            pname = "mCategory"
                        });
            }
            return result;
        }
        
        /// <summary>
        /// Runs function on the UI thread about 300 ms after the call, showing WhiteGif instead of
        /// LoadingGif meanwhile. Completion swaps the images back and calls LoadingMainWindow.
        /// </summary>
        protected void RunAsync(System.Action function) {
            System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();
            // RunWorkerCompleted is raised on the thread that started the worker, so this handler
            // can set visibility directly.
            worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(((object sender, System.ComponentModel.RunWorkerCompletedEventArgs e) => {
                        WhiteGif.Visibility = Visibility.Hidden;
                        LoadingGif.Visibility = Visibility.Visible;
                        LoadingMainWindow();
                    }));
            worker.DoWork += new System.ComponentModel.DoWorkEventHandler(((object sender, System.ComponentModel.DoWorkEventArgs e) => {
                        System.Threading.Thread.Sleep(300);
                        Dispatcher.BeginInvoke(((System.Action)(() => {
                                    function();
                                })));
                    }));
            // Set before RunWorkerAsync so the white image is already visible while the worker
            // waits.
            WhiteGif.Visibility = Visibility.Visible;
            LoadingGif.Visibility = Visibility.Hidden;
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/BriviRix;component/htmlhelper/selectwindow.xaml", System.UriKind.Relative);
            global::System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        /// <summary>
        /// Creates a delegate of the given type that calls the instance method named by handler on
        /// this window.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return global::System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            // Called once for each connection id while LoadComponent parses the layout. Each case
            // stores the element in its field and, for some, attaches an event handler.
            switch (connectionId)
            {
            // The context menu has no field; only its Opened event is wired.
            case 1:
            
            #line 21 "..\..\..\htmlhelper\selectwindow.xaml"
            ((System.Windows.Controls.ContextMenu)(target)).Opened += new System.Windows.RoutedEventHandler(this.ContextMenu_Opened);
            
            #line default
            #line hidden
            return;
            case 2:
            this.LayoutRoot = ((System.Windows.Controls.Grid)(target));
            return;
            case 3:
            this.grid_r1 = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 4:
            this.grid_r3 = ((System.Windows.Controls.RowDefinition)(target));
            return;
            case 5:
            this.navTag = ((Xceed.Wpf.Toolkit.WatermarkTextBox)(target));
            
            #line 39 "..\..\..\htmlhelper\selectwindow.xaml"
            // Losing focus in the navTag box calls SetNavigate.
            this.navTag.LostFocus += new System.Windows.RoutedEventHandler(this.SetNavigate);
            
            #line default
            #line hidden
            return;
            case 6:
            this.mainTab = ((MahApps.Metro.Controls.MetroAnimatedTabControl)(target));
            return;
            case 7:
            this.WhiteGif = ((System.Windows.Controls.Image)(target));
            return;
            case 8:
            this.cvs_search = ((System.Windows.Controls.Canvas)(target));
            return;
            case 9:
            this.cvs_statistics = ((System.Windows.Controls.Canvas)(target));
            return;
            case 10:
            this.tbb = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 11:
            this.gridPaging1 = ((CyvaVel.WcfClient.Paging.GridPaging)(target));
            return;
            case 12:
            this.orderCanvas = ((System.Windows.Controls.Canvas)(target));
            return;
            case 13:
            this.mainBrowser = ((System.Windows.Controls.WebBrowser)(target));
            return;
            case 14:
            this.LoadingGif = ((System.Windows.Controls.Image)(target));
            return;
            case 15:
            this.log_search = ((System.Windows.Controls.Canvas)(target));
            return;
            case 16:
            this.log_ID = ((Xceed.Wpf.Toolkit.WatermarkTextBox)(target));
            return;
            case 17:
            this.log_Content = ((Xceed.Wpf.Toolkit.WatermarkTextBox)(target));
            return;
            case 18:
            this.log_user = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 19:
            this.log_date1 = ((System.Windows.Controls.DatePicker)(target));
            return;
            case 20:
            this.log_date2 = ((System.Windows.Controls.DatePicker)(target));
            return;
            case 21:
            this.update_date1 = ((System.Windows.Controls.DatePicker)(target));
            return;
            case 22:
            this.update_date2 = ((System.Windows.Controls.DatePicker)(target));
            return;
            case 23:
            this.log_category = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 24:
            this.log_submit = ((System.Windows.Controls.Button)(target));
            
            #line 95 "..\..\..\htmlhelper\selectwindow.xaml"
            // Clicking log_submit calls log_submit_Click.
            this.log_submit.Click += new System.Windows.RoutedEventHandler(this.log_submit_Click);
            
            #line default
            #line hidden
            return;
            case 25:
            this.logPaging1 = ((CyvaVel.WcfClient.Paging.GridPaging)(target));
            return;
            case 26:
            this.logGrid = ((System.Windows.Controls.DataGrid)(target));
            
            #line 108 "..\..\..\htmlhelper\selectwindow.xaml"
            // Changing the selection in the message grid calls logGrid_SelectionChanged.
            this.logGrid.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.logGrid_SelectionChanged);
            
            #line default
            #line hidden
            return;
            case 29:
            this.cvs_CooItem = ((System.Windows.Controls.Canvas)(target));
            return;
            }
            // Reached only for an id that no case handles, and it marks the content as loaded.
            this._contentLoaded = true;
        }
        
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void global::System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
            // Receives the ids that come from styles and templates instead of named elements; an
            // id with no case is ignored.
            switch (connectionId)
            {
            // Attaches PreviewMouseDown to each TextBlock created from the template, so every
            // instance routes to Label_PreviewMouseDown.
            case 27:
            
            #line 167 "..\..\..\htmlhelper\selectwindow.xaml"
            ((System.Windows.Controls.TextBlock)(target)).PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(this.Label_PreviewMouseDown);
            
            #line default
            #line hidden
            break;
            // Adds an EventSetter to the style, so every element using it sends PreviewMouseDown
            // to TabItemMouseDoubleClick.
            case 28:
            
            #line 190 "..\..\..\htmlhelper\selectwindow.xaml"
            ((System.Windows.Style)(target)).Setters.Add(new System.Windows.EventSetter(System.Windows.UIElement.PreviewMouseDownEvent, new System.Windows.Input.MouseButtonEventHandler(this.TabItemMouseDoubleClick)));
            
            #line default
            #line hidden
            break;
            }
        }
    }
}

#pragma warning restore 1591
