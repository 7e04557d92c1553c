using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using RazorHosting;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfClient.ClientCore;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// Compiles and renders a page template for ComplexWnd and ViewFlow the way PopWindow does:
    /// the page is merged into its Layout, css links made absolute, scripts inlined, the
    /// body rel="coo" compiled with RazorHosting (cached per pageId in GlobalAssemblies) and the
    /// rest kept around "{{body}}".
    /// </summary>
    public static class TemplatePage
    {
        public static Assembly Compile(string path, int cateId, int pageId, List<CooItemPatternDTO> subpats, out string nonBodyPart)
        {
            nonBodyPart = string.Empty;
            string content = File.ReadAllText(path, Encoding.UTF8);
            string cssPrefix = "file:///" + Regex.Replace(S.BaseDirectory(), "\\\\+", "/") + "template/";
            string name = new Regex("Layout\\s*?=\\s*?\"~/Views/([^\"]*?)\"").Match(content).Groups[1].Value.Replace("/", "\\");
            if (!File.Exists(S.BaseDirectory() + "template\\Views\\" + name))
            {
                return null;
            }
            content = File.ReadAllText(S.BaseDirectory() + "template\\Views\\" + name, Encoding.UTF8).Replace("@RenderBody();", content);
            content = Regex.Replace(content, "@\\{[^\\}]+Layout\\s*?=[^\\}]+\\}", "");
            content = Regex.Replace(content, "css\\/[-_a-z\\.0-9\\/\\\\]+\\.css", m => cssPrefix + m.Value, RegexOptions.IgnoreCase);
            content = Regex.Replace(content, "<\\s*?base[^>]+>", string.Empty, RegexOptions.IgnoreCase);
            content = Regex.Replace(content, "<script[^<>]+src=\"([^\"]+)\"[^>]*>\\s*?<\\/script>",
                m => "  <script type=\"text/javascript\" >"
                    + File.ReadAllText(S.BaseDirectory() + "\\template\\js\\" + m.Groups[1].Value, Encoding.UTF8) + "</script>");
            string bodyPattern = "<body\\s+rel=\"coo\"[^>]*?>[\\s\\S]+<\\/body>";
            string bodypart = Regex.Match(content, bodyPattern, RegexOptions.IgnoreCase).Value;
            nonBodyPart = Regex.Replace(content, bodyPattern, "{{body}}", RegexOptions.IgnoreCase);

            var cached = GlobalAssemblies.Instance.asmList.Find(x => x.pageId == pageId && string.IsNullOrWhiteSpace(x.sysASMid));
            if (cached != null)
            {
                return cached.asm;
            }
            var host = RazorEngineFactory<RazorTemplateBase>.CreateRazorHostInAppDomain();
            host.Configuration.CompileToMemory = false;
            host.Configuration.TempAssemblyPath = S.BaseDirectory() + "asm\\";
            // A combined page's part for page N (from its div id="__pN" to the next page's) takes its
            // {Coo:..} tags with the views' "M." bound to that page's context __MN, and its fields
            // mapped to the row members of that page (its own fields, as ComplexWnd reads its rows).
            bodypart = Regex.Replace(bodypart, "<div id=\"__p(\\d+)\"[\\s\\S]*?(?=<div id=\"__p\\d+\"|$)",
                m => Stupid.ParseTemplate2(S.CooTagRelace(m.Value, Convert.ToInt32(m.Groups[1].Value)),
                    PagePatterns(Convert.ToInt32(m.Groups[1].Value))));
            bodypart = Stupid.ParseTemplate2(S.CooTagRelace(bodypart), subpats);
            using (StringReader sr = new StringReader(bodypart))
            {
                var result = host.ParseAndCompileTemplate2(new string[] { "BriviRix.exe", "CyvaVel.WcfCommon.dll" }, sr);
                if (result == null)
                {
                    SysLog.LogTxt(host.ErrorMessage);
                    return null;
                }
                var asmItem = new AssemblyItem();
                asmItem.asm = Assembly.LoadFrom(result);
                asmItem.asmDllPath = result;
                asmItem.asmPath = path;
                asmItem.categoryId = cateId;
                asmItem.asmName = asmItem.asm.FullName;
                asmItem.lastUpdateTime = File.GetLastWriteTime(path);
                asmItem.pageId = pageId;
                GlobalAssemblies.Instance.asmList.Add(asmItem);
                return asmItem.asm;
            }
        }

        /// <summary>The fields a page's elements show, ordered by ID: the members v0.. of its rows.</summary>
        public static List<CooItemPatternDTO> PagePatterns(int pId)
        {
            var elements = CacheDataService.listCooPageElementDTOs().Where(x => x.pageId == pId).Select(x => x.patternId).ToList();
            return CacheDataService.listPatternDTOs().Where(x => elements.Contains(x.ID)).OrderBy(x => x.ID).ToList();
        }

        /// <summary>Runs the compiled body with the given Context and puts it back into the page.</summary>
        public static string Render(Assembly asb, object context, string nonBodyPart)
        {
            var instance = Activator.CreateInstance(asb.GetTypes()[0]) as RazorTemplateBase;
            try
            {
                instance.Context = context;
                instance.Execute();
            }
            catch (Exception ex)
            {
                SysLog.LogTxt(ex.ToString());
            }
            finally
            {
                instance.Response.Dispose();
            }
            return nonBodyPart.Replace("{{body}}", instance.Response.ToString());
        }
    }
}
