// Part of the business-server stand-in (see Program.cs): not the real server.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.Text;
using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.Server
{
    /// <summary>
    /// Records kept per category as the value pairs the client sends, handed back as the JSON rows that
    /// S.MakeStupid reads: "v0".."v(n-1)" are the category's patterns in ID order, then the record id,
    /// the join pair (null) and the price (0). Messages are kept as sent; replies hang on parentId.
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
            public Dictionary<int, object> values = new Dictionary<int, object>();
            public List<CooItemLogDTO> logs = new List<CooItemLogDTO>();
        }

        public bool CheckUnique(string value, CooItemPatternDTO pattern, int itemId)
        {
            return !Items(pattern.categoryId ?? 0).Any(x => x.ID != itemId && x.values.ContainsKey(pattern.ID) && Convert.ToString(x.values[pattern.ID]) == value);
        }

        public bool CreateMSG(CooMessageRWDTO message, List<CooTagAuthListDTO> authTags)
        {
            message.parentId = 0;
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
            List<CooMessageRWDTO> list = Store.List<CooMessageRWDTO>("Message").Where(x => x.ID == messageId || x.parentId == messageId).OrderBy(x => x.ID).ToList();
            if (flag)
            {
                list.ForEach(x => x.isRead = true);
            }
            return list;
        }

        public void Fileback(int messageId)
        {
            Store.List<CooMessageRWDTO>("Message").Where(x => x.ID == messageId).ToList().ForEach(x => x.status = 1);
        }

        /// <summary>
        /// The category's messages (not replies), newest first, with their reply counts; the conditions
        /// are not applied.
        /// </summary>
        public CooMessageRWListDTO ListCooMessage(List<LogSearchCondition> conditions, int cateId, int pageIndex, int pageSize)
        {
            List<CooMessageRWDTO> all = Store.List<CooMessageRWDTO>("Message");
            List<CooMessageRWDTO> list = all.Where(x => x.parentId == 0 && (cateId == 0 || x.categoryId == cateId)).OrderByDescending(x => x.ID).ToList();
            list.ForEach(x => x.mCount = all.Count(y => y.parentId == x.ID));
            return new CooMessageRWListDTO
            {
                itemCount = list.Count,
                unreadCount = list.Count(x => x.isRead != true),
                feedbackCount = list.Count(x => x.needFeedBack == 1 && x.status != 1),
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
            return item == null ? null : Row(item);
        }

        public List<CooItemLogDTO> GetLogByItemId(int itemId, int cateId)
        {
            Item item = Items(cateId, true).FirstOrDefault(x => x.ID == itemId);
            return item == null ? new List<CooItemLogDTO>() : item.logs;
        }

        public List<CyvaVelFlowLogDTO> GetWorkFlowLogByItemId(int itemId, int cateId)
        {
            return Store.List<CyvaVelFlowLogDTO>("FlowLog");
        }

        public DynamicPage ListCooItem(List<SearchCondition> conditions, int cateId, int pageIndex, int pageSize, List<CooItemPatternDTO> patterns, List<CooViewJoinDTO> viewJoins, out Dictionary<string, string> joinItems, int statisticPageId, int pageId)
        {
            joinItems = new Dictionary<string, string>();
            return List(conditions, cateId, pageIndex, pageSize);
        }

        public DynamicPage ListCooItem2(List<SearchCondition> conditions, int cateId, int pageIndex, int pageSize, out Dictionary<string, List<string>> dict, int pageId, Dictionary<int, List<SearchCondition>> relatedConditions)
        {
            dict = new Dictionary<string, List<string>>();
            return List(conditions, cateId, pageIndex, pageSize);
        }

        /// <summary>
        /// The distinct values of the first group field among the matching records.
        /// </summary>
        public List<string> ListCooItemGroup(List<SearchCondition> conditions, int pTypeId, List<CooViewJoinDTO> viewJoins, int statisticPageId, int pageIndex, int pageSize, List<GroupCondition> groupConditions)
        {
            if (groupConditions == null || groupConditions.Count == 0)
            {
                return new List<string>();
            }
            int patternId = groupConditions[0].patternId;
            return Store.Table("Item").Cast<Item>().Where(x => Store.Mine(x) && !x.deleted && Match(x, conditions) && x.values.ContainsKey(patternId))
                .Select(x => Convert.ToString(x.values[patternId], CultureInfo.InvariantCulture)).Distinct().ToList();
        }

        public int ListCount(int cateId)
        {
            return Items(cateId).Count;
        }

        public bool TestListCooItem(List<SearchCondition> conditions, int cateId, List<CooItemPatternDTO> patterns, List<CooViewJoinDTO> viewJoins, int pageId, string eventSource)
        {
            return true;
        }

        public bool TestSearch(List<SearchCondition> conditions, int cateId, int pageIndex, int pageSize, List<CooItemPatternDTO> patterns, List<CooViewJoinDTO> viewJoins, int pageId, string eventSource)
        {
            return true;
        }

        public void UpdateComplexItem(int pageId, ListItemValuePair item, Dictionary<int, int> deletedPages)
        {
            Save(item);
            foreach (ListItemValuePair related in item.relatedList ?? new List<ListItemValuePair>())
            {
                Save(related);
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
        public string bulkUpdateItem(Dictionary<int, List<ItemValuePair>> values, int cateId, List<ListItemValuePair> updateList, int pageId)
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
            return CacheTables.Select(x => new CooCacheTimeDTO { cacheName = x.Key, cacheTime = x.Value.Max(t => Store.Changed(t)) }).ToList();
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

        private static void Save(ListItemValuePair pair)
        {
            lock (Store.Sync)
            {
                int id = pair.itemId;
                if (id == 0 && !string.IsNullOrEmpty(pair.itemID))
                {
                    int.TryParse(pair.itemID, out id);
                }
                Item item = Store.Table("Item").Cast<Item>().FirstOrDefault(x => x.ID == id && Store.Mine(x));
                if (item == null)
                {
                    item = new Item { categoryId = pair.categoryId };
                    Store.Bulk("Item", new List<Item> { item }, null, null);
                }
                pair.itemId = item.ID;
                foreach (ItemValuePair v in pair.list ?? new List<ItemValuePair>())
                {
                    item.values[v.patternId] = v.value;
                    item.logs.Add(new CooItemLogDTO { LogTime = DateTime.Now, Logpattern = v.patternId, Logtxt = Convert.ToString(v.value, CultureInfo.InvariantCulture) });
                }
            }
        }

        private static DynamicPage List(List<SearchCondition> conditions, int cateId, int pageIndex, int pageSize)
        {
            List<Item> items = Items(cateId).Where(x => Match(x, conditions)).OrderBy(x => x.ID).ToList();
            return new DynamicPage { itemCount = items.Count, listItems = Page(items, pageIndex, pageSize).Select(Row).ToList(), StatisticsSTR = string.Empty };
        }

        /// <summary>
        /// Pages count from 1 (the windows start at page 1); 0 also means the first page.
        /// </summary>
        private static List<T> Page<T>(List<T> list, int pageIndex, int pageSize)
        {
            return list.Skip(Math.Max(pageIndex - 1, 0) * pageSize).Take(pageSize).ToList();
        }

        /// <summary>
        /// Every condition must hold: the record id for an Index condition, else the field's value
        /// equal to val1 (contained in it for Contains/Like).
        /// </summary>
        private static bool Match(Item item, List<SearchCondition> conditions)
        {
            foreach (SearchCondition c in conditions ?? new List<SearchCondition>())
            {
                string wanted = Convert.ToString(c.val1, CultureInfo.InvariantCulture);
                if (c.pTypeId == ConstValue.PatternType.Index)
                {
                    if (item.ID.ToString() != wanted) return false;
                    continue;
                }
                object value;
                string have = item.values.TryGetValue(c.patternId, out value) ? Convert.ToString(value, CultureInfo.InvariantCulture) : null;
                bool contains = c.operation == ConstValue.SearchOperation.Contains || c.operation == ConstValue.SearchOperation.Like;
                if (have == null || (contains ? !have.Contains(wanted) : have != wanted)) return false;
            }
            return true;
        }

        private static List<Item> Items(int cateId, bool withDeleted = false)
        {
            lock (Store.Sync)
            {
                return Store.Table("Item").Cast<Item>().Where(x => Store.Mine(x) && x.categoryId == cateId && (withDeleted || !x.deleted)).ToList();
            }
        }

        private static CooMessageRWDTO Stamp(CooMessageRWDTO message)
        {
            message.createTime = message.createTime ?? DateTime.Now;
            message.updateTime = DateTime.Now;
            message.isRead = false;
            return message;
        }

        private static string Row(Item item)
        {
            List<CooItemPatternDTO> patterns = Store.List<CooItemPatternDTO>("Pattern").Where(x => x.categoryId == item.categoryId && x.disabled != true).OrderBy(x => x.ID).ToList();
            var row = new StringBuilder("{");
            for (int i = 0; i < patterns.Count; i++)
            {
                object value;
                item.values.TryGetValue(patterns[i].ID, out value);
                row.Append("\"v").Append(i).Append("\":").Append(Json(value)).Append(",");
            }
            int n = patterns.Count;
            row.Append("\"v").Append(n).Append("\":").Append(item.ID).Append(",\"v").Append(n + 1).Append("\":null,\"v").Append(n + 2).Append("\":0}");
            return row.ToString();
        }

        private static string Json(object value)
        {
            if (value == null) return "null";
            if (value is bool) return (bool)value ? "true" : "false";
            if (value is DateTime) value = ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
            if (value is string) return "\"" + ((string)value).Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t") + "\"";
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
