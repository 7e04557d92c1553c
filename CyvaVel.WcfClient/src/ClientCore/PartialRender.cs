/*
 * Turns a page ID into HTML by compiling and running a Razor template. The constructor finds the
 * page and its category in CacheDataService lists. Render then calls renderListPage for ListWindow
 * pages or renderSystemPage for page type 102, and returns an empty string for any other type.
 * Both paths read a .cshtml file from template\Views under S.BaseDirectory(), inline referenced
 * script files, compile the result through Host, and keep the loaded assembly in GlobalAssemblies
 * keyed by pageId so later renders of that page reuse it. Before compiling, the list path also
 * expands nested-page blocks and listing tables with item patterns from the page's List child
 * page.
 */
using CyvaVel.Core;
using CyvaVel.WcfCommon.DTO;
using RazorHosting;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient.ClientCore
{
    public class PartialRender
    {
        /// <summary>
        /// Handed to the compiled template before it executes; this class does not read it
        /// otherwise.
        /// </summary>
        public object Context { get; set; }

        public int pageId { get; set; }

        /// <summary>
        /// Compiles template source into an assembly and supplies ErrorMessage, which both render
        /// paths return on failure.
        /// </summary>
        RazorEngine<RazorTemplateBase> Host { get; set; }

        public PartialRender(object o, int pageId, RazorEngine<RazorTemplateBase> host)
        {
            Context = o;
            this.pageId = pageId;
            Host = host;
            // The page and its category are looked up once, from cached lists. If no page has this
            // ID, cpage stays null, category is not looked up, and Render returns an empty string.
            cpage = CacheDataService.listCooPageDTOs().Find(x => x.ID == pageId);
            if (cpage != null)
                category = CacheDataService.listCategory().Find(x => x.ID == cpage.categoryId);
        }

        CooPageDTO cpage;

        /// <summary>
        /// Read as category.eName when building template paths, so both render methods expect the
        /// page's categoryId to match a cached category.
        /// </summary>
        CooCategoryDTO category;

        public string Render()
        {
            var html = string.Empty;
            if (cpage == null) return html;
            var page = cpage;
            // pageType is nullable; a null value falls to default and the result stays empty.
            switch (page.pageType)
            {
                case ConstValue.PageType.ListWindow:
                    html = renderListPage();
                    break;
                case 102:
                    html = renderSystemPage();
                    break;
                default:
                    break;
            }
            return html;
        }

        private string renderListPage()
        {
            string html = string.Empty;
            var patterns = CacheDataService.listPatternDTOs();
            var elements = CacheDataService.listCooPageElementDTOs();
            // Child pages are those whose parentId equals this page's ID.
            var childPages = CacheDataService.listCooPageDTOs().Where(x => x.parentId == pageId).ToList();
            Dictionary<int, CooPageDTO> typePages = new Dictionary<int, CooPageDTO>();
            // The first child page of each pageType wins, and later duplicates are ignored. The
            // lookups below need a child of type 14, or typePages[ConstValue.PageType.List] throws KeyNotFoundException.
            foreach (var item in childPages)
            {
                if (!typePages.Keys.Contains(item.pageType.Value))
                {
                    typePages.Add(item.pageType.Value, item);
                }
            }

            /*   子模块    */
            List<CooItemPatternDTO> subpats = patterns.SelectMany(c => elements, (c, d) => new { c, d }).Where(a => a.c.ID == a.d.patternId && a.d.pageId == typePages[ConstValue.PageType.List].ID && (a.d.isRelated.HasValue ? !a.d.isRelated.Value : true)).Select(a => a.c).OrderBy(x => x.ID).ToList();
            // Maps a categoryId to the related patterns (isRelated true) on the List child page;
            // subpats above holds the unrelated ones, where a null isRelated counts as unrelated,
            // ordered by ID.
            Dictionary<int, List<CooItemPatternDTO>> relatedPatterns = new Dictionary<int, List<CooItemPatternDTO>>();
            /*   相关模块   */
            var realtedpats = patterns.SelectMany(c => elements, (c, d) => new { c, d }).Where(a => a.c.ID == a.d.patternId && a.d.pageId == typePages[ConstValue.PageType.List].ID && (a.d.isRelated.HasValue ? a.d.isRelated.Value : false)).Select(a => a.c).ToList();
            // For example, related patterns with categoryIds 3, 3 and 7 give keys 3 and 7, with
            // key 3 holding two patterns.
            var ids = realtedpats.Select(x => x.categoryId.Value).Distinct().ToList();

            foreach (var id in ids)
            {
                relatedPatterns.Add(id, realtedpats.Where(x => x.categoryId == id).ToList());
            }
            // With eName "news" and pageName "Index", this reads
            // template\Views\news\List_Index.cshtml under the base directory.
            string templateFile = S.BaseDirectory() + "template\\Views\\" + category.eName + "\\List_" + cpage.pageName + ".cshtml";
            var templateHtml = string.Empty;
            using (var sr = new System.IO.StreamReader(templateFile, Encoding.UTF8))
            {
                templateHtml = sr.ReadToEnd();
            }

            ///js replace
            templateHtml = Regex.Replace(templateHtml, @"<script[^<>]+src=""([^""]+)""[^>]*>\s*?<\/script>",
            match =>
            {
                var fileContent = string.Empty;
                var filepath = string.Empty;
                // Each script tag with a src attribute is replaced by an inline script holding
                // that file's text, read from template\js under the base directory; src="a.js"
                // reads BaseDirectory + "\template\js\a.js". A missing file makes the StreamReader
                // throw out of Render.
                filepath = S.BaseDirectory() + "\\template\\js\\" + match.Groups[1].Value;

                using (var sr = new System.IO.StreamReader(filepath, Encoding.UTF8))
                {
                    fileContent = sr.ReadToEnd();
                }
                return "  <script type=\"text/javascript\" >" + fileContent + "</script>";
            });

            var razorSrc = S.CooTagRelace(templateHtml);

            /*  嵌套的模板解析  */
            razorSrc = Regex.Replace(razorSrc, @"(?isx)<div[^>]*name=""__s(\d+)""[^>]*class=""nestedPage""[^>]*>(?><div[^>]*>(?<Open>)|</div>(?<-Open>)|(?:(?!</?div\b).)*)*(?(Open)(?!))</div>", match =>
                {
                    // The pattern's balancing groups match a whole div named __sN with class
                    // nestedPage, inner divs included. N picks the relatedPatterns entry with that
                    // categoryId, and an unknown N gets an empty list. Digits that fail IsInt
                    // remove the block.
                    if (!match.Groups[1].Value.IsInt()) return string.Empty;
                    var i = Convert.ToInt32(match.Groups[1].Value);
                    return Stupid.ParseTemplate2(match.Value, relatedPatterns.ContainsKey(i) ? relatedPatterns[i] : new List<CooItemPatternDTO>());
                }, RegexOptions.IgnoreCase);


            /*普通栏目页嵌套模块（广告除外）*/
            razorSrc = Regex.Replace(razorSrc, @"(?isx)<table[^>]*class=""listing""[^>]*>(?><table[^>]*>(?<Open>)|</table>(?<-Open>)|(?:(?!</?table\b).)*)*(?(Open)(?!))</table>", match =>
            {
                // Every listing table, with any tables nested inside it, is rewritten from the
                // same unrelated patterns.
                return Stupid.ParseTemplate2(match.Value, subpats);
            }, RegexOptions.IgnoreCase);

            Assembly assB;
            // Once an entry for this pageId with a blank sysASMid exists, the template is not
            // compiled again; Find then takes the first entry with that pageId.
            if (GlobalAssemblies.Instance.asmList.Any(x => x.pageId == pageId && string.IsNullOrWhiteSpace(x.sysASMid)))
            {
                assB = GlobalAssemblies.Instance.asmList.Find(x => x.pageId == pageId).asm;
            }
            else
            {
                string cs;
                using (var sr = new StringReader(razorSrc))
                {
                    // The processed razorSrc is compiled, so the tag rewriting and nested
                    // expansion above reach the compiled output.
                    cs = Host.ParseAndCompileTemplate2(new string[] { "BriviRix.exe", "CyvaVel.WcfCommon.dll" }, sr);
                }
                // The new entry records the compiled DLL path, the template path and its write
                // time, and the category and page. It then joins the shared list that the lookup
                // above searches.
                AssemblyItem asmb = new AssemblyItem();
                asmb.asm = Assembly.LoadFrom(cs);
                assB = asmb.asm;
                asmb.asmDllPath = cs;  // assmeydll 路径

                asmb.asmPath = templateFile;  //assemly.cshtml 路径
                asmb.categoryId = cpage.categoryId.Value;
                asmb.asmName = assB.FullName;
                asmb.lastUpdateTime = System.IO.File.GetLastWriteTime(templateFile);
                asmb.pageId = pageId;
                GlobalAssemblies.Instance.asmList.Add(asmb);
            }
            if (assB.FullName == null)
            {
                return Host.ErrorMessage;
            }

            Type[] types = assB.GetTypes();

            // Only the first type in the compiled assembly is created, and it must derive from
            // RazorTemplateBase.
            RazorTemplateBase instanceB = Activator.CreateInstance(types[0]) as RazorTemplateBase;
            try
            {
                instanceB.Context = Context;
                instanceB.Execute();
            }
            catch (Exception)
            {
                // Any exception from Execute gives ErrorMessage instead of partial output; the
                // finally block still disposes Response.
                return Host.ErrorMessage;
            }
            finally
            {
                // Response is disposed before ToString is read. Whatever the writer returns after
                // disposal becomes the HTML.
                instanceB.Response.Dispose();
            }
            html = (instanceB.Response).ToString();

            if (html == null) html = Host.ErrorMessage;

            return html;
        }

        /// <summary>
        /// Builds a system page the same way as a list page but from a Sys_ template. Only scripts
        /// are inlined; there is no tag rewriting or nested expansion before compiling.
        /// </summary>
        private string renderSystemPage()
        {
            string html = string.Empty;
            string templateFile = S.BaseDirectory() + "template\\Views\\" + category.eName + "\\Sys_" + cpage.pageName + ".cshtml";
            var templateHtml = string.Empty;
            using (var sr = new System.IO.StreamReader(templateFile, Encoding.UTF8))
            {
                templateHtml = sr.ReadToEnd();
            }

            templateHtml = Regex.Replace(templateHtml, @"<script[^<>]+src=""([^""]+)""[^>]*>\s*?<\/script>",
                match =>
                {
                    var fileContent = string.Empty;
                    var filepath = string.Empty;
                    filepath = S.BaseDirectory() + "\\template\\js\\" + match.Groups[1].Value;

                    using (var sr = new System.IO.StreamReader(filepath, Encoding.UTF8))
                    {
                        fileContent = sr.ReadToEnd();
                    }
                    return "  <script type=\"text/javascript\" >" + fileContent + "</script>";
                });

            Assembly assB;
            // The cache key is pageId alone, as in renderListPage, so the first stored assembly
            // for this page is used whichever render path built it.
            if (GlobalAssemblies.Instance.asmList.Any(x => x.pageId == pageId && string.IsNullOrWhiteSpace(x.sysASMid)))
            {
                assB = GlobalAssemblies.Instance.asmList.Find(x => x.pageId == pageId).asm;
            }
            else
            {
                string cs;
                using (var sr = new StringReader(templateHtml))
                {
                    cs = Host.ParseAndCompileTemplate2(new string[] { "BriviRix.exe", "CyvaVel.WcfCommon.dll" }, sr);
                }
                AssemblyItem asmb = new AssemblyItem();
                asmb.asm = Assembly.LoadFrom(cs);
                assB = asmb.asm;
                asmb.asmDllPath = cs;  // assmeydll 路径

                asmb.asmPath = templateFile;  //assemly.cshtml 路径
                asmb.categoryId = cpage.categoryId.Value;
                asmb.asmName = assB.FullName;
                asmb.lastUpdateTime = System.IO.File.GetLastWriteTime(templateFile);
                asmb.pageId = pageId;
                GlobalAssemblies.Instance.asmList.Add(asmb);
            }
            if (assB.FullName == null)
            {
                return Host.ErrorMessage;
            }

            Type[] types = assB.GetTypes();

            RazorTemplateBase instanceB = Activator.CreateInstance(types[0]) as RazorTemplateBase;
            try
            {
                instanceB.Context = Context;
                instanceB.Execute();
            }
            catch (Exception)
            {
                return Host.ErrorMessage;
            }
            finally
            {
                instanceB.Response.Dispose();
            }

            // Read after the finally block has disposed Response, as in renderListPage.
            html = (instanceB.Response).ToString();

            if (html == null) return Host.ErrorMessage;


            return html;
        }

    }
}
