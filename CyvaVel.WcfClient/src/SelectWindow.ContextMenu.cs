/*
 * Builds the window's two context menus from cached category data and handles several of the grid
 * menu's actions. ContextMenuInit empties the log menu and the grid menu held in the window's
 * resources and refills them. The grid menu's entries depend on cateId, the current user's roles,
 * the item patterns and the pages allowed for each page kind, and each leaf item carries in its
 * Tag the ids its click handler needs. SetNavigate checks a search-box label and stores the grid's
 * current query as a navigation tag. The remaining handlers act on the checked or selected rows
 * and then refresh or open a view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon.DTO;
using Newtonsoft.Json;
using System.Windows.Controls.Primitives;
using Xceed.Wpf.Toolkit;
using System.Data;
using System.Windows.Markup;
using CyvaVel.WcfCommon.Entities;
using MessageBox = System.Windows.MessageBox;
namespace CyvaVel.WcfClient
{
    /// <summary>
    /// SelectWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SelectWindow : MahApps.Metro.Controls.MetroWindow
    {
        /// <summary>
        /// Can be called again to rebuild: both menus are cleared first, so a second call replaces
        /// their items rather than appending duplicates.
        /// </summary>
        protected void ContextMenuInit()
        {
            var lgCM = (ContextMenu)Resources["LogContextMenu"];
            lgCM.Items.Clear();

            var mlItem = new MenuItem();
            mlItem.Header = "回复消息";
            mlItem.Click += new RoutedEventHandler(mlItem_Click);
            lgCM.Items.Add(mlItem);

            var grdCM = (ContextMenu)Resources["GirdContextMenu"];
            grdCM.Items.Clear();
            // A fresh NameScope is attached to the grid menu on every rebuild, replacing any scope
            // set by an earlier call.
            NameScope.SetNameScope(grdCM, new NameScope());

            var listWorkFlow = CacheDataService.listWorkFlow(cateId);
            var listStatus = CacheDataService.listStatus(cateId);
            var listCooPageElementDTOs = CacheDataService.listCooPageElementDTOs(cateId);
            var listCooItemPatternDTOs = CacheDataService.listPatternDTOs(cateId);
            var listCooPageEventDTOs = CacheDataService.listCooPageEvenDTOs();


            var allrhr = CacheDataService.GetCurrentRoles();
            // The current user's role ids go into a set so the workflow filter below can test
            // membership per row.
            HashSet<Guid> hsG = new HashSet<Guid>(allrhr.Select(x => { return x.RoleId; }));

            // Keeps only workflow rows with a role, where that role belongs to the current user,
            // and pairs each with the status whose ID equals its tagId2. A workflow row with a
            // null roleId or an unmatched tagId2 yields no pair.
            var tj1 = from c in listWorkFlow
                      join d in listStatus on c.tagId2 equals d.ID
                      where c.roleId != null && hsG.Contains(c.roleId.Value)
                      select new { c, d };

            var sl = tj1.Select(a => { return new { a.d.statusName, a.d.ID }; });
            var listdis = sl.ToList();
            // Anonymous types compare by property values, so Distinct drops repeated (statusName,
            // ID) pairs. For example, two workflows leading to status 7 "Done" give a single menu
            // entry.
            listdis = listdis.Distinct().ToList();//示例不同statusId不一样

            // Only the first MultiSelectWord pattern is used for the Tag. If there is none, the
            // status submenu is skipped even when listdis has entries.
            var listP13 = listCooItemPatternDTOs.Where(x => x.pTypeId == ConstValue.PatternType.MultiSelectWord).ToList();
            if (listP13.Count > 0)
            {
                var mstatus = new MenuItem();
                mstatus.Header = "设置选中行状态(_S)";
                grdCM.Items.Add(mstatus);
                foreach (var exp in listdis)
                {
                    var mstatusChild = new MenuItem();
                    mstatusChild.Header = exp.statusName;
                    // MenuStatus_Click receives the target status id, plus the first pattern's
                    // type and id, through this anonymous Tag.
                    mstatusChild.Tag = new { nextStatusId = exp.ID, pTypeId = listP13[0].pTypeId, pId = listP13[0].ID };
                    mstatus.Items.Add(mstatusChild);
                    mstatusChild.Click += new RoutedEventHandler(MenuStatus_Click);
                }
            }

            // Pages allowed for kind 2. Each page becomes a child whose Tag is the page id for
            // MenuEdit_Click, and the parent is added only when at least one page exists.
            var listPages = CacheDataService.allowPages(cateId, 2);
            if (listPages.Count > 0)
            {
                var mItem11 = new MenuItem();
                mItem11.Header = "编辑选中行数据(_E)";
                grdCM.Items.Add(mItem11);
                foreach (var expenseType in listPages)
                {
                    var mitem3 = new MenuItem();
                    mitem3.Header = expenseType.UIname;
                    mitem3.Tag = expenseType.ID;
                    mItem11.Items.Add(mitem3);
                    mitem3.Click += new RoutedEventHandler(MenuEdit_Click);
                }
            }


            var itemMsg = new MenuItem();
            itemMsg.Header = "发起消息";
            grdCM.Items.Add(itemMsg);
            itemMsg.Click += new RoutedEventHandler(itemMsg_Click);



            // Kind 3 pages get a child per page. Its own children are built from that page's first
            // element and that element's pattern.
            listPages = CacheDataService.allowPages(cateId, 3);
            if (listPages.Count > 0)
            {
                var mItem13 = new MenuItem();
                mItem13.Header = "快速编辑单列数据(_s)";
                grdCM.Items.Add(mItem13);
                foreach (var expenseType in listPages)
                {
                    var mitem4 = new MenuItem();
                    mitem4.Header = expenseType.UIname;
                    mitem4.Tag = expenseType.ID;
                    mItem13.Items.Add(mitem4);

                    //下级菜单
                    var pElement =
                        listCooPageElementDTOs.Where(x => x.pageId == expenseType.ID).ToList();
                    // A page with no elements, or whose first element's pattern is not cached,
                    // stays as a childless item with no Click handler.
                    if (pElement.Count > 0)
                    {
                        var pattern =
                            listCooItemPatternDTOs.Where(x => x.ID == pElement[0].patternId).ToList();
                        if (pattern.Count > 0)
                        {
                            // Statuses are fetched again, limited to the first element's pattern,
                            // to form the choices for this single-column edit.
                            var statuss = CacheDataService.listStatus(cateId).Where(x => x.patternId == pElement[0].patternId).ToList();
                            // Only pattern types 12 and 2 produce child items. Any other type
                            // leaves the page item empty.
                            switch (pattern[0].pTypeId)//index 12
                            {
                                case 12:
                                    var users = CacheDataService.listCusers();
                                    // Cross-joins the statuses with all cached users, keeping
                                    // pairs where the user's RoleIds text contains the status
                                    // name, ignoring case. This is a substring test, so status
                                    // "mgr" matches RoleIds "Admin,MGR" and also "submgr".
                                    var tjs =
                                        from c in statuss
                                        from d in users
                                        where d.RoleIds.ToLower().Contains(c.statusName.ToLower())
                                        select new { c, d };
                                    // Each matched pair becomes a user choice. The header is the
                                    // user's UserId text and the Tag's statusName carries
                                    // XingMing. A user matching two statuses appears twice.
                                    var exps =
                                        tjs.Select(a => { return new { statusName = a.d.UserId.ToString(), ID = a.d.XingMing }; });

                                    foreach (var exp in exps)
                                    {
                                        var mitem5 = new MenuItem();
                                        mitem5.Header = exp.statusName;
                                        // MenuSingle_click receives the chosen value plus the
                                        // pattern, page-element and page ids needed to locate the
                                        // column.
                                        mitem5.Tag = new { statusName = exp.ID, pTypeId = pattern[0].pTypeId, pId = pattern[0].ID, peId = pElement[0].ID, pageId = expenseType.ID };
                                        mitem4.Items.Add(mitem5);
                                        mitem5.Click += new RoutedEventHandler(MenuSingle_click);
                                    }
                                    break;
                                case 2:
                                    // Type 2 lists the pattern's statuses directly. The Tag
                                    // carries each status ID under statusName.
                                    foreach (var exp in statuss)
                                    {
                                        var mitem5 = new MenuItem();
                                        mitem5.Header = exp.statusName;
                                        mitem5.Tag = new { statusName = exp.ID, pTypeId = pattern[0].pTypeId, pId = pattern[0].ID, peId = pElement[0].ID, pageId = expenseType.ID };
                                        mitem4.Items.Add(mitem5);
                                        mitem5.Click += new RoutedEventHandler(MenuSingle_click);
                                    }
                                    break;
                            }

                        }
                    }
                }
            }



            var dataLog = new MenuItem();
            dataLog.Header = "数据日志";
            grdCM.Items.Add(dataLog);
            dataLog.Click += new RoutedEventHandler(itemLog_Click);
            // Same test as listP13.Count > 0 above, so the workflow log entry appears exactly when
            // the status submenu can.
            if (listCooItemPatternDTOs.Any(x => x.pTypeId == ConstValue.PatternType.MultiSelectWord))
            {
                var mItem12 = new MenuItem();
                mItem12.Header = "工作流日志";
                grdCM.Items.Add(mItem12);
                mItem12.Click += new RoutedEventHandler(workFlowLog_Click);
            }



            // Unlike kinds 2, 3 and 8, each kind 5 page adds its own top-level item with the same
            // header, holding a single child. Three pages give three identical parents.
            listPages = CacheDataService.allowPages(cateId, 5);
            foreach (var expenseType in listPages)
            {
                var mItem51 = new MenuItem();
                mItem51.Header = "快速录入多条数据";
                grdCM.Items.Add(mItem51);


                var mitem51 = new MenuItem();
                mitem51.Header = expenseType.UIname;
                mitem51.Tag = expenseType.ID;
                mItem51.Items.Add(mitem51);
                mitem51.Click += new RoutedEventHandler(qItem_Click);
            }


            // Kind 6 follows the same one-parent-per-page layout, with qEditItem_Click receiving
            // the page id from Tag.
            listPages = CacheDataService.allowPages(cateId, 6);
            foreach (var expenseType in listPages)
            {
                var m = new MenuItem();
                m.Header = "快速编辑多条数据";
                grdCM.Items.Add(m);


                var ms = new MenuItem();
                ms.Header = expenseType.UIname;
                ms.Tag = expenseType.ID;
                m.Items.Add(ms);
                ms.Click += new RoutedEventHandler(qEditItem_Click);
            }



            // Kind 7 also repeats the parent per page. qExportItem_Click gets the page id.
            listPages = CacheDataService.allowPages(cateId, 7);
            foreach (var expenseType in listPages)
            {
                var m = new MenuItem();
                m.Header = "导出数据";
                grdCM.Items.Add(m);


                var ms = new MenuItem();
                ms.Header = expenseType.UIname;
                ms.Tag = expenseType.ID;
                m.Items.Add(ms);
                ms.Click += new RoutedEventHandler(qExportItem_Click);
            }

            // Kind 8 pages are grouped under one parent, and qViewItem_Click converts the Tag back
            // to the display page id.
            listPages = CacheDataService.allowPages(cateId, 8);
            if (listPages.Count > 0)
            {
                var mItem19 = new MenuItem();
                mItem19.Header = "展示页";
                grdCM.Items.Add(mItem19);
                foreach (var expenseType in listPages)
                {
                    var mitem18 = new MenuItem();
                    mitem18.Header = expenseType.UIname;
                    mitem18.Tag = expenseType.ID;
                    mItem19.Items.Add(mitem18);


                    mitem18.Click += new RoutedEventHandler(qViewItem_Click);
                }
            }

            //回复状态，回收站
            var liauth = CacheDataService.listAuth(cateId);
            // Collects auth entries for this category whose role is one of the current user's and
            // that are marked editable. Any single match is enough to show the delete menu.
            var roleAuth = (from c in liauth
                            join d in allrhr on c.RoleId equals d.RoleId
                            where c.isEditable == true
                            select c.ID).ToList();
            if (roleAuth.Count > 0)
            {
                var mItem99 = new MenuItem();
                mItem99.Header = "删除数据";
                grdCM.Items.Add(mItem99);


                CompanyDTO ComSetting = CacheDataService.GetCurrentAdmin();
                // The direct-delete choice is added only when one of the current user's role rows
                // has the UserId stored as the company's sadmin. Recycle and restore are always
                // offered once the delete menu exists.
                if (allrhr.Any(x => x.UserId == ComSetting.sadmin))
                {
                    var mitem18 = new MenuItem();
                    mitem18.Header = "直接删除";
                    mItem99.Items.Add(mitem18);
                    mitem18.Click += new RoutedEventHandler(del1_Click);
                }


                var mitem19 = new MenuItem();
                mitem19.Header = "放入回收站";
                mItem99.Items.Add(mitem19);
                mitem19.Click += new RoutedEventHandler(del2_Click);

                var mitem20 = new MenuItem();
                mitem20.Header = "找回";
                mItem99.Items.Add(mitem20);
                mitem20.Click += new RoutedEventHandler(del3_Click);


            }
        }




        //导航菜单
        private void SetNavigate(object sender, RoutedEventArgs e)
        {
            // The handler assumes its sender is the watermark text box holding the label to save.
            var searchGridwaterMatk = (WatermarkTextBox)sender;
            if (String.IsNullOrWhiteSpace(searchGridwaterMatk.Text.Trim()))
            {
                return;
            }
            // Lengths are measured after trimming. " ab " becomes "ab" (2) and passes, while "a"
            // or a 21-character label is rejected.
            if (searchGridwaterMatk.Text.Trim().Length < 2 || searchGridwaterMatk.Text.Trim().Length > 20)
            {
                MessageBox.Show("字符长度不对！（2-20）");
                return;
            }
            var navset = GlobalNavigate.Instance.navList;
            // The current query is captured as a string dictionary, with complex parts nested as
            // JSON strings: category, page, _cp, search conditions, sort order and grid page
            // index.
            Dictionary<string, string> metaData = new Dictionary<string, string> 
                                            { 
                                                          { "cateId",  cateId.ToString()},
                                                          {"pageId",pageId.ToString()},
                                                     {"_cp",JsonConvert.SerializeObject(_cp)}, 
                                                     {"listSearchConditions",JsonConvert.SerializeObject(listSearchConditions)}, 
                                                     {"currentOrder",JsonConvert.SerializeObject(currentOrder)}, 
                                                            {"PageIndex",gridPaging1.PageIndex.ToString()}
                                            };
            string MetaStr = JsonConvert.SerializeObject(metaData);
            // A label may not repeat on the same page.
            if (navset.Any(x => x.navigateName == searchGridwaterMatk.Text.Trim() && x.pageId == pageId))
            {
                MessageBox.Show("标签名已存在");
                return;
            }
            // A query may not be saved twice on the same page. The serialized metadata is compared
            // case-insensitively, so two states differing only in letter case count as the same.
            if (navset.Any(x => x.MetaData.ToLower() == MetaStr.ToLower() && x.pageId == pageId))
            {
                MessageBox.Show("页面重复");
                return;
            }
            // The new tag starts with times and vorder at zero and is owned by the current user.
            var eg = new CooNavigateTagDTO();
            eg.categoryId = cateId;
            eg.MetaData = MetaStr;
            eg.navigateName = searchGridwaterMatk.Text.Trim();
            eg.pageId = pageId;
            eg.times = 0;
            eg.UserId = CacheDataService.GetCurrentUser();
            eg.vorder = 0;
            // The tag is added to the shared in-memory navList, and the box is cleared so the next
            // label starts empty.
            navset.Add(eg);
            searchGridwaterMatk.Text = "";
            MessageBox.Show("已保存");
        }



        private void del3_Click(object sender, RoutedEventArgs e)
        {
            // With no checked rows the handler returns silently, without calling the service or
            // showing a message.
            var cIds = GetCheckboxList();
            if (cIds.Count == 0)
            {
                return;
            }
            // Restores the checked rows for this category, confirms, then reruns the search so the
            // grid reflects the change.
            cisf.Instance.FindBack(cIds, cateId);
            MessageBox.Show(S.G("find"));
            SearchProcess();
        }
        private void del2_Click(object sender, RoutedEventArgs e)
        {
            var cIds = GetCheckboxList();
            if (cIds.Count == 0)
            {
                return;
            }
            // Moves the checked rows to the recycle bin rather than deleting them, then confirms
            // and refreshes the grid.
            cisf.Instance.FakeDeleteItemByID(cIds, cateId);
            MessageBox.Show(S.G("deleted"));
            SearchProcess();
        }
        private void qViewItem_Click(object sender, RoutedEventArgs e)
        {
            var mitem = (MenuItem)sender;
            // The Tag was set to a page id when the kind 8 menu was built.
            int displayPageId = Convert.ToInt32(mitem.Tag);
            var cId = GetCheckbox();
            // A view opens only when the selected-row id is positive. Otherwise the click does
            // nothing.
            if (cId > 0)
            {
                ViewFlow ai = new ViewFlow(displayPageId, cateId, cId);
                ai.Show();
            }
        }
    }
}
