using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfClient.ClientCore.Caching;
using RazorHosting;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MahApps.Metro.Controls;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;


namespace CyvaVel.WcfClient
{
    /// <summary>
    /// LogPage.xaml 的交互逻辑
    /// </summary>
    public partial class LogPage : MetroWindow, IDisposable
    {
        public LogPage()
        {
            // The category list is cached once for the lifetime of the window.
            listCooCategories = CacheDataService.listCategory();

            idCM = new IsolatedCacheManager();
            bsf = new BusinessServiceFactory();
            cisf = new CooItemServiceFactory();
            cfilef = new CooFileServiceFactory();
            pageNumber = 0;
            listLogSearchConditions = new List<LogSearchCondition>();

            InitializeComponent();
            LogPageScriptingHelper pageScriptHelper = new LogPageScriptingHelper(this);
            // The scripting helper is attached before the first NavigateToString so that page
            // script can call back into this window.
            mainBrowser.ObjectForScripting = pageScriptHelper;
            
            logLoadingMainWindow();
        }

        /// <summary>
        /// Joins the message's tag links to the cached tag list and returns their names joined by
        /// commas. Links with no cached tag are dropped, and an empty list gives an empty string.
        /// </summary>
        string TagStrs(List<CooTagAuthListDTO> list)
        {
            string tagStr = string.Empty;
            List<CooTagAuthDTO> listTag = CacheDataService.listTagAuth();
            var query = from tag in list
                        join tagAuth in listTag on tag.tagAuthId equals tagAuth.ID
                        select new
                        {
                            tagName = tagAuth.tagName
                        };

            foreach (var temp in query)
            {
                tagStr += "," + temp.tagName;
            }
            // Removes the leading comma, so ",a,b" becomes "a,b".
            if (tagStr.Length > 1)
            {
                tagStr = tagStr.Substring(1);
            }
            return tagStr;
        }

        /// <summary>
        /// Returns s unchanged when it fits within l characters. Otherwise it returns the first l
        /// characters followed by "...".
        /// </summary>
        string lenTrim(string s, int l)
        {
            if (s.Length <= l)
            {
                return s;
            }
            else
            {
                return s.Substring(0, l) + "...";
            }
        }

        public LogContext logContext = new LogContext();
        void logDataPrepare()
        {

            // ip is created only here, so logDataChange depends on this having run first.
            ip = new IcustomPage();
            List<LogSearchCondition> lsc = new List<LogSearchCondition>();

            
            logContext = new LogContext();

            logContext.statisticStr = "";
            logContext.cateId = cateId;
            logContext.source = new Dictionary<string, List<ComboBoxPairs>>();
            logContext.lsc = lsc;


            var listUser = CacheDataService.listCusers();


            List<ComboBoxPairs> users = new List<ComboBoxPairs>();
            // The placeholder value is Guid.Empty for users and "0" for categories and tags, so an
            // unselected filter can be recognised on the service side.
            users.Add(new ComboBoxPairs("请选择", Guid.Empty.ToString()));
            users.AddRange(from d in listUser
                         select new ComboBoxPairs(d.XingMing, d.UserId.ToString())
                        );

            logContext.source.Add("mUser", users);


            List<ComboBoxPairs> categorys = new List<ComboBoxPairs>();
            categorys.Add(new ComboBoxPairs("请选择", "0"));
            categorys.AddRange(from c in listCooCategories
                           select new ComboBoxPairs(c.categoryName, c.ID.ToString())
            );

            logContext.source.Add("mCategory", categorys);


            List<ComboBoxPairs> tags = new List<ComboBoxPairs>();
            tags.Add(new ComboBoxPairs("请选择", "0"));
            tags.AddRange(from c in CacheDataService.listTagAuth()
                               select new ComboBoxPairs(c.tagName,c.ID.ToString())
            );

            logContext.source.Add("tagAuth", tags);

            int pageNumber = 1;
            int pageSize = 20;

            // The first load always requests page 1 with no conditions. This local pageNumber
            // shadows the field, which keeps the value set in the constructor.
            var list = cisf.Instance.ListCooMessage(lsc, cateId, pageNumber, pageSize);

            var mems = (from c in list.listItems
                        select new CooMessageViewDTO
                        {
                            categoryName = CacheDataService.CategoryName(c.categoryId),
                            ID = c.ID,
                            mContent = "(" + c.mCount + ")" + lenTrim(Regex.Replace(c.mContent, "<[^>]*?>", ""), 100),
                            creator = CacheDataService.UserName(c.creator),
                            replyUser = CacheDataService.UserName(c.replyUser),
                            createTime = c.createTime,
                            updateTime = c.updateTime,
                            itemId = c.itemId,
                            tag =  TagStrs(c.tagAuthList),
                            BooleanPropertyOnObjectBoundToRow = c.isRead,
                            mCount = c.mCount,
                            BoolNeedFeedBack = c.needFeedBack == null ? null : (int?)c.needFeedBack,
                            FileBack = c.status == null || c.status <= 0 ? S.G("yiGuiDang") : S.G("guiDang")
                            
                        }
                                 ).ToList();

            List<object> listDownload = new List<object>();

            foreach (var mem in mems)
            {


                listDownload.Add(mem);

            }

            logContext.C = listDownload;
            ip.PageNumber = pageNumber;
            ip.PageSize = pageSize;
            ip.StatisticsSTR = logContext.statisticStr;
            ip.totalCount = list.itemCount;
            // Ceiling division. For example, 45 items at 20 per page gives 3 pages, and 40 items
            // gives 2.
            ip.TotalPages = (list.itemCount) % pageSize == 0 ? list.itemCount / pageSize : (list.itemCount) / pageSize + 1;

            logContext.pageStr = CustomPager.cpager(ip, "", "");
            logContext.totalCount = list.itemCount;
            logContext.feedbackCount = list.feedbackCount;
            logContext.unreadCount = list.unreadCount;

        }

