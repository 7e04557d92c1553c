/*
 * Carries a string and a CooItemPatternDTO as event data, both set once by the constructor and
 * exposed only through read-only getters.
 */
using System;
using CyvaVel.WcfCommon.DTO;
namespace CyvaVel.WcfClient
{
    public class ContentEventArgs : EventArgs
    {
        private string m_Data;
        private CooItemPatternDTO cpat;
        /// <summary>
        /// Stores both arguments as given, null included.
        /// </summary>
        public ContentEventArgs(string _myData, CooItemPatternDTO _cp)
        {
            this.m_Data = _myData;
            this.cpat = _cp;
        }
        public string Data
        {
            get {return m_Data;}
        }

        public CyvaVel.WcfCommon.DTO.CooItemPatternDTO Cpat {
            get { return cpat; }
        }
    }
}
