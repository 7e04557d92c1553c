/*
 * Builds an HTML list page from a Razor template and shows it in the window's embedded browser.
 * createAssembly reads the list template for the current search page, points its base href at the
 * local template folder, inlines its scripts and injects the most-used tags. It then reuses the
 * compiled assembly stored for this pageId in GlobalAssemblies, or compiles the template to a DLL
 * and registers it. RenderHtml runs the first type in that assembly against the shared Context and
 * loads the output into the browser. LoadingMainWindow sets the title from a background worker,
 * then sets up the view, renders, and routes the page's right-click to the window's own context
 * menu.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using CyvaVel.WcfClient.ClientCore.Caching;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon.DTO;
using System.Text.RegularExpressions;
using System.Reflection;

using RazorHosting;

using System.Dynamic;
using System.CodeDom.Compiler;
using Window = MahApps.Metro.Controls.MetroWindow;
using System.ComponentModel;
using CyvaVel.WcfClient.ClientCore;
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// SelectWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SelectWindow : Window
    {
        private void createAssembly(){
            Host = CreateHost();
            if (Host is null)
            {
                return;
            }
            // The template is compiled to a DLL under the asm folder, so Assembly.LoadFrom below
            // can load it by path.
            Host.Configuration.CompileToMemory = false;
            Host.Configuration.TempAssemblyPath = Directory.GetCurrentDirectory() + @"\asm\";

            string tempateContent;
            string strTempate = "";
            // For example, pageName "Coo_Search" gives TemplateBaseFolder +
            // "List_Coo_List.cshtml".
            string path = TemplateBaseFolder + "List_" + this.pageName.Replace("_Search", "_List") + ".cshtml";


            using (StreamReader sr = new StreamReader(path,Encoding.UTF8))
            {
                tempateContent = sr.ReadToEnd();
                strTempate = tempateContent;
            }

        
            string dllPath = System.IO.Directory.GetCurrentDirectory();

            dllPath = System.Text.RegularExpressions.Regex.Replace(dllPath, @"\\+", "/");

            string exeDir = @" <base href=""file:///" + dllPath + @"/template/"" />";

            // Replacing the template's base tag makes relative links and images resolve against
            // the local template folder.
            strTempate = Regex.Replace(strTempate, @"<\s*?base[^>]+" + ">", (exeDir), RegexOptions.IgnoreCase);

            strTempate = Stupid.ParseTemplate( strTempate, subpats, out outViewJoins);

            // Each external script tag is replaced by the file's contents, read from template\js
            // plus its src value; a missing file throws here.
            strTempate = Regex.Replace(strTempate, @"<script[^<>]+src=""([^""]+)""[^>]*>\s*?<\/script>", new MatchEvaluator(delegate(Match match)
            {
                string content = string.Empty;
                string jsFile = string.Empty;
                jsFile = Directory.GetCurrentDirectory() + "\\template\\js\\" + match.Groups[1].Value;
                using (StreamReader sr = new StreamReader(jsFile, Encoding.UTF8))
                {
                    content = sr.ReadToEnd();
                }

                // The "@" is doubled so Razor prints a literal @ instead of treating the
                // JavaScript as code.
                content = content.Replace("@", "@@");
              return "  <script type=\"text/javascript\" >" + content + "</script>";
            }));

            //替换常用标签
            Regex taglistRegex = new Regex(@"var\s+taglist\s*?=\s*?[^;]+;", RegexOptions.IgnoreCase);
            var taglist = CacheDataService.listTags(this.cateId);
            // Keeps the 20 tags with the highest tagCount, or fewer if the category has fewer.
            taglist = (from x in taglist
                             orderby x.tagCount descending
                             select x).Take(20).ToList<CooTagNormalDTO>(); 
               
            
            // The inner call produces JSON array text and the outer call wraps it as a JSON string
            // literal, so the page's script receives a string it must parse. EscapeHtml escapes
            // characters such as < so the literal cannot end the script block, and "@" is doubled
            // for Razor.
            string taglistLiteral = JsonConvert.SerializeObject(JsonConvert.SerializeObject(taglist),
                new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeHtml }).Replace("@", "@@");
            // A lambda is used instead of a replacement string, so any "$" in the literal is not
            // read as a substitution.
            strTempate = Regex.Replace(strTempate, @"var\s+taglist\s*?=\s*?[^;]+;", m => "var taglist=" + taglistLiteral + ";");


            // The greedy [\s\S]+ runs to the last </body> in the template.
            Regex bodyRegex = new Regex(@"<body\s+rel=""coo""[^>]*?>[\s\S]+<\/body>", RegexOptions.IgnoreCase);
            string bodyPart = bodyRegex.Match(strTempate).Value;
            // nonBodyPart keeps the template with that body replaced by the {{body}} placeholder.
            this.nonBodyPart = Regex.Replace(strTempate, @"<body\s+rel=""coo""[^>]*?>[\s\S]+<\/body>", "{{body}}", RegexOptions.IgnoreCase);
            int bodyLen = bodyPart.Length;


            // The template is read and rewritten even on a cache hit, but only a miss compiles it.
            if ( GlobalAssemblies.Instance.asmList.Any(x => x.pageId == this.pageId))
            {
                asb = GlobalAssemblies.Instance.asmList.Find(x => x.pageId == this.pageId).asm;
            }
            else {
                using (System.IO.StringReader stringReader = new System.IO.StringReader(strTempate))
                {
                    // The array gives the assemblies the compiled template may reference; the call
                    // returns the path of the produced DLL.
                    string dllFilePath = Host.ParseAndCompileTemplate2(new string[] { "BriviRix.exe", "CyvaVel.WcfCommon.dll" }, stringReader);
                    AssemblyItem asbinfo = new AssemblyItem();
                    asbinfo.asm = Assembly.LoadFrom(dllFilePath);
                    asb = asbinfo.asm;

                    asbinfo.asmDllPath = dllFilePath;
                    asbinfo.asmPath   = path;
                    asbinfo.categoryId = this.cateId;
                    asbinfo.asmName   = asb.FullName;
                    asbinfo.lastUpdateTime = File.GetLastWriteTime(path);
                    asbinfo.pageId   = this.pageId;
                    GlobalAssemblies.Instance.asmList.Add(asbinfo);

                }

            }
            
            assemblyId =  asb.FullName;
            if (assemblyId == null)
            {
                MessageBox.Show(Host.ErrorMessage);
            }
        }


        private void RenderHtml()
        {

            // Each comma in statisticStr is padded with spaces on both sides.
            Context.statisticStr = Context.statisticStr.Replace(",", "     ,      ");


            Type[] typesInAsm = asb.GetTypes();


            // The generated template class must be the first type in the assembly.
            RazorTemplateBase page = Activator.CreateInstance(typesInAsm[0]) as RazorTemplateBase;



            try
            {
                page.Context = Context;
                page.Execute();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            finally
            {
                // The finally block disposes the response whether Execute succeeds or throws.
                page.Response.Dispose();
            }

            string result = page.Response.ToString();
            if (result == null)
            {
                MessageBox.Show(Host.ErrorMessage);
                return;
            }

            this.mainBrowser.NavigateToString(result);

        }

        private void LoadingMainWindow()
        {
            BackgroundWorker bkWk = new BackgroundWorker();
            bkWk.DoWork += (o, ea) =>

            {

                // The delay runs off the UI thread, so the loading animation keeps moving. The
                // title update is sent back through the Dispatcher because DoWork has no access to
                // UI elements.
                System.Threading.Thread.Sleep(1000);

                this.Dispatcher.BeginInvoke(new Action(() =>
                                    {
                                        companyId = idCM.Get<int>("company");

                                        CompanyDTO admC = CacheDataService.GetCurrentAdmin();
                                        string name = CacheDataService.GetCurrentXingming();
 

                                        this.Title = S.G("preTitle") + S.G("split") + name + S.G("split") + admC.cname;

                 }));




            };

            // Search view and menus are set up before rendering. The pager is reset before
            // TotalCount is set from the first page of 10 items starting at 0.
            bkWk.RunWorkerCompleted += (o, ea) =>
                {

                    loadSearchView();
                    ContextMenuInit();

                    ItemOrderInit();

                    z.checkCacheTime(cisf.Instance.startCache());

                    LoadingGif.Visibility = Visibility.Hidden;

                    this.gridPaging1.ResetPageIndex();

                    this.gridPaging1.TotalCount = loadListCooItem(this.listSearchConditions, 0, 10);

                    RenderHtml();

                   
                    
                    // NavigateToString replaces the document, so the handler re-hooks the events
                    // of each new document once it loads.
                    this.mainBrowser.LoadCompleted += mainBrowser_LoadCompleted;

             

                    FramePart(2);




                };
            // The loading animation is shown before the worker starts and hidden in the completion
            // handler.
            LoadingGif.Visibility = Visibility.Visible;


            bkWk.RunWorkerAsync();
        }


        private void mainBrowser_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            _docEvent = mainBrowser.Document as mshtml.HTMLDocumentEvents2_Event;
            // The cast gives null when the document does not expose the HTML event interface, and
            // the hook is then skipped.
            if (_docEvent != null)
                _docEvent.oncontextmenu += _docEvent_oncontextmenu;
        }

        private bool _docEvent_oncontextmenu(mshtml.IHTMLEventObj pEvtObj)
        {
            this.mainBrowser.ContextMenu.IsOpen = true;
            // Returning false cancels the browser's own menu, so only the WPF context menu
            // appears.
            return false;
        }
    }
}
