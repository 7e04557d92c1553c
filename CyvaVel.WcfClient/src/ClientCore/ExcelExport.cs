/*
 * Writes data to a new Excel workbook at a destination path using the Open XML SDK, and types
 * every cell as a string. ExportDynamicList builds one sheet. Its header row holds the pattern
 * names sorted by ID, and each list item becomes a row whose cells are read through reflection
 * from properties named v plus the pattern's position, then formatted by the pattern's type ID.
 * ExportDataSet builds one sheet per DataTable, with column names as headers and each value
 * converted with ToString. Both methods create the workbook part, its Sheets collection and each
 * worksheet part before appending rows, and the file is written when the using block disposes the
 * document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections.Concurrent;
using System.Linq;
using System.Data;
using System.Reflection;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using CyvaVel.WcfCommon.DTO;

namespace CyvaVel.WcfClient.ClientCore
{
    public class ExcelExport
    {
        public ExcelExport() { }

        /// <summary>
        /// Items in dlist must expose properties v0, v1 and so on, matching the pattern positions.
        /// pats is reassigned to a sorted copy, so the caller's list keeps its order.
        /// </summary>
        public void ExportDynamicList(List<object> dlist, List<CooItemPatternDTO> pats, string destination)
        {
            //明确pattern的处理顺序
            pats = pats.OrderBy(x => x.ID).ToList();
            // Maps each pattern ID to its position after sorting. For example, IDs 7, 3 and 9 sort
            // to 3, 7 and 9, so pattern 9 is read from property v2. A duplicate ID makes Add throw
            // before any file is created.
            Dictionary<int, int> patIndexs = new Dictionary<int, int>();
            for (int i = 0; i < pats.Count; i++)
            {
                patIndexs.Add(pats[i].ID, i);
            }

            using (SpreadsheetDocument document = SpreadsheetDocument.Create(destination, SpreadsheetDocumentType.Workbook))
            {
                document.AddWorkbookPart();
                document.WorkbookPart.Workbook = new Workbook();
                /*把pattern放在第一行*/
                document.WorkbookPart.Workbook.Sheets = new Sheets();
                uint sheetId = 1;//这个sheetID的用法有严格要求，从1开始，递增1
                WorksheetPart sheetPart = document.WorkbookPart.AddNewPart<WorksheetPart>();
                SheetData sheetData = new SheetData();
                sheetPart.Worksheet = new Worksheet(sheetData);
                Sheets excelSheets = document.WorkbookPart.Workbook.GetFirstChild<Sheets>();
                string relationshipId = document.WorkbookPart.GetIdOfPart(sheetPart);
                // The Sheets collection was just created empty, so this branch is skipped here and
                // the sheet keeps ID 1.
                if (excelSheets.Elements<Sheet>().Count() > 0)
                {
                    sheetId = excelSheets.Elements<Sheet>().Select(s => s.SheetId.Value).Max() + 1;
                }
                // Excel does not allow '/' in sheet names, so the slashes in the short date become
                // dashes.
                Sheet mySheet = new Sheet() { Id = relationshipId, SheetId = sheetId, Name = DateTime.Now.ToShortDateString().Replace('/', '-') };
                excelSheets.Append(mySheet);
                Row headerRow = new Row();
                List<String> columns = new List<string>();
                foreach (var pat in pats)
                {
                    //生成表头
                    columns.Add(pat.pName);

                    Cell cell = new Cell();
                    cell.DataType = CellValues.String;
                    cell.CellValue = new CellValue(pat.pName);
                    headerRow.AppendChild(cell);
                }
                // The header row is appended first so it stays on top. Cells carry no references
                // and are placed in the order they are appended.
                sheetData.AppendChild(headerRow);
                //生成内容
                foreach (dynamic item in dlist)
                {
                    string value = string.Empty;
                    // The type name's suffix is the pattern count plus three, so four patterns
                    // load CyvaVel.Core.StupidDynamic_7. With throwOnError set to true, a missing
                    // type throws instead of returning null, and the lookup is repeated for each
                    // item.
                    Type t = Type.GetType("CyvaVel.Core.StupidDynamic_" + (pats.Count + 3).ToString() + ",CyvaVel.Core", true);

                     // Only the instance's runtime type is used, to find each v property, whose
                     // value is then read from item.
                     System.Object obj = Activator.CreateInstance(t);
                    Row contentRow = new Row();
                    for (var j = 0; j < pats.Count; j++)
                    {                      
                        // Every branch assigns value, so nothing carries over from the previous
                        // column.
                        switch (pats[j].pTypeId)  
                        {

                            case 1://文本
                            case 3://电话
                            case 4://邮件
                            case 5://地址
                            case 6://附件
                            case 7://单选标签组
                            case 16://材料
                                // Convert.ToString turns a null property value into an empty
                                // string.
                                value = Convert.ToString(obj.GetType().GetProperty("v" + patIndexs[pats[j].ID]).GetValue(item, null));
                                break;
                            case 2://下拉列表
                            case 13://状态                             
                                // The property must hold a boxed int, because the unboxing cast
                                // throws on null or on any other numeric type. The int is then
                                // turned into a name by CacheDataService.StatusName.
                                value = CacheDataService.StatusName((int)obj.GetType().GetProperty("v" + patIndexs[pats[j].ID]).GetValue(item, null));
                                break;
                            case 12://用户名
                                cUser tempUser = (cUser)obj.GetType().GetProperty("v" + patIndexs[pats[j].ID]).GetValue(item, null);
                                // A null user gives an empty cell instead of throwing.
                                value = tempUser != null ? tempUser.XingMing : "";
                                break;
                            case 14://项目
                            case 18://Process
                                // KeyValuePair is a struct, so the cast needs a non-null boxed
                                // pair. Only its Value is null-checked, and the cell shows joinId.
                                KeyValuePair<String, CooItemJoinDTO> tempJoin = (KeyValuePair<String, CooItemJoinDTO>)obj.GetType().GetProperty("v" + patIndexs[pats[j].ID]).GetValue(item, null);
                                value = tempJoin.Value != null ? tempJoin.Value.joinId.ToString() : "";
                                break;
                            case 17://标签                               
                                // The list must be non-null, since a foreach over null throws.
                                List<CooTagNormalDTO> tempTags = (List<CooTagNormalDTO>)obj.GetType().GetProperty("v" + patIndexs[pats[j].ID]).GetValue(item, null);
                                value = string.Empty;
                                foreach (var ttag in tempTags)
                                {
                                    value += ttag.tagName + ",";
                                }
                                // Trim removes the trailing separator: tags A and B build "A,B,"
                                // and end as "A,B", while an empty list gives an empty string.
                                value = value.Trim(',');
                                break;
                            // Unlisted type IDs write an empty string.
                            default:
                                value = string.Empty;
                                break;
                        }
                    
                        Cell cell = new Cell();
                        cell.DataType = CellValues.String;
                        cell.CellValue = new CellValue(value);
                        contentRow.AppendChild(cell);
                    }
                    sheetData.AppendChild(contentRow);
                }           

            }

        }
        /// <summary>
        /// Each DataTable becomes its own sheet named by TableName, so the table names must be
        /// distinct and valid as Excel sheet names.
        /// </summary>
        public void ExportDataSet(DataSet ds, string destination)
        {
            using (SpreadsheetDocument document = SpreadsheetDocument.Create(destination, SpreadsheetDocumentType.Workbook))
            {
                document.AddWorkbookPart();
                document.WorkbookPart.Workbook = new Workbook();
                document.WorkbookPart.Workbook.Sheets = new Sheets();
                uint sheetId =1;//这个sheetID的用法有严格要求，从1开始，递增1
                foreach (DataTable table in ds.Tables)
                {

                    WorksheetPart sheetPart = document.WorkbookPart.AddNewPart<WorksheetPart>();
                    SheetData sheetData = new SheetData();
                    sheetPart.Worksheet = new Worksheet(sheetData);
                    Sheets excelSheets = document.WorkbookPart.Workbook.GetFirstChild<Sheets>();

                    string relationshipId = document.WorkbookPart.GetIdOfPart(sheetPart);
                    // From the second table on, the collection already holds sheets, so the ID
                    // becomes the largest existing ID plus one, giving 1, then 2, then 3.
                    if (excelSheets.Elements<Sheet>().Count() > 0)
                    {
                         sheetId = excelSheets.Elements<Sheet>().Select(s => s.SheetId.Value).Max() + 1;
                     }

                    Sheet mySheet = new Sheet() { Id = relationshipId, SheetId = sheetId, Name = table.TableName };
                    excelSheets.Append(mySheet);

                    Row headerRow = new Row();
                    // The column names are kept so that every row's cells follow the header order.
                    List<String> columns = new List<string>();
                    foreach (DataColumn column in table.Columns)
                    {
                        columns.Add(column.ColumnName);
                        Cell cell = new Cell();
                        cell.DataType = CellValues.String;
                        cell.CellValue = new CellValue(column.ColumnName);
                        headerRow.AppendChild(cell);
                    }
                    sheetData.AppendChild(headerRow);

                    foreach (DataRow dsrow in table.Rows)
                    {
                        Row contentRow = new Row();
                        foreach (String col in columns)
                        {
                            Cell cell = new Cell();
                            cell.DataType = CellValues.String;
                            // Each value is looked up by column name, and DBNull values become an
                            // empty string through ToString.
                            cell.CellValue = new CellValue(dsrow[col].ToString());
                            contentRow.AppendChild(cell);
                        }
                        sheetData.AppendChild(contentRow);
                    }
                }
            }
        }



    }
}
