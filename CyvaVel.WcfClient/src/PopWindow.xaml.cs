#pragma warning disable 1591

namespace CyvaVel.WcfClient
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using System.Windows.Interop;
    using System.Windows.Media;
    using System.Collections.Generic;
    using RazorHosting;
    using CyvaVel.WcfCommon.DTO;
    using CyvaVel.WcfClient.ClientCore.Caching;
    using System.Linq;
    using CyvaVel.WcfClient.ClientCore.Service;
    using CyvaVel.WcfClient.ClientCore;
    using System.Windows.Controls.Primitives;
    using Newtonsoft.Json;
    using System.Security.Permissions;
    using System.Security;
    using System.ComponentModel;
    using System.Text.RegularExpressions;
    using CyvaVel.Core;
    using MahApps.Metro.Controls;
    using System.Text;
    using System.Reflection;
    using CyvaVel.WcfCommon.Entities;



    public partial class PopWindow : MetroWindow
    {
        ICooCacheManager idCM = null;
        List<string> registerNames = null;
        Dictionary<int, AttachmentDTO> listatt = null;
        CooItemServiceFactory cisf = null;
        public int cateId = 0;
        int companyId = 0;
        public int pageId = 0;
        //VIRTUAL page id
        public int itemId = 0;
        //row id
        string pageName;
        string path;
        List<CooPageDTO> pages;
        public object currentItem = null;
        public List<CooItemPatternDTO> subpats = null;
        public List<CooViewJoinDTO> outViewJoins;
        public string htmlcontent = null;
        public Dictionary<int, int> patternMapping;
        public EditContext Context;
        public Dictionary<int, List<CooItemPatternDTO>> relatedPatterns;
        string assemblyId;
        System.Reflection.Assembly asb = null;


#region Razor Host
        RazorEngine<RazorTemplateBase> Host {
            get;
            set;
        }
        string nonBodyPart = string.Empty;
#endregion

        public PopWindow()
        {
            this.InitializeComponent();
            PopWindowScriptingHelper helper = new PopWindowScriptingHelper(this);
            mainBrowser.ObjectForScripting = helper;

        }

        public PopWindow(int iId, int pId, int cId)
        {
            itemId = iId;
            cateId = cId;
            pageId = pId;

            Context = new EditContext();

            var cate = CacheDataService.listCategory().Find(x => x.ID == cateId);
            var page = CacheDataService.listCooPageDTOs().Single(x => x.ID == pageId);
            // Templates live at template\Views\<category eName>\PopWindow_<pageName>.cshtml under
            // the base directory.
            this.path = S.BaseDirectory() + "template\\Views\\" + cate.eName + "\\PopWindow_" + page.pageName + ".cshtml";

            if (!File.Exists(path))
            {
                MessageBox.Show(S.G("No Template"));
                return;
            }
            using (System.IO.StreamReader sr = new System.IO.StreamReader(path, Encoding.UTF8))
            {
                this.htmlcontent = sr.ReadToEnd();
            }
            var patterns = CacheDataService.listPatternDTOs();
            var elements = CacheDataService.listCooPageElementDTOs();
            this.pages = CacheDataService.listCooPageDTOs();
            // Cross-joins patterns with page elements and keeps the patterns placed on this page,
            // ordered by ID.
            this.subpats = patterns.SelectMany(c => elements, (c, d) => new { c, d }).Where(a => a.c.ID == a.d.patternId && a.d.pageId == pageId).Select(a => a.c).OrderBy(x => x.ID).ToList();

            this.relatedPatterns = new Dictionary<int, List<CooItemPatternDTO>>();

            // Child pages of this page. Their patterns are collected the same way, keyed by child
            // page ID.
            var relatedPages = pages.Where(x => x.parentId == this.pageId).ToList();

            foreach (var item in relatedPages)
            {
                List<CooItemPatternDTO> r = patterns.SelectMany(c => elements, (c, d) => new { c, d }).Where(b => b.c.ID == b.d.patternId && b.d.pageId == item.ID).Select(dc => dc.c).OrderBy(y => y.ID).ToList();
                relatedPatterns.Add(item.ID, r);
            }

            patternMapping = new Dictionary<int, int>();

            // Maps pattern ID to its index in subpats, for example IDs 4, 9, 12 map to 0, 1, 2.
            // Add throws if the same ID occurs twice.
            for (var j = 0; j < this.subpats.Count; j++)
            {
                this.patternMapping.Add(this.subpats[j].ID, j);
            }

            this.idCM = new IsolatedCacheManager();
            this.cisf = new CooItemServiceFactory();
            this.registerNames = new List<string>();
            this.listatt = new Dictionary<int, AttachmentDTO>();
            this.companyId = idCM.Get<int>("company");

            this.InitializeComponent();
            this.Title = page.UIname;
            this.pageName = page.pageName;
            var strW = S.GetProperty("Width", page.pageProperty);
            var strH = S.GetProperty("Height", page.pageProperty);
            // The size is applied only when the page property is present and numeric. Otherwise
            // the window keeps its XAML size.
            if (!string.IsNullOrWhiteSpace(strW) && strW.IsDouble())
            {
                this.Width = Convert.ToDouble(strW);
            }
            if (!string.IsNullOrWhiteSpace(strH) && strH.IsDouble())
            {
                this.Height = Convert.ToDouble(strH);
            }

            
            bool hasError = false;

            try
            {
                createAssembly();
            }
            catch (System.Exception ex)
            {
                hasError = true;
                SysLog.LogTxt(ex.ToString());

                MessageBox.Show("页面存在错误,请查看错误日志");
            }

            if (!hasError && asb != null)
            {
                Loading();
            }
        }

       

        private void Loading()
        {
            // Service and cache calls run on a pool thread so the window stays responsive. The
            // browser and its scripting object are touched only back on the dispatcher thread.
            System.Threading.ThreadPool.QueueUserWorkItem(state =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                }));
                if (!SysLog.Run(dataPrepare, Dispatcher))
                {
                    return;
                }
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    PopWindowScriptingHelper helper = new PopWindowScriptingHelper(this);
                    mainBrowser.ObjectForScripting = helper;

                    this.RenderHtml();
                }));
            });
        }

        protected void dataPrepare()
        {
            //根据操作，进行整体性需要的数据的准备
            //list<dto> 将action join等需要的方法都准备完成
            //准备页面
            var conditions = new List<SearchCondition> { 
                                new SearchCondition{ val1=itemId,operation=ConstValue.SearchOperation.Equal ,pTypeId=ConstValue.PatternType.Index }
                                };
            var pages = CacheDataService.listCooPageDTOs(cateId).Where(x => x.ID == pageId).ToList();

            //准备元素
            var elements = CacheDataService.listCooPageElementDTOs(cateId);

            var pats = CacheDataService.listPatternDTOs(cateId);

            //准备关系链接
            var joins = CacheDataService.listViewJoins(cateId);

            var actions = new Dictionary<int, List<string>>();

            List<CooItemJoinDTO> outjoins = new List<CooItemJoinDTO>();
            // Returns the record as JSON and fills the record's joins and its per-pattern action
            // lists.
            var jsonString = cisf.Instance.DetailCooItem(itemId, pageId, out outjoins, out actions);
            var ojs = CacheDataService.listViewJoins();

            // A table-type pattern adds a join of the category to itself on its first column-type
            // pattern. It is added to the full join list only, not to the cached per-category
            // list.
            if (this.subpats.Any(x => x.pTypeId == ConstValue.PatternType.JoinMulti))
            {
                CooViewJoinDTO vjd = new CooViewJoinDTO();
                vjd.joinCategoryId = cateId;
                vjd.categoryId = cateId;
                vjd.joinPatternId = pats.Find(x => x.pTypeId == ConstValue.PatternType.Index).ID;

                ojs.Add(vjd);
            }
            this.Context = S.GetEditContext(jsonString, actions, this.subpats, cateId, relatedPatterns);
            this.Context.pats = this.subpats;
            this.Context.listViewJoins = ojs;
            this.Context.patternMapping = this.patternMapping;
            this.Context.pageName = pages[0].UIname;
            this.Context.outJoins = outjoins;
            this.Context.cateId = cateId;
            this.Context.indexId = itemId;

            this.currentItem = this.Context.C;
            this.Context.vpats = string.Empty;
            // A checkRowAuth result of 1 or less exposes all page patterns. Higher values expose
            // only non-editable columns.
            if (CyvaVel.WcfClient.ClientCore.CacheDataService.checkRowAuth(this.Context.C, cateId, this.subpats) <= 1)
            {
                List<ComboBoxPairs> pairs = this.subpats.Select(c => new ComboBoxPairs(c.ID.ToString(), c.eName)).ToList();
                this.Context.vpats = JsonConvert.SerializeObject(pairs);
            }
            else
            {
                List<ComboBoxPairs> pairs = CacheDataService.NoneEditableCols(this.subpats).Select(c => new ComboBoxPairs(c.ID.ToString(), c.eName)).ToList();
                this.Context.vpats = JsonConvert.SerializeObject(pairs);
            }
        }


        protected void drawView()
        {
                HTMLPageControl hpaControl = new HTMLPageControl(this.pageName, 2, ref this.registerNames);
                hpaControl.showEditData(mainBrowser,cateId, itemId, ref currentItem, this.subpats, this.outViewJoins, this.htmlcontent, this.pageId);                
        }

        private void btb_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        protected void RunAsync(Action function)
        {
            BackgroundWorker backgroundWorker = new BackgroundWorker();

            backgroundWorker.RunWorkerCompleted += (sender, e) =>
            {

            };

            backgroundWorker.DoWork += delegate(object sender, DoWorkEventArgs e)
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    function();
                }));
            };
            backgroundWorker.RunWorkerAsync();
        }

        #region Razor Operation

        void createAssembly()
        {
            Host = CreateHost();
            // Compiles to disk under asm\ because the result is loaded by file path below.
            Host.Configuration.CompileToMemory=false;
            Host.Configuration.TempAssemblyPath = S.BaseDirectory() + "asm\\";
            if (Host == null)
                return;
            string text = string.Empty;

            string asmName = string.Empty;

            string content = string.Empty;

            using (System.IO.StreamReader sr = new System.IO.StreamReader(this.path, Encoding.UTF8))
            {
                content = sr.ReadToEnd();
            }

            string cssPrefix = S.BaseDirectory();
            cssPrefix = System.Text.RegularExpressions.Regex.Replace(cssPrefix, "\\\\+", "/");
            cssPrefix = "file:///" + cssPrefix + "template/";

            string folder = S.BaseDirectory();
            folder = System.Text.RegularExpressions.Regex.Replace(folder, "\\\\+", "/");
            folder =" <base href=\"file:///"+folder +"template/\" />";

            Regex reg = new Regex("Layout\\s*?=\\s*?\"~/Views/([^\"]*?)\"");
            // Takes the path after "~/Views/" from the page's Layout declaration and turns it into
            // a Windows relative path, for example "Shared/_Pop.cshtml" becomes
            // "Shared\_Pop.cshtml". With no declaration the name is empty.
            string name = reg.Match(content).Groups[1].Value.Replace("/","\\");

            if (!File.Exists(S.BaseDirectory() + "template\\Views\\" + name))
            {
                MessageBox.Show(S.G("No Template"));
                return;
            }

            string html = string.Empty;

            using (System.IO.StreamReader sr = new System.IO.StreamReader(S.BaseDirectory() + "template\\Views\\" + name, Encoding.UTF8))
            {
                html = sr.ReadToEnd();
            }
            // Merges the page into its layout by replacing the literal text "@RenderBody();" in
            // the layout file. A layout that writes it any other way gets no page content.
            content = html.Replace("@RenderBody();", content);
            // Removes the page's @{ ... Layout = ... } block, because the layout is already merged
            // and the block must not be compiled.
            content = System.Text.RegularExpressions.Regex.Replace(content, "@\\{[^\\}]+Layout\\s*?=[^\\}]+\\}", "");

            // Emptied so that the replacement below removes every base tag rather than rewriting
            // it.
            folder = string.Empty;

            content = System.Text.RegularExpressions.Regex.Replace(content, "css\\/[-_a-z\\.0-9\\/\\\\]+\\.css", 
                new System.Text.RegularExpressions.MatchEvaluator(match =>{
                    return cssPrefix + match.Value;
                }), RegexOptions.IgnoreCase);

            content = System.Text.RegularExpressions.Regex.Replace(content, "<\\s*?base[^>]+>", folder, RegexOptions.IgnoreCase);

            // Each external script tag is replaced by the file's text from template\js, inlined,
            // because the page is loaded from a string. A missing file throws, and createAssembly
            // reports it as a page error.
            content = System.Text.RegularExpressions.Regex.Replace(content,"<script[^<>]+src=\"([^\"]+)\"[^>]*>\\s*?<\\/script>",
                    new System.Text.RegularExpressions.MatchEvaluator(match=>{
                        string scriptContent = string.Empty;
                        string scriptPath = string.Empty;
                        scriptPath=S.BaseDirectory()+ "\\template\\js\\"+ match.Groups[1].Value;
                        using(System.IO.StreamReader sr=new System.IO.StreamReader(scriptPath,Encoding.UTF8)){
                            scriptContent= sr.ReadToEnd();
                        }
                        return "  <script type=\"text/javascript\" >"+scriptContent+"</script>";
                    }));

            // The greedy [\s\S]+ runs to the last closing body tag. Only a body tag that carries
            // rel="coo" is matched. If none is present, bodypart is empty and nothing is replaced.
            var bodyreg = new Regex("<body\\s+rel=\"coo\"[^>]*?>[\\s\\S]+<\\/body>", RegexOptions.IgnoreCase);
            string bodypart = bodyreg.Match(content).Value;
            // The page minus its coo body, with "{{body}}" marking the gap. RenderHtml splices the
            // rendered body back into it, so this must be rebuilt on every open, even when the
            // compiled assembly is reused.
            this.nonBodyPart = Regex.Replace(content,"<body\\s+rel=\"coo\"[^>]*?>[\\s\\S]+<\\/body>","{{body}}",RegexOptions.IgnoreCase);

            // Compiled templates are cached per pageId for the process. A later open of the same
            // page reuses the assembly and skips tag rewriting and compilation.
            if (GlobalAssemblies.Instance.asmList.Any(x => x.pageId == pageId))
            {
                this.asb = GlobalAssemblies.Instance.asmList.Find(x => x.pageId == pageId).asm;
                this.assemblyId = this.asb.FullName;
                return;
            }
            bodypart = S.CooTagRelace(bodypart);
            bodypart = Stupid.ParseTemplate2(bodypart, this.subpats);

            using(StringReader sr=new StringReader( bodypart)){
                // The references given to the compiler are the client executable and the shared
                // DTO library, so templates can use the DTO and context types.
                var result = Host.ParseAndCompileTemplate2(new string[] { "BriviRix.exe", "CyvaVel.WcfCommon.dll" }, sr);
                var asmItem = new AssemblyItem();
                // LoadFrom keeps the assembly loaded for the process. The entry stores the source
                // path and its write time next to it.
                asmItem.asm = System.Reflection.Assembly.LoadFrom(result);
                this.asb = asmItem.asm;
                asmItem.asmDllPath = result;
                asmItem.asmPath = this.path;
                asmItem.categoryId = this.cateId;
                asmItem.asmName = this.asb.FullName;
                asmItem.lastUpdateTime =System.IO.File.GetLastWriteTime(this.path);
                asmItem.pageId = this.pageId;
                GlobalAssemblies.Instance.asmList.Add(asmItem);
            }

            this.assemblyId = this.asb.FullName;


            if (assemblyId == null)
            {
                MessageBox.Show(Host.ErrorMessage);
            }
        }


        private RazorEngine<RazorTemplateBase> CreateHost()
        {
            // Reuses the host once created. Creating a host in its own AppDomain is the expensive
            // step.
            if (this.Host != null)
                return this.Host;

            this.Host = RazorEngineFactory<RazorTemplateBase>.CreateRazorHostInAppDomain();
          
            if (this.Host == null)
                MessageBox.Show("Unable to load Razor Template Host" );

            return this.Host;
        }
        private void RenderHtml()
        {

            // The first type in the compiled assembly is taken to be the template class.
            var type = this.asb.GetTypes();
            var instance = Activator.CreateInstance(type[0]) as RazorTemplateBase;
            try
            {
                instance.Context = this.Context;
                instance.Execute();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                instance.Response.Dispose();
            }

            var result = instance.Response.ToString();

            if (result == null)
            {
                MessageBox.Show(this.Host.ErrorMessage);
                return;
            }
            else{
                result = this.nonBodyPart.Replace("{{body}}", result);
            }
            
            mainBrowser.Dispatcher.BeginInvoke(new Action(() =>
            {
                mainBrowser.NavigateToString(result);
            }));
        }
        #endregion
        public void Dispose()
        {
            mainBrowser.Dispose();
            // Found by walking up the visual tree after the browser is disposed. Returns null if
            // the browser is not inside a Window.
            var w = GetWindowElement(mainBrowser);
            if (w == null)
                return;

            // Locate IKeyboardInputSite through reflection
            var _swhFieldInfo = typeof(Window).GetField("_swh", BindingFlags.Instance | BindingFlags.NonPublic);
            var _swhField = _swhFieldInfo.GetValue(w);
            var _sourceWindowFieldInfo = _swhField.GetType().GetField("_sourceWindow", BindingFlags.Instance | BindingFlags.NonPublic);
            var _sourceWindowField = _sourceWindowFieldInfo.GetValue(_swhField);

            var _keyboardInputSinkChildrenFieldInfo = _sourceWindowField.GetType().GetField("_keyboardInputSinkChildren", BindingFlags.Instance | BindingFlags.NonPublic);
            var _keyboardInputSinkChildrenField = _keyboardInputSinkChildrenFieldInfo.GetValue(_sourceWindowField) as System.Collections.Generic.IEnumerable<IKeyboardInputSite>;
            if (_keyboardInputSinkChildrenField == null)
            {
                return;
            }
            // Matches on reference identity, so only the site whose sink is this window's browser
            // is unregistered.
            var site = _keyboardInputSinkChildrenField.FirstOrDefault(s => object.ReferenceEquals(s.Sink, mainBrowser));
            if (site != null)
            {
                site.Unregister();
            }
        }

        private static Window GetWindowElement(DependencyObject element)
        {
            // Climbs parent by parent until a Window is reached. Reaching the root with no Window
            // gives null.
            while (element != null && element is Window == false)
            {
                element = VisualTreeHelper.GetParent(element);
            }
            return element as Window;
        }

        private void MetroWindow_Closing(object sender, CancelEventArgs e)
        {
            Dispose();
        }

    }
}
