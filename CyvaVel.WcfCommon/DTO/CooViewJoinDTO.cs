using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class CooViewJoinDTO
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int? categoryId { get; set; }

        [DataMember]
        public int? joinCategoryId { get; set; }

        [DataMember]
        public int? joinPatternId { get; set; }

        [DataMember]
        public int nRelation { get; set; }
    }
}
