using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using CyvaVel.WcfClient;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfCommon.Entities;
using Newtonsoft.Json;
using Xunit;

namespace BriviRix.Tests
{
    /// <summary>
    /// The jobs' service calls, made through the client's own factories, CacheDataService and S.MakeStupid
    /// against the server stand-in, over the endpoints of the client's App.config.
    /// </summary>
    [Collection("Server")]
    public class ServiceTests
    {
        private readonly ServerFixture f;

        public ServiceTests(ServerFixture fixture)
        {
            f = fixture;
        }

        [Fact]
        public void Register_then_log_in_gives_the_company()
        {
            using (var factory = new ChannelFactory<IAccountService>("AccountService"))
            {
                string message;
                int companyId;
                Assert.True(factory.CreateChannel().CreateUser("clerk", "pw1", "clerk@localhost", out message, ServerFixture.Company));
                Assert.True(factory.CreateChannel().Login("clerk", "pw1", ServerFixture.Company, out companyId));
                Assert.Equal(f.CompanyId, companyId);
            }
        }

        /// <summary>
        /// Each request names its caller and the cache keys follow the login, so another company's user
        /// sees none of this company's data.
        /// </summary>
        [Fact]
        public void Another_company_sees_only_its_own_data()
        {
            int other;
            using (var factory = new ChannelFactory<IAccountService>("AccountService"))
            {
                string message;
                factory.CreateChannel().CreateUser("boss", "pw2", "boss@localhost", out message, "globex");
                factory.CreateChannel().Login("boss", "pw2", "globex", out other);
            }
            f.Category("Acme only", true);
            f.ClearCache();
            Assert.Contains(CacheDataService.listRawCategory(), x => x.categoryName == "Acme only");
            f.LogIn(other, "boss", "pw2");
            try
            {
                Assert.Empty(CacheDataService.listRawCategory());
            }
            finally
            {
                f.LogIn(f.CompanyId, ServerFixture.User, ServerFixture.Password);
            }
        }

        /// <summary>
        /// The main window's start-up and "刷新缓存": the server's cache times make the client replace a
        /// cached list that changed on the server.
        /// </summary>
        [Fact]
        public void Refresh_cache_replaces_a_list_changed_on_the_server()
        {
            ICooItemService items = new CooItemServiceFactory().Instance;
            z.checkCacheTime(items.startCache());
            f.Category("Fresh", true);
            Assert.DoesNotContain(CacheDataService.listCategory(), x => x.categoryName == "Fresh");

            z.checkCacheTime(items.startCache());
            Assert.Contains(CacheDataService.listCategory(), x => x.categoryName == "Fresh");
        }

