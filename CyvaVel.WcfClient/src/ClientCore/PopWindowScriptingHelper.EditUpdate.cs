/*
 * Collects the edits from a popup form and submits only the fields that changed. The form's JSON
 * key/value pairs are matched by the numeric IDs inside their keys: "__c<id>" keys go to allowed
 * patterns and "__j<id>" keys go to view joins. Each matched value is compared with the stored
 * value, which is read by reflection from currentItem through a generated StupidDynamic_N type.
 * Changed fields, replaced pictures and join values are wrapped in one ListItemValuePair. If a
 * page event exists for pageId, that list first goes through a script via JsFile and is then
 * deserialized again. The result is passed to cisf.Instance.updateCreateItem, whose boolean result
 * decides between the success and failure paths.
 */
using CyvaVel.Core;
using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.DTO;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using CyvaVel.WcfCommon.Entities;

namespace CyvaVel.WcfClient.ClientCore
{
    public partial class PopWindowScriptingHelper : BaseScriptingHelper
    {
        public void EditUpdate(string jsonStr, string relatedSTR)
        {
            // Every form entry is paired with every allowed pattern, and a pair is kept only when
            // the digits after "__c" equal the pattern ID. For example, key "f__c42" matches
            // pattern 42. A key with no such digits gives an empty group and matches nothing.
            List<ComboBoxPairs> list = JsonConvert.DeserializeObject<List<ComboBoxPairs>>(jsonStr);
            List<CooItemPatternDTO> listpats = CacheDataService.allowElements(subpats, cateId);
            var list1 = (from c in list from d in listpats select new { c, d }).Where(a => Regex.Match(a.c._Key, "__c(\\d+)").Groups[1].Value == a.d.ID.ToString()).Select(a => new ItemValuePair() { patternId = a.d.ID, ptyeId = (int)a.d.pTypeId, value = protectChar((int)a.d.pTypeId, a.c._Value) }).ToList();

            List<ItemValuePair> listIVP = new List<ItemValuePair>();
            //结构体名称模式
            string structName = "CyvaVel.Core.StupidDynamic_";

            // The generated type's name ends in subpats.Count + 3, so 10 patterns give
            // StupidDynamic_13. Because throwOnError is true, a missing type throws instead of
            // returning null.
            int len = subpats.Count + 3;
            Type type = Type.GetType(structName + len + ",CyvaVel.Core", true);
            object obj = Activator.CreateInstance(type);

            List<CooViewJoinDTO> listviews = CacheDataService.listViewJoins(cateId);
            // Uses the same cross-join matching as above, but on "__j<id>" keys against
            // joinPatternId, keeping the join category and the raw value.
            var joins = (from c in list from d in listviews select new { c, d }).Where(a => Regex.Match(a.c._Key, "__j(\\d+)").Groups[1].Value == a.d.joinPatternId.ToString()).Select(a => new { joinCategoryId = (int)a.d.joinCategoryId, joinPatternId = (int)a.d.joinPatternId, value = a.c._Value }).ToList();

            foreach (ItemValuePair ivp in list1)
            {
                // The stored value is read from currentItem through the property "v" plus
                // patternMapping[patternId], so the mapping must cover every matched pattern.
                dynamic v = type.GetProperty("v" + patternMapping[ivp.patternId]).GetValue(currentItem, null);
                if (ivp.ptyeId == ConstValue.PatternType.CheckBox ||
                    ivp.ptyeId == ConstValue.PatternType.PublicPermission)
                {
                    // A checkbox counts as changed when the stored boolean differs from whether
                    // the submitted text is "true". When the stored value is null or prints
                    // "null", only a checked box counts, so an unchecked box stays unchanged.
                    if (v != null && v.ToString().ToLower() != "null" && Convert.ToBoolean(v) != (ivp.value.ToString().ToLower() == "true") ||
                        (v == null || v.ToString().ToLower() == "null") && ivp.value.ToString().ToLower() == "true")
                    {
                        listIVP.Add(ivp);
                    }
                }
                else if (ivp.ptyeId == ConstValue.PatternType.SmallText ||
                    ivp.ptyeId == ConstValue.PatternType.TextArea ||
                    ivp.ptyeId == ConstValue.PatternType.HTML)
                {
                    // This first case-insensitive test is only a filter. The comparison below
                    // strips CR and LF from both sides and unprotects the new value first, so
                    // stored "Ab\r\n" against submitted "ab" is not added.
                    if (v != null && !v.ToString().ToLower().Equals(ivp.value.ToString().ToLower()) ||
                        v == null && !string.IsNullOrWhiteSpace(ivp.value.ToString()))
                    {
                        string oldV = (v == null) ? "" : Regex.Replace(v.ToString().ToLower(), "\\n|\\r", "");
                        string newV = StringExtensions.UnProtectSpecChar(Regex.Replace(ivp.value.ToString().ToLower(), "\\n|\\r", ""));
                        if (oldV != newV)
                        {
                            (ivp).value = Regex.Replace(ivp.value.ToString(), "\\n|\\r", "");
                            listIVP.Add(ivp);
                        }
                    }
                }
                else if (ivp.ptyeId == ConstValue.PatternType.DateTime ||
                    ivp.ptyeId == ConstValue.PatternType.Date ||
                    ivp.ptyeId == ConstValue.PatternType.Time)
                {
                    if (v != null && !v.ToString().ToLower().Equals(ivp.value.ToString().ToLower()) ||
                        v == null && !string.IsNullOrWhiteSpace(ivp.value.ToString()))
                    {
                        // A stored value that prints "null" against a blank submission counts as
                        // unchanged.
                        if (!(v != null && v.ToString().ToLower() == "null" && string.IsNullOrWhiteSpace(ivp.value.ToString())))
                        {
                            listIVP.Add(ivp);
                        }
                    }
                }
                else if (ivp.ptyeId == ConstValue.PatternType.NamePlus)
                {
                    // A blank submission is never added, so a person field can't be cleared
                    // through this branch.
                    if (!string.IsNullOrWhiteSpace(ivp.value.ToString()))
                    {
                        // A person field holds a cUser; a null v counts as no stored person.
                        cUser cu = (cUser)v;

                        String uId = cu == null ? "" : cu.UserId.ToString();

                        // The submitted ID is compared case-insensitively with the stored UserId,
                        // and Guid.Empty is excluded.
                        if (ivp.value.ToString().ToLower() != uId.ToLower() && ivp.value.ToString() != Guid.Empty.ToString())
                        {
                            listIVP.Add(ivp);
                        }
                    }
                }
                else if (ivp.ptyeId == ConstValue.PatternType.Number)
                {
                    // Only values that StringExtensions.IsInt accepts are compared, as Int32. When
                    // the stored value is null, any accepted integer counts as a change.
                    if (StringExtensions.IsInt(ivp.value.ToString()) &&
                        (v != null && Convert.ToInt32(v) != Convert.ToInt32(ivp.value) || v == null && ivp.value != null))
                    {
                        listIVP.Add(ivp);
                    }
                }
                else if (ivp.ptyeId == ConstValue.PatternType.Decimal)
                {
                    // Works like the Number branch, but the comparison is done as doubles.
                    if (StringExtensions.IsDouble(ivp.value.ToString()) &&
                        (v != null && Convert.ToDouble(v) != Convert.ToDouble(ivp.value) || v == null && ivp.value != null))
                    {
                        listIVP.Add(ivp);
                    }
                }
                else if (ivp.ptyeId == ConstValue.PatternType.IntRange)
                {
                    // This branch compares as DateTime after UnProtectSpecChar, and only when the
                    // unprotected text passes IsDateTIme.
                    if (StringExtensions.IsDateTIme(StringExtensions.UnProtectSpecChar(ivp.value.ToString())) &&
                        (v != null && Convert.ToDateTime(v) != Convert.ToDateTime(StringExtensions.UnProtectSpecChar(ivp.value.ToString())) ||
                         v == null && !string.IsNullOrWhiteSpace(ivp.value.ToString())))
                    {
                        listIVP.Add(ivp);
                    }
                }
                else if (ivp.ptyeId == ConstValue.PatternType.MultiSelectWord ||
                    ivp.ptyeId == ConstValue.PatternType.MultiSelect)
                {
                    // Selection IDs are compared as integers. When the stored value is null, a
                    // submitted 0 means nothing is selected and is not added.
                    if (StringExtensions.IsInt(ivp.value.ToString()) &&
                        (v != null && Convert.ToInt32(v) != Convert.ToInt32(ivp.value) || v == null && Convert.ToInt32(ivp.value) != 0))
                    {
                        listIVP.Add(ivp);
                    }
                }
                else if (ivp.ptyeId == ConstValue.PatternType.JoinMulti)
                {
                    if (StringExtensions.IsInt(ivp.value.ToString()) || string.IsNullOrWhiteSpace(ivp.value.ToString()))
                    {
                        // Blank is rewritten to "0" so that it can be sent as a clear. For
                        // example, stored 5 with a blank submission is added with the value "0",
                        // while stored null with a blank submission is not added.
                        if (string.IsNullOrWhiteSpace(ivp.value.ToString())) { ivp.value = "0"; }

                        int? o = (int?)v;
                        if (Convert.ToInt32(ivp.value) > 0 && Convert.ToInt32(ivp.value) != o ||
                            ivp.value.ToString() == "0" && o > 0)
                        {
                            listIVP.Add(ivp);
                        }
                    }
                }
            }

            foreach (var kv in listAttD)
            {
                // A picture counts as changed when the original has the same pattern key with a
                // different attachment ID, or holds the negated key, for example -7 for key 7.
                if (listAttDoriginal.Keys.Contains(kv.Key) && listAttDoriginal[kv.Key].ID != kv.Value.ID || listAttDoriginal.Keys.Contains(-kv.Key))
                {
                    ItemValuePair ivp = new ItemValuePair();
                    ivp.patternId = kv.Key;
                    ivp.ptyeId = ConstValue.PatternType.Picture;
                    ivp.value = kv.Value.ID;
                    listIVP.Add(ivp);
                }
            }

            foreach (var join in joins)
            {
                // Only values that pass IsSplitInt become entries, and these MultiUser entries
                // carry a CooItemJoinMultiDTO and no patternId.
                if (StringExtensions.IsSplitInt(join.value))
                {
                    CooItemJoinMultiDTO itemJoinMultiDTO = new CooItemJoinMultiDTO();
                    itemJoinMultiDTO.joinId = join.value;
                    itemJoinMultiDTO.joinCategoryId = join.joinCategoryId;
                    itemJoinMultiDTO.baseCategoryId = cateId;
                    itemJoinMultiDTO.baseId = itemId;

                    ItemValuePair ivp = new ItemValuePair();
                    ivp.ptyeId = ConstValue.PatternType.MultiUser;
                    ivp.value = itemJoinMultiDTO;
                    listIVP.Add(ivp);
                }
            }

            ListItemValuePair listItem = new ListItemValuePair();
            listItem.categoryId = cateId;
            listItem.itemId = itemId;
            listItem.list = listIVP;


            // When nothing changed, the method shows a message and returns before any script runs
            // or any update call is made.
            if (listIVP.Count == 0)
            {
                System.Windows.MessageBox.Show("数据无变化!");
                return;
            }

            List<ListItemValuePair> finaStr = new List<ListItemValuePair>();
            finaStr.Add(listItem);

            List<CooPageEventDTO> pes = CacheDataService.listCooPageEvenDTOs();

            List<CooPageDTO> cooPages = CacheDataService.listCooPageDTOs(cateId);

            // Keeps the page events for the current pageId, and only when that page is among this
            // category's pages. Only the first match is used.
            var varPages = (from c in pes from d in cooPages select new { c, d }).Where(a => a.c.pageId == a.d.ID && a.d.ID == pageId).Select(a => a.c).ToList();
            if (varPages.Count > 0)
            {
                string data = JsonConvert.SerializeObject(finaStr);
                // These parameters are set before InjectMethod so that the script can read them.
                JsFile.Instance.setSystemParameter("__currentTime", DateTime.Now.ToString());
                JsFile.Instance.setSystemParameter("__itemId", itemId.ToString());
                string value = JsFile.Instance.InjectMethod(data, varPages[0].eventSource);
                // The script's output replaces finaStr entirely, so it must be JSON with the same
                // shape.
                finaStr = JsonConvert.DeserializeObject<List<ListItemValuePair>>(value);

                foreach (var fss in finaStr)
                {
                    foreach (var vs in fss.list)
                    {
                        // Values that were deserialized into object come back as JSON tokens, so
                        // MultiUser and Tag values are parsed again from their text into typed
                        // DTOs.
                        if (vs.ptyeId == ConstValue.PatternType.MultiUser)
                        {
                            string vs1 = vs.value.ToString();
                            vs.value = JsonConvert.DeserializeObject<CooItemJoinMultiDTO>(vs1);
                        }
                        if (vs.ptyeId == ConstValue.PatternType.Tag)
                        {
                            string vs1 = vs.value.ToString();
                            vs.value = JsonConvert.DeserializeObject<CooTagNormalDTO>(vs1);
                        }
                    }
                }
            }


            // Receives either the list built here or the script's rewritten list.
            bool check1 = cisf.Instance.updateCreateItem(finaStr, pageId);
            if (check1)
            {
                // On success, listJoinsOriginal is reset to a deep copy of listJoins before the
                // window closes.
                listJoinsOriginal = listJoins.DeepClone<List<CooItemJoinDTO>>();
                System.Windows.MessageBox.Show("数据已更新!");

                mExternalWPF.Close();
                return;
            }
            else
            {
                // On failure, the method shows a message and leaves the window open with the
                // user's input.
                System.Windows.MessageBox.Show("数据更新失败!");
                return;
            }

        }
    }
}
