using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyvaVel.WcfClient.Paging
{
    /// <summary>
    /// Pager of SelectWindow's record grid and message grid: previous/next buttons and a
    /// "page / pages (total)" line. Page numbers start at 1. A page change raises
    /// ChangedIndexCommand, which the window binds to its reload.
    /// </summary>
    public class GridPaging : UserControl
    {
        private readonly TextBlock info = new TextBlock();
        private int totalCount;

        public GridPaging()
        {
            PageIndex = 1;
            PageSize = 10;
            var prev = new Button { Content = " < " };
            prev.Click += (s, e) => Go(PageIndex - 1);
            var next = new Button { Content = " > " };
            next.Click += (s, e) => Go(PageIndex + 1);
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(prev);
            panel.Children.Add(info);
            panel.Children.Add(next);
            Content = panel;
        }

        public int PageIndex { get; set; }

        public int PageSize { get; set; }

        public int TotalCount
        {
            get { return totalCount; }
            set { totalCount = value; ShowInfo(); }
        }

        public RoutedCommand ChangedIndexCommand { get; set; }

        public void ResetPageIndex()
        {
            PageIndex = 1;
        }

        private int PageCount
        {
            get { return Math.Max(1, (totalCount + PageSize - 1) / PageSize); }
        }

        private void ShowInfo()
        {
            info.Text = "  " + PageIndex + " / " + PageCount + " (" + totalCount + ")  ";
        }

        private void Go(int index)
        {
            if (index < 1 || index > PageCount)
            {
                return;
            }
            PageIndex = index;
            ShowInfo();
            if (ChangedIndexCommand != null)
            {
                ChangedIndexCommand.Execute(null, this);
            }
        }
    }
}
