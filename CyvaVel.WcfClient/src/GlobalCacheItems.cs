/*
 * Keeps one shared dictionary from int keys to object lists, created empty on the first read of
 * Instance.
 */
using System;
using System.Collections.Generic;

namespace CyvaVel.WcfClient
{
    public sealed class GlobalCacheItems
    {
        public Dictionary<int, List<Object>> dmList;

        private static GlobalCacheItems _instance;
        public static GlobalCacheItems Instance
        {
            get
            {
                return _instance ?? (_instance = new GlobalCacheItems());
            }
        }

        GlobalCacheItems()
        {
            // Starts with no keys, so callers must add a list before reading one.
            this.dmList = new Dictionary<int, List<Object>>();
        }
    }
}
