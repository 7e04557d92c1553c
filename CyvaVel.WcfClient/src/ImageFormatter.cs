/*
 * Turns a stored relative image path into a bitmap for WPF data binding. The image is loaded from
 * a "100" subfolder under the file server path. A null value, or one of three characters or fewer,
 * returns null.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Service;
using System.Text.RegularExpressions;

namespace CyvaVel.WcfClient
{
    public class ImageFormatter : IValueConverter
    {
        private CooFileServiceFactory cfs;
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            cfs = new CooFileServiceFactory();
            if (value != null && value.ToString().Length > 3)
            {
                string strLocalFullPath = S.GetFileServerPath() + value.ToString().Replace('\\', '/');
                strLocalFullPath = Regex.Replace(strLocalFullPath, "([^\\\\\\/]+$)", "100/${1}");
                BitmapImage bitmapImg = new BitmapImage();
                bitmapImg.BeginInit();
                bitmapImg.UriSource = new Uri(strLocalFullPath, UriKind.Absolute);
                bitmapImg.EndInit();
                return bitmapImg;
            }
            return null;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
