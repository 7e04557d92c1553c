/*
 * Event arguments that carry an arbitrary data object, one CooItemPatternDTO and a list of them.
 * All three are set once in the constructor and exposed read-only.
 */
using System;
using CyvaVel.WcfCommon.DTO;
using System.Collections.Generic;

namespace CyvaVel.WcfClient
{
    public class SelectEventArgs : EventArgs
    {
        private Object m_Data;
        private CooItemPatternDTO cp;
        private List<CooItemPatternDTO> m_pats;

        /// <summary>
        /// The references are stored as given, so later changes the sender makes to the list are
        /// visible through Pats.
        /// </summary>
        public SelectEventArgs(Object _myData, CooItemPatternDTO _cp, List<CooItemPatternDTO> argsPats)
        {
            m_Data = _myData;
            cp = _cp;
            m_pats = argsPats;
        }

        public Object Data
        {
            get
            {
                return m_Data;
            }
        }

        public CooItemPatternDTO Cp
        {
            get { return cp; }
        }

        public List<CooItemPatternDTO> Pats {
            get
            {
                return m_pats;
            }
        }
    }
}
