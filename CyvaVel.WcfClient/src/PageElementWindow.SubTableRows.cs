/*
 * Builds the HTML template text for a repeating sub-table row: a header string of <th> cells and a
 * row string of <td> cells, one pair per item pattern in list order. Each cell gets a {Coo:...}
 * placeholder token chosen by the pattern's pTypeId. MakePart4STR emits "rc"-prefixed tokens.
 * MakePart4STREdit emits "re"-prefixed tokens for the same types, puts an opening <tr> with a tag
 * attribute in front, and writes @a.__c expressions into the Index column. Both methods return the
 * header through an out parameter and end the row with a delete link that calls delRow(this).
 * Their output depends only on their arguments.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CyvaVel.Core;
using CyvaVel.WcfCommon.DTO;
using System.Linq.Expressions;
using MahApps.Metro.Controls;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// PageElementWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PageElementWindow : MetroWindow
    {
        /// <summary>
        /// A pattern whose pTypeId matches none of the branches gets no header cell and no row
        /// cell. An empty list gives an empty partHeader and a return value that is only the delete
        /// cell. Cells use the field name "__c" plus the pattern ID, so a pattern with ID 15 yields
        /// "__c15".
        /// </summary>
        private string MakePart4STR(List<CooItemPatternDTO> list, List<CooItemPatternDTO> listPattern, List<CooViewJoinDTO> listViewJoins, out string partHeader)
        {
            // Cross-joins every view join with every pattern and keeps the pairs where the join's
            // joinPatternId equals the pattern's ID. A pattern referenced by several joins
            // therefore appears once per join. The later lookup uses only the first such pair.
            var listJoin = listViewJoins.SelectMany(c => listPattern, (c, d) => new { c, d }).Where(a => a.c.joinPatternId == a.d.ID).Select(a => new { c = a.c, d = a.d }).ToList();
            partHeader =string.Empty;
            string partTr = string.Empty;
            int i = 0;
            foreach (var itempattern in list)
            {
                i = i + 1;
                // Every handled type adds a header cell of the form <th><span>name:</span></th>.
                // For example, pName "Qty" gives "<th><span>Qty:</span></th>". CheckBox and
                // PublicPermission share the same checkbox token.
                if (itempattern.pTypeId == ConstValue.PatternType.CheckBox || itempattern.pTypeId == ConstValue.PatternType.PublicPermission) //多选框
                {
                    partHeader = partHeader + "<th><span>" + itempattern.pName + ":</span></th>";
                    partTr = partTr + "<td>{Coo:rccheckbox __c" + itempattern.ID + "} </td>";                    
                }
                else if (itempattern.pTypeId == ConstValue.PatternType.MultiSelect) //下拉框
                {
                    partHeader = partHeader + "<th><span>" + itempattern.pName + ":</span></th>";
                    partTr = partTr + "<td>{Coo:rcselect __c" + itempattern.ID + "} </td>";
                }
                else if (itempattern.pTypeId == ConstValue.PatternType.Index) //index
                {
                    partHeader = partHeader + "<th><span>" + itempattern.pName + ":</span></th>";
                    partTr = partTr + "<td><div class=\"index\" ></div> </td>";
                }
                else if (itempattern.pTypeId == ConstValue.PatternType.NamePlus) //用户选择器
                {
                    partHeader = partHeader + "<th><span>" + itempattern.pName + ":</span></th>";
                    // The link passes the same "__c"+ID field name to selectSingleUser, so the
                    // client script can target the select placed in the same cell.
                    partTr = partTr + "<td>{Coo:rcselect __c" + itempattern.ID + "} <a href=\"javascript:void(0);\" onclick=\"selectSingleUser('__c" + itempattern.ID + "')\" >选择</a></td>";
                }
                else if (itempattern.pTypeId == ConstValue.PatternType.Number || itempattern.pTypeId == ConstValue.PatternType.Decimal) //文本
                {
                    partHeader = partHeader + "<th><span>" + itempattern.pName + ":</span></th>";
                    partTr = partTr + "<td>{Coo:rctext __c" + itempattern.ID + "} </td>";
                }                
                else if (itempattern.pTypeId == ConstValue.PatternType.SmallText) //文本框_多关联
                {
                    partHeader = partHeader + "<th><span>" + itempattern.pName + ":</span></th>";
                    // SmallText is the only type whose token depends on listViewJoins. When a join
                    // targets this pattern, a join token built from "__j"+ID and "__cc"+categoryId
                    // replaces the plain text token.
                    var filter = listJoin.Where(x => x.d.ID == itempattern.ID).ToList();
                    if (filter.Count > 0)
                    {
                        // Only the first matching join is checked. An nRelation of 2 or 4 selects
                        // the MultiJoin token, and any other value selects the single Join token.
                        if (filter[0].c.nRelation == 2 || filter[0].c.nRelation == 4)
                        {
                            partTr = partTr + "<td>{Coo:rctextMultiJoin __j" + itempattern.ID + ",__cc" + itempattern.categoryId + " } </td>";
                        }
                        else
                        {
                            partTr = partTr + "<td>{Coo:rctextJoin __j" + itempattern.ID + ",__cc" + itempattern.categoryId + " } </td>";
                        }
                    }
                    else
                    {
                        // With no join, the plain text token is followed by the U marker and then
                        // the R marker. Each marker appears only when its nullable flag holds
                        // true, so null counts as false.
                        string uniqueMark = string.Empty;
                        string requiredMark = string.Empty;
                        if (itempattern.required.HasValue && itempattern.required.Value)
                        {
                            requiredMark = "<i style='color:red'>R</i>";
                        }
                        if (itempattern.isUnique.HasValue && itempattern.isUnique.Value)
                        {
                            uniqueMark = "<i style='color:red'>U</i>";
                        }
                        partTr = partTr + "<td>{Coo:rctext __c" + itempattern.ID + "} " + uniqueMark + requiredMark + "</td>";
                    }
                }
                else if (itempattern.pTypeId == ConstValue.PatternType.Date) //文本日期
                {
                    partHeader = partHeader + "<th><span>" + itempattern.pName + ":</span></th>";
                    partTr = partTr + "<td>{Coo:rcdatebox __c" + itempattern.ID + "} </td>";
                } 
                else if (itempattern.pTypeId == ConstValue.PatternType.HTML) //富文本编辑器
                {
                    partHeader = partHeader + "<th><span>" + itempattern.pName + ":</span></th>";
                    // The leading </tr> closes the row the fragment sits in. The editor then gets
                    // its own row with a two-column cell, and a fresh <tr> reopens for the cells
                    // that follow. The header still receives a single ordinary <th> for this
                    // pattern.
                    partTr = partTr + "</tr><tr><td  colspan=\"2\">{Coo:rceditor __c" + itempattern.ID + "} </td></tr><tr>";
                }
                else if (itempattern.pTypeId == ConstValue.PatternType.Attachments) //多附件
                {
                    partHeader = partHeader + "<th><span>" + itempattern.pName + ":</span></th>";
                    // Multi-attachment uses the same full-width row layout as the HTML editor. Its
                    // cmattachment token is identical in both methods.
                    partTr = partTr + "</tr><tr><td  colspan=\"2\">{Coo:cmattachment __c" + itempattern.ID + "} </td></tr><tr>";
                }
                else if (itempattern.pTypeId == ConstValue.PatternType.Picture) //附件
                {
                    partHeader = partHeader + "<th><span>" + itempattern.pName + ":</span></th>";
                    // Picture stays inline in the current row and uses the single-attachment
                    // token.
                    partTr = partTr + "<td>{Coo:cattachment __c" + itempattern.ID + "} </td>";
                }
                else if (itempattern.pTypeId == ConstValue.PatternType.Inherit)  //单文本：父级   
                {
                    partHeader = partHeader + "<th><span>" + itempattern.pName + ":</span></th>";
                    // Inherit uses the "__j"/"__cc" pair like the join tokens but with the
                    // ctextParent token. It always takes the pattern's own categoryId, in both
                    // methods.
                    partTr = partTr + "<td>{Coo:ctextParent __j" + itempattern.ID + ",__cc" + itempattern.categoryId + "} </td>";
                }
                else if (itempattern.pTypeId == ConstValue.PatternType.MultiUser)  //复选用户选择器
                {
                    partHeader = partHeader + "<th><span>" + itempattern.pName + ":</span></th>";
                    // MultiUser and MultiStatus emit the same cmultiSelect token. Only MultiUser
                    // adds a link, which calls selectUsers with the field name.
                    partTr = partTr + "<td>{Coo:cmultiSelect __c" + itempattern.ID + "}  <a href=\"javascript:void(0);\" onclick=\"selectUsers('__c" + itempattern.ID + "')\" >选择</a></td>";
                }
                else if (itempattern.pTypeId == ConstValue.PatternType.MultiStatus) // area
                {
                    partHeader = partHeader + "<th><span>" + itempattern.pName + ":</span></th>";
                    partTr = partTr + "<td>{Coo:cmultiSelect __c" + itempattern.ID + "} </td>";
                }
            }
            // The delete cell is appended even when no pattern produced a cell. No closing </tr>
            // is added, and no opening <tr> is added in this method.
            partTr += "<td><a href='javascript:void(0);' onclick='delRow(this)'>删除</a></td>";
            return partTr;
        }

        /// <summary>
        /// Mirrors MakePart4STR, with four differences. Tokens carry the "re" prefix where
        /// MakePart4STR uses "rc". SmallText join tokens take the cateid argument instead of the
        /// pattern's categoryId. The Index column carries a visible value and a hidden input. The
        /// result starts with an opening &lt;tr&gt; tag.
        /// </summary>
        private string MakePart4STREdit(List<CooItemPatternDTO> list, int cateid, List<CooItemPatternDTO> listPattern, List<CooViewJoinDTO> listViewJoins, out string partHeader)
        {
            // Same join pairing as in MakePart4STR: one entry per view join whose joinPatternId
            // matches a pattern ID.
            var listJoin = listViewJoins.SelectMany(c => listPattern, (c, d) => new { c, d }).Where(a => a.c.joinPatternId == a.d.ID).Select(a => new { c = a.c, d = a.d }).ToList();
            partHeader = string.Empty;
            string partTr = string.Empty;
            int i = 0;
            // Collects the Index expression that becomes part of the row's tag attribute. It stays
            // empty when list has no Index pattern, which gives tag="tr_".
            string partTreEdit = string.Empty;
            foreach (var itempattern in list)
            {
                i = i + 1;
                if (itempattern.pTypeId == ConstValue.PatternType.CheckBox || itempattern.pTypeId == ConstValue.PatternType.PublicPermission) //多选框
                {
                    partHeader = partHeader + "<th><span>" + itempattern.pName + ":</span></th>";
                    partTr = partTr + "<td>{Coo:recheckbox __c" + itempattern.ID + "} </td>";                    
                }
                else if (itempattern.pTypeId == ConstValue.PatternType.MultiSelect) //下拉框
                {
                    partHeader = partHeader + "<th><span>" + itempattern.pName + ":</span></th>";
                    partTr = partTr + "<td>{Coo:reselect __c" + itempattern.ID + "} </td>";
                }
                else if (itempattern.pTypeId == ConstValue.PatternType.Index) //index
                {
                    partHeader = partHeader + "<th><span>" + itempattern.pName + ":</span></th>";
                    // For ID 7, the div shows the literal text @a.__c7. A hidden input named __c7
                    // carries value @a.__c7 with tag="edit" and v="e". The @ expressions are
                    // written verbatim, not evaluated here.
                    partTr = partTr + "<td><div class=\"index\" >@a.__c" + itempattern.ID + "</div> <input name=\"__c" + itempattern.ID + "\" value=\"@a.__c" + itempattern.ID + "\" tag=\"edit\" v=\"e\" type=\"hidden\"  /></td>";
                    // Assigned rather than appended, so when several Index patterns exist, only
                    // the last one's expression reaches the row tag.
                    partTreEdit = "@(a.__c" + itempattern.ID + ")";
                }
                else if (itempattern.pTypeId == ConstValue.PatternType.NamePlus) //用户选择器
                {
                    partHeader = partHeader + "<th><span>" + itempattern.pName + ":</span></th>";
                    partTr = partTr + "<td>{Coo:reselect __c" + itempattern.ID + "} <a href=\"javascript:void(0);\" onclick=\"selectSingleUser('__c" + itempattern.ID + "')\" >选择</a></td>";
                }
                else if (itempattern.pTypeId == ConstValue.PatternType.Number || itempattern.pTypeId == ConstValue.PatternType.Decimal) //文本
                {
                    partHeader = partHeader + "<th><span>" + itempattern.pName + ":</span></th>";
                    partTr = partTr + "<td>{Coo:retext __c" + itempattern.ID + "} </td>";
                }                
                else if (itempattern.pTypeId == ConstValue.PatternType.SmallText) //文本框_多关联
                {
                    partHeader = partHeader + "<th><span>" + itempattern.pName + ":</span></th>";
                    var filter = listJoin.Where(x => x.d.ID == itempattern.ID).ToList();
                    if (filter.Count > 0)
                    {
                        if (filter[0].c.nRelation == 2 || filter[0].c.nRelation == 4)
                        {
                            // Unlike MakePart4STR, the "__cc" part here comes from the cateid
                            // parameter, so every joined SmallText cell in the row shares one
                            // category number.
                            partTr = partTr + "<td>{Coo:retextMultiJoin __j" + itempattern.ID + ",__cc" + cateid + " } </td>";
                        }
                        else
                        {
                            partTr = partTr + "<td>{Coo:retextJoin __j" + itempattern.ID + ",__cc" + cateid + " } </td>";
                        }
                    }
                    else
                    {
                        string uniqueMark = string.Empty;
                        string requiredMark = string.Empty;
                        if (itempattern.required.HasValue && itempattern.required.Value)
                        {
                            requiredMark = "<i style='color:red'>R</i>";
                        }
                        if (itempattern.isUnique.HasValue && itempattern.isUnique.Value)
                        {
                            uniqueMark = "<i style='color:red'>U</i>";
                        }
                        // The marker order is the same as in MakePart4STR: U before R, each
                        // present only for a true flag.
                        partTr = partTr + "<td>{Coo:retext __c" + itempattern.ID + "} " + uniqueMark + requiredMark + "</td>";
                    }
                }
                else if (itempattern.pTypeId == ConstValue.PatternType.Date) //文本日期
                {
                    partHeader = partHeader + "<th><span>" + itempattern.pName + ":</span></th>";
                    partTr = partTr + "<td>{Coo:redatebox __c" + itempattern.ID + "} </td>";
                } 
                else if (itempattern.pTypeId == ConstValue.PatternType.HTML) //富文本编辑器
                {
                    partHeader = partHeader + "<th><span>" + itempattern.pName + ":</span></th>";
                    // Same row break as in MakePart4STR: close the row, add a full-width editor
                    // row, then reopen a row. The header still gets one cell.
                    partTr = partTr + "</tr><tr><td  colspan=\"2\">{Coo:reeditor __c" + itempattern.ID + "} </td></tr><tr>";
                }
                else if (itempattern.pTypeId == ConstValue.PatternType.Attachments) //多附件
                {
                    partHeader = partHeader + "<th><span>" + itempattern.pName + ":</span></th>";
                    partTr = partTr + "</tr><tr><td  colspan=\"2\">{Coo:cmattachment __c" + itempattern.ID + "} </td></tr><tr>";
                }
                else if (itempattern.pTypeId == ConstValue.PatternType.Picture) //附件
                {
                    partHeader = partHeader + "<th><span>" + itempattern.pName + ":</span></th>";
                    partTr = partTr + "<td>{Coo:cattachment __c" + itempattern.ID + "} </td>";
                }
                else if (itempattern.pTypeId == ConstValue.PatternType.Inherit)   //单文本：父级   
                {
                    partHeader = partHeader + "<th><span>" + itempattern.pName + ":</span></th>";
                    // Inherit ignores cateid and keeps using the pattern's own categoryId, unlike
                    // the SmallText join tokens above.
                    partTr = partTr + "<td>{Coo:ctextParent __j" + itempattern.ID + ",__cc" + itempattern.categoryId + "} </td>";
                }
                else if (itempattern.pTypeId == ConstValue.PatternType.MultiUser)  //复选用户选择器
                {
                    partHeader = partHeader + "<th><span>" + itempattern.pName + ":</span></th>";
                    partTr = partTr + "<td>{Coo:cmultiSelect __c" + itempattern.ID + "}  <a href=\"javascript:void(0);\" onclick=\"selectUsers('__c" + itempattern.ID + "')\" >选择</a></td>";
                }
                else if (itempattern.pTypeId == ConstValue.PatternType.MultiStatus) // area
                {
                    partHeader = partHeader + "<th><span>" + itempattern.pName + ":</span></th>";
                    partTr = partTr + "<td>{Coo:cmultiSelect __c" + itempattern.ID + "} </td>";
                }
            }
            // Wraps the cells in an opening row tag keyed by the Index expression and appends the
            // delete cell. For Index ID 7 the result begins with <tr tag="tr_@(a.__c7)">. No
            // closing </tr> is added.
            partTr = "<tr tag=\"tr_" + partTreEdit + "\">" + partTr + "<td><a href='javascript:void(0);'  onclick='delRow(this)'>删除</a></td>";
            return partTr;
        }
    }
}
