using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// DataGrid of the design and quick-entry windows: Ctrl+V pastes tab-separated rows (copied from
    /// a spreadsheet) into the grid, from the current cell on; rows beyond the last one are added
    /// only when CanUserPasteToNewRows is set.
    /// </summary>
    public class CustomDataGrid : DataGrid
    {
        public bool CanUserPasteToNewRows { get; set; }

        public CustomDataGrid()
        {
            CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, (s, e) => Paste(Clipboard.GetText()), (s, e) => e.CanExecute = true));
        }

        public void Paste(string text)
        {
            var rows = text.Replace("\r\n", "\n").TrimEnd('\n').Split('\n').Select(r => r.Split('\t')).ToList();
            var view = (IEditableCollectionView)Items;
            int first = CurrentCell.Item == null ? 0 : Math.Max(0, Items.IndexOf(CurrentCell.Item));
            int col = CurrentCell.Column == null ? 0 : CurrentCell.Column.DisplayIndex;
            var columns = Columns.OrderBy(c => c.DisplayIndex).ToList();
            for (int i = 0; i < rows.Count; i++)
            {
                object item;
                if (first + i < Items.Count && Items[first + i] != CollectionView.NewItemPlaceholder)
                {
                    item = Items[first + i];
                    view.EditItem(item);
                }
                else if (CanUserPasteToNewRows && view.CanAddNew)
                {
                    item = view.AddNew();
                }
                else break;
                for (int j = 0; j < rows[i].Length && col + j < columns.Count; j++)
                {
                    if (!columns[col + j].IsReadOnly) columns[col + j].OnPastingCellClipboardContent(item, rows[i][j]);
                }
                if (view.IsAddingNew) view.CommitNew(); else view.CommitEdit();
            }
        }
    }
}
