/*
 * Turns an HTML template file into a page body plus a surrounding shell, and turns a query string
 * into the search conditions for a card library. replaceJSCSS reads the file, points any base tag
 * at the template folder under the application base directory, and inlines external scripts from
 * template\js. It then cuts out the body tagged rel="coo", leaves a "{{body}}" placeholder in the
 * shell, and passes the body through S.CooTagRelace. makeSearchConditionFromSTR splits
 * "key=value&..." text with htmlParameters and matches the keys to the category's cached pattern
 * definitions. It builds conditions according to each pattern's type and finally applies an
 * optional "_order" parameter.
 */
using CyvaVel.Core;
using CyvaVel.WcfCommon.DTO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient.ClientCore
{
    /// <summary>
    /// Holds no fields and only static methods, so calls share no state and need no set order.
    /// </summary>
    public class TemplateParse
    {
        //替换base路径，将外连js写入页面
        public static string replaceJSCSS(string path, out string nonBodyPart)
        {
            string htmlString = string.Empty;
            // The out value is assigned before the early return, so a missing file gives the
            // caller two empty strings.
            nonBodyPart = string.Empty;
            // A missing template cannot be told apart from a template whose body part is empty,
            // because both give an empty result.
            if (!File.Exists(path))
            {//没找到路径描述
                return string.Empty;
            }
            //读取文件

            using (StreamReader sr = new StreamReader(path, Encoding.UTF8))
            {
                // The whole template is read as UTF-8 before any rewriting, so each replacement
                // step below works on the full text.
                htmlString = sr.ReadToEnd();
            }
            //1.把base替换
            {
                string bases = S.BaseDirectory();
                bases = Regex.Replace(bases, @"\\+", "/");
                string nBase = " <base href=\"file:///" + bases + "template/\" />";
                // Every base tag is replaced, matched case-insensitively; a template with no base
                // tag gets none added.
                htmlString = Regex.Replace(htmlString, @"<\s*?base[^>]+>", nBase, RegexOptions.IgnoreCase);
            }
            //2.将外连js内容写入页面
            {
                // A bare <script src="x"></script> matches too. Each src is read from template\js
                // under the base directory, and a missing file removes the tag entirely.
                htmlString = Regex.Replace(htmlString, @"<script[^<>]+src=""([^""]+)""[^>]*>\s*?<\/script>", match =>
                {
                    //根据路径读js文件
                    string jsContent = string.Empty;
                    // The base directory is read again for each script tag the pattern matches.
                    string bases2 = S.BaseDirectory();
                    // The src value is appended unchanged, so a src of lib/a.js is looked up as
                    // <base>\template\js\lib/a.js; sources outside that folder are not resolved
                    // any other way.
                    string jsPath = bases2 + @"\template\js\" + match.Groups[1].Value;
                    if (!File.Exists(jsPath))
                    {
                        // An empty replacement deletes the whole script tag from the page when its
                        // file is absent.
                        return string.Empty;
                    }
                    //读取文件

                    using (StreamReader sr = new StreamReader(jsPath, Encoding.UTF8))
                    {
                        jsContent = sr.ReadToEnd();
                    }
                    // Only the file content is kept inside a new script tag; any other attributes
                    // of the original tag are dropped.
                    string tagReplace = "  <script type=\"text/javascript\" >" + jsContent + "</script>";

                    return tagReplace;
                });
            }
            //获取body内文本
            Regex bodyPart = new Regex(@"<body\s+rel=""coo""[^>]*?>[\s\S]+<\/body>", RegexOptions.IgnoreCase);
            //获取out部分
            string bodyString = bodyPart.Match(htmlString).Value;
            // The same pattern as bodyPart is used, so the placeholder stands exactly where the
            // extracted body was. The greedy [\s\S]+ runs to the last </body>. When no body with
            // rel="coo" exists, nonBodyPart is the whole rewritten page and bodyString is empty.
            nonBodyPart = Regex.Replace(htmlString, @"<body\s+rel=""coo""[^>]*?>[\s\S]+<\/body>", "{{body}}", RegexOptions.IgnoreCase);
            // Only the body passes through S.CooTagRelace; the shell in nonBodyPart is returned
            // without that step.
            bodyString = S.CooTagRelace(bodyString);
            return bodyString;
        }

        //获取html中入参集合
        public static List<KeyValuePair<string, string>> htmlParameters(string s)
        {
            // Pairs are kept in query order and repeated keys are not merged, so later lookups
            // that take the first match see the first occurrence.
            List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();
            // No URL decoding or trimming is done, and a null string throws on Split.
            var a = s.Split('&');
            foreach (var b in a)
            {
                // Pieces without "=" are dropped, as in "a&b=1", which gives only ("b","1").
                if (b.Contains("="))
                {
                    // The key is the text before the first "=" and the value the text up to the
                    // second, so "a=b=c" gives ("a","b") and "x=" gives ("x","").
                    KeyValuePair<string, string> item = new KeyValuePair<string, string>(b.Split('=')[0], b.Split('=')[1]);
                    parameters.Add(item);
                }
            }
            return parameters;
        }

        //入参集合、所属卡片库 对应的搜索信息集合
        public static List<SearchCondition> makeSearchConditionFromSTR(string searchStr, int cateId)
        {
            //需要获取所有入参
            List<KeyValuePair<string, string>> parameters = htmlParameters(searchStr);
            // Patterns come from the cache for the category; each carries the eName used as a
            // query key and the pTypeId that selects a case below.
            List<CooItemPatternDTO> patterns = CacheDataService.listPatternDTOs(cateId);
            //获取对应关系
            // A numeric field is matched by its lower bound key "<eName>1", or by "<eName>2" when only
            // the upper bound is given, so it enters once.
            List<KeyValuePair<KeyValuePair<string, string>, CooItemPatternDTO>> tmpPKs = (from a in parameters
                                                                                          from b in patterns
                                                                                          where a.Key.ToLower() == b.eName.ToLower() + (!isNumericPattern(b) ? "" : parameters.Any(p => p.Key.ToLower() == b.eName.ToLower() + "1") ? "1" : "2")
                                                                                          select new KeyValuePair<KeyValuePair<string, string>, CooItemPatternDTO>(a, b)).ToList();
            //转换key 为 patterId
            List<KeyValuePair<string, CooItemPatternDTO>> pKeys = (from x in tmpPKs
                                                                   select new KeyValuePair<string, CooItemPatternDTO>(x.Key.Value, x.Value)).OrderBy(y => y.Value.pTypeId).ToList();
            // Ordering by pTypeId (a stable sort) groups the resulting conditions by pattern type.
            // The query keeps non-numeric patterns only when a key equals eName, compared without
            // case. With price1=10&price2=20 for a Number pattern "price", only price1 pairs, so
            // price enters once.
            List<SearchCondition> sc = new List<SearchCondition>();
            // htmlParameters always returns a list, so this in effect tests for an empty query,
            // which returns an empty list unless "_order" is present.
            if (parameters != null && parameters.Count > 0)
            {
                foreach (var a in pKeys)
                {

                    // A new condition is made for each matched pattern but is added only when its
                    // case accepts the value.
                    SearchCondition s = new SearchCondition();

                    switch (a.Value.pTypeId)
                    {
                        case ConstValue.PatternType.Tag:
                            // Each case looks the value up again by the pattern's own eName rather
                            // than using the pair from pKeys, and takes the first match.
                            var kvs17 = (from x in parameters
                                         where x.Key.ToLower() == (from b in patterns
                                                                   where b.ID == a.Value.ID
                                                                   select b.eName.ToLower()).First()
                                         select x).ToList();
                            if (kvs17.Count > 0)
                            {
                                var t = CacheDataService.listTags(cateId);
                                // The tag name must equal a cached tag's name exactly, case
                                // included; an unknown name adds no condition.
                                var taggg = (from tg in t
                                             where tg.tagName == kvs17[0].Value.ToString()
                                             select tg).ToList();
                                if (taggg.Count > 0)
                                {
                                    // val1 holds the tag ID and val2 the tag text from the query.
                                    s.val1 = taggg[0].ID;
                                    s.val2 = kvs17[0].Value;
                                    s.patternId = a.Value.ID;
                                    s.operation = ConstValue.SearchOperation.Equal;
                                    s.pTypeId = (int)a.Value.pTypeId;
                                    sc.Add(s);
                                }
                            }
                            break;// 简单标签列表
                        case ConstValue.PatternType.CheckBox:
                            var kvs1 = (from x in parameters
                                        where x.Key.ToLower() == (from b in patterns
                                                                  where b.ID == a.Value.ID
                                                                  select b.eName.ToLower()).First()
                                        select x).ToList();

                            if (kvs1.Count > 0)
                            {

                                KeyValuePair<string, string> checkF = kvs1[0];
                                // Only "true", in any case, adds a filter; "false" or any other
                                // text means no filter on this field.
                                if (checkF.Value.ToLower() == "true")
                                {
                                    s.val1 = true.ToString();
                                    s.patternId = a.Value.ID;
                                    s.operation = ConstValue.SearchOperation.Equal;
                                    s.pTypeId = (int)a.Value.pTypeId;
                                    sc.Add(s);

                                }
                            }
                            break;//逻辑值true false 
                        case ConstValue.PatternType.Date:
                        case ConstValue.PatternType.DateTime:
                            var kvs5 = (from x in parameters
                                        where x.Key.ToLower() == (from b in patterns
                                                                  where b.ID == a.Value.ID
                                                                  select b.eName.ToLower()).First()
                                        select x).ToList();
                            if (kvs5.Count > 0)
                            {
                                KeyValuePair<string, string> checkF = kvs5[0];
                                if (!string.IsNullOrWhiteSpace(checkF.Value))
                                {
                                    s.val1 = kvs5[0].Value;
                                    s.patternId = a.Value.ID;
                                    // A single date value becomes a strict Greater condition; no
                                    // upper bound is read for dates.
                                    s.operation = ConstValue.SearchOperation.Greater;
                                    s.pTypeId = (int)a.Value.pTypeId;
                                    sc.Add(s);
                                }
                            }

                            break;//日期 或者日期时间
                        case ConstValue.PatternType.Decimal:
                        case ConstValue.PatternType.Number:
                        case ConstValue.PatternType.Byte:
                            // The First() calls cannot fail here, because a.Value itself came from
                            // patterns with this ID.
                            var kvsfrom = (from x in parameters
                                           where x.Key.ToLower() == (from b in patterns
                                                                     where b.ID == a.Value.ID
                                                                     select b.eName.ToLower() + "1").First()
                                           select x).ToList();
                            var kvsto = (from x in parameters
                                         where x.Key.ToLower() == (from b in patterns
                                                                   where b.ID == a.Value.ID
                                                                   select b.eName.ToLower() + "2").First()
                                         select x).ToList();
                            // The two bounds become separate conditions: price1=10 gives
                            // GreaterEqual 10 and price2=20 gives LessEqual 20. Either can be
                            // absent, and a blank bound is skipped.
                            if (kvsfrom.Count > 0)
                            {
                                var checkF = kvsfrom[0];
                                if (!string.IsNullOrWhiteSpace(checkF.Value))
                                {
                                    s.val1 = kvsfrom[0].Value;
                                    s.patternId = a.Value.ID;
                                    s.operation = ConstValue.SearchOperation.GreaterEqual;
                                    s.pTypeId = (int)a.Value.pTypeId;
                                    sc.Add(s);
                                }
                            }
                            if (kvsto.Count > 0)
                            {
                                var checkT = kvsto[0];
                                if (!string.IsNullOrWhiteSpace(checkT.Value))
                                {
                                    SearchCondition sTo = new SearchCondition();
                                    sTo.val1 = kvsto[0].Value;
                                    sTo.patternId = a.Value.ID;
                                    sTo.operation = ConstValue.SearchOperation.LessEqual;
                                    sTo.pTypeId = (int)a.Value.pTypeId;
                                    sc.Add(sTo);
                                }
                            }
                            break;//数字

                        case ConstValue.PatternType.JoinMulti:
                        case ConstValue.PatternType.SmallText:
                            var kvs6 = (from x in parameters
                                        where x.Key.ToLower() == (from b in patterns
                                                                  where b.ID == a.Value.ID
                                                                  select b.eName.ToLower()).First()
                                        select x).ToList();
                            if (kvs6.Count > 0)
                            {
                                var checkV = kvs6[0];
                                if (!string.IsNullOrWhiteSpace(checkV.Value))
                                {
                                    // "0" counts as nothing chosen, so it adds no filter.
                                    if (checkV.Value != "0")
                                    {
                                        s.val1 = kvs6[0].Value;
                                        s.patternId = a.Value.ID;
                                        s.operation = ConstValue.SearchOperation.Equal;
                                        s.pTypeId = (int)a.Value.pTypeId;
                                        sc.Add(s);
                                    }
                                }
                            }
                            break;//id list \ 字符串

                        case ConstValue.PatternType.Guid:
                            var kvs12 = (from x in parameters
                                         where x.Key.ToLower() == a.Value.eName.ToLower()
                                         select x).ToList();
                            if (kvs12.Count > 0)
                            {
                                // The text is compared with the lowercase hyphenated form of the
                                // empty Guid, so only that exact spelling is skipped.
                                if (!string.IsNullOrWhiteSpace(kvs12[0].Value) && kvs12[0].Value != Guid.Empty.ToString())
                                {
                                    s.val1 = kvs12[0].Value;
                                    s.patternId = a.Value.ID;
                                    s.operation = ConstValue.SearchOperation.Equal;
                                    s.pTypeId = (int)a.Value.pTypeId;
                                    sc.Add(s);
                                }
                            }
                            break;//guid

                        case ConstValue.PatternType.Operation:
                            var kvs16 = (from x in parameters
                                         where x.Key.ToLower() == a.Value.eName.ToLower()
                                         select x).ToList();
                            if (kvs16.Count > 0)
                            {
                                if (!string.IsNullOrWhiteSpace(kvs16[0].Value))
                                {
                                    s.val1 = kvs16[0].Value;
                                    s.patternId = a.Value.ID;
                                    // Like is the default, and a parameter "<eName>1" overrides it
                                    // with an integer operation code. That key is compared with
                                    // case, and Convert.ToInt32 throws on non-numeric text.
                                    s.operation = ConstValue.SearchOperation.Like;
                                    s.pTypeId = (int)a.Value.pTypeId;
                                    //操作方式由参数指定
                                    var kvsOp = (from x in parameters
                                                 where x.Key == a.Value.eName + "1"
                                                 select x).ToList();
                                    if (kvsOp.Count > 0)
                                    {
                                        s.operation = Convert.ToInt32(kvsOp[0].Value);
                                    }
                                    sc.Add(s);
                                }
                            }
                            break;

                        case ConstValue.PatternType.IntRange:
                            var kvs18 = (from x in parameters
                                         where x.Key.ToLower() == a.Value.eName.ToLower()
                                         select x).ToList();
                            if (kvs18.Count > 0)
                            {
                                // The range is switched on by "<eName>=true"; any other value adds
                                // nothing.
                                if (kvs18[0].Value.ToLower() == "true")
                                {
                                    s.patternId = a.Value.ID;
                                    s.operation = ConstValue.SearchOperation.Equal;
                                    s.pTypeId = (int)a.Value.pTypeId;
                                    // The bound keys are the lowercased eName plus "1" or "2",
                                    // compared with the raw query keys with case, so only
                                    // lowercase keys in the query supply bounds.
                                    var kvs18from = (from x in parameters
                                                     where x.Key == a.Value.eName.ToLower() + "1"
                                                     select x).ToList();
                                    var kvs18to = (from x in parameters
                                                   where x.Key == a.Value.eName.ToLower() + "2"
                                                   select x).ToList();
                                    // A bound is stored only when StringExtensions.IsInt accepts
                                    // it, yet the condition is added even when neither bound is
                                    // set.
                                    if (kvs18from.Count > 0 && StringExtensions.IsInt(kvs18from[0].Value))
                                    {
                                        s.val1 = kvs18from[0].Value;
                                    }
                                    if (kvs18to.Count > 0 && StringExtensions.IsInt(kvs18to[0].Value))
                                    {
                                        s.val2 = kvs18to[0].Value;
                                    }
                                    sc.Add(s);
                                }
                            }
                            break;//数字区间

                        case ConstValue.PatternType.Join:
                        case ConstValue.PatternType.RelatedPage:
                            var kvs19 = (from x in parameters
                                         where x.Key.ToLower() == a.Value.eName.ToLower()
                                         select x).ToList();
                            if (kvs19.Count > 0)
                            {
                                if (!string.IsNullOrWhiteSpace(kvs19[0].Value))
                                {
                                    // Both "0" and the empty Guid text count as no selection,
                                    // because this case covers both integer and Guid references.
                                    if (kvs19[0].Value != "0" && kvs19[0].Value != Guid.Empty.ToString())
                                    {
                                        s.val1 = kvs19[0].Value;
                                        s.patternId = a.Value.ID;
                                        s.operation = ConstValue.SearchOperation.Equal;
                                        s.pTypeId = (int)a.Value.pTypeId;
                                        sc.Add(s);
                                    }
                                }
                            }
                            break;

                    }

                }

            }
            //寻求是否拥有 order参数
            var ot = (from x in parameters
                      where x.Key.ToLower() == "_order"
                      select x).ToList();
            // Sorting is requested as "_order=<eName><1|2>", for example "_order=price2", where
            // the trailing digit is the orderBy value.
            if (ot.Count > 0)
            {
                var ts = ot[0].Value;
                // The greedy first group leaves only the last character for the direction, so
                // "price12" splits into "price1" and "2".
                Regex reg = new Regex(@"([\s\S]+)(1|2)$", RegexOptions.IgnoreCase);
                var ret = reg.Match(ts);
                // The eName is compared with case here, unlike the key matching above.
                var i1 = (from x in patterns
                          where x.eName == ret.Groups[1].Value
                          select x).ToList();
                if (i1.Count > 0)
                {
                    var i2 = (from x in sc
                              where x.patternId == i1[0].ID
                              select x).ToList();
                    if (i2.Count > 0)
                    {
                        // When several conditions share the pattern, as with a numeric range, only
                        // the first one found receives orderBy.
                        i2[0].orderBy = Convert.ToInt32(ret.Groups[2].Value);
                    }
                    else
                    {
                        // With no filter on the sorting field, a sort-only condition is added that
                        // has a pattern and order but no value or operation.
                        SearchCondition s = new SearchCondition();
                        s.patternId = i1[0].ID;
                        s.orderBy = Convert.ToInt32(ret.Groups[2].Value);
                        s.pTypeId = (int)i1[0].pTypeId;
                        sc.Add(s);
                    }
                }

            }

            return sc;
        }

        /// <summary>
        /// These three types read their values from the split keys "&lt;eName&gt;1" and
        /// "&lt;eName&gt;2" instead of "&lt;eName&gt;", which both the pairing query and the
        /// numeric case rely on.
        /// </summary>
        private static bool isNumericPattern(CooItemPatternDTO p)
        {
            return p.pTypeId == ConstValue.PatternType.Decimal
                || p.pTypeId == ConstValue.PatternType.Number
                || p.pTypeId == ConstValue.PatternType.Byte;
        }
    }
}
