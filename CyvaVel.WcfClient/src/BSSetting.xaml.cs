/*
 * Provides a window for editing business categories and category-role permissions in two data
 * grids, and for exporting a category's configuration. bind and bind2 load each list from the
 * business service, keep a deep-cloned snapshot as the baseline and bind a live
 * ObservableCollection to the grid. The two submit handlers compare the live collection with the
 * snapshot, sort rows into new, changed and removed, and send them in one bulk call. Export walks
 * every category linked to the chosen one through view joins and writes a JSON bundle plus
 * template files for each. The button handlers pass the chosen file name and category ID to export
 * through the fields fname and cateid. The background workers here only wait 300 ms, so the
 * service calls themselves run on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using CyvaVel.WcfClient.ClientCore;
using Microsoft.Win32;
using CyvaVel.WcfClient.ClientCore.Caching;
using CyvaVel.WcfCommon.DTO;
using System.Threading;
using System.Windows.Threading;
using CyvaVel.WcfClient.ClientCore.Service;
using System.IO;
using Newtonsoft.Json;
namespace CyvaVel.WcfClient
{
    /// <summary>
    /// BSSetting.xaml 的交互逻辑
    /// </summary>
    public partial class BSSetting : MahApps.Metro.Controls.MetroWindow
    {
        public BSSetting()
        {
            // The service factories are created before InitializeComponent, so they exist before
            // any XAML event can fire.
            this.bsf = new BusinessServiceFactory();
            this.icCm = new IsolatedCacheManager();
            cfilef = new CooFileServiceFactory();
            InitializeComponent();
            // LoadingBind runs after InitializeComponent because it uses LoadingGif and the
            // category grid, which the XAML creates.
            this.LoadingBind();
        }

        private CyvaVel.WcfClient.ClientCore.Caching.ICooCacheManager icCm;

        /// <summary>
        /// Every category, permission and company call in this window goes through bsf.Instance.
        /// </summary>
        private CyvaVel.WcfClient.ClientCore.Service.BusinessServiceFactory bsf;

        private CooFileServiceFactory cfilef;


        private void LoadingBind()
        {
            // The worker thread only sleeps and then queues bind onto the dispatcher. bind's
            // service calls therefore run on the UI thread, and the short delay gives the loading
            // image a chance to appear first.
            System.ComponentModel.BackgroundWorker Worker = new System.ComponentModel.BackgroundWorker();
            Worker.DoWork += (o, ea) =>
            {
                Thread.Sleep(300);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.bind();
                }));
            };
            Worker.RunWorkerCompleted += (o, ea) =>
            {
                this.LoadingGif.Visibility = System.Windows.Visibility.Hidden;
            };
            this.LoadingGif.Visibility = System.Windows.Visibility.Visible;
            Worker.RunWorkerAsync();
        }

        protected void bind2()
        {

            // The deep clone keeps the snapshot apart from the objects the grid edits, so changes
            // in the grid never alter the baseline that submit_Click2 compares against.
            var temp = bsf.Instance.listCategoryAuth(string.Empty);
            authOriginalList = temp.DeepClone<List<CooCategoryAuthDTO>>();
            categoryAuthList = new ObservableCollection<CooCategoryAuthDTO>(temp);
            this.DataGrid2.DataContext = categoryAuthList;
        }

        protected void bind()
        {
            List<CooCategoryDTO> tempCategoryList = new List<CooCategoryDTO>();
            tempCategoryList = bsf.Instance.listCategory(string.Empty);
            // originalList must be a separate copy. If it shared objects with categoryList, every
            // edit would also change the baseline, and submit_Click would find no updates.
            originalList = tempCategoryList.DeepClone<List<CooCategoryDTO>>();
            categoryList = new ObservableCollection<CooCategoryDTO>(tempCategoryList);
            this.DataGrid_BSSetting.DataContext = categoryList;
            //已用内存空间
            CompanyDTO CurrentCompany = bsf.Instance.GetCurrentCompany();
            // totalSize is shown as it comes from the current company, with an "M" appended.
            this.size.Text = "已用" + CurrentCompany.totalSize.ToString() + "M";
        }


        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Snapshot of the categories taken at the last bind. It is the baseline that submit_Click
        /// diffs against.
        /// </summary>
        private System.Collections.Generic.List<CooCategoryDTO> originalList;
        /// <summary>
        /// Live collection bound to DataGrid_BSSetting. Rows added, edited or removed in the grid
        /// show up here.
        /// </summary>
        private ObservableCollection<CooCategoryDTO> categoryList;
        private ObservableCollection<CooCategoryAuthDTO> categoryAuthList;
        /// <summary>
        /// Baseline for submit_Click2. It is set only when bind2 runs, here from
        /// TabItemMouseDoubleClick and after an auth save, so bind2 must have run before
        /// submit_Click2 is used.
        /// </summary>
        private System.Collections.Generic.List<CooCategoryAuthDTO> authOriginalList;

        private void submit_Click(object sender, RoutedEventArgs e)
        {
            // If the check on the grid fails, a message is shown and nothing is sent.
            if (!S.IsValid(this.DataGrid_BSSetting))
            {
                MessageBox.Show("有数据格式不对，请检查!");
                return;
            }
            //split by state: New, Update, Delete
            var existIds = new HashSet<int>(originalList.Select(x => x.ID));
            // A row counts as new when its ID is not in the snapshot and its name is not blank.
            // Blank new rows are dropped silently. Example: snapshot IDs {1,2,3} and grid rows 1
            // (renamed), 3 and a fresh row "X" give new=[X], update=[1], delete=[2].
            var newList = categoryList.Where(x => !existIds.Contains(x.ID) && !string.IsNullOrWhiteSpace(x.categoryName)).ToList();

            var categoryExistList = categoryList.Where(x => existIds.Contains(x.ID)).ToList();
            //delete, no update, considering business logic in this case
            var deleteList = existIds.Except(categoryExistList.Select(x => x.ID)).ToList();
            //update = categoryExistList - unchanged
            var updateList = new List<CooCategoryDTO>();
            foreach (var c in categoryExistList)
            {
                // A row counts as changed when no snapshot entry with its ID matches it on all
                // seven compared fields. A difference in any field not listed here does not
                // trigger an update.
                if (!originalList.Exists(x => x.ID == c.ID && x.categoryName == c.categoryName && x.status == c.status
                    && x.eName == c.eName && x.parentId == c.parentId && x.appId == c.appId && x.cOrder == c.cOrder))
                {
                    updateList.Add(c);
                }

            }
            // With nothing to add, change or delete, the service is not called.
            if (newList.Count + updateList.Count + deleteList.Count == 0)
            {
                MessageBox.Show("数据无变化");
                return;
            }
            // When anything is deleted, the user must answer Yes twice. Answering No to either
            // prompt cancels the whole save, including the additions and updates.
            if (deleteList.Count > 0)
            {
                MessageBoxResult result = MessageBox.Show("确认删除", "删除确认", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    MessageBoxResult result2 = MessageBox.Show("再次确认", "删除确认", MessageBoxButton.YesNo);
                    if (result2 == MessageBoxResult.Yes)
                    {
                        //第一步：调用方法插入或更新对应字段
                        bsf.Instance.BulkAdapterCategory(newList, updateList, deleteList);
                        // Reloading replaces both originalList and categoryList, so the next
                        // submit diffs against the saved state.
                        this.LoadingBind();
                        MessageBox.Show("数据已更新");
                    }
                }
            }
            else
            {
                //第一步：调用方法插入或更新对应字段
                bsf.Instance.BulkAdapterCategory(newList, updateList, deleteList);
                this.LoadingBind();
                MessageBox.Show("数据已更新");
            }
        }
        private void exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void exit_Click2(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Same delay-then-dispatch pattern as LoadingBind, for any action. The action runs on the
        /// UI thread, and the loading image is hidden when the worker completes.
        /// </summary>
        protected void RunAsync(Action function)
        {
            System.ComponentModel.BackgroundWorker Worker = new System.ComponentModel.BackgroundWorker();
            Worker.RunWorkerCompleted += (sender, e) =>
            {
                this.LoadingGif.Visibility = System.Windows.Visibility.Hidden;
            };
            Worker.DoWork += delegate(object sender, DoWorkEventArgs e)
            {
                Thread.Sleep(300);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    function();
                }));
            };
            this.LoadingGif.Visibility = System.Windows.Visibility.Visible;
            Worker.RunWorkerAsync();
        }

        private void TabItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            // Double-clicking a tab reloads a grid: at index 0 the permission grid through bind2,
            // at any other index the category grid through bind.
            if (this.mainTab.SelectedIndex == 0)
            {
                RunAsync(bind2);
            }
            else
            {
                RunAsync(bind);
            }
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            // The button's Tag carries the category ID of its row.
            var id = Convert.ToInt32(btn.Tag);
            //export by category name
            var list = CacheDataService.listRawCategory().Where(x => x.ID == id).ToList();
            if (list.Count == 0)
            {
                return;
            }
            var sfd = new SaveFileDialog();
            // The proposed file name is the URI-escaped category name, which keeps characters that
            // are invalid in file names out of the name.
            sfd.FileName = Uri.EscapeDataString(list[0].categoryName);
            sfd.DefaultExt = ".json";
            sfd.Filter = "Json Files|*.json;*.txt;*.dat";
            var result = sfd.ShowDialog();
            if (result == true)
            {
                // export takes no arguments, so the chosen path and category ID are handed over
                // through these fields before it is queued.
                fname = sfd.FileName;
                cateid = id;
                RunAsync(export);
            }
        }
        /// <summary>
        /// Path picked in the export dialog. exportApp keeps only its folder part.
        /// </summary>
        string fname;
        /// <summary>
        /// Category ID for export, set by Button_Click. syn_Click also writes it.
        /// </summary>
        int cateid;
        /// <summary>
        /// Depth-first collection of every category reachable from cid through view joins, followed
        /// in both directions: as join target and as join source. The ids.Contains checks stop
        /// cycles and repeats. Example: A joins B and C joins A; starting at A gives [A, B, C].
        /// </summary>
        private void jcategories(int cid, ref List<int> ids)
        {
            if (!ids.Contains(cid))
            {
                ids.Add(cid);
            }
            var tgtJoins = CacheDataService.listViewJoins(cid).Select(x => x.joinCategoryId).Distinct().ToList();
            var srcJoins = CacheDataService.listViewJoins(cid).Select(x => x.categoryId).Distinct().ToList();
            foreach (var item in tgtJoins)
            {
                // Joins with a null category ID are skipped.
                if (item.HasValue && !ids.Contains(item.Value))
                {
                    jcategories(item.Value, ref ids);
                }
            }
            foreach (var item in srcJoins)
            {
                if (item.HasValue && !ids.Contains(item.Value))
                {
                    jcategories(item.Value, ref ids);
                }
            }
        }
        private void export()
        {
            var viewJoins = CacheDataService.listViewJoins(cateid);
            List<int> cids = new List<int>();
            jcategories(cateid, ref cids);
            // Each linked category gets its own export file next to the chosen one. The message
            // appears only after all of them are written.
            foreach (var cid in cids)
            {
                exportApp(cid);
            }
            MessageBox.Show("已导出");
        }
        /// <summary>
        /// Builds a JSON bundle of everything configured for category cid and copies its template
        /// files. If cid is not in the service's category list, nothing is written.
        /// </summary>
        private void exportApp(int cid)
        {
            //pattern list
            var plist = CacheDataService.listPatternDTOs();
            //meta data list with key
            var dict = new Dictionary<string, string>();

            //all meta data
            var cateList = bsf.Instance.listCategory(string.Empty).Where(x => x.ID == cid).ToList();

            if (cateList.Count > 0)
            {
                // The regex replaces the last path segment, extension included, with the escaped
                // category name. Example: C:\out\Sales.json for category Orders gives
                // C:\out\Orders, with no extension.
                var path = System.Text.RegularExpressions.Regex.Replace(fname, @"[^\/\\]+$", Uri.EscapeDataString(cateList[0].categoryName));
                //category auth list
                var cAuth = CacheDataService.listCategoryAuth().Where(x => x.categoryId == cid).ToList();
                //roles
                var roles = CacheDataService.listRoles();
                var roleDTOs = roles.SelectMany(c => cAuth, (c, d) => new { c, d }).Where(a => a.c.RoleId.Equals(a.d.roleId)).Select(a => a.c).ToList();
                //item pattern list
                var itemPatternDTOs = CacheDataService.listPatternDTOs(cid);
                //item detail auth list
                var cListAuth = CacheDataService.listAuth(cid);
                //item detail auth
                var cListAuthDTOs = roles.SelectMany(c => cListAuth, (c, d) => new { c, d }).Where(a => a.c.RoleId.Equals(a.d.RoleId)).Select(a => a.c).ToList();
                roleDTOs.AddRange(cListAuthDTOs);
                //item column auth
                var cColumnAuth = CacheDataService.listColumnAuth(cid);
                var cColumnAuthDTOs = roles.SelectMany(c => cColumnAuth, (c, d) => new { c, d }).Where(a => a.c.RoleId.Equals(a.d.roleId)).Select(a => a.c).ToList();
                roleDTOs.AddRange(cColumnAuthDTOs);
                //pages list
                var plistAll = CacheDataService.listCooPageDTOs(cid);
                List<CooPageExportDTO> plistExport = new List<CooPageExportDTO>();
                foreach (var p in plistAll)
                {
                    var tempP = new CooPageExportDTO
                    {
                        categoryId = p.categoryId,
                        ID = p.ID,
                        isEditable = p.isEditable,
                        pageName = p.pageName,
                        pageOrder = p.pageOrder,
                        pageProperty = p.pageProperty,
                        pageType = p.pageType,
                        parentId = p.parentId,
                        UIname = p.UIname,
                        parentPageName = p.parentId > 0 ? CacheDataService.listCooPageDTOs().Find(x => x.ID == p.parentId).pageName : string.Empty,
                        categoryName = cateList[0].eName
                    };
                    plistExport.Add(tempP);
                }
                //page auth list
                var cPageAuth = CacheDataService.listCooPageAuthDTOs(cid);
                var cPageAuthDTOs = roles.SelectMany(c => cPageAuth, (c, d) => new { c, d }).Where(a => a.c.RoleId.Equals(a.d.roleId)).Select(a => a.c).ToList();
                roleDTOs.AddRange(cPageAuthDTOs);
                //page ui element list
                var plistElement = CacheDataService.listCooPageElementDTOs(cid);
                //page event list
                var eveList = CacheDataService.listCooPageEvenDTOs();
                var pageIds = plistAll.Select(x => x.ID).ToList();
                // The event cache is not split by category, so events are kept only when they
                // belong to one of this category's pages.
                eveList = eveList.Where(x => pageIds.Contains(x.pageId.Value)).ToList();
                //view list
                var vList = CacheDataService.ListViews(cid);
                //view items
                var viList = CacheDataService.listViewItems(cid);
                //view joins
                var jList = CacheDataService.listViewJoins(cid);
                //view join str
                var jListStr = new List<CooViewJoinStr>();
                foreach (var j in jList)
                {
                    // Each join is exported by category names and the joined pattern's eName
                    // rather than by the joining IDs.
                    var tmpj = new CyvaVel.WcfCommon.DTO.CooViewJoinStr
                    {
                        categoryName = CacheDataService.CategoryName(j.categoryId),
                        joinCategoryName = CacheDataService.CategoryName(j.joinCategoryId),
                        joinEname = plist.Find(x => x.ID == j.joinPatternId).eName
                    };
                    jListStr.Add(tmpj);
                }
                //status
                var stList = CacheDataService.listStatus(cid);
                var stListStr = new List<CooStatusExportDTO>();
                foreach (var st in stList)
                {
                    var tmpst = new CooStatusExportDTO
                        {
                            categoryId = st.categoryId,
                            ID = st.ID,
                            parentId = st.parentId,
                            parentStatusName = st.parentId == null ? string.Empty : stList.Find(x => x.ID == st.parentId).statusName,
                            patternId = st.patternId,
                            statusName = st.statusName,
                            statusOrder = st.statusOrder
                        };
                    stListStr.Add(tmpst);
                }
                //tag auth
                var tList = CacheDataService.listTagAuth(cid);
                //tag auth user and role
                var tURList = CacheDataService.listTagAuthUserRole(cid);
                var tURDTOs = roles.SelectMany(c => tURList, (c, d) => new { c, d }).Where(a => a.c.RoleId.Equals(a.d.roleId)).Select(a => a.c).ToList();
                roleDTOs.AddRange(tURDTOs);
                var wfList = CacheDataService.listWorkFlow(cid);
                var wfRList = roles.SelectMany(c => wfList, (c, d) => new { c, d }).Where(a => a.c.RoleId.Equals(a.d.roleId)).Select(a => a.c).ToList();
                roleDTOs.AddRange(wfRList);
                var roleNames = roleDTOs.Select(x => x.RoleId).Distinct().ToList();
                // Replaces the accumulated matches with the entries of roles whose RoleId is
                // referenced by the category, item, column, page, tag or workflow permission rows.
                roleDTOs = roles.Where(x => roleNames.Contains(x.RoleId)).ToList();

                // Each value is already a JSON string, so the file holds one object whose
                // seventeen values are strings of JSON, encoded twice. Any reader has to parse
                // each value again by its key.
                dict.Add("c1", JsonConvert.SerializeObject(cateList[0]));
                dict.Add("c2", JsonConvert.SerializeObject(cAuth));
                dict.Add("c3", JsonConvert.SerializeObject(roleDTOs));
                dict.Add("c4", JsonConvert.SerializeObject(itemPatternDTOs));
                dict.Add("c5", JsonConvert.SerializeObject(cListAuth));
                dict.Add("c6", JsonConvert.SerializeObject(cColumnAuth));
                dict.Add("c7", JsonConvert.SerializeObject(plistExport));
                dict.Add("c8", JsonConvert.SerializeObject(cPageAuth));
                dict.Add("c9", JsonConvert.SerializeObject(plistElement));
                dict.Add("c10", JsonConvert.SerializeObject(eveList));
                dict.Add("c11", JsonConvert.SerializeObject(vList));
                dict.Add("c12", JsonConvert.SerializeObject(viList));
                dict.Add("c13", JsonConvert.SerializeObject(jListStr));
                dict.Add("c14", JsonConvert.SerializeObject(stListStr));
                dict.Add("c15", JsonConvert.SerializeObject(tList));
                dict.Add("c16", JsonConvert.SerializeObject(tURList));
                dict.Add("c17", JsonConvert.SerializeObject(wfList));

                // An existing file at the path is overwritten, in UTF-8.
                using (var writer = new StreamWriter(path, false, Encoding.UTF8))
                {
                    writer.Write(JsonConvert.SerializeObject(dict));
                }
                // Templates are read from the template folder under the application's base
                // directory.
                string srcPath = AppDomain.CurrentDomain.BaseDirectory + @"template\";
                string desPath = System.IO.Path.GetDirectoryName(path);
                // The generators write a category's templates to Views\{eName} and its scripts to
                // js\{eName}; either may be missing.
                DirectoryInfo datInfo = new DirectoryInfo(srcPath + @"Views\" + cateList[0].eName);
                DirectoryInfo jsInfo = new DirectoryInfo(srcPath + @"js\" + cateList[0].eName);
                // The destination folders are created even when the source folders are missing, so
                // an export can leave empty Views and js folders.
                Directory.CreateDirectory(desPath + @"\Views\" + cateList[0].eName);
                Directory.CreateDirectory(desPath + @"\js\" + cateList[0].eName);
                //copy templates
                foreach (FileInfo file in datInfo.Exists ? datInfo.GetFiles("*.*", SearchOption.AllDirectories) : new FileInfo[0])
                {
                    // Replacing the template root with one backslash keeps the path relative to
                    // it. So base\template\Views\Sales\a.cshtml lands at <destination
                    // folder>\Views\Sales\a.cshtml, and base\template\js\Sales\b.js at <destination
                    // folder>\js\Sales\b.js. This relies on FullName starting with srcPath exactly as
                    // built above.
                    var des = desPath + file.FullName.Replace(srcPath, "\\");
                    // Files in nested subfolders need their own parent folder created before the
                    // copy.
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(des));
                    // Existing files at the destination are overwritten.
                    file.CopyTo(des, true);
                }
                foreach (FileInfo file in jsInfo.Exists ? jsInfo.GetFiles("*.*", SearchOption.AllDirectories) : new FileInfo[0])
                {
                    var des = desPath + file.FullName.Replace(srcPath, "\\");
                    Directory.CreateDirectory(System.IO.Path.GetDirectoryName(des));
                    file.CopyTo(des, true);
                }
            }
        }

        private void submit_Click2(object sender, RoutedEventArgs e)
        {
            //split by state: New, Update, Delete
            var existIds = new HashSet<int>(authOriginalList.Select(x => x.ID));
            // New permission rows are taken only when a role is set. Rows with no role are left
            // out without a message.
            var newList = this.categoryAuthList.Where(x => !existIds.Contains(x.ID) && x.roleId.HasValue ).ToList();

            var categoryExistList = this.categoryAuthList.Where(x => existIds.Contains(x.ID)).ToList();
            //delete, no update, considering business logic in this case
            var deleteList = existIds.Except(categoryExistList.Select(x => x.ID)).ToList();
            //update = categoryExistList - unchanged
            var updateList = new List<CooCategoryAuthDTO>();
            foreach (var c in categoryExistList)
            {
                // Only ID, categoryId and roleId are compared, so a change to any other field is
                // not sent.
                if (!authOriginalList.Exists(x => x.ID == c.ID && x.categoryId == c.categoryId && x.roleId == c.roleId))
                {
                    updateList.Add(c);
                }

            }
            // The anonymous type compares by value, so two rows with the same role and category
            // collapse into one pair. Example: two rows with role 5 and category 2 give 1 distinct
            // pair for 2 rows, and the save is rejected.
            if (this.categoryAuthList.Select(x => new { roleId = x.roleId, categoryId = x.categoryId}).Distinct().ToList().Count < this.categoryAuthList.Count)
            {
                MessageBox.Show("有重复设置的权限，请检查!");
                return;
            }
            if (newList.Count + updateList.Count + deleteList.Count > 0)
            {
                this.bsf.Instance.BulkAdapterCategoryAuth(newList, updateList, deleteList);
                // bind2 is called directly here rather than through RunAsync, so the reload
                // finishes before the message shows.
                this.bind2();
                MessageBox.Show("数据已更新");
            }
            else
            {
                MessageBox.Show("数据无变化");
            }
        }

        private void syn_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            // Stores the ID in the shared cateid field as well, overwriting any value Button_Click
            // left there.
            var id = Convert.ToInt32(btn.Tag);
            cateid = id;
            CooItemServiceFactory CooItemService = new CooItemServiceFactory();
            var itemCatePatterns = CyvaVel.WcfClient.ClientCore.CacheDataService.listPatternDTOs(cateid).ToList();
            var patterns = itemCatePatterns.ToList();
            Dictionary<string, string> otherInfoDic = new Dictionary<string, string>();
            // Requests the first page of up to 100000 items for the category, with no search
            // conditions and no view joins.
            var jsonData = CooItemService.Instance.ListCooItem(new List<SearchCondition>(), cateid, 1, 100000, patterns, new List<CooViewJoinDTO>(), out otherInfoDic, 0, 0);
            //write file
            var path = AppDomain.CurrentDomain.BaseDirectory + @"/data/";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            // The dump is named after the category's eName and goes into the data folder under the
            // base directory, which is created on first use.
            var filename = CacheDataService.listCategory().Find(x => x.ID == cateid).eName + ".dat";
            using (StreamWriter writer = new StreamWriter(path + filename, false, System.Text.Encoding.UTF8))
            {
                // Only listItems is written, as JSON, replacing any earlier dump for the same
                // category.
                writer.Write(JsonConvert.SerializeObject(jsonData.listItems));
            }
            MessageBox.Show("done!");
        }
    }
}
