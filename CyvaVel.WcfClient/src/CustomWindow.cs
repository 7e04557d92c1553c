/*
 * Base window that exposes the logged-in company, user name and password from an isolated cache.
 * The constructor creates the cache manager and a service factory. Each property checks whether
 * its key is set before reading it, so a missing key gives 0 or an empty string.
 */
using System.Windows;

using CyvaVel.WcfClient.ClientCore.Caching;
using CyvaVel.WcfClient.ClientCore.Service;


namespace CyvaVel.WcfClient
{
    public class CustomWindow : Window
    {
        protected ICooCacheManager idCM;
        public BusinessServiceFactory bsf;


        /// <summary>
        /// The cache manager must exist before any property is read, since each getter calls it
        /// without a null check.
        /// </summary>
        public CustomWindow()
        {
            this.idCM = new IsolatedCacheManager();
            this.bsf = new BusinessServiceFactory();
        }
        /// <summary>
        /// 当前登录的公司编号
        /// </summary>
        public int CompanyId
        {
            get
            {
                if (idCM.IsSet("company"))
                {
                    return idCM.Get<int>("company");
                }
                return 0;
            }
        }
        /// <summary>
        /// 当前登录的账号
        /// </summary>
        public string UserName
        {
            get
            {
                if (idCM.IsSet("username"))
                {
                    return idCM.Get<string>("username");
                }
                return "";
            }
        }
        /// <summary>
        /// 当前登录的密码
        /// </summary>
        public string Password
        {
            get
            {
                if (idCM.IsSet("password"))
                {
                    return idCM.Get<string>("password");
                }
                return "";
            }
        }
    }
}
