// Part of the business-server stand-in (see Program.cs): not the real server.
using System;
using System.ServiceModel.Channels;
using System.Xml;
using CyvaVel.WcfCommon;

namespace CyvaVel.Server
{
    /// <summary>
    /// The server side of the project's message encoder (the client has ClientMessageEncodingBindingElement):
    /// the same compression setting must be on both ends. The stand-in is configured without encryption.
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
            var encoder = new ServerMessageEncoder(innerBindingElement.CreateMessageEncoderFactory().Encoder);
            encoder.ContentCompression = ContentCompression;
            return new ServerMessageEncoderFactory(encoder);
        }

        public override BindingElement Clone()
        {
            return new ServerMessageEncodingBindingElement(innerBindingElement)
            {
                ContentCompression = ContentCompression,
                ContentEncoding = ContentEncoding
            };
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
    /// Compresses on write and decompresses on read, as ClientMessageEncoder does.
    /// </summary>
    public class ServerMessageEncoder : CommonMessageEncoder
    {
        public ServerMessageEncoder(MessageEncoder messageEncoder) : base(messageEncoder) { }

        public override ArraySegment<byte> WriteMessage(Message message, int maxMessageSize, BufferManager bufferManager, int messageOffset)
        {
            ArraySegment<byte> buffer = innerEncoder.WriteMessage(message, maxMessageSize, bufferManager, messageOffset);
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
            Message message = innerEncoder.ReadMessage(buffer, bufferManager);
            message.Properties.Encoder = this;
            return message;
        }
    }
}
