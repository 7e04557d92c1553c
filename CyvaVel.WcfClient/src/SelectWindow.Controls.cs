namespace CyvaVel.WcfClient
{
    /// <summary>
    /// The named controls of htmlhelper/selectwindow.xaml. SelectWindow.GeneratedCode.cs holds the rest of
    /// that view's generated code (InitializeComponent, Connect), so the build drops the copy the
    /// markup compiler generates (BriviRix.csproj) and these fields stand here instead.
    /// </summary>
    public partial class SelectWindow
    {
        internal System.Windows.Controls.Grid LayoutRoot;
        internal System.Windows.Controls.RowDefinition grid_r1;
        internal System.Windows.Controls.RowDefinition grid_r3;
        internal Xceed.Wpf.Toolkit.WatermarkTextBox navTag;
        internal MahApps.Metro.Controls.MetroAnimatedTabControl mainTab;
        internal System.Windows.Controls.Image WhiteGif;
        internal System.Windows.Controls.Canvas cvs_search;
        internal System.Windows.Controls.Canvas cvs_statistics;
        internal System.Windows.Controls.TextBlock tbb;
        internal CyvaVel.WcfClient.Paging.GridPaging gridPaging1;
        internal System.Windows.Controls.Canvas orderCanvas;
        internal System.Windows.Controls.WebBrowser mainBrowser;
        internal System.Windows.Controls.Image LoadingGif;
        internal System.Windows.Controls.Canvas log_search;
        internal Xceed.Wpf.Toolkit.WatermarkTextBox log_ID;
        internal Xceed.Wpf.Toolkit.WatermarkTextBox log_Content;
        internal System.Windows.Controls.ComboBox log_user;
        internal System.Windows.Controls.DatePicker log_date1;
        internal System.Windows.Controls.DatePicker log_date2;
        internal System.Windows.Controls.DatePicker update_date1;
        internal System.Windows.Controls.DatePicker update_date2;
        internal System.Windows.Controls.ComboBox log_category;
        internal System.Windows.Controls.Button log_submit;
        internal CyvaVel.WcfClient.Paging.GridPaging logPaging1;
        internal System.Windows.Controls.DataGrid logGrid;
        internal System.Windows.Controls.Canvas cvs_CooItem;
        private bool _contentLoaded;
    }
}
