/*
 * Gives WCF a ClientMessageEncoder built around another factory's encoder, and reports the message
 * version that this wrapper encoder gives.
 */
using System;
using System.Text;
using System.ServiceModel.Channels;
using CyvaVel.WcfCommon;

namespace CyvaVel.WcfClient
{
    public class ClientMessageEncoderFactory : MessageEncoderFactory
    {
        private MessageEncoder encoder;

        public ClientMessageEncoderFactory(MessageEncoderFactory messageEncoderFactory)
        {
            // A null inner factory throws ArgumentNullException before any encoder is built.
            if (messageEncoderFactory == null)
            {
                throw new ArgumentNullException("messageEncoderFactory", "A valid message encoder factory must be passed to the GZipEncoder");
            }

            // The encoder is created once here, and every read of Encoder returns this same
            // instance.
            encoder = new ClientMessageEncoder(messageEncoderFactory.Encoder);
        }

        public override MessageEncoder Encoder
        {
            get { return encoder; }
        }

        public override MessageVersion MessageVersion
        {
            get { return encoder.MessageVersion; }
        }
    }
}
