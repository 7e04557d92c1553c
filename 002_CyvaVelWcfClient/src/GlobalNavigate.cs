using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfCommon.DTO;
using System.Collections.Generic;

namespace CyvaVel.WcfClient
{
    public sealed class GlobalNavigate
    {
        public List<CooNavigateTagDTO> navList;

        private static GlobalNavigate _instance;
        public static GlobalNavigate Instance
        {
            get
            {
                return _instance ?? (_instance = new GlobalNavigate());
            }
        }

        /// <summary>
        /// Runs once, on first access; if nobody is signed in then, navList stays empty and is
        /// never reloaded.
        /// </summary>
        GlobalNavigate()
        {
            var user = CacheDataService.GetCurrentUser();
            // Keeps navList non-null when no user is signed in.
            this.navList = new List<CooNavigateTagDTO>();
            if (user != null)
            {
                this.navList = CacheDataService.listNavigate(user.Value);
            }
        }
    }
}
