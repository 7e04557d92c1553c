using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class CooItemAuthView
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public Guid RoleId { get; set; }

        [DataMember]
        public string authStr { get; set; }

        [DataMember]
        public int categoryId { get; set; }

        [DataMember]
        public int? companyId { get; set; }

        [DataMember]
        public bool? isEditable { get; set; }

        [DataMember]
        public bool? isReadable { get; set; }
    }
}