        /// <summary>
        /// The main window's menus: apps, the categories, pages and editable fields the user's role may open.
        /// </summary>
        [Fact]
        public void Main_window_lists_keep_what_the_role_may_open()
        {
            IBusinessService bs = f.Business;
            string role = f.AdminRole.ToString();
            bs.BulkAdapterApps(new List<CooAppDTO> { new CooAppDTO { pName = "Sales", status = true } }, new List<CooAppDTO>(), new List<int>());
            int orders = f.Category("Orders", true);
            int hidden = f.Category("Hidden", false);
            List<CooItemPatternDTO> pats = f.Patterns(orders, ("Name", ConstValue.PatternType.SmallText), ("Note", ConstValue.PatternType.SmallText));
            bs.BulkAdapterColumnAuths(new List<CooItemColumnAuthView>
            {
                new CooItemColumnAuthView { categoryId = orders, patternId = pats[0].ID, authStr = role, isEditable = true }
            }, new List<CooItemColumnAuthView>(), new List<int>());
            bs.BulkAdapterPages(new List<CooPageView>
            {
                new CooPageView { categoryId = orders, pageName = "List", pageType = ConstValue.PageType.ListWindow, parentId = 0 },
                new CooPageView { categoryId = orders, pageName = "Report", pageType = ConstValue.PageType.Report, parentId = 0 },
                new CooPageView { categoryId = orders, pageName = "New", pageType = 15, parentId = 0 }
            }, new List<CooPageView>(), new List<int>(), false);
            int list = bs.listCooPages(string.Empty).Single(x => x.pageName == "List").ID;
            int create = bs.listCooPages(string.Empty).Single(x => x.pageName == "New").ID;
            bs.BulkAdapterPageAuths(new List<CooPageAuthView>
            {
                new CooPageAuthView { categoryId = orders, pageId = list, authStr = role, isReadable = true },
                new CooPageAuthView { categoryId = orders, pageId = create, authStr = role, isReadable = true }
            }, new List<CooPageAuthView>(), new List<int>());
            bs.BulkAdapterPageElements(new List<CooPageElementDTO>
            {
                new CooPageElementDTO { categoryId = orders, pageId = list, patternId = pats[0].ID }
            }, new List<CooPageElementDTO>(), new List<int>());
            f.ClearCache();

            Assert.Contains(CacheDataService.listAppDTOs(), x => x.pName == "Sales");
            var shown = CacheDataService.listCategory().Where(x => x.ID == orders || x.ID == hidden).Select(x => x.categoryName);
            Assert.Equal(new[] { "Orders" }, shown);
            Assert.Equal(new[] { "List", "New" }, CacheDataService.allowPages(orders).Select(x => x.pageName));
            Assert.Equal(new[] { "Name" }, CacheDataService.allowElements(CacheDataService.listPatternDTOs(orders), orders).Select(x => x.pName));
            Assert.Equal(pats[0].ID, CacheDataService.listCooPageElementDTOs(orders).Single().patternId);
        }

        private static ListItemValuePair Item(int cateId, int itemId, params (CooItemPatternDTO p, object v)[] values)
        {
            return new ListItemValuePair
            {
                categoryId = cateId,
                itemId = itemId,
                list = values.Select(x => new ItemValuePair { patternId = x.p.ID, ptyeId = x.p.pTypeId.Value, value = x.v }).ToList()
            };
        }

        /// <summary>
        /// A list window's rows (ListWnd.loadListCooItem): read in its columns, the fields on the list
        /// column page under its page that are not related, by ID.
        /// </summary>
        private static List<dynamic> Rows(int cateId, int pageId, params SearchCondition[] conditions)
        {
            CooPageDTO page = CacheDataService.listCooPageDTOs().First(x => x.parentId == pageId && x.pageType == ConstValue.PageType.List);
            List<CooItemPatternDTO> columns = CacheDataService.listPatternDTOs()
                .SelectMany(c => CacheDataService.listCooPageElementDTOs(), (c, d) => new { c, d })
                .Where(a => a.c.ID == a.d.patternId && a.d.pageId == page.ID && a.d.isRelated != true)
                .Select(a => a.c).OrderBy(x => x.ID).ToList();
            Dictionary<string, List<string>> related;
            DynamicPage dp = new CooItemServiceFactory().Instance.ListCooItem2(conditions.ToList(), cateId, 1, 10, out related, pageId,
                new Dictionary<int, List<SearchCondition>>());
            return dp.listItems.Select(x => S.MakeStupid(x, columns)).ToList();
        }

