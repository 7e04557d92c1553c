/*
 * Declares data lookups that return lists of page, page-element and page-event DTOs; the page and
 * page-element lookups also have overloads taking a category id.
 */
using System.Collections.Generic;
using CyvaVel.WcfCommon.DTO;

namespace CyvaVel.WcfClient.ClientCore
{
    public interface ICacheDataService
    {
        List<CooPageDTO> listCooPageDTOs();
        List<CooPageDTO> listCooPageDTOs(int cateId);
        List<CooPageElementDTO> listCooPageElementDTOs();
        List<CooPageElementDTO> listCooPageElementDTOs(int cateId);
        List<CooPageEventDTO> listCooPageEvenDTOs();
    }
}
