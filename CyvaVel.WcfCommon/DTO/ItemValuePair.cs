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
    public class ItemValuePair
    {
        [DataMember]
        public int patternId { get; set; }

        [DataMember]
        public int ptyeId { get; set; }

        [DataMember]
        public object value { get; set; }
    }
}
