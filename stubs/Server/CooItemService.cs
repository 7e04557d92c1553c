// Part of the business-server stand-in (see Program.cs): not the real server.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.Server
{
    /// <summary>
    /// Records kept per category as the value pairs the client sends, handed back as the JSON rows that
    /// S.MakeStupid reads: "v0".."v(n-1)" are the fields the page shows in pattern ID order, then the
    /// record id, the join pair (null) and the price (0). Tags, users and attachments are kept in the
    /// form MakeStupid reads them. Messages are kept as sent; replies hang on parentId.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class CooItemService : ICooItemService
    {
        public class Item
        {
            public int ID { get; set; }
            public int? companyId { get; set; }
            public int categoryId { get; set; }
            public bool deleted { get; set; }
            public int parentItem { get; set; }
            public Dictionary<int, object> values = new Dictionary<int, object>();
            public List<CooItemLogDTO> logs = new List<CooItemLogDTO>();
            public List<CyvaVelFlowLogDTO> flows = new List<CyvaVelFlowLogDTO>();
        }

        public bool CheckUnique(string value, CooItemPatternDTO pattern, int itemId)
        {
            return !Items(pattern.categoryId ?? 0).Any(x => x.ID != itemId && x.values.ContainsKey(pattern.ID)
                && Convert.ToString(x.values[pattern.ID]) == value);
        }

        public bool CreateMSG(CooMessageRWDTO message, List<CooTagAuthListDTO> authTags)
        {
            message.parentId = 0;
            message.status = 1;
            message.tagAuthList = authTags;
            Store.Bulk("Message", new List<CooMessageRWDTO> { Stamp(message) }, null, null);
            return true;
        }

        public bool ReplyMessage(CooMessageRWDTO reply)
        {
            Store.Bulk("Message", new List<CooMessageRWDTO> { Stamp(reply) }, null, null);
            return true;
        }

        /// <summary>
        /// The message and its replies; flag marks them read.
        /// </summary>
        public List<CooMessageRWDTO> SingleMessage(int messageId, bool flag)
        {
            List<CooMessageRWDTO> list = Store.List<CooMessageRWDTO>("Message")
                .Where(x => x.ID == messageId || x.parentId == messageId).OrderBy(x => x.ID).ToList();
            if (flag)
            {
                list.ForEach(x => x.isRead = true);
            }
            return list;
        }

        /// <summary>
        /// A message's status is 1 until it is archived and 0 after, as LogPage shows it.
        /// </summary>
        public void Fileback(int messageId)
        {
            Store.List<CooMessageRWDTO>("Message").Where(x => x.ID == messageId).ToList().ForEach(x => x.status = 0);
        }

        /// <summary>
        /// The category's messages (not replies) that meet the conditions, newest first, with their
        /// reply counts and who replied last.
        /// </summary>
        public CooMessageRWListDTO ListCooMessage(List<LogSearchCondition> conditions, int cateId, int pageIndex, int pageSize)
        {
            List<CooMessageRWDTO> all = Store.List<CooMessageRWDTO>("Message");
            List<CooMessageRWDTO> list = all.Where(x => x.parentId == 0 && (cateId == 0 || x.categoryId == cateId) && Match(x, conditions))
                .OrderByDescending(x => x.ID).ToList();
            foreach (CooMessageRWDTO x in list)
            {
                List<CooMessageRWDTO> replies = all.Where(y => y.parentId == x.ID).OrderBy(y => y.ID).ToList();
                x.mCount = replies.Count;
                x.replyUser = replies.Select(y => y.creator).LastOrDefault();
            }
            return new CooMessageRWListDTO
            {
                itemCount = list.Count,
                unreadCount = list.Count(x => x.isRead != true),
                feedbackCount = list.Count(x => x.needFeedBack == 1 && x.status > 0),
                listItems = Page(list, pageIndex, pageSize)
            };
        }

        public void DeleteItemByID(int itemId, int cateId)
        {
            Store.Bulk<Item>("Item", null, null, x => ((Item)x).ID == itemId && Store.Mine(x));
        }

        public void FakeDeleteItemByID(List<int> itemIds, int cateId)
        {
            Items(cateId, true).Where(x => itemIds.Contains(x.ID)).ToList().ForEach(x => x.deleted = true);
        }

        public void FindBack(List<int> itemIds, int cateId)
        {
            Items(cateId, true).Where(x => itemIds.Contains(x.ID)).ToList().ForEach(x => x.deleted = false);
        }

        public string DetailCooItem(int itemId, int pageId, out List<CooItemJoinDTO> joins, out Dictionary<int, List<string>> actions)
        {
            joins = new List<CooItemJoinDTO>();
            actions = new Dictionary<int, List<string>>();
            Item item = Store.Table("Item").Cast<Item>().FirstOrDefault(x => x.ID == itemId && Store.Mine(x));
            if (item == null)
            {
                return null;
            }
            foreach (CooPageDTO child in Store.List<CooPageDTO>("Page").Where(x => x.parentId == pageId))
            {
                actions[child.ID] = Items(child.categoryId ?? 0).Where(x => x.parentItem == itemId)
                    .Select(x => Row(x, PagePatterns(child.ID))).ToList();
            }
            return Row(item, PagePatterns(pageId));
        }

        public List<CooItemLogDTO> GetLogByItemId(int itemId, int cateId)
        {
            Item item = Items(cateId, true).FirstOrDefault(x => x.ID == itemId);
            return item == null ? new List<CooItemLogDTO>() : item.logs;
        }

        public List<CyvaVelFlowLogDTO> GetWorkFlowLogByItemId(int itemId, int cateId)
        {
            Item item = Items(cateId, true).FirstOrDefault(x => x.ID == itemId);
            return item == null ? new List<CyvaVelFlowLogDTO>() : item.flows;
        }

        public DynamicPage ListCooItem(List<SearchCondition> conditions, int cateId, int pageIndex, int pageSize,
            List<CooItemPatternDTO> patterns, List<CooViewJoinDTO> viewJoins, out Dictionary<string, string> joinItems,
            int statisticPageId, int pageId)
        {
            joinItems = new Dictionary<string, string>();
            return List(conditions, cateId, pageIndex, pageSize, patterns);
        }

        public DynamicPage ListCooItem2(List<SearchCondition> conditions, int cateId, int pageIndex, int pageSize,
            out Dictionary<string, List<string>> dict, int pageId, Dictionary<int, List<SearchCondition>> relatedConditions)
        {
            dict = new Dictionary<string, List<string>>();
            return List(conditions, cateId, pageIndex, pageSize, PagePatterns(pageId));
        }

        /// <summary>
        /// One JSON row per group of the matching records that hold every group field: "vj" is the
        /// j-th group condition in findex order (as ReportWnd reads them), its value for a field and the
        /// group's record count for the calculated column (pattern 0).
        /// </summary>
        public List<string> ListCooItemGroup(List<SearchCondition> conditions, int pTypeId, List<CooViewJoinDTO> viewJoins,
            int statisticPageId, int pageIndex, int pageSize, List<GroupCondition> groupConditions)
        {
            List<GroupCondition> columns = (groupConditions ?? new List<GroupCondition>()).OrderBy(x => x.findex).ToList();
            List<int> fields = columns.Where(x => x.patternId != 0).Select(x => x.patternId).ToList();
            CooItemPatternDTO field = Store.List<CooItemPatternDTO>("Pattern").FirstOrDefault(x => fields.Contains(x.ID));
            if (field == null)
            {
                return new List<string>();
            }
            List<Item> items = Found(conditions, field.categoryId ?? 0).Where(x => fields.All(x.values.ContainsKey)).ToList();
            List<GroupCondition> keys = columns.Where(x => x.patternId != 0).ToList();
            var rows = new List<string>();
            foreach (IGrouping<string, Item> g in items.GroupBy(x => string.Join(",", keys.Select(c => Json(Cut(x, c))))))
            {
                Item first = g.First();
                IEnumerable<string> values = columns.Select((c, j) => "\"v" + j + "\":"
                    + (c.patternId == 0 ? g.Count().ToString() : Json(Cut(first, c))));
                rows.Add("{" + string.Join(",", values) + "}");
            }
            return Page(rows, pageIndex, pageSize);
        }

        /// <summary>
        /// A date group field's value cut to its Format: 1 the year ("yyyy"), 2 the quarter's, 3 the month's
        /// and 4 the day's first day ("yyyy-MM-dd"), as ReportWnd reads them back.
        /// </summary>
        private static object Cut(Item item, GroupCondition c)
        {
            object value = item.values[c.patternId];
            DateTime date;
            if (c.pTypeId != ConstValue.PatternType.Date || !DateTime.TryParse(Text(value), CultureInfo.InvariantCulture,
                DateTimeStyles.None, out date))
            {
                return value;
            }
            switch (c.Format)
            {
                case 1:
                    return date.ToString("yyyy");
                case 2:
                    return new DateTime(date.Year, (date.Month - 1) / 3 * 3 + 1, 1).ToString("yyyy-MM-dd");
                case 3:
                    return new DateTime(date.Year, date.Month, 1).ToString("yyyy-MM-dd");
                default:
                    return date.ToString("yyyy-MM-dd");
            }
        }

        public int ListCount(int cateId)
        {
            return Items(cateId).Count;
        }

        public bool TestListCooItem(List<SearchCondition> conditions, int cateId, List<CooItemPatternDTO> patterns,
            List<CooViewJoinDTO> viewJoins, int pageId, string eventSource)
        {
            return EventFits(eventSource, conditions, patterns);
        }

        public bool TestSearch(List<SearchCondition> conditions, int cateId, int pageIndex, int pageSize,
            List<CooItemPatternDTO> patterns, List<CooViewJoinDTO> viewJoins, int pageId, string eventSource)
        {
            return EventFits(eventSource, conditions, patterns);
        }

        /// <summary>
        /// The record and its child pages' rows, which DetailCooItem lists under it; deletedPages holds a
        /// child row to delete per category.
        /// </summary>
        public void UpdateComplexItem(int pageId, ListItemValuePair item, Dictionary<int, int> deletedPages)
        {
            Save(item);
            foreach (ListItemValuePair related in item.relatedList ?? new List<ListItemValuePair>())
            {
                Save(related);
                Store.Table("Item").Cast<Item>().First(x => x.ID == related.itemId).parentItem = item.itemId;
            }
            foreach (KeyValuePair<int, int> deleted in deletedPages ?? new Dictionary<int, int>())
            {
                DeleteItemByID(deleted.Value, deleted.Key);
            }
        }

        public bool UpdateCooItem(ListItemValuePair item, int pageId)
        {
            Save(item);
            return true;
        }

        public string bulkCreateItem(List<ListItemValuePair> items, int cateId, int pageId)
        {
            foreach (ListItemValuePair item in items)
            {
                item.itemId = 0;
                item.categoryId = item.categoryId == 0 ? cateId : item.categoryId;
                Save(item);
            }
            return string.Empty;
        }

        /// <summary>
        /// values holds the changed fields per record id; updateList whole records. An empty answer is success.
        /// </summary>
        public string bulkUpdateItem(Dictionary<int, List<ItemValuePair>> values, int cateId, List<ListItemValuePair> updateList,
            int pageId)
        {
            foreach (KeyValuePair<int, List<ItemValuePair>> v in values ?? new Dictionary<int, List<ItemValuePair>>())
            {
                Save(new ListItemValuePair { itemId = v.Key, categoryId = cateId, list = v.Value });
            }
            foreach (ListItemValuePair item in updateList ?? new List<ListItemValuePair>())
            {
                Save(item);
            }
            return string.Empty;
        }

        /// <summary>
        /// The cache names z.checkCacheTime refreshes and the Store tables each is read from.
        /// </summary>
        private static readonly Dictionary<string, string[]> CacheTables = new Dictionary<string, string[]>
        {
            { "department", new[] { "Department" } },
            { "category", new[] { "Category", "CategoryAuth", "App" } },
            { "pattern", new[] { "Pattern" } },
            { "status", new[] { "Status" } },
            { "columnAuth", new[] { "ColumnAuth" } },
            { "Auth", new[] { "Auth" } },
            { "roles", new[] { "Role", "User" } },
            { "ViewList", new[] { "View", "ViewItem", "ViewJoin" } },
            { "Page", new[] { "Page" } },
            { "PageAuth", new[] { "PageAuth" } },
            { "Element", new[] { "PageElement" } },
            { "Event", new[] { "PageEvent" } },
            { "Users", new[] { "User" } },
            { "WorkFlow", new[] { "WorkFlow" } },
            { "Tag", new[] { "Tag" } },
            { "TagAuth", new[] { "TagAuth", "WorkFlow" } },
            { "Template", new[] { "Template" } }
        };

        /// <summary>
        /// Each cache's time is the last change of its tables for the caller's company.
        /// </summary>
        public List<CooCacheTimeDTO> startCache()
        {
            return CacheTables.Select(x => new CooCacheTimeDTO
            {
                cacheName = x.Key,
                cacheTime = x.Value.Max(t => Store.Changed(t))
            }).ToList();
        }

        /// <summary>
        /// Each record without an id is created, each with one is updated; related records go the same way.
        /// </summary>
        public bool updateCreateItem(List<ListItemValuePair> items, int pageId)
        {
            foreach (ListItemValuePair item in items)
            {
                UpdateComplexItem(pageId, item, null);
            }
            return true;
        }

        /// <summary>
        /// Stores the sent values (see Readable), logs the change as DataLog reads it (the pairs as a
        /// JSON list) and records a workflow log entry when the status field (MultiSelectWord) changes.
        /// </summary>
        private static void Save(ListItemValuePair pair)
        {
            lock (Store.Sync)
            {
                Item item = Store.Table("Item").Cast<Item>().FirstOrDefault(x => x.ID == pair.itemId && Store.Mine(x));
                if (item == null)
                {
                    item = new Item { categoryId = pair.categoryId };
                    Store.Bulk("Item", new List<Item> { item }, null, null);
                }
                pair.itemId = item.ID;
                List<ItemValuePair> list = pair.list ?? new List<ItemValuePair>();
                foreach (ItemValuePair v in list)
                {
                    object old;
                    item.values.TryGetValue(v.patternId, out old);
                    item.values[v.patternId] = Readable(v, old, item.categoryId);
                    int status;
                    if (v.ptyeId == ConstValue.PatternType.MultiSelectWord && int.TryParse(Convert.ToString(v.value), out status)
                        && Convert.ToString(old) != Convert.ToString(v.value))
                    {
                        item.flows.Add(new CyvaVelFlowLogDTO { logTime = DateTime.Now, logUser = Store.UserId, tagId1 = status });
                    }
                }
                string text = "[" + string.Join(",", list.Select(v => "{\"patternId\":" + v.patternId + ",\"ptyeId\":" + v.ptyeId
                    + ",\"value\":" + Json(v.value) + "}")) + "]";
                item.logs.Add(new CooItemLogDTO { LogTime = DateTime.Now, Loguser = Store.UserId, Logtxt = text });
            }
        }

        /// <summary>
        /// A value as MakeStupid reads it: a user id becomes the cUser, an attachment id its AttachmentDTO
        /// (added to the field's list for Attachments), a tag is added to the field's tag list (a new one,
        /// ID 0, is first stored with the category's tags) or, with a negative ID, taken out of it; a
        /// parent id (Inherit) becomes the join pair, keyed by the field, to that item of the category.
        /// </summary>
        private static object Readable(ItemValuePair v, object old, int cateId)
        {
            switch (v.ptyeId)
            {
                case ConstValue.PatternType.NamePlus:
                    UserViewDTO user = Store.Table("User").Cast<UserViewDTO>()
                        .FirstOrDefault(x => x.UserId.ToString() == Convert.ToString(v.value));
                    return user == null ? null : BusinessService.CUser(user);
                case ConstValue.PatternType.Picture:
                    return Store.List<AttachmentDTO>("File").FirstOrDefault(x => x.ID == Convert.ToInt32(v.value));
                case ConstValue.PatternType.Attachments:
                    var files = new List<AttachmentDTO>(old as List<AttachmentDTO> ?? new List<AttachmentDTO>());
                    files.AddRange(Store.List<AttachmentDTO>("File")
                        .Where(x => x.ID == Convert.ToInt32(v.value) && !files.Any(f => f.ID == x.ID)).ToList());
                    return files;
                case ConstValue.PatternType.Tag:
                    var tags = new List<CooTagNormalDTO>(old as List<CooTagNormalDTO> ?? new List<CooTagNormalDTO>());
                    var tag = (CooTagNormalDTO)v.value;
                    if (tag.ID < 0)
                    {
                        tags.RemoveAll(x => x.ID == -tag.ID);
                    }
                    else if (!tags.Any(x => x.tagName == tag.tagName))
                    {
                        if (tag.ID == 0)
                        {
                            tag.categoryId = cateId;
                            tag.patternId = v.patternId;
                            Store.Bulk("Tag", new List<CooTagNormalDTO> { tag }, null, null);
                        }
                        tags.Add(tag);
                    }
                    return tags;
                case ConstValue.PatternType.Inherit:
                    int parent;
                    return int.TryParse(Convert.ToString(v.value).Split(',')[0], out parent)
                        ? new KeyValuePair<string, CooItemJoinDTO>(v.patternId.ToString(),
                            new CooItemJoinDTO { joinCategoryId = cateId, joinId = parent })
                        : (object)null;
                default:
                    return v.value;
            }
        }

        /// <summary>
        /// The fields a page shows, in pattern ID order: those on its list column page (PageType.List,
        /// not related), as ListWnd and ReportWnd read them, else those on the page itself (a combined
        /// page's list parts are its own child pages).
        /// </summary>
        private static List<CooItemPatternDTO> PagePatterns(int pageId)
        {
            List<CooPageDTO> pages = Store.List<CooPageDTO>("Page");
            CooPageDTO columns = pages.Any(x => x.ID == pageId && x.pageType >= ConstValue.PageType.ComboCreate) ? null
                : pages.FirstOrDefault(x => x.parentId == pageId && x.pageType == ConstValue.PageType.List);
            IEnumerable<CooPageElementDTO> elements = Store.List<CooPageElementDTO>("PageElement")
                .Where(x => columns == null ? x.pageId == pageId : x.pageId == columns.ID && x.isRelated != true);
            IEnumerable<CooItemPatternDTO> patterns = Store.List<CooItemPatternDTO>("Pattern").Where(x => x.disabled != true);
            return elements.Join(patterns, e => e.patternId, p => p.ID, (e, p) => p).OrderBy(x => x.ID).ToList();
        }

        private static DynamicPage List(List<SearchCondition> conditions, int cateId, int pageIndex, int pageSize,
            List<CooItemPatternDTO> patterns)
        {
            List<Item> items = Found(conditions, cateId);
            return new DynamicPage
            {
                itemCount = items.Count,
                listItems = Page(items, pageIndex, pageSize).Select(x => Row(x, patterns)).ToList(),
                StatisticsSTR = string.Empty
            };
        }

        /// <summary>
        /// The category's records that meet the conditions (the deleted ones when a SystemStatus
        /// condition asks for the recycle bin), by record id, then by each condition's orderBy
        /// (1 ascending, 2 descending) with the first condition first.
        /// </summary>
        private static List<Item> Found(List<SearchCondition> conditions, int cateId)
        {
            conditions = conditions ?? new List<SearchCondition>();
            IEnumerable<Item> items = Items(cateId, true).Where(x => Match(x, conditions)).OrderBy(x => x.ID);
            Comparer<string> order = Comparer<string>.Create((a, b) => a == null ? (b == null ? 0 : -1) : b == null ? 1 : Compare(a, b));
            foreach (SearchCondition c in conditions.Where(x => x.orderBy == 1 || x.orderBy == 2).Reverse())
            {
                items = c.orderBy == 2
                    ? items.OrderByDescending(x => Values(x, c).FirstOrDefault(), order)
                    : items.OrderBy(x => Values(x, c).FirstOrDefault(), order);
            }
            return items.ToList();
        }

        /// <summary>
        /// Pages count from 1 (the windows start at page 1); 0 also means the first page.
        /// </summary>
        private static List<T> Page<T>(List<T> list, int pageIndex, int pageSize)
        {
            return list.Skip(Math.Max(pageIndex - 1, 0) * pageSize).Take(pageSize).ToList();
        }

        /// <summary>
        /// Every condition with a value must hold for one of the record's values (see Values): equal to
        /// val1 (ignoring case), containing it (Like, or Contains on text), among its comma list
        /// (Contains, e.g. ids "12,15"), or above or below it. A condition without a value only orders.
        /// A record in the recycle bin (status 0) meets only a SystemStatus condition asking for it.
        /// </summary>
        private static bool Match(Item item, List<SearchCondition> conditions)
        {
            if (item.deleted && !conditions.Any(x => x.pTypeId == ConstValue.PatternType.SystemStatus))
            {
                return false;
            }
            foreach (SearchCondition c in conditions.Where(x => x.val1 != null))
            {
                string wanted = Text(c.val1);
                bool text = c.pTypeId == ConstValue.PatternType.SmallText || c.pTypeId == ConstValue.PatternType.TextArea
                    || c.pTypeId == ConstValue.PatternType.HTML;
                Func<string, bool> test;
                switch (c.operation)
                {
                    case ConstValue.SearchOperation.Greater:
                        test = h => Compare(h, wanted) > 0;
                        break;
                    case ConstValue.SearchOperation.GreaterEqual:
                        test = h => Compare(h, wanted) >= 0;
                        break;
                    case ConstValue.SearchOperation.Less:
                        test = h => Compare(h, wanted) < 0;
                        break;
                    case ConstValue.SearchOperation.LessEqual:
                        test = h => Compare(h, wanted) <= 0;
                        break;
                    case ConstValue.SearchOperation.Like:
                        test = h => h.Contains(wanted);
                        break;
                    case ConstValue.SearchOperation.Contains:
                        test = h => text ? h.Contains(wanted) : wanted.Split(',').Contains(h);
                        break;
                    default:
                        test = h => string.Equals(h, wanted, StringComparison.OrdinalIgnoreCase);
                        break;
                }
                if (!Values(item, c).Any(h => h != null && test(h)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// What a condition compares: the record id (Index), 0 or 1 for deleted or not (SystemStatus),
        /// else the field's value, or the id of each tag or attachment and the user's id.
        /// </summary>
        private static List<string> Values(Item item, SearchCondition c)
        {
            if (c.pTypeId == ConstValue.PatternType.Index || c.pTypeId == ConstValue.PatternType.SystemStatus)
            {
                return new List<string> { c.pTypeId == ConstValue.PatternType.Index ? item.ID.ToString() : item.deleted ? "0" : "1" };
            }
            object value;
            item.values.TryGetValue(c.patternId, out value);
            IEnumerable<object> values = value is System.Collections.IList
                ? ((System.Collections.IList)value).Cast<object>()
                : new[] { value };
            return values.Select(x => Text(x == null ? null : Store.Key(x) ?? x)).ToList();
        }

        private static string Text(object value)
        {
            if (value is DateTime) return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
            if (value is IFormattable) return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            return value == null ? null : value.ToString();
        }

        /// <summary>
        /// Numbers and dates compare by value, other text by its characters.
        /// </summary>
        private static int Compare(string a, string b)
        {
            double x, y;
            DateTime s, t;
            if (double.TryParse(a, NumberStyles.Any, CultureInfo.InvariantCulture, out x)
                && double.TryParse(b, NumberStyles.Any, CultureInfo.InvariantCulture, out y))
            {
                return x.CompareTo(y);
            }
            if (DateTime.TryParse(a, CultureInfo.InvariantCulture, DateTimeStyles.None, out s)
                && DateTime.TryParse(b, CultureInfo.InvariantCulture, DateTimeStyles.None, out t))
            {
                return s.CompareTo(t);
            }
            return string.CompareOrdinal(a, b);
        }

        /// <summary>
        /// Whether a page event's search fits: each "[patternId]" it names is one of the category's
        /// fields and each "{n}" it binds one of the conditions' findex (PageEvent builds them from it).
        /// </summary>
        private static bool EventFits(string source, List<SearchCondition> conditions, List<CooItemPatternDTO> patterns)
        {
            string marks = @"\[(\d+)\](\s+(=|<|>|in|like)?\s*?\{(\d+)\})?";
            foreach (System.Text.RegularExpressions.Match m in Regex.Matches(source ?? string.Empty, marks))
            {
                if (!(patterns ?? new List<CooItemPatternDTO>()).Any(x => x.ID.ToString() == m.Groups[1].Value))
                {
                    return false;
                }
                if (m.Groups[4].Success && !(conditions ?? new List<SearchCondition>()).Any(x => x.findex.ToString() == m.Groups[4].Value))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The conditions LogPage and the list windows build: ID, mContent, mUser (the creator),
        /// mCategory, tagAuth, and the date ranges mDate (created) and upDate (updated), both ends
        /// counting whole days.
        /// </summary>
        private static bool Match(CooMessageRWDTO message, List<LogSearchCondition> conditions)
        {
            foreach (LogSearchCondition c in conditions ?? new List<LogSearchCondition>())
            {
                string wanted = Convert.ToString(c.val1, CultureInfo.InvariantCulture);
                DateTime? time = c.pname == "mDate" ? message.createTime : message.updateTime;
                bool ok;
                switch (c.pname)
                {
                    case "ID":
                        ok = message.ID.ToString() == wanted;
                        break;
                    case "mContent":
                        ok = message.mContent != null && message.mContent.Contains(wanted);
                        break;
                    case "mUser":
                        ok = string.Equals(Convert.ToString(message.creator), wanted, StringComparison.OrdinalIgnoreCase);
                        break;
                    case "mCategory":
                        ok = Convert.ToString(message.categoryId) == wanted;
                        break;
                    case "tagAuth":
                        ok = message.tagAuthList != null && message.tagAuthList.Any(x => x.tagAuthId.ToString() == wanted);
                        break;
                    case "mDate":
                    case "upDate":
                        ok = time != null && (c.val1 == null || time.Value.Date >= Convert.ToDateTime(c.val1).Date)
                            && (c.val2 == null || time.Value.Date <= Convert.ToDateTime(c.val2).Date);
                        break;
                    default:
                        ok = true;
                        break;
                }
                if (!ok)
                {
                    return false;
                }
            }
            return true;
        }

        private static List<Item> Items(int cateId, bool withDeleted = false)
        {
            lock (Store.Sync)
            {
                return Store.Table("Item").Cast<Item>()
                    .Where(x => Store.Mine(x) && x.categoryId == cateId && (withDeleted || !x.deleted)).ToList();
            }
        }

        private static CooMessageRWDTO Stamp(CooMessageRWDTO message)
        {
            message.createTime = message.createTime ?? DateTime.Now;
            message.updateTime = DateTime.Now;
            message.creator = Store.UserId;
            message.isRead = false;
            return message;
        }

        /// <summary>
        /// The record's values of the given fields (the record id for an Index field), then the record
        /// id, the join pair and the price.
        /// </summary>
        private static string Row(Item item, List<CooItemPatternDTO> patterns)
        {
            var row = new StringBuilder("{");
            for (int i = 0; i < patterns.Count; i++)
            {
                object value;
                item.values.TryGetValue(patterns[i].ID, out value);
                value = patterns[i].pTypeId == ConstValue.PatternType.Index ? item.ID : value;
                row.Append("\"v").Append(i).Append("\":").Append(Json(value)).Append(",");
            }
            int n = patterns.Count;
            row.Append("\"v").Append(n).Append("\":").Append(item.ID);
            row.Append(",\"v").Append(n + 1).Append("\":null,\"v").Append(n + 2).Append("\":0}");
            return row.ToString();
        }

        private static string Json(object value)
        {
            if (value == null) return "null";
            if (value is bool) return (bool)value ? "true" : "false";
            if (value is DateTime) value = ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
            if (value is string)
            {
                string s = (string)value;
                s = s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
                return "\"" + s + "\"";
            }
            if (value is IFormattable) return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            var serializer = new DataContractJsonSerializer(value.GetType());
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