        /// <summary>
        /// A record window's round, listed in a page that shows fewer fields than the category: the
        /// Index field is the record id, a tag, a user and an attachment read back as the templates use
        /// them, a status and a status list as the edit windows compare them; searched as ListWnd.Search
        /// and QuickEditWindow do (a lower bound, a sort without a value, a list of ids); the tag taken
        /// off again (ListWnd.tagRemoveExternal) as a parent is set (an Inherit field); a record deleted,
        /// listed in the recycle bin (ListWnd.Search's _sys_status) and restored.
        /// </summary>
        [Fact]
        public void Item_is_created_searched_edited_deleted_and_restored()
        {
            int stock = f.Category("Stock", true);
            List<CooItemPatternDTO> pats = f.Patterns(stock, ("Name", ConstValue.PatternType.SmallText), ("Qty", ConstValue.PatternType.Number),
                ("No", ConstValue.PatternType.Index), ("Tags", ConstValue.PatternType.Tag), ("Owner", ConstValue.PatternType.NamePlus),
                ("Files", ConstValue.PatternType.Attachments), ("Stage", ConstValue.PatternType.MultiSelectWord),
                ("Steps", ConstValue.PatternType.MultiStatus), ("Parent", ConstValue.PatternType.Inherit));
            List<CooItemPatternDTO> columns = pats.Where(x => x != pats[1]).ToList();
            int list = f.Page(stock, "Stock", ConstValue.PageType.ListWindow, 0);
            f.Page(stock, "StockColumns", ConstValue.PageType.List, list, columns.ToArray());
            var upload = new FileUploadMessage { VirtualPath = "note.txt", DataStream = new MemoryStream(Encoding.UTF8.GetBytes("parts list")) };
            AttachmentDTO file = new CooFileServiceFactory().Instance.PutFile(upload).attach;
            f.ClearCache();
            ICooItemService items = new CooItemServiceFactory().Instance;
            items.updateCreateItem(new List<ListItemValuePair>
            {
                Item(stock, 0, (pats[0], "bolt"), (pats[1], 5), (pats[3], new CooTagNormalDTO { tagName = "steel" }),
                    (pats[4], CacheDataService.GetCurrentUser().ToString()), (pats[5], file.ID), (pats[6], 7), (pats[7], "3,5")),
                Item(stock, 0, (pats[0], "nut"), (pats[1], 7))
            }, 0);

            List<dynamic> rows = Rows(stock, list);
            dynamic bolt = rows[0];
            int nutId = (int)rows[1].v1;
            Assert.Equal("bolt", (string)bolt.v0);
            Assert.Equal((int)bolt.v8, (int?)bolt.v1);
            CooTagNormalDTO steel = ((List<CooTagNormalDTO>)bolt.v2).Single();
            Assert.Equal("steel", steel.tagName);
            Assert.Equal(ServerFixture.User, ((cUser)bolt.v3).XingMing);
            // The edit window's attachment list (PopWindowScriptingHelper) and the quick edit's change set.
            var mapping = columns.ToDictionary(x => x.ID, x => columns.IndexOf(x));
            Assert.Equal("note.txt", ((List<AttachmentDTO>)S.GetPatternObject10((object)bolt, columns, 10, mapping)).Single().Filename);
            Assert.Equal("3,5", (string)bolt.v6);
            var stage = new ItemValuePair { patternId = pats[6].ID, ptyeId = ConstValue.PatternType.MultiSelectWord, value = "8" };
            Assert.Equal(new[] { stage }, CacheDataService.changedValueList(new List<ItemValuePair> { stage }, (object)bolt, columns));

            var atLeast6 = new SearchCondition
            {
                patternId = pats[1].ID,
                pTypeId = ConstValue.PatternType.Number,
                operation = ConstValue.SearchOperation.GreaterEqual,
                val1 = "6"
            };
            Assert.Equal(new[] { "nut" }, Rows(stock, list, atLeast6).Select(x => (string)x.v0));
            var byQtyDown = new SearchCondition { patternId = pats[1].ID, pTypeId = ConstValue.PatternType.Number, orderBy = 2 };
            Assert.Equal(new[] { "nut", "bolt" }, Rows(stock, list, byQtyDown).Select(x => (string)x.v0));
            var ids = new SearchCondition
            {
                patternId = pats[2].ID,
                pTypeId = ConstValue.PatternType.Index,
                operation = ConstValue.SearchOperation.Contains,
                val1 = bolt.v1 + "," + nutId
            };
            Assert.Equal(2, Rows(stock, list, ids).Count);

            items.UpdateCooItem(Item(stock, (int)bolt.v1, (pats[3], new CooTagNormalDTO { ID = -steel.ID, tagName = "steel" }),
                (pats[8], nutId.ToString())), 0);
            dynamic edited = Rows(stock, list)[0];
            Assert.Empty((List<CooTagNormalDTO>)edited.v2);
            Assert.Equal(nutId, ((KeyValuePair<string, CooItemJoinDTO>)edited.v7).Value.joinId);

            items.FakeDeleteItemByID(new List<int> { nutId }, stock);
            Assert.Equal(new[] { "bolt" }, Rows(stock, list).Select(x => (string)x.v0));
            var recycled = new SearchCondition
            {
                pTypeId = ConstValue.PatternType.SystemStatus,
                operation = ConstValue.SearchOperation.Equal,
                val1 = 0
            };
            Assert.Equal(new[] { "nut" }, Rows(stock, list, recycled).Select(x => (string)x.v0));
            items.FindBack(new List<int> { nutId }, stock);
            Assert.Equal(2, Rows(stock, list).Count);
        }

