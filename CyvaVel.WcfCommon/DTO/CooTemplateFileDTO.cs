using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class CooTemplateFileDTO
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string checkSum { get; set; }

        [DataMember]
        public string filename { get; set; }
    }
}
