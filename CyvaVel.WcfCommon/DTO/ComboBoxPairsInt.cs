using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class ComboBoxPairsInt
    {
        public ComboBoxPairsInt()
        {
        }

        public ComboBoxPairsInt(string key, int value)
        {
            _Key = key;
            _Value = value;
        }

        [DataMember]
        public string _Key { get; set; }

        [DataMember]
        public int _Value { get; set; }
    }
}
