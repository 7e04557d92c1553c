using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfCommon.DTO;
using System.Collections.Generic;

namespace CyvaVel.WcfClient
{
    public sealed class GlobalNavigate
    {
        public List<CooNavigateTagDTO> navList;

        private static GlobalNavigate _instance;
        private System.Guid? user;
        public static GlobalNavigate Instance
        {
            get
            {
                // Rebuilt when another user has signed in since it was made.
                if (_instance == null || _instance.user != CacheDataService.GetCurrentUser())
                {
                    _instance = new GlobalNavigate();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Runs on first access and after a change of user; if nobody is signed in, navList stays empty.
        /// </summary>
        GlobalNavigate()
        {
            user = CacheDataService.GetCurrentUser();
            // Keeps navList non-null when no user is signed in.
            this.navList = new List<CooNavigateTagDTO>();
            if (user != null)
            {
                this.navList = CacheDataService.listNavigate(user.Value);
            }
        }
    }
}
