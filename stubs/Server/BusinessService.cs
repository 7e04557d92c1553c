// Part of the business-server stand-in (see Program.cs): not the real server.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.DTO;

namespace CyvaVel.Server
{
    /// <summary>
    /// Design data: every Bulk* call goes to one Store table, every list* call reads it back for the
    /// caller's company. The filter strings the client passes ("name = value") are applied.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class BusinessService : IBusinessService
    {
        public void BulkAdapterApps(List<CooAppDTO> newList, List<CooAppDTO> updateList, List<int> deleteIds)
        {
            Store.Bulk("App", newList, updateList, Store.ById(deleteIds));
        }

        public void BulkAdapterAuths(List<CooItemAuthView> addList, List<CooItemAuthView> updateList, List<int> removeIds)
        {
            Store.Bulk("Auth", addList, updateList, Store.ById(removeIds));
        }

        public void BulkAdapterCategory(List<CooCategoryDTO> newList, List<CooCategoryDTO> updateList, List<int> deleteIds)
        {
            Store.Bulk("Category", newList, updateList, Store.ById(deleteIds));
        }

        public void BulkAdapterCategoryAuth(List<CooCategoryAuthDTO> newList, List<CooCategoryAuthDTO> updateList,
            List<int> deleteIds)
        {
            Store.Bulk("CategoryAuth", newList, updateList, Store.ById(deleteIds));
        }

        public void BulkAdapterColumnAuths(List<CooItemColumnAuthView> newList, List<CooItemColumnAuthView> updateList,
            List<int> deleteIds)
        {
            Store.Bulk("ColumnAuth", newList, updateList, Store.ById(deleteIds));
        }

        public void BulkAdapterDepartment(List<DepartmentDTO> addList, List<DepartmentDTO> updateList, List<int> deleteIds)
        {
            Store.Bulk("Department", addList, updateList, Store.ById(deleteIds));
        }

        public void BulkAdapterNavigate(List<CooNavigateTagDTO> addList, List<CooNavigateTagDTO> updateList, List<int> deleteIds)
        {
            Store.Bulk("Navigate", addList, updateList, Store.ById(deleteIds));
        }

        public void BulkAdapterPageAuths(List<CooPageAuthView> addList, List<CooPageAuthView> updateList, List<int> deleteIds)
        {
            Store.Bulk("PageAuth", addList, updateList, Store.ById(deleteIds));
        }

        public void BulkAdapterPageElements(List<CooPageElementDTO> addList, List<CooPageElementDTO> updateList,
            List<int> deleteIds)
        {
            Store.Bulk("PageElement", addList, updateList, Store.ById(deleteIds));
        }

        public void BulkAdapterPageEvents(List<CooPageEventDTO> addList, List<CooPageEventDTO> updateList, List<int> deleteIds)
        {
            Store.Bulk("PageEvent", addList, updateList, Store.ById(deleteIds));
        }

        public void BulkAdapterPages(List<CooPageView> addList, List<CooPageView> updateList, List<int> deleteIds, bool flag)
        {
            Store.Bulk("Page", addList, updateList, Store.ById(deleteIds));
        }

        public void BulkAdapterPatterns(List<CooItemPatternView> addList, List<CooItemPatternView> updateList,
            List<CooItemPatternDTO> deleteList, bool flag)
        {
            List<int> deleteIds = (deleteList ?? new List<CooItemPatternDTO>()).Select(x => x.ID).ToList();
            Store.Bulk("Pattern", addList, updateList, Store.ById(deleteIds));
        }

        public void BulkAdapterStatus(List<CooStatusDTO> addList, List<CooStatusDTO> updateList, List<int> deleteIds)
        {
            Store.Bulk("Status", addList, updateList, Store.ById(deleteIds));
        }

        public void BulkAdapterTagAuths(List<CooTagAuthDTO> addList, List<CooTagAuthDTO> updateList, List<int> deleteIds)
        {
            Store.Bulk("TagAuth", addList, updateList, Store.ById(deleteIds));
        }

        public void BulkAdapterViewItems(List<CooViewItemDTO> addList, List<CooViewItemDTO> updateList, List<int> deleteIds)
        {
            Store.Bulk("ViewItem", addList, updateList, Store.ById(deleteIds));
        }

        public void BulkAdapterViewJoins(List<CooViewJoinDTO> addList, List<CooViewJoinDTO> updateList, List<int> deleteIds)
        {
            Store.Bulk("ViewJoin", addList, updateList, Store.ById(deleteIds));
        }

        public void BulkAdapterViews(List<CooViewListDTO> addList, List<CooViewListDTO> updateList, List<int> deleteIds)
        {
            Store.Bulk("View", addList, updateList, Store.ById(deleteIds));
        }

        public void BulkAdapterWorkFlow(List<CyvaVelFlowDTO> addList, List<CyvaVelFlowDTO> updateList, List<int> deleteIds)
        {
            Store.Bulk("WorkFlow", addList, updateList, Store.ById(deleteIds));
        }

        /// <summary>
        /// Roles are stored with the company's header and a description that is never null, as
        /// RolesSetting compares them.
        /// </summary>
        public void BulkAdapterRoles(List<CooItemRoleDTO> addList, List<CooItemRoleDTO> updateList, List<string> deleteRoleNames)
        {
            foreach (CooItemRoleDTO r in (addList ?? new List<CooItemRoleDTO>()).Concat(updateList ?? new List<CooItemRoleDTO>()))
            {
                r.RoleName = Header + Store.NoHeader(r.RoleName);
                r.Description = r.Description ?? string.Empty;
            }
            Store.Bulk("Role", addList, updateList,
                x => Store.Mine(x) && deleteRoleNames != null && deleteRoleNames.Contains(Store.NoHeader(((CooItemRoleDTO)x).RoleName)));
        }

        /// <summary>
        /// Users are the company's when their name carries its header; a user sent without one gets it.
        /// A password sent as "***" keeps the stored one.
        /// </summary>
        public void BulkAdapterUsers(List<UserViewDTO> addUsers, List<UserViewDTO> updatedUsers, List<string> deleteUserNames)
        {
            lock (Store.Sync)
            {
                foreach (UserViewDTO u in (addUsers ?? new List<UserViewDTO>()).Concat(updatedUsers ?? new List<UserViewDTO>()))
                {
                    u.UserName = Header + Store.NoHeader(u.UserName);
                    UserViewDTO old = Users().FirstOrDefault(x => x.UserId == u.UserId);
                    if (old != null && u.Password == "***")
                    {
                        u.Password = old.Password;
                    }
                }
                Store.Bulk("User", addUsers, updatedUsers, x => deleteUserNames != null && ((UserViewDTO)x).UserName.StartsWith(Header)
                    && deleteUserNames.Contains(Store.NoHeader(((UserViewDTO)x).UserName)));
            }
        }

        public void ChangePassword(string newPassword)
        {
            lock (Store.Sync)
            {
                Users().Where(x => x.UserName == Store.Caller).ToList().ForEach(x => x.Password = newPassword);
            }
        }

        public CompanyDTO GetCurrentCompany()
        {
            lock (Store.Sync)
            {
                AccountService.Company c = Store.Table("Company").Cast<AccountService.Company>()
                    .FirstOrDefault(x => x.ID == Store.CompanyId);
                return c == null ? null : new CompanyDTO { cname = c.cname, sadmin = c.sadmin, totalSize = 0 };
            }
        }

        public List<CooAppDTO> listApps(string filter)
        {
            return Store.List<CooAppDTO>("App");
        }

        public List<CooItemAuthDTO> listAuth(string filter)
        {
            return Store.List<CooItemAuthDTO>("Auth");
        }

        public List<CooCategoryDTO> listCategory(string filter)
        {
            return Store.List<CooCategoryDTO>("Category");
        }

        public List<CooCategoryAuthDTO> listCategoryAuth(string filter)
        {
            return Store.List<CooCategoryAuthDTO>("CategoryAuth");
        }

        public List<CooItemColumnAuthDTO> listColumnAuth(string filter)
        {
            return Store.List<CooItemColumnAuthDTO>("ColumnAuth");
        }

        public List<CooPageElementDTO> listCooPageElements(string filter)
        {
            return Filter(Store.List<CooPageElementDTO>("PageElement"), filter);
        }

        public List<CooPageEventDTO> listCooPageEvents(string filter)
        {
            return Store.List<CooPageEventDTO>("PageEvent");
        }

        public List<CooPageDTO> listCooPages(string filter)
        {
            return Store.List<CooPageDTO>("Page");
        }

        public List<CyvaVelFlowDTO> listCyvaVelFlows(string filter)
        {
            return Store.List<CyvaVelFlowDTO>("WorkFlow");
        }

        public List<DepartmentDTO> listDepartment(string filter)
        {
            return Store.List<DepartmentDTO>("Department");
        }

        public List<CooNavigateTagDTO> listNavigate(string filter)
        {
            return Store.List<CooNavigateTagDTO>("Navigate").Where(x => x.UserId == Store.UserId).ToList();
        }

        public List<CooPageAuthDTO> listPageAuth(string filter)
        {
            return Store.List<CooPageAuthDTO>("PageAuth");
        }

        public List<CooItemPatternDTO> listPattern(string filter)
        {
            return Filter(Store.List<CooItemPatternDTO>("Pattern"), filter);
        }

        public List<CooItemRoleDTO> listRolesDTO(string filter)
        {
            return Store.List<CooItemRoleDTO>("Role");
        }

        public List<CooStatusDTO> listStatus(string filter)
        {
            return Store.List<CooStatusDTO>("Status");
        }

        public List<CooStatusDTO> listStatusSplit(int cateId, int patternId)
        {
            return listStatus(null).Where(x => (cateId == 0 || x.categoryId == cateId) && x.patternId == patternId).ToList();
        }

        public List<CooTagAuthDTO> listTagAuth(string filter)
        {
            return Store.List<CooTagAuthDTO>("TagAuth");
        }

        public List<CooTagNormalDTO> listTags(string filter)
        {
            return Store.List<CooTagNormalDTO>("Tag");
        }

        public List<CooTemplateFileDTO> listTemplates(string filter)
        {
            return Store.List<CooTemplateFileDTO>("Template");
        }

        public List<CooViewItemDTO> listViewItem(string filter)
        {
            return Store.List<CooViewItemDTO>("ViewItem");
        }

        public List<CooViewJoinDTO> listViewJoins(string filter)
        {
            return Store.List<CooViewJoinDTO>("ViewJoin");
        }

        public List<CooViewListDTO> listViewList(string filter)
        {
            return Store.List<CooViewListDTO>("View");
        }

        /// <summary>
        /// The roles of a workflow step are the ones that may move a record's tags.
        /// </summary>
        public List<CooTagAuthUserRoleDTO> listTagAuthUserRole(string filter)
        {
            return listCyvaVelFlows(null).Select(x => new CooTagAuthUserRoleDTO
            {
                categoryId = x.categoryId,
                roleId = x.roleId
            }).ToList();
        }

        public List<UserViewDTO> listUserView(string filter)
        {
            return Users();
        }

        public List<aspnet_UsersDTO> listUsers(string filter)
        {
            return Users().Select(Store.Copy<aspnet_UsersDTO>).ToList();
        }

        public List<cUser> listCusers(string filter)
        {
            return Users().Select(CUser).ToList();
        }

        public static cUser CUser(UserViewDTO x)
        {
            return new cUser
            {
                UserId = x.UserId,
                UserName = x.UserName,
                XingMing = x.xingming,
                RoleIds = x.roleNames ?? string.Empty,
                departmentId = x.departmentId ?? 0
            };
        }

        /// <summary>
        /// A user is in the roles its roleNames (names without header) or roles (role ids) give.
        /// </summary>
        public List<aspnet_UsersInRolesDTO> listAspnet_UsersInRoles(string filter)
        {
            List<CooItemRoleDTO> roles = listRolesDTO(null);
            return (from u in Users()
                    from r in roles
                    where ("," + u.roleNames + ",").Contains("," + Store.NoHeader(r.RoleName) + ",")
                        || ("," + u.roles + ",").Contains("," + r.RoleId + ",")
                    select new aspnet_UsersInRolesDTO { UserId = u.UserId, RoleId = r.RoleId }).ToList();
        }

        /// <summary>
        /// The rows whose property equals the value of a "name = value" filter; all rows for an empty one.
        /// </summary>
        private static List<T> Filter<T>(List<T> rows, string filter)
        {
            string[] pair = (filter ?? string.Empty).Split('=');
            if (pair.Length != 2)
            {
                return rows;
            }
            return rows.Where(x => Convert.ToString(Store.Get(x, pair[0].Trim())) == pair[1].Trim()).ToList();
        }

        private static string Header
        {
            get { return Store.CompanyId + ":"; }
        }

        private static List<UserViewDTO> Users()
        {
            lock (Store.Sync)
            {
                return Store.Table("User").Cast<UserViewDTO>().Where(x => x.UserName.StartsWith(Header)).ToList();
            }
        }
    }
}
