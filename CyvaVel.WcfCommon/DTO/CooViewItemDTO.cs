using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class CooViewItemDTO
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int categoryId { get; set; }

        [DataMember]
        public string itemProperty { get; set; }

        [DataMember]
        public int? patternId { get; set; }

        [DataMember]
        public int? viewId { get; set; }

        [DataMember]
        public int? vorder { get; set; }
    }
}
