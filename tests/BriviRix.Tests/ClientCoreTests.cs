using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using CyvaVel.WcfClient;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Caching;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfCommon.Entities;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Newtonsoft.Json;
using RazorHosting;
using Xunit;

namespace BriviRix.Tests
{
    /// <summary>
    /// The client's non-UI code under the record windows, fed from the cache as the windows are
    /// (CacheDataService reads every list through the cache first, so no server is needed).
    /// </summary>
    /// <summary>These tests fill the shared client cache, so they run apart from the others.</summary>
    [CollectionDefinition("ClientCache", DisableParallelization = true)]
    public class ClientCacheCollection
    {
    }

    [Collection("ClientCache")]
    public class ClientCoreTests
    {
        const int Cate = 501;
        static readonly Guid Li = Guid.NewGuid();
        static readonly Guid Role = Guid.NewGuid();

        // Patterns of category Cate, in the order of the item's v0.. fields.
        static readonly List<CooItemPatternDTO> Pats = new List<CooItemPatternDTO>
        {
            new CooItemPatternDTO { ID = 11, pTypeId = ConstValue.PatternType.CheckBox, pName = "Done", eName = "done", categoryId = Cate },
            new CooItemPatternDTO { ID = 12, pTypeId = ConstValue.PatternType.MultiSelect, pName = "State", eName = "state", categoryId = Cate },
            new CooItemPatternDTO { ID = 13, pTypeId = ConstValue.PatternType.Number, pName = "Qty", eName = "qty", categoryId = Cate },
            new CooItemPatternDTO { ID = 14, pTypeId = ConstValue.PatternType.SmallText, pName = "Title", eName = "title", categoryId = Cate },
            new CooItemPatternDTO { ID = 15, pTypeId = ConstValue.PatternType.Decimal, pName = "Price", eName = "price", categoryId = Cate },
            new CooItemPatternDTO { ID = 16, pTypeId = ConstValue.PatternType.NamePlus, pName = "Owner", eName = "owner", categoryId = Cate },
        };

        // An item as the server sends it: v0..v5 the fields, then id, join and a number.
        static readonly string Item = "{\"v0\":\"true\",\"v1\":\"7\",\"v2\":\"42\",\"v3\":\"hello\",\"v4\":\"\","
            + "\"v5\":{\"UserId\":\"" + Li + "\",\"XingMing\":\"Li\"},\"v6\":99,\"v7\":null,\"v8\":1.5}";

        /// <summary>Puts the lists the code below reads into the cache, under the cached company, as CacheDataService reads it.</summary>
        static void Seed()
        {
            ICooCacheManager cm = new IsolatedCacheManager();
            if (!cm.IsSet("company"))
            {
                cm.SetP("company", 1);
            }
            string c = cm.Get<int>("company") + ":";
            cm.SetP("username", "h5tester");
            cm.SetP(c + "Users", new List<aspnet_UsersDTO> { new aspnet_UsersDTO { UserId = Li, UserName = "H5Tester", xingming = "Li" } });
            cm.SetP(c + "cUsers", new List<cUser>
            {
                new cUser { UserId = Li, UserName = "h5tester", XingMing = "Li", RoleIds = "sales,admin" },
                new cUser { UserId = Guid.NewGuid(), UserName = "wu", XingMing = "Wu", RoleIds = "dev" },
            });
            cm.SetP(c + "aspnet_UsersInRoles", new List<aspnet_UsersInRolesDTO> { new aspnet_UsersInRolesDTO { UserId = Li, RoleId = Role } });
            cm.SetP(c + "categoryAuth", new List<CooCategoryAuthDTO> { new CooCategoryAuthDTO { ID = 1, categoryId = Cate, roleId = Role } });
            cm.SetP(c + "category", new List<CooCategoryDTO>
            {
                new CooCategoryDTO { ID = Cate, categoryName = "Orders", eName = "H5Orders", status = true }
            });
            cm.SetP(c + "status", new List<CooStatusDTO>
            {
                new CooStatusDTO { ID = 7, categoryId = Cate, patternId = 12, statusName = "Open" },
                new CooStatusDTO { ID = 8, categoryId = Cate + 1, patternId = 12, statusName = "Elsewhere" },
                new CooStatusDTO { ID = 9, categoryId = Cate, patternId = 16, statusName = "Sales" },
            });
            cm.SetP(c + "Page", new List<CooPageDTO> { new CooPageDTO { ID = 5011, categoryId = Cate, pageName = "home", pageType = 102 } });
        }

