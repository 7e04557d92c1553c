using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using CyvaVel.WcfClient;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Caching;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfCommon.Entities;
using RazorHosting;
using Xunit;

namespace BriviRix.Tests
{
    /// <summary>
    /// The page templates under template\Views\CooTemplate, compiled and rendered as the record
    /// windows do it (ListWnd / CreateWindow createAssembly and RenderHtml, List_main_message
    /// logCreateAssembly and ListWnd logRenderHtml), with the contexts those windows fill.
    /// </summary>
    [Collection("ClientCache")]
    public class TemplateTests
    {
        const int Cate = 501;
        static readonly string Tpl = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "template");
        const string Listing = @"(?isx)<table[^>]*class=""listing[^>]*>(?><table[^>]*>(?<Open>)|</table>(?<-Open>)|(?:(?!</?table\b).)*)*(?(Open)(?!))</table>";

        // The page's patterns ordered by ID, as the windows' subpats.
        static readonly List<CooItemPatternDTO> Pats = new List<CooItemPatternDTO>
        {
            new CooItemPatternDTO { ID = 10, pTypeId = ConstValue.PatternType.Index, pName = "No", eName = "no", categoryId = Cate },
            new CooItemPatternDTO { ID = 12, pTypeId = ConstValue.PatternType.MultiSelect, pName = "State", eName = "state", categoryId = Cate },
            new CooItemPatternDTO { ID = 14, pTypeId = ConstValue.PatternType.SmallText, pName = "Title", eName = "title", categoryId = Cate },
        };

        /// <summary>
        /// The windows' steps: merge the layout, inline the scripts, cut out the body rel="coo",
        /// replace the {Coo:..} tags, let parse map fields to row members, compile with the
        /// references the windows pass, run against the context and put the body back. The
        /// windows swallow a failing Execute; here it fails the test. ListWnd also references
        /// the WPF assemblies, which Mono lacks; the template uses none of them.
        /// </summary>
        static string Render(string template, object context, Func<string, string> parse)
        {
            string layout = Regex.Match(template, @"Layout\s*?=\s*?""~/Views/([^""]*?)""").Groups[1].Value;
            if (layout != "")
            {
                template = File.ReadAllText(Path.Combine(Tpl, "Views", layout)).Replace("@RenderBody();", template);
                template = Regex.Replace(template, @"@\{[^\}]+Layout\s*?=[^\}]+\}", "");
            }
            template = Regex.Replace(template, @"<script[^<>]+src=""([^""]+)""[^>]+>\s*?<\/script>",
                m => "  <script type=\"text/javascript\" >" + File.ReadAllText(Path.Combine(Tpl, "js", m.Groups[1].Value)) + "</script>");
            var body = new Regex(@"<body\s+rel=""coo""[^>]*?>[\s\S]+<\/body>", RegexOptions.IgnoreCase);
            string nonBodyPart = body.Replace(template, "{{body}}");

            var host = RazorEngineFactory<RazorTemplateBase>.CreateRazorHostInAppDomain();
            host.Configuration.TempAssemblyPath = S.BaseDirectory() + "asm\\";
            string dll;
            using (var sr = new StringReader(parse(S.CooTagRelace(body.Match(template).Value))))
            {
                dll = host.ParseAndCompileTemplate2(new[] { "BriviRix.exe", "CyvaVel.WcfCommon.dll" }, sr);
            }
            Assert.True(dll != null, host.ErrorMessage);
            var page = (RazorTemplateBase)Activator.CreateInstance(Assembly.LoadFrom(dll).GetTypes()[0]);
            page.Context = context;
            page.Execute();
            return nonBodyPart.Replace("{{body}}", page.Response.ToString());
        }

        /// <summary>
        /// The client reads the {Coo:..} tag templates at S.BaseDirectory() + "template/system/".
        /// The program's base folder ends with a separator; the test runner's does not, so that
        /// path lies beside the output folder: the tag templates are copied there.
        /// </summary>
        static TemplateTests()
        {
            string system = S.BaseDirectory() + "template/system/";
            Directory.CreateDirectory(system);
            foreach (string f in Directory.GetFiles(Path.Combine(Tpl, "system")))
            {
                File.Copy(f, system + Path.GetFileName(f), true);
            }
        }

        static string Base(string name)
        {
            return File.ReadAllText(Path.Combine(Tpl, "Views", "CooTemplate", name + ".cshtml"));
        }

