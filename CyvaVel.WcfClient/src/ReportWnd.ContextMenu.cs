/*
 * Rebuilds the report grid's right-click menu for the current category from cached workflow,
 * status, page, pattern, role and permission data. ContextMenuInit empties the menu held in the
 * window resources and then appends groups in a fixed order: workflow status, related-item
 * creation, edit pages, composite pages, message, single-column quick edit, logs, quick add,
 * multi-row edit, export, display pages and delete. Each clickable item stores in its Tag the ids
 * its handler needs, either a bare page id or an anonymous object, and is wired to a click handler
 * elsewhere in the partial class. Most groups appear only when the cache returns matching pages,
 * patterns or permissions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyvaVel.WcfCommon.DTO;
using MahApps.Metro.Controls;
using CyvaVel.WcfClient.ClientCore;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient
{
    public partial class ReportWnd : MetroWindow, IDisposable
    {

        /// <summary>
        /// Clears the menu before filling it, so calling this again rebuilds the items instead of
        /// appending duplicates. The resource key must match the resource exactly as spelled.
        /// </summary>
        protected void ContextMenuInit()
        {
            ContextMenu gridContextM = (ContextMenu)this.Resources["GirdContextMenu"];
            gridContextM.Items.Clear();
            // A ContextMenu opens in its own popup tree and does not share the window's name
            // scope, so it gets a fresh NameScope of its own.
            NameScope.SetNameScope(gridContextM, new NameScope());

            List<CyvaVelFlowDTO> flows = WcfClient.ClientCore.CacheDataService.listWorkFlow(this.cateId);
            List<CooStatusDTO> statusDtos = WcfClient.ClientCore.CacheDataService.listStatus(this.cateId);
            List<CooPageElementDTO> pElements = CacheDataService.listCooPageElementDTOs(this.cateId);
            List<CooItemPatternDTO> patterns = CacheDataService.listPatternDTOs(this.cateId);
            List<CooPageEventDTO> pEvens = CacheDataService.listCooPageEvenDTOs();
            List<aspnet_UsersInRolesDTO> curRoleds = CacheDataService.GetCurrentRoles();
            // Role ids of the current user, kept in a set so the join below can test membership
            // quickly.
            HashSet<Guid> hsG = new HashSet<Guid>(curRoleds.Select(x => x.RoleId));
            // Statuses the user may set: each flow whose tagId2 equals a status ID and whose
            // roleId is one of the user's roles. Flows with a null roleId are dropped. If two of
            // the user's roles lead to the same status, two identical rows come out.
            var statuses = (from c in flows
                            join d in statusDtos on c.tagId2 equals d.ID
                            where (c.roleId != null && hsG.Contains(c.roleId.Value))
                            select new { d.statusName, d.ID }).ToList();
            // Anonymous types compare by value, so Distinct merges rows with the same statusName
            // and ID.
            statuses = statuses.Distinct().ToList();

            // Only the first pattern in this list is put into the status item tags.
            List<CooItemPatternDTO> workFlows = patterns.Where(x => x.pTypeId == ConstValue.PatternType.MultiSelectWord).ToList();

            // With no multi-select-word pattern the status group is skipped even if statuses
            // exist. With such a pattern but no statuses, the parent item is added with no
            // children.
            if (workFlows.Count > 0)
            {
                #region
                MenuItem wkMenu = new MenuItem();
                wkMenu.Header = "设置选中行状态(_S)";
                gridContextM.Items.Add(wkMenu);
                foreach (var st in statuses)
                {
                    MenuItem subItem = new MenuItem();
                    subItem.Header = st.statusName;
                    subItem.Tag = new { statusId = st.ID, pTypeId = workFlows[0].pTypeId, patternId = workFlows[0].ID };
                    wkMenu.Items.Add(subItem);
                    subItem.Click += new RoutedEventHandler(MenuStatus_Click);
                }
                #endregion
            }

            #region 关联
            // Direct child categories of this one. Each child's allowed pages of code 15 become
            // "create related" items.
            List<CooCategoryDTO> catesG = CacheDataService.listCategory().Where(x => x.parentId == this.cateId).ToList();
            if (catesG.Count > 0)
            {
                MenuItem mcreate = new MenuItem();
                mcreate.Header = "创建相关项";
                gridContextM.Items.Add(mcreate);
                foreach (var cateG in catesG)
                {
                    var pgs2 = WcfClient.ClientCore.CacheDataService.allowPages(cateG.ID, 15);
                    foreach (var pg in pgs2)
                    {
                        MenuItem subItem = new MenuItem();
                        subItem.Header = pg.UIname;
                        // Tag carries the child category id as well as the page id, because the
                        // page belongs to the child category, not to this.cateId.
                        subItem.Tag = new { ID = pg.ID, cateId = cateG.ID };
                        mcreate.Items.Add(subItem);
                        subItem.Click += new RoutedEventHandler(muSp_Click);
                    }

                }
            }
            #endregion

            #region
            // The second argument of allowPages is a page-kind code. Each code used in this method
            // (15, 2, 99, 3, 5, 6, 7, 8) fills a different menu group. Here the Tag is just the
            // page id.
            var pgs = WcfClient.ClientCore.CacheDataService.allowPages(this.cateId, 2);
            if (pgs.Count > 0)
            {
                MenuItem mEdit = new MenuItem();
                mEdit.Header = "编辑选中行数据(_E)";
                gridContextM.Items.Add(mEdit);
                foreach (var pg in pgs)
                {
                    MenuItem subItem = new MenuItem();
                    subItem.Header = pg.UIname;
                    subItem.Tag = pg.ID;
                    mEdit.Items.Add(subItem);
                    subItem.Click += new RoutedEventHandler(MenuEdit_Click);
                }
            }
            #endregion

            #region

            // pgs is reused for each later page query, so each group reads the value assigned just
            // before it.
            pgs = WcfClient.ClientCore.CacheDataService.allowPages(this.cateId, 99);
            if (pgs.Count > 0)
            {
                MenuItem mzhEdit = new MenuItem();
                mzhEdit.Header = "相关组合页面";
                gridContextM.Items.Add(mzhEdit);
                foreach (var pg in pgs)
                {
                    MenuItem subItem = new MenuItem();
                    subItem.Header = pg.UIname;
                    subItem.Tag = pg.ID;
                    mzhEdit.Items.Add(subItem);
                    subItem.Click += new RoutedEventHandler(MenuEdit_Click2);
                }
            }
            #endregion

            #region 
            // The message item has no condition and is added every time.
            MenuItem mitemMessage = new MenuItem();
            mitemMessage.Header = "发起消息";
            gridContextM.Items.Add(mitemMessage);
            mitemMessage.Click += new RoutedEventHandler(itemMsg_Click);
            #endregion

            #region
            // Single-column quick edit. For each page, only its first element, and that element's
            // pattern, decide which choices appear under the page item.
            pgs = WcfClient.ClientCore.CacheDataService.allowPages(this.cateId, 3);
            if (pgs.Count > 0)
            {
                MenuItem mitem = new MenuItem();
                mitem.Header = "快速编辑单列数据(_s)";
                gridContextM.Items.Add(mitem);
                foreach (var pg in pgs)
                {
                    MenuItem subItem = new MenuItem();
                    subItem.Header = pg.UIname;
                    subItem.Tag = pg.ID;
                    mitem.Items.Add(subItem);
                    var pElement = pElements.Where(x => x.pageId == pg.ID).ToList();
                    if (pElement.Count > 0)
                    {
                        var pattern = patterns.Where(x => x.ID == pElement[0].patternId).ToList();
                        if (pattern.Count > 0)
                        {
                            List<CooStatusDTO> sts = WcfClient.ClientCore.CacheDataService.listStatus(cateId);
                            // Keeps only the statuses that belong to the element's pattern.
                            var statuses1 = sts.Where(x => x.patternId == pElement[0].patternId).ToList();

                            // Only MultiSelect and NamePlus add children. For any other pattern
                            // type the page item stays with no children and no click handler.
                            switch (pattern[0].pTypeId)
                            {
                                case ConstValue.PatternType.MultiSelect:
                                    foreach (var cui in statuses1) // 权限,系统,workflow
                                    {
                                        MenuItem subItem2 = new MenuItem();
                                        subItem2.Header = cui.statusName;
                                        subItem2.Tag = new { statusId = cui.ID, pTypeId = pattern[0].pTypeId, patternId = pattern[0].ID, elementId = pElement[0].ID, pageId = pg.ID };
                                        subItem.Items.Add(subItem2);
                                        subItem2.Click += new RoutedEventHandler(MenuSingle_click);
                                    }
                                    break;
                                case ConstValue.PatternType.NamePlus:
                                    var listcUsr = WcfClient.ClientCore.CacheDataService.listCusers();
                                    // Cross-joins each status with every cached user and keeps the
                                    // pairs where the user's RoleIds text contains the status
                                    // name, ignoring case. For example, status "Manager" matches a
                                    // user with RoleIds "admin,manager". A user who matches two
                                    // statuses is listed twice. The result gives the user id as a
                                    // string and XingMing as the display name.
                                    var data = statuses1.SelectMany(c => listcUsr, (c, d) => new { c, d })
                                      .Where(a => a.d.RoleIds.ToLower().Contains(a.c.statusName.ToLower())).Select(a => new { ID = a.d.UserId.ToString(), statusName = a.d.XingMing });

                                    foreach (var cui in data) // 人员
                                    {
                                        MenuItem subItem2 = new MenuItem();
                                        subItem2.Header = cui.statusName;
                                        // In this branch statusId holds a user id string, while
                                        // the MultiSelect branch passes a status ID.
                                        // MenuSingle_click receives both kinds through the same
                                        // field.
                                        subItem2.Tag = new { statusId = cui.ID, pTypeId = pattern[0].pTypeId, patternId = pattern[0].ID, elementId = pElement[0].ID, pageId = pg.ID };
                                        subItem.Items.Add(subItem2);
                                        subItem2.Click += new RoutedEventHandler(MenuSingle_click);
                                    }
                                    break;
                            }

                        }

                    }
                }
            }
            #endregion

            #region
            // The data log item has no condition. The workflow log item below uses the same
            // pattern test as the status group.
            MenuItem mitemLog = new MenuItem();
            mitemLog.Header = "数据日志";
            gridContextM.Items.Add(mitemLog);
            mitemLog.Click += new RoutedEventHandler(itemLog_Click);
            #region 为工作流添加日志

            if (patterns.Any(x => x.pTypeId == ConstValue.PatternType.MultiSelectWord))
            {
                MenuItem mitemWLog = new MenuItem();
                mitemWLog.Header = "工作流日志";
                gridContextM.Items.Add(mitemWLog);
                mitemWLog.Click += new RoutedEventHandler(workFlowLog_Click);
            }
            #endregion
            #endregion

            #region 快速增加
            pgs = WcfClient.ClientCore.CacheDataService.allowPages(this.cateId, 5);
            if (pgs.Count > 0)
            {
                MenuItem mitem = new MenuItem();
                mitem.Header = "快速录入多条数据";
                gridContextM.Items.Add(mitem);
                foreach (var pg in pgs)
                {
                    MenuItem subItem = new MenuItem();
                    subItem.Header = pg.UIname;
                    subItem.Tag = pg.ID;
                    mitem.Items.Add(subItem);
                    subItem.Click += new RoutedEventHandler(qItem_Click);
                }
            }
            #endregion

            #region 快速编辑
            // Unlike the other groups, this one and the export group add a separate top-level item
            // for each page. Two pages give two "快速编辑多条数据" entries with one child each, and no
            // pages add nothing.
            pgs = WcfClient.ClientCore.CacheDataService.allowPages(this.cateId, 6);
            foreach (var pg in pgs)
            {
                #region
                MenuItem mitem = new MenuItem();
                mitem.Header = "快速编辑多条数据";
                gridContextM.Items.Add(mitem);

                MenuItem subItem = new MenuItem();
                subItem.Header = pg.UIname;
                subItem.Tag = pg.ID;
                mitem.Items.Add(subItem);
                subItem.Click += new RoutedEventHandler(qEditItem_Click);
                #endregion
            }
            #endregion
            #region 快速导出
            pgs = WcfClient.ClientCore.CacheDataService.allowPages(this.cateId, 7);
            foreach (var pg in pgs)
            {
                MenuItem mitem = new MenuItem();
                mitem.Header = "导出数据";
                gridContextM.Items.Add(mitem);
                MenuItem subItem = new MenuItem();
                subItem.Header = pg.UIname;
                subItem.Tag = pg.ID;
                mitem.Items.Add(subItem);
                subItem.Click += new RoutedEventHandler(qExportItem_Click);
            }
            #endregion
            #region 大屏展示
            pgs = WcfClient.ClientCore.CacheDataService.allowPages(this.cateId, 8);
            if (pgs.Count > 0)
            {
                #region
                MenuItem mitem = new MenuItem();
                mitem.Header = "展示页";
                gridContextM.Items.Add(mitem);
                foreach (var pg in pgs)
                {
                    MenuItem subItem = new MenuItem();
                    subItem.Header = pg.UIname;
                    subItem.Tag = pg.ID;
                    mitem.Items.Add(subItem);
                    subItem.Click += new RoutedEventHandler(qViewItem_Click);
                }
                #endregion

            }
            #endregion

            #region 删除
            
           // Permission rows for this category joined to the user's role rows on RoleId, keeping
           // only editable ones. The delete group appears when at least one matches.
           var curAuth = CacheDataService.listAuth(this.cateId);
             var authIds = (from c in curAuth
                            join d in curRoleds on c.RoleId equals d.RoleId
                            where (c.isEditable == true)
                            select c.ID).ToList();

            if (authIds.Count > 0)
            {
                MenuItem mcreate = new MenuItem();
                mcreate.Header = "删除数据";
                gridContextM.Items.Add(mcreate);

                CompanyDTO company = CacheDataService.GetCurrentAdmin();
               
                // "Direct delete" is offered only when one of the current user's role rows has the
                // company's sadmin as UserId.
                if (curRoleds.Any(x => x.UserId == company.sadmin))
                {
                    MenuItem subItem2 = new MenuItem();
                    subItem2.Header = "直接删除";
                    mcreate.Items.Add(subItem2);
                    subItem2.Click += new RoutedEventHandler(del1_Click);
                }

                // Moving to the recycle bin and restoring are offered to every user who sees the
                // delete group.
                MenuItem subItem = new MenuItem();
                subItem.Header = "放入回收站";
                mcreate.Items.Add(subItem);
                subItem.Click += new RoutedEventHandler(del2_Click);

                MenuItem subItem1 = new MenuItem();
                subItem1.Header = "找回";
                mcreate.Items.Add(subItem1);
                subItem1.Click += new RoutedEventHandler(del3_Click);

            }
            #endregion
        }
    }
}