        [Fact]
        public void Message_is_sent_and_replied_to()
        {
            int board = f.Category("Board", true);
            ICooItemService items = new CooItemServiceFactory().Instance;
            items.CreateMSG(new CooMessageRWDTO { categoryId = board, mContent = "Need parts", needFeedBack = 1 }, new List<CooTagAuthListDTO>());
            CooMessageRWDTO sent = items.ListCooMessage(new List<LogSearchCondition>(), board, 1, 10).listItems.Single();
            items.ReplyMessage(new CooMessageRWDTO { categoryId = board, parentId = sent.ID, mContent = "Ordered" });

            Assert.Equal(new[] { "Need parts", "Ordered" }, items.SingleMessage(sent.ID, true).Select(x => x.mContent));
            CooMessageRWDTO listed = items.ListCooMessage(new List<LogSearchCondition>(), board, 1, 10).listItems.Single();
            Assert.Equal(ServerFixture.User, CacheDataService.UserName(listed.replyUser));
        }

        /// <summary>
        /// A combined edit page saved as ComplexWndScriptingHelper.ComplexUpdate sends it (the record with
        /// its edit list's rows, then a deleted row) and its list part read back as ComplexWnd reads it:
        /// DetailCooItem's rows under the child page, through S.GetEditContext with that page's fields.
        /// </summary>
        [Fact]
        public void Combined_page_saves_its_child_rows_and_reads_them_back_under_the_child_page()
        {
            int jobs = f.Category("Jobs", true);
            int tasks = f.Category("Tasks", true);
            CooItemPatternDTO title = f.Patterns(jobs, ("Title", ConstValue.PatternType.SmallText)).Single();
            List<CooItemPatternDTO> line = f.Patterns(tasks, ("No", ConstValue.PatternType.Index),
                ("Line", ConstValue.PatternType.SmallText));
            int combo = f.Page(jobs, "JobCombo", 100, 0, title);
            int lines = f.Page(tasks, "JobLines", 20, combo, line.ToArray());
            int list = f.Page(jobs, "JobList", ConstValue.PageType.ListWindow, 0);
            f.Page(jobs, "JobColumns", ConstValue.PageType.List, list, title);
            f.ClearCache();
            ICooItemService items = new CooItemServiceFactory().Instance;
            ListItemValuePair job = Item(jobs, 0, (title, "fit"));
            job.relatedList = new List<ListItemValuePair>
            {
                Item(tasks, 0, (line[1], "cut")),
                Item(tasks, 0, (line[1], "drill"))
            };
            items.UpdateComplexItem(combo, job, new Dictionary<int, int>());
            int jobId = (int)Rows(jobs, list).Single().v1;
            Func<List<dynamic>> read = () =>
            {
                List<CooItemJoinDTO> joins;
                Dictionary<int, List<string>> actions;
                string json = items.DetailCooItem(jobId, combo, out joins, out actions);
                return S.GetEditContext(json, actions, new List<CooItemPatternDTO> { title }, jobs,
                    new Dictionary<int, List<CooItemPatternDTO>> { { lines, line } }).R[lines].ToList<dynamic>();
            };

            List<dynamic> rows = read();
            Assert.Equal(new[] { "cut", "drill" }, rows.Select(x => (string)x.v1));
            items.UpdateComplexItem(combo, Item(jobs, jobId), new Dictionary<int, int> { { tasks, (int)rows[0].v0 } });
            Assert.Equal(new[] { "drill" }, read().Select(x => (string)x.v1));
        }

