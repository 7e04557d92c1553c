using System;
using System.ServiceModel;

namespace CyvaVel.WcfCommon.DTO
{
    /// <summary>
    /// Reply of PutFile: the attachment record stored for the uploaded file.
    /// </summary>
    [MessageContract]
    public class FileUploadMessageReturn
    {
        [MessageBodyMember(Order = 1)]
        public AttachmentDTO attach { get; set; }
    }
}
