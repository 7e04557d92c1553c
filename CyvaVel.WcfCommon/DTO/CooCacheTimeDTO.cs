using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class CooCacheTimeDTO
    {
        [DataMember]
        public string cacheName { get; set; }

        [DataMember]
        public DateTime? cacheTime { get; set; }
    }
}
