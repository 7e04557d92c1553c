/*
 * Turns a dynamic LINQ filter string into combo-box pairs built from the cached pattern list.
 */
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfCommon.DTO;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;




namespace CyvaVel.WcfClient
{
    public class CooPatternsList
    {
        public static List<ComboBoxPairsInt> getPatterns(string q)
        {
            List<ComboBoxPairsInt> list = new List<ComboBoxPairsInt>();
           
            // A null, empty or whitespace filter yields an empty list, not every pattern.
            if (!string.IsNullOrWhiteSpace(q))
            {
               
                // Where(q) parses q at runtime as a dynamic LINQ predicate over the cached
                // patterns, and matches are sorted by categoryId.
                List<CooItemPatternDTO> pList = CacheDataService.listPatternDTOs().AsQueryable().Where(q).OrderBy(x => x.categoryId ).ToList();
                foreach (var pattern in pList)
                {
                    // Pairs the text categoryId-pName (categoryId 3 and pName "Red" give "3-Red")
                    // with the pattern's ID.
                    ComboBoxPairsInt pair = new ComboBoxPairsInt( pattern.categoryId + "-" +  pattern.pName  , pattern.ID);
                    list.Add(pair);
                }
            }
            return list;
        }
    }
}
