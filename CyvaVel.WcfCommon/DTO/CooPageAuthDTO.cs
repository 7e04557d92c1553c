using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class CooPageAuthDTO
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int categoryId { get; set; }

        [DataMember]
        public int? companyId { get; set; }

        [DataMember]
        public bool? isEditable { get; set; }

        [DataMember]
        public bool? isReadable { get; set; }

        [DataMember]
        public int? pageId { get; set; }

        [DataMember]
        public Guid? roleId { get; set; }

        [DataMember]
        public int? userPatternId { get; set; }
    }
}
