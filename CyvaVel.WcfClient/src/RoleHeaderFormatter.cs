/*
 * Strips a leading number and colon from a header value, so "12:Admin" shows as "Admin". A null
 * value throws inside the try and yields an empty string.
 */
using System;
using System.Windows.Data;
using System.Text.RegularExpressions;

namespace CyvaVel.WcfClient
{
    public class RoleHeaderFormatter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                string inp = value.ToString();
                return  Regex.Replace(inp, @"^\d+:", "");
            }
            catch
            {
                return "";
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
