using System;
using System.ServiceModel.Channels;
using System.Text;
using CyvaVel.WcfClient;
using CyvaVel.WcfCommon;
using Xunit;

namespace BriviRix.Tests
{
    public class EncoderTests
    {
        /// <summary>
        /// The encoder the client's binding element builds writes a message that the plain body no
        /// longer shows in, and reads it back whole.
        /// </summary>
        [Theory]
        [InlineData(ContentCompressionType.GZip, ContentEncryptionType.None)]
        [InlineData(ContentCompressionType.None, ContentEncryptionType.Body)]
        public void Client_encoder_reads_back_what_it_wrote_compressed_or_encrypted(ContentCompressionType compression,
            ContentEncryptionType encryption)
        {
            var element = new ClientMessageEncodingBindingElement { ContentCompression = compression, ContentEncryption = encryption };
            MessageEncoder encoder = ((ClientMessageEncodingBindingElement)element.Clone()).CreateMessageEncoderFactory().Encoder;
            BufferManager bufferManager = BufferManager.CreateBufferManager(0, int.MaxValue);
            const string body = "清单 item 42 of category 7";

            Message sent = Message.CreateMessage(encoder.MessageVersion, "urn:test/ListCooItem", body);
            ArraySegment<byte> wire = encoder.WriteMessage(sent, int.MaxValue, bufferManager, 0);

            Assert.DoesNotContain(body, Encoding.UTF8.GetString(wire.Array, wire.Offset, wire.Count));
            Message received = encoder.ReadMessage(wire, bufferManager, encoder.ContentType);
            Assert.Equal("urn:test/ListCooItem", received.Headers.Action);
            Assert.Equal(body, received.GetBody<string>());
        }
    }
}
