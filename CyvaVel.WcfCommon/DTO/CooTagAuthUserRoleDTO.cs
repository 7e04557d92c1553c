using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class CooTagAuthUserRoleDTO
    {
        [DataMember]
        public int categoryId { get; set; }

        [DataMember]
        public Guid? roleId { get; set; }
    }
}
