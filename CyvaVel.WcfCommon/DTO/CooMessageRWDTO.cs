using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class CooMessageRWDTO
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int? categoryId { get; set; }

        [DataMember]
        public DateTime? createTime { get; set; }

        [DataMember]
        public Guid? creator { get; set; }

        [DataMember]
        public int? itemId { get; set; }

        [DataMember]
        public string mContent { get; set; }

        [DataMember]
        public short? needFeedBack { get; set; }

        [DataMember]
        public int parentId { get; set; }

        [DataMember]
        public int? mCount { get; set; }

        [DataMember]
        public int? status { get; set; }

        [DataMember]
        public Guid? replyUser { get; set; }

        [DataMember]
        public DateTime? updateTime { get; set; }

        [DataMember]
        public List<CooTagAuthListDTO> tagAuthList { get; set; }

        [DataMember]
        public bool? isRead { get; set; }
    }
}
