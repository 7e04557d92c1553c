using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class CooTagAuthDTO
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int categoryId { get; set; }

        [DataMember]
        public string tagCount { get; set; }

        [DataMember]
        public int? tagGroupId { get; set; }

        [DataMember]
        public string tagName { get; set; }

        [DataMember]
        public string tagNote { get; set; }
    }
}
