/*
 * Turns a JSON list of key/value pairs from the report search form into grouping conditions and
 * filter conditions, then starts a new paged search. Search first collects the patterns bound to
 * elements of the report-search pages under the current page. It then writes the group and
 * calculate selections into qstring, checks their column counts, and builds lgc from the selected
 * pattern IDs. Each bound pattern is matched by its type to one fixed form key, giving one or two
 * SearchCondition entries per visit, and the _order and _sys_status keys add sort and process
 * conditions. The result replaces listSearchConditions and pageNumber before pageSearch is called.
 */
using CyvaVel.Core;
using CyvaVel.WcfClient.ClientCore;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using CyvaVel.WcfCommon.DTO;
using Newtonsoft.Json;
using CyvaVel.WcfCommon.Entities;
namespace CyvaVel.WcfClient
{
    public partial class ReportWnd : MetroWindow
    {

        /// <summary>
        /// searchStr is a JSON array of ComboBoxPairs. A JSON null or an empty array leaves obj
        /// empty, which fails the group check below, so the message is shown and nothing is
        /// searched. Reads cateId and pageId, rewrites qstring, and replaces lgc,
        /// listSearchConditions and pageNumber.
        /// </summary>
        public void Search(string searchStr)
        {
            // Elements on child pages of pageId whose page type is ReportSearch. The join is on
            // the element's pageId, so elements from every such child page are merged into one
            // list.
            var els = (from c in ClientCore.CacheDataService.listCooPageDTOs(cateId)
                       where c.parentId == pageId && c.pageType == ConstValue.PageType.ReportSearch
                       from d in ClientCore.CacheDataService.listCooPageElementDTOs(cateId)
                       where c.ID == d.pageId
                       select d).ToList();

            // Patterns of cateId only; used for the element join here and again for resolving the
            // _order key further down.
            var patterns = ClientCore.CacheDataService.listPatternDTOs(cateId);

            List<ComboBoxPairs> obj = JsonConvert.DeserializeObject<List<ComboBoxPairs>>(searchStr) ?? new List<ComboBoxPairs>();

            // Patterns referenced by those elements, ordered by type id. A pattern bound to two
            // elements appears twice, so the condition loop below visits it twice. The anonymous
            // wrapper d only holds the pattern.
            var listCooElements = (from a in els from b in patterns
                                   where a.patternId == b.ID
                                   select new { d = b }).OrderBy(y => y.d.pTypeId).ToList();
            List<SearchCondition> se = new List<SearchCondition>();
            if (obj.Any(x => x._Key == "_sys_group"))
            {
                // The lookbehind rejects any position after an earlier _sys_group, so at most one
                // match occurs. An existing _sys_group parameter, with its leading &, is replaced;
                // when qstring has none, the end of the string matches and the parameter is
                // appended. For value 5, "a=1&_sys_group=3" becomes "a=1&_sys_group=5" and "a=1"
                // becomes "a=1&_sys_group=5". This runs before the validation below, so a rejected
                // search has still rewritten qstring.
                qstring = Regex.Replace(qstring, @"(?<!_sys_group[\s\S]*)((&?_sys_group=[^&]+)|$)", "&" + @"_sys_group=" + obj.Find(x => x._Key == "_sys_group")._Value);
            }
            if (obj.Any(x => x._Key == "_sys_calculate"))
            {
                // Same replace-or-append rule for _sys_calculate; with value "7", "a=1" becomes
                // "a=1&_sys_calculate=7".
                qstring = Regex.Replace(qstring, @"(?<!_sys_calculate[\s\S]*)((&?_sys_calculate=[^&]+)|$)", "&" + @"_sys_calculate=" + obj.Find(x => x._Key == "_sys_calculate")._Value);
            }
            List<ComboBoxPairs> groupArr = obj.Where(x => x._Key == "_sys_group" || x._Key == "_sys_calculate").ToList();
            ComboBoxPairs gArr = groupArr.Find(x => x._Key == "_sys_group");
            ComboBoxPairs calArr = groupArr.Find(x => x._Key == "_sys_calculate");
            // Both keys must exist with non-blank values; otherwise the search stops after showing
            // the column-count rule.
            if (gArr == null || calArr == null || (String.IsNullOrWhiteSpace(gArr._Value) || String.IsNullOrWhiteSpace(calArr._Value)))
            {
                MessageBox.Show("分组1-3列，计算1列以上，计算+分组<=5列");
                return;
            }
            // Columns are counted as comma-separated entries, so "3,5_2" counts as 2 group
            // columns. Split always yields at least one entry, so the limits that bite are group
            // at most 3 and group plus calculate at most 5. Group "1,2" with calculate "3,4,5"
            // passes with 5; a fourth calculate column makes 6 and is rejected.
            var gNum = gArr._Value.Split(',').Count();
            var calNum = calArr._Value.Split(',').Count();
            if (gNum < 1 || gNum > 3 || calNum < 1 || gNum + calNum > 5)
            {
                MessageBox.Show("分组1-3列，计算1列以上，计算+分组<=5列");
                return;
            }
            if (groupArr.Count > 0)
            {
                // gidStrs gathers entries from both the group and the calculate values, so
                // calculated columns also become GroupCondition entries when their type is handled
                // below.
                List<string> gidStrs = new List<string>();
                foreach (var g in groupArr)
                {
                    if (!String.IsNullOrWhiteSpace(g._Value))
                    {
                        gidStrs.AddRange(g._Value.Split(','));
                    }
                }
                // Each entry keeps only its leading digits as a pattern ID, so "12_2" gives 12. An
                // entry with no leading digits yields an empty match, which Convert.ToInt32
                // rejects with a FormatException.
                List<int> gids = (from c in gidStrs select Convert.ToInt32(Regex.Match(c, @"^\d+").Value)).ToList();
                // Looked up in the full pattern cache, not only cateId's, and kept in cache order
                // rather than the order the user chose. A repeated ID in gids does not repeat a
                // pattern, since each cached pattern is filtered once.
                var allPatterns = ClientCore.CacheDataService.listPatternDTOs().Where(c => gids.Contains(c.ID)).ToList();
                // index counts every pattern, including types skipped by the default branch, so
                // findex is the 1-based position in allPatterns and skipped patterns leave gaps.
                int index = 0;
                // lgc is rebuilt on every search, so earlier group selections do not carry over.
                lgc = new List<GroupCondition>();
                foreach (CooItemPatternDTO patt in allPatterns)
                {
                    index++;
                    switch (patt.pTypeId)
                    {
                        case ConstValue.PatternType.Guid:
                        case ConstValue.PatternType.MultiSelect:
                        case ConstValue.PatternType.SmallText:
                        case ConstValue.PatternType.TextArea:
                        case ConstValue.PatternType.MultiStatus:
                        case ConstValue.PatternType.MultiSelectWord:

                            #region
                            // Text-like and selection types get a plain GroupCondition with no
                            // Format.
                            GroupCondition gc = new GroupCondition();
                            gc.findex = index;
                            gc.patternId = patt.ID;
                            gc.pTypeId = patt.pTypeId.Value;
                            lgc.Add(gc);
                            break;
                        #endregion

                        case ConstValue.PatternType.Date:
                            #region
                            //格式化
                            gc = new GroupCondition();
                            gc.findex = index;
                            gc.patternId = patt.ID;
                            gc.pTypeId = patt.pTypeId.Value;
                            // Format defaults to 3. An entry of the form "<patternId>_<n>"
                            // overrides it, so "12_2" sets Format 2 for pattern 12. The prefix
                            // includes the underscore, so "12_2" does not match pattern 1.
                            gc.Format = 3;
                            var formats = gidStrs.Where(c => c.ToString().ToLower().StartsWith(patt.ID + "_")).ToList();
                            if (formats.Count > 0)
                            {
                                // Only the first matching entry is used when several carry a
                                // format for the same pattern.
                                gc.Format = Convert.ToInt32(Regex.Match(formats[0], "_(\\d+)").Groups[1].Value);
                            }
                            lgc.Add(gc);
                            break;
                        #endregion
                        default://暂时不支持的情况
                            break;
                    }
                }
            }
            // A fixed entry with findex 2 and zero pattern and type IDs is appended after the
            // selected columns on each search that passes validation.
            GroupCondition ocondition = new GroupCondition();
            ocondition.findex = (byte)(2);
            ocondition.patternId = 0;
            ocondition.pTypeId = 0;
            lgc.Add(ocondition);
            if (obj != null && obj.Count > 0)
            {
                // Each pattern type reads one fixed form key, so every pattern of the same type
                // gets the same value, and where a key appears more than once only its first pair
                // is used. sc is created fresh per pattern and added only when its key yields a
                // value.
                foreach (var t in listCooElements)
                {
                    SearchCondition sc = new SearchCondition();
                    switch (t.d.pTypeId)
                    {
                        case ConstValue.PatternType.MultiUser:
                            var aTag = obj.Where(x => x._Key == "_SqlCreateTag").ToList();
                            if (aTag.Count > 0)
                            {
                                // The _SqlCreateTag value is a tag list name. The first tag of
                                // cateId with that listname supplies its ID in val1, and the name
                                // itself goes to val2; no matching tag means no condition.
                                var rs = CyvaVel.WcfClient.ClientCore.CacheDataService.listTags(cateId).Where(x => x.listname == aTag[0]._Value).ToList();
                                if (rs.Count > 0)
                                {
                                    //传值tag.ID
                                    sc.val1 = rs[0].ID;
                                    sc.val2 = aTag[0]._Value;
                                    sc.patternId = t.d.ID;
                                    sc.operation = ConstValue.SearchOperation.Contains;
                                    sc.pTypeId = t.d.pTypeId.Value;
                                    se.Add(sc);
                                }
                            }
                            break;
                        case ConstValue.PatternType.CheckBox:
                            if (obj.Any(x => x._Key == "_sys_totals"))
                            {
                                ComboBoxPairs _sys_totals = obj.Find(x => x._Key == "_sys_totals");
                                // Compared case-insensitively; val1 is then true.ToString(), which
                                // is "True".
                                if (_sys_totals._Value.ToLower().ToString() == "true")
                                {
                                    sc.val1 = true.ToString();
                                    sc.patternId = t.d.ID;
                                    sc.operation = ConstValue.SearchOperation.Contains;
                                    sc.pTypeId = t.d.pTypeId.Value;
                                    se.Add(sc);
                                }
                            }
                            break;
                        case ConstValue.PatternType.MultiStatus://分类标签
                        case ConstValue.PatternType.Index://首字母
                            // Both types read the same _TagListName key and filter by equality; a
                            // blank value adds nothing.
                            var listname = obj.Where(x => x._Key == "_TagListName").ToList();
                            if (listname.Count > 0 && !String.IsNullOrWhiteSpace(listname[0]._Value))
                            {
                                sc.val1 = listname[0]._Value;
                                sc.patternId = t.d.ID;
                                sc.operation = ConstValue.SearchOperation.Equal;
                                sc.pTypeId = t.d.pTypeId.Value;
                                se.Add(sc);
                            }
                            break;
                        case ConstValue.PatternType.SmallText:
                        case ConstValue.PatternType.TextArea:
                        case ConstValue.PatternType.Date:
                            // Both the equal-text value and the like-text value may apply to the same
                            // pattern. Each one gets its own SearchCondition.
                            var equalText = obj.Where(x => x._Key == "_SqlEqualOperationSe7Oh").ToList();
                            var likeText = obj.Where(x => x._Key == "_SqlEqualOperationSe7IDTextOh").ToList();
                            if (equalText.Count > 0 && !String.IsNullOrWhiteSpace(equalText[0]._Value))
                            {
                                sc.val1 = equalText[0]._Value;
                                sc.patternId = t.d.ID;
                                sc.operation = ConstValue.SearchOperation.Equal;
                                sc.pTypeId = t.d.pTypeId.Value;
                                se.Add(sc);
                            }
                            // sc is replaced by a fresh object before the like condition, so the
                            // equal condition already in se keeps its own values.
                            if (likeText.Count > 0 && !String.IsNullOrWhiteSpace(likeText[0]._Value))
                            {
                                sc = new SearchCondition();
                                sc.val1 = likeText[0]._Value;
                                sc.patternId = t.d.ID;
                                sc.operation = ConstValue.SearchOperation.Like;
                                sc.pTypeId = t.d.pTypeId.Value;
                                se.Add(sc);
                            }
                            break;

                        case ConstValue.PatternType.Guid://公文类型
                        case ConstValue.PatternType.MultiSelect:
                            var _FunctionTypeGuid = obj.Where(x => x._Key == "_FunctionTypeGuid").ToList();
                            // Blank and "0" both count as no selection.
                            if (_FunctionTypeGuid.Count > 0 && !String.IsNullOrWhiteSpace(_FunctionTypeGuid[0]._Value) && _FunctionTypeGuid[0]._Value != "0")
                            {
                                sc.val1 = _FunctionTypeGuid[0]._Value;
                                sc.patternId = t.d.ID;
                                sc.operation = ConstValue.SearchOperation.Equal;
                                sc.pTypeId = t.d.pTypeId.Value;
                                se.Add(sc);
                            }
                            break;
                        case ConstValue.PatternType.RelatedPage://多关联
                        case ConstValue.PatternType.JoinMulti:
                            var _SqlCreateMultiGuid = obj.Where(x => x._Key == "_SqlCreateMultiGuid").ToList();

                            // Blank, "0" and the empty GUID string all count as no selection.
                            if (_SqlCreateMultiGuid.Count > 0 && !String.IsNullOrWhiteSpace(_SqlCreateMultiGuid[0]._Value) && _SqlCreateMultiGuid[0]._Value != "0" && _SqlCreateMultiGuid[0]._Value != Guid.Empty.ToString())
                            {
                                sc.val1 = _SqlCreateMultiGuid[0]._Value;
                                sc.patternId = t.d.ID;
                                sc.operation = ConstValue.SearchOperation.Equal;
                                sc.pTypeId = t.d.pTypeId.Value;
                                se.Add(sc);
                            }
                            break;
                        case ConstValue.PatternType.Join://单关联 
                            var _SqlCreateSingleReferenceGuid = obj.Where(x => x._Key == "_SqlCreateSingleReferenceGuid").ToList();
                            if (_SqlCreateSingleReferenceGuid.Count > 0 && !String.IsNullOrWhiteSpace(_SqlCreateSingleReferenceGuid[0]._Value))
                            {
                                sc.val1 = _SqlCreateSingleReferenceGuid[0]._Value;
                                sc.patternId = t.d.ID;
                                sc.operation = ConstValue.SearchOperation.Equal;
                                sc.pTypeId = t.d.pTypeId.Value;
                                // An optional _type pair overrides Equal with its numeric
                                // operation code; a non-numeric value makes Convert.ToInt32 throw.
                                var _SqlCreateSingleReferenceGuid_type = obj.Where(x => x._Key == "_SqlCreateSingleReferenceGuid_type").ToList();
                                if (_SqlCreateSingleReferenceGuid_type.Count > 0)
                                {
                                    sc.operation = Convert.ToInt32(_SqlCreateSingleReferenceGuid_type[0]._Value);
                                }
                                se.Add(sc);
                            }
                            break;
                        case ConstValue.PatternType.Tag://独立标签
                            var tagRangeBox = obj.Where(x => x._Key == "_SqlCreateTag_gtSp2tzK_box").ToList();
                            // The range applies only when the box value is "true" in any letter
                            // case. val2 becomes "min,max": min "3" and max "10" give "3,10", a
                            // missing or non-integer min gives "0,10", and a missing max leaves
                            // "3,". val1 is not set for this condition.
                            if (tagRangeBox.Count > 0 && tagRangeBox[0]._Value.ToLower() == "true")
                            {
                                sc.patternId = t.d.ID;
                                sc.operation = ConstValue.SearchOperation.Contains;
                                sc.pTypeId = t.d.pTypeId.Value;
                                var tagRangeMin = obj.Where(x => x._Key == "_SqlCreateTag_gtSp2tzK_min").ToList();
                                var tagRangeMax = obj.Where(x => x._Key == "_SqlCreateTag_gtSp2tzK_max").ToList();

                                if (tagRangeMin.Count > 0 && StringExtensions.IsInt(tagRangeMin[0]._Value))
                                {
                                    sc.val2 = tagRangeMin[0]._Value + ",";
                                }
                                else
                                {
                                    sc.val2 = "0,";
                                }
                                if (tagRangeMax.Count > 0 && StringExtensions.IsInt(tagRangeMax[0]._Value))
                                {
                                    sc.val2 += tagRangeMax[0]._Value;
                                }
                                se.Add(sc);
                            }
                            break;

                        case ConstValue.PatternType.MultiSelectWord://状块
                            var _state = obj.Where(x => x._Key == "_CurrentState").ToList();
                            // Blank and the empty GUID both count as no state selected.
                            if (_state.Count > 0 && !String.IsNullOrWhiteSpace(_state[0]._Value) && _state[0]._Value != Guid.Empty.ToString())
                            {
                                sc.val1 = _state[0]._Value;
                                sc.patternId = t.d.ID;
                                sc.operation = ConstValue.SearchOperation.Equal;
                                sc.pTypeId = t.d.pTypeId.Value;
                                se.Add(sc);
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
            var listOrder = obj.Where(x => x._Key == "_order").ToList();
            if (listOrder.Count > 0 && listOrder[0]._Value != null && listOrder[0]._Value != "0")
            {
                // The last character, 1 or 2, is the sort direction, and the rest is the pattern's
                // eName (as ItemOrderInit writes it). For example, "abc2" gives key "abc" and order 2. If
                // the value does not end in 1 or 2, the groups are empty and no pattern matches.
                Regex reg = new Regex(@"([\s\S]+)(1|2)$", RegexOptions.IgnoreCase);
                string _val = listOrder[0]._Value;
                var ret = reg.Match(_val);
                // eName is matched only against patterns of cateId.
                var i1 = patterns.Where(x => x.eName == ret.Groups[1].Value).ToList();
                if (i1.Count > 0)
                {
                    // If a filter condition already exists for that pattern, the sort goes on the
                    // first one; otherwise a sort-only condition with no operation or value is
                    // appended. For "abc2" with pattern abc not filtered, a new entry with orderBy
                    // 2 is added.
                    var sb = se.Where(x => (x.patternId == i1[0].ID)).ToList();
                    if (sb.Count > 0)
                    {
                        sb[0].orderBy = Convert.ToInt32(ret.Groups[2].Value);
                    }
                    else
                    {
                        var rw = new SearchCondition();
                        rw.patternId = i1[0].ID;
                        rw.orderBy = Convert.ToInt32(ret.Groups[2].Value);
                        rw.pTypeId = i1[0].pTypeId.Value;
                        se.Add(rw);
                    }
                }
            }
            var fc = obj.Where(x => x._Key == "_sys_status").ToList();

            if (fc.Count > 0)
            {
                // A case-insensitive "true" or "on" adds a process condition that has no pattern
                // ID: Contains with the integer 0 in val1.
                if (fc[0]._Value.ToLower() == "true" || fc[0]._Value.ToLower() == "on")//有新建进程
                {
                    SearchCondition tmpSc = new SearchCondition();
                    tmpSc.pTypeId = ConstValue.PatternType.Process;
                    tmpSc.operation = ConstValue.SearchOperation.Contains;
                    tmpSc.val1 = Convert.ToInt32(0);
                    se.Add(tmpSc);
                }
            }
            // A new search starts at page 1, and the condition list is replaced rather than merged
            // before pageSearch is called.
            this.pageNumber = 1;
            this.listSearchConditions = se;
            pageSearch();
        }
    }
}
