using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class DepartmentDTO
    {
        [DataMember]
        public int ID { get; set; }

        [DataMember]
        public string departmentDesc { get; set; }

        [DataMember]
        public string departmentName { get; set; }

        [DataMember]
        public Guid? leader { get; set; }

        [DataMember]
        public int? parentId { get; set; }
    }
}