        [Fact]
        public void Item_json_becomes_a_typed_row_and_the_list_and_edit_contexts_carry_it_with_their_choices()
        {
            Seed();
            dynamic row = Item.MakeStupid(Pats);
            Assert.Equal(true, row.v0);
            Assert.Equal(7, row.v1);
            Assert.Equal(42, row.v2);
            Assert.Equal("hello", row.v3);
            Assert.Null(row.v4);
            Assert.Equal("Li", ((cUser)row.v5).XingMing);
            Assert.Equal(99, row.v6);
            Assert.Equal(1.5, row.v8);

            var page = new DynamicPage { listItems = new List<string> { Item, Item } };
            ListContext lc = S.GetContext(page, new Dictionary<string, string>(), new List<CooViewJoinDTO>(), Pats, Cate);
            Assert.Equal(2, lc.C.Count);
            Assert.Equal(new[] { "0", "7" }, lc.source[Cate + "_12"].Select(x => x._Value));

            EditContext ec = S.GetEditContext(Item, new Dictionary<int, List<string>>(), Pats, Cate, new Dictionary<int, List<CooItemPatternDTO>>());
            Assert.Equal("hello", ec.C.v3);
            Assert.Equal(new[] { "请选择", "Open" }, ec.source["__c12"].Select(x => x._Key));
            // The owner choices are the users whose roles name the field's status.
            Assert.Equal(new[] { Guid.Empty.ToString(), Li.ToString() }, ec.source["__c16"].Select(x => x._Value));

            // A user-field column rule on Title is read from its user field, Owner, which holds Li.
            ICooCacheManager cm = new IsolatedCacheManager();
            cm.SetP(cm.Get<int>("company") + ":columnAuth", new List<CooItemColumnAuthDTO>
            {
                new CooItemColumnAuthDTO { categoryId = Cate, patternId = 14, userPatternId = 16, isEditable = true }
            });
            Assert.Equal(2, CacheDataService.checkColumnAuth(14, (object)row, Cate, Pats));
        }

        [Fact]
        public void A_system_page_template_is_compiled_and_rendered_against_its_context()
        {
            Seed();
            string file = S.BaseDirectory() + "template\\Views\\H5Orders\\Sys_home.cshtml";
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "<h1>@Context.queryString</h1><ul>@foreach (var c in Context.allowedCategories) {<li>@c.categoryName</li>}</ul>");
            var context = new SystemContext { queryString = "q=1", allowedCategories = CacheDataService.listCategory() };

            var pr = new PartialRender(context, 5011, RazorEngineFactory<RazorTemplateBase>.CreateRazorHostInAppDomain());

            string html = pr.Render();
            Assert.Contains("<h1>q=1</h1>", html);
            Assert.Contains("<li>Orders</li>", html);

            // A list page (10) with its column page (14) is compiled with its Coo tags expanded.
            ICooCacheManager cm = new IsolatedCacheManager();
            string c = cm.Get<int>("company") + ":";
            cm.SetP(c + "Page", new List<CooPageDTO>
            {
                new CooPageDTO { ID = 5012, categoryId = Cate, pageName = "rows", pageType = 10 },
                new CooPageDTO { ID = 5013, categoryId = Cate, pageName = "cols", pageType = 14, parentId = 5012 }
            });
            cm.SetP(c + "pattern", Pats);
            cm.SetP(c + "Element", new List<CooPageElementDTO>());
            File.WriteAllText(Path.Combine(Path.GetDirectoryName(file), "List_rows.cshtml"), "<p>{Coo:h5name Orders}</p>");
            Directory.CreateDirectory(S.BaseDirectory() + "template/system/");
            File.WriteAllText(S.BaseDirectory() + "template/system/h5name.cshtml", "<b>{{name}}</b>");
            Assert.Contains("<b>Orders</b>", new PartialRender(context, 5012, RazorEngineFactory<RazorTemplateBase>.CreateRazorHostInAppDomain()).Render());
        }

