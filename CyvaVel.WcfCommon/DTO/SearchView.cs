using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class SearchView
    {
        [DataMember]
        public string categoryName { get; set; }

        [DataMember]
        public string eName { get; set; }

        [DataMember]
        public int findex { get; set; }

        [DataMember]
        public int operation { get; set; }

        [DataMember]
        public int orderBy { get; set; }

        [DataMember]
        public string val { get; set; }
    }
}
