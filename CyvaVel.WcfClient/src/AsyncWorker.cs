using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon.DTO;
using Newtonsoft.Json;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// Imports an app exported by CooApp: fileName + ".json" holds the lists "c" (app), "c1"
    /// (categories), "c2" (category permissions), "c3" (roles), "c4" (patterns), "c5"/"c6" (list and
    /// column permissions), "c7" (pages), "c8" (page permissions), "c9" (page elements), "c10" (page
    /// events), "c11"/"c12" (views, view items), "c13" (view joins), "c14" (statuses), "c15" (tag
    /// permissions), "c16" (tag user roles), "c17" (workflows) and "ddd" (id-to-name maps). Each is
    /// created on the server under new IDs, and the new IDs are found again by name (category eName,
    /// pattern eName, page pageName, status statusName, view panelName) to relink the next list.
    /// Roles are not created: a role is the importing company's role of the same name.
    /// </summary>
    public class AsyncWorker
    {
        public void ImportApp(string fileName, ref List<KeyValuePair<string, int>> appImport, ref List<CooViewJoinStr> listJoins,
            ref List<CooPageExportDTO> listPageItems)
        {
            var bsf = new BusinessServiceFactory();
            string json = File.ReadAllText(fileName + ".json", Encoding.UTF8);
            var dic = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);

            var app = JsonConvert.DeserializeObject<CooAppDTO>(dic["c"]);
            app.ID = 0;
            bsf.Instance.BulkAdapterApps(new List<CooAppDTO> { app }, new List<CooAppDTO>(), new List<int>());
            int appId = bsf.Instance.listApps(string.Empty).Last(x => x.pName == app.pName).ID;
            appImport.Add(new KeyValuePair<string, int>(app.pName, appId));

            // categories: old ID -> new ID through eName
            var cates = JsonConvert.DeserializeObject<List<CooCategoryDTO>>(dic["c1"]);
            var oldCates = cates.ToDictionary(x => x.ID, x => x.eName);
            var oldParents = cates.ToDictionary(x => x.eName, x => x.parentId);
            foreach (var x in cates)
            {
                x.ID = 0;
                x.appId = appId;
                x.parentId = null;
            }
            bsf.Instance.BulkAdapterCategory(cates, new List<CooCategoryDTO>(), new List<int>());
            var newCates = bsf.Instance.listCategory(string.Empty).Where(x => x.appId == appId).ToList();
            var cateMap = oldCates.ToDictionary(x => x.Key, x => newCates.Find(c => c.eName == x.Value).ID);
            var withParent = newCates
                .Where(x => oldParents[x.eName].HasValue && cateMap.ContainsKey(oldParents[x.eName].Value)).ToList();
            withParent.ForEach(x => x.parentId = cateMap[oldParents[x.eName].Value]);
            bsf.Instance.BulkAdapterCategory(new List<CooCategoryDTO>(), withParent, new List<int>());
            appImport.AddRange(newCates.Select(x => new KeyValuePair<string, int>(x.eName, x.ID)));

            // patterns: (category, eName)
            // The export writes the DTOs; their empty (null) values leave the views' defaults.
            var skipNulls = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
            var pats = JsonConvert.DeserializeObject<List<CooItemPatternView>>(dic["c4"], skipNulls);
            var oldPats = pats.ToDictionary(x => x.ID, x => new { c = cateMap[x.categoryId.Value], x.eName });
            foreach (var x in pats)
            {
                x.ID = 0;
                x.categoryId = cateMap[x.categoryId.Value];
            }
            bsf.Instance.BulkAdapterPatterns(pats, new List<CooItemPatternView>(), new List<CooItemPatternDTO>(), false);
            var newPats = bsf.Instance.listPattern(string.Empty);
            var patMap = oldPats.ToDictionary(x => x.Key,
                x => newPats.Find(p => p.categoryId == x.Value.c && p.eName == x.Value.eName).ID);

            // pages: (category, pageName); parents relinked afterwards
            var pages = JsonConvert.DeserializeObject<List<CooPageView>>(dic["c7"], skipNulls);
            var oldPages = pages.ToDictionary(x => x.ID, x => new { c = cateMap[x.categoryId.Value], x.pageName });
            var parentNames = pages.Where(x => x.parentId.HasValue && oldPages.ContainsKey(x.parentId.Value))
                .ToDictionary(x => x.ID, x => oldPages[x.parentId.Value].pageName);
            foreach (var p in pages)
            {
                listPageItems.Add(new CooPageExportDTO
                {
                    ID = p.ID,
                    UIname = p.UIname,
                    categoryId = cateMap[p.categoryId.Value],
                    categoryName = oldCates[p.categoryId.Value],
                    isEditable = p.isEditable,
                    pageName = p.pageName,
                    pageOrder = p.pageOrder,
                    pageProperty = p.pageProperty,
                    pageType = p.pageType,
                    parentId = p.parentId,
                    parentPageName = parentNames.ContainsKey(p.ID) ? parentNames[p.ID] : null
                });
            }
            foreach (var x in pages)
            {
                x.ID = 0;
                x.categoryId = cateMap[x.categoryId.Value];
                x.parentId = null;
            }
            bsf.Instance.BulkAdapterPages(pages, new List<CooPageView>(), new List<int>(), false);
            var newPages = bsf.Instance.listCooPages(string.Empty).Where(x => cateMap.Values.Contains(x.categoryId ?? 0)).ToList();
            var pageMap = oldPages.ToDictionary(x => x.Key,
                x => newPages.Find(p => p.categoryId == x.Value.c && p.pageName == x.Value.pageName).ID);
            var relinked = listPageItems.Where(x => x.parentPageName != null).Select(x => new CooPageView
            {
                ID = pageMap[x.ID],
                UIname = x.UIname,
                categoryId = x.categoryId,
                isEditable = x.isEditable,
                pageName = x.pageName,
                pageOrder = x.pageOrder,
                pageProperty = x.pageProperty,
                pageType = x.pageType,
                parentId = pageMap[x.parentId.Value]
            }).ToList();
            bsf.Instance.BulkAdapterPages(new List<CooPageView>(), relinked, new List<int>(), false);

            // roles by name; a permission names a role or a user field (a pattern)
            var roles = bsf.Instance.listRolesDTO(string.Empty);
            var roleMap = JsonConvert.DeserializeObject<List<CooItemRoleDTO>>(dic["c3"])
                .Where(x => roles.Exists(r => r.RoleName.XHeader() == x.RoleName.XHeader()))
                .ToDictionary(x => x.RoleId, x => roles.Find(r => r.RoleName.XHeader() == x.RoleName.XHeader()));
            Func<Guid?, CooItemRoleDTO> role = r => roleMap.ContainsKey(r ?? Guid.Empty) ? roleMap[r.Value] : null;
            Func<Guid?, int?, string> auth = (r, u) => role(r) != null ? role(r).RoleId.ToString()
                : patMap.ContainsKey(u ?? 0) ? patMap[u.Value].ToString() : null;
            var cAuth = JsonConvert.DeserializeObject<List<CooCategoryAuthDTO>>(dic["c2"])
                .Where(x => role(x.roleId) != null).ToList();
            foreach (var x in cAuth)
            {
                x.ID = 0;
                x.categoryId = cateMap[x.categoryId.Value];
                x.roleId = role(x.roleId).RoleId;
            }
            bsf.Instance.BulkAdapterCategoryAuth(cAuth, new List<CooCategoryAuthDTO>(), new List<int>());
            // list permissions name the role by its name, as ListAuth sends them
            var listAuth = JsonConvert.DeserializeObject<List<CooItemAuthDTO>>(dic["c5"]).Select(x => new CooItemAuthView
            {
                categoryId = cateMap[x.categoryId],
                isReadable = x.isReadable,
                isEditable = x.isEditable,
                RoleId = role(x.RoleId) != null ? role(x.RoleId).RoleId : Guid.Empty,
                authStr = role(x.RoleId) != null ? role(x.RoleId).RoleName.XHeader() : auth(null, x.userPatternId)
            }).Where(x => x.authStr != null).ToList();
            bsf.Instance.BulkAdapterAuths(listAuth, new List<CooItemAuthView>(), new List<int>());
            var columnAuth = JsonConvert.DeserializeObject<List<CooItemColumnAuthDTO>>(dic["c6"])
                .Where(x => patMap.ContainsKey(x.patternId)).Select(x => new CooItemColumnAuthView
            {
                categoryId = cateMap[x.categoryId],
                patternId = patMap[x.patternId],
                isReadable = x.isReadable,
                isEditable = x.isEditable,
                authStr = auth(x.roleId, x.userPatternId)
            }).Where(x => x.authStr != null).ToList();
            bsf.Instance.BulkAdapterColumnAuths(columnAuth, new List<CooItemColumnAuthView>(), new List<int>());
            var pageAuth = JsonConvert.DeserializeObject<List<CooPageAuthDTO>>(dic["c8"])
                .Where(x => pageMap.ContainsKey(x.pageId ?? 0)).Select(x => new CooPageAuthView
            {
                categoryId = cateMap[x.categoryId],
                pageId = pageMap[x.pageId.Value],
                isReadable = x.isReadable,
                isEditable = x.isEditable,
                authStr = auth(x.roleId, x.userPatternId)
            }).Where(x => x.authStr != null).ToList();
            bsf.Instance.BulkAdapterPageAuths(pageAuth, new List<CooPageAuthView>(), new List<int>());

            // page elements and statuses (sub-statuses relinked afterwards)
            var elements = JsonConvert.DeserializeObject<List<CooPageElementDTO>>(dic["c9"])
                .Where(x => pageMap.ContainsKey(x.pageId ?? 0) && patMap.ContainsKey(x.patternId ?? 0)).ToList();
            foreach (var x in elements)
            {
                x.ID = 0;
                x.categoryId = cateMap[x.categoryId.Value];
                x.pageId = pageMap[x.pageId.Value];
                x.patternId = patMap[x.patternId.Value];
            }
            bsf.Instance.BulkAdapterPageElements(elements, new List<CooPageElementDTO>(), new List<int>());
            var stats = JsonConvert.DeserializeObject<List<CooStatusDTO>>(dic["c14"])
                .Where(x => patMap.ContainsKey(x.patternId ?? 0)).ToList();
            var oldStats = stats.ToDictionary(x => x.ID, x => new { p = patMap[x.patternId.Value], x.statusName, x.parentId });
            foreach (var x in stats)
            {
                x.ID = 0;
                x.categoryId = cateMap[x.categoryId];
                x.patternId = patMap[x.patternId.Value];
                x.parentId = null;
            }
            bsf.Instance.BulkAdapterStatus(stats, new List<CooStatusDTO>(), new List<int>());
            var newStats = bsf.Instance.listStatus(string.Empty);
            var statMap = oldStats.ToDictionary(x => x.Key,
                x => newStats.Find(s => s.patternId == x.Value.p && s.statusName == x.Value.statusName).ID);
            var statParents = oldStats.Where(x => statMap.ContainsKey(x.Value.parentId ?? 0))
                .ToDictionary(x => statMap[x.Key], x => statMap[x.Value.parentId.Value]);
            var subStats = newStats.Where(x => statParents.ContainsKey(x.ID)).ToList();
            subStats.ForEach(x => x.parentId = statParents[x.ID]);
            bsf.Instance.BulkAdapterStatus(new List<CooStatusDTO>(), subStats, new List<int>());

            // The export marks ids in templates and event scripts as "id[name]" (CooApp.appMetaReplace;
            // a status id can carry its mark twice); "ddd" names the old ids, the maps give the new.
            var ddd = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(dic["ddd"]);
            var idMaps = new Dictionary<string, Dictionary<int, int>>
            {
                { "category", cateMap },
                { "pattern", patMap },
                { "page", pageMap },
                { "status", statMap }
            };
            Func<string, string> relink = s => Regex.Replace(s, @"(\d+)\[([^\[\]]*)\](\[\2\])*", m =>
            {
                var map = idMaps.FirstOrDefault(x => ddd[x.Key].ContainsKey(m.Groups[1].Value)
                    && ddd[x.Key][m.Groups[1].Value] == m.Groups[2].Value);
                return map.Value == null ? m.Value : map.Value[int.Parse(m.Groups[1].Value)].ToString();
            });
            string template = S.BaseDirectory() + "template\\";
            var dirs = newCates.SelectMany(x => new[] { template + "Views\\" + x.eName, template + "js\\" + x.eName });
            foreach (var dir in dirs.Where(Directory.Exists))
            {
                foreach (var file in Directory.GetFiles(dir, "*.*", SearchOption.AllDirectories))
                {
                    File.WriteAllText(file, relink(File.ReadAllText(file, Encoding.UTF8)), Encoding.UTF8);
                }
            }

            // page events, views and view items
            var events = JsonConvert.DeserializeObject<List<CooPageEventDTO>>(dic["c10"])
                .Where(x => pageMap.ContainsKey(x.pageId ?? 0)).ToList();
            foreach (var x in events)
            {
                x.ID = 0;
                x.pageId = pageMap[x.pageId.Value];
                x.eventSource = relink(x.eventSource);
            }
            bsf.Instance.BulkAdapterPageEvents(events, new List<CooPageEventDTO>(), new List<int>());
            var views = JsonConvert.DeserializeObject<List<CooViewListDTO>>(dic["c11"])
                .Where(x => pageMap.ContainsKey(x.pageId ?? 0)).ToList();
            var oldViews = views.ToDictionary(x => x.ID, x => new { p = pageMap[x.pageId.Value], x.panelName });
            foreach (var x in views)
            {
                x.ID = 0;
                x.categoryId = cateMap[x.categoryId];
                x.pageId = pageMap[x.pageId.Value];
            }
            bsf.Instance.BulkAdapterViews(views, new List<CooViewListDTO>(), new List<int>());
            var newViews = bsf.Instance.listViewList(string.Empty);
            var viewMap = oldViews.ToDictionary(x => x.Key,
                x => newViews.Find(v => v.pageId == x.Value.p && v.panelName == x.Value.panelName).ID);
            var viewItems = JsonConvert.DeserializeObject<List<CooViewItemDTO>>(dic["c12"])
                .Where(x => viewMap.ContainsKey(x.viewId ?? 0) && patMap.ContainsKey(x.patternId ?? 0)).ToList();
            foreach (var x in viewItems)
            {
                x.ID = 0;
                x.categoryId = cateMap[x.categoryId];
                x.viewId = viewMap[x.viewId.Value];
                x.patternId = patMap[x.patternId.Value];
            }
            bsf.Instance.BulkAdapterViewItems(viewItems, new List<CooViewItemDTO>(), new List<int>());

            // view joins inside the app: by name for the caller, and relinked
            var joins = new List<CooViewJoinDTO>();
            foreach (var j in JsonConvert.DeserializeObject<List<CooViewJoinDTO>>(dic["c13"]))
            {
                if (oldCates.ContainsKey(j.categoryId ?? 0) && oldCates.ContainsKey(j.joinCategoryId ?? 0))
                {
                    listJoins.Add(new CooViewJoinStr
                    {
                        categoryName = oldCates[j.categoryId.Value],
                        joinCategoryName = oldCates[j.joinCategoryId.Value],
                        joinEname = oldPats.ContainsKey(j.joinPatternId ?? 0) ? oldPats[j.joinPatternId.Value].eName : null
                    });
                    joins.Add(j);
                }
            }
            joins = joins.Where(x => patMap.ContainsKey(x.joinPatternId ?? 0)).ToList();
            foreach (var x in joins)
            {
                x.ID = 0;
                x.categoryId = cateMap[x.categoryId.Value];
                x.joinCategoryId = cateMap[x.joinCategoryId.Value];
                x.joinPatternId = patMap[x.joinPatternId.Value];
            }
            bsf.Instance.BulkAdapterViewJoins(joins, new List<CooViewJoinDTO>(), new List<int>());

            // tag permissions and workflows (the workflow's tags are statuses). The tag user roles
            // (c16) are only read back (listTagAuthUserRole): the service has no call that writes them.
            var tags = JsonConvert.DeserializeObject<List<CooTagAuthDTO>>(dic["c15"]);
            foreach (var x in tags)
            {
                x.ID = 0;
                x.categoryId = cateMap[x.categoryId];
            }
            bsf.Instance.BulkAdapterTagAuths(tags, new List<CooTagAuthDTO>(), new List<int>());
            var flows = JsonConvert.DeserializeObject<List<CyvaVelFlowDTO>>(dic["c17"])
                .Where(x => role(x.roleId) != null && statMap.ContainsKey(x.tagId1 ?? 0) && statMap.ContainsKey(x.tagId2 ?? 0))
                .ToList();
            foreach (var x in flows)
            {
                x.ID = 0;
                x.categoryId = cateMap[x.categoryId];
                x.roleId = role(x.roleId).RoleId;
                x.tagId1 = statMap[x.tagId1.Value];
                x.tagId2 = statMap[x.tagId2.Value];
            }
            bsf.Instance.BulkAdapterWorkFlow(flows, new List<CyvaVelFlowDTO>(), new List<int>());
        }
    }
}
