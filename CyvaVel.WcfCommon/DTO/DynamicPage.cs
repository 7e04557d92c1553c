using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class DynamicPage
    {
        [DataMember]
        public string StatisticsSTR { get; set; }

        [DataMember]
        public int itemCount { get; set; }

        [DataMember]
        public List<string> listItems { get; set; }
    }
}
