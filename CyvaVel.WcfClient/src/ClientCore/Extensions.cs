using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CyvaVel.WcfClient.ClientCore
{
    public static class Extensions
    {
        /// <summary>
        /// 转换成可绑定集合
        /// </summary>
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> list)
        {
            return new ObservableCollection<T>(list);
        }
    }
}
