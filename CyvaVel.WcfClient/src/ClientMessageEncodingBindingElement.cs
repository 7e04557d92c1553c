/*
 * Client-side binding element that builds encoder factories from an inner binding element and
 * carries the compression, encryption and encoding settings across.
 */
using System.Text;
using System.ServiceModel.Channels;
using System.ServiceModel.Configuration;
using CyvaVel.WcfCommon;

namespace CyvaVel.WcfClient
{
    public class ClientMessageEncodingBindingElement : CommonMessageEncodingBindingElement
    {
        public ClientMessageEncodingBindingElement()
        {
        }

        public ClientMessageEncodingBindingElement(MessageEncodingBindingElement messageEncoderBindingElement)
            : base(messageEncoderBindingElement)
        {
        }

        public override MessageEncoderFactory CreateMessageEncoderFactory()
        {
            var _factory = new ClientMessageEncoderFactory(innerBindingElement.CreateMessageEncoderFactory());
            var _encoder = _factory.Encoder as ClientMessageEncoder;
            // The settings are copied onto the encoder only at this point, so later changes to
            // this element reach only factories created afterwards.
            _encoder.ContentCompression = ContentCompression;
            _encoder.ContentEncryption = ContentEncryption;
            return _factory;
        }

        public override BindingElement Clone()
        {
            // Clone also copies ContentEncoding and passes the same inner element to the new
            // instance.
            return new ClientMessageEncodingBindingElement(innerBindingElement) { ContentCompression = ContentCompression, ContentEncryption = ContentEncryption, ContentEncoding = ContentEncoding };
        }
    }

}
