using System;
using System.Collections.Generic;
using CyvaVel.WcfCommon.DTO;

namespace CyvaVel.WcfClient
{
    //event-args
    public class LWNEventArgs : EventArgs
    {
        private List<object> m_Data;
        private CooViewJoinDTO cj;
        private List<CooItemPatternDTO> m_pats;
        private string slct;

        public LWNEventArgs(List<object> _myData, CooViewJoinDTO _cj, List<CooItemPatternDTO> argsPats, string s)
        {
            this.m_Data = _myData;
            this.cj = _cj;
            this.m_pats = argsPats;
            this.slct = s;
        }

        public List<object> Data
        {
            get { return this.m_Data; }
        }

        public CooViewJoinDTO CJ
        {
            get { return this.cj; }
        }

        public List<CooItemPatternDTO> Pats
        {
            get { return this.m_pats; }
        }

        public string Slct
        {
            get { return this.slct; }
        }
    }
}
