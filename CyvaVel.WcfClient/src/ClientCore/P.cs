/*
 * Static formatting helpers that turn stored values, attachments and search conditions into
 * strings or HTML fragments. The class has no fields, so each call depends only on its arguments
 * and on lookups through CacheDataService, S and cs. Pattern-related methods find a pattern by
 * comparing the lower-cased element name with "__c" plus the pattern ID, so "__C12" selects
 * pattern 12. From there they either read a value property from a row object or pick values out of
 * a list of SearchCondition entries.
 */
using System;
using System.Windows;
using CyvaVel.WcfCommon.DTO;
using System.Text.RegularExpressions;
using CyvaVel.Core;


using System.Collections.Generic;
using System.Windows.Documents;
using System.Linq;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient.ClientCore 
{
    /// <summary>
    /// 内置方法，在模板内使用 
    /// </summary>
    public class P
    {
        /// <summary>
        /// Finds the pattern whose "__c"+ID equals ename and returns an empty string if none does.
        /// Otherwise it maps the pattern ID through patternMapping and reads that property by
        /// reflection, so pattern 12 mapped to 3 reads c.v3. patternMapping must contain the ID, or
        /// the indexer throws.
        /// </summary>
        public static object getValue(List<CooItemPatternDTO> pats ,Dictionary<int,int> patternMapping, string ename, dynamic c  )  
        {
            var lsPats = pats.Where(x => "__c" + x.ID == ename.ToLower()).ToList();
            if (lsPats.Count == 0)
            {
                return string.Empty;
            }
            else 
            {
                return c.GetType().GetProperty("v"+patternMapping[lsPats[0].ID].ToString()).GetValue(c, null); 
            }
        }
        
        /// <summary>
        /// Removes one trailing time part of the form "h:m:s" and the whitespace before it, so "abc
        /// 1:02:03" becomes "abc". Null or empty input gives an empty string.
        /// </summary>
        public static string SD(object s) 
        {
            if (s == null || string.IsNullOrEmpty(s.ToString()))
            {
                return string.Empty;
            }
            else 
            {
                return Regex.Replace(s.ToString(), @"\s+\d+:\d+:\d+$", "", RegexOptions.IgnoreCase);
            }
        }

        /// <summary>
        /// Returns the first value after "ename=", ending at the next '&amp;' or '?', so
        /// s="a=1&amp;id=42" with ename "id" gives "42". ename is used as a regex fragment, and
        /// when nothing matches the group value is an empty string.
        /// </summary>
        public static string Q(string s, string ename)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                return string.Empty;
            }
            else
            {
                return Regex.Match(s, ename + @"=([^&\?]+)").Groups[1].Value;
            }
        }


        /// <summary>
        /// Cuts every digit after the second decimal place without rounding, so "3.14159" becomes
        /// "3.14". Strings with fewer than two decimals, such as "3.1", are unchanged.
        /// </summary>
        public static string F(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                return string.Empty;
            }
            else
            {
                return System.Text.RegularExpressions.Regex.Replace(s, @"(?<=\.\d{2})\d+", "");
            }
        }


        /// <summary>
        /// Dispatches on the exact runtime type, so subclasses fall through to ToString(). Decimals
        /// get two places (3.456m gives "3.46"), a cUser gives its XingMing or an empty string, and
        /// a KeyValuePair&lt;int,int&gt; gives the status name of its Value via N. o must not be
        /// null, because GetType() is called first.
        /// </summary>
        public static string Vadapter(object o)
        {
            if (o.GetType() == typeof(string))
            {
                return o.ToString();
            }
            else if (o.GetType() == typeof(decimal))
            {
                return ((decimal)o).ToString("f2");
            }
            else if (o.GetType() == typeof(cUser))
            {
                cUser user = (cUser)o;
                if (!string.IsNullOrWhiteSpace(user.XingMing))
                {
                    return user.XingMing;
                }
                else
                {
                    return string.Empty;
                }
            }
            else if (o.GetType() == typeof(KeyValuePair<int, int>))
            {
                var vk = (KeyValuePair<int, int>)o;
                return N(vk.Value);
            }
            else
            {
                return o.ToString();
            }
        }

        //将逗号转换成单引号，方便ckeditor 下拉控件使用 
        public static string multiString(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                return "";
            }
            else
            {
                // Turns "a,b,c" into "a','b','c", which becomes a quoted list once the template
                // wraps it in single quotes.
                return s.Replace(",", "','");
            }
        }


        /// <summary>
        /// 返回附件图片的Html 
        /// </summary>
        public static string attImg(AttachmentDTO a)
        {
            return S.MakeHtmlImg(a);
        }


        /// <summary>
        /// 返回附件大小 
        /// </summary>
        public static string attSize(AttachmentDTO a)
        {
            // A missing ContentSize is reported as "0K" rather than passed on to cs.fileZise.
            if (a.ContentSize == null)
            {
                return "0K";
            }
            else
            {
                return cs.fileZise((double)a.ContentSize.Value);
            }
        }


        public static string makeHtmlPic(string s)
        {
            // Backslashes are normalised to forward slashes before the path is appended to the
            // file server base.
            String rImgPath = S.GetFileServerPath() + s.Replace('\\', '/');
            // Inserts "100/" before the last path segment, so ".../a/b.jpg" becomes
            // ".../a/100/b.jpg".
            rImgPath = Regex.Replace(rImgPath, @"([^\\\/]+$)", "100/${1}");
            return rImgPath;
        }


        public static string makeRawPicPath(string s)
        {
            String rImgPath = S.GetFileServerPath() + s.Replace('\\', '/');
            return rImgPath;
        }

        //显示图片 
        public static string IMG(AttachmentDTO a, string attr)
        {
            // An attachment without a FilePath produces an empty string, not an img tag.
            String htmlImg = string.Empty;
            if (!string.IsNullOrWhiteSpace(a.FilePath))
            {
                // With no attr, the tag is fixed at width 100 and uses the "100/" path from
                // makeHtmlPic. Otherwise it uses the raw path and inserts attr verbatim into the
                // tag.
                if(string.IsNullOrEmpty(attr)){
                     htmlImg =   makeHtmlPic(a.FilePath);
                     htmlImg = "<img width=\"100\" src=\"" + htmlImg + "\"    />";
                }
                else
                {
                    htmlImg = makeRawPicPath(a.FilePath);
                    htmlImg = "<img   src=\"" + htmlImg + "\"  "+attr+"  />";
                }
               
            }

            return htmlImg;
        }
        /// <summary>
        /// Same as IMG with an empty attr, so it always takes the width-100 branch.
        /// </summary>
        public static string IMG(AttachmentDTO a)
        {
            return IMG(a,"");
        }
        //返回状态名称 
        public static string N(int statusId)
        {
            return CacheDataService.StatusName(statusId);
        }


        /// <summary>
        /// Strips anything that looks like a tag first and then measures length. With l=5,
        /// "&lt;b&gt;abcdefg&lt;/b&gt;" gives "abcde...", while text of l characters or fewer is
        /// returned whole.
        /// </summary>
        public static string HTMLSUB(string s, int l)
        {
            s = System.Text.RegularExpressions.Regex.Replace(s, "<[^>]*?>", "");

            if (s.Length > l)
            {
                return s.Substring(0, l) + "...";
            }
            else
            {
                return s;
            }
        }



        public static string LN(string s)
        {
            string foldAssigns = string.Empty;
            // Empty input and the literal text "null" (any case) both give an empty string.
            if (!string.IsNullOrWhiteSpace(s) && s.ToLower() != "null")
            {
                String[] assigns = s.Split(',');
                if (assigns.Length > 0)
                {
                    // A string made only of digits and commas is treated as status IDs. Anything
                    // else is split on commas, each part is parsed as a Guid and resolved to a
                    // user name. Both branches join names with commas, so "1,2" gives
                    // "name1,name2". Split always yields at least one element, so Aggregate has
                    // input.
                    if (!System.Text.RegularExpressions.Regex.IsMatch(s, @"^[\d,]+$"))
                    {
                        var lsuids = (from c in assigns
                                      select CacheDataService.UserName(new Guid(c))).ToList();
                        foldAssigns = lsuids.Aggregate((i, j) => i + "," + j);
                    }
                    else
                    {
                        var lsUIds = (from c in assigns
                                      select  CacheDataService.StatusName(Convert.ToInt32(c))).ToList();
                        foldAssigns = lsUIds.Aggregate((i, j) => i + "," + j);
                    }
                }
            }
            return foldAssigns;
        }

        //获取某个模式的搜索条件 
        //返回搜索条件值
        public static string SearchConditionValue(string ename,int cateId,List<SearchCondition> lsc)
        {
            // "_order" is a special name: it takes the first condition in this category's patterns
            // that has an orderBy and returns the pattern's eName joined to orderBy. It returns
            // "0" when no such condition exists.
            if (ename.ToLower() == "_order")
            {
               var orderByExpers = CacheDataService.listPatternDTOs(cateId).SelectMany(c => lsc, (c, d) => new { c, d }).Where(a => a.c.ID == a.d.patternId && a.d.orderBy != null).Select(a => new { eName = a.c.eName, orderBy = a.d.orderBy }).ToList();
               if (orderByExpers.Count > 0)
               {
                   return orderByExpers[0].eName + orderByExpers[0].orderBy;
               }
               else
               {
                   return "0";
               }
            }


            // Looks the pattern up across all patterns, not only those of cateId.
            var lspat = CacheDataService.listPatternDTOs().Where(x => "__c" + x.ID == ename.ToLower()).ToList();
            if (lspat.Count > 0)
            {
                if (lspat[0].pTypeId == ConstValue.PatternType.Join && lspat[0].pTypeId != null) //表内取值特殊处理 
                {
                    // For a Join pattern, returns val1 of the first condition whose pattern is a
                    // join pattern of this category. If there is none, execution falls through to
                    // the general handling below.
                    var lscJo = (from c in CacheDataService.listViewJoins()
                                 from d in lsc
                                 where c.categoryId == cateId && c.joinPatternId == d.patternId
                                 select d).ToList();
                    if (lscJo.Count > 0)
                    {
                       return lscJo[0].val1 == null ? string.Empty : lscJo[0].val1.ToString(); 
                    }
                }
            }


            // Pairs the matched pattern with every condition for the same pattern ID. Only the
            // first pair decides the result.
            var ssc = lspat.SelectMany(c => lsc, (c, d) => new { c, d }).Where(a => a.c.ID == a.d.patternId).Select(a => new { pTypeId = a.c.pTypeId, d = a.d }).ToList();
            if (ssc.Count > 0) 
            {
                if (ssc[0].pTypeId == ConstValue.PatternType.Tag && ssc[0].pTypeId != null) 
                {
                    // A type 17 condition with no val2 gives an empty string.
                    return ssc[0].d.val2 == null ? string.Empty : ssc[0].d.val2.ToString() ;
                }
                else if (ssc[0].pTypeId == ConstValue.PatternType.Inherit && ssc[0].pTypeId != null)
                {
                    // For Inherit patterns, only the presence of operation 1 matters, and it is
                    // reported as "true". val1 is never read for this type.
                    if (ssc[0].d.operation == 1)
                    {
                        return "true";
                    }
                    else 
                    {
                        return "";
                    }
                }
            }
           
            // Other pattern types return val1 as text, and an empty string when there is no match
            // or val1 is null.
            if (ssc.Count > 0)
            { 
                if(ssc[0].d.val1 != null)
                {
                    return ssc[0].d.val1.ToString();
                }
            } 
            return "";
        }
        //返回搜索条件 操作符 
        public static string SearchOperation(string ename, int cateId, List<SearchCondition> lsc) 
        {
           // Returns the operation code of the first condition that matches both the category's
           // patterns and the element name, and an empty string when none matches.
           var lps =  CacheDataService.listPatternDTOs(cateId).SelectMany(c => lsc, (c, d) => new { c, d }).Where(a => a.c.ID == a.d.patternId && ("__c" + a.c.ID) == ename.ToLower()).Select(a => a.d).ToList();
           if (lps.Count == 0) { return ""; } else { return lps[0].operation.ToString(); }
        }


        //返回指定索引的搜索值 
        public static string SearchConditionValueIndex(string ename ,  List<SearchCondition> lsc ,int varIndex)
        {
            
            // Unlike SearchConditionValue, this ignores the category and looks at all patterns.
            var ssc = CacheDataService.listPatternDTOs().SelectMany(c => lsc, (c, d) => new { c, d }).Where(a => a.c.ID == a.d.patternId && ("__c" + a.c.ID) == ename.ToLower()).Select(a => new { pTypeId = a.c.pTypeId, d = a.d }).ToList();
            if (ssc.Count == 0)
            {
                return string.Empty;
            }

            //多值为逗号分隔 
            if (ssc[0].pTypeId == ConstValue.PatternType.Inherit && ssc[0].pTypeId != null && ssc[0].d.val2 != null)
            {
                // An Inherit pattern whose val2 holds several comma-separated values returns the
                // whole list, whatever varIndex is. A single value falls through to the index
                // handling.
                if (ssc[0].d.val2.ToString().Split(',').Count() > 1)
                {
                    return ssc[0].d.val2.ToString();
                }
            }



            // Index 1 reads val1 of the first condition with operation 7, and index 2 reads val1
            // of the first with operation 8. Any other index, or no such condition, gives an empty
            // string.
            switch (varIndex)
            {
                case 1:
                    ssc = ssc.Where(x => x.d.operation == 7).ToList();
                    if (ssc.Count > 0 && ssc[0].d.val1 != null)
                    {
                        return ssc[0].d.val1.ToString();
                    }
                    else 
                    {
                        return "";
                    }
                case 2:
                    ssc = ssc.Where(x => x.d.operation == 8).ToList();
                    if (ssc.Count > 0 && ssc[0].d.val1 != null)
                    {
                        return ssc[0].d.val1.ToString();
                    }
                    else 
                    {
                        return "";
                    }
                default:
                    return "";
            }
        }



    }



}
