/*
 * Tells whether a TreeViewItem is the last container among its owner's items, returning a bool.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace CyvaVel.WcfClient {
    internal class TreeViewLineConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            TreeViewItem item = (TreeViewItem)value;
            ItemsControl owner = ItemsControl.ItemsControlFromItemContainer(item);
            // Index 2 of 3 items gives true, and any other index gives false.
            return owner.ItemContainerGenerator.IndexFromContainer(item) == owner.Items.Count - 1;
        }

        /// <summary>
        /// Only one-way use works, since this always returns false.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return false;
        }
    }
}