        /// <summary>
        /// A report grouped by a date field's year (ReportWnd's "_1" choice) with a count column: one row a
        /// year, the year as ReportWnd reads it back.
        /// </summary>
        [Fact]
        public void Report_groups_dates_by_year_and_counts_each_group()
        {
            int invoices = f.Category("Invoices", true);
            CooItemPatternDTO day = f.Patterns(invoices, ("Day", ConstValue.PatternType.Date)).Single();
            ICooItemService items = new CooItemServiceFactory().Instance;
            string[] days = { "2015-03-04", "2015-07-09", "2016-01-02" };
            items.updateCreateItem(days.Select(d => Item(invoices, 0, (day, d))).ToList(), 0);
            var groups = new List<GroupCondition>
            {
                new GroupCondition { findex = 0, patternId = day.ID, pTypeId = ConstValue.PatternType.Date, Format = 1 },
                new GroupCondition { findex = 1, patternId = 0, pTypeId = ConstValue.PatternType.Number }
            };

            List<string> rows = items.ListCooItemGroup(new List<SearchCondition>(), ConstValue.PatternType.Number,
                new List<CooViewJoinDTO>(), 0, 0, 1000, groups);
            Assert.Equal(new[] { "{\"v0\":\"2015\",\"v1\":2}", "{\"v0\":\"2016\",\"v1\":1}" }, rows);
        }

        /// <summary>
        /// Template upload and download: PageElementWindow's sync (CacheDataService.synFile) sends the
        /// local templates up; the main window's cache refresh (z.checkCacheTime) fetches those missing.
        /// </summary>
        [Fact]
        public void Template_is_uploaded_and_fetched_back_on_the_cache_refresh()
        {
            string file = Path.Combine(Environment.CurrentDirectory, "template", "Views", "Synced", "List_Synced.cshtml");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, "<p>synced</p>");
            string spaced = Path.Combine(Path.GetDirectoryName(file), "List_Synced copy.cshtml");
            File.WriteAllText(spaced, "<p>copy</p>");
            CacheDataService.synFile();
            File.Delete(file);
            File.Delete(spaced);

            z.checkCacheTime(new CooItemServiceFactory().Instance.startCache());
            Assert.Equal("<p>synced</p>", File.ReadAllText(file));
            Assert.Equal("<p>copy</p>", File.ReadAllText(spaced));
        }

