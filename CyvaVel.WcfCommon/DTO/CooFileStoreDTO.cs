using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class CooFileStoreDTO
    {
        [DataMember]
        public int ID { get; set; }
    }
}
