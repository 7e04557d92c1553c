/*
 * Model object for list templates: it holds the data a template renders and offers helpers that
 * turn stored values into display text and HTML. Ids become names through CacheDataService
 * lookups, and option lists and thumbnail image tags are built as strings with their values
 * HTML-encoded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfClient.ClientCore;
using System.Text.RegularExpressions;
using System.Net;

namespace CyvaVel.WcfClient
{
    [Serializable]
    public class ListContext
    {
        #region fields and properties

        public bool IsTagEditable;
        public List<object> C { get; set; }
        public string statisticStr { get; set; }
        public Dictionary<string, object> R { get; set; }
        public Dictionary<string, List<ComboBoxPairs>> source { get; set; }

        #endregion

        public static string makeHtmlPic(string s)
        {
            //文件服务器根路径 + 附件目录中的路径 = ../Attachment/2015Y01M/12D/213123.jpg
            string src = S.GetFileServerPath() + s.Replace('\\', '/');
            // The pattern captures the last path segment, so ../Attachment/2015Y01M/12D/213123.jpg
            // becomes ../Attachment/2015Y01M/12D/100/213123.jpg.
            src = Regex.Replace(src, @"([^\\\/]+$)", "100/${1}");
            return src;
        }

        #region helper functions
        // R[_StatusId]  CacheData类用于和Service传递数据
        public string N(int statusId)
        {
            return CacheDataService.StatusName(statusId);
        }
        // R[_UserId]
        public string LN(string s)
        {
            String info = string.Empty;
            // Null, blank or the literal text null in any case returns an empty string before any
            // lookup.
            if (string.IsNullOrWhiteSpace(s) || s.ToLower() == "null")
                return info;
            string[] strArray = s.Split(',');
            if (strArray.Length > 0)
            {
                // Any character other than digits and commas makes every part a Guid user id; a
                // part that is not a valid Guid makes new Guid throw.
                if (!Regex.IsMatch(s, @"^[\d,]+$"))
                {
                    //ListContext 模板的 Model 不包含 Context 这样直接调用类方法
                    var nameArray = strArray.Select(c=>CacheDataService.UserName(new Guid(c))).ToList();
                    info = nameArray.Aggregate((i,j) => i+","+j);
                }
                else
                {
                    // With only digits and commas, each part is a status id, so "3,5" becomes
                    // StatusName(3) + "," + StatusName(5).
                    var nameArray = strArray.Select(c => CacheDataService.StatusName(Convert.ToInt32(c))).ToList();
                    info = nameArray.Aggregate((i, j) => i + "," + j);
                }
            }
            return info;
        }

        public string SelectList(List<ComboBoxPairs> list, string selectedValue)
        {
            String html = string.Empty;
            // Only option tags are built and a closing select tag is appended, so the caller
            // writes the opening select tag; every item equal to selectedValue is marked selected.
            foreach (var l in list)
            {
                //K候选列表中的 _Value == 富文本中已经保存的 value 一致, 选中
                if (l._Value == selectedValue)
                    html += "<option value=\"" + WebUtility.HtmlEncode(l._Value) + "\" selected=\"selected\" >" + WebUtility.HtmlEncode(l._Key) + "</option>";
                else
                    html += "<option value=\"" + WebUtility.HtmlEncode(l._Value) + "\" >" + WebUtility.HtmlEncode(l._Key) + "</option>";
            }
            html += "</select>";
            return html;
        }
        /// <summary>
        /// 根据附件的存储路径生成文件服务器上缩略图的 html IMG 标签
        /// </summary>
        /// <param name="a">附件, 其 FilePath 为存储路径</param>
        /// <param name="attr">需要加在 html IMG 标签中的属性</param>
        /// <returns></returns>
        public string IMG(AttachmentDTO a, string attr)
        {
            string html = string.Empty;
            if (!string.IsNullOrWhiteSpace(a.FilePath))
            {
                html = makeHtmlPic(a.FilePath);
                // attr goes in unencoded, so it must already be valid markup; an empty FilePath
                // returns an empty string.
                html = "<img width=\"100\" src=\"" + WebUtility.HtmlEncode(html) + "\" " + attr + "  />";
            }
            return html;
        }
        public string IMG(AttachmentDTO a)
        {
            return IMG(a, "");
        }
        #endregion
    }
}
