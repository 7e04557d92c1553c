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
    public class LogSearchCondition
    {
        [DataMember]
        public string pname { get; set; }

        [DataMember]
        public object val1 { get; set; }

        [DataMember]
        public object val2 { get; set; }
    }
}
