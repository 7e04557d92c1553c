// Stand-in for the old WPF Toolkit's DataGrid columns (Microsoft.Windows.Controls, not served by
// any package registry here). QuickEditWindow and quickiwindow add these columns to a WPF
// DataGrid, so they are WPF's own column types under the toolkit's names.
namespace Microsoft.Windows.Controls
{
    public class DataGridTextColumn : System.Windows.Controls.DataGridTextColumn
    {
    }

    public class DataGridCheckBoxColumn : System.Windows.Controls.DataGridCheckBoxColumn
    {
    }

    public class DataGridComboBoxColumn : System.Windows.Controls.DataGridComboBoxColumn
    {
    }
}
