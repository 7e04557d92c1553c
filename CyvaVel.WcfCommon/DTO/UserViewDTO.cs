using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class UserViewDTO
    {
        [DataMember]
        public bool IsApproved { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public Guid UserId { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public int? departmentId { get; set; }

        [DataMember]
        public string roleNames { get; set; }

        [DataMember]
        public string roles { get; set; }

        [DataMember]
        public string xingming { get; set; }
    }
}
