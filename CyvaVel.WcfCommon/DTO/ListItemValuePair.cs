using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class ListItemValuePair
    {
        [DataMember]
        public int categoryId { get; set; }

        [DataMember]
        public int itemId { get; set; }

        [DataMember]
        public List<ItemValuePair> list { get; set; }

        [DataMember]
        public List<ListItemValuePair> relatedList { get; set; }
    }
}
