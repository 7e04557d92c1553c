using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class CyvaVelFlowDTO
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int categoryId { get; set; }

        [DataMember]
        public Guid? roleId { get; set; }

        [DataMember]
        public int? tagId1 { get; set; }

        [DataMember]
        public int? tagId2 { get; set; }
    }
}
