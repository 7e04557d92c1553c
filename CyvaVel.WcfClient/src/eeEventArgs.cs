/*
 * Carries a string and a page-event DTO to event handlers. Both are set once in the constructor
 * and are exposed only through read-only properties.
 */
using System;
using CyvaVel.WcfCommon.DTO;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// 为了将与用户界面特定操作关联的
    /// 自定义数据传递到此事件的处理程序，
    /// 须创建从 EventArgs 派生的类。
    /// </summary>
    public class EeEventArgs : EventArgs
    {
        private string m_Data;
        private CooPageEventDTO cpEvent;
        public EeEventArgs(string _myData, CooPageEventDTO _cp)
        {
            m_Data = _myData;
            cpEvent = _cp;
        }
        public string Data
        {
            get { return m_Data; }
        }
        public CooPageEventDTO CpEvent
        {
            get { return cpEvent; }
        }
    }
}
