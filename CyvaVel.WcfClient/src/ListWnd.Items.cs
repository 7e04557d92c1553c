/*
 * Loads one page of category items from the service and turns each serialized item, and each group
 * of related items, into a dynamic object using its matching pattern list. The results go on
 * Context together with the tag edit flag, the statistics text and the pager markup.
 * tagRemoveExternal reads the Context.C list that loadListCooItem fills, so a list load must
 * happen before a tag can be removed. It finds the item, drops the named tags from it, sends the
 * update through an allowed editing page and re-renders the view.
 */
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using CyvaVel.Core;
using CyvaVel.WcfClient;
using System.Reflection;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon.Entities;


namespace CyvaVel.WcfClient
{
    /// <summary>
    /// Interaction logic for ListWnd.xaml
    /// </summary>
    public partial class ListWnd : MetroWindow, IDisposable
    {



        /// <summary>
        /// Returns the total item count reported by the service, not the number of items on this
        /// page. The pager below takes its page number and size from the pageNumber and pSize
        /// fields rather than from these parameters.
        /// </summary>
        protected int loadListCooItem(List<SearchCondition> lsc, int pageIndex, int pageSize)
        {

            ip = new IcustomPage();
            Dictionary<string, List<string>> anonymousdict = new Dictionary<string, List<string>>();
            List<CooItemPatternDTO> cips = subpats;
            // Only child pages of the current page with the List type count here, and the first
            // one's ID later decides whether statistics are shown.
            List<CooPageDTO> pss = CacheDataService.listCooPageDTOs(cateId).Where(x => x.parentId == pageId && x.pageType == ConstValue.PageType.List).ToList();
            int preNavId = 0;
            if (pss.Count > 0)
            {
                preNavId = pss[0].ID;
            }
            List<CooPageDTO> nss = CacheDataService.listCooPageDTOs(cateId).Where(x => x.parentId == pageId && x.pageType == ConstValue.PageType.Display).ToList();
            int nextNavId = 0;
            if (nss.Count > 0)
            {
                nextNavId = nss[0].ID;
            }



            // anonymousdict is replaced by the out argument, so the empty dictionary created above
            // is never read.
            DynamicPage dp = cisf.Instance.ListCooItem2(lsc, cateId, pageIndex, pageSize, out anonymousdict, pageId, new Dictionary<int, List<SearchCondition>>());
            Dictionary<string, List<dynamic>> anonymousd = new Dictionary<string, List<dynamic>>();
            foreach (string tellme in anonymousdict.Keys)
            {
                // Each key must start with the digits of a relatedPatterns key, which the regex
                // takes from the front of the string, so "12_x" looks up entry 12.
                List<CooItemPatternDTO> pats = relatedPatterns[Convert.ToInt32(System.Text.RegularExpressions.Regex.Match(tellme, @"^\d+").Value)];
                List<dynamic> ached = new List<dynamic>();
                foreach (var q in anonymousdict[tellme])
                {
                    dynamic item = q.MakeStupid(pats);
                    ached.Add(item);
                }
                anonymousd.Add(tellme, ached);

            }
            List<dynamic> dps = new List<dynamic>();
            foreach (string s in dp.listItems)
            {
                dynamic item = s.MakeStupid(cips);
                dps.Add(item);

            }
            Context.C = dps;
            Context.R = anonymousd;


            // If no Tag pattern exists, IsTagEditable keeps whatever value it already had.
            if (subpats.Any(x => x.pTypeId == ConstValue.PatternType.Tag))
            {
                CooItemPatternDTO tpatternDTO = subpats.Find(x => x.pTypeId == ConstValue.PatternType.Tag);
                // Tags are editable only when the column auth equals ReadWrite exactly, while
                // removal below accepts any level at or above it.
                if (CacheDataService.checkColumnAuth(tpatternDTO.ID, cateId) == ConstValue.ColumnAuth.ReadWrite)
                {
                    Context.IsTagEditable = true;
                }
                else
                {
                    Context.IsTagEditable = false;
                }
            }
            // Statistics are shown only when the first child List page is among the pages allowed
            // for this category, and its commas are padded with spaces for display.
            if (pss.Count > 0 && CacheDataService.allowPages(cateId, (short)ConstValue.PageType.List).Any(x => x.ID == pss[0].ID))
            {
                Context.statisticStr = dp.StatisticsSTR.Replace(",", "   ,   ");
            }
            else
            {
                Context.statisticStr = "";
            }
            ip.PageNumber = pageNumber;
            ip.PageSize = pSize;
            ip.StatisticsSTR = Context.statisticStr;
            ip.totalCount = dp.itemCount;
            // Rounds up to whole pages, so 45 items with a page size of 20 gives 2 full pages plus
            // one more, 3 in all, while 40 items gives exactly 2. pSize must not be zero.
            ip.TotalPages = (dp.itemCount % pSize) == 0 ? dp.itemCount / pSize : dp.itemCount / pSize + 1;
            Context.pageStr = CustomPager.cpager(ip, "", "");
            Context.totalCount = dp.itemCount;
            return dp.itemCount;

        }

