/*
 * Builds the edit form for one page of type single: an HTML table whose cells hold {Coo:...}
 * tokens chosen by each element's pattern type, placed two per row in element order. The layout
 * goes out through part2STR, extra select scripts from makeSubSelect and makeSubMultiSelect go out
 * through jsSelect, and the return value is one line declaring EditContext __M{page ID} from the
 * context of the page's div. Join data for small text fields comes from
 * CacheDataService.listViewJoins for the page's category, matched against the given patterns.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Dynamic;
using System.Runtime.Serialization.Json;
using Newtonsoft.Json;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfCommon.DTO;
using MahApps.Metro.Controls;
using CyvaVel.WcfCommon.Entities;






namespace CyvaVel.WcfClient {
    /// <summary>
    /// Interaction logic for PageElementWindow.xaml
    /// </summary>
    public partial class PageElementWindow : MetroWindow {
       
        /// <summary>
        /// cp.categoryId must have a value, because the join lookup reads categoryId.Value, which
        /// throws InvalidOperationException when it is null.
        /// </summary>
        private string ComplexEditTemplateSingle(CooPageDTO cp,
            List<CooPageElementDTO> elements,
            List<CooItemPatternDTO> pats,out string part2STR,out string jsSelect) {
            string st = string.Empty;
            // The div id __p{ID} is the same name the returned declaration passes to __M.ctx, and
            // the header cell refers to the same __M{ID} name, so all three must change together.
            part2STR = "<div id=\"__p" + cp.ID + @""" class=""page"" tag=""single""  meta="""" > " +
                 @"<table width=""100%"" class=""createTable"" cellspacing=""0"" cellpadding=""3"" border=""0"">" +
                 "<tbody>\r\n                              <tr><th colspan=3>@__M"+cp.ID+".pageName</th></tr><tr>";
            string js = string.Empty;
            int ix = 0;
            jsSelect = string.Empty;
            // Pairs each join of the page's category with the pattern it points to through
            // joinPatternId; joins whose pattern is not in pats drop out, and the Select rebuilds
            // the same pair.
            var vl = CacheDataService.listViewJoins(cp.categoryId.Value).SelectMany(d => pats, (c, d) => new {c,d })
                .Where(a => a.c.joinPatternId == a.d.ID)
                .Select(a => new { c = a.c, d = a.d })
                .ToList();
            // Keeps only this page's elements whose pattern exists, so elements with no pattern
            // are dropped, and a pattern listed twice yields the element twice.
            var el = elements.SelectMany(c => pats, (c, d) => new { c, d })
                .Where(a => a.c.patternId == a.d.ID && a.c.pageId == cp.ID)
                .Select(a => new { c = a.c, a.c.ID, y1 = a.d, a.d.pTypeId })
                .OrderBy(x => x.c.eorder).ToList();
             // ix numbers the elements from 1 as each is emitted and drives the row and divider
             // breaks after the switch.
             foreach(var x in el){
                ix++;
                switch(x.pTypeId){
                    // Check box and public permission patterns share one checkbox cell.
                    case ConstValue.PatternType.CheckBox:
                    case ConstValue.PatternType.PublicPermission:
                                part2STR += @"<td><span>" + x.y1.pName + @":</span>" +
                          "{Coo:checkbox __c" + x.y1.ID + "} </td>";
                                            break;
                                        // A multi select also appends the script from
                                        // makeSubSelect to jsSelect, so each such element adds one
                                        // fragment.
                                        case ConstValue.PatternType.MultiSelect:
                                            part2STR += @"<td><span>" + x.y1.pName + @":</span>" +
                          "{Coo:eselect __c" + x.y1.ID + "} </td>";
                                            jsSelect += makeSubSelect(x.y1);
                                            break;
                                        // NamePlus pairs a user select with a link that calls
                                        // selectSingleUser on the field's __c id.
                                        case ConstValue.PatternType.NamePlus:
                                            part2STR += @"<td><span>" + x.y1.pName + @":</span>" +
                                "{Coo:eselectUser __c" + x.y1.ID + "} " +
                                "<a href=\"javascript:void(0);\" onclick=\"selectSingleUser('__c"+x.y1.ID+"')\" >选择</a> </td>";
                                            break;
                                        case ConstValue.PatternType.Number:
                                        case ConstValue.PatternType.Decimal:
                                            part2STR += @"<td><span>" + x.y1.pName + @":</span>" +
                                "{Coo:etext __c" + x.y1.ID + "} </td>";

                                            break;
                                        case ConstValue.PatternType.SmallText :
                                            // vj holds the category joins that point at this
                                            // pattern; only the first one decides the cell kind.
                                            var vj = vl.Where(a => a.c.joinPatternId == x.y1.ID)
                                                .ToList();
                                            
                                            if (vj.Count > 0)
                                            {
                                                // An nRelation of 2 or 4 gives etextMultiJoin and
                                                // any other value gives etextJoin; both name the
                                                // field __j{ID} and pass the pattern's own category
                                                // as __cc, unlike Inherit, which passes the page's
                                                // category.
                                                if (vj[0].c.nRelation == 2||vj[0].c.nRelation==4)
                                                {
                                                    part2STR += @"<td><span>" + x.y1.pName + @":</span>" +
                                                    "{Coo:etextMultiJoin __j" + x.y1.ID + ",__cc" + x.y1.categoryId + " } </td>";

                                                }
                                                else
                                                {
                                                    part2STR += @"<td><span>" + x.y1.pName + @":</span>" +
                                                    "{Coo:etextJoin __j" + x.y1.ID + ",__cc" + x.y1.categoryId + " } </td>";
                                                }
                                            }
                                            else
                                            {

                                                // Nullable flags count as false when null, and only
                                                // true adds a red marker; uqa is appended before
                                                // uqaf, so a field that is both unique and required
                                                // shows U then R.
                                                string uqa = string.Empty;
                                                string uqaf = string.Empty;
                                                if (x.y1.required != null)
                                                {
                                                    if (x.y1.required.Value)
                                                    {
                                                        uqaf = "<i style='color:red'>R</i>";
                                                    }
                                                }
                                                if (x.y1.isUnique != null)
                                                {
                                                    if (x.y1.isUnique.Value)
                                                    {
                                                        uqa = "<i style='color:red'>U</i>";
                                                    }
                                                }



                                                part2STR += @"<td><span>" + x.y1.pName + @":</span>" +
                                                "{Coo:etext __c" + x.y1.ID + "} "+uqa+uqaf+"</td>";
                                            }
                                                                   
                                    break;
                                case ConstValue.PatternType.Date:
                                    part2STR += @"<td><span>" + x.y1.pName + @":</span>" +
                                        "{Coo:edatebox __c" + x.y1.ID + "} </td>";

                                    break;
                                // HTML and attachment fields close the current row, take a
                                // full-width cell of their own and open a new row, yet they still
                                // count toward ix.
                                case ConstValue.PatternType.HTML:
                                    part2STR += @"</tr><tr><td  colspan=""2"">" + x.y1.pName + @":<br/>" +
                                       "{Coo:eeditor __c" + x.y1.ID + "} </td></tr><tr>";

                                    break;
                                
                                case ConstValue.PatternType.Attachments:
                                    part2STR += @"</tr><tr><td  colspan=""2"">" + x.y1.pName + @":<br/>" +
                                        "{Coo:mattachment __c" + x.y1.ID + "} </td></tr><tr>";

                                    break;
                                case ConstValue.PatternType.Picture:
                                    part2STR += @"<td><span>" + x.y1.pName + @":</span>" +
                                        "{Coo:attachment __c" + x.y1.ID + "} </td>";

                                    break;
                                // Url fields show the value as text @M.C.__c{ID} and carry the
                                // same value in a hidden input marked tag edit, so the value sits
                                // in the form without a visible input box.
                                case ConstValue.PatternType.Url:
                                    part2STR += @"<td><span>" + x.y1.pName + @":</span>@M.C.__c" + x.y1.ID + "  </td>" +
                                       "<input type=\"hidden\" id=\"__c" + x.y1.ID + "\" name=\"__c" + x.y1.ID + "\" tag=\"edit\" v=\"e\" value=\"@M.C.__c" + x.y1.ID + "\" />";

                                    break;
                                
                                // Inherit passes the page's category cp.categoryId rather than the
                                // pattern's categoryId.
                                case ConstValue.PatternType.Inherit:
                                    part2STR += @"<td><span>" + x.y1.pName + @":</span>" +
                                        "{Coo:etextParent __j" + x.y1.ID + ",__cc" + cp.categoryId + "} </td>";
                                    break;
                                case ConstValue.PatternType.MultiUser:
                                    part2STR += @"<td><span>" + x.y1.pName + @":</span>" +
                                "{Coo:multiSelect __c" + x.y1.ID + "} " +
                                "<a href=\"javascript:void(0);\" onclick=\"selectUsers('__c" + x.y1.ID + "')\" >选择</a> </td>";
                                    break;
                                // MultiStatus uses the same multiSelect token as MultiUser but has
                                // no user link and takes its script from makeSubMultiSelect.
                                case ConstValue.PatternType.MultiStatus:
                                    part2STR += @"<td><span>" + x.y1.pName + @":</span>" +
                          "{Coo:multiSelect __c" + x.y1.ID + "} </td>";
                                    jsSelect += makeSubMultiSelect(x.y1);
                                    break;
                }

                // Closes the row after every second element; with three elements ix runs 1, 2, 3,
                // giving one break after the second, and the third sits alone until the closing
                // tags. A type that matches no case adds no cell but still counts.
                if (ix % 2 == 0)
                {
                    part2STR += "</tr><tr>";
                }
                // Every tenth element also gets a dotted rule row; at ix 10 both checks pass, so
                // the rule comes right after the row break.
                if(ix%10==0){
                    part2STR += "<td colspan='2'><hr style=\"border-top: dotted 1px;\"  /></td></tr><tr>";
                }
             }
            // Closes the last open row, which has no cells when the element count is even.
            part2STR += "</tr></tbody></table></div>";
            // st stays empty, so the result is just the declaration line, and its __p id must
            // match the div id built above.
            return st + " \r\n                                      EditContext __M"+cp.ID+" = __M.ctx(\"__p"+cp.ID+"\") as EditContext;";
        }




    }
}
