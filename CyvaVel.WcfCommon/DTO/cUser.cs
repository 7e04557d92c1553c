using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class cUser
    {
        [DataMember]
        public string RoleIds { get; set; }

        [DataMember]
        public Guid? UserId { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string XingMing { get; set; }

        [DataMember]
        public int departmentId { get; set; }
    }
}