        /// <summary>
        /// While no category is selected (cateId 0), a category chosen in the search conditions
        /// sets cateId. Once it is non-zero it is no longer overwritten by later searches.
        /// </summary>
        void logDataChange()
        {
            if (cateId == 0)
            {
                if (listLogSearchConditions.Any(x => x.pname == "mCategory"))
                {
                    cateId = Convert.ToInt32(listLogSearchConditions.Find(x => x.pname == "mCategory").val1);
                }
            }


            logContext.statisticStr = "";
            logContext.cateId = cateId;
            logContext.lsc = listLogSearchConditions;

            // The current page number is captured once so that the pager receives the same value
            // that was sent to the service.
            var pn = pageNumber;
            int pageSize = 20;

            var list = cisf.Instance.ListCooMessage(listLogSearchConditions, cateId, pageNumber, pageSize);

            var mems = (from c in list.listItems
                        select new CooMessageViewDTO
                        {
                            categoryName = CacheDataService.CategoryName(c.categoryId),
                            ID = c.ID,
                            mContent = "(" + c.mCount + ")" + lenTrim(Regex.Replace(c.mContent, "<[^>]*?>", ""), 100),
                            creator = CacheDataService.UserName(c.creator),
                            replyUser = CacheDataService.UserName(c.replyUser),
                            createTime = c.createTime,
                            updateTime = c.updateTime,
                            itemId = c.itemId,
                            tag = TagStrs(c.tagAuthList),
                            BooleanPropertyOnObjectBoundToRow = c.isRead,
                            mCount = c.mCount,
                            BoolNeedFeedBack = c.needFeedBack == null ? null : (int?)c.needFeedBack,
                            FileBack = c.status == null || c.status <= 0 ? S.G("yiGuiDang") : S.G("guiDang")

                        }
                         ).ToList();

            List<object> listDownload = new List<object>();



            foreach (var mem in mems)
            {
                listDownload.Add(mem);
            }

            logContext.C = listDownload;
            ip.PageNumber = pn;
            ip.PageSize = pageSize;
            ip.StatisticsSTR = logContext.statisticStr;
            ip.totalCount = list.itemCount;
            ip.TotalPages = (list.itemCount) % pageSize == 0 ? list.itemCount / pageSize : (list.itemCount) / pageSize + 1;


            logContext.pageStr = CustomPager.cpager(ip, "", "");
            logContext.totalCount = list.itemCount;
            logContext.feedbackCount = list.feedbackCount;
            logContext.unreadCount = list.unreadCount;
        }

        public void logPageSearch()
        {
            logDataChange();

            logRenderHtml();
        }


        System.Reflection.Assembly logAsb;

        #region Header
        RazorEngine<RazorTemplateBase> Host { get; set; }

