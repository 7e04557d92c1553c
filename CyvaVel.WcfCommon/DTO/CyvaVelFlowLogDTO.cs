using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class CyvaVelFlowLogDTO
    {
        [DataMember]
        public DateTime? logTime { get; set; }

        [DataMember]
        public Guid? logUser { get; set; }

        [DataMember]
        public int? tagId1 { get; set; }
    }
}
