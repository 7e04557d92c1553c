/*
 * Plain data holder pairing a loaded Assembly with its name, two path strings, category and page
 * ids, and an update time.
 */
using System;
using System.Reflection;

namespace CyvaVel.WcfClient
{
    public class AssemblyItem
    {
       public string asmName { get; set; }

       /// <summary>
       /// Defaults to null; nothing here loads it from either path.
       /// </summary>
       public Assembly asm { get; set; }

        public string asmDllPath { get; set; }
       
       public string asmPath{get; set;}

        public int categoryId { get; set; }

        public int pageId { get; set; }

        public DateTime lastUpdateTime { get; set; }
     
       public string sysASMid{get;set;}
    }
}
