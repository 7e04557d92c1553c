/*
 * Loads one category's items, filters them by search conditions and copies each into a narrower
 * reflected record for the caller. On the first call for a category, items come from a UTF-8 JSON
 * list of strings under the cache base path. Each string is built into an item by S.MakeStupid
 * with the category's patterns, and the list is cached in GlobalCacheItems by category ID. At most
 * ten items are returned; outlist is always set to an empty dictionary and psid is never read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CyvaVel.WcfCommon.DTO;
using System.IO;

namespace CyvaVel.WcfClient.ClientCore
{
    public class localSearch
    {
        public static ListContext listItems(List<SearchCondition> lsc,
            int cateId,
            int pageIndex, int pageSize,
            List<CooItemPatternDTO> testpats,
            List<CooViewJoinDTO> listViewjoindtos,
            out Dictionary<string, string> outlist,int psid = 0)
        {
            

            ListContext lc = new ListContext();
            outlist = new Dictionary<string, string>();

            // Items expose one property per pattern, v0 up to v(n-1), followed by three trailing
            // properties vn, v(n+1) and v(n+2).
            var patterns = CacheDataService.listPatternDTOs(cateId);

            var ptns = patterns;

            List<object> items = new List<object>();
            // Only positive IDs not yet cached read the file; a cateId of zero or less goes to the
            // else branch and reads dmList directly.
            if(cateId>0 && !GlobalCacheItems.Instance.dmList.Keys.Contains(cateId)){
                var dto = CacheDataService.listCategory().Find(x => x.ID == cateId);
            var fpath = CacheDataService.BasePath() + "\\data\\" + dto.eName + ".dat";

            if (File.Exists(fpath) == false)
            {
                // With no data file an empty ListContext is returned and nothing is cached, so the
                // file is tried again on the next call.
                return lc;
            }

            List<string> dmi=new List<string>();
            using (StreamReader reader = new StreamReader(fpath, System.Text.Encoding.UTF8))
            {
                var str = reader.ReadToEnd();
                dmi = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(str);
            }

            foreach (var k in dmi)
                {
                    items.Add(S.MakeStupid(k, patterns));
                }


                 GlobalCacheItems.Instance.dmList.Add(cateId, items);
            }
            else
            {
                // The cached list itself is used, but Where and Take build new lists, so filtering
                // never alters the cache.
                items = GlobalCacheItems.Instance.dmList[cateId];
            }

            

            // With 5 patterns this loads CyvaVel.Core.StupidDynamic_8; passing true makes a
            // missing type throw instead of returning null.
            var sd1 = Type.GetType("CyvaVel.Core.StupidDynamic_" + (patterns.Count + 3).ToString() + ",CyvaVel.Core", true);
            var instance1 = Activator.CreateInstance(sd1);
            // Maps a pattern ID to its property index; a duplicate ID makes Add throw.
            var patternMapping = new Dictionary<int, int>();
            for (int i = 0; i < patterns.Count; i++)
            {
                patternMapping.Add(patterns[i].ID, i);
            }


            foreach (var sc in lsc)
            {
                var type = sc.pTypeId;

                switch (type)
                {
                    case 12:
                        {
                            // Keeps items whose pattern property, cast to cUser, has a UserId
                            // equal to val1 as text, capped at ten per condition.
                            items = items.Where(x => ((cUser)sd1.GetProperty("v" + patternMapping[sc.patternId].ToString()).GetValue(x, null)).UserId.ToString()==sc.val1.ToString()).ToList().Take(10).ToList();
                        }
                        break;
                    

                    default:
                        break;
                }

                
            }

            // Caps the result at ten even when there are no conditions.
            items = items.Take(10).ToList();


            var retitems = new List<object>();
            foreach (var itm in items)
            {
                // Every testpats ID must be in patternMapping, or the lookup below throws
                // KeyNotFoundException.
                var sd = Type.GetType("CyvaVel.Core.StupidDynamic_" + (testpats.Count + 3).ToString() + ",CyvaVel.Core", true);
                var instance = Activator.CreateInstance(sd);

                int i;
                for (i = 0; i < testpats.Count; i++)
                {

                    sd.GetProperty("v" + i).SetValue(instance,
                        itm.GetType().GetProperty("v" + patternMapping[testpats[i].ID]).GetValue(itm, null), null);

                }

                // After the loop i equals testpats.Count, so the trailing values follow the copied
                // ones; with 2 test patterns and 5 patterns, v5, v6 and v7 go to v2, v3 and v4.
                sd.GetProperty("v" + i).SetValue(instance,
                      itm.GetType().GetProperty("v" + patterns.Count.ToString()).GetValue(itm, null), null);

                sd.GetProperty("v" + (i+1)).SetValue(instance,
                      itm.GetType().GetProperty("v" + (patterns.Count+1).ToString()).GetValue(itm, null), null);

                sd.GetProperty("v" + (i+2)).SetValue(instance,
                      itm.GetType().GetProperty("v" + (patterns.Count + 2).ToString()).GetValue(itm, null), null);


                retitems.Add(instance);
            }


            
            lc.C = retitems;
            lc.statisticStr = "";

            

            return lc;
        }

       
    }
}
