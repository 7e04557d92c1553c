// Part of the business-server stand-in (see Program.cs): not the real server.
using System;
using System.Linq;
using System.ServiceModel;
using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.DTO;

namespace CyvaVel.Server
{
    /// <summary>
    /// Accounts in memory. A user is stored as "companyId:userName" (the client strips that header with
    /// XHeader); the first user of a new company gets its "admin" role.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class AccountService : IAccountService
    {
        public class Company
        {
            public int ID { get; set; }
            public string cname { get; set; }
            public Guid? sadmin { get; set; }
        }

        public bool CreateUser(string userName, string password, string email, out string message, string companyName)
        {
            lock (Store.Sync)
            {
                Company company = Store.Table("Company").Cast<Company>().FirstOrDefault(x => x.cname == companyName);
                if (company == null)
                {
                    company = new Company { ID = Store.NewId(), cname = companyName };
                    Store.Table("Company").Add(company);
                }
                string fullName = company.ID + ":" + userName;
                if (Store.Table("User").Any(x => ((UserViewDTO)x).UserName == fullName))
                {
                    message = "用户名已存在";
                    return false;
                }
                var user = new UserViewDTO
                {
                    UserId = Guid.NewGuid(),
                    UserName = fullName,
                    Password = password,
                    IsApproved = true,
                    xingming = userName
                };
                if (company.sadmin == null)
                {
                    var admin = new CooItemRoleDTO
                    {
                        RoleId = Guid.NewGuid(),
                        RoleName = company.ID + ":admin",
                        Description = string.Empty,
                        companyId = company.ID
                    };
                    Store.Table("Role").Add(admin);
                    user.roleNames = "admin";
                    company.sadmin = user.UserId;
                }
                Store.Table("User").Add(user);
                Store.Touch("User", company.ID);
                message = "注册成功";
                return true;
            }
        }

        public bool Login(string userName, string password, string companyName, out int companyId)
        {
            lock (Store.Sync)
            {
                companyId = 0;
                Company company = Store.Table("Company").Cast<Company>().FirstOrDefault(x => x.cname == companyName);
                if (company == null || !Store.Table("User").Any(x => ((UserViewDTO)x).UserName == company.ID + ":" + userName
                    && ((UserViewDTO)x).Password == password))
                {
                    return false;
                }
                companyId = company.ID;
                return true;
            }
        }
    }
}