        /// <summary>
        /// Initialize the Razor Engine Hosting environment
        /// </summary>
        /// <returns></returns>
        private RazorEngine<RazorTemplateBase> CreateHost()
        {

            // The Razor host is created once and reused for later compilations.
            if (Host != null)
                return Host;

            Host = RazorEngineFactory<RazorTemplateBase>.CreateRazorHostInAppDomain();


            if (Host == null)
            {
                MessageBox.Show("Unable to load Razor Template Host");
                return null;
            }


            return Host;
        }
        #endregion

        string path;
        public int cateId;
        public List<LogSearchCondition> listLogSearchConditions;
        string assemblyId;
        IcustomPage ip;
        public int pageNumber;
        List<CooCategoryDTO> listCooCategories;
        public int pageId;
        ICooCacheManager idCM;
        BusinessServiceFactory bsf;
        CooItemServiceFactory cisf;
        CooFileServiceFactory cfilef;

        void logCreateAssembly()
        {
            Host = CreateHost();

            if (Host == null)
            {
                return;
            }

            // Host is configured only after the null check above, so a failed CreateHost
            // returns instead of throwing.
            Host.Configuration.CompileToMemory = false;
            Host.Configuration.TempAssemblyPath = S.BaseDirectory() + @"asm\";

            path = S.BaseDirectory()+@"template\Views\CooTemplate\List_main_message.cshtml";
            string Path = path;
            string tstr = string.Empty;

            using (StreamReader sr = new StreamReader(path, Encoding.UTF8))
            {
                tstr = sr.ReadToEnd();
            }


            string stmp = S.BaseDirectory();
            stmp = Regex.Replace(stmp, @"\\+", @"/");
            string cssPrefix = string.Empty;
            cssPrefix = @"file:///" + stmp + "template/";
            stmp = " <base href=\"file:///" + stmp + @"template/""" + " />";

            // The nav block is stripped from the template, presumably because the embedded browser
            // does not use that navigation.
            tstr = Regex.Replace(tstr, @"<div\s+class=""nav""\s*?>[\s\S]*?<\/div>", "", RegexOptions.IgnoreCase);
            stmp = string.Empty;

            tstr = Regex.Replace(tstr, @"css/[-_a-z\.0-9/\\]+\.css", new MatchEvaluator((match) =>
            {
                return cssPrefix + match.Value;
            }), RegexOptions.IgnoreCase);

            // Any base tag is removed, since stmp was cleared above.
            tstr = Regex.Replace(tstr, @"<\s*?base[^>]+>", stmp, RegexOptions.IgnoreCase);

            // External scripts are inlined from template\js so they run without a base URL. A
            // missing file throws and stops the whole build.
            tstr = Regex.Replace(tstr, @"<script[^<>]+src=""([^""]+)""[^>]*>\s*?<\/script>", new MatchEvaluator((match) =>
            {
                string s = string.Empty;
                string fs = string.Empty;
                fs = S.BaseDirectory() + @"\template\js\" + match.Groups[1].Value;
                using (StreamReader sr = new StreamReader(fs, Encoding.UTF8))
                {
                    s = sr.ReadToEnd();
                }
                return "  <script type=\"text/javascript\" >" + s + "</script>";
            }));

            // Only the body marked rel="coo" is compiled as Razor; the rest of the page is kept as
            // static text.
            Regex bodypart = new Regex("<body\\s+rel=\"coo\"[^>]*?>[\\s\\S]+<\\/body>", RegexOptions.IgnoreCase);


            string bstr = bodypart.Match(tstr).Value;

            // Greedy matching spans from the first matching opening tag to the last </body>.
            logNonBodyPart = Regex.Replace(tstr, @"<body\s+rel=""coo""[^>]*?>[\s\S]+<\/body>", "{{body}}", RegexOptions.IgnoreCase);

            bstr =S.CooTagRelace( bstr);

            // A cached "log" assembly is reused without comparing lastUpdateTime to the file, so
            // edits to the template take effect only in a new process.
            if (GlobalAssemblies.Instance.asmList.Any(x => x.sysASMid == "log"))
            {
                logAsb = GlobalAssemblies.Instance.asmList.Find(x => x.sysASMid == "log").asm;
            }
            else
            {

                using (var tr = new StringReader(bstr))
                {

                    string templateType = Host.ParseAndCompileTemplate2(new string[] { "BriviRix.exe", "CyvaVel.WcfCommon.dll" }, tr);

                    var newitem = new AssemblyItem();
                    // LoadFrom loads the file at the path that ParseAndCompileTemplate2 returns,
                    // which is why CompileToMemory is turned off above.
                    newitem.asm = System.Reflection.Assembly.LoadFrom(templateType);
                    logAsb = newitem.asm;
                    newitem.asmDllPath = templateType;
                    newitem.asmPath = Path;
                    newitem.categoryId = cateId;
                    newitem.asmName = logAsb.FullName;
                    newitem.lastUpdateTime = File.GetLastWriteTime(Path);
                    newitem.sysASMid = "log";


                    GlobalAssemblies.Instance.asmList.Add(newitem);
                }

            }

            assemblyId = logAsb.FullName;


            if (assemblyId == null)
            {
                MessageBox.Show(Host.ErrorMessage);
                return;
            }
        }


