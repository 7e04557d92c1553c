using System;
using System.Configuration;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;

namespace CyvaVel.WcfCommon
{
    /// <summary>
    /// Configuration element of the encoder; the derived element names the binding element it creates.
    /// &lt;clientMessageEncoding contentCompression="GZip" contentEncryption="Body" contentEncoding="utf-8" /&gt;
    /// </summary>
    public abstract class CommonMessageEncodingElement : BindingElementExtensionElement
    {
        [ConfigurationProperty("contentCompression", DefaultValue = ContentCompressionType.None)]
        public ContentCompressionType ContentCompression
        {
            get { return (ContentCompressionType)base["contentCompression"]; }
            set { base["contentCompression"] = value; }
        }

        [ConfigurationProperty("contentEncryption", DefaultValue = ContentEncryptionType.None)]
        public ContentEncryptionType ContentEncryption
        {
            get { return (ContentEncryptionType)base["contentEncryption"]; }
            set { base["contentEncryption"] = value; }
        }

        [ConfigurationProperty("contentEncoding", DefaultValue = "utf-8")]
        public string ContentEncoding
        {
            get { return (string)base["contentEncoding"]; }
            set { base["contentEncoding"] = value; }
        }

        public override void ApplyConfiguration(BindingElement bindingElement)
        {
            base.ApplyConfiguration(bindingElement);
            var element = (CommonMessageEncodingBindingElement)bindingElement;
            element.ContentCompression = ContentCompression;
            element.ContentEncryption = ContentEncryption;
            element.ContentEncoding = ContentEncoding;
        }
    }
}
