using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class GroupCondition
    {
        [DataMember]
        public int Format { get; set; }

        [DataMember]
        public int findex { get; set; }

        [DataMember]
        public int pTypeId { get; set; }

        [DataMember]
        public int patternId { get; set; }
    }
}
