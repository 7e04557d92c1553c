using System;
using System.IO;
using System.ServiceModel;

namespace CyvaVel.WcfCommon.DTO
{
    /// <summary>
    /// Streamed upload of an item's attachment: the stream is the whole body, the rest travels in headers.
    /// </summary>
    [MessageContract]
    public class FileUploadMessage
    {
        [MessageHeader(MustUnderstand = true)]
        public string VirtualPath { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public int cateId { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public int itemId { get; set; }

        [MessageBodyMember(Order = 1)]
        public Stream DataStream { get; set; }
    }
}