        [Fact]
        public void A_list_template_made_from_List_Base_renders_a_page_of_rows()
        {
            ICooCacheManager cm = new IsolatedCacheManager();
            if (!cm.IsSet("company"))
            {
                cm.SetP("company", 1);
            }
            cm.SetP(cm.Get<int>("company") + ":status", new List<CooStatusDTO> { new CooStatusDTO { ID = 7, categoryId = Cate, patternId = 12, statusName = "Open" } });

            // List_Base with its markers filled the way PageElementWindow.makeListTemplate fills
            // them (window code, not runnable here), kept minimal: one search field, the sort and
            // query cells; two view columns (title, state); the generator's row prefix.
            string part1 = "<tr><td><span>State:</span>{Coo:multiSelect __c12}</td><td>               <span>排序:</span> {Coo:select _order}</td>"
                + "<td> <div class=\"btn_0\" ><a class=\"fs14\" href=\"#\"  id=\"submit\"> 查 询 </a></div></td></tr>";
            string part2 = "<th>Title</th><th>State</th>";
            string part3 = @"  if (a.__c0 > 0) attSTR = ""class='level_"" + a.__c0 + ""' style='background-color:#CCFFCC;' "";
           <tr id=""tr_62"" @(attSTR)  >
                <td class=""handle"" >
                   <input id=""checkbox_@(a.__c10)"" name=""mainCheckBox"" type=""checkbox"" value=""1""  />
                </td><td><div  @(attSTR)> @(a.__c14) </div></td><td> @(P.N(a.__c12))<br /></td></tr>";
            string allText = Base("List_Base");
            allText = Regex.Replace(allText, @"(<\!--part1-->)[\s\n]*?\1", "<!--part1-->" + part1 + "<!--part1-->", RegexOptions.IgnoreCase);
            allText = Regex.Replace(allText, @"(<\!--part2-->)[\s\n]*?\1", "<!--part2-->" + part2 + "<!--part2-->", RegexOptions.IgnoreCase);
            allText = Regex.Replace(allText, @"(<\!--part3-->)[\s\n]*?\1", "<!--part3-->" + part3 + "<!--part3-->", RegexOptions.IgnoreCase);

            // ListWnd.dataPrepare and loadListCooItem: the state choices, the rows from item JSON.
            var context = new ListContext2 { cateId = Cate, statisticStr = "", queryString = "", lsc = new List<SearchCondition>() };
            context.source = new Dictionary<string, List<ComboBoxPairs>> { { "__c12", new List<ComboBoxPairs> { new ComboBoxPairs("请选择", "0"), new ComboBoxPairs("Open", "7") } } };
            context.C = new List<object>
            {
                "{\"v0\":\"5\",\"v1\":\"7\",\"v2\":\"hello\",\"v3\":0,\"v4\":null,\"v5\":0}".MakeStupid(Pats),
                "{\"v0\":\"6\",\"v1\":\"0\",\"v2\":\"world\",\"v3\":2,\"v4\":null,\"v5\":0}".MakeStupid(Pats),
            };
            context.R = new Dictionary<string, List<object>>();
            context.pageStr = CustomPager.cpager(new IcustomPage { PageNumber = 1, PageSize = 10, totalCount = 2, TotalPages = 1, StatisticsSTR = "" }, "", "");

            string html = Render(allText, context, b => Regex.Replace(b, Listing, m => Stupid.ParseTemplate2(m.Value, Pats), RegexOptions.IgnoreCase));

            Assert.Contains("<option value=\"7\">Open</option>", html);
            Assert.Matches(@"checkbox_5""[\s\S]*hello[\s\S]*Open<br />[\s\S]*checkbox_6""[\s\S]*class='level_2'[\s\S]*world", html);
            Assert.Contains("function updateTable(", html);
            Assert.Contains("function getChecked(", html);
            Assert.Contains("function cooChecked(", html);
        }

        [Fact]
        public void The_create_form_from_CreateWindow_Base_renders_its_fields_and_callbacks()
        {
            // CreateWindow.dataPrepare: the category's patterns and the choices per field.
            var context = new CreateContext { pats = Pats, cateId = Cate, pageName = "New order", listViewJoins = new List<CooViewJoinDTO>() };
            context.source = new Dictionary<string, List<ComboBoxPairs>> { { "__c12", new List<ComboBoxPairs> { new ComboBoxPairs("请选择", Guid.Empty.ToString()), new ComboBoxPairs("Li", "u-li") } } };

            string html = Render(Base("CreateWindow_Base"), context, b => Stupid.ParseTemplate2(b, Pats));

            Assert.Contains("<h3>New order</h3>", html);
            Assert.Matches(@"Title：</td><td>\s*<input type=""text"" name=""__c14"" />", html);
            Assert.Matches(@"<select name=""__c12"">[\s\S]*<option value=""u-li"">Li</option>", html);
            Assert.Contains("OpenDlg('__c10')", html);
            foreach (string f in new[] { "selectSource", "selectMultiSource", "selectMultiSourceVal", "setVal", "setUsers", "setHtmlContent", "setAttsAppend", "setAttsSingle", "setSelectVal", "setSelectValRegion" })
            {
                Assert.Contains("function " + f + "(", html);
            }
        }

        [Fact]
        public void The_message_log_renders_its_messages_with_showMsg()
        {
            // List_main_message.logDataPrepare: rows are CooMessageViewDTOs.
            var context = new LogContext { cateId = Cate, statisticStr = "", lsc = new List<LogSearchCondition>(), source = new Dictionary<string, List<ComboBoxPairs>>() };
            context.C = new List<object>
            {
                new CooMessageViewDTO { ID = 41, categoryName = "Orders", mContent = "(2)hello", creator = "Li", replyUser = "Wu", tag = "urgent", FileBack = "file" },
            };

            string html = Render(Base("List_main_message"), context, b => b);

            Assert.Matches(@"<td>Orders</td>\s*<td><a href=""#"" onclick=""ReadMsg\(41\);return false;"">\(2\)hello</a><div id=""msg_41""></div></td>\s*<td>Li</td>\s*<td>Wu</td>", html);
            Assert.Contains("ReplyMsg('41')", html);
            Assert.Contains("function showMsg(", html);
        }
    }
}
