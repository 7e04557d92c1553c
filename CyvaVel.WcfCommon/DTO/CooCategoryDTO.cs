using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class CooCategoryDTO
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int? appId { get; set; }

        [DataMember]
        public int? cOrder { get; set; }

        [DataMember]
        public string categoryName { get; set; }

        [DataMember]
        public string eName { get; set; }

        [DataMember]
        public int? parentId { get; set; }

        [DataMember]
        public bool status { get; set; }
    }
}
