using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class CompanyDTO
    {
        [DataMember]
        public string cname { get; set; }

        [DataMember]
        public Guid? sadmin { get; set; }

        [DataMember]
        public double? totalSize { get; set; }
    }
}
