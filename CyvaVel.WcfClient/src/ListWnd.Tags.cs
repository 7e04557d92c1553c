/*
 * Adds tags typed as one delimited string to a single list item, saves them through the item
 * service and redraws the list. The method checks that the item ID is an integer and that the user
 * may edit the tag column. It then splits the text on the configured separators and uses
 * reflection on the runtime row type to find the item's row in Context.C. It builds one value pair
 * per tag to send: tags already in the cache keep their stored ID, and tags not in the cache are
 * sent with ID 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Reflection;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfClient.ClientCore;
using System.Windows.Controls.Primitives;
using MahApps.Metro.Controls;
using CyvaVel.Core;
using CyvaVel.WcfCommon.Entities;


namespace CyvaVel.WcfClient
{
    /// <summary>
    /// Interaction logic for ListWnd.xaml
    /// </summary>
    public partial class ListWnd : MetroWindow, IDisposable
    {

        /// <summary>
        /// s holds the tag text and ii holds the item ID as a string; if ii is not an integer, the
        /// method returns without doing anything.
        /// </summary>
        public void tagExternal(string s, string ii)
        {
            if (!ii.IsInt())
            {
                return;
            }

            CooItemPatternDTO tp = subpats.Find(x => x.pTypeId == ConstValue.PatternType.Tag);
            // The method returns silently when the auth level for the tag column in this category
            // is below 2.
            if (CacheDataService.checkColumnAuth(tp.ID, cateId) < 2)
            {
                return;
            }

            List<CooTagNormalDTO> allTags = CacheDataService.listTags();

            int itemId = Convert.ToInt32(ii);

            // Each character of the configured setting is its own separator, so a setting of ",;"
            // splits on both commas and semicolons.
            char[] splitChs = S.G("splitSymbol").ToCharArray(); 
            string[] splits = s.Split(splitChs);

            ListItemValuePair pair = new ListItemValuePair();
            pair.categoryId = cateId;
            pair.itemId = itemId;


            // These lines take the first tag pattern and the first index pattern; their IDs are
            // mapped to the row's property names below.
            CooItemPatternDTO pat = subpats.Where(x => x.pTypeId == ConstValue.PatternType.Tag).ToList()[0];
            CooItemPatternDTO indexpat = subpats.Where(x => x.pTypeId == ConstValue.PatternType.Index).ToList()[0];

            // The runtime row type is picked by column count: with 5 patterns it loads
            // StupidDynamic_8 from CyvaVel.Core, and throws if that type is absent.
            Type type = Type.GetType("CyvaVel.Core.StupidDynamic_" + (subpats.Count + 3) + ",CyvaVel.Core", true);
            object tobj = Activator.CreateInstance(type);

            // This keeps the rows whose index property equals itemId; if patternMapping gives 2
            // for the index pattern, it reads property v2.
            List<object> l = Context.C
                .Where(x => (int)tobj.GetType().GetProperty("v" + patternMapping[indexpat.ID]).GetValue(x, null) == itemId)
                .ToList();

            // If the item has no row, nothing is saved.
            if (l.Count == 0)
            {
                return;
            }

            List<CooTagNormalDTO> tagsObj = (List<CooTagNormalDTO>)tobj.GetType().GetProperty("v" + patternMapping[pat.ID]).GetValue(l[0], null); 

            List<ItemValuePair> l1 = new List<ItemValuePair>();

            foreach (string ss in splits)
            {
                if (!string.IsNullOrWhiteSpace(ss))
                {
                    ItemValuePair vp = new ItemValuePair();
                    CooTagNormalDTO tdto = new CooTagNormalDTO();
                    // Known tags match case-insensitively, so "Foo" matches a stored "foo" and
                    // reuses its ID.
                    List<CooTagNormalDTO> ll = allTags.Where(x => x.tagName.ToLower() == ss.ToLower()).ToList();
                    if (ll.Count > 0)
                    {
                        // This skip only happens when a cached tag is already on the row with
                        // exactly the same case; a typed "Foo" is still sent when the row holds
                        // "foo".
                        if (tagsObj.Any(x => x.tagName == ss))
                        {
                            continue;
                        }
                        tdto.ID = ll[0].ID;
                        tdto.tagName = ss;
                    }
                    else
                    {
                        tdto.ID = 0;
                        tdto.tagName = ss;
                    }
                    vp.ptyeId = ConstValue.PatternType.Tag;
                    vp.value = tdto;
                    vp.patternId = pat.ID;
                    l1.Add(vp);
                    // Adding the tag here lets the check above skip a repeat of a cached tag later
                    // in the same input, so "a,a" sends "a" once. Tags not in the cache are not
                    // checked this way.
                    tagsObj.Add(tdto);
                }

            }

            pair.list = l1;


            List<CooPageDTO> allPages = CacheDataService.allowPages();
            List<int> tps = new List<int>();
            tps.Add(ConstValue.PageType.ListWindow);
            tps.Add(ConstValue.PageType.ListStatistics);
            tps.Add(ConstValue.PageType.ReportGroup);
            tps.Add(ConstValue.PageType.Report);
            tps.Add(ConstValue.PageType.ListSort);
            tps.Add(ConstValue.PageType.Workflow);
            // The ID of the first allowed page with one of these types goes with the update; if
            // there is none, nothing is saved and no message appears.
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
