using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class CooPageExportDTO
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string UIname { get; set; }

        [DataMember]
        public int? categoryId { get; set; }

        [DataMember]
        public string categoryName { get; set; }

        [DataMember]
        public bool? isEditable { get; set; }

        [DataMember]
        public string pageName { get; set; }

        [DataMember]
        public int? pageOrder { get; set; }

        [DataMember]
        public string pageProperty { get; set; }

        [DataMember]
        public int? pageType { get; set; }

        [DataMember]
        public int? parentId { get; set; }

        [DataMember]
        public string parentPageName { get; set; }
    }
}
