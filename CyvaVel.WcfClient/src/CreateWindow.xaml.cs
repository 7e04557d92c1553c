using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Text.RegularExpressions;
using RazorHosting;
using System.Reflection;
using CyvaVel.WcfClient.ClientCore.Caching;
using CyvaVel.WcfCommon.DTO;
using System.ComponentModel;
using CyvaVel.WcfClient.ClientCore.Service;
using MahApps.Metro.Controls;
using System.Windows.Media;
using System.Windows.Interop;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.Core;
using System.Windows.Threading;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// CreateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CreateWindow : MetroWindow
    {
        private ClientCore.Caching.ICooCacheManager idCM;
        private Dictionary<int, AttachmentDTO> listatt;
        private RazorEngine<RazorTemplateBase> Host { get; set; }
        private CooItemServiceFactory cisf;
        public int cateId;
        private int companyId;
        public int pageId;
        private string nonBodyPart = String.Empty;
        private string path;
        public int? rid;
        public List<CooItemPatternDTO> subpats;
        public List<CooViewJoinDTO> outViewJoins;
        public string htmlcontent;
        public Dictionary<int, int> patternMapping;
        public CreateContext Context;

        private string assemblyId;
        private Assembly asb;
        public CreateWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// create a new window
        /// </summary>
        /// <param name="pId">pageId</param>
        /// <param name="cId">cateId</param>
        /// <param name="rid">rid</param>
        public CreateWindow(int pId, int cId, int? rid)
        {
            cateId = cId;
            pageId = pId;
            this.rid = rid;
            idCM = new IsolatedCacheManager();
            cisf = new ClientCore.Service.CooItemServiceFactory();
            listatt = new Dictionary<int, AttachmentDTO>();
            // The company ID is read from the isolated-storage cache under the key "company".
            companyId = (int)idCM.Get<int>("company");


            Context = new CreateContext();

            CooCategoryDTO cate = CacheDataService.listCategory().Find(x => x.ID == cateId);
            InitializeComponent();
            CooPageDTO page = CacheDataService.listCooPageDTOs().Single(x => x.ID == pageId);
            // Example: template\Views\<eName>\CreateWindow_<pageName>.cshtml under the base
            // directory.
            path = S.BaseDirectory() + "template\\Views\\" + cate.eName + "\\CreateWindow_" + page.pageName + ".cshtml";
            if (!File.Exists(path))
            {
                MessageBox.Show(S.G("No Template"));
                return;
            }
            List<CooItemPatternDTO> pats = CacheDataService.listPatternDTOs(cateId);
            // subpats holds the patterns placed on this page, ordered by ID. patternMapping maps
            // each pattern ID to its index, e.g. IDs 5 and 9 give 5→0 and 9→1. If a pattern
            // appears twice on the page, Add throws.
            subpats = (from c in pats
                       from d in CacheDataService.listCooPageElementDTOs(cateId)
                       select new { c, d } into a
                       where a.c.ID == a.d.patternId && a.d.pageId == pageId
                       select a.c).OrderBy(x => x.ID).ToList();
            patternMapping = new Dictionary<int, int>();
            for (var i = 0; i < subpats.Count; i++)
            {
                patternMapping.Add(subpats[i].ID, i);
            }
            // t records whether compiling failed, so loading only runs after a successful compile.
            bool t = false;
            try
            {
                createAssembly();
            }
            catch (Exception e)
            {
                t = true;
                SysLog.LogTxt(e.ToString());
                MessageBox.Show("页面存在错误,请查看错误日志");
            }
            if (t == false && asb != null)
                Loading();
        }

        private void Loading()
        {
            BackgroundWorker bw = new BackgroundWorker();
            bw.RunWorkerCompleted += (sender, e) =>
            {
                RenderHtml();
            };
            bw.DoWork += (sender, e) =>
            {
                // dataPrepare and the scripting helper run on the UI thread through the
                // dispatcher, not on the worker. RenderHtml reads the Context that dataPrepare
                // fills in.
                this.Dispatcher.BeginInvoke((Action)delegate()
                {
                    dataPrepare();
                    ClientCore.CreateWindowScriptingHelper helper = new ClientCore.CreateWindowScriptingHelper(this);
                    mainBrowser.ObjectForScripting = helper;
                });
            };
            bw.RunWorkerAsync();
        }

        protected void dataPrepare()
        {
            List<CooPageDTO> ps = CacheDataService.listCooPageDTOs(cateId).Where(x => x.ID == pageId).ToList();
            Dictionary<string, List<ComboBoxPairs>> source = new Dictionary<string, List<ComboBoxPairs>>();

            List<CooStatusDTO> sts;

            List<CooStatusDTO> stsAll = CacheDataService.listStatus(cateId);

            List<cUser> listcUsr = CacheDataService.listCusers();
            foreach (var pattern in subpats)
            {
                switch (pattern.pTypeId)
                {
                    case ConstValue.PatternType.MultiSelect:
                    case ConstValue.PatternType.MultiSelectWord:
                    case ConstValue.PatternType.MultiStatus:
                        var y = CacheDataService.listStatus(cateId);
                        // Only top-level statuses, those without a parentId, are offered.
                        sts = y.Where((CooStatusDTO x) => x.patternId == pattern.ID && x.parentId.HasValue== false).ToList();
                        List<ComboBoxPairs> pair = new List<ComboBoxPairs>();
                        // The "please select" entry uses "0" for status lists but Guid.Empty for
                        // user lists, matching the value type of each list.
                        pair.Add(new ComboBoxPairs("请选择", "0"));
                        foreach (CooStatusDTO i in sts)
                        {
                            pair.Add(new ComboBoxPairs(i.statusName, i.ID.ToString()));
                        }
                        // The key is "__c" plus the pattern ID, e.g. pattern 12 gives "__c12". A
                        // duplicate pattern would make Add throw.
                        source.Add("__c" + pattern.ID, pair);
                        break;

                    case ConstValue.PatternType.NamePlus:
                    case ConstValue.PatternType.MultiUser:
                        sts = (from x in stsAll where x.patternId == pattern.ID select x).ToList();

                        List<ComboBoxPairs> sourcepair = new List<ComboBoxPairs>();
                        sourcepair.Add(new ComboBoxPairs("请选择", Guid.Empty.ToString()));
                        // A user is listed when RoleIds contains the status name as a
                        // case-insensitive substring. A user matching several statuses is listed
                        // once per match.
                        foreach (var ent in sts
                                .SelectMany(c => listcUsr, (c, d) => new { c, d })
                                .Where(cs => cs.d.RoleIds.ToLower().Contains(cs.c.statusName.ToLower()))
                                .Select(@do => new { Value=@do.d.UserId.ToString(), DisplayMember=@do.d.XingMing}))
                        {
                            sourcepair.Add(new ComboBoxPairs(ent.DisplayMember, ent.Value.ToString()));
                        }
                        source.Add(("__c" + pattern.ID), sourcepair);
                        break;

                }
            }


            List<CooItemPatternDTO> cipdtos = CacheDataService.listPatternDTOs(cateId);
            List<CooViewJoinDTO> viewJoins = CacheDataService.listViewJoins(cateId);
            // A view-join page gets an extra join of the category to itself. This requires a
            // plainCreate pattern in the category, or .ID fails on null.
            if (subpats.Any(x => x.pTypeId == ConstValue.PatternType.JoinMulti))
            {
                CooViewJoinDTO selfJoin = new CooViewJoinDTO();
                selfJoin.joinCategoryId = cateId;
                selfJoin.categoryId = cateId;
                selfJoin.joinPatternId = cipdtos.Find(x => x.pTypeId == ConstValue.PatternType.Index).ID;
                viewJoins.Add(selfJoin);
            }

            Context.source = source;
            Context.pats = cipdtos;
            Context.listViewJoins = viewJoins;
            // This requires the page to be in this category's page list.
            Context.pageName = ps[0].UIname;
            Context.cateId = cateId;
            Context.rid = rid;
        }

        protected void drawView()
        {
            var ps = CacheDataService.listCooPageDTOs().Single(x => x.ID == pageId);
            Title = ps.UIname;
            String width = CyvaVel.WcfClient.ClientCore.S.GetProperty("Width", ps.pageProperty);
            String height = CyvaVel.WcfClient.ClientCore.S.GetProperty("Height", ps.pageProperty);
            // Size properties are applied only when they parse as numbers. Otherwise the XAML size
            // stays.
            if (!String.IsNullOrWhiteSpace(width) && width.IsDouble())
            {
                Width = Convert.ToDouble(width);
            }
            if (!String.IsNullOrWhiteSpace(height) && height.IsDouble())
            {
                Height = Convert.ToDouble(height);
            }

            List<string> items = new List<string>();
            ClientCore.HTMLPageControl page = new ClientCore.HTMLPageControl(ps.pageName, 2, ref items);

            page.showCreateData(mainBrowser, cateId, 0);
        }

        private void bta_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btb_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void createAssembly()
        {
            Host = CreateHost();
            // The assembly is written to the asm folder because it is later loaded by file path
            // with Assembly.LoadFrom.
            Host.Configuration.CompileToMemory = false;
            Host.Configuration.TempAssemblyPath = S.BaseDirectory() + "asm\\";
            if (Host == null)
                return;
            string templateSource = string.Empty;
            using (StreamReader sr = new StreamReader(path, Encoding.UTF8))
            {
                templateSource = sr.ReadToEnd();
            }

            string baseTag = S.BaseDirectory();
            baseTag = Regex.Replace(baseTag, @"\\+", @"/");
            //css路径替换
            string cssPrefix = string.Empty;
            cssPrefix = "file:///" + baseTag + "template/";
            baseTag = " <base href=\"" + "file:///" + baseTag + "template/" + "\" />";
            Regex reg = new Regex(@"Layout\s*?=\s*?""~/Views/([^""]*?)""");
            // This turns the Layout path into a relative Windows path, e.g. Layout =
            // "~/Views/Shared/_L.cshtml" gives Shared\_L.cshtml under template\Views.
            string mystr = reg.Match(templateSource).Groups[1].Value.Replace("/", "\\");
            if (!File.Exists(S.BaseDirectory() + "template\\Views\\" + mystr))
            {
                MessageBox.Show(S.G("No Template"));
                return;
            }
            string str3 = string.Empty;
            using (StreamReader reader2 = new StreamReader(S.BaseDirectory() + "template\\Views\\" + mystr, Encoding.UTF8))
            {
                str3 = reader2.ReadToEnd();
            }
            // This merges the page into its layout by replacing the literal text "@RenderBody();"
            // in the layout. A layout that writes it without the semicolon is left unmerged.
            templateSource = str3.Replace("@RenderBody();", templateSource);
            // This removes the @{ ... Layout = ... } block so the merged text no longer names a
            // layout.
            templateSource = Regex.Replace(templateSource, @"@\{[^\}]+Layout\s*?=[^\}]+\}", "");
            //css路径替换
            baseTag = string.Empty;
            // Relative css/... paths are made absolute file URLs under the template folder,
            // because the page is loaded from a string and has no location of its own.
            templateSource = Regex.Replace(templateSource, @"css\/[-_a-z\.0-9\/\\]+\.css", (match) =>
            {
                return cssPrefix + match.Value;
            }, RegexOptions.IgnoreCase);

            // baseTag is empty at this point, so any <base> tag is removed rather than rewritten.
            templateSource = Regex.Replace(templateSource, @"<\s*?base[^>]+>", baseTag, RegexOptions.IgnoreCase);
            //js文件引用替换
            templateSource = Regex.Replace(templateSource, @"<script[^<>]+src=""([^""]+)""[^>]*>\s*?<\/script>", (match) => {
                string jsResult = string.Empty;
                string jspath = string.Empty;
                jspath = S.BaseDirectory() + "\\template\\js\\" + match.Groups[1].Value;
                using (StreamReader sr = new StreamReader(jspath, Encoding.UTF8)) {
                    jsResult = sr.ReadToEnd();
                }
                return "  <script type=\"text/javascript\" >" + jsResult + "</script>";
            }); 
            Regex bodyreg = new Regex(@"<body\s+rel=""coo""[^>]*?>[\s\S]+<\/body>", RegexOptions.IgnoreCase);
            // Only the body marked rel="coo" is compiled as Razor. Everything outside it is kept
            // in nonBodyPart with a {{body}} placeholder, and RenderHtml puts the rendered body
            // back into that placeholder.
            string bodyresult = bodyreg.Match(templateSource).Value;
            nonBodyPart = Regex.Replace(templateSource, @"<body\s+rel=""coo""[^>]*?>[\s\S]+<\/body>", @"{{body}}", RegexOptions.IgnoreCase);

            // A compiled assembly is cached per pageId in GlobalAssemblies. Once a page has
            // compiled, later windows for it reuse that assembly and the template is not parsed or
            // compiled again here.
            if (GlobalAssemblies.Instance.asmList.Any(x => x.pageId == pageId))
            {
                asb = GlobalAssemblies.Instance.asmList.Find(x => x.pageId == pageId).asm;
                assemblyId = asb.FullName;
            }
            else
            {

                bodyresult = S.CooTagRelace(bodyresult);
                bodyresult = Stupid.ParseTemplate2(bodyresult, subpats);
                using (StringReader sr = new StringReader(bodyresult))
                {

                    string generatedAssembly = Host.ParseAndCompileTemplate2(new string[] {
                    "BriviRix.exe",
                    "CyvaVel.WcfCommon.dll" }, sr);
                    AssemblyItem ai = new AssemblyItem();
                    ai.asm = Assembly.LoadFrom(generatedAssembly);
                    asb = ai.asm;
                    ai.asmDllPath = generatedAssembly;
                    ai.asmPath = path;
                    ai.categoryId = cateId;
                    ai.asmName = asb.FullName;
                    ai.lastUpdateTime = File.GetLastWriteTime(path);
                    ai.pageId = pageId;
                    GlobalAssemblies.Instance.asmList.Add(ai);
                }
                assemblyId = asb.FullName;
            }
            if (assemblyId == null)
            {
                MessageBox.Show(Host.ErrorMessage);
            }
        }


        private RazorEngine<RazorTemplateBase> CreateHost()
        {
            if (Host != null)
            {
                return Host;
            }

            Host = RazorEngineFactory<RazorTemplateBase>.CreateRazorHostInAppDomain();
            if (Host == null)
            {
                MessageBox.Show("Unable to load Razor Template Host");
            }
            return Host;
        }

        private void RenderHtml()
        {
            Type[] c = asb.GetTypes();
            // This takes the first type in the generated assembly as the template class.
            object r = Activator.CreateInstance(c[0]);
            RazorTemplateBase template = r as RazorTemplateBase;
            try
            {
                template.Context = Context;
                template.Execute();
            }
            catch (Exception ex)
            {
                SysLog.LogTxt(ex.ToString());
                MessageBox.Show("页面存在错误,请查看错误日志");
            }
            finally
            {
                template.Response.Dispose();
            }
            string result = template.Response.ToString();
            if (result == null)
            {
                MessageBox.Show(Host.ErrorMessage);
                return;
            }
            result = nonBodyPart.Replace(@"{{body}}", result);
            this.mainBrowser.Dispatcher.BeginInvoke((Action)delegate()
            {
                this.mainBrowser.NavigateToString(result);
            });
        }

        public void Dispose()
        {
            mainBrowser.Dispose();
            //clear scripting interop
            Window window = GetWindowElement(mainBrowser);
            if (window == null)
                return;
            
            // This reflects into non-public WPF fields to reach the window's keyboard input sites.
            // It depends on those internal field names staying the same.
            var swh = typeof(Window).GetField("_swh", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window);

            var src = swh.GetType().GetField("_sourceWindow", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(swh);

            var children = src.GetType().GetField("_keyboardInputSinkChildren", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(src);
            var kic = children as System.Collections.Generic.IEnumerable<IKeyboardInputSite>;
            if (kic == null) return;

            // This unregisters the browser's input site so the window no longer holds it after the
            // browser is disposed.
            var browserSite = kic.FirstOrDefault(s => object.ReferenceEquals(s.Sink, mainBrowser));
            if (browserSite != null)
                browserSite.Unregister();
        }

        private static Window GetWindowElement(DependencyObject element)
        {
            // This walks up the visual tree until it reaches a Window, and returns null if there
            // is none.
            while (element != null && !(element is Window))
                element = VisualTreeHelper.GetParent(element);
            return element as Window;
        }

        private void MetroWindow_Closing(object sender, CancelEventArgs e)
        {
            Dispose();
        }
    }
}
