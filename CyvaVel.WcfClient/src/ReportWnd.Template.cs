namespace CyvaVel.WcfClient
{
    using MahApps.Metro.Controls;
    using CyvaVel.WcfCommon.DTO;
    using CyvaVel.WcfCommon.Entities;
    using CyvaVel.WcfClient.ClientCore;
    using CyvaVel.WcfClient.ClientCore.Caching;
    using CyvaVel.WcfClient.ClientCore.Service;

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Data;
    using System.Reflection;
    using System.Windows.Threading;
    using Newtonsoft.Json;

    public partial class ReportWnd : MetroWindow,IDisposable
    {
        public ReportWnd(int cid, CooViewJoinDTO cj, int pid,string MetaData)
        {
            cateId = cid;
            pageId = pid;
            this._cj = cj;
            listSearchConditions = new List<SearchCondition>();
            listLogSearchConditions = new List<LogSearchCondition>();
            lgc = new List<GroupCondition>();
            pSize = 10;
            pageNumber = 1;
            pageT = 0;
            cpage = CacheDataService.listCooPageDTOs(cateId).Find(x => x.ID == pageId);
            category = CacheDataService.listCategory().Find(x => x.ID == cateId);
            idCM = new IsolatedCacheManager();
            bsf = new BusinessServiceFactory();
            cisf = new CooItemServiceFactory();
            cfilef = new CooFileServiceFactory();

            // Templates are found by the category's eName, for example
            // template\Views\<eName>\Report_<pageName>.cshtml.
            TemplateBaseFolder = S.BaseDirectory() + "template\\Views\\" + category.eName + "\\";
            path = TemplateBaseFolder + "Report_" + cpage.pageName + ".cshtml";
            // With no template the constructor returns before InitializeComponent, so the window
            // has no content.
            if (!File.Exists(path))
            {
                System.Windows.MessageBox.Show(S.G("No Template"));
                return;
            }
            InitializeComponent();
            // Values in MetaData take precedence over the constructor arguments for the category,
            // the page and the search conditions.
            if (!string.IsNullOrWhiteSpace(MetaData))
            {
                Dictionary<string, string> transmitData = new Dictionary<string, string>();
                transmitData = (Dictionary<string, string>)JsonConvert.DeserializeObject<Dictionary<String, String>>(MetaData);
                if (transmitData.Keys.Contains("cateId"))
                    cateId = Convert.ToInt32(transmitData["cateId"]);
                if (transmitData.Keys.Contains("pageId"))
                    pageId = Convert.ToInt32(transmitData["pageId"]);
                if (transmitData.Keys.Contains("listSearchConditions"))
                    listSearchConditions = (List<SearchCondition>)JsonConvert.DeserializeObject<List<SearchCondition>>(transmitData["listSearchConditions"]);
            }

            ReportWndScriptingHelper helper = new ReportWndScriptingHelper(this);
            mainBrowser.ObjectForScripting = helper;
            List<CooItemPatternDTO> listPatternDTOs = CacheDataService.listPatternDTOs(cateId);
            List<CooViewItemDTO> listViewItems = CacheDataService.listViewItems(cateId);
            List<CooViewListDTO> listViews = CacheDataService.ListViews(cateId);
            listCooCategories = CacheDataService.listCategory();
            // 16 is the permission value passed to allowPages, and a page it does not return
            // blocks the window.
            var listCooPageDTOs = CacheDataService.allowPages(cateId, 16);
            var manageCpage = listCooPageDTOs.Where(x => x.ID == pid).ToList();
            if (manageCpage == null || manageCpage.Count == 0)
            {
                System.Windows.MessageBox.Show("无此权限");
                return;
            }
            pageName = manageCpage[0].pageName;
            // As in ListWnd: the columns are the patterns placed on the page's List child page
            // that are not marked related.
            subpats = listPatternDTOs.SelectMany(c => CacheDataService.listCooPageElementDTOs(cateId), (c, d) => new { c = c, d = d }).Where
                (a => (a.c.ID == a.d.patternId)
                    && CacheDataService.listCooPageDTOs(cateId).Any(x => x.ID == a.d.pageId && x.parentId == pageId
                        && x.pageType == ConstValue.PageType.List)
                    && (a.d.isRelated.HasValue ? (!a.d.isRelated.Value) : true)).
                Select(a => a.c).ToList();
            subpats = this.subpats.OrderBy<CooItemPatternDTO, int>(x => x.ID).ToList<CooItemPatternDTO>();
            patternMapping = new Dictionary<int, int>();
            for (int i = 0; i < subpats.Count; i++)
            {
                patternMapping.Add(subpats[i].ID,i);
            }
            bool needLoad = false;
            try
            {
                this.createAssembly();
            }
            catch (Exception ex)
            {
                // Setting needLoad after a compile error keeps the window from loading a page that
                // has no assembly.
                needLoad = true;
                SysLog.LogTxt(ex.ToString());
                System.Windows.MessageBox.Show("页面存在错误,请查看错误日志");
            }
            if(!needLoad)
            {
                LoadingMainWindow();
            }
        }

        private void createAssembly()
        {
            Host = CreateHost();
            Host.Configuration.CompileToMemory = false;
            Host.Configuration.TempAssemblyPath = S.BaseDirectory() + "asm"+@"\";
            // This check comes after the configuration lines, so a null host has already thrown
            // there and never reaches this return.
            if (Host == null)
            {
                return;
            }
            path = TemplateBaseFolder + "Report_" + cpage.pageName + ".cshtml";
            string s = string.Empty;
            string template = string.Empty;
            using (var reader = new StreamReader(path, Encoding.UTF8))
            {
                template = reader.ReadToEnd();
            }
            var filePath = S.BaseDirectory();
            filePath = Regex.Replace(filePath, @"\\+", "/", RegexOptions.None);
            string cssPrefix = string.Empty;
            cssPrefix = @"file:///" + filePath + @"template/";
            filePath = @" <base href=""file:///" + filePath + @"template/"" />";
            Regex templateFileAddress = new Regex(@"Layout\s*?=\s*?""~/Views/([^""]*?)""");
            string masterPageAddress = templateFileAddress.Match(template).Groups[1].Value.Replace("/", @"\");
            if (!File.Exists(S.BaseDirectory() + "template\\Views\\" + masterPageAddress))
            {
                System.Windows.MessageBox.Show(S.G("No Template"));
                return;
            }
            string masterPage = string.Empty;
            using (var reader = new StreamReader(S.BaseDirectory() + "template\\Views\\" + masterPageAddress, Encoding.UTF8))
            {
                masterPage = reader.ReadToEnd();
            }
            // The template body replaces the literal "@RenderBody();" in the layout, so a layout
            // that writes "@RenderBody()" without the semicolon is left unmerged.
            template = masterPage.Replace("@RenderBody();", template);
            //remove the Header of template
            template = Regex.Replace(template, @"@\{[^\}]+Layout\s*?=[^\}]+\}", "");
            filePath = "";
            // Each "css/....css" reference becomes an absolute file URL under the template folder,
            // since NavigateToString pages have no base location of their own.
            template = Regex.Replace(template, @"css\/[-_a-z\.0-9\/\\]+\.css", match => (cssPrefix + match.Value), RegexOptions.IgnoreCase);
            // Any <base> tag is removed, because filePath was cleared just above; the CSS and
            // scripts already use absolute paths or are inlined.
            template = Regex.Replace(template, @"<\s*?base[^>]+>", filePath, RegexOptions.IgnoreCase);
            // Each external script is read from template\js and inlined, so the page needs no file
            // access for scripts; a missing file throws and is logged by the constructor's catch.
            template = Regex.Replace(template, "<script[^<>]+src=\"([^\"]+)\"[^>]*>\\s*?<\\/script>",
                match =>
                {
                    string jsConnect = string.Empty;
                    string absolutePath = string.Empty;
                    absolutePath = S.BaseDirectory() + @"\template\js\" + match.Groups[1].Value;
                    using (var reader = new StreamReader(absolutePath, Encoding.UTF8))
                    {
                        jsConnect = reader.ReadToEnd();
                    }
                    return "  <script type=\"text/javascript\" >" + jsConnect + "</script>";
                }
                );
            Regex taglistRule = new Regex(@"var\s+taglist\s*?=\s*?[^;]+;", RegexOptions.IgnoreCase);

            List<CooTagNormalDTO> listTags = CacheDataService.listTags(cateId);
            // Only the 20 tags with the highest tagCount go into the page's taglist variable.
            listTags = listTags.OrderByDescending(x => x.tagCount).Take(20).ToList();

            // The tag list is embedded as a script string literal, so the page reads it as a string
            // and has to parse it itself.
            string taglistLiteral = JsonConvert.SerializeObject(JsonConvert.SerializeObject(listTags), new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeHtml });
            template = Regex.Replace(template, @"var\s+taglist\s*?=\s*?[^;]+;", match => "var taglist=" + taglistLiteral + ";");
            Regex sRegex = new Regex(@"<body\s+rel=""coo""[^>]*?>[\s\S]+<\/body>", RegexOptions.IgnoreCase);
            string needReplacePart = sRegex.Match(template).Value;
            // Only the body marked rel="coo" is compiled; the rest of the page is kept with a
            // "{{body}}" placeholder that RenderHtml fills with the rendered output.
            nonBodyPart = Regex.Replace(template, @"<body\s+rel=""coo""[^>]*?>[\s\S]+<\/body>", "{{body}}", RegexOptions.IgnoreCase);
            // An assembly compiled earlier for this page is reused only when its sysASMid is
            // blank, and then this method returns before compiling again.
            if(GlobalAssemblies.Instance.asmList.Any(x=>x.pageId == pageId && string.IsNullOrWhiteSpace(x.sysASMid)))
            {
                asb = GlobalAssemblies.Instance.asmList.Find(x => x.pageId== pageId).asm;
                assemblyId = asb.FullName;
                return;
            }
            needReplacePart = S.CooTagRelace(needReplacePart);
            using (StringReader sr = new StringReader(needReplacePart))
            {
                // The compiled page references these two assemblies, so types from them can be
                // used in the template.
                var assemblyPath = Host.ParseAndCompileTemplate2(new string[] { "BriviRix.exe", "CyvaVel.WcfCommon.dll" }, sr);
                AssemblyItem asmItem = new AssemblyItem();
                asmItem.asm = Assembly.LoadFrom(assemblyPath);
                asb = asmItem.asm;
                asmItem.asmDllPath = assemblyPath;
                asmItem.asmPath = path;
                asmItem.categoryId = cateId;
                asmItem.asmName = this.asb.FullName;
                // The template's write time is stored with the assembly so a changed template can
                // be told apart from the one that was compiled.
                asmItem.lastUpdateTime = File.GetLastWriteTime(path);
                asmItem.pageId = pageId;
                GlobalAssemblies.Instance.asmList.Add(asmItem);
            }

            assemblyId = asb.FullName;
            if (assemblyId == null)
                System.Windows.MessageBox.Show(Host.ErrorMessage);
        }

        private RazorHosting.RazorEngine<RazorHosting.RazorTemplateBase> CreateHost()
        {
            if (Host != null)
                return Host;

            Host = RazorHosting.RazorEngineFactory<RazorHosting.RazorTemplateBase>.CreateRazorHostInAppDomain();

            if (Host == null)
                System.Windows.MessageBox.Show("Unable to load Razor Template Host");

            return Host;
        }

        /// <summary>
        /// Repaint the interface
        /// </summary>
        private void RenderHtml()
        {
            if (Context.statisticStr!="" && Context.statisticStr != null)
            {
                Context.statisticStr = Context.statisticStr.Replace(",", "     ,      ");
            }
            Type[] assemblytype = this.asb.GetTypes();
            // The first type in the compiled assembly is taken as the page class, so the assembly
            // must define it first.
            RazorHosting.RazorTemplateBase TemplatePage =Activator.CreateInstance(assemblytype[0]) as RazorHosting.RazorTemplateBase;
            try
            {
                try
                {
                    TemplatePage.Context = Context;
                    TemplatePage.Execute();
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                    return;
                }
            }
            finally
            {
                TemplatePage.Response.Dispose();
            }
            string result = TemplatePage.Response.ToString();
            if (result == null)
            {
                System.Windows.MessageBox.Show(Host.ErrorMessage);
                return;
            }
            // The rendered body goes back into the surrounding markup kept by createAssembly.
            result = nonBodyPart.Replace("{{body}}", result);
            // NavigateToString must run on the browser's UI thread, so it is posted through the
            // browser's dispatcher.
            this.mainBrowser.Dispatcher.BeginInvoke((Action)(() =>
            {
                mainBrowser.NavigateToString(result);
            }));
        }

        public void pageSearch()
        {
            // Data loading runs on a pool thread, and rendering is then posted to the UI thread
            // because it uses Context and the browser.
            ThreadPool.QueueUserWorkItem(state =>
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                }));
                if (!SysLog.Run(dataChange, this.Dispatcher))
                {
                    return;
                }
                
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    
                    RenderHtml();
                }));
            });
    
        }

        private void dataChange()
        {
            string UIname = CacheDataService.listCooPageDTOs(cateId).Find(x => x.ID == pageId).UIname;
            this.Dispatcher.BeginInvoke(new Action(() => this.Title = UIname));
            pageName =  CacheDataService.listCooPageDTOs(cateId).Find(x => x.ID == pageId).pageName;
            List<CooItemPatternDTO> listPatternDTOs = CacheDataService.listPatternDTOs(cateId);
            CacheDataService.listStatus(cateId);

            Context.statisticStr = "";
            Context.cateId = cateId;
            Context.lsc = listSearchConditions;
            // Context is shared with the compiled page through TemplatePage.Context, so these
            // values are what the template reads when it renders.
            Context.queryString = this.qstring;
            loadListCooItem(listSearchConditions, pageNumber, pSize);
        }

        private string TagStrs(List<CooTagAuthListDTO> list)
        {
            string str = string.Empty;
            var b = CacheDataService.listTagAuth();
            var v = list.Join(
                    b,
                    c => c.tagAuthId,
                    d => d.ID,
                    (c, d) => new { tagName = d.tagName });
            foreach (var tag in v)
            {
                str = str + "," + tag.tagName;
            }
            // This drops the leading comma, so the tags "a" and "b" give "a,b" and an empty list
            // gives "".
            if (str.Length > 1)
            {
                str = str.Substring(1);
            }
            return str;
        }
    }
}
