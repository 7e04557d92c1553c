using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class CooTagAuthListDTO
    {
        [DataMember]
        public int tagAuthId { get; set; }
    }
}
