using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class CooItemJoinMultiDTO
    {
        [DataMember]
        public int baseCategoryId { get; set; }

        [DataMember]
        public int baseId { get; set; }

        [DataMember]
        public int joinCategoryId { get; set; }

        [DataMember]
        public string joinId { get; set; }
    }
}
