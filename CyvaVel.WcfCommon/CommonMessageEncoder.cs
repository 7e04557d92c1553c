using System;
using System.IO;
using System.IO.Compression;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace CyvaVel.WcfCommon
{
    /// <summary>
    /// Wraps the inner encoder (text, binary or MTOM); the derived encoder decides in its buffered
    /// WriteMessage/ReadMessage where compression and encryption go. The stream overloads are
    /// handed on to the buffered ones, so a streamed transfer carries the same bytes.
    /// </summary>
    public abstract class CommonMessageEncoder : MessageEncoder
    {
        protected MessageEncoder innerEncoder;

        protected CommonMessageEncoder(MessageEncoder messageEncoder)
        {
            if (messageEncoder == null)
            {
                throw new ArgumentNullException("messageEncoder", "A valid message encoder must be passed to the CommonMessageEncoder");
            }
            innerEncoder = new ExactBufferEncoder(messageEncoder);
        }

        public ContentCompressionType ContentCompression { get; set; }

        public ContentEncryptionType ContentEncryption { get; set; }

        public override string ContentType
        {
            get { return innerEncoder.ContentType; }
        }

        public override string MediaType
        {
            get { return innerEncoder.MediaType; }
        }

        public override MessageVersion MessageVersion
        {
            get { return innerEncoder.MessageVersion; }
        }

        public override bool IsContentTypeSupported(string contentType)
        {
            return innerEncoder.IsContentTypeSupported(contentType);
        }

        public override T GetProperty<T>()
        {
            return innerEncoder.GetProperty<T>();
        }

        public override Message ReadMessage(Stream stream, int maxSizeOfHeaders, string contentType)
        {
            var bufferManager = BufferManager.CreateBufferManager(0, int.MaxValue);
            var memoryStream = new MemoryStream();
            stream.CopyTo(memoryStream);
            stream.Close();
            int count = (int)memoryStream.Length;
            byte[] bytes = bufferManager.TakeBuffer(count);
            Array.Copy(memoryStream.GetBuffer(), 0, bytes, 0, count);
            return ReadMessage(new ArraySegment<byte>(bytes, 0, count), bufferManager, contentType);
        }

        public override void WriteMessage(Message message, Stream stream)
        {
            var bufferManager = BufferManager.CreateBufferManager(0, int.MaxValue);
            ArraySegment<byte> buffer = WriteMessage(message, int.MaxValue, bufferManager, 0);
            stream.Write(buffer.Array, buffer.Offset, buffer.Count);
            stream.Flush();
            bufferManager.ReturnBuffer(buffer.Array);
        }

        /// <summary>
        /// GZip-compresses the segment into a buffer from bufferManager, leaving messageOffset free
        /// bytes in front; the input buffer goes back to the manager.
        /// </summary>
        public static ArraySegment<byte> CompressBuffer(ArraySegment<byte> buffer, BufferManager bufferManager, int messageOffset)
        {
            var memoryStream = new MemoryStream();
            using (var gzStream = new GZipStream(memoryStream, CompressionMode.Compress, true))
            {
                gzStream.Write(buffer.Array, buffer.Offset, buffer.Count);
            }
            byte[] compressedBytes = memoryStream.ToArray();
            byte[] bufferedBytes = bufferManager.TakeBuffer(messageOffset + compressedBytes.Length);
            Array.Copy(buffer.Array, 0, bufferedBytes, 0, messageOffset);
            Array.Copy(compressedBytes, 0, bufferedBytes, messageOffset, compressedBytes.Length);
            bufferManager.ReturnBuffer(buffer.Array);
            return new ArraySegment<byte>(bufferedBytes, messageOffset, compressedBytes.Length);
        }

        /// <summary>
        /// Undoes CompressBuffer; the result keeps the input's offset.
        /// </summary>
        public static ArraySegment<byte> DecompressBuffer(ArraySegment<byte> buffer, BufferManager bufferManager)
        {
            var decompressed = new MemoryStream();
            using (var gzStream = new GZipStream(new MemoryStream(buffer.Array, buffer.Offset, buffer.Count), CompressionMode.Decompress))
            {
                gzStream.CopyTo(decompressed);
            }
            int count = (int)decompressed.Length;
            byte[] bufferedBytes = bufferManager.TakeBuffer(buffer.Offset + count);
            Array.Copy(buffer.Array, 0, bufferedBytes, 0, buffer.Offset);
            Array.Copy(decompressed.GetBuffer(), 0, bufferedBytes, buffer.Offset, count);
            bufferManager.ReturnBuffer(buffer.Array);
            return new ArraySegment<byte>(bufferedBytes, buffer.Offset, count);
        }

        /// <summary>
        /// Hands everything to the wrapped encoder, but writes a buffered message through its stream
        /// overload: Mono's text encoder returns the whole maxMessageSize buffer as the message,
        /// which compression and encryption would then carry along.
        /// </summary>
        private class ExactBufferEncoder : MessageEncoder
        {
            private readonly MessageEncoder encoder;

            public ExactBufferEncoder(MessageEncoder encoder)
            {
                this.encoder = encoder;
            }

            public override string ContentType
            {
                get { return encoder.ContentType; }
            }

            public override string MediaType
            {
                get { return encoder.MediaType; }
            }

            public override MessageVersion MessageVersion
            {
                get { return encoder.MessageVersion; }
            }

            public override bool IsContentTypeSupported(string contentType)
            {
                return encoder.IsContentTypeSupported(contentType);
            }

            public override T GetProperty<T>()
            {
                return encoder.GetProperty<T>();
            }

            public override Message ReadMessage(ArraySegment<byte> buffer, BufferManager bufferManager, string contentType)
            {
                return encoder.ReadMessage(buffer, bufferManager, contentType);
            }

            public override Message ReadMessage(Stream stream, int maxSizeOfHeaders, string contentType)
            {
                return encoder.ReadMessage(stream, maxSizeOfHeaders, contentType);
            }

            public override void WriteMessage(Message message, Stream stream)
            {
                encoder.WriteMessage(message, stream);
            }

            public override ArraySegment<byte> WriteMessage(Message message, int maxMessageSize, BufferManager bufferManager, int messageOffset)
            {
                var memoryStream = new MemoryStream();
                encoder.WriteMessage(message, memoryStream);
                int count = (int)memoryStream.Length;
                if (count > maxMessageSize)
                {
                    throw new QuotaExceededException("The message is larger than maxMessageSize (" + maxMessageSize + ").");
                }
                byte[] bytes = bufferManager.TakeBuffer(messageOffset + count);
                Array.Copy(memoryStream.GetBuffer(), 0, bytes, messageOffset, count);
                return new ArraySegment<byte>(bytes, messageOffset, count);
            }
        }
    }
}
