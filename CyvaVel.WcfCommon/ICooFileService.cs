using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using CyvaVel.WcfCommon.DTO;

namespace CyvaVel.WcfCommon
{
    /// <summary>
    /// Attachments and template files; uploads are streamed.
    /// </summary>
    [ServiceContract]
    public interface ICooFileService
    {
        [OperationContract]
        void DeleteFileByID(int fileId, int cateId);

        [OperationContract]
        Stream GetFile(string filePath);

        [OperationContract]
        Stream GetTemplateFile(string fileName);

        [OperationContract]
        FileUploadMessageReturn PutFile(FileUploadMessage request);

        [OperationContract]
        void PutTemplateFile(FileUploadTemplateMessage request);

        [OperationContract]
        void updateTemplateCacheTime();
    }
}
