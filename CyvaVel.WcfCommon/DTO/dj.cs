using System;

namespace CyvaVel.WcfCommon.DTO
{
    /// <summary>
    /// A named pair for combo boxes, which bind the names as DisplayMemberPath="categoryName" and the value path "ID".
    /// </summary>
    public class dj<T1, T2>
    {
        public dj(T1 categoryName, T2 ID)
        {
            this.categoryName = categoryName;
            this.ID = ID;
        }

        public T1 categoryName { get; set; }

        public T2 ID { get; set; }
    }
}
