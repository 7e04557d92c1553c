/*
 * The code here turns a JSON search request from the report page into typed search conditions,
 * resets paging and reruns the search. It also makes right-clicks in the embedded browser open the
 * window's own context menu. For the message log view, it builds a compiled template assembly,
 * reusing one that is already cached, and loads the first page of messages with their combo-box
 * sources. The methods share window fields: cateId and pageId pick the configuration, and qstring,
 * listSearchConditions and pageNumber feed pageSearch. logAsb, logNonBodyPart, logContext and ip
 * hold the log view's template and data.
 */
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon.DTO;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfCommon;
using MahApps.Metro.Controls;
using System.Windows.Media.Animation;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// ReportWnd.xaml 的交互逻辑
    /// </summary>
    public partial class ReportWnd : MetroWindow
    {
        /// <summary>
        /// Parses searchStr as a list of SearchView entries and appends each "_user" field to
        /// qstring. It then pairs every entry with a pattern by eName and category, and keeps only
        /// entries whose findex and pattern ID agree with the placeholders in the page's search
        /// event source. Finally it stores the conditions and calls pageSearch from page 1.
        /// </summary>
        public void SearchDfn(string searchStr)
        {
            // Joins this page's child pages of type ReportSearch in the current category to their
            // page events by page ID; only the first event's source is used below.
            var listCooPEs = CacheDataService.listCooPageDTOs(cateId).Where(x => x.parentId == pageId && x.pageType == ConstValue.PageType.ReportSearch)
                .SelectMany(c => CacheDataService.listCooPageEvenDTOs(), (c, d) => new {c=c,d=d}).Where(a => a.c.ID == a.d.pageId)
                .Select(a => a.d).ToList();
            // With no search event configured, the method returns before qstring, the conditions
            // or the page number change.
            if (listCooPEs.Count == 0) return;
            // Each match reads a placeholder such as "[12] like {3}": group 1 is the bracket
            // number "12", group 2 the optional operator "like", and group 3 the brace number "3".
            var find=  Regex.Matches(listCooPEs[0].eventSource, @"\[(\d+)\]\s+(=|<|>|in|like)?\s*?\{(\d+)\}");
            Dictionary<int, int> dicT = new Dictionary<int, int>();
            for (int i = 0; i < find.Count; i++)
            {
                // The key is the brace number, matched against an entry's findex, and the value is
                // the bracket number, which must equal the pattern ID. Add throws if the same
                // brace number appears twice in the event source.
                dicT.Add(Convert.ToInt32(find[i].Groups[3].Value), Convert.ToInt32(find[i].Groups[1].Value));
            }
            List <SearchView> svList = JsonConvert.DeserializeObject<List<SearchView>>(searchStr);
            // ToLower makes the "_user" prefix test ignore case; these entries still go through
            // the pattern matching below as well.
            List<SearchView> lstSv = svList.Where(x => x.eName.ToLower().StartsWith("_user")).ToList();
            // qstring is rebuilt on each call, and the fixed "1=1" pair lets every field be added
            // with a leading "&". For example, _userA=5 and _userB=x give "1=1&_userA=5&_userB=x".
            qstring = "1=1";
            foreach (SearchView sv in lstSv)
            {
                qstring += "&" + sv.eName + "=" + sv.val.ToString();
            }
            // An entry matches a pattern with the same eName whose category has the entry's
            // categoryName. An empty categoryName accepts patterns from every category, so one
            // entry can yield several pairs.
            var listSV = (from d in svList
                          from c in CacheDataService.listCategory()
                          from f in CacheDataService.listPatternDTOs()
                          where d.eName == f.eName && ((d.categoryName == c.categoryName || string.IsNullOrEmpty(d.categoryName)) && c.ID == f.categoryId)
                          select new { d, f }).ToList();
            List<SearchCondition> lstSc = new List<SearchCondition>();
            foreach (var obj in listSV)
            {
                // Skipping findex values absent from the event source also keeps the dicT lookups
                // in the cases below from throwing.
                if (!dicT.ContainsKey(obj.d.findex)) continue;
                SearchCondition sc = new SearchCondition();
                // Every branch copies the same fields but has its own emptiness test and its own
                // operation when the entry's operation is 0 or less. The default is Equal for
                // Inherit and CheckBox, Like for text and URL, LessEqual for numbers, and Less for
                // the rest. The pattern ID must also equal the bracket number tied to this findex.
                switch (obj.f.pTypeId)
                {
                    #region 分类
                    case ConstValue.PatternType.Inherit:
                        if (!string.IsNullOrWhiteSpace(obj.d.val.ToString())
                            && obj.f.ID == dicT[obj.d.findex])
                        {
                            // For Inherit patterns, the entry value is a tag's patternValue text.
                            // It becomes the ID of the first tag in this category with that
                            // pattern and text, and the condition is dropped when no tag matches.
                            var listT = CacheDataService.listTags(this.cateId);
                            var listTagsN = listT
                                .Where(x => x.pTypeName == obj.f.pTypeName
                                    && x.patternId == obj.f.ID
                                    && x.patternValue == obj.d.val.ToString()
                                    && x.categoryId == cateId
                                    ).ToList();
                            if (listTagsN.Count > 0)
                            {
                                sc.val1 = listTagsN[0].ID;
                                sc.patternId = obj.f.ID;
                                sc.operation = obj.d.operation > 0 ? obj.d.operation : (short)ConstValue.SearchOperation.Equal;
                                sc.pTypeId = obj.f.pTypeId.Value;
                                sc.orderBy = obj.d.orderBy;
                                sc.findex = obj.d.findex;
                                lstSc.Add(sc);
                            }
                        }
                        break;
                    #endregion
                    #region 布尔
                    case ConstValue.PatternType.CheckBox:
                        // Only "true" or "false", in any letter case, passes; the text is stored
                        // as given.
                        if (!string.IsNullOrWhiteSpace(obj.d.val.ToString())
                            && Regex.IsMatch(obj.d.val.ToString(), "^(true|false)$", RegexOptions.IgnoreCase)
                            && obj.f.ID == dicT[obj.d.findex])
                        {
                            sc.val1 = obj.d.val.ToString();
                            sc.patternId = obj.f.ID;
                            sc.operation = obj.d.operation > 0 ? obj.d.operation : (short)ConstValue.SearchOperation.Equal;
                            sc.pTypeId = obj.f.pTypeId.Value;
                            sc.orderBy = obj.d.orderBy;
                            sc.findex = obj.d.findex;
                            lstSc.Add(sc);
                        }
                        break;
                    #endregion
                    #region 字符串
                    case ConstValue.PatternType.SmallText:
                    case ConstValue.PatternType.Url:
                        if (!string.IsNullOrWhiteSpace(obj.d.val.ToString())
                            && obj.f.ID == dicT[obj.d.findex])
                        {
                            sc.val1 = obj.d.val;
                            sc.patternId = obj.f.ID;
                            sc.operation = sc.operation = obj.d.operation > 0 ? obj.d.operation : (short)ConstValue.SearchOperation.Like;
                            sc.pTypeId = obj.f.pTypeId.Value;
                            sc.orderBy = obj.d.orderBy;
                            sc.findex = obj.d.findex;
                            lstSc.Add(sc);
                        }
                        break;
                    #endregion
                    #region Integer
                    case ConstValue.PatternType.Number:
                    case ConstValue.PatternType.Decimal:
                    case ConstValue.PatternType.Real:
                        if (!string.IsNullOrWhiteSpace(obj.d.val.ToString())
                            && obj.f.ID == dicT[obj.d.findex])
                        {
                            sc.val1 = obj.d.val;
                            sc.patternId = obj.f.ID;
                            sc.operation = sc.operation = obj.d.operation > 0 ? obj.d.operation : (short)ConstValue.SearchOperation.LessEqual;
                            sc.pTypeId = obj.f.pTypeId.Value;
                            sc.orderBy = obj.d.orderBy;
                            sc.findex = obj.d.findex;
                            lstSc.Add(sc);
                        }
                        break;
                    #endregion
                    #region 是框
                    case ConstValue.PatternType.MultiSelectWord:
                    case ConstValue.PatternType.MultiSelect:
                        // A value of "0" counts as no selection, the same as an empty value.
                        if (!string.IsNullOrWhiteSpace(obj.d.val.ToString())
                            && obj.d.val.ToString() != "0"
                            && obj.f.ID == dicT[obj.d.findex])
                        {
                            sc.val1 = obj.d.val;
                            sc.patternId = obj.f.ID;
                            sc.operation = sc.operation = obj.d.operation > 0 ? obj.d.operation : (short)ConstValue.SearchOperation.Less;
                            sc.pTypeId = obj.f.pTypeId.Value;
                            sc.orderBy = obj.d.orderBy;
                            sc.findex = obj.d.findex;
                            lstSc.Add(sc);
                        }
                        break;
                    #endregion
                    #region GUID
                    case ConstValue.PatternType.NamePlus:
                        // The all-zero GUID string counts as no selection.
                        if (!string.IsNullOrWhiteSpace(obj.d.val.ToString())
                             && obj.d.val.ToString() != Guid.Empty.ToString()
                             && obj.f.ID == dicT[obj.d.findex])
                        {
                            sc.val1 = obj.d.val;
                            sc.patternId = obj.f.ID;
                            sc.operation = sc.operation = obj.d.operation > 0 ? obj.d.operation : (short)ConstValue.SearchOperation.Less;
                            sc.pTypeId = obj.f.pTypeId.Value;
                            sc.orderBy = obj.d.orderBy;
                            sc.findex = obj.d.findex;
                            lstSc.Add(sc);
                        }
                        break;
                    #endregion
                    case ConstValue.PatternType.Join:
                        if (!string.IsNullOrWhiteSpace(obj.d.val.ToString())
                            && obj.f.ID == dicT[obj.d.findex])
                        {
                            sc.val1 = obj.d.val;
                            sc.patternId = obj.f.ID;
                            sc.operation = sc.operation = obj.d.operation > 0 ? obj.d.operation : (short)ConstValue.SearchOperation.Less;
                            sc.pTypeId = obj.f.pTypeId.Value;
                            sc.orderBy = obj.d.orderBy;
                            sc.findex = obj.d.findex;
                            lstSc.Add(sc);
                        }
                        break;
                    case ConstValue.PatternType.JoinMulti:
                    case ConstValue.PatternType.RelatedPage:
                        // Both "0" and the all-zero GUID string count as no selection here.
                        if (!string.IsNullOrWhiteSpace(obj.d.val.ToString())
                           && obj.d.val.ToString() != Guid.Empty.ToString()
                           && obj.d.val.ToString() != "0"
                           && obj.f.ID == dicT[obj.d.findex])
                        {
                            sc.val1 = obj.d.val;
                            sc.patternId = obj.f.ID;
                            sc.operation = sc.operation = obj.d.operation > 0 ? obj.d.operation : (short)ConstValue.SearchOperation.Less;
                            sc.pTypeId = obj.f.pTypeId.Value;
                            sc.orderBy = obj.d.orderBy;
                            sc.findex = obj.d.findex;
                            lstSc.Add(sc);
                        }
                        break;
                    default:
                        break;
                }
            }
            // Results restart at page 1 because the condition set has changed, and only then does
            // pageSearch run with the new list.
            pageNumber = 1;
            listSearchConditions = lstSc;
            pageSearch();
        }
        private void mainBrowser_LoadCompleted(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            // Each render loads a new document, so the context-menu hook is attached to it here
            // (when the document exposes the mshtml events interface).
            _docEvent = mainBrowser.Document as mshtml.HTMLDocumentEvents2_Event;
            if (_docEvent != null)
                _docEvent.oncontextmenu += _docEvent_oncontextmenu;
        }
        /// <summary>
        /// Opening the WPF context menu and returning false cancels the browser's own menu, so a
        /// right-click shows only the window's menu.
        /// </summary>
        private bool _docEvent_oncontextmenu(mshtml.IHTMLEventObj pEvtObj)
        {
            mainBrowser.ContextMenu.IsOpen = true;
            return false;
        }
        private void MetroWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Reads the message list template and points its base tag at the template folder. It
        /// inlines each referenced script file and splits out the body with rel="coo". That body is
        /// compiled to an assembly file under asm, unless one registered as "log" already exists.
        /// </summary>
        private void logCreateAssembly()
        {
            this.Host = CreateHost();
            if (this.Host == null)
            {
                // Without a host nothing is compiled, and logAsb and assemblyId keep their
                // previous values.
                return;
            }
            // The compiled output goes to a file because Assembly.LoadFrom below loads it from the
            // returned path.
            Host.Configuration.CompileToMemory = false;
            Host.Configuration.TempAssemblyPath = S.BaseDirectory() + "asm\\";
            path = S.BaseDirectory() + @"template\Views\CooTemplate\List_main_message.cshtml";
            var html = string.Empty;
            using (var sr = new StreamReader(path, Encoding.UTF8))
            {
                html = sr.ReadToEnd();
            }
            {
                //重写base路径
                var nb = S.BaseDirectory();
                nb = Regex.Replace(nb, @"\\+", "/");
                nb = " <base href=\"file:///" + nb + "template/\" />";
                html = Regex.Replace(html, "<\\s*?base[^>]+>", nb, RegexOptions.IgnoreCase);
                //js转换
                html = Regex.Replace(html,
                    "<script[^<>]+src=\"([^\"]+)\"[^>]*>\\s*?<\\/script>"
                    , match =>
                    {
                        var tmphtml = string.Empty;
                        // The src value is read as a path under template\js, and that file's text
                        // replaces the whole tag. A missing file makes StreamReader throw, which
                        // ends the method.
                        var jsPath = S.BaseDirectory() + "\\template\\js\\" + match.Groups[1].Value;
                        using (var sr = new StreamReader(jsPath, Encoding.UTF8))
                        {
                            tmphtml = sr.ReadToEnd();
                        }
                        return "  <script type=\"text/javascript\" >" + tmphtml + "</script>";
                    });
                // The greedy [\s\S]+ spans from the first body tag with rel="coo" to the last
                // closing body tag, and that span is what gets compiled.
                var r1 = new Regex(@"<body\s+rel=""coo""[^>]*?>[\s\S]+</body>", RegexOptions.IgnoreCase);
                var find = r1.Match(html).Value;
                // The page without that body is kept in logNonBodyPart, with {{body}} marking
                // where the body stood.
                logNonBodyPart = Regex.Replace(html, @"<body\s+rel=""coo""[^>]*?>[\s\S]+</body>", "{{body}}", RegexOptions.IgnoreCase);

                find = S.CooTagRelace(find);

                // The cache is process-wide and keyed only by "log", so a later window reuses the
                // first compile even for another cateId. The entry records that first cateId and
                // the template's write time.
                if (GlobalAssemblies.Instance.asmList.Any(x => x.sysASMid == "log"))
                {
                    logAsb = GlobalAssemblies.Instance.asmList.Find(x => x.sysASMid == "log").asm;
                }
                else
                {
                    using (var st = new StringReader(find))
                    {
                        // The two file names are passed as the references the template body is
                        // compiled against.
                        var templateCssSource = this.Host.ParseAndCompileTemplate2(new string[] { "BriviRix.exe", "CyvaVel.WcfCommon.dll" }, st);

                        var ass = new AssemblyItem();
                        ass.asm = Assembly.LoadFrom(templateCssSource);
                        logAsb = ass.asm;
                        ass.asmDllPath = templateCssSource;
                        ass.asmPath = path;
                        ass.categoryId = this.cateId;
                        ass.asmName = logAsb.FullName;
                        ass.lastUpdateTime = File.GetLastWriteTime(path);
                        ass.sysASMid = "log";
                        GlobalAssemblies.Instance.asmList.Add(ass);
                    }
                }
                assemblyId = logAsb.FullName;
                if (assemblyId == null)
                {
                    System.Windows.MessageBox.Show(this.Host.ErrorMessage);
                }
            }
        }
        /// <summary>
        /// Returns s unchanged when it has at most l characters, and otherwise its first l
        /// characters plus "...". For example, with l = 3, "abcdef" gives "abc...". A null s
        /// throws.
        /// </summary>
        string lenTrim(string s, int l)
        {
            if (s.Length <= l) return s;
            return s.Substring(0, l) + "...";
        }
        /// <summary>
        /// Builds logContext for the first page of messages in the current category. It sets a
        /// single mCategory filter and adds combo-box sources for users, categories and tag
        /// permissions, each led by a "请选择" entry. It then adds the first 20 messages as view rows,
        /// plus the paging figures.
        /// </summary>
        private void logDataPrepare()
        {
            ip = new IcustomPage();
            var loadTypes1 = new List<LogSearchCondition>();
            LogSearchCondition lsc1 = new LogSearchCondition();
            lsc1.pname = "mCategory";
            lsc1.val1 = cateId;
            loadTypes1.Add(lsc1);
            logContext = new LogContext();
            logContext.statisticStr = "";
            logContext.cateId = cateId;
            logContext.source = new Dictionary<string, List<ComboBoxPairs>>();
            logContext.lsc = loadTypes1;
            List<cUser> listCusers1 = CacheDataService.listCusers();
            List<ComboBoxPairs> listCBP1 = new List<ComboBoxPairs>();
            // The user placeholder's value is the all-zero GUID string, while the category and tag
            // placeholders use "0".
            listCBP1.Add(new ComboBoxPairs("请选择", Guid.Empty.ToString()));
            listCBP1.AddRange(listCusers1.Select(d => new ComboBoxPairs(d.XingMing, d.UserId.ToString())));
            logContext.source.Add("mUser", listCBP1);

            listCBP1 = new List<ComboBoxPairs>();
            listCBP1.Add(new ComboBoxPairs("请选择", "0"));
            listCBP1.AddRange(listCooCategories.Select(c => new ComboBoxPairs(c.categoryName, c.ID.ToString())));
            logContext.source.Add("mCategory", listCBP1);

            listCBP1 = new List<ComboBoxPairs>();
            listCBP1.Add(new ComboBoxPairs("请选择", "0"));
            listCBP1.AddRange(CacheDataService.listTagAuth().Select(c => new ComboBoxPairs(c.tagName, c.ID.ToString())));
            logContext.source.Add("tagAuth", listCBP1);

            int pn = 1;
            int ps = 20;
            // Always fetches page 1 with 20 items, filtered only by mCategory equal to cateId.
            CooMessageRWListDTO list = cisf.Instance.ListCooMessage(loadTypes1, cateId, pn, ps);
            var cooList = list.listItems.Select(c =>
            {
                // mContent has HTML tags stripped and is cut to 100 characters, then prefixed with
                // the count in parentheses. For example, mCount 3 and a long text give "(3)", the
                // first 100 characters and "...". Category and user IDs are turned into names from
                // the cache.
                return new CooMessageViewDTO
                {
                    categoryName = CacheDataService.CategoryName(c.categoryId),
                    ID = c.ID,
                    mContent = "(" + c.mCount + ")" + lenTrim(Regex.Replace(c.mContent, @"<[^>]*?>", ""), 100),
                    creator = CacheDataService.UserName(c.creator),
                    replyUser = CacheDataService.UserName(c.replyUser),
                    createTime = c.createTime,
                    updateTime = c.updateTime,
                    itemId = c.itemId,
                    tag = TagStrs(c.tagAuthList),
                    BooleanPropertyOnObjectBoundToRow = c.isRead,
                    mCount = c.mCount,
                    BoolNeedFeedBack = c.needFeedBack == null ? (int?)null : (int)(c.needFeedBack),
                    FileBack = c.status == null || c.status <= 0 ? S.G("yiGuiDang") : S.G("guiDang")
                };
            }).ToList();
            // The rows are copied into a list of object because that is the type logContext.C
            // holds.
            List<object> conList = new List<object>();
            foreach (var category in cooList)
            {
                conList.Add(category);
            }
            logContext.C = conList;

            ip.PageNumber = pn;
            ip.PageSize = ps;
            ip.StatisticsSTR = logContext.statisticStr;
            ip.totalCount = list.itemCount;
            // This is ceiling division: 45 items at 20 per page give 3 pages, 40 give 2 and 0 give
            // 0.
            ip.TotalPages = ((list.itemCount % ps == 0) ? (list.itemCount / ps) : (list.itemCount / ps + 1));
            // cpager reads ip, so page number, size, totals and page count are all set before the
            // call.
            logContext.pageStr = CustomPager.cpager(ip, "", "");
            logContext.totalCount = list.itemCount;
            logContext.feedbackCount = list.feedbackCount;
            logContext.unreadCount = list.unreadCount;
        }
    }
}
