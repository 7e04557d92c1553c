using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon.DTO;
using Newtonsoft.Json;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// Imports an app exported by CooApp: fileName + ".json" holds the lists "c" (app), "c1"
    /// (categories), "c4" (patterns), "c7" (pages), "c9" (page elements), "c13" (view joins) and
    /// "c14" (statuses). Each is created on the server under new IDs, and the new IDs are found
    /// again by name (category eName, pattern eName, page pageName) to relink the next list.
    /// </summary>
    public class AsyncWorker
    {
        public void ImportApp(string fileName, ref List<KeyValuePair<string, int>> appImport, ref List<CooViewJoinStr> listJoins, ref List<CooPageExportDTO> listPageItems)
        {
            var bsf = new BusinessServiceFactory();
            var dic = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(fileName + ".json", Encoding.UTF8));

            var app = JsonConvert.DeserializeObject<CooAppDTO>(dic["c"]);
            app.ID = 0;
            bsf.Instance.BulkAdapterApps(new List<CooAppDTO> { app }, new List<CooAppDTO>(), new List<int>());
            int appId = bsf.Instance.listApps(string.Empty).Last(x => x.pName == app.pName).ID;
            appImport.Add(new KeyValuePair<string, int>(app.pName, appId));

            // categories: old ID -> new ID through eName
            var cates = JsonConvert.DeserializeObject<List<CooCategoryDTO>>(dic["c1"]);
            var oldCates = cates.ToDictionary(x => x.ID, x => x.eName);
            var oldParents = cates.ToDictionary(x => x.eName, x => x.parentId);
            cates.ForEach(x => { x.ID = 0; x.appId = appId; x.parentId = null; });
            bsf.Instance.BulkAdapterCategory(cates, new List<CooCategoryDTO>(), new List<int>());
            var newCates = bsf.Instance.listCategory(string.Empty).Where(x => x.appId == appId).ToList();
            var cateMap = oldCates.ToDictionary(x => x.Key, x => newCates.Find(c => c.eName == x.Value).ID);
            var withParent = newCates.Where(x => oldParents[x.eName].HasValue && cateMap.ContainsKey(oldParents[x.eName].Value)).ToList();
            withParent.ForEach(x => x.parentId = cateMap[oldParents[x.eName].Value]);
            bsf.Instance.BulkAdapterCategory(new List<CooCategoryDTO>(), withParent, new List<int>());
            appImport.AddRange(newCates.Select(x => new KeyValuePair<string, int>(x.eName, x.ID)));

            // patterns: (category, eName)
            // The export writes the DTOs; their empty (null) values leave the views' defaults.
            var skipNulls = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            var pats = JsonConvert.DeserializeObject<List<CooItemPatternView>>(dic["c4"], skipNulls);
            var oldPats = pats.ToDictionary(x => x.ID, x => new { c = cateMap[x.categoryId.Value], x.eName });
            pats.ForEach(x => { x.ID = 0; x.categoryId = cateMap[x.categoryId.Value]; });
            bsf.Instance.BulkAdapterPatterns(pats, new List<CooItemPatternView>(), new List<CooItemPatternDTO>(), false);
            var newPats = bsf.Instance.listPattern(string.Empty);
            var patMap = oldPats.ToDictionary(x => x.Key, x => newPats.Find(p => p.categoryId == x.Value.c && p.eName == x.Value.eName).ID);

            // pages: (category, pageName); parents relinked afterwards
            var pages = JsonConvert.DeserializeObject<List<CooPageView>>(dic["c7"], skipNulls);
            var oldPages = pages.ToDictionary(x => x.ID, x => new { c = cateMap[x.categoryId.Value], x.pageName });
            var parentNames = pages.Where(x => x.parentId.HasValue && oldPages.ContainsKey(x.parentId.Value)).ToDictionary(x => x.ID, x => oldPages[x.parentId.Value].pageName);
            foreach (var p in pages)
            {
                listPageItems.Add(new CooPageExportDTO { ID = p.ID, UIname = p.UIname, categoryId = cateMap[p.categoryId.Value], categoryName = oldCates[p.categoryId.Value], isEditable = p.isEditable, pageName = p.pageName, pageOrder = p.pageOrder, pageProperty = p.pageProperty, pageType = p.pageType, parentId = p.parentId, parentPageName = parentNames.ContainsKey(p.ID) ? parentNames[p.ID] : null });
            }
            pages.ForEach(x => { x.ID = 0; x.categoryId = cateMap[x.categoryId.Value]; x.parentId = null; });
            bsf.Instance.BulkAdapterPages(pages, new List<CooPageView>(), new List<int>(), false);
            var newPages = bsf.Instance.listCooPages(string.Empty).Where(x => cateMap.Values.Contains(x.categoryId ?? 0)).ToList();
            var pageMap = oldPages.ToDictionary(x => x.Key, x => newPages.Find(p => p.categoryId == x.Value.c && p.pageName == x.Value.pageName).ID);
            var relinked = listPageItems.Where(x => x.parentPageName != null).Select(x => new CooPageView { ID = pageMap[x.ID], UIname = x.UIname, categoryId = x.categoryId, isEditable = x.isEditable, pageName = x.pageName, pageOrder = x.pageOrder, pageProperty = x.pageProperty, pageType = x.pageType, parentId = pageMap[x.parentId.Value] }).ToList();
            bsf.Instance.BulkAdapterPages(new List<CooPageView>(), relinked, new List<int>(), false);

            // page elements and statuses
            var elements = JsonConvert.DeserializeObject<List<CooPageElementDTO>>(dic["c9"]).Where(x => pageMap.ContainsKey(x.pageId ?? 0) && patMap.ContainsKey(x.patternId ?? 0)).ToList();
            elements.ForEach(x => { x.ID = 0; x.categoryId = cateMap[x.categoryId.Value]; x.pageId = pageMap[x.pageId.Value]; x.patternId = patMap[x.patternId.Value]; });
            bsf.Instance.BulkAdapterPageElements(elements, new List<CooPageElementDTO>(), new List<int>());
            var stats = JsonConvert.DeserializeObject<List<CooStatusDTO>>(dic["c14"]).Where(x => patMap.ContainsKey(x.patternId ?? 0)).ToList();
            stats.ForEach(x => { x.ID = 0; x.categoryId = cateMap[x.categoryId]; x.patternId = patMap[x.patternId.Value]; x.parentId = null; });
            bsf.Instance.BulkAdapterStatus(stats, new List<CooStatusDTO>(), new List<int>());

            // view joins, by name, for the caller
            foreach (var j in JsonConvert.DeserializeObject<List<CooViewJoinDTO>>(dic["c13"]))
            {
                if (oldCates.ContainsKey(j.categoryId ?? 0) && oldCates.ContainsKey(j.joinCategoryId ?? 0))
                {
                    listJoins.Add(new CooViewJoinStr { categoryName = oldCates[j.categoryId.Value], joinCategoryName = oldCates[j.joinCategoryId.Value], joinEname = oldPats.ContainsKey(j.joinPatternId ?? 0) ? oldPats[j.joinPatternId.Value].eName : null });
                }
            }
        }
    }
}
