using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class CooTagNormalDTO
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int categoryId { get; set; }

        [DataMember]
        public string listname { get; set; }

        [DataMember]
        public string pTypeName { get; set; }

        [DataMember]
        public int patternId { get; set; }

        [DataMember]
        public string patternValue { get; set; }

        [DataMember]
        public int? tagCount { get; set; }

        [DataMember]
        public string tagName { get; set; }
    }
}
