/*
 * Provides a window for editing the list of apps and for exporting one app's full configuration.
 * Bind loads the apps through the business service into a grid-bound collection and a baseline
 * list. submit_Click compares the grid with that baseline, sends new, changed and removed apps in
 * one bulk call, then reloads. Button_Click stores the chosen app and target file in fields that
 * export reads later. export gathers that app's categories and their related records from
 * CacheDataService, writes them to one JSON file, and copies template files beside it, with ids in
 * text files annotated by appMetaReplace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using WinForm = System.Windows;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using MahApps.Metro.Controls;
using System.IO;

using Newtonsoft.Json;
using CyvaVel.WcfClient.ClientCore.Service;

using System.Text.RegularExpressions;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfClient.ClientCore;


namespace CyvaVel.WcfClient
{
    /// <summary>
    /// CooApp.xaml 的交互逻辑
    /// </summary>
    public partial class CooApp : MetroWindow
    {

        /// <summary>
        /// Service factory; bsf.Instance lists apps and categories and performs the bulk save.
        /// </summary>
        BusinessServiceFactory bsf;
        /// <summary>
        /// Baseline from the last Bind that submit_Click compares the grid against; it must keep
        /// the loaded values rather than the grid's edited objects, or no update would ever be
        /// detected.
        /// </summary>
        List<CooAppDTO> originalList;
        /// <summary>
        /// Rows shown and edited in DataGrid_PageElement; on submit they decide which apps are new,
        /// kept or removed.
        /// </summary>
        ObservableCollection<CooAppDTO> cList;

        public CooApp()
        {
            InitializeComponent();
            bsf = new BusinessServiceFactory();
            // fname and currentApp start non-null; Button_Click replaces both before export runs.
            fname = string.Empty;
            currentApp = new CooAppDTO();
            // Loading goes through RunAsync so the loading image shows first; Bind itself still
            // runs on the UI thread.
            RunAsync(() => Bind());
        }

        private void Bind()
        {
            // An empty filter string is passed; the result feeds both the baseline and the grid.
            var apps = bsf.Instance.listApps(string.Empty);
            originalList = apps.DeepClone();
            cList = new ObservableCollection<CooAppDTO>(apps);
            DataGrid_PageElement.DataContext = cList;

        }


        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void submit_Click(object sender, RoutedEventArgs e)
        {
            // IDs known at load time decide each row's role: a grid row with one of them is kept,
            // any other row is new, and a loaded ID with no row left is a deletion.
            var existIds = new HashSet<int>(originalList.Select(x => x.ID));
            // New rows with a blank pName are left out rather than saved, so an empty row added in
            // the grid is dropped silently.
            var newlist = cList.Where(x => !existIds.Contains(x.ID) && !string.IsNullOrWhiteSpace(x.pName)).ToList();

            var modifylist = cList.Where(x => existIds.Contains(x.ID)).ToList();
            // Example: loaded IDs {1,2,3}; the grid holds rows 1 and 3 plus a new row, so delIds
            // is [2].
            var delIds = existIds.Except(modifylist.Select(x => x.ID)).ToList();

            if (delIds.Count > 0)
            {
                // Deletion is refused while any category still points at a deleted app; the return
                // aborts the whole submit, so new and changed rows are not saved either.
                var categoryInApp = bsf.Instance.listCategory(string.Empty).Any(x => x.appId != null && delIds.Contains(x.appId.Value));
                if (categoryInApp)
                {
                    MessageBox.Show("删除所有对应分类后，才能删除APP.");
                    return;
                }
            }
            var updatelist = new List<CooAppDTO>();

            foreach (var x in modifylist)
            {
                // A kept row counts as changed only if pName, eName or status differs from its
                // baseline entry; other fields are not compared. E.g. row 1 with eName changed
                // from "a" to "b" finds no identical baseline entry and is added.
                if (!originalList.Exists(a => a.ID == x.ID && a.pName == x.pName && a.eName == x.eName && a.status == x.status))
                    updatelist.Add(x);
            }
            // With nothing to add, update or delete, no service call is made and no message is
            // shown.
            if ((newlist.Count + updatelist.Count + delIds.Count) > 0)
            {
                bsf.Instance.BulkAdapterApps(newlist, updatelist, delIds);
                MessageBox.Show("数据已更新");
                // Reloading resets both the baseline and the grid, so the next submit compares
                // against what was just saved.
                RunAsync(() => Bind());

            }
        }






        protected void RunAsync(Action function)
        {
            // The worker only waits 300 ms; the action is sent back with Dispatcher.BeginInvoke,
            // so it runs on the UI thread, where it may touch controls, and the window does not
            // respond while it runs.
            BackgroundWorker wk = new BackgroundWorker();
            wk.RunWorkerCompleted += (sender, e) =>
            {

                // Hides the loading image once the worker reports completion.
                LoadingGif.Visibility = Visibility.Hidden;
            };

            wk.DoWork += delegate
            {
                Thread.Sleep(300);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    function();
                }));
            };
            // Shown before the worker starts, so it is visible during the delay.
            LoadingGif.Visibility = Visibility.Visible;
            wk.RunWorkerAsync();
        }

        /// <summary>
        /// App selected for export; read by export when it runs later through RunAsync.
        /// </summary>
        private CooAppDTO currentApp;
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var btn = (Button)sender;
            // The button's Tag must hold an ID present in cList; the first matching row is taken,
            // and indexing [0] throws if none matches.
            currentApp = cList.Where(x => x.ID == Convert.ToInt32(btn.Tag)).ToList()[0];
            var saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            // pName is percent-escaped to form the suggested file name, e.g. "My App" becomes
            // "My%20App".
            saveFileDialog.FileName = Uri.EscapeDataString(currentApp.pName);
            saveFileDialog.DefaultExt = "json";
            var b = saveFileDialog.ShowDialog();
            // ShowDialog returns a nullable bool; only an explicit true, the user confirming,
            // starts the export.
            if (b == true)
            {
                // Kept in a field because export takes no arguments; its directory is also where
                // template files are copied.
                fname = saveFileDialog.FileName;
                RunAsync(() => this.export());

            }


        }
        /// <summary>
        /// Target JSON path for export, set by Button_Click.
        /// </summary>
        private string fname;

        /// <summary>
        /// Annotates numeric ids in template text with readable names by running regex passes in a
        /// fixed order, ignoring case; each found id becomes "id[name]" and an id missing from its
        /// map is deleted. dcategory, dpattern, dpage and dstatus map category, pattern, page and
        /// status ids to names.
        /// </summary>
        private string appMetaReplace(string content, Dictionary<int, string> dcategory, Dictionary<int, string> dpattern, Dictionary<int, string> dpage, Dictionary<int, string> dstatus)
        {

            // Digits after "categoryId" and one to eight non-alphanumeric characters: with
            // dcategory {12: "Sales"}, "categoryId: 12" becomes "categoryId: 12[Sales]" while
            // "categoryId: 99" becomes "categoryId: ". Convert.ToInt32 throws OverflowException
            // for a digit run beyond int range.
            content = Regex.Replace(content, @"(?<=categoryId[^a-z0-9]{1,8})\d+", match =>
                {
                    return dcategory.Keys.Contains(Convert.ToInt32(match.Value)) ? match.Value + "[" + dcategory[Convert.ToInt32(match.Value)] + "]" : string.Empty;
                }, RegexOptions.IgnoreCase);

            // Same rule for patternId, looked up in dpattern.
            content = Regex.Replace(content, @"(?<=patternId[^a-z0-9]{1,8})\d+", match =>
            {
                return dpattern.Keys.Contains(Convert.ToInt32(match.Value)) ? match.Value + "[" + dpattern[Convert.ToInt32(match.Value)] + "]" : string.Empty;
            }, RegexOptions.IgnoreCase);

            // Status ids written as "__s" plus digits, looked up in dstatus.
            content = Regex.Replace(content, @"(?<=__s)\d+", match =>
            {
                return dstatus.Keys.Contains(Convert.ToInt32(match.Value)) ? match.Value + "[" + dstatus[Convert.ToInt32(match.Value)] + "]" : string.Empty;
            }, RegexOptions.IgnoreCase);

            //panelId={0}__p,parentPanelId={1}__p - 页面Id
            content = Regex.Replace(content, @"(?<=__(p|M))(\d+)", match =>
            {
                // Digits after "__p" or "__M" are page ids; a failed TryParse, e.g. a value too
                // large for int, removes the digits just like an unknown id.
                int i = 0;
                if (Int32.TryParse(match.Value, out i))
                {
                    if (dpage.Keys.Contains(i))
                    {
                        return match.Value + "[" + dpage[i] + "]";
                    }
                    return string.Empty;
                }
                else
                {
                    return string.Empty;
                }
            }, RegexOptions.IgnoreCase);

            //gridId={0}__c,tabId={1}__c,treeId={2}__c - 信息模型Id , parentId={0}__cc 　- 分类id　
            
            content = Regex.Replace(content, @"(?<=__(j|c))(\d+)", match =>
            {
                // Digits after "__j" or "__c" are looked up in dpattern. The lookbehind needs the
                // digits right after that letter, so "__cc12" is not caught here and falls to the
                // next pass.
                int i = 0;
                if (Int32.TryParse(match.Value, out i))
                {
                    // Id 0 is kept unchanged rather than removed.
                    if (i == 0)
                    {
                        return match.Value;
                    }
                    if (dpattern.Keys.Contains(i))
                    {
                        return match.Value + "[" + dpattern[i] + "]";
                    }
                    return string.Empty;
                }
                else
                {
                    return string.Empty;
                }

            }, RegexOptions.IgnoreCase);

            //左右节点 xxx__cc_xx

            content = Regex.Replace(content, @"(?<=__(cc|np))(\d+)", match =>
            {
                // Digits after "__cc" or "__np" are category ids from dcategory.
                int i = 0;
                if (Int32.TryParse(match.Value, out i))
                {
                    if (dcategory.Keys.Contains(i))
                    {
                        return match.Value + "[" + dcategory[i] + "]";
                    }
                    return string.Empty;
                }
                else
                {
                    return string.Empty;
                }


            }, RegexOptions.IgnoreCase);
            // An id that the __s pass above already named ("__s12[Name]") is left as it is.
            content = Regex.Replace(content, @"(?<=__s)(\d+)(?![\d\[])", match =>
            {
                int i = 0;
                if (Int32.TryParse(match.Value, out i))
                {
                    if (dstatus.Keys.Contains(i))
                    {
                        return match.Value + "[" + dstatus[i] + "]";
                    }
                    return string.Empty;
                }
                else
                {
                    return string.Empty;
                }


            }, RegexOptions.IgnoreCase);

            return content;
        }

        /// <summary>
        /// Collects the records belonging to currentApp's categories, stores each set as a JSON
        /// string under a fixed key (c, c1 to c17) plus "ddd" for id-to-name maps, and writes the
        /// whole dictionary as JSON to fname, so the file is an object of JSON-encoded strings. It
        /// then mirrors template files beside fname. It runs on the UI thread via RunAsync and
        /// needs currentApp and fname set first.
        /// </summary>
        private void export()
        {
            CacheDataService.listPatternDTOs();
            var dic = new Dictionary<string, string>();
            // Categories of this app; their IDs in cids filter nearly every later list.
            var clists = bsf.Instance.listCategory(string.Empty).Where(x => x.appId == currentApp.ID).ToList();
            // Id-to-name maps serialized under "ddd"; the category, pattern, page and status maps
            // are also passed to appMetaReplace.
            var dicupdate = new Dictionary<string, Dictionary<int, string>>();

            var cids = new List<int>();
            cids = clists.Select(x => x.ID).ToList();
            var cAuth = CacheDataService.listCategoryAuth().Where(x => cids.Contains((int)x.categoryId)).ToList();
            var allrols = CacheDataService.listRoles();
            // Roles referenced by category auth records, matched on role id; later lists add more
            // roles to this list, duplicates included.
            var roles = allrols.SelectMany(c => cAuth, (c, d) => new { c, d }).Where(a => a.c.RoleId.Equals(a.d.roleId)).Select(a => a.c).ToList();
            var cPatterns = CacheDataService.listPatternDTOs().Where(x => cids.Contains((int)x.categoryId)).ToList();
            var cListAuth = CacheDataService.listAuth().Where(x => cids.Contains((int)x.categoryId)).ToList();
            var rolesListAuth = allrols.SelectMany(c => cListAuth, (c, d) => new { c, d }).Where(a => a.c.RoleId.Equals(a.d.RoleId)).Select(a => a.c).ToList();

            roles.AddRange(rolesListAuth);
            var cColumnAuth = CacheDataService.listColumnAuth().Where(x => cids.Contains((int)x.categoryId)).ToList();
            var rolesColumnAuth = allrols.SelectMany(c => cColumnAuth, (c, d) => new { c, d }).Where(a => a.c.RoleId.Equals(a.d.roleId)).Select(a => a.c).ToList();
            roles.AddRange(rolesColumnAuth);
            var cPage = CacheDataService.listCooPageDTOs().Where(x => cids.Contains((int)x.categoryId)).ToList();
            var cPageAuth = CacheDataService.listCooPageAuthDTOs().Where(x => cids.Contains((int)x.categoryId)).ToList();

            var rolesPageAuth = allrols.SelectMany(c => cPageAuth, (c, d) => new { c, d }).Where(a => a.c.RoleId.Equals(a.d.roleId)).Select(a => a.c).ToList();
            roles.AddRange(rolesPageAuth);

            var cPageElement = CacheDataService.listCooPageElementDTOs().Where(x => cids.Contains((int)x.categoryId)).ToList();
            var cPageEvents = CacheDataService.listCooPageEvenDTOs();
            var pageIds = cPage.Select(x => x.ID).ToList();
            // Page events are filtered by page rather than by category: only events whose pageId
            // is one of this app's pages are kept.
            cPageEvents = cPageEvents.Where(x => pageIds.Contains((int)x.pageId)).ToList();

            var cViews = CacheDataService.ListViews().Where(x => cids.Contains((int)x.categoryId)).ToList();
            var cViewsItem = CacheDataService.listViewItems().Where(x => cids.Contains((int)x.categoryId)).ToList();
            var cViewsJoin = CacheDataService.listViewJoins().Where(x => cids.Contains((int)x.categoryId)).ToList();
            var cStats = CacheDataService.listStatus().Where(x => cids.Contains((int)x.categoryId)).ToList();
            // Each status is named "category.pattern.status" from eName values, e.g. "Sales",
            // "Order", "Open" gives "Sales.Order.Open"; a status whose pattern is not in cPatterns
            // gets no entry.
            var status = clists.SelectMany(c => cPatterns, (c, d) => new { c, d }).SelectMany(a => cStats, (a, e) => new { a, e }).Where(x => x.a.c.ID == x.a.d.categoryId && x.a.d.ID == x.e.patternId).Select(x => new { cname = x.a.c.eName, pname = x.a.d.eName, fname = x.e.statusName, ID = x.e.ID }).ToList();
            var dicstatus = status.ToDictionary(x => x.ID, x => x.cname + "." + x.pname + "." + x.fname);
            dicupdate.Add("status", dicstatus);

            var cTagAuth = CacheDataService.listTagAuth().Where(x => cids.Contains((int)x.categoryId)).ToList();
            var cTagAuthRole = CacheDataService.listTagAuthUserRole().Where(x => cids.Contains((int)x.categoryId)).ToList();
            var rolesTagAuthRole = allrols.SelectMany(c => cTagAuthRole, (c, d) => new { c, d }).Where(a => a.c.RoleId.Equals(a.d.roleId)).Select(a => a.c).ToList();
            roles.AddRange(rolesTagAuthRole);

            var cWorkFlow = CacheDataService.listWorkFlow().Where(x => cids.Contains((int)x.categoryId)).ToList();
            var rolesWorkFlow = allrols.SelectMany(c => cWorkFlow, (c, d) => new { c, d }).Where(a => a.c.RoleId.Equals(a.d.roleId)).Select(a => a.c).ToList();
            roles.AddRange(rolesWorkFlow);
            //相关rolename 
            var roleNames = roles.Select(x => x.RoleId).Distinct().ToList();
            roles=allrols.Where(x => roleNames.Contains(x.RoleId)).ToList();

            // Each record set goes under a fixed key: c for the app itself, c1 to c17 for the
            // lists.
            dic.Add("c", JsonConvert.SerializeObject(currentApp));
            dic.Add("c1", JsonConvert.SerializeObject(clists));
            var dicc = clists.ToDictionary(x => x.ID, x => x.eName);
            dicupdate.Add("category", dicc);
            dic.Add("c2", JsonConvert.SerializeObject(cAuth));
            dic.Add("c3", JsonConvert.SerializeObject(roles));
            dic.Add("c4", JsonConvert.SerializeObject(cPatterns));
            // Pattern names are "category.pattern"; only patterns whose categoryId matches a
            // listed category get an entry.
            var dicpatterns = clists.SelectMany(a => cPatterns, (a, d) => new { a, d }).Where(a => a.a.ID == a.d.categoryId).Select(a => new { cname = a.a.eName, dname = a.d.eName, ID = a.d.ID }).ToDictionary(x => x.ID, x => x.cname + "." + x.dname);
            dicupdate.Add("pattern", dicpatterns);
            dic.Add("c5", JsonConvert.SerializeObject(cListAuth));
            dic.Add("c6", JsonConvert.SerializeObject(cColumnAuth));
            dic.Add("c7", JsonConvert.SerializeObject(cPage));
            // Page names are "category.pageName", built the same way.
            var dicpage = clists.SelectMany(a => cPage, (a, d) => new { a, d }).Where(a => a.a.ID == a.d.categoryId).Select(a => new { cname = a.a.eName, pname = a.d.pageName, ID = a.d.ID }).ToDictionary(x => x.ID, x => x.cname + "." + x.pname);
            dicupdate.Add("page", dicpage);
            dic.Add("c8", JsonConvert.SerializeObject(cPageAuth));
            dic.Add("c9", JsonConvert.SerializeObject(cPageElement));
            // Elements are named "pageName.patternEName"; an element appears only if both its page
            // and its pattern are in this export.
            var icc = cPage.SelectMany(c => cPageElement, (c, d) => new { c, d }).SelectMany(b => cPatterns, (d, q) => new { d.c, d.d, q }).Where(a => a.c.ID == a.d.pageId && a.d.patternId == a.q.ID).Select(a => new { pageName = a.c.pageName, eName = a.q.eName, ID = a.d.ID }).ToList();
            var dicelements = icc.ToDictionary(x => x.ID, x => x.pageName + "." + x.eName);
            dicupdate.Add("element", dicelements);

            foreach (var pe in cPageEvents)
            {
                // Event sources get only the categoryId, patternId and __s annotations, not the
                // page and __c passes of appMetaReplace; objects change in place before c10 is
                // serialized, and a null eventSource makes Regex.Replace throw.
                pe.eventSource = Regex.Replace(pe.eventSource, @"(?<=categoryId[^a-z0-9]{1,8})\d+", match =>
                {
                    return dicc.Keys.Contains(Convert.ToInt32(match.Value)) ? match.Value + "[" + dicc[Convert.ToInt32(match.Value)] + "]" : string.Empty;

                }, RegexOptions.IgnoreCase);

                pe.eventSource = Regex.Replace(pe.eventSource, @"(?<=patternId[^a-z0-9]{1,8})\d+", match =>
                {
                    return dicpatterns.Keys.Contains(Convert.ToInt32(match.Value)) ? match.Value + "[" + dicpatterns[Convert.ToInt32(match.Value)] + "]" : string.Empty;
                }, RegexOptions.IgnoreCase);

                pe.eventSource = Regex.Replace(pe.eventSource, @"(?<=__s)\d+", match =>
                {
                    return dicstatus.Keys.Contains(Convert.ToInt32(match.Value)) ? match.Value + "[" + dicstatus[Convert.ToInt32(match.Value)] + "]" : string.Empty;
                }, RegexOptions.IgnoreCase);
            }
            dic.Add("c10", JsonConvert.SerializeObject(cPageEvents));

            dic.Add("c11", JsonConvert.SerializeObject(cViews));
            // View names are "pageName.panelName"; this map and the element map go into ddd only.
            var dicviews = cPage.SelectMany(c => cViews, (c, d) => new { c, d }).Where(a => a.c.ID == a.d.pageId).Select(a => new { pageName = a.c.pageName, ID = a.d.ID, panelName = a.d.panelName }).ToDictionary(x => x.ID, x => x.pageName + "." + x.panelName);
            dicupdate.Add("views", dicviews);

            dic.Add("c12", JsonConvert.SerializeObject(cViewsItem));
            dic.Add("c13", JsonConvert.SerializeObject(cViewsJoin));

            dic.Add("c14", JsonConvert.SerializeObject(cStats));
            dic.Add("c15", JsonConvert.SerializeObject(cTagAuth));
            dic.Add("c16", JsonConvert.SerializeObject(cTagAuthRole));
            dic.Add("c17", JsonConvert.SerializeObject(cWorkFlow));
            // ddd is added last so it holds every map built above.
            dic.Add("ddd", JsonConvert.SerializeObject(dicupdate));


            // Overwrites the chosen file with UTF-8 text.
            using (var sw = new StreamWriter(fname, false, Encoding.UTF8))
            {
                sw.Write(JsonConvert.SerializeObject(dic));
            }

            // Templates are read from the template folder under the application base directory and
            // mirrored under the directory of fname.
            string templatedir = AppDomain.CurrentDomain.BaseDirectory + "template\\";
            string tardir = System.IO.Path.GetDirectoryName(fname);
            // Files whose names contain "_20" followed by at least six digits are skipped for
            // Views and js; udc files are copied without this check.
            var p = new Regex("_20\\d{6,}");
            foreach (var c in clists)
            {
                // Only categories that have a Views template folder export any files. For them,
                // the js and udc folders are read as well, where they exist.
                DirectoryInfo viewsdir = new DirectoryInfo(templatedir + @"Views\" + c.eName + @"\");
                DirectoryInfo jsdir = new DirectoryInfo(templatedir + @"js\" + c.eName + @"\");
                DirectoryInfo udcdir = new DirectoryInfo(templatedir + @"system\udc\");
                if (viewsdir.Exists)
                {
                    // Target folders are created even when the js or udc source folder is missing.
                    System.IO.Directory.CreateDirectory(tardir + @"\Views\" + c.eName + @"\");
                    System.IO.Directory.CreateDirectory(tardir + @"\js\" + c.eName + @"\");
                    System.IO.Directory.CreateDirectory(tardir + @"\system\udc\");
                    foreach (FileInfo NextFile in viewsdir.GetFiles("*.*", SearchOption.AllDirectories))
                    {
                        if (!p.IsMatch(NextFile.Name))
                        {
                            // The template root is replaced by a backslash to keep the relative
                            // path: with root "C:\app\template\" and tardir "D:\out",
                            // "C:\app\template\Views\Sales\a.html" goes to
                            // "D:\out\Views\Sales\a.html".
                            var tfname = tardir + NextFile.FullName.Replace(templatedir, @"\");
                            string content = string.Empty;
                            using (StreamReader sr = new StreamReader(NextFile.FullName, Encoding.UTF8))
                            {
                                content = sr.ReadToEnd();
                            }


                            // Text is annotated with the category, pattern, page and status maps
                            // and written as UTF-8, replacing any existing file.
                            content = appMetaReplace(content, dicc, dicpatterns, dicpage, dicstatus);

                            // Subfolders found by the recursive search are recreated before
                            // writing.
                            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(tfname));
                            using (StreamWriter file = new StreamWriter(new FileStream(tfname, FileMode.Create, FileAccess.ReadWrite), Encoding.UTF8))
                            {
                                file.Write(content);
                            }

                        }
                    }

                    // js files get the same skip rule and annotation; a missing js folder yields
                    // an empty loop.
                    foreach (FileInfo NextFile in jsdir.Exists ? jsdir.GetFiles("*.*", SearchOption.AllDirectories) : new FileInfo[0])
                    {
                        if (!p.IsMatch(NextFile.Name))
                        {
                            var tfname = tardir + NextFile.FullName.Replace(templatedir, @"\");
                            string content = string.Empty;
                            using (StreamReader sr = new StreamReader(NextFile.FullName, Encoding.UTF8))
                            {
                                content = sr.ReadToEnd();
                            }


                            content = appMetaReplace(content, dicc, dicpatterns, dicpage, dicstatus);

                            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(tfname));
                            using (StreamWriter file = new StreamWriter(new FileStream(tfname, FileMode.Create, FileAccess.ReadWrite), Encoding.UTF8))
                            {
                                file.Write(content);
                            }
                        }
                    }

                    // The shared udc folder is copied byte for byte with overwrite, once for each
                    // category that has a Views folder.
                    foreach (FileInfo NextFile in udcdir.Exists ? udcdir.GetFiles("*.*", SearchOption.AllDirectories) : new FileInfo[0])
                    {
                        var tfname = tardir + NextFile.FullName.Replace(templatedir, @"\");
                        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(tfname));
                        NextFile.CopyTo(tfname, true);
                    }
                }
            }
            // Shown on the UI thread after all files are written.
            MessageBox.Show("完成");
        }
    }
}
