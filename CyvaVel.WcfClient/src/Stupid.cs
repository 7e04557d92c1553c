/*
 * Finds which column patterns a template refers to and rewrites template text so column names or
 * "__c{ID}" tokens become positional names "v0", "v1" and so on. ParseTemplate(filepath, cateid)
 * scans a file for pattern names of one category. SubParseTemplate2 and ParseTemplate2 map
 * "__c{ID}" tokens using the list sorted by ID. ParseTemplate(content, aa, out) maps names by
 * their order in aa, first resolving bracketed key lookups through view joins and reporting the
 * joins they need. Each v-number is a position in the list passed in, so the same list in the same
 * order always gives the same numbering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfCommon;
using CyvaVel.Core;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient
{
    public class Stupid
    {
        /// <summary>
        /// Returns the category's patterns named in the file, either after a dot or in a
        /// "{Coo:name/}" tag; a missing file gives an empty list.
        /// </summary>
        public static List<CooItemPatternDTO> ParseTemplate(string filepath,
                    int cateid)
        {
            List<CooItemPatternDTO> rs = new List<CooItemPatternDTO>();
            if (!File.Exists(filepath))
            {
                return rs;
            }

            string content = string.Empty;
            using (StreamReader sr = new StreamReader(filepath,
                System.Text.Encoding.UTF8))
            {
                content = sr.ReadToEnd();
            }

            List<CooItemPatternDTO> pats =
                CacheDataService.listPatternDTOs(cateid);

            string patterns = string.Empty;
            foreach (var p in pats)
            {
                patterns += "|" + p.eName;
            }
            patterns = patterns.mtrim();

            // The lookbehind keeps the dot out of the match, so Groups[1] is the bare name.
            string pattern = "(?<=\\.)(" + patterns + ")";
            // Case-insensitive keys let the IgnoreCase matches below find their pattern whatever
            // the template's casing; two eNames that differ only in case make Add throw.
            Dictionary<string, CooItemPatternDTO> ds =
                new Dictionary<string, CooItemPatternDTO>(
                    StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < pats.Count; i++)
            {
                ds.Add(pats[i].eName, pats[i]);
            }

            Regex re = new Regex(pattern, RegexOptions.IgnoreCase);
            MatchCollection mc = re.Matches(content);
            // Every dot match is added, so a name used twice appears twice; only the tag pass
            // below skips IDs already present.
            for (int i = 0; i < mc.Count; i++)
            {
                rs.Add(ds[mc[i].Groups[1].Value]);
            }


            // Matches tags such as "{ Coo : title / }", with whitespace allowed around each part.
            pattern = "{\\s*?Coo\\s*?:\\s*?(" + patterns +
                ")\\s*?/\\s*?}";
            re = new Regex(pattern, RegexOptions.IgnoreCase);
            mc = re.Matches(content);
            for (int j = 0; j < mc.Count; j++)
            {
                if (rs.Any(x => x.ID == ds[mc[j].Groups[1].Value].ID))
                {
                    continue;
                }
                else
                {
                    rs.Add(ds[mc[j].Groups[1].Value]);
                }
            }
            return rs;
        }

        /// <summary>
        /// Rewrites "__c{ID}" tokens that follow GetProperty(" or b. or h. into v-names numbered by
        /// position in the ID-sorted list.
        /// </summary>
        public static string SubParseTemplate2(string content,
                    List<CooItemPatternDTO> aa)
        {
            // 1 subtemplate
            aa = aa.OrderBy(x => x.ID).ToList();
            Dictionary<string, string> ds =
                new Dictionary<string, string>();
            int i = 0;
            for (; i < aa.Count; i++)
            {
                ds.Add("__c" + aa[i].ID, "v" + i);
            }
            // The three extra keys take the next indices; with IDs 5 and 9: __c5→v0, __c9→v1,
            // __c0→v2, __c003→v3, __c0004→v4. A pattern with ID 0 collides with "__c0", and Add
            // throws.
            ds.Add("__c0", "v" + (i));
            ds.Add("__c00" + (aa.Count + 1), "v" + (i + 1));
            ds.Add("__c000" + (aa.Count + 2), "v" + (i + 2));

            content = Regex.Replace(content,
                "(?<=((GetProperty\\(\")|(b\\.)|" +
                "(h\\.)))__c(\\d+)", match =>
               {
                    // The lookbehind lies outside the match, so match.Value is just "__c" plus
                    // digits, and unknown IDs become v0. The dictionary is case-sensitive while
                    // the regex is not, so "__C5" also becomes v0.
                    if (!ds.Keys.Contains(match.Value))
                    {
                        return "v0";
                    }
                    return ds[match.Value];
               }, RegexOptions.IgnoreCase);
            return content;
        }

        /// <summary>
        /// Same mapping as SubParseTemplate2, but tokens after a. and C. are rewritten too, in
        /// either case because of IgnoreCase.
        /// </summary>
        public static string ParseTemplate2(string content,
                    List<CooItemPatternDTO> aa)
        {
            // 1 common
            aa = aa.OrderBy(x => x.ID).ToList();
            Dictionary<string, string> ds =
                new Dictionary<string, string>();
            int i = 0;
            for (; i < aa.Count; i++)
            {
                ds.Add("__c" + aa[i].ID, "v" + i);
            }
            ds.Add("__c0", "v" + (i));
            ds.Add("__c00" + (aa.Count + 1), "v" + (i + 1));
            ds.Add("__c000" + (aa.Count + 2), "v" + (i + 2));

            content = Regex.Replace(content,
                "(?<=((GetProperty\\(\")|(a\\.)|(C\\.)|" +
                "(b\\.)|(h\\.)))__c(\\d+)", match =>
                {
                    if (!ds.Keys.Contains(match.Value))
                    {
                        return "v0";
                    }
                    return ds[match.Value];

                }, RegexOptions.IgnoreCase);
            return content;
        }

        public static string ParseTemplate(string content,
            List<CooItemPatternDTO> aa, out List<CooViewJoinDTO> outViewJoins)
        {
            // 1 common
            int i = 0;
            // Keys are aa's eNames in the given order, not sorted; a duplicate eName makes Add
            // throw.
            Dictionary<string, string> ds = new Dictionary<string, string>();
            for (; i < aa.Count; i++)
            {
                ds.Add(aa[i].eName, "v" + i);
            }
            bool rootIdExist = false;

            outViewJoins = new List<CooViewJoinDTO>();
            if (aa.Count == 0)
            {
                return content;
            }
            // The category comes from the first item only; a null categoryId throws here.
            int cateid = aa[0].categoryId.Value;

            // 1.root dependency
            List<CooItemPatternDTO> pats =
                CacheDataService.listPatternDTOs(cateid);
            List<CooViewJoinDTO> viewJoins =
                CacheDataService.listViewJoins(cateid);
            // 2 colum list matching dependency
            Regex re =
                new Regex("(?<=\\[[^\\[\\]]+\\.([_0-9a-z]+)\\.Key\\]\\.)" +
                "([_0-9a-z]+)", RegexOptions.IgnoreCase);
            // Group 1 is the key name inside the brackets and group 2 the column after them; for
            // "[row.parentId.Key].title" these are parentId and title.
            MatchCollection mc = re.Matches(content);
            // 2.1 join-required typeof view category Id , forigenkeyName
            List<KeyValuePair<int, CooItemPatternDTO>> mappingJoins =
                new List<KeyValuePair<int, CooItemPatternDTO>>();
            // 2.2 join category typeof view category Id,view all columname
            Dictionary<string, string> v = new Dictionary<string, string>();
            // 2.3 other dependencies
            for (int z = 0; z < mc.Count; z++)
            {
                // The eName comparison is case-sensitive even though the regex ignores case.
                List<CooItemPatternDTO> cc = pats.Where(x =>
                    x.eName == mc[z].Groups[1].Value).ToList();
                // rootIdExist is never reset in the loop, so once a rootId or Inherit key is seen,
                // every later match whose key is a known pattern also records its column as a join
                // on the own category.
                if (mc[z].Groups[1].Value == "rootId")
                {
                    rootIdExist = true;
                }
                if (cc.Count > 0)
                {
                    // 2.3.1 foregin Key
                    if (cc[0].pTypeId == ConstValue.PatternType.Inherit &&
                        cc[0].pTypeId != null)
                    {
                        rootIdExist = true;
                    }
                    if (rootIdExist)
                    {
                        List<CooItemPatternDTO> forignkey = pats.Where(x =>
                        x.eName == mc[z].Groups[2].Value).ToList();
                        if (forignkey.Count > 0)
                        {
                            mappingJoins.Add(new
                    KeyValuePair<int, CooItemPatternDTO>(cateid, forignkey[0]));
                        }
                    }
                    // 2.3.2 external keys
                    List<CooViewJoinDTO> vjs = viewJoins;
                    // Only the first view join's category is searched for the column.
                    if (vjs.Count > 0)
                    {
                        int joincategoryId = vjs[0].joinCategoryId.Value;
                        List<CooItemPatternDTO> joinkey = CacheDataService.
                            listPatternDTOs(joincategoryId).Where(x =>
                        x.eName == mc[z].Groups[2].Value).ToList();
                        if (joinkey.Count > 0)
                        {
                            mappingJoins.Add(new
         KeyValuePair<int, CooItemPatternDTO>(vjs[0].joinCategoryId.Value,
         joinkey[0]));
                        }
                    }
                }
            }

            // Columns are grouped per category key, deduplicated by ID and ordered by ID.
            List<int> joinArrs =
                mappingJoins.Select(x => x.Key).Distinct().ToList();
            foreach (int b in joinArrs)
            {
                List<CooItemPatternDTO> ss =
                    mappingJoins.Where(c => c.Key == b).OrderBy(c =>
                    c.Value.ID).Select(c =>
                    c.Value).GroupBy(c => c.ID).Select(g => g.First())
                    .ToList();

                for (int r = 0; r < ss.Count; r++)
                {
                    // A column from another category gets a view join entry and the name v{r},
                    // where r restarts at 0 within each category key. A column of the own category
                    // reuses its aa name and throws if aa lacks it. Duplicate eNames under one key
                    // make v.Add throw.
                    if (ss[r].categoryId == null ||
                        ss[r].categoryId != cateid)
                    {
                        CooViewJoinDTO vitem = new CooViewJoinDTO();
                        vitem.categoryId = cateid;
                        vitem.joinCategoryId = ss[r].categoryId;
                        vitem.joinPatternId = ss[r].ID;
                        outViewJoins.Add(vitem);
                        v.Add(b + "_" + ss[r].eName, "v" + r);
                    }
                    else
                    {
                        v.Add(b + "_" + ss[r].eName, ds[ss[r].eName]);
                    }
                }
            }

            outViewJoins = outViewJoins.OrderBy(x =>
                x.joinPatternId).ToList();
            // When a root or inherited key is present, a self-join on cateid is added if none
            // exists yet; it has no joinPatternId set.
            if (rootIdExist)
            {
                if (!outViewJoins.Any(x => x.joinCategoryId == cateid))
                {
                    CooViewJoinDTO extensionCat = new CooViewJoinDTO();
                    extensionCat.categoryId = cateid;
                    extensionCat.joinCategoryId = cateid;
                    outViewJoins.Add(extensionCat);
                }
            }

            content = Regex.Replace(content,
                "(?<=\\[[^\\[\\]]+\\.([_0-9a-z]+)\\.Key\\]\\.)([_0-9a-z]+)",
                match =>
                {
                    // Only rootId and Inherit keys are replaced, and always by looking them up
                    // under cateid; a column missing from v throws KeyNotFoundException. Other
                    // keys stay as written.
                    if (match.Groups[1].Value == "rootId")
                    {
                        return v[cateid + "_" + match.Groups[2].Value];
                    }
                    List<CooItemPatternDTO> s =
                        pats.Where(x => x.eName ==
                            match.Groups[1].Value).ToList();
                    if (s.Count > 0)
                    {
                        if (s[0].pTypeId == ConstValue.PatternType.Inherit && s[0].pTypeId != null)
                        {
                            return v[cateid + "_" + match.Groups[2].Value];
                        }
                    }
                    return match.Value;
                }, RegexOptions.IgnoreCase);
            // 3.2 select pattern eName to substitute
            string patterns = string.Empty;
            // The longest names go first, so the alternation picks "nameFull" over its prefix
            // "name" at the same spot.
            List<CooItemPatternDTO> tempPats =
                 aa.DeepClone().OrderByDescending(x => x.eName.Length).ToList();
            foreach (var p in tempPats)
            {
                patterns += "|" + p.eName;
            }
            patterns = patterns.mtrim();
            // 3.3 add internal keys
            patterns += "|depth";
            //3.4 add external keys
            patterns += "|rootId";
            patterns += "|treeIndex";
            // The three internal names take the indices after aa; for aa = [title, body]:
            // title→v0, body→v1, depth→v2, rootId→v3, treeIndex→v4. An aa eName equal to one of
            // these makes Add throw.
            ds.Add("depth", "v" + i);
            ds.Add("rootId", "v" + (i + 1));
            ds.Add("treeIndex", "v" + (i + 2));
            // Needs a non-letter before a lowercase a or an uppercase C and a dot, with no
            // IgnoreCase here, so " a.title" becomes " a.v0" but "data.title" is left alone. Group
            // 3 is the name.
            content = Regex.Replace(content, "(?<=((?![a-zA-Z]).)(a|C)\\.)(" +
            patterns +
            ")", match =>
            {
                if (!ds.Keys.Contains(match.Groups[3].Value))
                {
                    return match.Value;
                }
                return ds[match.Groups[3].Value];
            });

            // Rewrites GetProperty("body") to GetProperty("v1") using the same numbering.
            content = Regex.Replace(content,
            "(?<=GetProperty\\(\")(" + patterns + ")", match =>
            {
                if (!ds.Keys.Contains(match.Groups[1].Value))
                {
                    return match.Value;
                }
                return ds[match.Groups[1].Value];
            });

            return content;
        }
    }
}
