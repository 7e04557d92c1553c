using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using System.Windows.Documents;
using System.Reflection;
using Microsoft.CSharp;
using System.CodeDom.Compiler;
using System.Linq;
using CyvaVel.WcfCommon.DTO;
using RazorHosting;
using System.Net.Cache;

using System.IO;
using System.Text.RegularExpressions;
using System.Text;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;
using CyvaVel.WcfClient.ClientCore.Caching;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.Core;
using Newtonsoft.Json;
using MahApps.Metro.Controls;
using CyvaVel.WcfCommon.Entities;



namespace CyvaVel.WcfClient
{
    public partial class ListWnd : MetroWindow, IDisposable
    {
        /// <param name="cj">视图信息</param>
        public ListWnd(int cid,
                        CooViewJoinDTO cj,
                       int pid,
                       string MetaData,
                       string s
                       )
        {
            this.cateId = cid;
            this.pageId = pid;
            this.htmlSelect = s;
            this._cj = cj;
            this.listSearchConditions = new List<SearchCondition>();
            this.listLogSearchConditions = new List<LogSearchCondition>();
            this.pSize = 10;
            this.pageNumber = 1;
            this.pageT = 0;
            // A page id not found here leaves cpage null, and building the path below then throws.
            this.cpage = CacheDataService.listCooPageDTOs(cateId).Find(x => x.ID == pageId);
            this.actionStr = new Dictionary<string, string>();
            this.idCM = new IsolatedCacheManager();
            this.bsf = new BusinessServiceFactory();
            this.cisf = new CooItemServiceFactory();
            this.cfilef = new CooFileServiceFactory();
            this.category = CacheDataService.listCategory().Find(x => x.ID == cateId);

            this.TemplateBaseFolder = S.BaseDirectory() + @"template\Views\" + this.category.eName + @"\";
            this.path = this.TemplateBaseFolder + "List_" + this.cpage.pageName + ".cshtml";
            //判断文件是否存在
            if (!File.Exists(this.path))
            {
                MessageBox.Show(S.G("No Template"));
                return;
            }

            InitializeComponent();

            // Ids read from MetaData replace cateId and pageId only after cpage, category and path
            // were already resolved from the constructor arguments.
            if (!string.IsNullOrWhiteSpace(MetaData))
            {

                Dictionary<string, string> loadWindowMDDic = new Dictionary<string, string>();
                loadWindowMDDic = JsonConvert.DeserializeObject<Dictionary<string, string>>(MetaData);
                if (loadWindowMDDic.Keys.Contains("cateId"))
                    cateId = Convert.ToInt32(loadWindowMDDic["cateId"]);
                if (loadWindowMDDic.Keys.Contains("pageId"))
                    pageId = Convert.ToInt32(loadWindowMDDic["pageId"]);
                if (loadWindowMDDic.Keys.Contains("listSearchConditions"))
                {
                    listSearchConditions = JsonConvert.DeserializeObject<List<SearchCondition>>(loadWindowMDDic["listSearchConditions"]);
                }
                // Empty Date and DateTime conditions must be removed before display, or they would
                // act as filters with no value. A sort-only condition has no val1 and stays.
                this.listSearchConditions.RemoveAll(x => x.val1 != null && x.val1.ToString() == string.Empty && (x.pTypeId == ConstValue.PatternType.SmallText || x.pTypeId == ConstValue.PatternType.HTML));//Date与DateTime类型条件为空时，jsonSearchCondition.val1==new Hashtable(),故删掉
            }

            ListWndScriptingHelper listWndScriptingHelper = new ListWndScriptingHelper(this);
            mainBrowser.ObjectForScripting = listWndScriptingHelper;


            List<CooItemPatternDTO> itemPatterns = CacheDataService.listPatternDTOs();

            List<CooViewItemDTO> searchConditions = CacheDataService.listViewItems(cateId);
            List<CooViewListDTO> listviews = CacheDataService.ListViews(cateId);

            this.listCooCategories = CacheDataService.listCategory();
            this.elements = CacheDataService.listCooPageElementDTOs();

            List<CooPageDTO> allPages = CacheDataService.listCooPageDTOs();
            this.pages = allPages.Where(x => x.parentId == this.pageId).ToList();
            // Only the first child page of each page type is kept.
            Dictionary<int, CooPageDTO> typePages = new Dictionary<int, CooPageDTO>();
            foreach (var one in this.pages)
            {
                if (!typePages.Keys.Contains((int)one.pageType))
                {
                    typePages.Add((int)one.pageType, one);
                }
            }

            // Stops when the page is not among the pages this category allows.
            List<CooPageDTO> pageDTOs = CacheDataService.allowPages(cateId, 10);

            var pages = pageDTOs.Where(x => x.ID == pid).ToList();

            if (pages == null || pages.Count == 0)
            {
                MessageBox.Show("无此权限");
                return;
            }
            this.pageName = pages[0].pageName;

            // Without a type-14 child page, nothing is compiled or loaded.
            if (!typePages.Keys.Contains(14))
                return;

            // subpats are the patterns placed on the type-14 child page that are not marked
            // related, ordered by ID. patternMapping below maps each pattern ID to its index in
            // this list.
            this.subpats = itemPatterns.SelectMany(c => elements, (c, d) => new { c = c, d = d }).Where
                (a => (a.c.ID == a.d.patternId)&&(a.d.pageId == typePages[ConstValue.PageType.List].ID) && (a.d.isRelated.HasValue ? (!a.d.isRelated.Value) : true)).
                Select(a => a.c).OrderBy(x => x.ID).ToList();
            this.relatedPatterns = new Dictionary<int, List<CooItemPatternDTO>>();
            List<CooItemPatternDTO> items = itemPatterns.SelectMany(c => elements, (c, d) => new { c = c, d = d }).
                Where(a => ((a.c.ID == a.d.patternId)&&(a.d.pageId == typePages[ConstValue.PageType.List].ID) && (a.d.isRelated == true))).Select(a => a.c).ToList();

            List<int> cateIds = items.Select(x => x.categoryId.Value).Distinct().ToList();
            List<CooPageDTO> relatedPages = allPages.Where(x => x.parentId == typePages[ConstValue.PageType.List].ID).ToList();
            foreach (CooPageDTO one in relatedPages)
            {
                List<CooItemPatternDTO> relatedItems = itemPatterns.SelectMany(c => elements, (c, d) => new { c = c, d = d }).
                   Where(a => ((a.c.ID == a.d.patternId) && (a.d.pageId == one.ID))).Select(a => a.c).ToList();
                // Keyed by the related page's category; two related pages with the same category
                // make Add throw.
                this.relatedPatterns.Add(one.categoryId.Value, relatedItems);
            }


            this.patternMapping = new Dictionary<int, int>();
            for (int i = 0; i < this.subpats.Count; i++)
            {
                this.patternMapping.Add(this.subpats[i].ID, i);
            }



            // Compile errors are logged and shown. Loading2 runs only after a successful compile.
            bool error = false;
            try
            {
                createAssembly();
            }
            catch (Exception e)
            {
                error = true;
                SysLog.LogTxt(e.ToString());
                MessageBox.Show(@"页面存在错误,请查看错误日志");
            }
            if (!error)
                Loading2();
        }

