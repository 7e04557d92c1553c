using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class CooItemJoinDTO
    {
        [DataMember]
        public int baseId { get; set; }

        [DataMember]
        public int? joinCategoryId { get; set; }

        [DataMember]
        public int? joinId { get; set; }
    }
}
