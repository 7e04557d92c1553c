using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        const string Listing = @"(?isx)<table[^>]*class=""listing[^>]*>"
            + @"(?><table[^>]*>(?<Open>)|</table>(?<-Open>)|(?:(?!</?table\b).)*)*(?(Open)(?!))</table>";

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
        /// The client reads the {Coo:..} tag templates at S.BaseDirectory() + "template/system/"
        /// and TemplatePage the layouts under S.BaseDirectory() + "template/Views/". The program's
        /// base folder ends with a separator; the test runner's does not, so those paths lie
        /// beside the output folder: the tag templates and layouts are copied there.
        /// </summary>
        static TemplateTests()
        {
            foreach (string dir in new[] { "system", "Views/Shared" })
            {
                string target = S.BaseDirectory() + "template/" + dir + "/";
                Directory.CreateDirectory(target);
                foreach (string f in Directory.GetFiles(Path.Combine(Tpl, dir)))
                {
                    File.Copy(f, target + Path.GetFileName(f), true);
                }
            }
        }

        static string Base(string name)
        {
            return File.ReadAllText(Path.Combine(Tpl, "Views", "CooTemplate", name + ".cshtml"));
        }

        /// <summary>
        /// Caches the status choices the templates' state fields read (7 "Open" of field 12, 8 "Kind" of
        /// the child category's field 42) under the cached company, as CacheDataService reads them;
        /// returns the company's key prefix.
        /// </summary>
        static string CacheStatus(ICooCacheManager cm)
        {
            if (!cm.IsSet("company"))
            {
                cm.SetP("company", 1);
            }
            string c = cm.Get<int>("company") + ":";
            cm.SetP(c + "status", new List<CooStatusDTO>
            {
                new CooStatusDTO { ID = 7, categoryId = Cate, patternId = 12, statusName = "Open" },
                new CooStatusDTO { ID = 8, categoryId = 502, patternId = 42, statusName = "Kind" }
            });
            return c;
        }

        [Fact]
        public void A_list_template_made_from_List_Base_renders_a_page_of_rows()
        {
            CacheStatus(new IsolatedCacheManager());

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
            context.source = new Dictionary<string, List<ComboBoxPairs>>
            {
                { "__c12", new List<ComboBoxPairs> { new ComboBoxPairs("请选择", "0"), new ComboBoxPairs("Open", "7") } }
            };
            context.C = new List<object>
            {
                "{\"v0\":\"5\",\"v1\":\"7\",\"v2\":\"hello\",\"v3\":0,\"v4\":null,\"v5\":0}".MakeStupid(Pats),
                "{\"v0\":\"6\",\"v1\":\"0\",\"v2\":\"world\",\"v3\":2,\"v4\":null,\"v5\":0}".MakeStupid(Pats),
            };
            context.R = new Dictionary<string, List<object>>();
            var pager = new IcustomPage { PageNumber = 1, PageSize = 10, totalCount = 25, TotalPages = 3, StatisticsSTR = "" };
            context.pageStr = CustomPager.cpager(pager, "", "");

            string html = Render(allText, context,
                b => Regex.Replace(b, Listing, m => Stupid.ParseTemplate2(m.Value, Pats), RegexOptions.IgnoreCase));

            Assert.Contains("<option value=\"7\">Open</option>", html);
            Assert.Matches(@"checkbox_5""[\s\S]*hello[\s\S]*Open<br />[\s\S]*checkbox_6""[\s\S]*class='level_2'[\s\S]*world", html);
            Assert.Contains("function updateTable(", html);
            Assert.Contains("function getChecked(", html);
            Assert.Contains("function cooChecked(", html);
            // The generated Window_*.js is jQuery code: jQuery is inlined before coo.js, which keeps it.
            Assert.Matches(@"jQuery v1\.12\.4[\s\S]*if \(!window\.jQuery\)[\s\S]*function cooChecked\(", html);
            // Paging and searching re-render only what ListWnd.RenderHtml(false) cuts out of the
            // listing table and hands to updateTable: the page links are in it.
            string update = Regex.Match(html, @"(?isx)(?<=<table[^>]*class=""listing[^>]*>)"
                + @"(?><table[^>]*>(?<Open>)|</table>(?<-Open>)|(?:(?!</?table\b).)*)*(?(Open)(?!))(?=</table>)").Value;
            Assert.Contains("onclick=\"pageNumber(2)\"", update);
        }

        [Fact]
        public void The_create_form_from_CreateWindow_Base_renders_its_fields_and_callbacks()
        {
            // CreateWindow.dataPrepare: the category's patterns and the choices per field.
            // A child create page gets the parent record's id as rid (ListWnd.muSp_Click).
            var context = new CreateContext
            {
                pats = Pats,
                cateId = Cate,
                pageName = "New order",
                listViewJoins = new List<CooViewJoinDTO>(),
                rid = 42
            };
            context.source = new Dictionary<string, List<ComboBoxPairs>>
            {
                { "__c12", new List<ComboBoxPairs> { new ComboBoxPairs("请选择", Guid.Empty.ToString()), new ComboBoxPairs("Li", "u-li") } }
            };

            string html = Render(Base("CreateWindow_Base"), context, b => Stupid.ParseTemplate2(b, Pats));

            Assert.Contains("<h3>New order</h3>", html);
            Assert.Matches(@"Title：</td><td>\s*<input type=""text"" name=""__c14"" />", html);
            Assert.Matches(@"<select name=""__c12"">[\s\S]*<option value=""u-li"">Li</option>", html);
            Assert.Contains("OpenDlg('__c12')", html);
            // The parent link CreateUpdate reads; no Index field, whose "" makeClientItem can't convert.
            Assert.Contains("<input type=\"hidden\" name=\"_sys_rid\" value=\"42\" />", html);
            Assert.DoesNotContain("__c10", html);
            string[] callbacks =
            {
                "selectSource", "selectMultiSource", "selectMultiSourceVal", "setVal", "setUsers", "setHtmlContent",
                "setAttsAppend", "setAttsSingle", "setSelectVal", "setSelectValRegion"
            };
            foreach (string f in callbacks)
            {
                Assert.Contains("function " + f + "(", html);
            }
        }

        [Fact]
        public void A_generated_complex_page_and_the_display_base_render_every_field_with_no_Coo_tag_left()
        {
            ICooCacheManager cm = new IsolatedCacheManager();
            string c = CacheStatus(cm);
            cm.SetP(c + "cUsers", new List<cUser>());

            // The category's fields, ordered by ID, and one record (v0..v9, then id, join, number).
            var pats = new List<CooItemPatternDTO>
            {
                new CooItemPatternDTO { ID = 10, pTypeId = ConstValue.PatternType.Index, pName = "No", eName = "no", categoryId = Cate },
                new CooItemPatternDTO { ID = 11, pTypeId = ConstValue.PatternType.CheckBox, pName = "Done", eName = "done", categoryId = Cate },
                new CooItemPatternDTO { ID = 12, pTypeId = ConstValue.PatternType.MultiSelect, pName = "State", eName = "state", categoryId = Cate },
                new CooItemPatternDTO { ID = 14, pTypeId = ConstValue.PatternType.SmallText, pName = "Title", eName = "title", categoryId = Cate },
                new CooItemPatternDTO { ID = 15, pTypeId = ConstValue.PatternType.JoinMulti, pName = "Client", eName = "client", categoryId = Cate },
                new CooItemPatternDTO { ID = 16, pTypeId = ConstValue.PatternType.Date, pName = "Due", eName = "due", categoryId = Cate },
                new CooItemPatternDTO { ID = 18, pTypeId = ConstValue.PatternType.HTML, pName = "Body", eName = "body", categoryId = Cate },
                new CooItemPatternDTO { ID = 20, pTypeId = ConstValue.PatternType.Attachments, pName = "Files", eName = "files", categoryId = Cate },
                new CooItemPatternDTO { ID = 21, pTypeId = ConstValue.PatternType.NamePlus, pName = "Owner", eName = "owner", categoryId = Cate },
                new CooItemPatternDTO { ID = 22, pTypeId = ConstValue.PatternType.Picture, pName = "Photo", eName = "photo", categoryId = Cate },
            };
            var mapping = pats.ToDictionary(x => x.ID, x => pats.IndexOf(x));
            string item = "{\"v0\":\"5\",\"v1\":\"true\",\"v2\":\"7\",\"v3\":\"hello\",\"v4\":\"0\",\"v5\":\"2020-01-02\",\"v6\":\"x\","
                + "\"v7\":[{\"ID\":3,\"Filename\":\"a.txt\",\"FilePath\":\"upload/a.txt\"}],"
                + "\"v8\":{\"UserId\":\"" + Guid.Empty + "\",\"XingMing\":\"Li\"},\"v9\":null,\"v10\":0,\"v11\":null,\"v12\":0}";

            // The pages' fields (their elements), which TemplatePage maps each page's part with: the
            // view list (34) shows the child category's 41 and 42, the edit list (35) 40 to 42, the
            // display (36) the category's 12 and 14.
            var kids = new List<CooItemPatternDTO>
            {
                new CooItemPatternDTO { ID = 40, pTypeId = ConstValue.PatternType.Index, pName = "No", eName = "no", categoryId = 502 },
                new CooItemPatternDTO { ID = 41, pTypeId = ConstValue.PatternType.SmallText, pName = "Line", eName = "line", categoryId = 502 },
                new CooItemPatternDTO { ID = 42, pTypeId = ConstValue.PatternType.MultiSelect, pName = "Kind", eName = "kind", categoryId = 502 },
            };
            var shown = new Dictionary<int, List<CooItemPatternDTO>>
            {
                { 31, pats }, { 32, pats }, { 33, pats }, { 34, kids.Skip(1).ToList() }, { 35, kids },
                { 36, pats.Where(x => x.ID == 12 || x.ID == 14).ToList() }
            };
            cm.SetP(c + "pattern", pats.Concat(kids).ToList());
            cm.SetP(c + "Element", shown.SelectMany(x => x.Value.Select(p => new CooPageElementDTO { pageId = x.Key, patternId = p.ID })).ToList());

            // Complex_Base filled the way PageElementWindow.makeComplexTemplate fills it (window
            // code, not runnable here) for a create page (99) with the children edit (2), child
            // create list (19), view list (14), edit list (20) and display (8): the context lines
            // and each page's cells as ComplexCreateTemplateSingle, ComplexEditTemplateSingle,
            // MakePart4STR, ComplexViewTemplateList, ComplexEditTemplateList (MakePart4STREdit) and
            // ComplexViewTemplateSingle write them, each tag name they emit once.
            string part1 = " CreateContext __M31 = __M.ctx(\"__p31\") as CreateContext; EditContext __M32 = __M.ctx(\"__p32\") as EditContext;"
                + " CreateContext __M33 = __M.ctx(\"__p33\") as CreateContext; ListContext2 __M34 = __M.ctx(\"__p34\") as ListContext2;"
                + " ListContext2 __M35 = __M.ctx(\"__p35\") as ListContext2; ViewContext __M36 = __M.ctx(\"__p36\") as ViewContext;";
            Func<string, string> cells = tags => string.Concat(tags.Split(' ')
                .Select(t => "<td><span>" + t.Split('=')[0] + ":</span>{Coo:" + t.Replace("=", " ") + "} </td>"));
            string single = "<div id=\"__p{0}\" class=\"page\" tag=\"single\"  meta=\"\" > <table width=\"100%\" class=\"createTable\"><tbody>"
                + "<tr><th colspan=3>@__M{0}.pageName</th></tr><tr>{1}</tr></tbody></table></div>";
            string rows = "<tr>" + cells("rccheckbox=__c11 rcselect=__c12 rctext=__c14 rctextJoin=__j15,__cc501 rctextMultiJoin=__j15,__cc501 "
                + "rcdatebox=__c16 rceditor=__c18 cmattachment=__c20 cattachment=__c22 ctextParent=__j15,__cc501 cmultiSelect=__c12")
                + "<td><a href='javascript:void(0);' onclick='delRow(this)'>删除</a></td></tr>";
            string part2 = string.Format(single, 31, cells("ccheckbox=__c11 cselect=__c12 ctext=__c14 ctextJoin=__j15,__cc501 cdatebox=__c16 "
                + "ceditor=__c18 cmattachment=__c20 cattachment=__c22 ctextParent=__j15,__cc501 cmultiSelect=__c12"))
                .Replace("</table></div>", "</table><input type=\"hidden\"  tag=\"edit\" id=\"_sys_rid\" value=\"@__M.rid\" "
                    + "name=\"_sys_rid\" /></div>")
                + string.Format(single, 32, cells("checkbox=__c11 eselect=__c12 eselectUser=__c21 etext=__c14 etextMultiJoin=__j15,__cc501 "
                + "etextJoin=__j15,__cc501 edatebox=__c16 eeditor=__c18 mattachment=__c20 attachment=__c22 etextParent=__j15,__cc501 "
                + "multiSelect=__c12"))
                + "<div id=\"__p33\" class=\"page\" meta=\"\" tag=\"list\" ><table id=\"table_33\"><tr><th>New</th></tr>" + rows + "</table></div>"
                + "<div id=\"__p34\" class=\"page\" meta=\"\" tag=\"list\" > <table id =\"table_34\"><tbody>"
                + "<tr><th>@__M34.pageName /Line</th><th>Kind</th></tr>"
                + "@{ foreach (dynamic a in __M34.C) { <tr > <td><div  > @(a.__c41)  <input type=\"hidden\"  name=\"__c41\" tag=\"edit\" v=\"e\" "
                + "value=\"@(a.__c41)\" /></div></td><td> @(P.N(a.__c42))<br /></td>  </tr> } }"
                + "<tr><td colspan=\"20\"> 统计： @__M34.statisticStr </td></tr></tbody></table></div>"
                + "<div id=\"__p35\" class=\"page\" meta=\"\" tag=\"list\" ><input type=\"hidden\" id=\"del_35\"  v=\"e\" value=\"\" />"
                + "<table id=\"table_35\"><tr><th>No</th><th>Line</th><th>Kind</th></tr>"
                + "@{ foreach(dynamic a in __M35.C) { <tr tag=\"tr_@(a.__c40)\">"
                + "<td><div class=\"index\" >@a.__c40</div> <input name=\"__c40\" value=\"@a.__c40\" tag=\"edit\" v=\"e\" type=\"hidden\"  /></td>"
                + "<td>{Coo:retext __c41} </td><td>{Coo:reselect __c42} </td><td><a onclick='delRow(this)'>删除</a></td></tr> }"
                + " if (__M35.C.Count==0) { <tr><td>{Coo:rctext __c41} </td><td>{Coo:rcselect __c42} </td></tr> } }</table></div>"
                + string.Format(single, 36, "<td ><span>State:</span>@(P.N(__M36.C.__c12))</td><td ><span>Title:</span>@__M36.C.__c14</td>");
            string template = Base("Complex_Base");
            template = Regex.Replace(template, @"(<\!--part1-->)[\s\n]*?\1", "<!--part1-->" + part1 + "<!--part1-->", RegexOptions.IgnoreCase);
            template = Regex.Replace(template, @"(<\!--part2-->)[\s\n]*?\1", "<!--part2-->" + part2 + "<!--part2-->", RegexOptions.IgnoreCase);
            string path = Path.Combine(Tpl, "Complex_T14.cshtml");
            File.WriteAllText(path, template);

            // ComplexWnd.PageContext (window code): create pages get a CreateContext with the
            // choices S.GetEditContext builds, edit pages S.GetEditContext of the record with its
            // joins, the lists a ListContext2 of their rows in DetailCooItem's actions[page ID] as
            // S.GetEditContext reads them with the page's fields, the display S.GetViewContext2.
            var joins = new List<CooItemJoinDTO> { new CooItemJoinDTO { baseId = 5, joinCategoryId = 77, joinId = 9 } };
            var viewJoins = new List<CooViewJoinDTO> { new CooViewJoinDTO { categoryId = Cate, joinCategoryId = 77, joinPatternId = 15 } };
            var ec = S.GetEditContext(item, new Dictionary<int, List<string>>(), pats, Cate, new Dictionary<int, List<CooItemPatternDTO>>());
            ec.pats = pats;
            ec.patternMapping = mapping;
            ec.pageName = "Edit";
            ec.outJoins = joins;
            ec.cateId = Cate;
            ec.indexId = 5;
            ec.listViewJoins = viewJoins;
            Func<string, CreateContext> create = name => new CreateContext
            {
                pats = pats,
                patternMapping = mapping,
                source = S.GetEditContext(string.Empty, new Dictionary<int, List<string>>(), pats, Cate,
                    new Dictionary<int, List<CooItemPatternDTO>>()).source,
                listViewJoins = viewJoins,
                pageName = name,
                cateId = Cate,
                rid = 5
            };
            Func<int, string, ListContext2> list = (id, row) =>
            {
                var rowsOf = S.GetEditContext(string.Empty, new Dictionary<int, List<string>> { { id, new List<string> { row } } }, shown[id],
                    502, new Dictionary<int, List<CooItemPatternDTO>> { { id, shown[id] } });
                return new ListContext2
                {
                    pats = shown[id],
                    cateId = 502,
                    pageName = "Lines",
                    C = rowsOf.R.ContainsKey(id) ? rowsOf.R[id] : new List<object>(),
                    source = rowsOf.source,
                    statisticStr = string.Empty
                };
            };
            var vc36 = S.GetViewContext2("{\"v0\":\"7\",\"v1\":\"child title\",\"v2\":0,\"v3\":null,\"v4\":0}", shown[36], Cate);
            vc36.pageName = "Shown";
            var context = new ComplexContext
            {
                ctxList = new Dictionary<string, object>
                {
                    { "__p31", create("New") }, { "__p32", ec }, { "__p33", create("Lines") },
                    { "__p34", list(34, "{\"v0\":\"line A\",\"v1\":\"8\",\"v2\":0,\"v3\":null,\"v4\":0}") },
                    { "__p35", list(35, "{\"v0\":\"61\",\"v1\":\"line A\",\"v2\":\"8\",\"v3\":0,\"v4\":null,\"v5\":0}") }, { "__p36", vc36 }
                },
                pageName = "New",
                rid = 5
            };

            string nonBodyPart;
            Assembly asb = TemplatePage.Compile(path, Cate, 1431, pats, out nonBodyPart);
            Assert.NotNull(asb);
            string html = TemplatePage.Render(asb, context, nonBodyPart);

            Assert.DoesNotContain("{Coo:", html);
            Assert.Contains("<option value=\"7\" selected=\"selected\">Open</option>", html);
            Assert.Contains("<input type=\"text\" name=\"__c14\" value=\"hello\" />", html);
            Assert.Contains("<input type=\"text\" name=\"__j15\" value=\"9\" /> "
                + "<a href=\"#\" onclick=\"window.external.SelectPop('__j15', '__cc501', true, '', '');return false;\">", html);
            Assert.Matches(@"<ul id=""att__c20""> <li tag=""3""><img [^>]*/100/a.txt""\s*/> a.txt</li>", html);
            // The create part's choices; each child part shows its own page's fields: the display
            // its record, the view and edit lists their rows.
            Assert.Contains("<option value=\"7\">Open</option>", Regex.Match(html, @"__p31[\s\S]*?__p32").Value);
            Assert.Contains("<span>State:</span>Open</td><td ><span>Title:</span>child title</td>", html);
            Assert.Contains("<div  > line A  <input type=\"hidden\"  name=\"__c41\" tag=\"edit\" v=\"e\" value=\"line A\" /></div></td>"
                + "<td> Kind<br />", html);
            Assert.Matches(@"<tr tag=""tr_61""><td><div class=""index"" >61</div>[^\n]*"
                + @"<input type=""text"" name=""__c41"" value=""line A"" />\s*</td>"
                + @"<td><select name=""__c42"">[^\n]*<option value=""8"" selected=""selected"">Kind</option>", html);

            // ViewFlow: the display base with S.GetViewContext2 of the record and the fields.
            var vc = S.GetViewContext2(item, pats, Cate);
            vc.pageName = "Order";
            vc.indexId = 5;
            vc.pats = pats;
            vc.patternMapping = mapping;
            asb = TemplatePage.Compile(Path.Combine(Tpl, "Views", "CooTemplate", "View_Base.cshtml"), Cate, 1432, pats, out nonBodyPart);
            Assert.NotNull(asb);
            html = TemplatePage.Render(asb, vc, nonBodyPart);

            Assert.DoesNotContain("{Coo:", html);
            Assert.Contains("<h3>Order</h3>", html);
            Assert.Matches(@"State：</td><td>\s*Open\s*</td>[\s\S]*Title：</td><td>\s*hello\s*</td>", html);
            Assert.Matches(@"Owner：</td><td>\s*Li\s*</td>", html);
            Assert.Contains("a.txt</span>", html);
        }

        [Fact]
        public void The_message_log_renders_its_messages_with_showMsg()
        {
            // List_main_message.logDataPrepare: rows are CooMessageViewDTOs.
            var context = new LogContext
            {
                cateId = Cate,
                statisticStr = "",
                lsc = new List<LogSearchCondition>(),
                source = new Dictionary<string, List<ComboBoxPairs>>()
            };
            context.C = new List<object>
            {
                new CooMessageViewDTO
                {
                    ID = 41,
                    categoryName = "Orders",
                    mContent = "(2)hello",
                    creator = "Li",
                    replyUser = "Wu",
                    tag = "urgent",
                    FileBack = "file"
                },
            };

            string html = Render(Base("List_main_message"), context, b => b);

            Assert.Matches(@"<td>Orders</td>\s*<td><a href=""#"" onclick=""ReadMsg\(41\);return false;"">\(2\)hello</a>"
                + @"<div id=""msg_41""></div></td>\s*<td>Li</td>\s*<td>Wu</td>", html);
            Assert.Contains("ReplyMsg('41')", html);
            Assert.Contains("function showMsg(", html);
        }
    }
}
