using System;
using System.Windows.Data;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// Converters of the bulk entry and bulk edit grids (QuickIWindow, QuickEditWindow). The row
    /// properties are object; each converter shows the cell as the column type and hands the
    /// edited value back.
    /// </summary>
    public class StringFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value == null ? string.Empty : value.ToString();
        }
        public virtual object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }

    /// <summary>
    /// Status and user drop-downs: the combo's selected value is the status ID (or user ID) as a
    /// string; the parameter is the column's CooItemPatternDTO.
    /// </summary>
    public class StatusFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value == null ? null : value.ToString();
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }

    public class IntFormatter : StringFormatter
    {
        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            int i;
            return int.TryParse(value as string, out i) ? (object)i : value;
        }
    }

    public class FloatFormatter : StringFormatter
    {
        public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double d;
            return double.TryParse(value as string, out d) ? (object)d : value;
        }
    }

    public class CheckBoxFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is bool)
            {
                return value;
            }
            string s = value == null ? string.Empty : value.ToString();
            return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
