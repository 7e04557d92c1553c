using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class CooItemLogDTO
    {
        [DataMember]
        public DateTime? LogTime { get; set; }

        [DataMember]
        public string Logtxt { get; set; }

        [DataMember]
        public int? Logpattern { get; set; }

        [DataMember]
        public Guid? Loguser { get; set; }
    }
}
