/*
 * Rebuilds the grid's context menu for the current category from cached data, clearing any
 * previous items first. What appears depends on what CacheDataService reports for cateId and the
 * current user's roles: allowed pages of each page type, the category's item patterns, workflow
 * statuses, child categories and edit rights. The message and data log entries are always added.
 * Each leaf item gets a Tag, either a bare page ID or an anonymous object of IDs, and a Click
 * handler of this partial class, so the handler learns from the tag which page, status or user was
 * picked. The order of the Add calls is the order of the menu.
 */
using System;
using System.Collections.Generic;
using System.Data; using System.Linq; using System.ServiceModel;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.Controls;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient {
    /// <summary>
    /// ListWnd.xaml 的交互逻辑
    /// </summary>
    public partial class ListWnd : MetroWindow, IDisposable {
        /// <summary>
        /// Reads cateId and the caches at call time, so calling it again after cateId changes
        /// rebuilds the menu for the new category instead of appending to the old one.
        /// </summary>
        protected void ContextMenuInit() {
            // A missing resource key gives null, and a resource of another type makes the cast
            // throw.
            var _cxt = (ContextMenu) Resources[("GirdContextMenu")];
            _cxt.Items.Clear();
            // Gives the menu its own WPF name scope, because a context menu lives outside the
            // window's visual tree.
            NameScope.SetNameScope(_cxt, new NameScope());
            var _cyvavelflow = CacheDataService.listWorkFlow(cateId);
            var _cyvavelstatus = CacheDataService.listStatus(cateId);
            var _cooPageElementDTOs = CacheDataService.listCooPageElementDTOs(cateId);
            var _cooItemPatternDTOs = CacheDataService.listPatternDTOs(cateId);
            var _cooItemEvens = CacheDataService.listCooPageEvenDTOs();
            var userInRoles = CacheDataService.GetCurrentRoles(); //user所属的组
            // The set makes the role check in the query below a cheap lookup. The query keeps flow
            // rows whose roleId belongs to the user and whose tagId2 equals a status ID. Distinct
            // then drops repeats, since anonymous types compare by value: two flow rows reaching
            // status 3 by different roles leave one entry.
            var hsG = new HashSet<Guid>(userInRoles.Select(x => x.RoleId));
            //获取当前条目状态
            var editStatus = (
                from c in _cyvavelflow
                join d in _cyvavelstatus
                    on c.tagId2 equals (int?) d.ID
                where c.roleId != null && hsG.Contains((Guid) c.roleId)
                select new {c, d}).Select(a => new {
                    statusName = a.d.statusName,
                    ID = a.d.ID
                }).ToList();

            //去重
            editStatus = editStatus.Distinct().ToList();
            // Only the first MultiSelectWord pattern's type and ID go into the status tags.
            var _patterns = _cooItemPatternDTOs.Where(x => x.pTypeId == ConstValue.PatternType.MultiSelectWord).ToList();
            if (_patterns.Count > 0) {
                var muStatus = new MenuItem();
                muStatus.Header = "设置选中行状态(_S)";
                _cxt.Items.Add(muStatus);
                // If editStatus is empty, the header is still added but has no children.
                foreach (var item in editStatus) {
                    var muItemStatus = new MenuItem();
                    muItemStatus.Header = item.statusName;
                    muItemStatus.Tag = new {ID=item.ID, pTypeId=_patterns[0].pTypeId, wid = _patterns[0].ID};
                    muStatus.Items.Add(muItemStatus);
                    muItemStatus.Click += MenuStatus_Click;
                }
            }
            #region 创建相关子项
            // Child categories are those whose parentId equals the current cateId.
            var _cooCategoryDTOs = CacheDataService.listCategory().Where(x => x.parentId != null&&x.parentId == cateId).ToList();//找寻可能的子类别
            if (_cooCategoryDTOs.Count>0) {
                var _sMuCategory = new MenuItem();
                _sMuCategory.Header = "创建相关子项";
                // Counts create pages added across all child categories, not the categories
                // themselves. A child with no permitted create page adds nothing, so the header
                // may still be dropped.
                var _pageIndex = 0;
                foreach (var cooCategoryDTO in _cooCategoryDTOs) { //查询每一个子类别
                    var _pages = CacheDataService.allowPages(cooCategoryDTO.ID, ConstValue.PageType.Create);
                    foreach (var cooPageDto in _pages) {
                        if (cooPageDto.parentId != null && cooPageDto.parentId != 0) continue; //必须为空或0，通常的业务系统，子类别的都没有链接页面（第二页面），否则可能会略重复
                        _pageIndex++;
                        var _sSecPage = new MenuItem();
                        _sSecPage.Header = cooPageDto.UIname;
                        // Carries the child category's ID along with the page ID, since the page
                        // belongs to the child, not to cateId.
                        _sSecPage.Tag = new {ID = cooPageDto.ID, cateId = cooCategoryDTO.ID};
                        _sMuCategory.Items.Add(_sSecPage);
                        _sSecPage.Click += muSp_Click;
                    }
                }
                if (_pageIndex > 0)//找到至少一个子类别
                    _cxt.Items.Add(_sMuCategory);
            }
            #endregion
            var _editPages = CacheDataService.allowPages(cateId, ConstValue.PageType.Edit);
            if (_editPages.Count > 0) {
                var _sMuEditSelect = new MenuItem();
                _sMuEditSelect.Header = "编辑选中行数据(_E)";
                _cxt.Items.Add(_sMuEditSelect);
                foreach (var item in _editPages) {
                    var _sPageEditSelect = new MenuItem();
                    _sPageEditSelect.Header = item.UIname;
                    // The tag is the bare page ID here, unlike the status and single-column items,
                    // which carry anonymous objects.
                    _sPageEditSelect.Tag = item.ID;
                    _sMuEditSelect.Items.Add(_sPageEditSelect);
                    _sPageEditSelect.Click += MenuEdit_Click;
                }
            }
            // Combined create pages, as ReportWnd's 相关组合页面 menu lists them; the result goes to
            // MenuEdit_Click2 rather than MenuEdit_Click.
            _editPages = CacheDataService.allowPages(cateId, ConstValue.PageType.ComboCreate);
            if (_editPages.Count>0) {
                var _sMuEditpageSelect = new MenuItem();
                _sMuEditpageSelect.Header = "相关组合页面";
                _cxt.Items.Add(_sMuEditpageSelect);
                foreach (var item in _editPages) {
                    var _sPageeditpageSelect = new MenuItem();
                    _sPageeditpageSelect.Header = item.UIname;
                    _sPageeditpageSelect.Tag = item.ID;
                    _sMuEditpageSelect.Items.Add(_sPageeditpageSelect);
                    _sPageeditpageSelect.Click += MenuEdit_Click2;
                }
            }
            // Added unconditionally, whatever the user's rights.
            var msgCom=new MenuItem();
            msgCom.Header ="发起消息";
            _cxt.Items.Add(msgCom);
            msgCom.Click+=itemMsg_Click;

            // StatusEdit pages each become a submenu whose children set one column to a chosen
            // value.
            _editPages = CacheDataService.allowPages(cateId, ConstValue.PageType.StatusEdit);
            if (_editPages.Count>0) {
                var _sMuSingle = new MenuItem();
                _sMuSingle.Header = "快速编辑单列数据(_s)";
                _cxt.Items.Add(_sMuSingle);
                #region 下拉菜单

                foreach (var sPage in _editPages) {
                    var _sPageSingle = new MenuItem();
                    _sPageSingle.Header = sPage.UIname;
                    _sPageSingle.Tag = sPage.ID;
                    _sMuSingle.Items.Add(_sPageSingle);
                    // Only the page's first element, and that element's pattern, decide the
                    // children. A page without elements or a matching pattern is shown with no
                    // children.
                    var pElement = _cooPageElementDTOs.Where(x=>x.pageId==sPage.ID).ToList();
                    if (pElement.Count > 0) {
                        var patterns = _cooItemPatternDTOs.Where(x=>x.ID==pElement[0].patternId).ToList();
                        if (patterns.Count > 0) {
                            // Restricts the category's statuses to those belonging to the
                            // element's pattern.
                            var status = CacheDataService.listStatus(cateId).Where(x => x.patternId == pElement[0].patternId).ToList();
                            // Pattern types other than these two leave the page's submenu empty.
                            switch (patterns[0].pTypeId) {
                                    case ConstValue.PatternType.MultiSelect: //文字选择
                                        foreach (var sItem in status) {
                                            var _sTextMenu = new MenuItem();
                                            _sTextMenu.Header = sItem.statusName;
                                            // stausId is spelled as it stands. Here it holds an
                                            // int status ID.
                                            _sTextMenu.Tag = new {stausId=sItem.ID, pTypeId=patterns[0].pTypeId, patternId = patterns[0].ID, elementId=pElement[0].ID, singlePageId = sPage.ID };
                                            _sPageSingle.Items.Add(_sTextMenu);
                                            _sTextMenu.Click += MenuSingle_click;
                                        }
                                        break;
                                    case ConstValue.PatternType.NamePlus://用户
                                        var listcUsr = CacheDataService.listCusers();
                                        var operUsers =
                                    (from c in status
                                     from d in listcUsr
                                     select new { c, d })
                                    .Where(a => a.d.RoleIds.ToLower().Contains(a.c.statusName.ToLower()))//通过当前状态来找到拥有权限的用户列表
                                    .Select(a => new { ID = a.d.UserId.ToString(), statusName = a.d.XingMing }).ToList<dynamic>();
                                        foreach (var item in operUsers)
                                        {
                                            var _sTextMenu = new MenuItem();
                                            _sTextMenu.Header = item.statusName;
                                            // Under the same stausId field this branch puts the
                                            // user ID as a string. The handler therefore receives
                                            // an int for MultiSelect and a string for NamePlus.
                                            _sTextMenu.Tag = new { stausId = item.ID, pTypeId = patterns[0].pTypeId, patternId = patterns[0].ID, elementId = pElement[0].ID, singlePageId = sPage.ID };
                                            _sPageSingle.Items.Add(_sTextMenu);
                                            _sTextMenu.Click += MenuSingle_click;
                                        }
                                        break;
                                }
                            }
                        }
                    }
                #endregion
            }
            var _sPageLog = new MenuItem();
            _sPageLog.Header = "数据日志";
            _cxt.Items.Add(_sPageLog);
            _sPageLog.Click+=itemLog_Click;

            // Same condition as the status submenu above: the workflow log appears only when a
            // MultiSelectWord pattern exists.
            if (_cooItemPatternDTOs.Any(x => x.pTypeId == ConstValue.PatternType.MultiSelectWord))
            {
                var _sPageLog2 = new MenuItem();
                _sPageLog2.Header = "工作流日志";
                _cxt.Items.Add(_sPageLog2);
                _sPageLog2.Click += workFlowLog_Click;
            }
           
            // All QuickCreate pages share one parent item.
            _editPages = CacheDataService.allowPages(cateId, ConstValue.PageType.QuickCreate);
            if (_editPages.Count > 0) {
                var _sPageQitem = new MenuItem();
                _sPageQitem.Header = "快速录入多条数据";
                _cxt.Items.Add(_sPageQitem);
                foreach (var item in _editPages) {
                    var _sPageF = new MenuItem();
                    _sPageF.Header = item.UIname;
                    _sPageF.Tag = item.ID;
                    _sPageQitem.Items.Add(_sPageF);
                    _sPageF.Click += qItem_Click;
                }
            }
            _editPages = CacheDataService.allowPages(cateId, ConstValue.PageType.QuickEdit);
            // Unlike QuickCreate, each QuickEdit page gets its own top-level item with a single
            // child. Two pages give two items with the same header.
            foreach (var item in _editPages) {
                var _sPageF = new MenuItem();
                _sPageF.Header = "快速编辑多条数据";
                _cxt.Items.Add(_sPageF);
                var _sSub = new MenuItem();
                _sSub.Header = item.UIname;
                _sSub.Tag = item.ID;
                _sPageF.Items.Add(_sSub);
                _sSub.Click += qEditItem_Click;
            }
            // Export pages follow the same one-parent-per-page layout as QuickEdit.
            _editPages = CacheDataService.allowPages(cateId, ConstValue.PageType.Export);
            foreach (var item in _editPages) {
                var _sPageF = new MenuItem();
                _sPageF.Header = "导出数据";
                _cxt.Items.Add(_sPageF);
                var _sSub = new MenuItem();
                _sSub.Header = item.UIname;
                _sSub.Tag = item.ID;
                _sPageF.Items.Add(_sSub);
                _sSub.Click += qExportItem_Click;
            }
            // Display pages are grouped under one parent, like QuickCreate.
            _editPages = CacheDataService.allowPages(cateId, ConstValue.PageType.Display);
            if (_editPages.Count > 0) {
                var _sPageQitem = new MenuItem();
                _sPageQitem.Header = "展示页";
                _cxt.Items.Add(_sPageQitem);
                foreach (var item in _editPages) {
                    var _sPageF = new MenuItem();
                    _sPageF.Header = item.UIname;
                    _sPageF.Tag = item.ID;
                    _sPageQitem.Items.Add(_sPageF);
                    _sPageF.Click += qViewItem_Click;
                }
            }
            //删除权限验证
            var _auths = CacheDataService.listAuth(cateId);
            // Keeps auth entries for this category whose RoleId is one of the user's roles and
            // whose isEditable is true. A null isEditable counts as not editable.
            var _delAuths = (from c in _auths
                             join d in userInRoles
                                          on c.RoleId equals (Guid?) d.RoleId
                             where c.isEditable != null && (bool)c.isEditable
                             select new { c, d }).Select(a => a.c.ID).ToList();

            // One matching auth entry is enough to show the delete submenu.
            if (_delAuths.Count > 0) {
                var _sDelitem = new MenuItem();
                _sDelitem.Header = "删除数据";
                _cxt.Items.Add(_sDelitem);
                var p= CacheDataService.GetCurrentAdmin();
                // Direct deletion is offered only when one of the user's role rows has the UserId
                // stored as sadmin.
                if (userInRoles.Any(x => x.UserId == p.sadmin)) //超级管理员
                {
                    var item1 = new MenuItem();
                    item1.Header = "直接删除";
                    _sDelitem.Items.Add(item1);
                    item1.Click += del1_Click;
                }

                // The recycle bin and restore entries are offered to anyone who passed the edit
                // check above.
                var item2 = new MenuItem();
                item2.Header = "放入回收站";
                _sDelitem.Items.Add(item2);
                item2.Click += del2_Click;
                var item3 = new MenuItem();
                item3.Header = "找回";
                _sDelitem.Items.Add(item3);
                item3.Click += del3_Click;

            }

        }
    }
}
