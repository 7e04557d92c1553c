using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class CooMessageRWListDTO
    {
        [DataMember]
        public int feedbackCount { get; set; }

        [DataMember]
        public int itemCount { get; set; }

        [DataMember]
        public List<CooMessageRWDTO> listItems { get; set; }

        [DataMember]
        public int unreadCount { get; set; }
    }
}
