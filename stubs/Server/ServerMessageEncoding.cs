// Part of the business-server stand-in (see Program.cs): not the real server.
using System;
using System.ServiceModel.Channels;
using System.Xml;
using CyvaVel.WcfCommon;

namespace CyvaVel.Server
{
    /// <summary>
    /// The server side of the project's message encoder (the client has ClientMessageEncodingBindingElement):
    /// the same compression and encryption settings must be on both ends.
    /// </summary>
    public class ServerMessageEncodingBindingElement : CommonMessageEncodingBindingElement
    {
        public ServerMessageEncodingBindingElement()
        {
            ((TextMessageEncodingBindingElement)innerBindingElement).ReaderQuotas = XmlDictionaryReaderQuotas.Max;
        }

        public ServerMessageEncodingBindingElement(MessageEncodingBindingElement messageEncoderBindingElement)
            : base(messageEncoderBindingElement)
        {
        }

        public override MessageEncoderFactory CreateMessageEncoderFactory()
        {
            return new ServerMessageEncoderFactory(new ServerMessageEncoder(innerBindingElement.CreateMessageEncoderFactory().Encoder) { ContentCompression = ContentCompression, ContentEncryption = ContentEncryption });
        }

        public override BindingElement Clone()
        {
            return new ServerMessageEncodingBindingElement(innerBindingElement) { ContentCompression = ContentCompression, ContentEncryption = ContentEncryption, ContentEncoding = ContentEncoding };
        }
    }

    public class ServerMessageEncoderFactory : MessageEncoderFactory
    {
        private readonly MessageEncoder encoder;

        public ServerMessageEncoderFactory(MessageEncoder encoder)
        {
            this.encoder = encoder;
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

    /// <summary>
    /// Encrypts then compresses on write, and undoes both in reverse order on read, as ClientMessageEncoder does.
    /// </summary>
    public class ServerMessageEncoder : CommonMessageEncoder
    {
        public ServerMessageEncoder(MessageEncoder messageEncoder) : base(messageEncoder) { }

        public override ArraySegment<byte> WriteMessage(Message message, int maxMessageSize, BufferManager bufferManager, int messageOffset)
        {
            ArraySegment<byte> buffer = innerEncoder.WriteMessage(message, maxMessageSize, bufferManager, messageOffset);
            if (ContentEncryption == ContentEncryptionType.Element)
            {
                buffer = ClientCryptographer.EncryptBuffer(buffer, bufferManager, messageOffset, "s:Envelope");
            }
            else if (ContentEncryption == ContentEncryptionType.Body)
            {
                buffer = ClientCryptographer.EncryptBuffer(buffer, bufferManager, messageOffset, ContentEncryptionType.Body.ToString());
            }
            if (ContentCompression != ContentCompressionType.None)
            {
                buffer = CompressBuffer(buffer, bufferManager, messageOffset);
            }
            return buffer;
        }

        public override Message ReadMessage(ArraySegment<byte> buffer, BufferManager bufferManager, string contentType)
        {
            if (ContentCompression != ContentCompressionType.None)
            {
                buffer = DecompressBuffer(buffer, bufferManager);
            }
            if (ContentEncryption != ContentEncryptionType.None)
            {
                buffer = ClientCryptographer.DecryptBuffer(buffer, bufferManager);
            }
            Message message = innerEncoder.ReadMessage(buffer, bufferManager);
            message.Properties.Encoder = this;
            return message;
        }
    }
}
