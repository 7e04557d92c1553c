/*
 * Code-behind for a list window that turns a JSON search request into typed search conditions and
 * builds a message-log view from a compiled template. SearchDfn reads the search expression of the
 * current list page's event and maps each placeholder index to a pattern ID. It keeps only the
 * submitted fields whose pattern matches that map and whose value passes a per-type check. It then
 * resets paging and calls pageSearch. logCreateAssembly prepares the log template and compiles its
 * body once per process, keeping the page shell in logNonBodyPart. logDataPrepare fills logContext
 * and ip with drop-down sources, the first page of messages and the pager markup.
 */
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon.DTO;
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using System.Text.RegularExpressions;
using mshtml;

using System.Reflection;
using System.Reflection.Emit;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient {
    /// <summary>
    /// List_main.xaml 的交互逻辑
    /// </summary>
    public partial class ListWnd : MetroWindow {

        /// <summary>
        /// Only the first event found is used for the placeholder map, and the search stops
        /// silently when the page has none. The method must run after cateId and pageId are set,
        /// because both select the page.
        /// </summary>
        public void SearchDfn(string searchStr) {
            // Pairs every List-type child page of pageId in category cateId with every cached page
            // event, then keeps the events whose pageId matches that page.
            var listSEP = CacheDataService.listCooPageDTOs(cateId).Where(x => x.parentId == pageId && x.pageType == ConstValue.PageType.List).SelectMany(
                                            c => { return CacheDataService.listCooPageEvenDTOs(); },
                                            (c, d) => new { c, d }
                                        ).Where(a => a.c.ID == a.d.pageId).Select(a => a.d).ToList();
            if (listSEP.Count == 0)
                return;
            // Each match reads "[pattern] op {index}": group 1 is the pattern ID and group 3 the
            // field index. For example, "[12] = {0}" yields the entry 0 -> 12.
            var mEvent = Regex.Matches(listSEP[0].eventSource, @"\[(\d+)\]\s+(=|<|>|in|like)?\s*?\{(\d+)\}");
            Dictionary<int, int> dictPM = new Dictionary<int, int>();
            for (int i = 0; i < mEvent.Count; i++){
                // Dictionary.Add throws on a repeated index, so the event source may use each {n}
                // only once.
                dictPM.Add(Convert.ToInt32(mEvent[i].Groups[3].Value), Convert.ToInt32(mEvent[i].Groups[1].Value));
            }
            List<SearchView> sv = JsonConvert.DeserializeObject<List<SearchView>>(searchStr);
            // ToLower makes the "_user" prefix test case-insensitive. These entries are not turned
            // into conditions here; they only build qstring.
            List<SearchView> userQ = sv.Where(x => x.eName.ToLower().StartsWith("_user")).ToList();
            qstring = "1=1";
            foreach (SearchView u in userQ){
                // For example, a "_userId" entry with value 5 turns qstring into "1=1&_userId=5".
                qstring += "&" + u.eName + "=" + u.val.ToString();
            }

            // Crosses each submitted field with every category and pattern. A field is kept when
            // the text of its eName after the first three characters equals a pattern ID, the
            // pattern belongs to that category, and the field's category name matches or is empty.
            // eName must be at least three characters long, or Substring throws.
            var usableSCSV = sv
                .SelectMany(
                    s => { return CacheDataService.listCategory(); },
                    (d, c) => new { d, c }
                ).SelectMany(
                    a => { return CacheDataService.listPatternDTOs(); },
                    (a, f) => new { a, f }
                ).Where(a => (a.a.d.eName.Substring(3) == a.f.ID.ToString())
                    && ((a.a.d.categoryName == a.a.c.categoryName) || string.IsNullOrEmpty(a.a.d.categoryName)) && a.a.c.ID == a.f.categoryId)
                .Select(a => new { sv = a.a.d, cip = a.f }).ToList();

            List<SearchCondition> listSConditions = new List<SearchCondition>();
            foreach (var s in usableSCSV) {
                SearchCondition sc = new SearchCondition();

                // Every branch needs a non-blank value whose pattern ID equals dictPM[findex]; a
                // findex missing from the map throws KeyNotFoundException. A zero or negative
                // operation takes the branch's default code. val must be non-null because every
                // branch calls ToString on it.
                switch (s.cip.pTypeId) {
                    case ConstValue.PatternType.Tag:
                        // The value must convert to an int and name a tag cached for cateId.
                        // Otherwise Convert throws, or no condition is added.
                        if (!string.IsNullOrWhiteSpace(s.sv.val.ToString()) && s.cip.ID == dictPM[s.sv.findex]) {
                            var listTag = CacheDataService.listTags(cateId);
                            List<CooTagNormalDTO> listTagFilted = listTag.Where(x => x.ID == Convert.ToInt32(s.sv.val)).ToList();
                            if (listTagFilted.Count > 0) {
                                sc.val1 = listTagFilted[0].ID;
                                sc.patternId = s.cip.ID;
                                sc.operation = s.sv.operation > 0 ? s.sv.operation : (short)1;
                                sc.pTypeId = s.cip.pTypeId.Value;
                                sc.orderBy = s.sv.orderBy;
                                sc.findex = s.sv.findex;
                                listSConditions.Add(sc);
                            }
                        }
                        break;
                    case ConstValue.PatternType.CheckBox:
                        // Only the text true or false, in any case, is accepted, and it is stored
                        // as that string.
                        if (Regex.IsMatch(s.sv.val.ToString(), @"^(true|false)$", RegexOptions.IgnoreCase) && s.cip.ID == dictPM[s.sv.findex]) {
                            sc.val1 = s.sv.val.ToString();
                            sc.patternId = s.cip.ID;
                            sc.operation = s.sv.operation > 0 ? s.sv.operation : (short)1;
                            sc.pTypeId = s.cip.pTypeId.Value;
                            sc.orderBy = s.sv.orderBy;
                            sc.findex = s.sv.findex;
                            listSConditions.Add(sc);
                        }
                        break;

                    case ConstValue.PatternType.Date:
                    case ConstValue.PatternType.DateTime:
                        // The date value is passed through unparsed, with a default operation of
                        // 6.
                        if (!string.IsNullOrWhiteSpace(s.sv.val.ToString()) && s.cip.ID == dictPM[s.sv.findex]) {
                            sc.val1 = s.sv.val;
                            sc.patternId = s.cip.ID;
                            sc.operation = s.sv.operation > 0 ? s.sv.operation : (short)6;
                            sc.pTypeId = s.cip.pTypeId.Value;
                            sc.orderBy = s.sv.orderBy;
                            sc.findex = s.sv.findex;
                            listSConditions.Add(sc);
                        }
                        break;
                    case ConstValue.PatternType.Number:
                    case ConstValue.PatternType.Decimal:
                    case ConstValue.PatternType.Real:
                        // Numeric values are passed through unparsed, with a default operation of
                        // 7.
                        if (!string.IsNullOrWhiteSpace(s.sv.val.ToString()) && s.cip.ID == dictPM[s.sv.findex]
                            ) {
                            sc.val1 = s.sv.val;
                            sc.patternId = s.cip.ID;
                            sc.operation = sc.operation = s.sv.operation > 0 ? s.sv.operation : (short)7;
                            sc.pTypeId = s.cip.pTypeId.Value;
                            sc.orderBy = s.sv.orderBy;
                            sc.findex = s.sv.findex;
                            listSConditions.Add(sc);
                        }
                        break;

                    case ConstValue.PatternType.MultiSelect://注意枚举的下拉
                    case ConstValue.PatternType.NamePlus:
                        // "0" is skipped because the drop-downs' "please select" entry uses that
                        // value, as in logDataPrepare.
                        if (!string.IsNullOrWhiteSpace(s.sv.val.ToString())
                            && s.sv.val.ToString() != "0" &&  s.cip.ID == dictPM[s.sv.findex]
                            ) {
                            sc.val1 = s.sv.val;
                            sc.patternId = s.cip.ID;
                            sc.operation = sc.operation = s.sv.operation>0? s.sv.operation : (short)5;
                            sc.pTypeId = s.cip.pTypeId.Value;
                            sc.orderBy = s.sv.orderBy;
                            sc.findex = s.sv.findex;
                            listSConditions.Add(sc);
                        }
                        break;
                    case ConstValue.PatternType.SmallText://string类的相关操作符
                        if (!string.IsNullOrWhiteSpace(s.sv.val.ToString())
                            && s.cip.ID == dictPM[s.sv.findex]
                            ) {
                            sc.val1 = s.sv.val;
                            sc.patternId = s.cip.ID;
                            sc.operation = sc.operation = s.sv.operation>0? s.sv.operation : (short)5;
                            sc.pTypeId = s.cip.pTypeId.Value;
                            sc.orderBy = s.sv.orderBy;
                            sc.findex = s.sv.findex;
                            listSConditions.Add(sc);
                        }
                        break;

                    case ConstValue.PatternType.Join://根据类别显示相关选项，也需要有有2层的选择结果
                    case ConstValue.PatternType.RelatedPage://根据页面显示相关选项，也需要有有2层的选择结果

                        // Both the empty-Guid text and "0" count as "nothing selected" for these
                        // two-level pickers, so neither adds a condition.
                        if (!string.IsNullOrWhiteSpace(s.sv.val.ToString())
                            && s.sv.val.ToString() != Guid.Empty.ToString()
                            && s.sv.val.ToString() != "0"
                            && s.cip.ID == dictPM[s.sv.findex]
                            ) {
                            sc.val1 = s.sv.val;
                            sc.patternId = s.cip.ID;
                            sc.operation = sc.operation = s.sv.operation>0? s.sv.operation : (short)5;
                            sc.pTypeId = s.cip.pTypeId.Value;
                            sc.orderBy = s.sv.orderBy;
                            sc.findex = s.sv.findex;
                            listSConditions.Add(sc);
                        }
                        break;

                    case ConstValue.PatternType.Guid://guid类型string类的相关操作符
                        // The empty Guid is the user drop-down's placeholder value, so it is
                        // treated as no selection.
                        if (!string.IsNullOrWhiteSpace(s.sv.val.ToString())
                            && s.sv.val.ToString() != Guid.Empty.ToString()
                            && s.cip.ID == dictPM[s.sv.findex]
                            ) {
                            sc.val1 = s.sv.val;
                            sc.patternId = s.cip.ID;
                            sc.operation = sc.operation = s.sv.operation>0? s.sv.operation : (short)5;
                            sc.pTypeId = s.cip.pTypeId.Value;
                            sc.orderBy = s.sv.orderBy;
                            sc.findex = s.sv.findex;
                            listSConditions.Add(sc);
                        }
                        break;
                    default:
                        break;
                }
            }

            // Paging restarts at the first page so the new conditions are not applied to an old
            // page offset. The conditions replace the previous set, in the order the fields were
            // matched.
            pageNumber = 1;
            listSearchConditions = listSConditions;
            pageSearch();
        }
        private void mainBrowser_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e) {
            // Each render loads a new document, so the context-menu hook is attached to it here
            // (when the document exposes the mshtml events interface).
            _docEvent = mainBrowser.Document as HTMLDocumentEvents2_Event;
            if (_docEvent != null)
                _docEvent.oncontextmenu += _docEvent_oncontextmenu;
        }
        /// <summary>
        /// Shows the WPF context menu set on the browser. Returning false cancels the browser's own
        /// menu.
        /// </summary>
        private bool _docEvent_oncontextmenu(IHTMLEventObj pEvtObj) {
            mainBrowser.ContextMenu.IsOpen = true;
            return false;
        }

        #region ananke

        private void MetroWindow_SizeChanged(object sender, SizeChangedEventArgs e) {

        }

        /// <summary>
        /// Every call rereads the template and rebuilds logNonBodyPart. The body is compiled only
        /// when no "log" assembly is registered yet, so a later edit to the template body is not
        /// picked up until restart.
        /// </summary>
        private void logCreateAssembly() {
            Host = CreateHost();
            if (Host == null)
                return;
            // Compiling to disk writes the assembly into the asm folder, and it is loaded from
            // there below by path.
            Host.Configuration.CompileToMemory = false;
            Host.Configuration.TempAssemblyPath = S.BaseDirectory() + "asm\\";

            path = S.BaseDirectory()+"template\\Views\\CooTemplate\\List_main_message.cshtml";

            string content = string.Empty;
            string resultPage = string.Empty;
            string templatePath = path;

            using (StreamReader sr = new StreamReader(templatePath, Encoding.UTF8))
            {
                 content = sr.ReadToEnd(); 
            }
            string currentoffice = S.BaseDirectory();

            // Collapses each run of backslashes into one forward slash to form a file URL. For
            // example, C:\app\ becomes C:/app/.
            currentoffice = Regex.Replace(@currentoffice, @"\\+", "/");
            string cssPrefix = string.Empty;
            cssPrefix = @"file:///" + currentoffice + @"template/";

            currentoffice = " <base href=\"file:///" + currentoffice + "template/\" />";

            currentoffice = string.Empty;

            // Prefixes relative "css/..." paths with the absolute template URL, because the page
            // is rendered without a usable base.
            content = Regex.Replace(content, @"css\/[-_a-z\.0-9\/\\]+\.css", match => // 替换CSS
            {
                return cssPrefix + match.Value;
            }, RegexOptions.IgnoreCase);

            // currentoffice is empty by this point, so every base tag is removed from the
            // template.
            content = Regex.Replace(content, @"<\s*?base[^>]+>", currentoffice, RegexOptions.IgnoreCase);

            // Inlines each external script by reading it from template\js under the base
            // directory. A src that names a missing file throws here.
            content = Regex.Replace(content, @"<script[^<>]+src=""([^""]+)""[^>]*>\s*?<\/script>", match => //直接拆分 js，包含到代码中
            {
                string str = string.Empty;
                string url = string.Empty;

                url = S.BaseDirectory() + "\\template\\js\\" + match.Groups[1].Value;
                using (StreamReader sr = new StreamReader(url, Encoding.UTF8))
                {
                     str= sr.ReadToEnd();
                }

               
                return @"  <script type=""text/javascript"" >" + str + @"</script>";//替换script引用对象
            });

            // The pattern is greedy, so the match runs from the body tag with rel="coo" to the
            // last closing body tag.
            Regex rgx = new Regex(@"<body\s+rel=""coo""[^>]*?>[\s\S]+<\/body>", RegexOptions.IgnoreCase);
            string bodyStr = rgx.Match(content).Value;
            // The surrounding page is kept with {{body}} in place of the body, so the rendered
            // body can be inserted there later.
            logNonBodyPart = Regex.Replace(content, @"<body\s+rel=""coo""[^>]*?>[\s\S]+<\/body>", @"{{body}}", RegexOptions.IgnoreCase);

            bodyStr = S.CooTagRelace(bodyStr);
            if (GlobalAssemblies.Instance.asmList.Any(x => x.sysASMid == "log")) {
                logAsb = GlobalAssemblies.Instance.asmList.Find(x => x.sysASMid == "log").asm;
            } else {
                using (StringReader sr1 = new StringReader(bodyStr)) {
                    // Compiles the processed body against the two listed references and returns
                    // the path of the produced DLL.
                    string dllpath = Host.ParseAndCompileTemplate2(new String[] { "BriviRix.exe", "CyvaVel.WcfCommon.dll" }, sr1);
                    AssemblyItem ai = new AssemblyItem();
                    ai.asm = Assembly.LoadFrom(dllpath);
                    logAsb = ai.asm;
                    ai.asmDllPath = dllpath;
                    ai.asmPath = path;
                    ai.categoryId = cateId;
                    ai.asmName = logAsb.FullName;
                    ai.lastUpdateTime = File.GetLastWriteTime(path);
                    ai.sysASMid = "log";
                    // Registering the entry under "log" lets later calls reuse the loaded assembly
                    // instead of compiling again.
                    GlobalAssemblies.Instance.asmList.Add(ai);
                }
            }
            assemblyId = logAsb.FullName;
            if (assemblyId == null) {
                MessageBox.Show(Host.ErrorMessage);
            }

        }

        /// <summary>
        /// Cuts s to l characters and adds "..." when it is longer, so the result can be l + 3
        /// characters long. For example, lenTrim("abcdef", 3) gives "abc...".
        /// </summary>
        private string lenTrim(string s, int l) {
            if (s.Length <= l) return s;
            return s.Substring(0, l) + "...";
        }

        /// <summary>
        /// Reads cateId, listCooCategories and the caches, and writes ip and logContext. It fetches
        /// only page 1 with a page size of 20.
        /// </summary>
        private void logDataPrepare() {
            ip = new IcustomPage();

            List<LogSearchCondition> listCond = new List<LogSearchCondition>();

            LogSearchCondition cond = new LogSearchCondition();
            cond.pname = "mCategory";
            // The only filter is the current category, passed as the condition named "mCategory".
            cond.val1 = cateId;
            listCond.Add(cond);
            logContext = new LogContext();
            logContext.statisticStr = "";
            logContext.cateId = cateId;
            logContext.source = new Dictionary<string, List<ComboBoxPairs>>();
            logContext.lsc = listCond;

            var listUser = CacheDataService.listCusers();

            List<ComboBoxPairs> listUserCBP = new List<ComboBoxPairs>();
            // Each drop-down starts with a placeholder entry. It uses the empty Guid for users and
            // "0" for the others, matching the values SearchDfn treats as no selection.
            listUserCBP.Add(new ComboBoxPairs(@"请选择", @Guid.Empty.ToString()));
            listUserCBP.AddRange(listUser.Select(d => { return new ComboBoxPairs(d.XingMing, d.UserId.ToString()); }));
            
            logContext.source.Add("mUser", listUserCBP);

            List<ComboBoxPairs> lstCbpCat = new List<ComboBoxPairs>();
            lstCbpCat.Add(new ComboBoxPairs(@"请选择", @"0"));
            lstCbpCat.AddRange(listCooCategories.Select(c => { return new ComboBoxPairs(c.categoryName, c.ID.ToString()); }));

            logContext.source.Add("mCategory", lstCbpCat);

            var lstTag = CacheDataService.listTagAuth();

            List<ComboBoxPairs> listTagAuthCBP = new List<ComboBoxPairs>();
            listTagAuthCBP.Add(new ComboBoxPairs(@"请选择", @"0"));
            listTagAuthCBP.AddRange(lstTag.Select(c => { return new ComboBoxPairs(c.tagName, c.ID.ToString()); }));

            logContext.source.Add("tagAuth", listTagAuthCBP);

            int pNo = 1;
            int pSize = 20;
            var itemList = cisf.Instance.ListCooMessage(listCond, cateId, pNo, pSize);
            var listItemsRW = itemList.listItems.Select(c => { CooMessageViewDTO ms = new CooMessageViewDTO();
            ms.categoryName = CacheDataService.CategoryName(c.categoryId);
            ms.ID = c.ID;
            // Strips HTML tags, trims the text to 100 characters and prefixes the reply count. For
            // example, count 3 and "<p>Hi</p>" give "(3)Hi".
            ms.mContent = @"("+c.mCount+")" + lenTrim(Regex.Replace(c.mContent, @"<[^>]*?>", @""),100);
            ms.creator = CacheDataService.UserName(c.creator);
            ms.replyUser = CacheDataService.UserName( c.replyUser);
            ms.createTime = c.createTime;
            ms.updateTime = c.updateTime;
            ms.itemId = c.itemId;
            ms.tag = TagStrs(c.tagAuthList);
            ms.BooleanPropertyOnObjectBoundToRow = c.isRead;
            ms.mCount = c.mCount;
            ms.BoolNeedFeedBack = c.needFeedBack;
            // A null or non-positive status shows the "yiGuiDang" text, and any positive status
            // shows "guiDang".
            ms.FileBack = c.status == null || c.status <= 0 ? S.G(@"yiGuiDang") : S.G(@"guiDang");
            return ms;
            }).ToList();

            List<object> listItem = new List<object>();

            // Copies the items into a List<object> because logContext.C holds untyped rows.
            foreach (var el in listItemsRW) {
                listItem.Add(el);
            }
            logContext.C = listItem;
            ip.PageNumber = pNo;
            ip.PageSize = pSize;
            ip.StatisticsSTR = logContext.statisticStr;
            ip.totalCount = itemList.itemCount;
            // Rounds the page count up. For example, 45 items give 2 full pages plus a remainder,
            // so 3 pages; 40 items give 2; 0 items give 0.
            ip.TotalPages = (itemList.itemCount % pSize) == 0 ? (itemList.itemCount / pSize) : (itemList.itemCount / pSize) + 1;
            logContext.pageStr = CustomPager.cpager(ip, "", "");
            logContext.totalCount = itemList.itemCount;
            logContext.feedbackCount = itemList.feedbackCount;
            logContext.unreadCount = itemList.unreadCount;


        }

        #endregion

    }
}
