using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class CooCategoryAuthDTO
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int? categoryId { get; set; }

        [DataMember]
        public Guid? roleId { get; set; }
    }
}
