/*
 * Holds the state for building or editing category data through a dynamic form: pattern
 * definitions, combo-box sources, related patterns, view and item joins, and the current indexId.
 * The helper methods read these properties directly, so they must be filled in before any helper
 * is called. Most helpers take an element name that carries "__c" plus a pattern ID. They use that
 * name to find the pattern in pats, then return markup attribute fragments (required, validator,
 * unique) or the join data linked to that pattern's category. SL and JN answer from source and
 * outJoins alone.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using CyvaVel.WcfCommon.DTO;
using System.Text;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient.ClientCore
{
    /// <summary>
    /// 这个模型用于动态的编辑或建立分类信息
    /// </summary>
    [Serializable]
    public class EditContext
    {
        /// <summary>
        /// Passed together with pats and C to P.getValue in SR.
        /// </summary>
        public Dictionary<int, int> patternMapping { get; set; }
		
		public List<CooItemPatternDTO> pats { get; set; }
        //是pattern还是detail
        public string pageName { get; set; }
        //当前分类ID
        public int cateId { get; set; }
        /// <summary>
        /// Cook、Core类实例
        /// </summary>
        public dynamic C { get; set; }
        //搭配的Pattern实体列表
        public Dictionary<int, List<dynamic>> R { get; set; }
        //模板数据源
        public Dictionary<string, List<ComboBoxPairs>> source { get; set; }
        //所有关联关系图
        public Dictionary<int, List<CooItemPatternDTO>> relatedPatterns { get; set; }
        //当前所有视图连接
        public List<CooViewJoinDTO> listViewJoins { get; set; }
        //当前所有切片连接
        public List<CooItemJoinDTO> outJoins { get; set; }
        //当前分类ID
        public int indexId { get; set; }
        //用于取色用的Patterns List（id,category,order）id的'_'分隔，category#order的'_'分隔
        public string vpats { get; set; }
        /// <summary>
        /// 从下拉框数据源中选取指定的下拉框名称
        /// </summary>
        /// <param name="ename"></param>
        /// <returns></returns>
        public List<ComboBoxPairs> SL(string ename)
        {
            

            // A name not present in source gives a new empty list instead of a
            // KeyNotFoundException.
            if (source.Keys.Contains(ename))
                return source[ename];
            else
                return new List<ComboBoxPairs>();
        }
        /// <summary>
        /// 取分类关系表对应的字符串
        /// </summary>
        /// <param name="joinCategoryId">关系分类名称</param>
        /// <returns>完整的引用分类主键</returns>
        public string JN(string joinCategoryId)
        {
            // Keeps only joins whose baseId equals indexId and whose joinCategoryId, turned into
            // text, equals the argument; because the test compares strings, "7" matches category 7
            // but "07" does not.
            var outJoinsSelect = this.outJoins.ToList().Where(x => x.baseId == this.indexId && x.joinCategoryId.ToString() == joinCategoryId).ToList();
            // When nothing matches, the result is "0" rather than an empty string.
            if (outJoinsSelect.Count > 0)
            {
                var sb = new System.Text.StringBuilder();
                foreach (var s in outJoinsSelect)
                    sb.AppendFormat(",{0}", s.joinId);
                // Each id is written with a leading comma and the edge commas are then trimmed, so
                // joinIds 4 and 9 become ",4,9" and then "4,9".
                return sb.ToString().Trim(',');
            }
            else
                return "0";
        }
        public string JC(dynamic d, string prop)
        {
            // The first run of digits in prop is taken as the pattern ID, e.g. "__c12" gives 12; a
            // prop with no digits returns an empty string.
            if (!Regex.IsMatch(prop, @"\d+")) return string.Empty;
            int pid = Convert.ToInt32(Regex.Match(prop, @"\d+").Value);
            CooItemPatternDTO curp = new CooItemPatternDTO();
            // Scans each category's pattern list and stops at the first list that contains the ID.
            foreach (var k in relatedPatterns.Keys)
            {
                var templ = relatedPatterns[k];
                if (templ.Any(x => x.ID == pid))
                {
                    curp = relatedPatterns[k].Find(x => x.ID == pid);
                    break;
                }
            }
            List<CooItemPatternDTO> pl = relatedPatterns[curp.categoryId.Value];
            if (!pl.Any(x => x.pTypeId == ConstValue.PatternType.Index))
                return string.Empty;
            else
            {
                // Sorting by ID makes the list position match the property suffix, so if the
                // Index-type pattern is third by ID, prop2 becomes "v2".
                pl = pl.OrderBy(x => x.ID).ToList();
                string prop2 = string.Empty;
                for (int i = 0; i < pl.Count; i++)
                {
                    if (pl[i].pTypeId == ConstValue.PatternType.Index)
                    {
                        prop2 = "v" + i;
                        break;
                    }
                }
                int value = (int)d.GetType().GetProperty(prop2).GetValue(d, null);
                return string.Empty;
            }
        }
        /// <summary>
        /// 获取数据源
        /// </summary>
        /// <param name="ename"></param>
        /// <returns></returns>
        public dynamic SR(string ename)
        {
            return P.getValue(pats, patternMapping, ename, C);
        }
        public CooItemPatternDTO PAT(string ename)
        {
            // The digits after "__c" in ename are compared with each pattern ID as text, so
            // "f__c15" selects pattern 15; if ename has no "__c" digits, the captured text is
            // empty.
            var x = pats.Where(x0 => x0.ID.ToString() == Regex.Match(ename, @"__c(\d+)").Groups[1].Value);
            // Returns the first match, or a new blank DTO so that REQ, VAD and UNQ can read fields
            // without a null check.
            if (x.Count() > 0)
                return x.ToList()[0];
            else
                return new CooItemPatternDTO();
        }
        public string JON(string ename)
        {
            var p = pats.Where(x => x.ID.ToString() == Regex.Match(ename, @"__c(\d+)").Groups[1].Value);
            // Returns an empty string when no pattern matches, and otherwise gives the
            // joinCategoryId of the first view join for that pattern's category.
            if (p.Count() == 0) return "";
            var joins2 = listViewJoins.Where(x => x.categoryId == p.First().categoryId);
            if (joins2.Count() > 0)
                return joins2.ToList()[0].joinCategoryId.ToString();
            else
                return string.Empty;
        }
        public CooViewJoinDTO JOIN(string ename)
        {
            var p = pats.Where(x => x.ID.ToString() == Regex.Match(ename, @"__c(\d+)").Groups[1].Value);
            if (p.Count() == 0) return new CooViewJoinDTO();
            var joins2 = listViewJoins.Where(x => x.categoryId == p.First().categoryId).ToList();
            if (joins2.Count > 0)
            {
                var name = joins2[0];
                // The first view join's joinCategoryId selects the joined category's cached
                // patterns; any pattern with isUnique set to a non-null value, even false, counts
                // as a key candidate.
                var spatterns = CacheDataService.listPatternDTOs(name.joinCategoryId.Value).Where(x => x.isUnique != null).ToList();
                if (spatterns.Count > 0)
                {
                    // When key candidates exist, only a join that points at the first candidate is
                    // returned; if no join points there, the SmallText branch is not tried and the
                    // blank DTO results.
                    var joins3 = joins2.Where(x => x.joinPatternId == spatterns[0].ID).ToList();
                    if (joins3.Count > 0)
                        return joins3[0];
                }
                else
                {
                    var fp = CacheDataService.listPatternDTOs(name.joinCategoryId.Value)
                        .Where(x => x.pTypeId == ConstValue.PatternType.SmallText).ToList();
                    // Pairs every SmallText pattern with every join and keeps the joins whose
                    // joinPatternId equals a SmallText ID, then takes the lowest one; joins to
                    // SmallText patterns 8 and 5 return the join to 5.
                    var JOIN4 = fp.SelectMany(a => joins2, (a, b) => new { a = a, b = b })
                        .Where(a => a.a.ID == a.b.joinPatternId).Select(a => a.b).OrderBy(x => x.joinPatternId).ToList();
                    if (JOIN4.Count > 0)
                        return JOIN4[0];
                }
            }
            return new CooViewJoinDTO();
        }
        /// <summary>
        /// 判定是否为必填项目
        /// </summary>
        /// <param name="ename">元素Name</param>
        /// <returns></returns>
        public string REQ(string ename)
        {
            var p = PAT(ename);
            // Only an explicit true emits the attribute; the surrounding spaces let the fragment
            // be concatenated straight into markup.
            if (p.required == true) return " req=\"true\" ";
            else return "";
        }
        /// <summary>
        /// 获取验证器
        /// </summary>
        /// <param name="ename">元素Name</param>
        /// <returns></returns>
        public string VAD(string ename)
        {
            var p = PAT(ename);
            if (!string.IsNullOrWhiteSpace(p.validator))
            {
                // The validator text goes through S.Esc before it is placed inside the quoted
                // attribute.
                return " vad = \"" + S.Esc(p.validator) + "\"";
            }
            else
                return "";
        }
        /// <summary>
        /// 是否验证唯一性
        /// </summary>
        /// <param name="ename">元素Name</param>
        /// <returns></returns>
        public string UNQ(string ename)
        {
            var p = PAT(ename);
            // As with REQ, only an explicit true yields the fragment; null or false gives an empty
            // string.
            if (p.isUnique == true) return " unq=\"true\" ";
            else return string.Empty;
        }
    }
}
