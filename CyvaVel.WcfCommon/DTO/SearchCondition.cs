using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    [KnownType(typeof(CooItemJoinMultiDTO))]
    [KnownType(typeof(CooTagNormalDTO))]
    [KnownType(typeof(CooItemJoinDTO))]
    public class SearchCondition
    {
        [DataMember]
        public int findex { get; set; }

        [DataMember]
        public int operation { get; set; }

        [DataMember]
        public int? orderBy { get; set; }

        [DataMember]
        public int pTypeId { get; set; }

        [DataMember]
        public int patternId { get; set; }

        [DataMember]
        public object val1 { get; set; }

        [DataMember]
        public object val2 { get; set; }
    }
}
