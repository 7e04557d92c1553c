/*
 * Hosts the application's main window. The constructor points the NAppUpdate manager at the
 * app-cast source, then Loading2 runs login, update, setup and cache work on a pool thread before
 * returning to the UI thread. If any cached credential is missing, the shared teminated flag sends
 * the user to the login window. Otherwise dataFinished builds the left-hand app, category and page
 * tree, and Bind renders the tile start page in the embedded browser. The applyUpdates flag set by
 * the update checks is read in OnClosed, which also saves the loaded template assemblies to
 * asm\config.json for InitAsm to read on the next start.
 */
using NAppUpdate.Framework;
using NAppUpdate.Framework.Common;
using NAppUpdate.Framework.Sources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Caching;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon.DTO;
using Newtonsoft.Json;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MahApps.Metro.Controls.MetroWindow, INotifyPropertyChanged
    {
        //version info:
        public string AppVersion { get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(); } }

        /// <summary>
        /// Set to true by either update-check callback once updates are found, or when the result
        /// arrives not completed. OnClosed reads it to decide whether to prepare and apply updates,
        /// and a successful apply seen in ShowUpdateWindow clears it.
        /// </summary>
        bool applyUpdates = false;
        /// <summary>
        /// Shared between loginCheck and the UI steps of Loading2 and LoadingMainWindow. loginCheck
        /// sets it when any cached credential is missing; when it is true, those UI steps open the
        /// login window and close this one.
        /// </summary>
        bool teminated = false;

        /// <summary>
        /// Cache holding the "company", "username" and "password" keys that loginCheck reads and
        /// menu_logout_Click removes.
        /// </summary>
        ICooCacheManager idCM;
        CooItemServiceFactory cisf;
        BusinessServiceFactory bsf;
        CooFileServiceFactory cfile;
        /// <summary>
        /// Category id of the last clicked mu_Click menu item.
        /// </summary>
        int cateId = 0;
        int companyId = 0;
        List<CooCategoryDTO> listCooCategories = null;
        /// <summary>
        /// Zip path for setupApp. btn_Click fills it from the button's Tag just before queuing
        /// setupApp, and loginCheck resets it to empty.
        /// </summary>
        string fname = string.Empty;

        public MainWindow()
        {
            InitializeComponent();

            // The window is its own DataContext so XAML bindings such as AppVersion resolve
            // against this class; OnPropertyChanged refreshes them.
            this.DataContext = this;
            UpdateManager UpdManager = UpdateManager.Instance;
            UpdManager.UpdateSource = PrepareUpdateSource();
            // Runs before any update check so a process restarted by ApplyUpdates can resume;
            // Loading2 then skips CheckForUpdates while the state is AfterRestart.
            UpdManager.ReinstateIfRestarted();
            idCM = new IsolatedCacheManager();
            cisf = new CooItemServiceFactory();
            bsf = new BusinessServiceFactory();
            cfile = new CooFileServiceFactory();
            teminated = false;
          MainWindowScriptingHelper mainWindowScriptingHelper = new MainWindowScriptingHelper(this);
          // Exposed as ObjectForScripting, so the start page's script function g reaches this
          // helper through window.external.G when a tile is clicked.
          mainBrowser.ObjectForScripting = mainWindowScriptingHelper;
            // Called last because its pool-thread work uses idCM and the service factories
            // assigned above.
            Loading2();
        }

        /// <summary>
        /// login or go to 
        /// </summary>
        /// <returns></returns>
        private bool  loginCheck()
        {
            // Returns true when the login window is needed. All three cache keys must be present
            // before companyId and AppClient.Credentials are filled from the cache; if any one is
            // missing, nothing is loaded. The result is also stored in the teminated field,
            // because the UI step of Loading2 runs later and reads the field rather than this
            // return value.
            bool terminated = false;
            string companyIdCacheDir = "company";
            string usernameCacheKey = "username";
            string passwordCacheKey = "password";
            fname = string.Empty;
            if (idCM.IsSet(companyIdCacheDir) && idCM.IsSet(usernameCacheKey) && idCM.IsSet(passwordCacheKey))
            {
                companyId = idCM.Get<int>(companyIdCacheDir);
                AppClient.Credentials.UserName = idCM.Get<string>(usernameCacheKey);
                AppClient.Credentials.Password = idCM.Get<string>(passwordCacheKey);
            }
            else
            {
                terminated = true;
                teminated = true;
                
            }

            return terminated;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private IUpdateSource PrepareUpdateSource()
        {
            // Because UpdateManager.Instance is a single shared instance, every update check in
            // this window uses this SimpleWebSource built on S.GetAppCast().
            var source = new SimpleWebSource(S.GetAppCast());
            return source;
        }

        /// <summary>
        /// Manual check behind menu_test_Click. Unlike CheckForUpdates, it calls CleanUp before
        /// starting and shows AppVersion in a message box when no updates are found.
        /// </summary>
        private void CheckForUpdatesClick()
        {
            UpdateManager UpdManager = UpdateManager.Instance;
            UpdManager.CleanUp();
            // The callback may run off the UI thread, so ShowUpdateWindow goes through
            // Dispatcher.Invoke unless the thread already has dispatcher access. If IsCompleted is
            // false, the zero-updates test is skipped and the update window is still shown.
            UpdManager.BeginCheckForUpdates(asyncResult =>
            {
                Action d =ShowUpdateWindow;
                if (asyncResult.IsCompleted)
                {
                    ((UpdateProcessAsyncResult)asyncResult).EndInvoke();
                    if (UpdManager.UpdatesAvailable == 0)
                    {
                        System.Windows.MessageBox.Show("已是最新版本.("+AppVersion+")");
                        UpdManager.CleanUp();
                        return;
                    }
                }
                applyUpdates = true;
                if (this.Dispatcher.CheckAccess())
                {
                    d();
                }
                else
                {
                    this.Dispatcher.Invoke(d);
                }

            }, null);
        }

        /// <summary>
        /// Silent check started by Loading2. When nothing is available it only cleans up, with no
        /// message; otherwise it sets applyUpdates and opens the update window on the UI thread.
        /// </summary>
        private void CheckForUpdates()
        {
            UpdateManager UpdManager = UpdateManager.Instance;
            UpdManager.BeginCheckForUpdates(asyncResult =>
            {
                Action d = ShowUpdateWindow;
                if (asyncResult.IsCompleted)
                {
                    ((UpdateProcessAsyncResult)asyncResult).EndInvoke();
                    if (UpdManager.UpdatesAvailable == 0)
                    {
                        UpdManager.CleanUp();
                        return;
                    }
                }
                applyUpdates = true;
                if (this.Dispatcher.CheckAccess())
                {
                    d();
                }
                else
                {
                    this.Dispatcher.Invoke(d);
                }

            }, null);
        }





        private void ShowUpdateWindow()
        {
            UpdateWindow f = new UpdateWindow();
            // After a successful apply, applyUpdates is cleared so OnClosed does not prepare the
            // updates again, and raising AppVersion makes the bindings reread the assembly
            // version.
            f.Closed += (sender, e) =>
            {
                if (UpdateManager.Instance.State == UpdateManager.UpdateProcessState.AppliedSuccessfully)
                {
                    applyUpdates = false;
                    OnPropertyChanged("AppVersion");
                }
            };
            f.Show();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // config.json lists the compiled templates that InitAsm reloads on the next start.
            if (GlobalAssemblies.Instance.asmList.Count > 0)
            {
                // Only the stored fields of each AssemblyItem are projected; the loaded Assembly
                // is left out and InitAsm rebuilds it with LoadFrom. The file is written only when
                // the list is non-empty, so an empty list leaves the previous config.json in
                // place.
                var asms = GlobalAssemblies.Instance.asmList.Select(x => new
                {
                    x.asmName,
                    x.asmDllPath,
                    x.asmPath,
                    x.categoryId,
                    x.pageId,
                    x.lastUpdateTime,
                    x.sysASMid
                });
                File.WriteAllText(S.BaseDirectory() + "asm\\config.json", JsonConvert.SerializeObject(asms), System.Text.Encoding.UTF8);
            }
            // ApplyUpdates(false) runs only after PrepareUpdates succeeds; if preparing throws,
            // the manager is cleaned up and the method returns.
            if (applyUpdates)
            {
                try
                {
                    //if the call was successful then another process will already have been started for the updates and we must shut down
                    UpdateManager.Instance.PrepareUpdates();
                }
                catch
                {
                    UpdateManager.Instance.CleanUp();
                    return;
                }

                UpdateManager.Instance.ApplyUpdates(false);
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the event to a local first means a handler removed between the null test and
            // the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion INotifyPropertyChanged Members


        private void mip_Click(object sender, RoutedEventArgs e)
        {
            // Tag is read through dynamic, so it must carry cateId and pageId members; a missing
            // member throws at run time.
            MenuItem mi = (MenuItem)sender;
            var cateId = ((dynamic)mi.Tag).cateId;
            var pageId = ((dynamic)mi.Tag).pageId;
            SelectWindow createW = new SelectWindow(Convert.ToInt32(cateId), new CooItemPatternDTO(), Convert.ToInt32(pageId), "");
            createW.Show();
        }

        private void mc_Click(object sender, RoutedEventArgs e)
        {

        }




        //方便动态加载
        private void dataReceive()
        {
            //load list first
            listCooCategories = CacheDataService.listCategory();
            // Runs on the Loading2 pool thread to load the category, page, auth, role and
            // current-user data into CacheDataService before dataFinished reads them on the UI
            // thread.
            var someaspxPages = CacheDataService.listCooPageDTOs();
            var list2 = CacheDataService.listCooPageAuthDTOs();
            //roles
            z.CurrentRoles();
            CacheDataService.GetCurrentAdmin();
            CacheDataService.GetCurrentUser();
            CacheDataService.GetCurrentXingming();
        }



        private Dictionary<int[,], bool> foo = new Dictionary<int[,], bool>();

        private void dataFinished()
        {

            // Clearing first lets the menu be rebuilt without stacking duplicate Expanders.
            this.leftMenu.Items.Clear();
            List<CooAppDTO> listApp = new List<CooAppDTO>();
            // If the app list cannot be loaded, the exception is logged, the session cleared and
            // the whole application shut down, instead of showing an empty menu.
            try
            {
                listApp = CacheDataService.listAppDTOs();
            }
            catch (Exception ex)
            {
                SysLog.LogTxt(ex.ToString());
                MessageBox.Show(S.G("serviceError"));
                CacheDataService.clearSession();
                Application.Current.Shutdown();
                return;
            }

            foreach (var app in listApp)
            {
                // Each app becomes an expanded Expander tagged with the app ID. Its content is a
                // StackPanel holding one TreeView per top-level category.
                Expander e = new Expander();
                e.Header = app.pName;
                e.Tag = app.ID;
                e.IsExpanded = true;

                leftMenu.Items.Add(e);

                StackPanel sp = new StackPanel();
                sp.Name = app.pName;

                // Top-level categories are those of this app whose parentId is null or zero,
                // sorted by cOrder.
                listCooCategories = CacheDataService.listCategory().Where(x => (x.parentId == null || x.parentId == 0) && x.appId == app.ID).OrderBy(y => y.cOrder).ToList();

                foreach (var cc in listCooCategories)
                {
                   
                    TreeView tv = new TreeView();
                    TreeViewItem tvi = new TreeViewItem();
                    tvi.Header = cc.categoryName;
                    Style styleBase = this.FindResource("base2Style") as Style;
                    tv.Style = styleBase;
                    tv.Items.Add(tvi);
                    // Every allowed page becomes a child item regardless of pageType. Its Tag is
                    // an anonymous cateId/pageId/pageType object that tvi_PreviewMouseDown reads
                    // back through dynamic.
                    var list = CacheDataService.allowPages(cc.ID).ToList();
                    foreach (var page in list)
                    {
                        var tvii2 = new TreeViewItem();

                        tvii2.Header = page.UIname;

                        tvii2.Tag = new { cateId = cc.ID, pageId = page.ID, pageType = page.pageType };
                        tvii2.PreviewMouseDown += new MouseButtonEventHandler(tvi_PreviewMouseDown);
                        tvi.Items.Add(tvii2);
                    }
                    // Child categories are matched on parentId alone, without the appId test used
                    // for top-level ones.
                    var listcat2 = CacheDataService.listCategory().Where(x => (x.parentId == cc.ID)).OrderBy(y => y.cOrder).ToList();
                    if (listcat2.Count > 0)
                    {
                        foreach (var cc2 in listcat2)
                        {
                            var tvii3 = new TreeViewItem();

                            tvii3.Header = cc2.categoryName;

                            // cnt counts only ListWindow pages, and a child category is attached
                            // only when cnt > 0. Example: two Create pages and one ListWindow page
                            // give cnt = 1, so the child shows with one entry.
                            int cnt = 0;
                            var list2 = CacheDataService.allowPages(cc2.ID).ToList();
                            List<int> procList = new List<int>();
                            foreach (var page2 in list2)
                            {
                                // 0 = 报表 ,1=克隆，5 =简单窗口,10=高级窗口,13 =统计，15=创建，99=复杂查询 20 事件 30 分组
                                if (page2.pageType == ConstValue.PageType.ListWindow)
                                {
                                    cnt++;
                                    var tvii4 = new TreeViewItem();

                                    tvii4.Header = page2.UIname;

                                    tvii4.Tag = new { cateId = cc2.ID, pageId = page2.ID, pageType = page2.pageType };
                                    tvii4.PreviewMouseDown += new MouseButtonEventHandler(tvi_PreviewMouseDown);
                                    tvii3.Items.Add(tvii4);

                                }
                            }
                            if (cnt > 0)
                            {
                                tvi.Items.Add(tvii3);
                            }


                        }
                    }
                    sp.Children.Add(tv);
                }
                e.Content = sp;

            }

            // Bind runs after the tree is built and calls InitAsm before rendering the start page.
            Bind();
            //root 附加
            var admin = CacheDataService.GetCurrentAdmin();
            var user = CacheDataService.GetCurrentUser();
            // The Mu_appName1–3 menus appear only when the admin record has a non-null sadmin
            // equal to the current user.
            if (admin.sadmin != null && admin.sadmin == user)
            {
                Mu_appName1.Visibility = Visibility.Visible;
                Mu_appName1.IsEnabled = true;
                Mu_appName2.Visibility = Visibility.Visible;
                Mu_appName2.IsEnabled = true;
                Mu_appName3.Visibility = Visibility.Visible;
                Mu_appName3.IsEnabled = true;
            }
            var res = CacheDataService.GetCurrentXingming();
            this.Title = "你好! " + res + " - " + admin.cname + " - " + S.G("preTitle") + " - " + AppVersion;
            menu_logout.Header = "退出登录 : " + res + " (_O)";
            int optionCount = CacheDataService.listCategory().Count;
            // With no categories at all, the second tab is selected instead of the first.
            if (optionCount == 0)
            {
                mainTab. SelectedIndex = 1;
            }
        }



        private void tvi_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            TreeViewItem tvi = (TreeViewItem)sender;
            // These Convert.ToInt32 calls on dynamic members require the Tag built in
            // dataFinished, with cateId, pageId and pageType present.
            int cateId = Convert.ToInt32(((dynamic)tvi.Tag).cateId);
            int pageId = Convert.ToInt32(((dynamic)tvi.Tag).pageId);
            int pageType = Convert.ToInt32(((dynamic)tvi.Tag).pageType);
            // Marking the preview event handled stops the TreeViewItem's own mouse-down
            // processing, such as selection, for this click.
            e.Handled = true;

            // Each known page type opens its own window, and any other pageType does nothing.
            // Activate is queued at ContextIdle so it runs after the click's input handling
            // finishes, bringing the new window in front of this one.
            switch (pageType)
            {
                case ConstValue.PageType.QuickCreate: //简单窗口
                    QuickIWindow qw = new QuickIWindow(cateId, pageId);
                    qw.Show();
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        qw.Activate();
                    }), System.Windows.Threading.DispatcherPriority.ContextIdle);
                    break;

                case ConstValue.PageType.Create:
                    CreateWindow cw = new CreateWindow(pageId, cateId, null);
                    cw.Show();
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        cw.Activate();
                    }), System.Windows.Threading.DispatcherPriority.ContextIdle);
                    break;

                case ConstValue.PageType.ComboCreate: //复杂查询
                    ComplexWnd ccw = new ComplexWnd(cateId, pageId, string.Empty, string.Empty);
                    ccw.Show();
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ccw.Activate();
                    }), System.Windows.Threading.DispatcherPriority.ContextIdle);
                    break;

                case ConstValue.PageType.Report:
                    ReportWnd rw2 = new ReportWnd(cateId, new CooViewJoinDTO(), pageId, string.Empty);
                    rw2.Show();
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        rw2.Activate();
                    }), System.Windows.Threading.DispatcherPriority.ContextIdle);
                    break;

                case ConstValue.PageType.ListWindow:
                    ListWnd rw = new ListWnd(cateId, new CooViewJoinDTO(), pageId, string.Empty, "");
                    rw.Show();
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        rw.Activate();
                    }), System.Windows.Threading.DispatcherPriority.ContextIdle);
                    break;
            }
        }




        private void Loading2()
        {
            // Service calls run on a thread-pool thread so the window stays responsive; the empty
            // BeginInvoke that opens the lambda queues no work.
            ThreadPool.QueueUserWorkItem(
            state =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
               {
               }));

                #region 主程序升级


                try
                {
                    UpdateManager UpdManager = UpdateManager.Instance;
                    //pass
                    bool terminated=loginCheck();
                    // When credentials are missing, every service step is skipped and the UI block
                    // below opens the login window instead.
                    if (!terminated)
                    {
                        //升级
                        if (UpdManager.State != UpdateManager.UpdateProcessState.AfterRestart)
                        {
                            // The state is AfterRestart right after a restart caused by
                            // ApplyUpdates, and no new check is started then.
                            CheckForUpdates();
                        }
                        // Order matters here. SetupCheck may install a template app through the
                        // services before the cache is started, and dataReceive loads the lists
                        // that dataFinished reads later.
                        SetupCheck();
                        z.checkCacheTime(cisf.Instance.startCache());
                        dataReceive();
                    }
                    

                    #endregion


                    
                }
                catch (Exception ex)
                {
                    // On any failure, the error is logged, the session cleared and the method
                    // returns before the UI block, so neither the login window nor the menus are
                    // built.
                    SysLog.LogTxt(ex.ToString());
                    MessageBox.Show(S.G("serviceError"));
                    CacheDataService.clearSession();
                    return;
                }

                #region ui更新

                // UI changes are queued back to the dispatcher because this lambda runs on the
                // pool thread.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    WhiteGif.Visibility = Visibility.Hidden;
                    setupInfo.Visibility = Visibility.Collapsed;
                    mainBrowser.Visibility = Visibility.Visible;

                    // Reads the field that loginCheck set on the pool thread.
                    if (teminated)
                    {
                        login loginW = new login();
                        loginW.Show();
                        this.Close();
                    }
                    else
                    {
                        dataFinished();
                    }
                }));

                #endregion

            });
        }

        private void LoadingMainWindow()
        {

            // DoWork only sleeps one second and queues the real work onto the dispatcher, so the
            // update check, login and cache loading run on the UI thread. RunWorkerCompleted is
            // raised once DoWork returns, and its handler reads teminated and calls dataFinished.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (o, ea) =>
            {
                // A worker thread. Do any work here that needs to happen on a background thread
                Thread.Sleep(1000);
                this.Dispatcher.BeginInvoke(new Action(() =>
                {

                    #region 主程序升级



                    try
                    {
                        UpdateManager UpdManager = UpdateManager.Instance;
                        // Unlike Loading2, this path starts the update check before loginCheck and
                        // ignores its return value; the teminated field decides instead.
                        if (UpdManager.State != UpdateManager.UpdateProcessState.AfterRestart)
                        {
                            CheckForUpdates();
                        }
                        DateTime t1 = DateTime.Now;
                        //pass
                        loginCheck();
                        DateTime tmp = DateTime.Now;
                        // The elapsed milliseconds of loginCheck, and later of the setup and cache
                        // steps, are logged as bare numbers.
                        string t = (tmp - t1).TotalMilliseconds.ToString();
                        SysLog.LogTxt(t);
                        if (!teminated)
                        {
                            SetupCheck();
                            z.checkCacheTime(cisf.Instance.startCache());
                            DateTime t2 = DateTime.Now;
                            t = (t2 - tmp).TotalMilliseconds.ToString();
                            SysLog.LogTxt(t);
                            dataReceive();
                        }


                    #endregion
                    }
                    catch (Exception ex)
                    {
                        SysLog.LogTxt(ex.ToString());
                        MessageBox.Show(S.G("serviceError"));
                        CacheDataService.clearSession();
                        // Application.Current is tested before Shutdown because it can be null.
                        if (Application.Current != null)
                        {
                            Application.Current.Shutdown();
                        }
                        return;
                    }
                }));
            };


            worker.RunWorkerCompleted += (o, ea) =>
            {
                // My Background thread has completed. Do any post work here.
                // This code will run on the main thread, so I can update UI elements here.
                //if has errors , show other window
                WhiteGif.Visibility = Visibility.Hidden;
                setupInfo.Visibility = Visibility.Collapsed;
                mainBrowser.Visibility = Visibility.Visible;
                if (teminated)
                {
                    login wd = new login();
                    wd.Show();
                    this.Close();
                }
                else { dataFinished(); }
            };

            //Remember to start the process
            worker.RunWorkerAsync();
        }




        private void setupApp()
        {
            // Does nothing when fname is empty or whitespace.
            if (!string.IsNullOrWhiteSpace(fname))
            {
                string appname = Path.GetDirectoryName(fname) + "\\";
                string searchFolder = S.BaseDirectory() + "template" + "\\"; 
                // Each file entry is written under the template folder, and entries for which
                // EntryPath returns null are skipped. Missing directories are created, and
                // existing files are overwritten through FileMode.Create.
                using (var file = ZipArchive.OpenOnFile(fname, FileMode.Open, FileAccess.Read, FileShare.Read, false))
                {
                    foreach (var zfile in file.Files)
                    {
                        if (!zfile.FolderFlag)
                        {
                            string fileWithPath = EntryPath(searchFolder, zfile.Name);
                            if (fileWithPath == null)
                            {
                                continue;
                            }
                            string DirectoryName = System.IO.Path.GetDirectoryName(fileWithPath);
                            if (!Directory.Exists(DirectoryName))
                            {
                                Directory.CreateDirectory(DirectoryName);
                            }
                            using (var outStream = new System.IO.FileStream(fileWithPath, System.IO.FileMode.Create))

                            {
                                zfile.GetStream(FileMode.Open, FileAccess.Read).CopyTo(outStream);
                            }
                        }
                    }
                }


                // The .zip suffix is removed case-insensitively, so "C:\apps\Shop.ZIP" becomes
                // "C:\apps\Shop", and ImportApp receives that path without the extension.
                fname=Regex.Replace(fname, @"\.zip$", "", RegexOptions.IgnoreCase);
                //安装 app
                var appService = new BusinessServiceFactory();
                var appimport = new List<KeyValuePair<string, int>>();
                
                List<CooViewJoinStr> listJoins = new List<CooViewJoinStr>();
                List<CooPageExportDTO> listPageitems = new List<CooPageExportDTO>();
                var x = new AsyncWorker();
                // The three lists are passed by ref for ImportApp to fill; this method only shows
                // a message afterwards.
                x.ImportApp(fname,ref appimport,ref listJoins,ref listPageitems);
                MessageBox.Show("已导入");
            }
        }

        /// <summary>
        /// Resolves entryName against baseFolder and returns the full path only if it still starts
        /// with the base root, compared ignoring case; otherwise it returns null. The trailing
        /// separator keeps a sibling such as "template2" from matching "template". Example: base
        /// "C:\app\template\" with entry "..\asm\x.dll" resolves to "C:\app\asm\x.dll", which
        /// yields null.
        /// </summary>
        private static string EntryPath(string baseFolder, string entryName)
        {
            string root = Path.GetFullPath(baseFolder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(root + entryName);
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return full;
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            var btn = (Button)sender;
            // Tag must hold the zip path. setupApp then runs on the UI thread after RunAsync's 300
            // ms delay.
            fname = btn.Tag.ToString();
            RunAsync(setupApp);

        }

        /// <summary>
        /// Depth-first search of the visual tree. Each child is tested, and if it is not a T its
        /// subtree is searched before the next sibling. The first match in that order is returned,
        /// or null when none exists.
        /// </summary>
        public static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            T child = default(T);

            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        private void SetupCheck() {
            // Installs the template app named by setupUrl in startup.xml; an empty setting ends
            // the method before any folder or service work.
            var config = new Settings (S.BaseDirectory(), "startup.xml");
            string setupurl = config.Get("setupUrl", "");
            if (setupurl == "")
            {
                return;
            }
            string searchFolder = S.BaseDirectory() + "template"  + "\\";
            string searchFolder2 = S.BaseDirectory() + "asm" + "\\";
            string searchFolder3 = S.BaseDirectory() + "available" + "\\";
            if (!Directory.Exists(searchFolder2))
            {
                Directory.CreateDirectory(searchFolder2);
            }
            if (!Directory.Exists(searchFolder3))
            {
                Directory.CreateDirectory(searchFolder3);
            }
            //用户验证

            var cc= CacheDataService.GetCurrentAdmin();
            // The install continues only when sadmin and the current user are both null, or sadmin
            // equals the current user; every other account returns silently.
            if ((cc.sadmin == null && CacheDataService.GetCurrentUser() != null) || (cc.sadmin!=null && cc.sadmin!=CacheDataService.GetCurrentUser())){
                return ;
            }
            //3app 验证
            List<CooAppDTO> list = bsf.Instance.listApps(String.Empty);
            // The app name is the last path segment before ".zip", URL-unescaped, so a setupUrl
            // ending in "My%20App.zip" gives "My App". If an existing app has that name, compared
            // case-insensitively, nothing is installed, so later starts skip the download.
            string appname = Uri.UnescapeDataString(Regex.Match(setupurl, @"[^\/\\]+(?=\.zip$)").Value);
            if (list.Any(a => a.pName.ToLower() == appname.ToLower()))
            {
                return;
            }
            
            // This local fname hides the field used by setupApp. The download is saved in the
            // template folder under the URL's last segment, kept still escaped.
            string fname = searchFolder + Regex.Match(setupurl, @"[^\/\\]+$").Value;
            try
            {
                // Any exception while fetching or writing shows a message and returns before
                // extraction.
                Stream dllStream = cfile.Instance.GetFile(setupurl);

                using (var outStream = new System.IO.FileStream(fname, System.IO.FileMode.Create))
                {
                    dllStream.CopyTo(outStream);
                }
            }
            catch (Exception) {
                MessageBox.Show("远程文件未找到或已移除,对应的app没有被安装。"); return;
            }

            // Extraction and import follow the same steps as setupApp, using EntryPath to skip
            // entries that resolve outside the template folder.
            using (var file = ZipArchive.OpenOnFile(fname, FileMode.Open, FileAccess.Read, FileShare.Read, false))
            {
                foreach (var zfile in file.Files)
                {
                    if (!zfile.FolderFlag)
                    {
                        string fileWithPath = EntryPath(searchFolder, zfile.Name);
                        if (fileWithPath == null)
                        {
                            continue;
                        }
                        string DirectoryName= System.IO.Path.GetDirectoryName(fileWithPath);
                        if (!Directory.Exists(DirectoryName))
                        {
                            Directory.CreateDirectory(DirectoryName);
                        }
                        using (var outStream = new System.IO.FileStream(fileWithPath, System.IO.FileMode.Create))

                        {
                            zfile.GetStream(FileMode.Open, FileAccess.Read).CopyTo(outStream);
                        }
                    }
                }
            }
           
            fname=Regex.Replace(fname, @"\.zip$", "", RegexOptions.IgnoreCase);
            //安装 app

            var appimport = new List<KeyValuePair<string, int>>();

            List<CooViewJoinStr> listJoins = new List<CooViewJoinStr>();
            List<CooPageExportDTO> listPageitems = new List<CooPageExportDTO>();
            var x = new AsyncWorker();
            x.ImportApp(fname, ref appimport, ref listJoins, ref listPageitems);
            MessageBox.Show("已完成安装,可正常使用.");
        }

        private void mu_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            // Tag must convert to an int category id, which is kept in cateId. Only pageType 1
            // pages whose pageName ends with "_Create" qualify, and the first one opens; with no
            // match, no window opens.
            cateId = Convert.ToInt32(mi.Tag);
            var pages = CacheDataService.listCooPageDTOs(cateId).Where(x => x.pageType == 1).ToList();
           pages = pages.Where(x => x.pageName.EndsWith("_Create")).ToList();
            if (pages.Count > 0)
            {
                CreateWindow cw = new CreateWindow(pages[0].ID, cateId, null);
                cw.Show();
            }
        }

        /// <summary>
        /// 绝对path
        /// </summary>
        protected void InitAsm()
        {
           // Returns at once when assemblies are already loaded, so the checks below run only
           // while the global list is empty.
           if( GlobalAssemblies.Instance.asmList.Count>0){
               return ;
           }
            string appPath = S.BaseDirectory() + "asm\\";
            if (!Directory.Exists(appPath))
            {
                Directory.CreateDirectory(appPath);
            }
            // A missing config.json is created empty, and nothing else runs, including the dll
            // cleanup below.
            if (!File.Exists(appPath + "config.json"))
            {
                using (System.IO.StreamWriter file = new System.IO.StreamWriter(appPath + "config.json", false, System.Text.Encoding.UTF8))
                {
                    file.Write("");
                }
            }
            else
            {
                string json = String.Empty;
                using (System.IO.StreamReader file = new System.IO.StreamReader(appPath + "config.json", System.Text.Encoding.UTF8))
                {
                    json = file.ReadToEnd();
                }
                List<AssemblyItem> asmList = new List<AssemblyItem>();
                if (!string.IsNullOrEmpty(json))
                {
                    // The JSON is deserialized twice: asmList keeps every entry for the cleanup
                    // pass, while the global list is pruned.
                    asmList = JsonConvert.DeserializeObject<List<AssemblyItem>>(json);
                    var removeFiles = new List<string>();
                    GlobalAssemblies.Instance.asmList = (List<AssemblyItem>)JsonConvert.DeserializeObject<List<AssemblyItem>>(json);
                    foreach (var item in GlobalAssemblies.Instance.asmList)
                    {
                        //文件存在
                        if (File.Exists(item.asmDllPath) && File.GetLastWriteTime(item.asmPath) <= item.lastUpdateTime)
                        {
                            item.asm = System.Reflection.Assembly.LoadFrom(item.asmDllPath);
                        }
                        else
                        {
                            if (File.Exists(item.asmDllPath))
                            {
                                //需要更新
                                try { File.Delete(item.asmDllPath); }
                                catch (Exception )
                                {
                                }
                            }
                            removeFiles.Add(item.asmDllPath);
                        }
                    }
                    GlobalAssemblies.Instance.asmList.RemoveAll(x => removeFiles.Contains(x.asmDllPath));
                }

                // Any dll in the asm folder that no asmList entry names, compared
                // case-insensitively, is deleted. When config.json is empty, asmList is empty and
                // every dll there is removed.
                string[] symbolFiles = Directory.GetFiles(S.BaseDirectory() + "asm" + "\\", "*.dll");
                foreach (var item in symbolFiles)
                {
                    if (!asmList.Any(x => x.asmDllPath.ToLower() == item.ToLower()))
                    {
                        File.Delete(item);
                    }

                }
            }

        }

        protected void Bind()
        {
            //设置asm文件
            InitAsm();

                 //init index
                string indexContent = @"<!DOCTYPE HTML PUBLIC ""-//W3C//DTD HTML 4.0 Transitional//EN"" >
                                <meta http-equiv=""Content-Type"" content=""text/html; charset=utf-8"" /><html><head>
                                 <script type=""text/javascript"" >
                                   function g(pageId,name)
	                                {
                                          window.external.G(pageId,name);
	                                }
                                 </script>
                        </head><body><h1>hello,world</h1><ul></ul></body></html>";
                string liHtml = string.Empty;
                // A template\index.htm under the current working directory, rather than
                // S.BaseDirectory(), replaces the built-in page.
                if (File.Exists(Directory.GetCurrentDirectory() + "\\template\\index.htm"))
                {
                    using (
                        StreamReader streamReader = new StreamReader(Directory.GetCurrentDirectory() + "\\template\\index.htm", System.Text.Encoding.UTF8))
                    {
                        indexContent = streamReader.ReadToEnd();
                    }
                }
                int w = 0;
                int h = 0;
                List<CooNavigateTagDTO> list = GlobalNavigate.Instance.navList.Where(x => !x.disabled != false).ToList();

                // The 750 by 560 area is split into the w by h grid from GetWH. For example, 7
                // items give w = 3 and h = 3, so each tile is 250 px wide and 186 px high after
                // integer division.
                GetWH(list.Count, out w, out h);
                int wd = Convert.ToInt32(750 / w);
                int hd = Convert.ToInt32(560 / h);
                // Each tile gets an rgb colour whose components come from Next(0, 255), i.e. 0 to
                // 254, using this seeded Random.
                Random random = new Random(S.GetRandomSeed());
                int i = 0;
                int j = 0;
                foreach (var item in list)
                {
                    string style = "line-height:" + hd + "px;height:" + hd + "px;width:" + (wd) + "px;left:" + (i * wd) + "px;top:" + (j * hd) + "px; background-color: rgb(" + random.Next(0, 255) + ", " + random.Next(0, 255) + ", " + random.Next(0, 255) + ");";

                    // A tile click calls the page's g function with pageId and the navigateName
                    // after S.JsText and HTML encoding.
                    liHtml = liHtml + "<a href=\"javascript:void(0);\"   style=\"" + style + "\" onclick=\"g('" + item.pageId + "','" + System.Net.WebUtility.HtmlEncode(S.JsText(item.navigateName)) + "')\">" + System.Net.WebUtility.HtmlEncode(item.navigateName) + "</a>";
                    // i steps through the columns modulo w, and when it wraps to 0 the row j
                    // advances modulo h. With 7 items on a 3x3 grid, tiles fill rows 0 and 1 and
                    // cell (0,2), leaving i = 1 and j = 2.
                    i += 1;
                    i = i % w;
                    if (i % w == 0)
                    {
                        j = j + 1;
                        j = j % h;
                    }
                }
                // Empty tiles pad a partly filled last row. In the example they take (1,2) and
                // (2,2); i then reaches 3 and the loop stops. A full last row leaves i at 0, so no
                // padding is added.
                while (i < w && j < h && i != 0)
                {
                    string style =  "line-height:" + hd + "px;height:" + hd + "px;width:" + (wd) + "px;left:" + (i * wd) + "px;top:" + (j * hd) + "px; background-color: rgb(" + random.Next(0, 255) + ", " + random.Next(0, 255) + ", " + random.Next(0, 255) + ");";
                    liHtml = liHtml + "<a href=\"javascript:void(0);\"   style=\"" + style + "\" a></a>";
                    i += 1;
                    if (i % w == 0)
                    {
                        j = j + 1;
                    }
                }

                // Tiles replace everything from the first to the last "<!--li-->" marker, so the
                // built-in page, which has no markers, shows none.
                indexContent = Regex.Replace(indexContent, @"<!--li-->[\s\S]+<!--li-->", liHtml);
                mainBrowser.Dispatcher.BeginInvoke(new Action(() =>
                {
                    mainBrowser.NavigateToString(indexContent);
                }));
            
        }
        /// <summary>
        /// Adds count % 6 to count, then sets w to floor(sqrt(cur * 1.5)) and h to cur / w rounded
        /// up, leaving a few spare cells. Example: count 7 gives cur 8, w = floor(sqrt(12)) = 3 and
        /// h = 2 + 1 = 3. Zero items give 1x1, which keeps Bind's divisions nonzero.
        /// </summary>
        void  GetWH(int count,out int w,out int h)
        {
            if (count == 0)
            {
                w = 1; h = 1; return;
            }
            int xiao = count % 6;
            int cur = xiao + count;
            w = 0; h = 0;
            w = Convert.ToInt32(Math.Floor(Math.Sqrt(cur * 3.0 / 2.0)));
            h =Convert.ToInt32( cur/w)+ (cur % w == 0 ? 0 : 1);
        }


        /// <summary>
        /// Builds a bold style whose size comes from cFont and whose colour is '#' followed by
        /// three random numbers from 0 to 254 joined together.
        /// </summary>
        private string cStyle(int? clicks)
        {
            Random random = new Random(S.GetRandomSeed());
            return "font-weight:1000;font-size:" + cFont(clicks) + "pt;color:#" + random.Next(0, 255) + random.Next(0, 255) + random.Next(0, 255);
        }

        /// <summary>
        /// res counts navigation entries whose times (null read as 0) are strictly below clicks
        /// (null read as 0); res = 0 gives 18. Otherwise the size is res / (count / 6) * 6 + 14,
        /// rounded and raised to at least 18. Example: 12 entries with res 6 give 6 / 2 * 6 + 14 =
        /// 32, while res 1 gives 17, which becomes 18.
        /// </summary>
        private int cFont(int? clicks)
        {
            clicks = clicks??0;
            int fainnlFont = 18;
            List<int> times = new List<int>();
            GlobalNavigate.Instance.navList.ForEach(x => times.Add(x.times??0));
            times = times.OrderBy(x => x).ToList();
            int res = 0;
            for (int i = 0; i < times.Count; i++)
            {
                if (!(clicks > times[i]))
                {
                    break;
                }
                else
                {
                    res++;
                }
            }
            if (res == 0)
            {
                return 18;
            }

            decimal tmp = ((decimal)(res))/((decimal)times.Count/6) * 6+14;
            fainnlFont = (int)Math.Round(tmp);
            if (fainnlFont < 18) { fainnlFont = 18; }
            return fainnlFont;
            
        }

        #region heads

        private void menu_reg_Click(object sender, RoutedEventArgs e)
        {
            login wd = new login();
            wd.Show();
        }

        private void menu_users_Click(object sender, RoutedEventArgs e)
        {
            /***************直接添加人员     *****************/
            Users sc = new Users();


            sc.Show();
        }

        private void menu_logout_Click(object sender, RoutedEventArgs e)
        {
            string companyIdCacheDir = "company";
            string usernameCacheKey = "username";
            string passwordCacheKey = "password";
            // Removing the three keys makes loginCheck return true on the next start. The login
            // window opens first, then the window named "MainW" is found and closed.
            idCM.Remove(companyIdCacheDir);
            idCM.Remove(usernameCacheKey);
            idCM.Remove(passwordCacheKey);
            login loginw = new login();
            loginw.Show();
            Window win = Application.Current.Windows.OfType<Window>().SingleOrDefault(w=>w.Name=="MainW");
            win.Close();
        }

        private void menu_roles_Click(object sender, RoutedEventArgs e)
        {
            RolesSetting rolew = new RolesSetting();
            rolew.Show();
        }

        private void menu_BS_Click(object sender, RoutedEventArgs e)
        {
            CooApp wd = new CooApp();
            wd.Show();
        }

        private void menu_CA_Click(object sender, RoutedEventArgs e)
        {
            BSSetting wd = new BSSetting();
            wd.Show();
        }

        private void menu_pattern_Click(object sender, RoutedEventArgs e)
        {
            MainPattern wd = new MainPattern();
            wd.Show();
        }

        private void menu_userauth_Click(object sender, RoutedEventArgs e)
        {
            ListAuth wd = new ListAuth();
            wd.Show();
        }

        private void menu_columnauth_Click(object sender, RoutedEventArgs e)
        {
            ColumnAuth wd = new ColumnAuth();
            wd.Show();
        }

        private void menu_page_Click(object sender, RoutedEventArgs e)
        {
            PageWindow wd = new PageWindow();
            wd.Show();
        }

        private void menu_pageElement_Click(object sender, RoutedEventArgs e)
        {
            PageElementWindow wd = new PageElementWindow();
            wd.Show();
        }

        private void menu_pageEvent_Click(object sender, RoutedEventArgs e)
        {
            PageEvent wd = new PageEvent();
            wd.Show();
        }


        private void menu_position_Click(object sender, RoutedEventArgs e)
        {

        }

        private void menu_view_Click(object sender, RoutedEventArgs e)
        {
            ViewWindow wd = new ViewWindow();
            wd.Show();
        }

        private void menu_viewitem_Click(object sender, RoutedEventArgs e)
        {
            ViewItemWindow wd = new ViewItemWindow();
            wd.Show();
        }

        private void menu_reload_Click(object sender, RoutedEventArgs e)
        {
            // Reruns the cache start step that Loading2 performs during startup.
            z.checkCacheTime(cisf.Instance.startCache());
        }

        private void menu_status_Click(object sender, RoutedEventArgs e)
        {
            WorkFlowWindow wd = new WorkFlowWindow();
            wd.Show();
        }

        private void menu_statusData_Click(object sender, RoutedEventArgs e)
        {
            StatusWindow wd = new StatusWindow();
            wd.Show();
        }

        private void menu_tagAuth_Click(object sender, RoutedEventArgs e)
        {
            TagAuth wd = new TagAuth();
            wd.Show();
        }

        private void menu_userRole_Click(object sender, RoutedEventArgs e)
        {
            TagAuthUserRole wd = new TagAuthUserRole();
            wd.Show();
        }
        //私人应用
        private void menuItem_user_Click(object sender, RoutedEventArgs e)
        {
            QuickLinkWindow qlw = new QuickLinkWindow();
            qlw.Show();
        }

        /// <summary>
        /// Joins with commas, in list order, the names of the cached tags whose ID matches an
        /// entry's tagAuthId; entries with no match drop out of the join. Example: matches A and B
        /// build ",A,B", and removing the first character gives "A,B"; with no matches the result
        /// is "".
        /// </summary>
        private string TagStrs(List<CooTagAuthListDTO> list)
        {
            string res = string.Empty;
            var tags = CacheDataService.listTagAuth();
            var query = from p in list
                        join ta in tags on p.tagAuthId equals ta.ID
                        select new
                        {
                            tagName = ta.tagName
                        };
            foreach (var item in query)
            {
                res = res + "," + item.tagName;

            }
            if (res.Length > 1)
            {
                res = res.Substring(1);
            }
            return res;
        }

        /// <summary>
        /// The worker thread only waits 300 ms, then queues function on the dispatcher, so function
        /// itself runs on the UI thread and may touch controls. The completed handler does nothing.
        /// </summary>
        protected void RunAsync(Action function)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.RunWorkerCompleted += (sender, e) =>
            {
            };

            worker.DoWork += (sender, e) =>
            {
                // A worker thread. Do any work here that needs to happen on a background thread
                // Do not touch any UI elements on this thread.
                Thread.Sleep(300);
                // This code will run on the main thread, so I can update UI elements here.
                Dispatcher.BeginInvoke(new Action(() =>
                {

                    #region 主程序升级



                    function();


                    #endregion
                }));
            };

            //Remember to start the process
            worker.RunWorkerAsync();
        }

        #endregion

        private void mainTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int tabindex = mainTab.SelectedIndex;
            switch (tabindex)
            {
                case 0:
                    break;
                default:
                    break;

            }
        }

        private void TabItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            int tabindex = mainTab.SelectedIndex;
            if (tabindex == 0)
            {
                return;
            }
            var tmp = this.cateId;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Shuts down the whole application, closing every open window.
            Application.Current.Shutdown();
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
        }

        private void menu_connection_Click(object sender, RoutedEventArgs e)
        {
            ViewJoins pagejoins = new ViewJoins();
            pagejoins.Show();
        }

        private void menu_appImport_Click(object sender, RoutedEventArgs e)
        {
            AppImport wd = new AppImport();
            wd.Show();
        }

        private void menu_help_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("官方网址http://www.vendor.example ,技术支持QQ群 100000000");
        }

        private void clearCache_Click(object sender, RoutedEventArgs e)
        {
            // Flush empties the cache, including the saved credentials, so the next start goes to
            // the login window.
            idCM.Flush();
            MessageBox.Show("已清空缓存，请重起系统");
            Application.Current.Shutdown();
        }

        private void menu_psd_Click(object sender, RoutedEventArgs e)
        {
            ChangePsd wd = new ChangePsd();
            wd.Show();
        }

        private void menu_test_Click(object sender, RoutedEventArgs e)
        {
            // Reports the current version when already up to date, unlike the silent startup
            // check.
            CheckForUpdatesClick();
        }


        private void department_Click(object sender, RoutedEventArgs e)
        {
            DepartmentWindow wd = new DepartmentWindow();
            wd.Show();
        }

        private void menu_message_Click(object sender, RoutedEventArgs e)
        {
            /***************添加留言版     *****************/

            LogPage sc= new LogPage();

            sc.Show();
        }
    }
}
