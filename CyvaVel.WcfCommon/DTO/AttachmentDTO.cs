using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class AttachmentDTO
    {
        [DataMember]
        public int? ContentSize { get; set; }

        [DataMember]
        public string Ext { get; set; }

        [DataMember]
        public string FilePath { get; set; }

        [DataMember]
        public string Filename { get; set; }

        [DataMember]
        public int ID { get; set; }
    }
}
