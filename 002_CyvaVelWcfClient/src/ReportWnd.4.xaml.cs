using System.Windows;
using System.Windows.Controls;
using System;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using CyvaVel.WcfClient;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.Core;
using CyvaVel.WcfClient.ClientCore;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// ReportWnd.xaml 的交互逻辑
    /// </summary>
    public partial class ReportWnd : MetroWindow, IDisposable
    {


        protected int loadListCooItem(List<SearchCondition> lsc, int pageIndex, int pageSize)
        {
            ip = new IcustomPage();

#region Fill props
            List<CooPageDTO> l = CacheDataService.listCooPageDTOs(cateId).Where(x => x.parentId == pageId && x.pageType == (int)ConstValue.PageType.ReportSearch).ToList();
            List<CooPageDTO> l2 = CacheDataService.listCooPageDTOs(cateId).Where(x => x.parentId == pageId && x.pageType == (int)ConstValue.PageType.ReportGroup).ToList();
#endregion

            // With no grouping there are no columns to build, so nothing is queried and zero rows
            // are reported.
            if (lgc.Count == 0)
            {
                return 0;
            }

            List<string> gal = cisf.Instance.ListCooItemGroup(listSearchConditions, (int)ConstValue.PatternType.Number, new List<CooViewJoinDTO>(), 0, 0, 1000, lgc);

            List<object> realcis = new List<object>();
            // Every row object has properties v0 to v4, so at most five grouped columns can be
            // shown; a sixth would make GetProperty return null and the SetValue call throw.
            Type myPoint = Type.GetType("CyvaVel.Core.StupidDynamic_5,CyvaVel.Core", true);
            // Columns are matched to row values by position, so the group conditions must be in
            // findex order before j is counted against the "vN" keys.
            lgc = lgc.OrderBy(x => x.findex).ToList();
            
            //整个datatable表格每一个cell值，循环的次数为  记录条数  * 列数
            //循环从左到右，从上到下，循环的每一个cell里，都要在各个分组内循环
            for (int i = 0; i < gal.Count; i++)   //记录条数
            {
                object tmpdat = Activator.CreateInstance(myPoint);
                int j = 0;

                foreach (var gc in lgc) //列数
                {
                    
                    // Pulls the value of key "vN" for column j out of one JSON-like row string: an
                    // object in braces, a quoted string or a bare token, ending at the next "vN"
                    // key or the closing brace. Group 1 keeps any quotes or braces, so quotes are
                    // trimmed next while braces stay for JSON parsing.
                    string tmpPattern = "\"v" + j + "\":((\\{|\\\")?([\\s\\S]*?)(}|\\\")?)(,\\s*?\"v\\d+\"|}$)";

                    string tmpStr = Regex.Match(gal[i], tmpPattern, System.Text.RegularExpressions.RegexOptions.IgnoreCase).Groups[1].Value;
                    tmpStr = tmpStr.Trim('"');
                    switch (gc.pTypeId)
                    {
                        case (int)ConstValue.PatternType.Number:
                            // Convert.ToInt32 throws on text that is not a number, which stops the
                            // whole load; an empty value gives the same result.
                            tmpdat.GetType().GetProperty("v" + j).SetValue(tmpdat, Convert.ToInt32(tmpStr), null);
                            break;
                        case (int)ConstValue.PatternType.MultiSelect:
                        case (int)ConstValue.PatternType.MultiSelectWord:
                            string sname = CacheDataService.StatusName(Convert.ToInt32(tmpStr));
                            tmpdat.GetType().GetProperty("v" + j).SetValue(tmpdat, sname, null);
                            break;
                        case (int)ConstValue.PatternType.NRvyxwCheckBox:
                            tmpdat.GetType().GetProperty("v" + j).SetValue(tmpdat, Convert.ToInt32(tmpStr), null);
                            break;
                        case (int)ConstValue.PatternType.SmallText:
                            tmpdat.GetType().GetProperty("v" + j).SetValue(tmpdat, tmpStr, null);
                            break;
                        case (int)ConstValue.PatternType.Decimal:
                            tmpdat.GetType().GetProperty("v" + j).SetValue(tmpdat, Convert.ToDecimal(tmpStr), null);
                            break;
                        case (int)ConstValue.PatternType.Date:
                            DateTime dtdt = new DateTime();
                            // A bare four-digit year is read as January 1 of that year, so "2015"
                            // becomes "2015-01-01".
                            if (Regex.IsMatch(tmpStr, @"^\d{4}$"))
                            {
                                tmpStr += "-" + "01" + "-" + "01";
                            }
                            if (tmpStr.IsDateTIme())
                            {
                                dtdt = Convert.ToDateTime(tmpStr);
                            }
                            else if (DateTime.TryParse(tmpStr, out dtdt)) { }
                            else break;
                            tmpdat.GetType().GetProperty("v" + j).SetValue(tmpdat, dtdt.ToShortDateString(), null);
                            break;
                        case (int)ConstValue.PatternType.NamePlus:
                            cUser tmpu = new cUser();
                            // The service sends the literal null for an empty user; that becomes
                            // an empty display name instead of a JSON parse.
                            if (tmpStr.ToLower() != "null")
                            {
                                tmpu = Newtonsoft.Json.JsonConvert.DeserializeObject<cUser>(tmpStr);
                            }
                            string s1 = string.IsNullOrWhiteSpace(tmpu.XingMing) ? string.Empty : tmpu.XingMing;
                            // Only this case checks that the property exists, so a missing vN is
                            // skipped here rather than throwing.
                            if (tmpdat.GetType().GetProperty("v" + j) != null)
                            {
                                tmpdat.GetType().GetProperty("v" + j).SetValue(tmpdat, s1, null);
                            }
                            break;
                        default:
                            break;
                    }

                    j++;
                }
                // Columns with no group condition get an empty string, so each row always fills
                // all five properties.
                for (; j < 5; j++)   //不足5列的给它补足
                {
                    tmpdat.GetType().GetProperty("v" + j).SetValue(tmpdat, "", null);
                }
                realcis.Add(tmpdat);

            }

            Context.C = realcis;
            Context.R = new Dictionary<string, List<object>>();
            // Tags are editable only when the category has a pattern of type 17 and the column
            // permission check returns 2. With no such pattern, IsTagEditable keeps its earlier
            // value.
            if (subpats.Any(x => x.pTypeId == 17))
            {
                CooItemPatternDTO tagp = subpats.Find(x => x.pTypeId == 17);
                if (CacheDataService.checkColumnAuth(tagp.ID, cateId) == 2)
                {
                    Context.IsTagEditable = true;
                }
                else
                {
                    Context.IsTagEditable = false;
                }
            }
            Context.statisticStr = "";
            // The return value is the number of grouped rows fetched, which is at most 1000 from
            // the call above.
            return gal.Count;
        }

        public void tagRemoveExternal(string s, string ii)
        {

            if (ii.IsInt() == false)
            {
                return;
            }


            // Assumes a tag pattern exists; without one tpatternDTO is null and the next line
            // throws.
            CooItemPatternDTO tpatternDTO = subpats.Find(x => x.pTypeId == (short)ConstValue.PatternType.Tag);
            if (CacheDataService.checkColumnAuth(tpatternDTO.ID, cateId) < (int)ConstValue.ColumnAuth.ReadWrite)
            {
                return;
            }
            List<CooTagNormalDTO> lctn = CacheDataService.listTags();
            int itemId = Convert.ToInt32(ii);
            char[] splitsymbol = S.G("splitSymbol").ToCharArray();
            string[] ss = s.Split(splitsymbol);
            ListItemValuePair lpair = new ListItemValuePair();
            lpair.categoryId = cateId;
            lpair.itemId = itemId;
            CooItemPatternDTO gencips = subpats.Where(x => x.pTypeId == (short)ConstValue.PatternType.Tag).ToList()[0];
            // The number pattern holds the item id that matches rows in Context.C to itemId.
            CooItemPatternDTO indexpat = subpats.Where(x => x.pTypeId == (short)ConstValue.PatternType.Index).ToList()[0];
            // Row objects are StupidDynamic_N types where N is the pattern count plus 3; the type
            // is only used to reach the v-properties by reflection.
            Type type = Type.GetType("CyvaVel.Core.StupidDynamic_" + (subpats.Count + 3).ToString() + ",CyvaVel.Core", true);
            object myobject = Activator.CreateInstance(type);
            // patternMapping turns a pattern id into the property suffix vN under which the value
            // is stored in the row.
            List<dynamic> dl = Context.C.Where(x => (int)myobject.GetType().GetProperty("v" + patternMapping[indexpat.ID].ToString()).GetValue(x, null) == itemId).ToList();
            if (dl.Count == 0)
            {
                return;
            }
            var tags = (List<CooTagNormalDTO>)myobject.GetType().GetProperty("v" + patternMapping[gencips.ID].ToString()).GetValue(dl[0], null);
            List<ItemValuePair> ipairs = new List<ItemValuePair>();
            List<CooTagNormalDTO> lcdn = tags.Where(x => ss.Contains(x.tagName)).ToList();
            foreach (var t in lcdn)
            {
                ItemValuePair ipair = new ItemValuePair();
                CooTagNormalDTO newtag = new CooTagNormalDTO();
                newtag.tagName = t.tagName;
                // A negated tag id in the update marks the tag for removal.
                newtag.ID = -t.ID;
                ipair.ptyeId = (int)ConstValue.PatternType.Tag;
                ipair.patternId = tpatternDTO.ID;
                ipair.value = newtag;
                ipairs.Add(ipair);

                // Also removes the tag from the cached row list so the display matches without
                // reloading.
                List<CooTagNormalDTO> related_tags = tags.Where(x => x.ID == t.ID).ToList();
                if (related_tags.Count > 0)
                {
                    tags.Remove(related_tags[0]);
                }

            }
            lpair.list = ipairs;
            List<CooPageDTO> tss = CacheDataService.allowPages();
            List<int> tps = new List<int>();
            tps.Add((int)ConstValue.PageType.CommonRequire);
            tps.Add((int)ConstValue.PageType.Edit);
            tps.Add((int)ConstValue.PageType.ComboView);
            tps.Add((int)ConstValue.PageType.Workflow);
            tps.Add((int)ConstValue.PageType.StatusEdit);
            tps.Add((int)ConstValue.PageType.ComboCreate);
            // Any allowed form page is enough to carry the update; when none is allowed nothing is
            // saved and no message appears.
            CooPageDTO tabledtoss = tss.Find(x => tps.Contains(x.pageType.Value));
            if (tabledtoss != null)
            {

                cisf.Instance.UpdateCooItem(lpair, tabledtoss.ID);
                System.Windows.MessageBox.Show(S.G("updated"));
                RenderHtml();
            }


        }
        public void tagExternal(string s, string ii)
        {
            // A non-numeric item id ends the call before any lookup.
            if (!ii.IsInt())
            {
                return;
            }

            CooItemPatternDTO tp = subpats.Find(x => x.pTypeId == 17);
            // A column permission level below 2 ends the call without saving.
            if (CacheDataService.checkColumnAuth(tp.ID, cateId) < 2)
            {
                return;
            }

            List<CooTagNormalDTO> allTags = CacheDataService.listTags();

            int itemId = Convert.ToInt32(ii);

            char[] splitChs = S.G("splitSymbol").ToCharArray(); 
            string[] splits = s.Split(splitChs);

            ListItemValuePair pair = new ListItemValuePair();
            pair.categoryId = cateId;
            pair.itemId = itemId;


            CooItemPatternDTO pat = subpats.Where(x => x.pTypeId == 17).ToList()[0];
            CooItemPatternDTO indexpat = subpats.Where(x => x.pTypeId == 16).ToList()[0];

            // The runtime row type is picked by column count: with 5 patterns it loads
            // StupidDynamic_8 from CyvaVel.Core, and throws if that type is absent.
            Type type = Type.GetType("CyvaVel.Core.StupidDynamic_" + (subpats.Count + 3) + ",CyvaVel.Core", true);
            object tobj = Activator.CreateInstance(type);

            // Rows are matched on the index column (type 16) holding the item id; with no matching
            // row nothing is saved.
            List<object> l = Context.C
                .Where(x => (int)tobj.GetType().GetProperty("v" + patternMapping[indexpat.ID]).GetValue(x, null) == itemId)
                .ToList();

            if (l.Count == 0)
            {
                return;
            }

            // Tags added below are appended to this list too, so a word repeated in the same input
            // is skipped on its second occurrence if it matches a known tag.
            List<CooTagNormalDTO> tagsObj = (List<CooTagNormalDTO>)tobj.GetType().GetProperty("v" + patternMapping[pat.ID]).GetValue(l[0], null); 

            List<ItemValuePair> l1 = new List<ItemValuePair>();

            foreach (string ss in splits)
            {
                if (!string.IsNullOrWhiteSpace(ss))
                {
                    ItemValuePair vp = new ItemValuePair();
                    CooTagNormalDTO tdto = new CooTagNormalDTO();
                    // Known tags match case-insensitively on the stored name only; the typed word
                    // is compared as typed, so "Foo" never matches a stored "foo" and is sent with
                    // ID 0.
                    List<CooTagNormalDTO> ll = allTags.Where(x => x.tagName.ToLower() == ss).ToList();
                    if (ll.Count > 0)
                    {
                        if (tagsObj.Any(x => x.tagName == ss))
                        {
                            continue;
                        }
                        tdto.ID = ll[0].ID;
                        tdto.tagName = ss;
                    }
                    else
                    {
                        // ID 0 marks a tag not found in the cache; the update call receives it
                        // with only its name.
                        tdto.ID = 0;
                        tdto.tagName = ss;
                    }
                    vp.ptyeId = (int)ConstValue.PatternType.Tag;
                    vp.value = tdto;
                    vp.patternId = pat.ID;
                    l1.Add(vp);
                    tagsObj.Add(tdto);
                }

            }

            pair.list = l1;


            List<CooPageDTO> allPages = CacheDataService.allowPages();
            List<int> tps = new List<int>();
            tps.Add((int)ConstValue.PageType.List);
            tps.Add((int)ConstValue.PageType.ListStatistics);
            tps.Add((int)ConstValue.PageType.ReportGroup);
            tps.Add((int)ConstValue.PageType.Report);
            tps.Add((int)ConstValue.PageType.ListSort);
            tps.Add((int)ConstValue.PageType.Workflow);
            // The update uses the first permitted page of a list, chart, calendar or flow type; if
            // none exists, nothing is sent and no message is shown.
            CooPageDTO cp = allPages.Find(x => tps.Contains((int)x.pageType));
            if (cp != null)
            {
                cisf.Instance.UpdateCooItem(pair, cp.ID);
                MessageBox.Show(S.G("updated"));
                RenderHtml();
            }
        }
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {

        }
    }
}
