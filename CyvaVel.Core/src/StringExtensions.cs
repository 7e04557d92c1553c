using System;
using System.Text.RegularExpressions;

namespace CyvaVel.Core
{
    public static class StringExtensions
    {
        /// <summary>
        /// 能否用Convert.ToInt32转换
        /// </summary>
        public static bool IsInt(this string s)
        {
            int i;
            return int.TryParse(s, out i);
        }

        /// <summary>
        /// 能否用Convert.ToDouble转换
        /// </summary>
        public static bool IsDouble(this string s)
        {
            double d;
            return double.TryParse(s, out d);
        }

        /// <summary>
        /// 能否用Convert.ToDateTime转换
        /// </summary>
        public static bool IsDateTIme(this string s)
        {
            DateTime dt;
            return DateTime.TryParse(s, out dt);
        }

        /// <summary>
        /// 逗号分隔的id串，如 "1,2,3"
        /// </summary>
        public static bool IsSplitInt(this string s)
        {
            return s != null && Regex.IsMatch(s, @"^\d+(,\d+)*$");
        }

        public static bool IsGuid(this string s)
        {
            Guid g;
            return Guid.TryParse(s, out g);
        }

        /// <summary>
        /// 文本值里的 &amp; " ' &lt; &gt; 换成实体
        /// </summary>
        public static string ProtectSpecChar(this string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }
            return s.Replace("&", "&amp;").Replace("\"", "&quot;").Replace("'", "&#39;").Replace("<", "&lt;").Replace(">", "&gt;");
        }

        /// <summary>
        /// ProtectSpecChar的反转
        /// </summary>
        public static string UnProtectSpecChar(this string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }
            return s.Replace("&quot;", "\"").Replace("&#39;", "'").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&");
        }

        /// <summary>
        /// 转义成json字符串里的内容: \ " 换行
        /// </summary>
        public static string JsonQuote(this string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }
            return s.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n").Replace("\t", "\\t");
        }

        /// <summary>
        /// 去掉首尾的空白和分隔符 , |
        /// </summary>
        public static string mtrim(this string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }
            return s.Trim().Trim(',', '|').Trim();
        }

        /// <summary>
        /// 作为正则里的字面文本
        /// </summary>
        public static string toRegex(this string s)
        {
            return Regex.Escape(s);
        }
    }
}
