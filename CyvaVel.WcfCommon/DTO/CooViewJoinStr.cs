using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class CooViewJoinStr
    {
        [DataMember]
        public string categoryName { get; set; }

        [DataMember]
        public string joinCategoryName { get; set; }

        [DataMember]
        public string joinEname { get; set; }
    }
}
