using System;

namespace CyvaVel.WcfCommon.DTO
{
    /// <summary>
    /// A named pair for combo boxes, which bind the names as DisplayMemberPath="statusName" and the value path "ID".
    /// </summary>
    public class ValuePair<T1, T2>
    {
        public ValuePair(T1 statusName, T2 ID)
        {
            this.statusName = statusName;
            this.ID = ID;
        }

        public T1 statusName { get; set; }

        public T2 ID { get; set; }
    }
}
