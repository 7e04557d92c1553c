using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class CooPageEventDTO
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int? companyId { get; set; }

        [DataMember]
        public string eventSource { get; set; }

        [DataMember]
        public int? eventType { get; set; }

        [DataMember]
        public int? pageId { get; set; }
    }
}
