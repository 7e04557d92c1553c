using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class CooMessageViewDTO
    {
        [DataMember]
        public int? BoolNeedFeedBack { get; set; }

        [DataMember]
        public bool? BooleanPropertyOnObjectBoundToRow { get; set; }

        [DataMember]
        public string FileBack { get; set; }

        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string categoryName { get; set; }

        [DataMember]
        public DateTime? createTime { get; set; }

        [DataMember]
        public string creator { get; set; }

        [DataMember]
        public int? itemId { get; set; }

        [DataMember]
        public string mContent { get; set; }

        [DataMember]
        public int? mCount { get; set; }

        [DataMember]
        public string replyUser { get; set; }

        [DataMember]
        public string tag { get; set; }

        [DataMember]
        public DateTime? updateTime { get; set; }
    }
}
