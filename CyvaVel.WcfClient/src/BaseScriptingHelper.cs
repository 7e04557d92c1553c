/*
 * Connects a page hosted in a WPF WebBrowser to the client's cached metadata and services. Page
 * script calls the public methods with string arguments, and results go back to the page by
 * calling its script functions through wb.InvokeScript. Element names in the page carry pattern
 * IDs as digits after a prefix such as __c or __j, and the methods extract those digits to look up
 * patterns, pages and statuses in CacheDataService. SelectPop and SelectPopRegion open a modal
 * ListWnd whose selection handler turns the chosen rows into comma-joined values for the page.
 * makeClientItem works in the other direction, turning submitted key/value pairs into typed
 * ItemValuePair entries for one category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Text.RegularExpressions;
using CyvaVel.Core;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfCommon.DTO;
using CyvaVel.WcfClient.ClientCore.Service;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using System.Windows.Input;
using System.Windows.Controls;
using CyvaVel.WcfCommon.Entities;
namespace CyvaVel.WcfClient
{
    /// <summary>
    /// Because FullTrust is demanded at class level, every caller up the stack needs full trust
    /// before any member runs. COM visibility lets COM clients, such as script in a WebBrowser
    /// page, reach the public methods.
    /// </summary>
    [PermissionSet(SecurityAction.Demand, Name = "FullTrust")] 
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class BaseScriptingHelper  
    {
        protected int pageId;
        /// <summary>
        /// Item the page is showing; GetCurrentItemId hands it to script as text.
        /// </summary>
        protected int itemId;
        /// <summary>
        /// Category of the hosting item; SelectPop records it as the base category of the join
        /// descriptor it gives the selection window.
        /// </summary>
        protected int cateId;
        protected int companyId;
        protected object currentItem;
        protected Dictionary<int, int> patternMapping;
        /// <summary>
        /// Factory whose Instance performs the server-side uniqueness check in CheckUnique.
        /// </summary>
        protected CooItemServiceFactory cisf;
        protected CooFileServiceFactory cfilef;
        protected List<AttachmentDTO> currentAttList;
        protected List<CooItemPatternDTO> subpats;
        protected List<CooViewJoinDTO> outViewJoins;
        protected Dictionary<int, AttachmentDTO> listAttD;
        protected Dictionary<int, AttachmentDTO> listAttDoriginal;
        protected List<CooItemJoinDTO> listJoins;
        protected List<CooItemJoinDTO> listJoinsOriginal;
        protected Dictionary<int, List<ItemValuePair>> updateList;

        protected bool firstTime;
        /// <summary>
        /// Browser hosting the page. Every result going back to script passes through its
        /// InvokeScript, so it must be assigned before the list and selection methods run.
        /// </summary>
        protected System.Windows.Controls.WebBrowser wb ;
        public string GetCurrentItemId()
        {
            return itemId.ToString();
        }

        /// <summary>
        /// Escapes the value with ProtectSpecChar only for pattern types 5 and 7 and returns any
        /// other type's value unchanged. makeClientItem runs every matched form value through here
        /// before its type switch.
        /// </summary>
        protected string protectChar(int typeid,string value)
        {
            string val = string.Empty;
            switch (typeid)
            { 
                case 5:
                case 7: val = value.ProtectSpecChar(); break;
                default: val = value; break;
            }
            return val;
        }
        public string GetData(string s)
        {
            // Only the key CurrentUser yields data, the cached current user as text; any other key
            // returns an empty string.
            string res = string.Empty;
            switch (s)
            {
                case "CurrentUser": res = CacheDataService.GetCurrentUser().ToString(); break;
            }
            return res;
        }
         /// <summary>
         /// Treats the first digit run in ename as a pattern ID, so a name like __c12 checks
         /// pattern 12.
         /// </summary>
         public bool CheckUnique(string s, string ename, string itemId)
        {
            bool res = false;
            s =  s.Trim();
            // Returns false, reporting the value as not unique, when itemId is not an integer or
            // ename holds no digits; it also stays false when no cached pattern has the ID.
            if(!itemId.IsInt() || !Regex.IsMatch(ename,@"\d+")){return false;}
                var list = CacheDataService.listPatternDTOs().Where(x => x.ID.ToString() == Regex.Match(ename,@"\d+").Value).ToList();
                if (list.Count > 0)
                { 
                    // Any pattern that is not SmallText counts as unique without asking the
                    // server.
                    if(list[0].pTypeId != ConstValue.PatternType.SmallText || list[0].pTypeId == null)
                    {
                        return true;
                    } 

                     // Only trimmed SmallText values reach the service, together with the pattern
                     // and the numeric item ID.
                     res = cisf.Instance.CheckUnique(s, list[0], Convert.ToInt32(itemId));
                    
                }
            return res;
        }

        public void MessageBox(string msg)
        {
            System.Windows.MessageBox.Show(msg);
        }

        public void SetData(string objType, string JsonObj, int action)
        {
            switch (objType)
            {
                case "CurrentUser":
                    break;
            }
        }
        public void subMultiSelectList(string name, string id)
        {
            // Loads the cached statuses whose parent is the given ID and turns each into a
            // ComboBoxPairs of status name and ID. A non-integer ID returns without touching the
            // page, and a parent with no children sends the JSON array [].
            if (!id.IsInt()) { return; }
            var filterStatus = CacheDataService.listStatus().Where(x => x.parentId == Convert.ToInt32(id)).ToList();
            var filterList = filterStatus.Select(a => new ComboBoxPairs(a.statusName, a.ID.ToString())).ToList();
            var slist = Newtonsoft.Json.JsonConvert.SerializeObject(filterList);
            // selectMultiSource must exist in the page script, because InvokeScript calls it by
            // name with the element name and the JSON list.
            wb.InvokeScript("selectMultiSource", new object[] { name, slist });
        }

        public void subMultiSelectListVal(string name, string id, string val)
        {
            // Same lookup as subMultiSelectList, but val, passed through P.multiString, goes to
            // selectMultiSourceVal as a third argument.
            if (!id.IsInt()) { return; }
            var filterStatus = CacheDataService.listStatus().Where(x => x.parentId == Convert.ToInt32(id)).ToList();
            var filterList = filterStatus.Select(a => new ComboBoxPairs(a.statusName, a.ID.ToString())).ToList();
            var slist = Newtonsoft.Json.JsonConvert.SerializeObject(filterList);
            wb.InvokeScript("selectMultiSourceVal", new object[] { name, slist,P.multiString(val) });
        }
     
        public void SelectPop(string patternId, string cId, bool isSingle, string filter, string cpageId)
        {
            // Blank or digit-free pattern names end silently. Otherwise the first digit run is the
            // pattern ID, so __j12 gives 12.
            if (string.IsNullOrWhiteSpace(patternId) || !Regex.IsMatch(patternId, @"\d+")) { return; }
            int pageId = 0;
            string tpageId = Regex.Match(cpageId, @"\d+").Value;
            int ipat = Convert.ToInt32(Regex.Match(patternId, @"\d+").Value);
            var currentPattern = CacheDataService.listPatternDTOs().Find(x => x.ID == ipat);
            if (currentPattern == null) { return; }
            List<CooPageDTO> listPageNames = CacheDataService.allowPages(currentPattern.categoryId.Value,ConstValue.PageType.ListWindow).ToList();

            // With no ListWindow page allowed for the pattern's category nothing opens. A
            // requested page is used only if it is one of the allowed pages; otherwise the first
            // allowed page is used.
            if (listPageNames.Count == 0) { return; }
            else
            {
                if (!string.IsNullOrWhiteSpace(tpageId) && tpageId.IsInt() && listPageNames.Any(x => x.ID.ToString() == tpageId))
                {
                    pageId = Convert.ToInt32(tpageId);
                }
                else { pageId = listPageNames[0].ID; }

            }
            string filterJson = string.Empty;
            // Search conditions travel as JSON naming the category, the chosen page and the raw
            // filter; a blank filter leaves filterJson empty.
            if (!string.IsNullOrWhiteSpace(filter))
            {
               filterJson = Newtonsoft.Json.JsonConvert.SerializeObject(new Dictionary<string, string>()
                {
                    {"cateId",currentPattern.categoryId.ToString()},{"pageId",pageId.ToString()},{"listSearchConditions",filter}
                });
            }
            
            
            // The descriptor names the current category as base and the picked pattern's category
            // as the joined one. lw_lwnEvent compares categoryId and joinCategoryId of the join it
            // receives to decide which column supplies the pair text.
            CooViewJoinDTO cj = new CooViewJoinDTO();
            cj.categoryId = cateId;
            cj.joinPatternId = ipat;
            cj.joinCategoryId = currentPattern.categoryId;
            switch (listPageNames.Count)
            {
                default:
                    // Count is already known to be nonzero here, so the window always opens;
                    // ShowDialog blocks until it closes.
                    if (listPageNames.Count > 0)
                    {
                        ListWnd lw = new ListWnd(currentPattern.categoryId.Value, cj, pageId, filterJson, "");
                        // lw_lwnEvent1 and lw_lwnEvent2 differ only in the isSingle flag they
                        // forward to lw_lwnEvent.
                        if (isSingle)
                        {
                            lw.lwnEvent += lw_lwnEvent1;
                        }
                        else
                        {
                            lw.lwnEvent += lw_lwnEvent2;
                        }

                        lw.ShowDialog();
                    }
                    break;
            }

        }
        public void SelectPopRegion(string patternId, string cId, bool isSingle, string slct, string filter, string cpageId)
        {
            // Works like SelectPop, except that the base category comes from the digits in cId
            // rather than the cateId field, joinCategoryId is not assigned, and slct is passed to
            // the window.
            if (string.IsNullOrWhiteSpace(patternId) || !Regex.IsMatch(patternId, @"\d+")) { return; }
            string tpageId = Regex.Match(cpageId, @"\d+").Value;
            int pageId = 0;
            int thisCate = 0;
            // cId is expected to contain digits, since Convert.ToInt32 cannot parse the empty
            // string an unmatched Regex returns.
            thisCate = Convert.ToInt32(Regex.Match(cId, @"\d+").Value);
            int ipat = Convert.ToInt32(Regex.Match(patternId, @"\d+").Value);
            var currentPattern = CacheDataService.listPatternDTOs().Find(x => x.ID == ipat);
            if (currentPattern == null) { return; }
            List<CooPageDTO> listPageNames = CacheDataService.allowPages(currentPattern.categoryId.Value, ConstValue.PageType.ListWindow).ToList();

            if (listPageNames.Count == 0) { return; }
            else
            {
                if (!string.IsNullOrWhiteSpace(tpageId) && tpageId.IsInt() && listPageNames.Any(x => x.ID.ToString() == tpageId))
                {
                    pageId = Convert.ToInt32(tpageId);
                }
                else { pageId = listPageNames[0].ID; }

            }
            string filterJson = string.Empty;
            if (!string.IsNullOrWhiteSpace(filter))
            {
                filterJson = Newtonsoft.Json.JsonConvert.SerializeObject(new Dictionary<string, string>
                {
                    {"cateId",currentPattern.categoryId.ToString()},{"pageId",pageId.ToString()},{"listSearchConditions",filter}
                });
            }


            CooViewJoinDTO cj = new CooViewJoinDTO();
            cj.categoryId = thisCate;
            cj.joinPatternId = ipat;
            switch (listPageNames.Count)
            {
                default:
                    if (listPageNames.Count > 0)
                    {
                        ListWnd lw = new ListWnd(currentPattern.categoryId.Value, cj, pageId, filterJson, slct);
                        if (isSingle)
                        {
                            lw.lwnEvent += lw_lwnEvent1;
                        }
                        else
                        {
                            lw.lwnEvent += lw_lwnEvent2;
                        }

                        lw.ShowDialog();
                    }
                    break;
            }
        }
        /// <summary>
        /// Binds isSingle to true for the shared handler; lw_lwnEvent2 binds it to false.
        /// </summary>
        void lw_lwnEvent1(object sender, LWNEventArgs e)
        {
            lw_lwnEvent(sender, e, true);
        }
        void lw_lwnEvent2(object sender, LWNEventArgs e)
        {
            lw_lwnEvent(sender, e, false);
        }
        /// <summary>
        /// Turns the rows chosen in the list window into values for the page element named __j or
        /// __c followed by the joined pattern ID.
        /// </summary>
        void lw_lwnEvent(object sender, LWNEventArgs e,bool isSingle)
        {
            // Without a joined pattern there is no element to fill, so nothing is sent.
            if (e.CJ.joinPatternId == null)
            {
                return;
            }

            CooItemPatternDTO cp = new CooItemPatternDTO();
            cp = CacheDataService.listPatternDTOs().Find(x => x.ID == e.CJ.joinPatternId);
            // The element prefix is c for RelatedPage patterns and j for all others, the two key
            // forms makeClientItem parses.
            string res = "j";
            if (cp.pTypeId == ConstValue.PatternType.RelatedPage)
            {
                res = "c";
            }

            if (e.Data == null) { return; }
            var subPatternList = e.Data;
            // A single-select window keeps only the first row, even if more were chosen.
            if (isSingle)
            {
                subPatternList = e.Data.Take(1).ToList();
            }
            var ToJoin = S.DeepClone(e.Pats);
            // The selection window's rows are dynamic objects whose type is picked by column
            // count; the name is StupidDynamic_ followed by the number of patterns plus three, so
            // five patterns load StupidDynamic_8. The lookup throws if that type is missing from
            // CyvaVel.Core.
            var type = Type.GetType("CyvaVel.Core.StupidDynamic_"+(ToJoin.Count+3).ToString()+",CyvaVel.Core",true);
            object dynamicObj = Activator.CreateInstance(type);
            var dict = new Dictionary<int, int>();
            // Columns v0, v1 and so on follow the pattern IDs in ascending order, so dict maps
            // each pattern ID to its column index. With patterns 30, 7 and 12 the map is 7→0,
            // 12→1, 30→2, and pattern 12 is read from property v1.
            ToJoin = ToJoin.OrderBy(x => x.ID).ToList();
            for (int i = 0; i < ToJoin.Count; i++)
            {
                dict.Add(ToJoin[i].ID, i);
            }
            // The first Index pattern supplies each row's item ID, which becomes the integer part
            // of every pair.
            var ptypek = ToJoin.Where(x=>x.pTypeId == ConstValue.PatternType.Index).ToList();
            var listPair = new List<ComboBoxPairsInt>();
            // When the joined category equals the base category, the ID column also gives the
            // pair's text; otherwise the text comes from the joined pattern's own column.
            if (e.CJ.joinCategoryId == e.CJ.categoryId)
            {
                foreach(dynamic item in subPatternList)
                {

                    listPair.Add(new ComboBoxPairsInt (dynamicObj.GetType().GetProperty("v" + dict[ptypek[0].ID]).GetValue(item, null).ToString(),
                        (int)dynamicObj.GetType().GetProperty("v" + dict[ptypek[0].ID]).GetValue(item, null)));
                }
            }
            else
            { 
                foreach(dynamic item in subPatternList)
                {
                    listPair.Add(new ComboBoxPairsInt(dynamicObj.GetType().GetProperty("v" + dict[e.CJ.joinPatternId.Value]).GetValue(item, null).ToString(),
                        (int)dynamicObj.GetType().GetProperty("v"+ dict[ptypek[0].ID]).GetValue(item,null)));
                }
            }


            string t = string.Empty;
            string test = string.Empty;
            // Each pair's _Value goes into t and its _Key into test, each preceded by a comma. The
            // trim removes the leading comma, so ",5,9" becomes "5,9", and no rows leave both
            // strings empty.
            foreach (ComboBoxPairsInt c in listPair)
            {
                t = t + "," + c._Value;
                test = test + "," + c._Key.ToString();
            }
            t = t.Trim(',');
            test = test.Trim(',');

              string sub = String.Empty;

              // The chosen rows are serialized, and each quoted column name is renamed to its
              // pattern key, so "v1" becomes "__c12" in the example above. Including the quotes
              // stops v1 from also matching v10.
              sub = Newtonsoft.Json.JsonConvert.SerializeObject(subPatternList);

              foreach (var d in dict)
              {
                  sub = sub.Replace("\"v" + d.Value + "\"", "\"__c" + d.Key + "\"");
              }

            // A plain element receives the two lists and the element ID; a region selection also
            // receives Slct and the renamed row JSON.
            if (string.IsNullOrWhiteSpace(e.Slct))
            {
                wb.InvokeScript("setSelectVal", new object[] { t, test, "__" + res + e.CJ.joinPatternId });
            }
            else
            {
                wb.InvokeScript("setSelectValRegion", new object[] { t, test, "__" + res + e.CJ.joinPatternId, e.Slct,sub });
            } 
        }

        /// <summary>
        /// Turns form key/value pairs for a category into a ListItemValuePair of typed values. The
        /// item ID comes from the Index field, and join selections come from __j keys.
        /// </summary>
        public ListItemValuePair makeClientItem(List<ComboBoxPairs> list,int cateId)
        {
            ListItemValuePair result = new ListItemValuePair();
            var pats = CacheDataService.listPatternDTOs(cateId);
            var listpats = CacheDataService.allowElements(pats, cateId);
            // Keys of the form __c<patternId> are matched against the category's allowed elements.
            // A key whose digits match no element, or that lacks this form, yields an empty group
            // and is dropped. Each match keeps the element's type and a value already passed
            // through protectChar.
            List<ItemValuePair> orilist = list.SelectMany(c => listpats, (c, d) => new { c, d }).Where(a => Regex.Match(a.c._Key, @"__c(\d+)").Groups[1].Value == a.d.ID.ToString()).Select(a => new ItemValuePair() { patternId = a.d.ID, ptyeId = (int)a.d.pTypeId, value = protectChar((int)a.d.pTypeId, a.c._Value) }).ToList();

            var listviews = CacheDataService.listViewJoins(cateId);

            // Keys of the form __j<joinPatternId> are matched against the category's view joins,
            // keeping the joined category, the join pattern and the raw value.
            var origList = list.SelectMany(c => listviews, (c, d) => new { c, d }).Where(a => Regex.Match(a.c._Key, @"__j(\d+)").Groups[1].Value == a.d.joinPatternId.ToString()).Select(a => new { c = a.d.joinCategoryId.Value, j = a.d.joinPatternId.Value, v = a.c._Value }).ToList();
            ListItemValuePair final = new ListItemValuePair();
            List<ItemValuePair> res = new List<ItemValuePair>();
            List<ItemValuePair> forJoin = new List<ItemValuePair>();

            // final.list and res are the same list, so entries added through either name end up in
            // the result.
            final.list = res;
            final.categoryId = cateId;

            // Each type admits only values that pass its check. Values that fail, and types
            // without a case, are left out rather than sent as empty.
            foreach (var pair in orilist)
            {
                switch (pair.ptyeId)
                {
                    case ConstValue.PatternType.CheckBox:
                    case ConstValue.PatternType.PublicPermission:
                        // Checkboxes are stored only when checked, meaning the text on or true in
                        // any letter case; an unchecked box adds nothing.
                        if (pair.value.ToString().ToLower() == "on" || pair.value.ToString().ToLower() == "true")
                        {
                            var item1 = new ItemValuePair();
                            item1.value = true;
                            item1.patternId = pair.patternId;
                            item1.ptyeId = pair.ptyeId;
                            res.Add(item1);
                        }
                        break;
                    case ConstValue.PatternType.Index:
                        // The Index value becomes the item ID and is not added as a field.
                        final.itemId = Convert.ToInt32(pair.value); break;
                    case ConstValue.PatternType.Number:
                        // Zero counts as no value, so a number field left at 0 is omitted.
                        if ((pair.value.ToString()).IsInt() && Convert.ToInt32(pair.value) != 0)
                        {
                            var item2 = new ItemValuePair();
                            item2.value = Convert.ToInt32(pair.value);
                            item2.patternId = pair.patternId;
                            item2.ptyeId = ConstValue.PatternType.Number;
                            res.Add(item2);
                        }
                        break;
                    case ConstValue.PatternType.MultiSelect:
                        if ((pair.value.ToString()).IsInt())
                        {
                            var item3 = new ItemValuePair();  
                            item3.value = Convert.ToInt32(pair.value);
                            item3.patternId = pair.patternId;
                            item3.ptyeId = ConstValue.PatternType.MultiSelect;
                            res.Add(item3);
                        }
                        break;
                    case ConstValue.PatternType.Decimal:
                        if ((pair.value.ToString()).IsDouble())
                        {
                            var item4 = new ItemValuePair();
                            item4.value = Convert.ToDouble(pair.value);
                            item4.patternId = pair.patternId;
                            item4.ptyeId = ConstValue.PatternType.Decimal;
                            res.Add(item4);
                        }
                        break;
                    case ConstValue.PatternType.SmallText:
                        if (!string.IsNullOrEmpty(pair.value.ToString()))
                        {
                            var item5 = new ItemValuePair();
                            item5.value = pair.value.ToString().ProtectSpecChar();
                            item5.patternId = pair.patternId;
                            item5.ptyeId = ConstValue.PatternType.SmallText;
                            res.Add(item5);
                        }
                        break;
                    case ConstValue.PatternType.Date:
                        if ((pair.value.ToString()).IsDateTIme())
                        {
                            var item6 = new ItemValuePair();
                            item6.value = Convert.ToDateTime(pair.value);
                            item6.patternId = pair.patternId;
                            item6.ptyeId = ConstValue.PatternType.Date;
                            res.Add(item6);
                        }
                        break;
                    case ConstValue.PatternType.TextArea:
                        if (!string.IsNullOrEmpty(pair.value.ToString()))
                        {
                            var item7 = new ItemValuePair();
                            item7.value = pair.value.ToString().ProtectSpecChar();
                            item7.patternId = pair.patternId;
                            item7.ptyeId = ConstValue.PatternType.TextArea;
                            res.Add(item7);
                        }
                        break;
                    case ConstValue.PatternType.Inherit:
                        // Inherit and JoinMulti values stay strings; JoinMulti also drops the
                        // value "0".
                        if ((pair.value.ToString()).IsSplitInt())
                        {

                            var itemj = new ItemValuePair();
                            itemj.patternId = pair.patternId;
                            itemj.ptyeId = ConstValue.PatternType.Inherit;
                            itemj.value = pair.value.ToString();
                            final.list.Add(itemj);
                        };
                        break;
                    case ConstValue.PatternType.JoinMulti:
                       if ((pair.value.ToString()).IsInt() && pair.value.ToString() != "0")
                      {
          
                            var itemj = new ItemValuePair();
                            itemj.patternId = pair.patternId;
                            itemj.ptyeId = ConstValue.PatternType.JoinMulti;
                            itemj.value = pair.value.ToString();
                            final.list.Add(itemj);
                        }
                       break;
                    case ConstValue.PatternType.HTML:
                        {
                            if (!string.IsNullOrEmpty(pair.value.ToString()))
                            {
                                var item10 = new ItemValuePair();
                                // HTML is stored without ProtectSpecChar, unlike SmallText and
                                // TextArea.
                                item10.value = pair.value.ToString();
                                item10.patternId = pair.patternId;
                                item10.ptyeId = ConstValue.PatternType.HTML;
                                res.Add(item10);
                            }
                        }
                        break;
                    case ConstValue.PatternType.Attachments:
                        if ((pair.value.ToString()).IsInt())
                        {
                            var item11 = new ItemValuePair();
                            item11.value = Convert.ToInt32(pair.value);
                            item11.patternId = pair.patternId;
                            item11.ptyeId = ConstValue.PatternType.Attachments;
                            res.Add(item11);
                        }
                        break;
                    case ConstValue.PatternType.RelatedPage:
                      {
                        // RelatedPage, NamePlus and MultiStatus pairs are added exactly as
                        // matched, keeping their string value.
                        if ((pair.value.ToString()).IsInt())
                        {
                            res.Add(pair);
                        }
                      }

                        break;
                    case ConstValue.PatternType.NamePlus:{
                        if (!string.IsNullOrWhiteSpace(pair.value.ToString()))
                        {
                            res.Add(pair);
                        }
                    }
                        break;
                    case ConstValue.PatternType.MultiStatus:
                        {
                            if (!string.IsNullOrWhiteSpace(pair.value.ToString()))
                            {
                                res.Add(pair);
                            }
                        }
                        break;
                }
            }
            // This loop must run after the field loop, because each join records final.itemId,
            // which the Index case sets. Each __j value passing IsSplitInt becomes a Join entry
            // that carries the raw string as joinId and has no pattern ID.
            foreach (var t in origList)
            {
                if (t.v.IsSplitInt())
                {
                    CooItemJoinMultiDTO itemjm = new CooItemJoinMultiDTO();
                    itemjm.joinId = t.v;
                    itemjm.joinCategoryId = t.c;
                    itemjm.baseCategoryId = cateId;
                    itemjm.baseId = final.itemId;
                    ItemValuePair finItem = new ItemValuePair();
                    finItem.ptyeId = ConstValue.PatternType.Join;
                    finItem.value = itemjm;
                    final.list.Add(finItem);
                }
            }
            return final;
        }
    }
}
