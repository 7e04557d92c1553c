/*
 * Builds an HTML pager fragment as a run of li elements: a previous link, numbered page links with
 * ellipses for long ranges, a next link, and a page-size select. The page state object supplies
 * current page, total pages and page size; the static method only reads it and returns the markup.
 * Each link calls a client-side pageNumber function with href set to "#".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
namespace CyvaVel.WcfClient.ClientCore
{
    public class pageDataModel
    {
        public pageDataModel()
        {
        }

    }

    /// <summary>
    ///分页实体
    /// </summary>
    public class IcustomPage
    {
        public int pageId { get; set; }
        public int companyId { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public int TotalPages { get; set; }
        public int totalCount { get; set; }
        public string StatisticsSTR { get; set; }
    }

    /// <summary>
    /// 分页实体数据 
    /// </summary>
    public static class CustomPager
    {
        /// <summary>
        /// css分页
        /// </summary>
        /// <param name="baseurl">基本连接</param>
        public static string cpager(IcustomPage ip, string baseurl, string q)
        {
            var strINfo = new StringBuilder();
            baseurl += "?";
            // 去掉分页参数(兼容mvc的Url)
            q = System.Text.RegularExpressions.Regex.Replace(q, @"\?", "");
            // Strips a page=N parameter and any ampersand before it, so "a=1&page=3" becomes
            // "a=1".
            q = System.Text.RegularExpressions.Regex.Replace(q, @"&?page=\d+", "");
            // With zero or negative TotalPages no navigation markup is produced, but the page-size
            // select below is still appended.
            if (ip.TotalPages > 0)
            {
                //前一页
                if (ip.PageNumber > 1)
                {
                    strINfo.Append("<li><a onclick=\"pageNumber(" + (ip.PageNumber - 1).ToString() + ")\" href=\"#\"   >前一页</a>");
                }
                else
                {
                    strINfo.Append("</li>");
                }

                //页数
                strINfo.Append(" <li class=\"pageIndex\">");
                strINfo.AppendLine();

                // Pages within four of the current page are shown, and page 1 and the last page
                // are shown with ellipses when far away. For example, with TotalPages=20 and
                // PageNumber=10, the output is "1...", then 6 to 14 with 10 in bold, then "...20",
                // while 2 to 5 and 15 to 19 are skipped.
                for (int i = 1; i <= ip.TotalPages; i++)
                {
                    if (i == 1 && ip.TotalPages > 6 && ip.PageNumber > 6)//如果第一页，并且总页数大于6，当前页大于6页...
                    {
                        strINfo.Append("<a onclick=\"pageNumber(" + i.ToString() + ")\"  href=\"#\"  >" + i.ToString() + "</a><i>...</i>");
                    }
                    else if (i == ip.TotalPages && ip.TotalPages > 6 && ip.PageNumber < ip.TotalPages - 5)//最后一页,如果总页数大于6 ，并且当前页小于总页数-5页...
                    {
                        strINfo.Append("<i>...</i><a onclick=\"pageNumber(" + i.ToString() + ")\"  href=\"#\"   >" + i.ToString() + "</a>");
                    }
                    else if (ip.TotalPages <= 6 || (i >= ip.PageNumber - 4 || i == 1) && (i <= ip.PageNumber + 4 || i >= ip.TotalPages))//其他
                    {
                        // The current page is rendered as bold text with no click handler.
                        if (i == ip.PageNumber)
                        {
                            strINfo.Append("<strong>").Append(i.ToString()).Append("</strong>");
                        }
                        else
                        {
                            strINfo.Append("<a  onclick=\"pageNumber(" + i.ToString() + ")\"  href=\"#\"   >" + i.ToString() + "</a>");
                        }
                    }
                }
                strINfo.AppendLine("</li><li>");

                //后一页
                if (ip.PageNumber < ip.TotalPages)
                {
                    strINfo.Append("<a onclick=\"pageNumber(" + (ip.PageNumber + 1).ToString() + ")\"   href=\"#\"  >后一页</a>");
                }
                else
                {
                    strINfo.Append("");
                }
                strINfo.AppendLine("</li>");
            }
            // These are fixed page-size choices. If PageSize matches none of them, no option is
            // marked selected.
            var psize = new List<int>();
            psize.Add(6);
            psize.Add(10);
            psize.Add(20);
            psize.Add(30);
            psize.Add(100);
            //每页显示
            strINfo.Append("<li><select id=\"_sys_psize\">");
            foreach (int i in psize)
            {
                string sg = i == ip.PageSize ? " selected=\"selected\" " : "";
                strINfo.Append("<option value=\"" + i.ToString() + "\" " + sg + ">" + i.ToString() + "</option>");
            }
            strINfo.Append("</select></li>");
            //end
            return strINfo.ToString();
        }
    }
}