        [Fact]
        public void A_submit_event_script_changes_the_row_it_is_given()
        {
            Seed();
            Directory.CreateDirectory(S.BaseDirectory() + @"template\system\");
            var row = new List<ItemValuePair> { new ItemValuePair { patternId = 13, ptyeId = 3, value = "21" } };
            string script = "var r = JSON.parse(obj); for (var i = 0; i < r.length; i++) { if (r[i].patternId == __s13) "
                + "r[i].value = String(r[i].value * 2); } obj = JSON.stringify(r);";

            string result = JsFile.Instance.InjectMethod(JsonConvert.SerializeObject(row), script);

            Assert.Equal("42", JsonConvert.DeserializeObject<List<ItemValuePair>>(result)[0].value);
        }

        [Fact]
        public void Exported_rows_read_back_from_the_xlsx_with_status_names()
        {
            Seed();
            // The state is a workflow status field here: read as a status id like a drop-down's.
            var pats = Pats.Where(x => x.ID == 13 || x.ID == 14).ToList();
            pats.Insert(0, new CooItemPatternDTO
            {
                ID = 12,
                pTypeId = ConstValue.PatternType.MultiSelectWord,
                pName = "State",
                eName = "state",
                categoryId = Cate
            });
            pats.Add(new CooItemPatternDTO { ID = 17, pTypeId = ConstValue.PatternType.Tag, pName = "Tags", eName = "tags", categoryId = Cate });
            pats.Add(new CooItemPatternDTO { ID = 18, pTypeId = ConstValue.PatternType.Inherit, pName = "Parent", eName = "parent", categoryId = Cate });
            string item = "{\"v0\":\"7\",\"v1\":\"42\",\"v2\":\"hello\",\"v3\":[{\"ID\":3,\"tagName\":\"red\"},{\"ID\":4,\"tagName\":\"big\"}],"
                + "\"v4\":{\"key\":\"18\",\"value\":{\"joinCategoryId\":501,\"joinId\":9}},\"v5\":0,\"v6\":null,\"v7\":0}";
            string file = Path.Combine(Path.GetTempPath(), "h5export_" + Guid.NewGuid().ToString("N") + ".xlsx");

            new ExcelExport().ExportDynamicList(new List<object> { item.MakeStupid(pats) }, pats, file);

            using (var doc = SpreadsheetDocument.Open(file, false))
            {
                Assert.DoesNotContain("/", doc.WorkbookPart.Workbook.Sheets.Elements<Sheet>().First().Name.Value);
                var rows = doc.WorkbookPart.WorksheetParts.First().Worksheet.GetFirstChild<SheetData>().Elements<Row>()
                    .Select(r => r.Elements<Cell>().Select(x => x.CellValue.Text).ToArray()).ToList();
                Assert.Equal(new[] { "State", "Qty", "Title", "Tags", "Parent" }, rows[0]);
                Assert.Equal(new[] { "Open", "42", "hello", "red,big", "9" }, rows[1]);
            }
            File.Delete(file);
        }

        [Fact]
        public void Cache_keeps_a_never_expiring_value_for_a_new_manager_and_GetP_loads_once()
        {
            string key = "h5test:" + Guid.NewGuid();
            new IsolatedCacheManager().SetP(key, new List<int> { 1, 2 });
            Assert.Equal(new List<int> { 1, 2 }, new IsolatedCacheManager().Get<List<int>>(key));

            int loads = 0;
            ICooCacheManager cm = new IsolatedCacheManager();
            string key2 = key + ":p";
            Assert.Equal("x", cm.GetP(key2, () => { loads++; return "x"; }));
            Assert.Equal("x", new IsolatedCacheManager().GetP(key2, () => { loads++; return "y"; }));
            Assert.Equal(1, loads);
            cm.Remove(key);
            cm.Remove(key2);
        }

        [Fact]
        public void Form_builders_write_the_field_its_marks_and_the_encoded_value()
        {
            var cp = new CooItemPatternDTO { ID = 14, pName = "Title", eName = "title", categoryId = Cate, required = true, isUnique = true };
            string input = S.MakeInput(cp, "a\"<b");
            Assert.Contains("name=\"title\"", input);
            Assert.Contains("req=\"true\"", input);
            Assert.Contains("uni=\"true\"", input);
            Assert.Contains("value=\"a&quot;&lt;b\"", input);

            string select = S.MakeSelect(new List<ComboBoxPairs> { new ComboBoxPairs("None", "0"), new ComboBoxPairs("Open", "7") }, "7", cp);
            Assert.Contains("<option value=\"7\" selected=\"selected\" >Open</option>", select);
            Assert.Contains("<option value=\"0\" >None</option>", select);

            Assert.Contains("class=\"date-pick\"", S.MakeDateInput(cp, "2015-01-02"));
            Assert.Contains("checked=\"checked\"", S.MakeCheckBox("True", cp));
            Assert.DoesNotContain("checked", S.MakeCheckBox("false", cp));
        }
    }
}