        private void createAssembly()
        {
            this.Host = CreateHost();
            this.Host.Configuration.CompileToMemory = false;
            this.Host.Configuration.TempAssemblyPath = S.BaseDirectory() + @"asm\";
            if (this.Host == null)
                return;

            this.path = this.TemplateBaseFolder + "List_" + this.cpage.pageName + ".cshtml";
            string frameworkCode = string.Empty;
            string template = string.Empty;

            using (StreamReader sr = new StreamReader(this.path, Encoding.UTF8))
            {
                template = sr.ReadToEnd();
            }

            string property = S.BaseDirectory();

            property = Regex.Replace(property, @"\\+", @"/");
            string cssPrefix = string.Empty;
            cssPrefix = @"file:///" + property + @"template/";
             property = @" <base href=""file:///" +property+ @"template/"" />";


            // A layout of "~/Views/Shared/_L.cshtml" yields frameworkPath Shared\_L.cshtml.
            Regex regexViewName = new Regex(@"Layout\s*?=\s*?""~/Views/([^""]*?)""");
            string frameworkPath = regexViewName.Match(template).Groups[1].Value.Replace(@"/", @"\");
            if (!File.Exists(S.BaseDirectory()+@"template\Views\" + frameworkPath))
            {
                MessageBox.Show(S.G("No Template"));
                return;
            }

            using (StreamReader sr = new StreamReader(
                  S.BaseDirectory()+ @"template\Views\" + frameworkPath, Encoding.UTF8))
            {
                frameworkCode = sr.ReadToEnd();
            }

            // The page is placed where the layout calls @RenderBody();. The Layout code block is
            // then removed so the merged text no longer points to a layout.
            template = frameworkCode.Replace("@RenderBody();", template);
            template = Regex.Replace(template, @"@\{[^\}]+Layout\s*?=[^\}]+\}", "");


            property = string.Empty;
            template = Regex.Replace(template, @"css\/[-_a-z\.0-9\/\\]+\.css",
                                             match => cssPrefix + match.Value,
                                              RegexOptions.IgnoreCase);
            template = Regex.Replace(template, @"url\(""([^""]+)""\)",
                                             match => @"url(""" + cssPrefix + match.Groups[1].Value + @""")",
                                              RegexOptions.IgnoreCase);
           

            // property was emptied above, so base tags are stripped. Resource paths are made
            // absolute through cssPrefix instead.
            template = Regex.Replace(template, @"<\s*?base[^>]+>",
                                             property, RegexOptions.IgnoreCase);

              
           //js 合并文件
            template = Regex.Replace(template, @"<script[^<>]+src=""([^""]+)""[^>]*>\s*?<\/script>",
                                             match =>
                                             {
                                                 string s = string.Empty;
                                                 string s2 = string.Empty;
                                                 s2 = S.BaseDirectory() + @"\template\js\" + match.Groups[1].Value;
                                                 using (StreamReader sr = new StreamReader(s2, Encoding.UTF8))
                                                     s = sr.ReadToEnd();
                                                  return "  <script type=\"text/javascript\" >" + s + "</script>";
                                             });
            Regex regexTaglist = new Regex(@"var\s+taglist\s*?=\s*?[^;]+;", RegexOptions.IgnoreCase);
            List<CooTagNormalDTO> taglist = CacheDataService.listTags(cateId);
            taglist = taglist.OrderByDescending(x => x.tagCount).Take(20).ToList();
            // The 20 most used tags are written into the page as a JSON text held in a script string literal.
            // The pattern ends at the first semicolon, so the original initializer must not
            // contain one.
            string taglistLiteral = JsonConvert.SerializeObject(JsonConvert.SerializeObject(taglist), new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeHtml });
            template = Regex.Replace(template, @"var\s+taglist\s*?=\s*?[^;]+;", match => "var taglist=" + taglistLiteral + ";");

            // Each @Html.Action with page="__p<digits>" is stored under that key and replaced by
            // {CooPage:__pN}. A repeated key makes Add throw.
            template = Regex.Replace(template, @"@Html\.Action\([^\)]+page\s*?=\s*?""(__p\d+)""[^\)]+\)",
                                             match =>
                                             {
                                                 actionStr.Add(match.Groups[1].Value, match.Value);
                                                 return "{CooPage:" + match.Groups[1].Value + "}";
                                             }, RegexOptions.IgnoreCase);


            Regex regexBody = new Regex(@"<body\s+rel=""coo""[^>]*?>[\s\S]+<\/body>", RegexOptions.IgnoreCase);
            string bodyPart = regexBody.Match(template).Value;
            // The body is cut out and replaced by a {{body}} placeholder. [\s\S]+ is greedy, so
            // the match runs to the last </body>.
            this.nonBodyPart = Regex.Replace(template, @"<body\s+rel=""coo""[^>]*?>[\s\S]+<\/body>", "{{body}}", RegexOptions.IgnoreCase);



          

            // Reuses an assembly already compiled for this page (one without sysASMid) and skips
            // parsing and compiling. This must stay after nonBodyPart is set, because the early
            // return still needs it.
            if (GlobalAssemblies.Instance.asmList.Any(x => ((x.pageId == pageId) && string.IsNullOrWhiteSpace(x.sysASMid))))
            {
                this.asb = GlobalAssemblies.Instance.asmList.Find(x => x.pageId == pageId).asm;
                assemblyId = asb.FullName;
                return;
            }


            bodyPart = S.CooTagRelace(bodyPart);

            // Matches a whole nestedPage div with all its inner divs. The Open group counts open
            // divs, and (?(Open)(?!)) rejects a match whose divs are unbalanced. The digits after
            // __np are used as a category id key into relatedPatterns. A non-numeric id removes
            // the block.
            bodyPart = Regex.Replace(bodyPart,
                                     @"(?isx)<div[^>]*name=""__np(\d+)""[^>]*class=""nestedPage[^>]*>" +
                                     @"(?><div[^>]*>(?<Open>)|</div>(?<-Open>)|(?:(?!</?div\b).)*)*(?(Open)(?!))</div>",
                                     match =>
                                     {
                                         if (!match.Groups[1].Value.IsInt())
                                             return string.Empty;
                                         int subPatId = Convert.ToInt32(match.Groups[1].Value);
                                         return Stupid.SubParseTemplate2(match.Value, relatedPatterns[subPatId]);
                                     }, RegexOptions.IgnoreCase);

            // Same balanced-group matching for listing tables. Each table, nested tables included,
            // is replaced by markup built from subpats.
            bodyPart = Regex.Replace(bodyPart,
                                     @"(?isx)<table[^>]*class=""listing[^>]*>" +
                                     @"(?><table[^>]*>(?<Open>)|</table>(?<-Open>)|(?:(?!</?table\b).)*)*(?(Open)(?!))</table>",
                                     match => Stupid.ParseTemplate2(match.Value, this.subpats), RegexOptions.IgnoreCase);

            using (StringReader sr = new StringReader(bodyPart))
            {
                string assemblyName = Host.ParseAndCompileTemplate2(new string[]
                                    {
                                        "BriviRix.exe",
                                        "CyvaVel.WcfCommon.dll",
                                        "PresentationFramework.dll",
                                        "PresentationCore.dll",
                                        "WindowsBase.dll",
                                        "System.Xaml.dll"
                                    }, sr);

                // The compiled assembly is registered with the template's last write time, so
                // later windows for this page can reuse it.
                AssemblyItem jF = new AssemblyItem();
                jF.asm = Assembly.LoadFrom(assemblyName);
                this.asb = jF.asm;
                jF.asmDllPath = assemblyName;
                jF.asmPath = this.path;
                jF.categoryId = this.cateId;
                jF.asmName = this.asb.FullName;
                jF.lastUpdateTime = File.GetLastWriteTime(this.path);
                jF.pageId = this.pageId;
                GlobalAssemblies.Instance.asmList.Add(jF);
            }

            assemblyId = asb.FullName;
            if (assemblyId == null)
                MessageBox.Show(Host.ErrorMessage);
        }

        private RazorEngine<RazorTemplateBase> CreateHost()
        {
            if (this.Host != null)
            {
                return this.Host;
            }
            // The Razor host is created once, in its own AppDomain, and reused on later calls.
            this.Host = RazorEngineFactory<RazorTemplateBase>.CreateRazorHostInAppDomain();
            if (this.Host == null)
            {
                MessageBox.Show("Unable to load Razor Template Host");
            }
            return this.Host;
        }
    }
}
