using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class CooItemPatternDTO
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public int? categoryId { get; set; }

        [DataMember]
        public int? companyId { get; set; }

        [DataMember]
        public bool? disabled { get; set; }

        [DataMember]
        public string eName { get; set; }

        [DataMember]
        public int? isSortStatistic { get; set; }

        [DataMember]
        public bool? isUnique { get; set; }

        [DataMember]
        public string pName { get; set; }

        [DataMember]
        public int? pOrder { get; set; }

        [DataMember]
        public int? pTypeId { get; set; }

        [DataMember]
        public string pTypeName { get; set; }

        [DataMember]
        public bool? required { get; set; }

        [DataMember]
        public string validator { get; set; }
    }
}
