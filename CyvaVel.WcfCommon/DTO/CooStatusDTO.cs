using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class CooStatusDTO
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int categoryId { get; set; }

        [DataMember]
        public int flowControlId { get; set; }

        [DataMember]
        public int? parentId { get; set; }

        [DataMember]
        public int? patternId { get; set; }

        [DataMember]
        public int? statusGroupId { get; set; }

        [DataMember]
        public string statusName { get; set; }

        [DataMember]
        public int? statusOrder { get; set; }

        [DataMember]
        public string statusType { get; set; }
    }
}
