using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ServiceModel;
using CyvaVel.Server;
using CyvaVel.WcfClient;
using CyvaVel.WcfClient.ClientCore;
using CyvaVel.WcfClient.ClientCore.Caching;
using CyvaVel.WcfClient.ClientCore.Service;
using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.DTO;
using Xunit;

namespace BriviRix.Tests
{
    /// <summary>
    /// Opens the server stand-in once, registers the company's first user (its admin), logs in and keeps
    /// the login in the client's cache as the login window does, so CacheDataService reads this company.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public const string Company = "acme";
        public const string User = "admin";
        public const string Password = "secret";
        public int CompanyId;

        public ServerFixture()
        {
            new IsolatedCacheManager().Flush();
            ServerHost.Start(ConfigurationManager.AppSettings["BaseAddress"]);
            using (var factory = new ChannelFactory<IAccountService>("AccountService"))
            {
                IAccountService account = factory.CreateChannel();
                string message;
                account.CreateUser(User, Password, "admin@localhost", out message, Company);
                account.Login(User, Password, Company, out CompanyId);
            }
            LogIn(CompanyId, User, Password);
            ClearCache();
        }

        /// <summary>
        /// What the login window does after a good login: every later request names this user.
        /// </summary>
        public void LogIn(int companyId, string user, string password)
        {
            var cache = new IsolatedCacheManager();
            cache.SetP("company", companyId);
            cache.SetP("username", companyId + ":" + user);
            AppClient.Credentials.UserName = companyId + ":" + user;
            AppClient.Credentials.Password = password;
        }

        public IBusinessService Business
        {
            get { return new BusinessServiceFactory().Instance; }
        }

        /// <summary>
        /// What the main window's "clear cache" and a new login do: cached lists go, the login stays.
        /// </summary>
        public void ClearCache()
        {
            var cache = new IsolatedCacheManager();
            cache.Flush();
            cache.SetP("companyName", Company);
            cache.SetP("company", CompanyId);
            cache.SetP("username", CompanyId + ":" + User);
            cache.SetP("password", Password);
        }

        /// <summary>
        /// A new active category, granted to the admin role when allowed.
        /// </summary>
        public int Category(string name, bool allowed)
        {
            var add = new List<CooCategoryDTO> { new CooCategoryDTO { categoryName = name, status = true } };
            Business.BulkAdapterCategory(add, new List<CooCategoryDTO>(), new List<int>());
            int id = Business.listCategory(string.Empty).Single(x => x.categoryName == name).ID;
            if (allowed)
            {
                var auth = new List<CooCategoryAuthDTO> { new CooCategoryAuthDTO { categoryId = id, roleId = AdminRole } };
                Business.BulkAdapterCategoryAuth(auth, new List<CooCategoryAuthDTO>(), new List<int>());
            }
            return id;
        }

        /// <summary>
        /// The category's new fields (name, pattern type), in ID order.
        /// </summary>
        public List<CooItemPatternDTO> Patterns(int cateId, params (string name, int type)[] fields)
        {
            var add = fields.Select(f => new CooItemPatternView { categoryId = cateId, pName = f.name, pTypeId = f.type }).ToList();
            Business.BulkAdapterPatterns(add, new List<CooItemPatternView>(), new List<CooItemPatternDTO>(), false);
            return Business.listPattern(string.Empty).Where(x => x.categoryId == cateId).OrderBy(x => x.ID).ToList();
        }

        /// <summary>
        /// A new page of the category holding the given fields.
        /// </summary>
        public int Page(int cateId, string name, int type, int parentId, params CooItemPatternDTO[] shown)
        {
            var add = new List<CooPageView> { new CooPageView { categoryId = cateId, pageName = name, pageType = (short)type, parentId = parentId } };
            Business.BulkAdapterPages(add, new List<CooPageView>(), new List<int>(), false);
            int id = Business.listCooPages(string.Empty).Single(x => x.pageName == name).ID;
            var elements = shown.Select(p => new CooPageElementDTO { categoryId = cateId, pageId = id, patternId = p.ID }).ToList();
            Business.BulkAdapterPageElements(elements, new List<CooPageElementDTO>(), new List<int>());
            return id;
        }

        public Guid AdminRole
        {
            get { return Business.listRolesDTO(string.Empty).Single().RoleId; }
        }

        public void Dispose()
        {
            ServerHost.Stop();
            new IsolatedCacheManager().Flush();
        }
    }

    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
