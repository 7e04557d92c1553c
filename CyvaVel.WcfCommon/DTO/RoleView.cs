using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class RoleView
    {
        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public Guid RoleId { get; set; }

        [DataMember]
        public string RoleName { get; set; }

        [DataMember]
        public string categoryName { get; set; }

        [DataMember]
        public int? companyId { get; set; }
    }
}
