using System;
using System.Collections.Generic;
using System.ServiceModel;
using CyvaVel.WcfCommon.DTO;

namespace CyvaVel.WcfCommon
{
    /// <summary>
    /// Design data of the current user's company: apps, categories, patterns, pages, views, permissions, users and workflow.
    /// </summary>
    [ServiceContract]
    public interface IBusinessService
    {
        [OperationContract]
        void BulkAdapterApps(List<CooAppDTO> newList, List<CooAppDTO> updateList, List<int> deleteIds);

        [OperationContract]
        void BulkAdapterAuths(List<CooItemAuthView> addList, List<CooItemAuthView> updateList, List<int> removeIds);

        [OperationContract]
        void BulkAdapterCategory(List<CooCategoryDTO> newList, List<CooCategoryDTO> updateList, List<int> deleteIds);

        [OperationContract]
        void BulkAdapterCategoryAuth(List<CooCategoryAuthDTO> newList, List<CooCategoryAuthDTO> updateList, List<int> deleteIds);

        [OperationContract]
        void BulkAdapterColumnAuths(List<CooItemColumnAuthView> newList, List<CooItemColumnAuthView> updateList, List<int> deleteIds);

        [OperationContract]
        void BulkAdapterDepartment(List<DepartmentDTO> addList, List<DepartmentDTO> updateList, List<int> deleteIds);

        [OperationContract]
        void BulkAdapterNavigate(List<CooNavigateTagDTO> addList, List<CooNavigateTagDTO> updateList, List<int> deleteIds);

        [OperationContract]
        void BulkAdapterPageAuths(List<CooPageAuthView> addList, List<CooPageAuthView> updateList, List<int> deleteIds);

        [OperationContract]
        void BulkAdapterPageElements(List<CooPageElementDTO> addList, List<CooPageElementDTO> updateList, List<int> deleteIds);

        [OperationContract]
        void BulkAdapterPageEvents(List<CooPageEventDTO> addList, List<CooPageEventDTO> updateList, List<int> deleteIds);

        [OperationContract]
        void BulkAdapterPages(List<CooPageView> addList, List<CooPageView> updateList, List<int> deleteIds, bool flag);

        [OperationContract]
        void BulkAdapterPatterns(List<CooItemPatternView> addList, List<CooItemPatternView> updateList, List<CooItemPatternDTO> deleteList,
            bool flag);

        [OperationContract]
        void BulkAdapterRoles(List<CooItemRoleDTO> addList, List<CooItemRoleDTO> updateList, List<string> deleteRoleNames);

        [OperationContract]
        void BulkAdapterStatus(List<CooStatusDTO> addList, List<CooStatusDTO> updateList, List<int> deleteIds);

        [OperationContract]
        void BulkAdapterTagAuths(List<CooTagAuthDTO> addList, List<CooTagAuthDTO> updateList, List<int> deleteIds);

        [OperationContract]
        void BulkAdapterUsers(List<UserViewDTO> addUsers, List<UserViewDTO> updatedUsers, List<string> deleteUserNames);

        [OperationContract]
        void BulkAdapterViewItems(List<CooViewItemDTO> addList, List<CooViewItemDTO> updateList, List<int> deleteIds);

        [OperationContract]
        void BulkAdapterViewJoins(List<CooViewJoinDTO> addList, List<CooViewJoinDTO> updateList, List<int> deleteIds);

        [OperationContract]
        void BulkAdapterViews(List<CooViewListDTO> addList, List<CooViewListDTO> updateList, List<int> deleteIds);

        [OperationContract]
        void BulkAdapterWorkFlow(List<CyvaVelFlowDTO> addList, List<CyvaVelFlowDTO> updateList, List<int> deleteIds);

        [OperationContract]
        void ChangePassword(string newPassword);

        [OperationContract]
        CompanyDTO GetCurrentCompany();

        [OperationContract]
        List<CooAppDTO> listApps(string filter);

        [OperationContract]
        List<aspnet_UsersInRolesDTO> listAspnet_UsersInRoles(string filter);

        [OperationContract]
        List<CooItemAuthDTO> listAuth(string filter);

        [OperationContract]
        List<CooCategoryDTO> listCategory(string filter);

        [OperationContract]
        List<CooCategoryAuthDTO> listCategoryAuth(string filter);

        [OperationContract]
        List<CooItemColumnAuthDTO> listColumnAuth(string filter);

        [OperationContract]
        List<CooPageElementDTO> listCooPageElements(string filter);

        [OperationContract]
        List<CooPageEventDTO> listCooPageEvents(string filter);

        [OperationContract]
        List<CooPageDTO> listCooPages(string filter);

        [OperationContract]
        List<cUser> listCusers(string filter);

        [OperationContract]
        List<CyvaVelFlowDTO> listCyvaVelFlows(string filter);

        [OperationContract]
        List<DepartmentDTO> listDepartment(string filter);

        [OperationContract]
        List<CooNavigateTagDTO> listNavigate(string filter);

        [OperationContract]
        List<CooPageAuthDTO> listPageAuth(string filter);

        [OperationContract]
        List<CooItemPatternDTO> listPattern(string filter);

        [OperationContract]
        List<CooItemRoleDTO> listRolesDTO(string filter);

        [OperationContract]
        List<CooStatusDTO> listStatus(string filter);

        [OperationContract]
        List<CooStatusDTO> listStatusSplit(int cateId, int patternId);

        [OperationContract]
        List<CooTagAuthDTO> listTagAuth(string filter);

        [OperationContract]
        List<CooTagAuthUserRoleDTO> listTagAuthUserRole(string filter);

        [OperationContract]
        List<CooTagNormalDTO> listTags(string filter);

        [OperationContract]
        List<CooTemplateFileDTO> listTemplates(string filter);

        [OperationContract]
        List<UserViewDTO> listUserView(string filter);

        [OperationContract]
        List<aspnet_UsersDTO> listUsers(string filter);

        [OperationContract]
        List<CooViewItemDTO> listViewItem(string filter);

        [OperationContract]
        List<CooViewJoinDTO> listViewJoins(string filter);

        [OperationContract]
        List<CooViewListDTO> listViewList(string filter);
    }
}
