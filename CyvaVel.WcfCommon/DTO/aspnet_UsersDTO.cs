using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class aspnet_UsersDTO
    {
        [DataMember]
        public Guid UserId { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string xingming { get; set; }
    }
}
