// Stand-in for Xceed.Wpf.Toolkit.CheckComboBox: a drop-down of check boxes. SelectedValue is the
// values (ValueMemberPath of the items, else the items) joined by commas; checking an item
// appends its value, unchecking removes it, and setting SelectedValue checks the items named.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Xceed.Wpf.Toolkit
{
    public class CheckComboBox : ItemsControl
    {
        private const string TemplateXaml =
            "<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' " +
            "xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>" +
            "<Grid>" +
            "<ToggleButton x:Name='PART_Toggle' HorizontalContentAlignment='Left' Padding='4,2'>" +
            "<TextBlock x:Name='PART_Text' TextTrimming='CharacterEllipsis' />" +
            "</ToggleButton>" +
            "<Popup IsOpen='{Binding IsChecked, ElementName=PART_Toggle}' StaysOpen='False' PlacementTarget='{Binding ElementName=PART_Toggle}' " +
            "MinWidth='{Binding ActualWidth, ElementName=PART_Toggle}'>" +
            "<Border Background='White' BorderBrush='Gray' BorderThickness='1'>" +
            "<ScrollViewer MaxHeight='300' VerticalScrollBarVisibility='Auto'><ItemsPresenter Margin='2' /></ScrollViewer>" +
            "</Border></Popup></Grid></ControlTemplate>";

        private static ControlTemplate defaultTemplate;

        public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register(
            "SelectedValue", typeof(string), typeof(CheckComboBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (d, e) => ((CheckComboBox)d).UpdateChecks()));

        private string valueMemberPath;
        private bool updating;
        private TextBlock text;

        public CheckComboBox()
        {
            if (defaultTemplate == null)
            {
                defaultTemplate = (ControlTemplate)XamlReader.Parse(TemplateXaml);
            }
            Template = defaultTemplate;
        }

        public string SelectedValue
        {
            get { return (string)GetValue(SelectedValueProperty); }
            set { SetValue(SelectedValueProperty, value); }
        }

        public string ValueMemberPath
        {
            get { return valueMemberPath; }
            set
            {
                valueMemberPath = value;
                UpdateChecks();
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            text = GetTemplateChild("PART_Text") as TextBlock;
            UpdateText();
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            UpdateText();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is CheckBox;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new CheckBox { Margin = new Thickness(2) };
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            var box = (CheckBox)element;
            box.IsChecked = Values().Contains(ValueOf(item));
            box.Checked += Box_Changed;
            box.Unchecked += Box_Changed;
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            var box = (CheckBox)element;
            box.Checked -= Box_Changed;
            box.Unchecked -= Box_Changed;
            base.ClearContainerForItemOverride(element, item);
        }

        private void Box_Changed(object sender, RoutedEventArgs e)
        {
            if (updating)
            {
                return;
            }
            var box = (CheckBox)sender;
            string value = ValueOf(ItemContainerGenerator.ItemFromContainer(box));
            List<string> values = Values();
            values.Remove(value);
            if (box.IsChecked == true)
            {
                values.Add(value);
            }
            SelectedValue = string.Join(",", values);
        }

        private List<string> Values()
        {
            if (string.IsNullOrEmpty(SelectedValue))
            {
                return new List<string>();
            }
            return SelectedValue.Split(',').ToList();
        }

        private void UpdateChecks()
        {
            updating = true;
            try
            {
                List<string> values = Values();
                foreach (object item in Items)
                {
                    var box = ItemContainerGenerator.ContainerFromItem(item) as CheckBox;
                    if (box != null)
                    {
                        box.IsChecked = values.Contains(ValueOf(item));
                    }
                }
            }
            finally
            {
                updating = false;
            }
            UpdateText();
        }

        /// <summary>The closed box shows the checked items as they are displayed.</summary>
        private void UpdateText()
        {
            if (text == null)
            {
                return;
            }
            List<string> values = Values();
            var shown = Items.Cast<object>().Where(x => values.Contains(ValueOf(x))).Select(x => Convert.ToString(Member(x, DisplayMemberPath)));
            text.Text = string.Join(",", shown);
        }

        private string ValueOf(object item)
        {
            return Convert.ToString(Member(item, ValueMemberPath));
        }

        /// <summary>The value at a property path such as "ID" or "a.b"; the item itself for no path.</summary>
        private static object Member(object item, string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return item;
            }
            foreach (string name in path.Split('.'))
            {
                if (item == null)
                {
                    return null;
                }
                var property = item.GetType().GetProperty(name);
                item = property == null ? null : property.GetValue(item, null);
            }
            return item;
        }
    }
}
