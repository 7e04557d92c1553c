using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class CooTagNormalListDTO
    {
        [DataMember]
        public string tagName { get; set; }
    }
}
