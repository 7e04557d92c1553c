/*
 * Wraps an inner WCF message encoder and adds optional encryption and compression on top of its
 * byte output, controlled by the ContentEncryption and ContentCompression settings inherited from
 * CommonMessageEncoder. When writing, the inner encoder serializes first, then the bytes are
 * encrypted, then compressed. When reading, these steps run in reverse order before the inner
 * encoder parses the bytes.
 */
using System;
using System.Text;
using System.ServiceModel.Channels;
using CyvaVel.WcfCommon;
using System.ServiceModel;
using System.Security.Cryptography;

namespace CyvaVel.WcfClient
{
    public class ClientMessageEncoder : CommonMessageEncoder
    {
        public ClientMessageEncoder(MessageEncoder messageEncoder) : base(messageEncoder) { }

        public override ArraySegment<byte> WriteMessage(Message message, int maxMessageSize, BufferManager bufferManager, int messageOffset)
        {
            ArraySegment<byte> buffer = innerEncoder.WriteMessage(message, maxMessageSize, bufferManager, messageOffset);
            // Element mode passes the cryptographer the tag "s:Envelope" and Body mode passes the
            // string "Body". None, or any other value, leaves the serialized bytes untouched.
            switch (ContentEncryption)
            {
                case ContentEncryptionType.Element:
                    buffer = ClientCryptographer.EncryptBuffer(buffer, bufferManager, messageOffset, "s:Envelope");
                    break;
                case ContentEncryptionType.Body:
                    buffer = ClientCryptographer.EncryptBuffer(buffer, bufferManager, messageOffset, ContentEncryptionType.Body.ToString());
                    break;
            }
            if (ContentCompression != ContentCompressionType.None)
            {
                buffer = CommonMessageEncoder.CompressBuffer(buffer, bufferManager, messageOffset);
            }
            return buffer;
        }

        public override Message ReadMessage(ArraySegment<byte> buffer, BufferManager bufferManager, string contentType)
        {
            if (ContentCompression != ContentCompressionType.None)
            {
                buffer = CommonMessageEncoder.DecompressBuffer(buffer, bufferManager);
            }
            // Decryption does not tell Element and Body mode apart; any setting other than None
            // takes the same path.
            if (ContentEncryption != ContentEncryptionType.None)
            {
                buffer = ClientCryptographer.DecryptBuffer(buffer, bufferManager);
            }
            Message message = innerEncoder.ReadMessage(buffer, bufferManager);
            // Marks this wrapper, not the inner encoder, as the encoder of the returned message.
            message.Properties.Encoder = this;
            return message;
        }
    }
}
