using Castle.Components.DictionaryAdapter;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfCommon.DTO;
using RazorHosting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient
{
    public class HTMLRazorEngine
    {
        private RazorEngine<RazorTemplateBase> Host { set; get; }

        public string assemblyId { set; get; }

        public HTMLRazorEngine(string content, List<CooItemPatternDTO> subpats,ListContext lc, int cateid)
        {
            createAssembly(content, subpats,lc,cateid);
        }


        /// <summary>
        /// Main method to generate HTML content
        /// </summary>
        /// <param name="Context"></param>
        /// <returns></returns>
        public string RenderResult(Object Context)
        {
            return Host.RenderTemplateFromAssembly(assemblyId, Context);
        }

        private string metaParse(string htmlContent, List<CooItemPatternDTO> subpats,int cateId,ListContext lc, List<CooViewJoinDTO> outViewJoins)
        {
            // With no objects there is nothing to check rights against, so the whole template is
            // replaced by this text.
            if (lc.C.Count == 0) return S.G("no object");
            Dictionary<int, int> dict = new Dictionary<int, int>();
            // Fields are ordered by ID, so index n here becomes the nth value, "@a.vn", in the
            // generated object.
            subpats = subpats.OrderBy(x => x.ID).ToList();
            int indx = 0;
            foreach (var item in subpats)
            {
                // Duplicate pattern IDs throw here.
                dict.Add(item.ID, indx);
                ++indx;
            }
            dynamic o = lc.C[0];
            // The type name is built from the field count plus 3, e.g. 5 fields load
            // CyvaVel.Core.StupidDynamic_8. Passing true makes a missing type throw rather than
            // return null.
            var cType = Type.GetType("CyvaVel.Core.StupidDynamic_" + (subpats.Count+3).ToString() + ",CyvaVel.Core",true);
            var oo = Activator.CreateInstance(cType);
            CacheDataService.listStatus(cateId);
            foreach (var item in subpats)
            {
                string pName = string.Empty;
                int widgetType = 0;
                // A widget type of 0 hides the field, 1 shows a label and 2 shows an input. Only
                // fields with pTypeId 4 are replaced.
                widgetType = CacheDataService.checkColumnAuth(item.ID, o, cateId, subpats);
                if (widgetType != 0)
                {
                    if (item.pTypeId == ConstValue.PatternType.Decimal) 
                    {
                        pName = "@a.v" + dict[item.ID];
                        string content = string.Empty;
                        switch (widgetType)
                        { 
                            case 1:
                                content = S.MakeLabel(item, pName);
                                break;
                            case 2:
                                content = S.MakeInput(item, pName);
                                break;

                        }
                        htmlContent = S.HtmlR(htmlContent, item.eName, content);                        
                    }                    
                }
            }
            return htmlContent;
        }

        private void createAssembly(string content, List<CooItemPatternDTO> subpats,ListContext lc,int cateid)
        {
            Host = CreateHost();
            List<CooViewJoinDTO> outViewJoins = new List<CooViewJoinDTO>();
            if (Host == null) return;
            string fcontent = string.Empty;
            string sb = content;
            string currDir = Directory.GetCurrentDirectory();
            // Each run of backslashes becomes one "/", e.g. C:\\app becomes C:/app.
            currDir = Regex.Replace(currDir, @"\\+", @"/");
            // The base href points relative links at the local template folder, written as a file
            // URL with forward slashes.
            string baseTag = " <base href=\"file:///" + currDir  + "/template/\" />";
            sb = Regex.Replace(sb, @"<\s*?base[^>]+>", baseTag, RegexOptions.IgnoreCase);
            sb = Stupid.ParseTemplate(sb, subpats,out outViewJoins);
            // Each external script tag is replaced by its file's text, inlined from template\js
            // under the current directory. A missing file throws, which fails the whole compile.
            sb = Regex.Replace(sb,"<script[^<>]+src=\"([^\"]+)\"[^>]*>\\s*?<\\/script>",(match)=>{
                string jscontent = string.Empty;
                string captcha = string.Empty;
                captcha = Directory.GetCurrentDirectory() + "\\template\\js\\" + match.Groups[1].Value;
                using(StreamReader sr = new StreamReader(captcha,Encoding.UTF8))
                {
                    jscontent = sr.ReadToEnd();
                }
                // Razor treats "@" as the start of code, so script text doubles it to "@@" to keep
                // it literal.
                jscontent = jscontent.Replace("@", "@@");
                return "  <script type=\"text/javascript\" >" + jscontent + "</script>";
            });

            // Field substitution runs after scripts are inlined, so any "@a.v" text it writes
            // stays real Razor code.
            sb = metaParse(sb, subpats, cateid, lc, outViewJoins);

            using (var sr = new StringReader(sb))
            { 
            assemblyId = this.Host.ParseAndCompileTemplate(new string[] { "BriviRix.exe", "CyvaVel.WcfCommon.dll" }, sr);
            }

            // A null id means compilation failed, and RenderResult will then be called with a null
            // id.
            if (assemblyId == null)
                MessageBox.Show(Host.ErrorMessage);
        }

        private RazorEngine<RazorTemplateBase> CreateHost()
        {
            // The host is created once per engine and reused.
            if (Host != null) return Host;

            Host = RazorEngineFactory<RazorTemplateBase>.CreateRazorHostInAppDomain();
            if (Host == null)
            {
                MessageBox.Show("Unable to load Razor Template Host");
            }
            return Host;
        }

    }
}
