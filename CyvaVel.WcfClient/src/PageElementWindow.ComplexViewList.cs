/*
 * Generates the template text for one list-type page, in which every view of the page becomes a
 * table column and every field pattern assigned to a view is rendered inside that column's cell.
 * It returns a single C# statement that declares the page's ListContext2 variable. Through
 * part2STR it also returns the Razor-style markup that loops over that variable's rows. The markup
 * refers to __M plus the page ID, a name declared only by the returned statement, so the two
 * strings only work when placed together with the statement first. Views, view items and patterns
 * come from CacheDataService and from the element and pattern lists passed in.
 */
using CyvaVel.WcfClient.ClientCore;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;
using MahApps.Metro.Controls;
using Microsoft.SqlServer.Server;
using System.Windows.Controls;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// PageElementWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PageElementWindow : MetroWindow
    {
        /// <summary>
        /// elements and pats are only read, to find the patterns that this page's elements use.
        /// cp.categoryId must have a value, because the view items are looked up by it and .Value
        /// on an empty nullable throws InvalidOperationException.
        /// </summary>
        private string ComplexViewTemplateList(CooPageDTO cp, List<CooPageElementDTO> elements, List<CooItemPatternDTO> pats,out string part2STR)
        {

            string str = string.Empty;
            part2STR = string.Empty;
            // Views are sorted by vorder, and both the header loop and the cell loop walk this
            // same list. That keeps each header in line with its cells.
            var views = CyvaVel.WcfClient.ClientCore.CacheDataService.ListViews().Where(x => x.pageId == cp.ID).OrderBy(y => y.vorder).ToList();

            // A pattern is kept once for every element of this page that references it. If two
            // elements on the page point to the same pattern, it appears twice here, and each view
            // item that uses it joins twice later.
            List<CooItemPatternDTO> listPattern = (from c in pats from d in elements where c.ID == d.patternId && d.pageId==cp.ID select c).ToList();
            


            // For page ID 5 this emits "ListContext2 __M5 = __M.ctx("__p5") as ListContext2;". The
            // context key "__p5" matches the id of the div opened on the next line.
            str += " \r\n                                       ListContext2 __M" + cp.ID + " = __M.ctx(\"__p" + cp.ID + "\") as ListContext2;";



            // The outer div and table are opened here, but they are not closed until the
            // statistics row at the end. Every step in between only appends rows.
            part2STR += "<div id=\"__p" + cp.ID + "\" class=\"page\" meta=\"\" tag=\"list\" > <table width=\"100%\" id =\"table_" + cp.ID + "\" cellspacing=\"0\" cellpadding=\"3\" border=\"0\"><tbody><tr>  ";
            var isFirst = true;
            foreach (var v in views)
            {
                // Only the first header cell also shows the page name. With views "A" and "B" on
                // page 5 the header row is "<th>@__M5.pageName /A</th><th>B</th>".
                if (isFirst)
                {
                    part2STR += "<th>@__M" + cp.ID + ".pageName /" + v.panelName + "</th>";
                    isFirst = false;
                }
                else
                {
                    part2STR += "<th>" + v.panelName + "</th>";
                }
            }
            part2STR += "</tr>";
 
            // Each result row carries the view item's own vorder, not the view's. That value
            // decides the order of fields inside one cell.
            var viewItems = CacheDataService.listViewItems(cp.categoryId.Value);
            // The three-way join keeps only the items whose view belongs to this page and whose
            // pattern is used by this page's elements. Items for other pages or unused patterns
            // are dropped.
            var sd = (from c in views
                      from d in viewItems
                      from l in listPattern
                      where c.ID == d.viewId && d.patternId == l.ID
                      select new { l.pTypeId, l.pName, l.eName, d.viewId, d.vorder, d.patternId } into y
                      orderby y.viewId
                      select y).ToList();

            var str2 = string.Empty;
            var isFirst2 = true;

            // str2 is built once and becomes the body of one table row. The generated foreach
            // repeats it for every record a.
            foreach (var v in views)
            {
                // A view with no matching items gives an empty listP, which still yields an empty
                // td. The column therefore stays aligned with its header.
                var listP = sd.Where(x => x.viewId == v.ID).OrderBy(y => y.vorder).ToList();

                str2 += "<td>";

                // Only the first column's content is wrapped in a div. isFirst2 is cleared after
                // that cell is closed further down.
                if (isFirst2)
                {

                    str2 += "<div  >";

                }

                // A single field is written inline with no label. Two or more fields are written
                // as labelled rows in a nested table instead.
                if (listP.Count == 1)
                {
                    for (int j = 0; j < listP.Count; j++)
                    {
                        switch (listP[j].pTypeId)
                        {
                            case ConstValue.PatternType.MultiStatus:
                            case ConstValue.PatternType.MultiUser:
                                // Each case reads the record's field named __c followed by the
                                // pattern ID. The P helper chosen depends on the pattern type.
                                str2 += " @(P.LN(a.__c" + listP[j].patternId + "))";
                                break;
                            case ConstValue.PatternType.SmallText:
                                // In this single-field layout, SmallText also emits a hidden input
                                // that carries the same value, with tag="edit". The multi-field
                                // layout below writes the value only.
                                str2 += " @(a.__c" + listP[j].patternId + ")  <input type=\"hidden\"  name=\"__c" + listP[j].patternId + "\" tag=\"edit\" v=\"e\" value=\"@(a.__c" + listP[j].patternId + ")\" />";
                                break;
                            case ConstValue.PatternType.Number:
                            case ConstValue.PatternType.TextArea:
                            case ConstValue.PatternType.CheckBox:
                            case ConstValue.PatternType.Index:
                                str2 += " @(a.__c" + listP[j].patternId + ") ";
                                break;
                            case ConstValue.PatternType.HTML:
                                str2 += " @(P.HTMLSUB(a.__c" + listP[j].patternId + ",250)) ";
                                break;
                            case ConstValue.PatternType.Date:
                                str2 += " @(P.SD(a.__c" + listP[j].patternId + "))";
                                break;
                            case ConstValue.PatternType.Picture:
                                // The Razor code block declares a local named "a" plus eName, so
                                // eName has to form a valid identifier. The block then writes that
                                // local's value.
                                str2 += " @{\r\n                                                          var a" + listP[j].eName + " = P.IMG(a.__c" + listP[j].patternId + ");                                          \r\n                                                             @a" + listP[j].eName + "\r\n                                                         }";
                                break;
                            case ConstValue.PatternType.MultiSelect:
                                str2 += " @(P.N(a.__c" + listP[j].patternId + "))<br />";
                                break;
                            case ConstValue.PatternType.MultiSelectWord:
                                str2 += "@(P.N(a.__c" + listP[j].patternId + "))<br />";
                                break;
                            case ConstValue.PatternType.NamePlus:
                                str2 += "@(a.__c" + listP[j].patternId + ".XingMing)<br />";
                                break;
                            // Type ids 17, 14 and 18 are matched as plain numbers, not enum
                            // members; 17 is cast to List<CooTagNormalDTO> when rendered, so
                            // the field must hold that type.
                            case ConstValue.PatternType.Tag:
                                str2 += "标签:  @{\r\n                                                                    var _t_" + listP[j].eName + " = (List<CooTagNormalDTO>)(a.__c" + listP[j].patternId + ");\r\n                                                                    foreach (var b in _t_" + listP[j].eName + ")\r\n                                                                    {                            \r\n                                                                        <span  class=\"vtag\" >  @b.tagName</span>                          \r\n                                                                    }\r\n                                                              }\r\n                                                              ";
                                break;
                            case ConstValue.PatternType.Join:
                            case ConstValue.PatternType.Inherit:
                                str2 += "@(a.__c" + listP[j].patternId + ")<br />";
                                break;
                            // A pattern type not listed here adds nothing, so the cell is left
                            // empty.
                            default:
                                break;
                        }
                    }
                }
                else if (listP.Count > 1)
                {
                    // Each field becomes its own row, labelled with pName. The HTML,
                    // MultiSelectWord, NamePlus, Join, Inherit and Picture cases leave the label
                    // out.
                    str2 += "<table><tbody>";
                    for (int j = 0; j < listP.Count; j++)
                    {
                        switch (listP[j].pTypeId)
                        {

                            case ConstValue.PatternType.MultiStatus:
                            case ConstValue.PatternType.MultiUser:
                                str2 += "<tr><td><span>" + listP[j].pName + ": </span>@(P.LN(a.__c" + listP[j].patternId + "))</td></tr>";

                                break;
                            case ConstValue.PatternType.SmallText:
                            case ConstValue.PatternType.Number:
                            case ConstValue.PatternType.TextArea:
                            case ConstValue.PatternType.CheckBox:
                            case ConstValue.PatternType.Index:


                                str2 += "<tr><td><span>" + listP[j].pName + ": </span>@(a.__c" + listP[j].patternId + ") </td></tr>";
                                break;
                            case ConstValue.PatternType.HTML:
                                str2 += "<tr><td>@(P.HTMLSUB(a.__c" + listP[j].patternId + ",250)) </td></tr>";
                                break;
                            case ConstValue.PatternType.Date:
                                str2 += "<tr><td><span>" + listP[j].pName + ": </span>@(P.SD(a.__c" + listP[j].patternId + "))</td></tr>";
                                break;
                            case ConstValue.PatternType.Picture:
                                // The local declared from eName is wrapped in its own row inside
                                // the Razor code block.
                                str2 += " @{\r\n                                                          var a" + listP[j].eName + " = P.IMG(a.__c" + listP[j].patternId + ");                                          \r\n                                                             <tr><td>@a" + listP[j].eName + "</td></tr>\r\n                                                         }";
                                break;
                            case ConstValue.PatternType.MultiSelect:
                                str2 += "<tr><td><span>" + listP[j].pName + ": </span>@(P.N(a.__c" + listP[j].patternId + ")) </td></tr>";
                                break;
                            case ConstValue.PatternType.MultiSelectWord:
                                str2 += "<tr><td>@(P.N(a.__c" + listP[j].patternId + "))</td></tr>";
                                break;
                            case ConstValue.PatternType.NamePlus:
                                str2 += "<tr><td>@(a.__c" + listP[j].patternId + ".XingMing)</td></tr>";
                                break;
                            case ConstValue.PatternType.Tag:
                                // As in the single-field branch, the variable is named from eName,
                                // so each tag field in the row block gets its own.
                                str2 += "<tr><td>标签:  @{\r\n                                                                    var _t_" + listP[j].eName + " = (List<CooTagNormalDTO>)(a.__c" + listP[j].patternId + ");\r\n                                                                    foreach (var b in _t_" + listP[j].eName + ")\r\n                                                                    {                            \r\n                                                                        <span   class=\"vtag\" >  @b.tagName</span>                          \r\n                                                                    }\r\n                                                              }\r\n                                                               </td></tr>";
                                break;
                            case ConstValue.PatternType.Join:
                            case ConstValue.PatternType.Inherit:
                                str2 += "<tr><td>@(a.__c" + listP[j].patternId + ")</td></tr>";
                                break;
                            default:
                                break;
                        }

                    }
                    
                }
                // This closes the nested table opened for the multi-field case. The check repeats
                // the same condition as the branch above.
                if (listP.Count > 1)
                {
                    str2 += "</tbody></table>";
                }


                // The div is closed before the td, matching the order used when it was opened in
                // the first cell.
                if (isFirst2)
                {
                    str2 += "</div>";                    
                    isFirst2 = false;
                }

                str2 += "</td>";
            }

            // str2 is placed inside a foreach over the context's C collection with a dynamic
            // variable named a. That is why every field expression above starts with "a.__c".
            part2STR += "  @{\r\n                                              foreach (dynamic a in __M" + cp.ID + ".C)\r\n                                              {\r\n                                                 <tr > " + str2 + "  </tr>    \r\n                                              }      \r\n                                         }";


            // The statistics row uses a fixed colspan of 20 rather than the number of views. This
            // row also closes the tbody, table and div opened at the start.
            part2STR += "<tr><td colspan=\"20\"> 统计： @__M" + cp.ID + ".statisticStr </td></tr></tbody></table></div>";


            // Only the declaration statement is returned here. All the markup goes back to the
            // caller through part2STR.
            return str;
        }
   

    }
}
