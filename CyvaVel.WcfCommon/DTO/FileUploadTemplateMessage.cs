using System;
using System.IO;
using System.ServiceModel;

namespace CyvaVel.WcfCommon.DTO
{
    /// <summary>
    /// Streamed upload of a template file: the stream is the whole body, the rest travels in headers.
    /// </summary>
    [MessageContract]
    public class FileUploadTemplateMessage
    {
        [MessageHeader(MustUnderstand = true)]
        public int ID { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public string VirtualPath { get; set; }

        [MessageHeader(MustUnderstand = true)]
        public string checkSum { get; set; }

        [MessageBodyMember(Order = 1)]
        public Stream DataStream { get; set; }
    }
}
