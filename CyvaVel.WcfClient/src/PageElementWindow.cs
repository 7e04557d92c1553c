/*
 * Generates Razor template text for one page's editable list. The returned string declares a typed
 * list-context variable, and the out parameter carries the HTML markup that loops over it. The
 * page's patterns are collected in element order and passed with the category's view joins to two
 * row builders, whose outputs are spliced into that markup.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Runtime.Serialization.Json;
using CyvaVel.WcfCommon.DTO;
using System.IO.Compression;
using CyvaVel.WcfClient.ClientCore;

namespace CyvaVel.WcfClient
{
    public partial class PageElementWindow 
    {
        private string ComplexEditTemplateList(CooPageDTO cp, List<CooPageElementDTO> elements, List<CooItemPatternDTO> pats, out string part2STR)
        {
            string retStr = string.Empty;
            part2STR = string.Empty;

            // Keeps only elements on this page and yields their matching patterns sorted by
            // eorder; an element whose patternId matches no pattern is dropped.
            var ele_pats = (from c in elements
                            from d in pats
                            where c.patternId == d.ID && c.pageId == cp.ID
                            orderby c.eorder
                            select d).ToList();

            // cp.categoryId must be set, because .Value throws when it is null.
            List<CooViewJoinDTO> listViewJoins = CacheDataService.listViewJoins(cp.categoryId.Value);

            var part1STR = string.Empty;
            var part1STR2 = string.Empty;


            // Builds the per-record edit row; its out value holds the header cells for the table's
            // first row.
            var part3STR = MakePart4STREdit(ele_pats, cp.categoryId.Value, pats, listViewJoins, out part1STR);
            var category = CacheDataService.listCategory().Find(x => x.ID == cp.categoryId.Value);


            //产生新列表模板

            var part2STR2 = MakePart4STR(ele_pats, pats, listViewJoins, out part1STR2);


            // With cp.ID 7 this declares __M7 from __M.ctx("__p7"), the same id the div below
            // carries, linking the context to its markup.
            retStr += " \r\n                                       ListContext2 __M" + cp.ID + " = __M.ctx(\"__p" + cp.ID + "\") as ListContext2;";
            // The foreach writes one edit row per item in __M{ID}.C; when C is empty, the row from
            // MakePart4STR is written instead.
            part2STR = "<div id=\"__p" + cp.ID + "\" class=\"page\" meta=\"\" tag=\"list\" >   \r\n                          <div class=\"btn_01\" style=\"float:right;padding:3px;\">\r\n                                                                    <a class=\"fs14\" href=\"#\" onclick=\"addChild('__p" + cp.ID + "')\"  > 添加 </a>\r\n                                          <input type=\"hidden\" id=\"del_" + cp.ID + "\"  v=\"e\" value=\"\" />\r\n                                                            </div>\r\n\r\n                                                            <table cellpadding=\"3\" cellspacing=\"3\"  id=\"table_" + cp.ID + "\">\r\n                                                            <tr>" + part1STR + "</tr>\r\n                                                   @{\r\n                                                    \r\n                                                     foreach(dynamic a in __M" + cp.ID + ".C)\r\n                                                      {\r\n                                                        " + part3STR + "</tr>\r\n                                                      }\r\n                                                      if (__M" + cp.ID + ".C.Count==0)\r\n                                                      {\r\n                                                         <tr>" + part2STR2 + "</tr>\r\n                                                      }\r\n                                                     \r\n                                                   }\r\n                                                     </table></div>";

            // Only the declaration is returned, so callers must read part2STR for the markup.
            return retStr;
        }
    }
}
