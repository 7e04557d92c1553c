/*
 * Two serializable state holders. SystemContext only carries user, role, cache and permission
 * data. ListContext2 holds one category's list state and offers short lookups that turn element
 * names into search values, option lists, related rows and attribute text. Its pattern list and
 * view joins load from CacheDataService on first use whenever they are null or empty, keyed by
 * cateId, so cateId must be set before PAT, REQ, VAD, UNQ or JON run.
 */
using CyvaVel.WcfCommon.DTO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyvaVel.WcfClient.ClientCore
{
    [Serializable]
    public class SystemContext
    {
        public int cacheSecs { set; get; }
        public string queryString { set; get; }
        public List<CooCategoryDTO> allowedCategories { set; get; }
        public List<CooPageDTO> allowedPages { set; get; }
        public cUser currentUser { set; get; }
        public List<CooItemRoleDTO> currentRoles { set; get; }

    }

    [Serializable]
    public class ListContext2
    {
        public string queryString { set; get; }
        public List<CooItemPatternDTO> pats { get; set; }
        public List<CooViewJoinDTO> listViewJoins { set; get; }
        public int cateId { set; get; }
        public string pageName { set; get; }
        public List<SearchCondition> lsc { set; get; }

        public List<object> C { get; set; }
        public Dictionary<string, List<object>> R { set; get; }
        public Dictionary<string, List<ComboBoxPairs>> source { set; get; }
        public string statisticStr { get; set; }
        public int totalCount { get; set; }
        public string pageStr { set; get; }
        public List<SearchCondition> osc { set; get; }
        /// <summary>
        /// Public field, not a property, that starts as false.
        /// </summary>
        public bool IsTagEditable = false;
        /// <summary>
        /// Passes this context's cateId and lsc to P.SearchOperation along with the name.
        /// </summary>
        public string SO(string ename)
        {
            return P.SearchOperation(ename, cateId, lsc);
        }

        /// <summary>
        /// A trailing x1 or x2 picks an indexed value, so "pricex2" becomes SR("price", 2). The
        /// greedy group keeps any earlier x, so "boxx1" gives "box" and index 1.
        /// </summary>
        public string SR(string ename)
        {
            if (ename.EndsWith("x1") || ename.EndsWith("x2"))
            {
                var match = System.Text.RegularExpressions.Regex.Match(ename, @"([\s\S]+)x(1|2)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                return SR(match.Groups[1].Value, Convert.ToInt32(match.Groups[2].Value));
            }
            return P.SearchConditionValue(ename, cateId, lsc);
        }

        public string SR(string ename, int varIndex)
        {
            return P.SearchConditionValueIndex(ename, lsc, varIndex);
        }

        /// <summary>
        /// A missing key gives a new empty list, which callers may change without touching source;
        /// source itself must not be null.
        /// </summary>
        public List<ComboBoxPairs> SL(string ename)
        {
            if (source.Keys.Contains(ename))
            {
                return source[ename];
            }
            return new List<ComboBoxPairs>();
        }

        /// <summary>
        /// Builds the key from the first run of digits in sCateId plus baseId, so ("cate12", 5)
        /// looks up "12_5". With no digits the key becomes "_5".
        /// </summary>
        public List<object> RR(string sCateId, int baseId)
        {
            var i = System.Text.RegularExpressions.Regex.Match(sCateId, @"\d+").Value;
            if (R.ContainsKey(i + "_" + baseId))
            {
                return R[i + "_" + baseId];
            }
            return new List<object>();
        }

        /// <summary>
        /// Pulls the id after "__c" from the name, so "title__c42" selects the pattern whose ID is
        /// 42. With no match it returns a new empty DTO, so REQ, VAD and UNQ give blank text
        /// instead of failing.
        /// </summary>
        public CooItemPatternDTO PAT(string ename)
        {
            if (pats == null || pats.Count == 0)
            {
                pats = CacheDataService.listPatternDTOs(cateId);
            }
            var plist = pats.Where(x => x.ID.ToString() == System.Text.RegularExpressions.Regex.Match(ename, @"__c(\d+)").Groups[1].Value).ToList();
            if (plist.Count > 0)
            {
                return plist[0];
            }
            else
            {
                return new CooItemPatternDTO();
            }
        }

        /// <summary>
        /// Gives the spaced fragment only when required equals true, otherwise an empty string.
        /// </summary>
        public String REQ(string ename)
        {
            return PAT(ename).required == true ? " req=\"true\" " : "";
        }

        /// <summary>
        /// The validator passes through S.Esc before it is wrapped in quotes.
        /// </summary>
        public String VAD(string ename)
        {
            var p = PAT(ename);
            if (!string.IsNullOrWhiteSpace(p.validator))
            {
                return " vad = \"" + S.Esc(p.validator) + "\"";
            }
            return "";
        }

        public String UNQ(string ename)
        {
            return PAT(ename).isUnique == true ? " unq=\"true\" " : string.Empty;
        }

        /// <summary>
        /// Takes the first view join whose categoryId equals the matched pattern's categoryId and
        /// returns its joinCategoryId as text. It returns an empty string when no pattern or join
        /// matches.
        /// </summary>
        public string JON(string ename)
        {
            if (listViewJoins == null || listViewJoins.Count == 0)
            {
                listViewJoins = CacheDataService.listViewJoins(cateId);
            }
            // Patterns are loaded here on first use, the same way PAT loads them.
            if (this.pats == null || this.pats.Count == 0)
            {
                this.pats = CacheDataService.listPatternDTOs(cateId);
            }
            // This local shadows the field, which is why the lines above use this.pats.
            var pats = this.pats.Where(x => x.ID.ToString() == System.Text.RegularExpressions.Regex.Match(ename, @"__c(\d+)").Groups[1].Value).ToList();

            if (pats.Count == 0)
            {
                return "";
            }
            var ListViewJoins = listViewJoins.Where(x => x.categoryId == pats[0].categoryId).ToList();
            if (ListViewJoins.Count > 0)
            {
                return ListViewJoins[0].joinCategoryId.ToString();
            }
            return string.Empty;
        }

    }
}
