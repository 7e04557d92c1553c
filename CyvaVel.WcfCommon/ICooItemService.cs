using System;
using System.Collections.Generic;
using System.ServiceModel;
using CyvaVel.WcfCommon.DTO;

namespace CyvaVel.WcfCommon
{
    /// <summary>
    /// Records (items) of a category, their logs and the message board.
    /// </summary>
    [ServiceContract]
    public interface ICooItemService
    {
        [OperationContract]
        bool CheckUnique(string value, CooItemPatternDTO pattern, int itemId);

        [OperationContract]
        bool CreateMSG(CooMessageRWDTO message, List<CooTagAuthListDTO> authTags);

        [OperationContract]
        void DeleteItemByID(int itemId, int cateId);

        [OperationContract]
        string DetailCooItem(int itemId, int pageId, out List<CooItemJoinDTO> joins, out Dictionary<int, List<string>> actions);

        [OperationContract]
        void FakeDeleteItemByID(List<int> itemIds, int cateId);

        [OperationContract]
        void Fileback(int messageId);

        [OperationContract]
        void FindBack(List<int> itemIds, int cateId);

        [OperationContract]
        List<CooItemLogDTO> GetLogByItemId(int itemId, int cateId);

        [OperationContract]
        List<CyvaVelFlowLogDTO> GetWorkFlowLogByItemId(int itemId, int cateId);

        [OperationContract]
        DynamicPage ListCooItem(List<SearchCondition> conditions, int cateId, int pageIndex, int pageSize, List<CooItemPatternDTO> patterns,
            List<CooViewJoinDTO> viewJoins, out Dictionary<string, string> joinItems, int statisticPageId, int pageId);

        [OperationContract]
        DynamicPage ListCooItem2(List<SearchCondition> conditions, int cateId, int pageIndex, int pageSize,
            out Dictionary<string, List<string>> dict, int pageId, Dictionary<int, List<SearchCondition>> relatedConditions);

        [OperationContract]
        List<string> ListCooItemGroup(List<SearchCondition> conditions, int pTypeId, List<CooViewJoinDTO> viewJoins, int statisticPageId,
            int pageIndex, int pageSize, List<GroupCondition> groupConditions);

        [OperationContract]
        CooMessageRWListDTO ListCooMessage(List<LogSearchCondition> conditions, int cateId, int pageIndex, int pageSize);

        [OperationContract]
        int ListCount(int cateId);

        [OperationContract]
        bool ReplyMessage(CooMessageRWDTO reply);

        [OperationContract]
        List<CooMessageRWDTO> SingleMessage(int messageId, bool flag);

        [OperationContract]
        bool TestListCooItem(List<SearchCondition> conditions, int cateId, List<CooItemPatternDTO> patterns, List<CooViewJoinDTO> viewJoins,
            int pageId, string eventSource);

        [OperationContract]
        bool TestSearch(List<SearchCondition> conditions, int cateId, int pageIndex, int pageSize, List<CooItemPatternDTO> patterns,
            List<CooViewJoinDTO> viewJoins, int pageId, string eventSource);

        [OperationContract]
        void UpdateComplexItem(int pageId, ListItemValuePair item, Dictionary<int, int> deletedPages);

        [OperationContract]
        bool UpdateCooItem(ListItemValuePair item, int pageId);

        [OperationContract]
        string bulkCreateItem(List<ListItemValuePair> items, int cateId, int pageId);

        [OperationContract]
        string bulkUpdateItem(Dictionary<int, List<ItemValuePair>> values, int cateId, List<ListItemValuePair> updateList, int pageId);

        [OperationContract]
        List<CooCacheTimeDTO> startCache();

        [OperationContract]
        bool updateCreateItem(List<ListItemValuePair> items, int pageId);
    }
}
