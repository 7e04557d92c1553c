/*
 * Loads one item by id, fills the placeholders of an HTML template with that item's field values,
 * and shows the result in a WPF WebBrowser. The item's fields are read by reflection from
 * properties named "v" plus the field's position in subpats sorted by ID, so the sort on subpats
 * and idmap must agree. Before the values go in, the {title} token is set, each external script
 * tag is replaced by the file's text inlined, and an existing base tag is pointed at the local
 * template folder. Each pattern type has its own formatting, and only patterns that
 * checkColumnAuth allows are written.
 */
using CyvaVel.Core;
using CyvaVel.WcfCommon.DTO;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Ink;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient.ClientCore
{
    public partial class HTMLPageControl
    {

        /// <summary>
        /// 在浏览器中显示视图数据
        /// </summary>
        /// <param name="wb"></param>
        /// <param name="cateId"></param>
        public void showViewData(WebBrowser wb,int cateId,int itemId, ref object ci, List<CooItemPatternDTO> subpats, List<CooViewJoinDTO> outViewJoins, string htmlContent)
        {
            // A blank template returns at once, before any lookup, so wb is left as it was and ci
            // keeps the value the caller passed in.
            if (string.IsNullOrWhiteSpace(htmlContent))
            {
                return;
            }

            // The single condition is the itemId matched against the Index pattern type, so the
            // list call at 42 is expected to yield this one item.
            var scs = new List<SearchCondition>();
            scs.Add(new SearchCondition() { val1 = itemId, operation = 1, pTypeId = ConstValue.PatternType.Index });
            var pages = CacheDataService.listCooPageDTOs(cateId);
            // Only pages whose pageName equals controlName are kept, and pages[0] is read at 42
            // and 79, so an empty result throws ArgumentOutOfRangeException.
            pages = pages.Where(x => x.pageName == controlName).ToList();
            var allviewjpin = CacheDataService.listViewJoins(cateId);
            // Sorting by ID fixes each field's position. For example, IDs 7, 3, 9 sort to 3, 7, 9,
            // so idmap becomes {3:0, 7:1, 9:2} and pattern 9 is read from property "v2". A
            // repeated ID would make idmap.Add at 55 throw.
            subpats = subpats.OrderBy(x => x.ID).ToList();
            var jo = new Dictionary<string, string>();
            // jo is filled through the out parameter, and its keys are the JSON strings parsed at
            // 62.
            var dp = cisf.Instance.ListCooItem(scs, cateId, 0, 10, subpats, outViewJoins, out jo, 0, pages[0].ID);
            var sc = S.GetContext(dp, jo, outViewJoins, subpats, cateId);
            // ci is handed back to the caller through ref as the first element of sc.C, and an
            // empty C throws here.
            ci = sc.C[0];
            dynamic dci = ci;
            //动态生成类型
            //临时建类，为了自动完成
            var asm = "CyvaVel.Core.StupidDynamic_";
            // The type name takes the pattern count plus three. With 4 patterns it resolves
            // "CyvaVel.Core.StupidDynamic_7" in the CyvaVel.Core assembly, and because
            // throwOnError is true a missing type throws instead of returning null.
            var type = Type.GetType(asm + (subpats.Count + 3) + ",CyvaVel.Core", true);//反射获取类型
            // dciShow only supplies the Type whose properties are looked up, while the values are
            // read from dci, so each GetValue below needs dci to be an instance of that same type.
            dynamic dciShow = Activator.CreateInstance(type);//动态创建实例
            //map转成idx
            var idmap = new Dictionary<int, int>();
            for (var i = 0; i < subpats.Count; i++)
            {
                idmap.Add(subpats[i].ID, i);
            }

            //这个是实例的items
            var dc = new Dictionary<string, dynamic>();
            foreach (var j in jo.Keys)//name value对
            {
                // Each key of jo is a serialized KeyValuePair whose Key names the entry and whose
                // Value carries the join data, and entries with a null joinCategoryId are skipped.
                var joo = JsonConvert.DeserializeObject<KeyValuePair<string, CooItemJoinDTO>>(j);
                if (joo.Value.joinCategoryId != null)
                {
                    var pats = CacheDataService.listPatternDTOs((int)joo.Value.joinCategoryId);
                    var vj = outViewJoins.Where(x => x.joinCategoryId == joo.Value.joinCategoryId).ToList();
                    // The join keeps only patterns whose ID appears as a joinPatternId in this
                    // category's view joins, and a pattern matched by two joins appears twice.
                    pats = pats.Join(vj, c => c.ID, d => d.joinPatternId, (c, d) => c).ToList();
                    pats = pats.OrderBy(x => x.ID).ToList();
                    //没有的话就取当前的cate信息
                    if (joo.Value.joinCategoryId == cateId)
                    {
                        // A join back to the current category uses subpats, which is already
                        // sorted, in place of the joined list.
                        pats = subpats;
                    }
                   // dc.Add throws if two keys of jo deserialize to the same Key.
                   dc.Add(joo.Key, S.MakeStupid(jo[j], pats));
                }
            }
            //取分类名为视图名 此处已添加对单页的判断。
            var viewName = string.Empty;
            // Page type 1 is titled with the category name, and any other type with the page's own
            // UIname.
            if (pages[0].pageType == 1)
            {

                viewName = CacheDataService.CategoryName(cateId);
            }
            else
            {
                viewName = pages[0].UIname;
            }

            // .NET reads these braces literally, so every {title} in any letter case is replaced.
            htmlContent = Regex.Replace(htmlContent, "{title}", viewName, RegexOptions.IgnoreCase);

            //先读脚本
            var reg = new Regex("<script[^<>]+src=\"([^\"]+)\"[^>]*>\\s*?<\\/script>", RegexOptions.IgnoreCase);
            MatchCollection jsmc = reg.Matches(htmlContent);
            for (var i = 0; i < jsmc.Count; i++)
            {
                string jscontent = string.Empty;
                //获取各资源js，插入html页面
                string jspath = Directory.GetCurrentDirectory() + "\\template\\js\\" + jsmc[i].Groups[1].Value;//获取js路径
                using (var contentSW=new StreamReader(jspath,Encoding.UTF8))
                {
                    jscontent = contentSW.ReadToEnd();
                }

                // string.Replace swaps every copy of that exact tag text, so a script referenced
                // twice with identical markup is inlined at each place.
                htmlContent = htmlContent.Replace(jsmc[i].Value, "  <script type=\"text/javascript\" >" + jscontent + "</script>");
            }

            //动态生成base
            var bpath = Directory.GetCurrentDirectory();

            bpath = Regex.Replace(bpath, @"\\+", "/");

            var brsrc = " <base href=\"file:///" + bpath + "/template/\" />";

            // Only an existing base tag is replaced, so a template without one gets no base
            // element.
            htmlContent = Regex.Replace(htmlContent, "<\\s*?base[^>]+>", brsrc, RegexOptions.IgnoreCase);

            CacheDataService.listStatus(cateId);
            foreach(var pat in subpats)
            {
                string regVal = "";
                var ci1 = 0;
                // A result of zero skips the pattern, so its placeholder stays in the page
                // unchanged.
                ci1 = CacheDataService.checkColumnAuth(pat.ID, dci, cateId, subpats);
                if (ci1 != 0)
                {
                    switch (pat.pTypeId)
                    {
                        //bool
                        case ConstValue.PatternType.CheckBox:
                            // The cast unboxes, so the property must hold a bool, and because
                            // bool.ToString is never blank, bh is always "True" or "False".
                            var bVal = (bool)dciShow.GetType().GetProperty("v" + idmap[pat.ID]).GetValue(dci, null);
                            regVal = bVal.ToString();
                            //在模板htmlContent中，{eNmae}替换成实际值
                            var bh = string.Empty;

                            var tempb = bVal.ToString();
                            bh = (string.IsNullOrWhiteSpace(tempb) ? "" : tempb);
                            //for some bool value has no value so make it empty string now be
                            htmlContent = S.HtmlR(htmlContent, pat.eName, bh);

                            break;
                        //int
                        case ConstValue.PatternType.MultiSelect:
                            // The stored int is shown as its status name for this category,
                            // HTML-encoded.
                            var dstatus = (int)dciShow.GetType().GetProperty("v" + idmap[pat.ID]).GetValue(dci, null);
                            regVal = dstatus.ToString();

                            var dh = string.Empty;
                            dh = WebUtility.HtmlEncode(CacheDataService.StatusName(dstatus, cateId));

                            htmlContent = S.HtmlR(htmlContent, pat.eName, dh);
                            break;
                        //tag
                        case ConstValue.PatternType.Tag:
                            // Tag names are joined with commas and the trailing comma is trimmed,
                            // so tags A and B give "A,B", and a null list throws in the foreach.
                            var tags = (List<CooTagNormalDTO>)dciShow.GetType().GetProperty("v" + idmap[pat.ID]).GetValue(dci, null);
                            regVal = "";
                            foreach (var t in tags)
                            {
                                regVal += t.tagName + ",";
                            }
                            regVal = regVal.Trim(',');

                            htmlContent = S.HtmlR(htmlContent, pat.eName, WebUtility.HtmlEncode(regVal));
                            break;
                        //int?
                        case ConstValue.PatternType.Number:
                            // A null int? gives an empty string from ToString, so an empty number
                            // yields an empty placeholder.
                            var us = (int?)dciShow.GetType().GetProperty("v" + idmap[pat.ID]).GetValue(dci, null);
                            regVal = us.ToString();

                            var ush = string.Empty;
                            ush = (regVal ?? "");
                            htmlContent = S.HtmlR(htmlContent, pat.eName, ush);
                            break;
                        //double?
                        case ConstValue.PatternType.Decimal:

                            // Like the number case, a null double? gives an empty string, and a
                            // value is formatted with the current culture.
                            var dps = (double?)dciShow.GetType().GetProperty("v" + idmap[pat.ID]).GetValue(dci, null);
                            regVal = dps.ToString();

                            var dph = string.Empty;
                            dph = (regVal ?? "");
                            htmlContent = S.HtmlR(htmlContent, pat.eName, dph);
                            break;
                        //string
                        case ConstValue.PatternType.SmallText:
                            // Short text is HTML-encoded, with null becoming an empty string.
                            var dca = (string)dciShow.GetType().GetProperty("v" + idmap[pat.ID]).GetValue(dci, null);
                            regVal = dca;

                            var dch = string.Empty;
                            dch = WebUtility.HtmlEncode(regVal ?? "");
                            htmlContent = S.HtmlR(htmlContent, pat.eName, dch);
                            break;
                        //DateTime
                        case ConstValue.PatternType.Date:
                            // A null date gives an empty string, and a value is formatted with the
                            // current culture's date and time pattern.
                            var dda = (DateTime?)dciShow.GetType().GetProperty("v" + idmap[pat.ID]).GetValue(dci, null);
                            regVal = dda.ToString();

                            var ddh = string.Empty;
                            ddh = (regVal ?? "");
                            htmlContent = S.HtmlR(htmlContent, pat.eName, ddh);
                            break;
                        //Text
                        case ConstValue.PatternType.HTML:
                            // This field is encoded the same way as short text, so any markup it
                            // holds is shown as text and not rendered.
                            var dte = (string)dciShow.GetType().GetProperty("v" + idmap[pat.ID]).GetValue(dci, null);
                            regVal = dte;

                            var dth = string.Empty;
                            dth = WebUtility.HtmlEncode(regVal ?? "");
                            htmlContent = S.HtmlR(htmlContent, pat.eName, dth);
                            break;

                        //attachment list
                        case ConstValue.PatternType.Attachments:
                            List<AttachmentDTO> atts = new List<AttachmentDTO>();

                            atts = (List<AttachmentDTO>)dciShow.GetType().GetProperty("v" + idmap[pat.ID]).GetValue(dci, null);
                            //make html
                            var attmh = string.Empty;
                            // The value from S.MakeAttachmentListView is passed to S.HtmlR without
                            // HtmlEncode, unlike the text fields.
                            attmh = S.MakeAttachmentListView(atts, pat);
                            htmlContent = S.HtmlR(htmlContent, pat.eName, attmh);

                            break;
                        //attachment
                        case ConstValue.PatternType.Picture:
                            var att = new AttachmentDTO();

                            att = (AttachmentDTO)dciShow.GetType().GetProperty("v" + idmap[pat.ID]).GetValue(dci, null);
                            //make html
                            char[] splitChArray = S.G("splitSymbol").ToCharArray();//配置文件中取出分隔符切割后调整图片尺寸；
                            // The pattern matches {Coo:name/} plus an optional parenthesized size
                            // that follows it. For example, "{Coo:logo/}(120,80)" with a split
                            // symbol of "," gives res " width=120 height=80" before mtrim, and the
                            // whole match, parentheses included, is replaced.
                            htmlContent = Regex.Replace(htmlContent, "{Coo:" + pat.eName + @"\s*?\/}\s*?(\([^\(\)]+\))?",
                                (match) =>
                                {
                                    var res = string.Empty;

                                    if (!string.IsNullOrWhiteSpace(match.Groups[1].Value))
                                    {
                                        var temp = match.Groups[1].Value.Trim(new char[] { '(', ')' }).Split(splitChArray);
                                        if (temp.Length > 0)
                                        {
                                            res += " width=" + temp[0];
                                        }
                                        if (temp.Length > 1)
                                        {
                                            res += " height=" + temp[1];
                                        }

                                        res = res.mtrim();
                                    }
                                    return S.MakeHtmlImg(att, res);
                                });
                            break;

                        case ConstValue.PatternType.NamePlus:
                            var usr = new cUser();

                            usr = (cUser)dciShow.GetType().GetProperty("v" + idmap[pat.ID]).GetValue(dci, null);
                            //make html
                            var utmh = string.Empty;
                            // The name is encoded after a null name is turned into an empty
                            // string.
                            utmh = WebUtility.HtmlEncode(usr.XingMing ?? "");
                            htmlContent = S.HtmlR(htmlContent, pat.eName, utmh);
                            break;
                        case ConstValue.PatternType.SystemStatus:
                            //userdto
                            var usr25 = new cUser();

                            usr25 = (cUser)dciShow.GetType().GetProperty("v" + idmap[pat.ID]).GetValue(dci, null);
                            // Unlike the case above, XingMing is encoded without a null fallback.
                            htmlContent = S.HtmlR(htmlContent, pat.eName, WebUtility.HtmlEncode(usr25.XingMing));
                            break;
                        //status
                        case ConstValue.PatternType.MultiSelectWord:
                            var st = 0;

                            st = (int)dciShow.GetType().GetProperty("v" + idmap[pat.ID]).GetValue(dci, null);
                            //make html
                            var sth = string.Empty;
                            sth = WebUtility.HtmlEncode(CacheDataService.StatusName(st, cateId));
                            htmlContent = S.HtmlR(htmlContent, pat.eName, sth);
                            break;
                        //16 for interger
                        case ConstValue.PatternType.Index:
                            var num = 0;

                            // The stored int is written as plain digits without encoding.
                            num = (int)dciShow.GetType().GetProperty("v" + idmap[pat.ID]).GetValue(dci, null);
                            
                            htmlContent = S.HtmlR(htmlContent, pat.eName, num.ToString());
                            break;

                        ///ref item
                        case ConstValue.PatternType.Inherit:
                            var ri = new KeyValuePair<string, CooItemJoinDTO>();

                            ri = (KeyValuePair<string, CooItemJoinDTO>)dciShow.GetType().GetProperty("v" + idmap[pat.ID]).GetValue(dci, null);

                            // The placeholder gets the joined item's joinId, or an empty string
                            // when the pair has no Value.
                            regVal = ri.Value == null? "" : ri.Value.joinId.ToString();

                            var rih = string.Empty;
                            rih = regVal;
                            htmlContent = S.HtmlR(htmlContent, pat.eName, rih);

                            break;


                        //userarr
                        case ConstValue.PatternType.MultiUser:
                            var str = (string)dciShow.GetType().GetProperty("v" + idmap[pat.ID]).GetValue(dci, null);
                            var mh = string.Empty;
                            var tmp = string.Empty;
                            // The value is a comma-separated list of Guid strings with empty parts
                            // dropped, so "a,,b" gives two ids, and a part that is not a valid
                            // Guid makes new Guid throw FormatException.
                            var temps = str.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            if (temps.Length > 0)
                            {
                                var tmparr = temps.Select(c => CacheDataService.UserName(new Guid(c))).ToList();
                                // Aggregate is only reached with at least one name, since it
                                // throws on an empty sequence, and it joins the names with commas.
                                tmp = tmparr.Aggregate((i, j) => { return i + "," + j; });
                            }
                            mh = S.MakeLabel(pat, tmp);
                            //如果不为空则去查

                            htmlContent = S.HtmlR(htmlContent, pat.eName, mh);

                            break;
                        //status list
                        case ConstValue.PatternType.MultiStatus:

                            // The value is a comma-separated list of status numbers, and
                            // Convert.ToInt32 throws on any part that is not numeric.
                            var staa = (string)dciShow.GetType().GetProperty("v" + idmap[pat.ID]).GetValue(dci, null);
                            var mah = string.Empty;
                            var tmpd = string.Empty;//将状态转为名字
                            var tempsa = staa.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                            if (tempsa.Length > 0)
                            {
                                // This lookup passes no cateId, unlike the single-status cases,
                                // which pass cateId.
                                var tmparrd = tempsa.Select(c => CacheDataService.StatusName(Convert.ToInt32(c))).ToList();
                                tmpd = tmparrd.Aggregate((i, j) => { return i + "," + j; });
                            }
                            mah = WebUtility.HtmlEncode(tmpd);

                            htmlContent = S.HtmlR(htmlContent, pat.eName, mah);

                            break;


                    };
                }
            }
            // The finished string is loaded directly, and placeholders of skipped or unhandled
            // pattern types remain in the page as written.
            wb.NavigateToString(htmlContent);

        }

    }
}
