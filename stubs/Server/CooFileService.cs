// Part of the business-server stand-in (see Program.cs): not the real server.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using CyvaVel.WcfCommon;
using CyvaVel.WcfCommon.DTO;

namespace CyvaVel.Server
{
    /// <summary>
    /// Attachments and templates kept in the folder "files" beside the program; an attachment's FilePath
    /// is its path under that folder ("upload/..."), a template's its VirtualPath under "template".
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class CooFileService : ICooFileService
    {
        private static readonly string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "files");

        public FileUploadMessageReturn PutFile(FileUploadMessage request)
        {
            string name = Path.GetFileName(request.VirtualPath.Replace('\\', '/'));
            var attach = new AttachmentDTO
            {
                Filename = name,
                Ext = Path.GetExtension(name),
                FilePath = "upload/" + Guid.NewGuid().ToString("N") + Path.GetExtension(name)
            };
            attach.ContentSize = (int)Save(attach.FilePath, request.DataStream);
            Store.Bulk("File", new List<AttachmentDTO> { attach }, null, null);
            return new FileUploadMessageReturn { attach = attach };
        }

        public Stream GetFile(string filePath)
        {
            return File.OpenRead(FullPath(filePath));
        }

        public void DeleteFileByID(int fileId, int cateId)
        {
            AttachmentDTO attach = Store.List<AttachmentDTO>("File").FirstOrDefault(x => x.ID == fileId);
            if (attach != null)
            {
                File.Delete(FullPath(attach.FilePath));
                Store.Bulk<AttachmentDTO>("File", null, null, x => x == attach);
            }
        }

        /// <summary>
        /// A template with the ID of a stored one replaces it; listTemplates gives them back.
        /// </summary>
        public void PutTemplateFile(FileUploadTemplateMessage request)
        {
            string path = request.VirtualPath.Replace('\\', '/');
            Save("template/" + path, request.DataStream);
            var row = new CooTemplateFileDTO { ID = request.ID, filename = request.VirtualPath, checkSum = request.checkSum };
            if (request.ID == 0)
            {
                Store.Bulk("Template", new List<CooTemplateFileDTO> { row }, null, null);
            }
            else
            {
                Store.Bulk("Template", null, new List<CooTemplateFileDTO> { row }, null);
            }
        }

        public Stream GetTemplateFile(string fileName)
        {
            return File.OpenRead(FullPath("template/" + fileName.Replace('\\', '/')));
        }

        public void updateTemplateCacheTime()
        {
            Store.Touch("Template");
        }

        private static long Save(string relativePath, Stream data)
        {
            string path = FullPath(relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream file = File.Create(path))
            {
                data.CopyTo(file);
                return file.Length;
            }
        }

        private static string FullPath(string relativePath)
        {
            return Path.Combine(Folder, relativePath.Replace('\\', '/').TrimStart('/'));
        }
    }
}
