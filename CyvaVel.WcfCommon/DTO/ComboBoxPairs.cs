using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CyvaVel.WcfCommon.DTO
{
    [Serializable]
    [DataContract]
    public class ComboBoxPairs
    {
        public ComboBoxPairs()
        {
        }

        public ComboBoxPairs(string key, string value)
        {
            _Key = key;
            _Value = value;
        }

        [DataMember]
        public string _Key { get; set; }

        [DataMember]
        public string _Value { get; set; }
    }
}
