using System;
using System.Windows.Data;

using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Caching;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon.DTO;

namespace CyvaVel.WcfClient
{
    public class CategoryFormatter : IValueConverter
    {
        protected ICooCacheManager idCM;
        public BusinessServiceFactory bsf;

        /// <summary>
        /// Maps a category ID to its name using the cached category list. An unknown ID makes Find
        /// return null, and an empty string is returned then.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            idCM = new IsolatedCacheManager();
            bsf = new BusinessServiceFactory();
            //获取数据
            var dataCst = CacheDataService.listCategory();
            // Convert.ToInt32 turns null into 0 and throws on non-numeric text.
            int cid = System.Convert.ToInt32(value);
            var categ = dataCst.Find(x => x.ID == cid);
            return categ != null ? categ.categoryName : string.Empty;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
