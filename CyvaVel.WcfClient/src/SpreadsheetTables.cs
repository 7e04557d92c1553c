using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// Reads the tables (Insert > Table) of a workbook for QuickIWindow's import: Tables(),
    /// TableColumns() (by Name) and TableRows(), where row["header"] gives the cell, read with
    /// (string) or (int).
    /// </summary>
    public static class SpreadsheetTables
    {
        public static IEnumerable<SheetTable> Tables(this SpreadsheetDocument document)
        {
            return from ws in document.WorkbookPart.WorksheetParts
                   from tp in ws.TableDefinitionParts
                   select new SheetTable(document, ws, tp.Table);
        }
    }

    public class SheetTable
    {
        private readonly SpreadsheetDocument document;
        private readonly WorksheetPart sheet;
        private readonly Table table;

        public SheetTable(SpreadsheetDocument d, WorksheetPart ws, Table t)
        {
            document = d;
            sheet = ws;
            table = t;
        }

        public IEnumerable<TableColumn> TableColumns()
        {
            return table.TableColumns.Elements<TableColumn>();
        }

        /// <summary>Data rows of the table's range, below its header row.</summary>
        public IEnumerable<SheetTableRow> TableRows()
        {
            var names = TableColumns().Select(x => x.Name.Value).ToList();
            var range = table.Reference.Value.Split(':');
            int firstCol = ColumnIndex(range[0]);
            int firstRow = RowIndex(range[0]) + (int)(table.HeaderRowCount == null ? 1u : table.HeaderRowCount.Value);
            int lastRow = RowIndex(range[1]);
            var strings = document.WorkbookPart.SharedStringTablePart;
            foreach (var row in sheet.Worksheet.Descendants<Row>().Where(r => r.RowIndex >= firstRow && r.RowIndex <= lastRow))
            {
                var values = new Dictionary<string, string>();
                foreach (var cell in row.Elements<Cell>())
                {
                    int i = ColumnIndex(cell.CellReference.Value) - firstCol;
                    if (i < 0 || i >= names.Count)
                    {
                        continue;
                    }
                    string v = cell.CellValue == null ? (cell.InlineString == null ? null : cell.InlineString.InnerText) : cell.CellValue.Text;
                    if (v != null && cell.DataType != null && cell.DataType.Value == CellValues.SharedString)
                    {
                        v = strings.SharedStringTable.Elements<SharedStringItem>().ElementAt(int.Parse(v)).InnerText;
                    }
                    values[names[i]] = v;
                }
                yield return new SheetTableRow(values);
            }
        }

        private static int ColumnIndex(string reference)
        {
            int n = 0;
            foreach (char c in Regex.Match(reference, "^[A-Za-z]+").Value.ToUpper())
            {
                n = n * 26 + (c - 'A' + 1);
            }
            return n;
        }

        private static int RowIndex(string reference)
        {
            return int.Parse(Regex.Match(reference, @"\d+").Value);
        }
    }

    public class SheetTableRow
    {
        private readonly Dictionary<string, string> values;

        public SheetTableRow(Dictionary<string, string> v)
        {
            values = v;
        }

        public SheetTableCell this[string column]
        {
            get { return new SheetTableCell(values.ContainsKey(column) ? values[column] : null); }
        }
    }

    public class SheetTableCell
    {
        private readonly string text;

        public SheetTableCell(string t)
        {
            text = t;
        }

        public static explicit operator string(SheetTableCell c)
        {
            return c.text;
        }

        public static explicit operator int(SheetTableCell c)
        {
            return string.IsNullOrWhiteSpace(c.text) ? 0 : (int)Convert.ToDouble(c.text, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