        /// <summary>
        /// s holds tag names joined by the configured split symbol, and ii is the item ID as text;
        /// anything that is not an integer returns without effect.
        /// </summary>
        public void tagRemoveExternal(string s, string ii)
        {

            if (ii.IsInt() == false)
            {
                return;
            }


            CooItemPatternDTO tpatternDTO = subpats.Find(x => x.pTypeId == ConstValue.PatternType.Tag);
            // Removal needs column auth of at least ReadWrite.
            if (CacheDataService.checkColumnAuth(tpatternDTO.ID, cateId) < ConstValue.ColumnAuth.ReadWrite)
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
            CooItemPatternDTO gencips = subpats.Where(x => x.pTypeId == ConstValue.PatternType.Tag).ToList()[0];
            CooItemPatternDTO indexpat = subpats.Where(x => x.pTypeId == ConstValue.PatternType.Index).ToList()[0];
            // The type name carries subpats.Count + 3, so 5 patterns gives StupidDynamic_8.
            // Passing true makes a missing type throw, and the instance only serves to reach
            // property metadata by reflection.
            Type type = Type.GetType("CyvaVel.Core.StupidDynamic_" + (subpats.Count + 3).ToString() + ",CyvaVel.Core", true);
            object myobject = Activator.CreateInstance(type);
            // Item properties are named "v" plus the mapped pattern position, and the item whose
            // index value equals itemId is chosen.
            List<dynamic> dl = Context.C.Where(x => (int)myobject.GetType().GetProperty("v" + patternMapping[indexpat.ID].ToString()).GetValue(x, null) == itemId).ToList();
            if (dl.Count == 0)
            {
                return;
            }
            // This list belongs to the cached item itself, so the Remove call below also changes
            // Context.C.
            var tags = (List<CooTagNormalDTO>)myobject.GetType().GetProperty("v" + patternMapping[gencips.ID].ToString()).GetValue(dl[0], null);
            List<ItemValuePair> ipairs = new List<ItemValuePair>();
            List<CooTagNormalDTO> lcdn = tags.Where(x => ss.Contains(x.tagName)).ToList();
            foreach (var t in lcdn)
            {
                ItemValuePair ipair = new ItemValuePair();
                CooTagNormalDTO newtag = new CooTagNormalDTO();
                newtag.tagName = t.tagName;
                // Each tag named in s that the item carries is sent under its own name, with its
                // ID negated.
                newtag.ID = -t.ID;
                ipair.ptyeId = ConstValue.PatternType.Tag;
                ipair.patternId = tpatternDTO.ID;
                ipair.value = newtag;
                ipairs.Add(ipair);

                List<CooTagNormalDTO> related_tags = tags.Where(x => x.ID == t.ID).ToList();
                if (related_tags.Count > 0)
                {
                    tags.Remove(related_tags[0]);
                }

            }
            lpair.list = ipairs;
            List<CooPageDTO> tss = CacheDataService.allowPages();
            List<int> tps = new List<int>();
            tps.Add(ConstValue.PageType.Create);
            tps.Add(ConstValue.PageType.Edit);
            tps.Add(ConstValue.PageType.ComboView);
            tps.Add(ConstValue.PageType.Workflow);
            tps.Add(ConstValue.PageType.StatusEdit);
            tps.Add(ConstValue.PageType.ComboCreate);
            // Only the first allowed page with one of these editing types is used. If there is
            // none, nothing is sent and no message appears.
            CooPageDTO tabledtoss = tss.Find(x => tps.Contains(x.pageType.Value));
            if (tabledtoss != null)
            {

                cisf.Instance.UpdateCooItem(lpair, tabledtoss.ID);
                System.Windows.MessageBox.Show(S.G("updated"));
                // Redraws the view after the update so the removed tags disappear.
                RenderHtml();
            }


        }
    }
}
