using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class CooPageElementDTO
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int? categoryId { get; set; }

        [DataMember]
        public string content { get; set; }

        [DataMember]
        public int? eorder { get; set; }

        [DataMember]
        public bool? isRelated { get; set; }

        [DataMember]
        public int? pageId { get; set; }

        [DataMember]
        public int? patternId { get; set; }

        [DataMember]
        public int? rtTypeId { get; set; }
    }
}
