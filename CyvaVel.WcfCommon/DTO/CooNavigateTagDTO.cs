using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class CooNavigateTagDTO
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string MetaData { get; set; }

        [DataMember]
        public Guid? UserId { get; set; }

        [DataMember]
        public int categoryId { get; set; }

        [DataMember]
        public bool disabled { get; set; }

        [DataMember]
        public string navigateName { get; set; }

        [DataMember]
        public int pageId { get; set; }

        [DataMember]
        public int? times { get; set; }

        [DataMember]
        public int vorder { get; set; }
    }
}
