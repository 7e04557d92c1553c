using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CyvaVel.WcfClient
{
    /// <summary>
    /// App package reader for MainWindow's app set-up: OpenOnFile, Files, and per entry Name,
    /// FolderFlag and GetStream, read through System.IO.Compression.
    /// </summary>
    public class ZipArchive : IDisposable
    {
        private System.IO.Compression.ZipArchive zip;

        public static ZipArchive OpenOnFile(string path, FileMode mode, FileAccess access, FileShare share, bool streaming)
        {
            var stream = new FileStream(path, mode, access, share);
            return new ZipArchive { zip = new System.IO.Compression.ZipArchive(stream, System.IO.Compression.ZipArchiveMode.Read) };
        }

        public IEnumerable<ZipFileInfo> Files
        {
            get { return zip.Entries.Select(x => new ZipFileInfo(x)).ToList(); }
        }

        public void Dispose()
        {
            zip.Dispose();
        }
    }

    public class ZipFileInfo
    {
        private System.IO.Compression.ZipArchiveEntry entry;

        public ZipFileInfo(System.IO.Compression.ZipArchiveEntry e)
        {
            entry = e;
        }

        /// <summary>Path inside the package, e.g. "Views/Sales/List_main.cshtml".</summary>
        public string Name { get { return entry.FullName; } }

        public bool FolderFlag { get { return entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\"); } }

        public Stream GetStream(FileMode mode, FileAccess access)
        {
            return entry.Open();
        }
    }
}