        /// <summary>
        /// App import (AppImport, MainWindow's startup.xml set-up): the .json that the app export
        /// (CooApp) writes creates the app's categories, fields, pages, page elements and permissions
        /// anew, relinked to their new ids and to the company's role of the same name; the copied
        /// templates' "id[name]" marks become the new ids.
        /// </summary>
        [Fact]
        public void Exported_app_json_is_imported_with_its_links()
        {
            var role = new CooItemRoleDTO { RoleId = Guid.NewGuid(), RoleName = "77:admin" };
            var export = new Dictionary<string, string>
            {
                { "c", JsonConvert.SerializeObject(new CooAppDTO { ID = 900, pName = "Imported", status = true }) },
                { "c1", JsonConvert.SerializeObject(new List<CooCategoryDTO>
                    {
                        new CooCategoryDTO { ID = 901, appId = 900, categoryName = "Parts", eName = "ImpParts", status = true }
                    }) },
                { "c4", JsonConvert.SerializeObject(new List<CooItemPatternDTO>
                    {
                        new CooItemPatternDTO { ID = 902, categoryId = 901, eName = "PartNo", pTypeId = ConstValue.PatternType.SmallText }
                    }) },
                { "c7", JsonConvert.SerializeObject(new List<CooPageDTO>
                    {
                        new CooPageDTO { ID = 903, categoryId = 901, pageName = "Parts", pageType = ConstValue.PageType.ListWindow },
                        new CooPageDTO { ID = 904, categoryId = 901, pageName = "PartsColumns", pageType = ConstValue.PageType.List, parentId = 903 },
                    }) },
                { "c9", JsonConvert.SerializeObject(new List<CooPageElementDTO>
                    {
                        new CooPageElementDTO { ID = 905, categoryId = 901, pageId = 904, patternId = 902 }
                    }) },
                { "c2", JsonConvert.SerializeObject(new[] { new CooCategoryAuthDTO { ID = 906, categoryId = 901, roleId = role.RoleId } }) },
                { "c3", JsonConvert.SerializeObject(new[] { role }) },
                { "c8", JsonConvert.SerializeObject(new[]
                    {
                        new CooPageAuthDTO { ID = 907, categoryId = 901, pageId = 903, roleId = role.RoleId }
                    }) },
                { "ddd", JsonConvert.SerializeObject(new Dictionary<string, Dictionary<int, string>>
                    {
                        { "category", new Dictionary<int, string> { { 901, "ImpParts" } } },
                        { "pattern", new Dictionary<int, string> { { 902, "ImpParts.PartNo" } } },
                        { "page", new Dictionary<int, string> { { 903, "ImpParts.Parts" }, { 904, "ImpParts.PartsColumns" } } },
                        { "status", new Dictionary<int, string>() },
                    }) },
            };
            foreach (string key in new[] { "c5", "c6", "c10", "c11", "c12", "c13", "c14", "c15", "c16", "c17" })
            {
                export.Add(key, "[]");
            }
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            File.WriteAllText(file + ".json", JsonConvert.SerializeObject(export));
            string template = S.BaseDirectory() + @"template\Views\ImpParts\List_Parts.cshtml";
            Directory.CreateDirectory(Path.GetDirectoryName(template));
            File.WriteAllText(template, "{CooPage:__p904[ImpParts.PartsColumns] } @(a.__c902[ImpParts.PartNo])");
            var apps = new List<KeyValuePair<string, int>>();
            var joins = new List<CooViewJoinStr>();
            var pages = new List<CooPageExportDTO>();

            new AsyncWorker().ImportApp(file, ref apps, ref joins, ref pages);

            IBusinessService bs = f.Business;
            int cate = bs.listCategory(string.Empty).Single(x => x.eName == "ImpParts").ID;
            List<CooPageDTO> imported = bs.listCooPages(string.Empty).Where(x => x.categoryId == cate).ToList();
            CooPageDTO columns = imported.Single(x => x.pageName == "PartsColumns");
            int list = imported.Single(x => x.pageName == "Parts").ID;
            Assert.Equal(list, columns.parentId);
            int pattern = bs.listPattern(string.Empty).Single(x => x.categoryId == cate && x.eName == "PartNo").ID;
            Assert.Contains(bs.listCooPageElements(string.Empty), x => x.pageId == columns.ID && x.patternId == pattern);
            Assert.Contains(bs.listCategoryAuth(string.Empty), x => x.categoryId == cate && x.roleId == f.AdminRole);
            Assert.Contains(bs.listPageAuth(string.Empty), x => x.pageId == list && x.roleId == f.AdminRole);
            Assert.Equal("{CooPage:__p" + columns.ID + " } @(a.__c" + pattern + ")", File.ReadAllText(template));
        }
    }
}
