/*
 * Context objects whose helper methods give page markup its values, option lists and attribute
 * fragments. CreateContext and ViewContext resolve an item pattern from an element name and turn
 * its required, validator and unique settings into text such as req="true", while SR passes pats,
 * patternMapping and C to P.getValue. LogContext reads search-condition values by parameter name,
 * and an x1 or x2 suffix selects val1 or val2. No helper checks its collections for null, so
 * source, pats, listViewJoins, lsc and ctxList must be set before use. ComplexContext groups
 * several contexts by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.Core;
using System.Text.RegularExpressions;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient.ClientCore
{
    /// <summary>
    /// Context for create pages: element names carry the pattern ID after "__c", so "f__c42" refers
    /// to the pattern whose ID is 42.
    /// </summary>
    [Serializable()]
    public class CreateContext
    {
        public Dictionary<int, int> patternMapping { get; set; }
        public List<CooItemPatternDTO> pats { get; set; }
        public string pageName { get; set; }
        public int cateId { get; set; }
        public dynamic C { get; set; }
        public Dictionary<string, Object> R { get; set; }

        public Dictionary<string, List<ComboBoxPairs>> source { get; set; }

        public List<CooViewJoinDTO> listViewJoins { get; set; }

        public int? rid { get; set; }
        /// <summary>
        /// Returns the list stored under ename, so edits to it change source; an unknown name gets
        /// a new empty list.
        /// </summary>
        public List<ComboBoxPairs> SL(string ename)
        {
            if (source.Keys.Contains(ename))
            {
                return source[ename];
            }
            else
            {
                return new List<ComboBoxPairs>();
            }
        }

        public dynamic SR(string ename)
        {
            return P.getValue(pats, patternMapping, ename, C);
        }

        public CooItemPatternDTO PAT(string ename)
        {
            // Compares the digits after the first "__c" with ID.ToString(); the first match wins,
            // and with none a new default DTO is returned, so REQ, VAD and UNQ can read its fields
            // without a null check.
            var pslist = pats.Where(x => x.ID.ToString() == Regex.Match(ename, @"__c(\d+)").Groups[1].Value).ToList();
            if (pslist.Count > 0)
            {
                return pslist[0];
            }
            else
            {
                return new CooItemPatternDTO();
            }
        }

        /// <summary>
        /// Gives the first view join for the matched pattern's category as text; a missing pattern
        /// or join yields an empty string.
        /// </summary>
        public String JON(string ename)
        {
            var pslist = pats.Where(x => x.ID.ToString() == Regex.Match(ename, @"__c(\d+)").Groups[1].Value).ToList();
            if (pslist.Count == 0) return "";
            var vjlist = listViewJoins.Where(x => x.categoryId == pslist[0].categoryId).ToList();
            if (vjlist.Count > 0)
            {
                return vjlist[0].joinCategoryId.ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Picks one join among those for the pattern's category, preferring a join to the joined
        /// category's unique pattern and otherwise the lowest small-text pattern.
        /// </summary>
        public CooViewJoinDTO JOIN(string ename)
        {
            var pslist = pats.Where(x => x.ID.ToString() == Regex.Match(ename, @"__c(\d+)").Groups[1].Value).ToList();
            if (pslist.Count == 0) return new CooViewJoinDTO();
            var jpattern = listViewJoins.Where(x => x.categoryId == pslist[0].categoryId).ToList();
            if (jpattern.Count > 0)
            {
                // Any pattern with isUnique set, true or false, counts here, and only the first of
                // them is tried.
                var uniques = CacheDataService.listPatternDTOs(jpattern[0].joinCategoryId.Value).Where(x => x.isUnique != null).ToList();
                // When such patterns exist but no join targets the first one, the method falls to
                // the default DTO without trying the small-text rule.
                if (uniques.Count > 0)
                {
                    var ulist = jpattern.Where(x => x.joinPatternId == uniques[0].ID).ToList();
                    if (ulist.Count > 0)
                    {
                        return ulist[0];
                    }
                }
                else
                {
                    var jlist = CacheDataService.listPatternDTOs(jpattern[0].joinCategoryId.Value).Where(x => x.pTypeId == ConstValue.PatternType.SmallText).ToList();
                    // Pairs each small-text pattern with every join and keeps joins whose
                    // joinPatternId is one of those patterns; with small-text IDs 7 and 3 and
                    // joins to 9, 7 and 3, ordering leaves the join to 3 first.
                    var olist = jlist.SelectMany(a => jpattern, (a, b) => new { a, b }).Where(a => a.a.ID == a.b.joinPatternId).Select(a => a.b).OrderBy(x => x.joinPatternId).ToList();
                    if (olist.Count > 0)
                    {
                        return olist[0];
                    }
                }
            }
            // A new empty DTO stands for "no join", so callers never get null.
            return new CooViewJoinDTO();
        }

        public String REQ(string ename)
        {
            var pslist = PAT(ename);
            // required is compared with true, so both false and an unset value give an empty
            // string.
            if (pslist.required == true)
            {
                // The spaces on both sides let the fragment be dropped straight into a tag between
                // other attributes.
                return " req=\"true\" ";
            }
            else
            {
                return "";
            }
        }

        public String VAD(string ename)
        {
            var pslist = PAT(ename);
            if (!String.IsNullOrWhiteSpace(pslist.validator))
            {
                // The validator goes through S.Esc before it is put between double quotes.
                return " vad = \"" + S.Esc(pslist.validator) + "\"";
            }
            else
            {
                return "";
            }
        }

        public String UNQ(string ename)
        {
            var pslist = PAT(ename);
            if (pslist.isUnique == true)
            {
                return " unq=\"true\" ";
            }
            else
            {
                return string.Empty;
            }
        }
    }

    /// <summary>
    /// Context for view pages: patterns are found by eName, ignoring case, not by an ID inside the
    /// element name.
    /// </summary>
    [Serializable()]
    public class ViewContext
    {
        public Dictionary<int, int> patternMapping { get; set; }
        public List<CooItemPatternDTO> pats { get; set; }
        public string pageName { get; set; }

        public int cateId { get; set; }
        public dynamic C { get; set; }
        public Dictionary<string, List<Object>> R { get; set; }

        public Dictionary<string, List<ComboBoxPairs>> source { get; set; }

        public List<CooViewJoinDTO> listViewJoins { get; set; }

        public int indexId { get; set; }
        public List<ComboBoxPairs> SL(string ename)
        {
            if (source.Keys.Contains(ename))
            {
                return source[ename];
            }
            else
            {
                return new List<ComboBoxPairs>();
            }
        }

        public dynamic SR(string ename)
        {
            return P.getValue(pats, patternMapping, ename, C);
        }

        public CooItemPatternDTO PAT(string ename)
        {
            var pslist = pats.Where(x => x.eName.ToLower() == ename.ToLower()).ToList();
            if (pslist.Count > 0)
            {
                return pslist[0];
            }
            else
            {
                return new CooItemPatternDTO();
            }
        }

        public String JON(string ename)
        {
            // Built on JOIN, so it returns the first join's category even where
            // CreateContext.JON's rule would differ.
            return JOIN(ename).joinCategoryId.NullToString();
        }

        /// <summary>
        /// Takes the first join for the pattern's category, with none of CreateContext's unique or
        /// small-text preference.
        /// </summary>
        public CooViewJoinDTO JOIN(string ename)
        {
            var pslist = pats.Where(x => x.eName.ToLower() == ename.ToLower()).ToList();
            if (pslist.Count == 0) return new CooViewJoinDTO();
            var vjlist = listViewJoins.Where(x => x.categoryId == pslist[0].categoryId).ToList();
            if (vjlist.Count > 0)
            {
                return vjlist[0];
            }
            else
            {
                return new CooViewJoinDTO();
            }
        }

        public String REQ(string ename)
        {
            var pslist = PAT(ename);
            if (pslist.required == true)
            {
                return " req=\"true\" ";
            }
            else
            {
                return "";
            }
        }

        public String VAD(string ename)
        {
            var pslist = PAT(ename);
            if (!String.IsNullOrWhiteSpace(pslist.validator))
            {
                return " vad = \"" + S.Esc(pslist.validator) + "\"";
            }
            else
            {
                return "";
            }
        }
        /// <summary>
        /// Same as REQ but for isUnique; only true yields the unq attribute.
        /// </summary>
        public String UNQ(string ename)
        {
            var pslist = PAT(ename);
            if (pslist.isUnique == true)
            {
                return " unq=\"true\" ";
            }
            else
            {
                return string.Empty;
            }
        }

    }

    /// <summary>
    /// Context for log pages: holds search conditions, option lists and paging and count values for
    /// the result.
    /// </summary>
    [Serializable]
    public class LogContext
    {
        public int cateId { get; set; }

        public List<LogSearchCondition> lsc { get; set; }

        public List<Object> C { get; set; }

        public Dictionary<string, Object> R { get; set; }

        public bool IsTagEditable;
        public Dictionary<string, List<ComboBoxPairs>> source { get; set; }

        /// <summary>
        /// EndsWith is case-sensitive, so only lowercase x1 or x2 splits the name: "amountx2"
        /// becomes SR("amount", 2) and returns val2, and any other name ending in x1 is split the
        /// same way.
        /// </summary>
        public string SR(string ename)
        {
            if (ename.EndsWith("x1") || ename.EndsWith("x2"))
            {
                var arrs = Regex.Match(ename, @"([\s\S]+)x(1|2)$", RegexOptions.IgnoreCase);
                return SR(arrs.Groups[1].Value, Convert.ToInt32(arrs.Groups[2].Value));
            }

            // Names without the suffix read val1 of the first condition whose pname matches
            // exactly; a missing condition or a null value gives an empty string.
            var list = lsc.Where(x => x.pname == ename).ToList();
            if (list.Count > 0 && list[0].val1 != null)
            {
                return list[0].val1.ToString();
            }
            else
            {
                return "";
            }
        }
        public string SR(string ename, int varIndex)
        {
            var list = lsc.Where(x => x.pname == ename).ToList();
            // Index 1 reads val1 and 2 reads val2; any other index returns an empty string.
            switch (varIndex)
            {
                case 1:
                    if (list.Count > 0 && list[0].val1 != null)
                    {
                        return list[0].val1.ToString();
                    }
                    else
                    {
                        return "";
                    }

                case 2:
                    if (list.Count > 0 && list[0].val2 != null)
                    {
                        return list[0].val2.ToString();
                    }
                    else
                    {
                        return "";
                    }

                default:
                    return "";
            }
        }

        /// <summary>
        /// Same lookup as the other contexts: the stored list, or a new empty one for an unknown
        /// name.
        /// </summary>
        public List<ComboBoxPairs> SL(string ename)
        {
            if (source.Keys.Contains(ename))
            {
                return source[ename];
            }
            else
            {
                return new List<ComboBoxPairs>();
            }
        }

        public String statisticStr { get; set; }

        public int totalCount { get; set; }

        public String pageStr { get; set; }

        public List<SearchCondition> osc { get; set; }

        public int feedbackCount { get; set; }

        public int unreadCount { get; set; }
    }

    /// <summary>
    /// Holds several contexts under names so one page can reach each of them.
    /// </summary>
    [Serializable]
    public class ComplexContext
    {
        public Dictionary<string, Object> ctxList { get; set; }
        public string pageName { get; set; }
        public int rid { get; set; }

        /// <summary>
        /// Returns the object stored under name, or null when the name is absent; callers must cast
        /// it to the context type they expect.
        /// </summary>
        public Object ctx(string name)
        {
            if (ctxList.Keys.Contains(name))
            {
                return ctxList[name];
            }
            return null;
        }
    }
}