        public void logLoadingMainWindow()
        {


            // Compiling and the service call run on a pool thread so the window stays responsive.
            // Only the render is marshalled back, because logRenderHtml is called here through
            // Dispatcher.BeginInvoke.
            ThreadPool.QueueUserWorkItem((state) =>
            {
                Dispatcher.BeginInvoke((Action)(() =>
                {

                }), null);


                // The compiled template is built at most once per window instance. Across windows
                // it is shared through GlobalAssemblies under the id "log", so the template file
                // is compiled only once per process.
                if (logAsb == null)
                    logCreateAssembly();

                if (logAsb == null)
                    return;


                if (!SysLog.Run(logDataPrepare, Dispatcher))
                    return;

                // This is queued after logDataPrepare has finished on this thread, so logContext
                // and ip are already filled when the render runs.
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    logRenderHtml();
                }), null);
            });
        }
        string logNonBodyPart = string.Empty;

        private void logRenderHtml()
        {

            if (!string.IsNullOrWhiteSpace(logContext.statisticStr))
            {
                logContext.statisticStr = logContext.statisticStr.Replace(",", @" &nbsp; &nbsp; ,  &nbsp; &nbsp; ");
            }

            // The compiled template assembly is assumed to expose the page type as its first type.
            Type[] types = logAsb.GetTypes();
            RazorTemplateBase page = Activator.CreateInstance(types[0]) as RazorTemplateBase;


            try
            {
                page.Context = logContext;
                page.Execute();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                // Response is disposed in finally and then read with ToString below, so the
                // written output must still be readable after disposal.
                page.Response.Dispose();
            }

            string parsedResult = page.Response.ToString();

            if (parsedResult == null)
            {
                MessageBox.Show(Host.ErrorMessage);
                return;
            }


            // The rendered body replaces the {{body}} placeholder that logCreateAssembly left in
            // the shell markup, so logNonBodyPart must be built before the first render.
            parsedResult = logNonBodyPart.Replace("{{body}}", parsedResult);


            Dispatcher dispatcher = mainBrowser.Dispatcher;

            dispatcher.BeginInvoke(new Action(() => mainBrowser.NavigateToString(parsedResult)));





        }




        public void Dispose()
        {
            mainBrowser.Dispose();

            var wbWindow = GetWindowElement(mainBrowser);
            // GetWindowElement walks up the visual tree, so it has to run while the browser still
            // has parents; a browser not yet in a window returns null and nothing is unregistered.
            if (wbWindow == null) return;

            // These private WPF fields are read by reflection to reach the window's keyboard input
            // sink list. If any of them is absent, GetField returns null and the following
            // GetValue throws.
            var swh = typeof(Window).GetField("_swh", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(wbWindow);

            var sourceWindow = swh.GetType().GetField("_sourceWindow", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(swh);
            var keyboardInputSites = sourceWindow.GetType().GetField("_keyboardInputSinkChildren", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(sourceWindow);
            var enumerable = keyboardInputSites as IEnumerable<IKeyboardInputSite>;
            if (enumerable == null) return;
            // The site is matched by reference to this browser, so sites that belong to other
            // hosted controls in the same window stay registered.
            var inputSite = enumerable.FirstOrDefault(s => ReferenceEquals(s.Sink, mainBrowser));
            if (inputSite != null)
                inputSite.Unregister();
        }

        private static Window GetWindowElement(DependencyObject element)
        {
            while (element != null && !(element == null || element is Window))
                element = System.Windows.Media.VisualTreeHelper.GetParent(element);

            return element as Window;
        }

        private void MetroWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Dispose();
        }
    }
}
