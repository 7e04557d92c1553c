using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class CooAppDTO
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string eName { get; set; }

        [DataMember]
        public string pName { get; set; }

        [DataMember]
        public bool? status { get; set; }
    }
}
