using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class CooViewListDTO
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int categoryId { get; set; }

        [DataMember]
        public int? pageId { get; set; }

        [DataMember]
        public string panelName { get; set; }

        [DataMember]
        public string panelProperty { get; set; }

        [DataMember]
        public int? vorder { get; set; }
    }
}
