using System;
using System.Collections.Generic;
using System.ServiceModel;
using CyvaVel.WcfCommon.DTO;

namespace CyvaVel.WcfCommon
{
    /// <summary>
    /// Registration and login, called before any other service.
    /// </summary>
    [ServiceContract]
    public interface IAccountService
    {
        [OperationContract]
        bool CreateUser(string userName, string password, string email, out string message, string companyName);

        [OperationContract]
        bool Login(string userName, string password, string companyName, out int companyId);
    }
}
