using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class aspnet_UsersInRolesDTO
    {
        [DataMember]
        public Guid RoleId { get; set; }

        [DataMember]
        public Guid UserId { get; set; }
    }
}
