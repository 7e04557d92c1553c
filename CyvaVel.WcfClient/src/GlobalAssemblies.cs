/*
 * Keeps one process-wide list of AssemblyItem entries, created empty on the first read of Instance
 * and shared by every caller.
 */
using System.Collections.Generic;
namespace CyvaVel.WcfClient
{
    public sealed class GlobalAssemblies
    {
        public List<AssemblyItem> asmList;

        private static GlobalAssemblies _instance;
        public static GlobalAssemblies Instance
        {
            get
            {
                return _instance ?? (_instance = new GlobalAssemblies());
            }
        }

        /// <summary>
        /// Implicitly private, so Instance is the only way to obtain an object.
        /// </summary>
        GlobalAssemblies()
        {
            this.asmList = new List<AssemblyItem>();
        }
    }
}
