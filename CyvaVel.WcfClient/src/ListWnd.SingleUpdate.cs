/*
 * Applies one value, taken from the clicked menu item, to every checked list item in turn. For
 * each item it builds a single-value update request, lets the page's first matching event script
 * rewrite it as JSON, sends it to the service, then patches the matching row in the in-memory grid
 * data. A message and a re-render follow once all items are done.
 */
using CyvaVel.WcfCommon;
using MahApps.Metro.Controls;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfClient.ClientCore.Service;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System;
using System.Windows.Threading;
using CyvaVel.WcfClient.ClientCore;
using System.Windows.Controls;
using Newtonsoft.Json;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// Interaction logic for ListWnd.xaml
    /// </summary>
    public partial class ListWnd : MetroWindow, IDisposable
    {





        protected void MenuSingle_click(object sender, RoutedEventArgs e)
        {
            var checkbox = GetCheckboxList();

            // The menu item's Tag must expose patternId, pTypeId, stausId and singlePageId, read dynamically
            // at runtime.
            var pageid = (sender as MenuItem).Tag;

            foreach (var i in checkbox)
            {
                // The request carries the item, the current category and a one-entry value list.
                ListItemValuePair dpavp = new ListItemValuePair();
                dpavp.itemId = i;
                dpavp.categoryId = cateId;
                ItemValuePair itemvaluepair = new ItemValuePair()
                {
                    patternId = Convert.ToInt32((pageid as dynamic).patternId),
                    ptyeId = Convert.ToInt32((pageid as dynamic).pTypeId),
                    value = (pageid as dynamic).stausId
                };

                var pid = Convert.ToInt32((pageid as dynamic).singlePageId);

                List<ItemValuePair> list = new List<ItemValuePair>();
                list.Add(itemvaluepair);
                dpavp.list = list;

                var ptype = CacheDataService.listPatternDTOs(cateId).Where(x => x.ID == itemvaluepair.patternId).ToList();

                //执行数据添加修改前事件
                var continueEvents = CacheDataService.listCooPageEvenDTOs().Where(c => c.pageId == pid).ToList();
                if (continueEvents.Count > 0)
                {
                    var contextS = JsonConvert.SerializeObject(dpavp);
                    // Only the first event registered for this page is run; its script gets the
                    // request as JSON and returns the JSON that replaces it.
                    var contextO = JsFile.Instance.InjectMethod(contextS, continueEvents[0].eventSource);
                    dpavp = JsonConvert.DeserializeObject<ListItemValuePair>(contextO);
                }

                // The grid patch below uses itemvaluepair as built from the tag, not any values
                // the script changed.
                cisf.Instance.UpdateCooItem(dpavp, pid);

                //grid更新
                var selectPatt = subpats.Where(x => x.pTypeId == ConstValue.PatternType.Index).ToList();

                // Finds the row by reading the index pattern's column, e.g. "v3" if patternMapping
                // maps that pattern to 3, as an int and comparing it with the item id.
                var o = Context.C.Where(b => (int)((dynamic)b).GetType().GetProperty("v" + patternMapping[selectPatt[0].ID]).GetValue(b, null) == i).ToList();

                if(o.Count > 0){
                    if (itemvaluepair.ptyeId != ConstValue.PatternType.NamePlus)
                    {
                        ((dynamic)o[0]).GetType().GetProperty("v" + patternMapping[itemvaluepair.patternId]).SetValue(o[0], itemvaluepair.value, null);
                    }
                    else {
                        cUser user = new cUser();
                        // A null value becomes Guid.Empty; otherwise its string must parse as a
                        // Guid.
                        user.UserId = itemvaluepair.value == null ? Guid.Empty : new Guid(itemvaluepair.value.ToString());
                        user.XingMing = CacheDataService.UserName(user.UserId);
                        ((dynamic)o[0]).GetType().GetProperty("v" + patternMapping[itemvaluepair.patternId]).SetValue(o[0], user, null);
                    }
                    
                }
            }
            // Shown once after the loop, even when no item was checked.
            System.Windows.MessageBox.Show(S.G("updated"));
            RenderHtml();
        }


    }
}
