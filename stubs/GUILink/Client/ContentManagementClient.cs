// GUILink replacement (small working replacement, written from its callers in 004_iSContentControl and
// 002_obtaTra): the client of the host's file service (GUILink.Server.FileService).
//
// Wire format of the file service (TCP, one request per connection, BinaryWriter/BinaryReader, UTF-8,
// strings length-prefixed):
//   request: string module ("FileServiceModule"), string op, int directoryID (FileServiceDirectoryID),
//            string subDir, then per op:
//              LIST  string dirPattern, string filter ("*.mp3,*.wav")
//              PUT   string name, long length, <length bytes>
//              GET   string name
//              DEL   int count, count x string name
//              REN   string oldName, string newName
//              MKDIR string name
//   reply:   bool ok, string error ("" when ok), then when ok:
//              LIST  int count, count x (string name, string fullName, bool isDirectory, long length,
//                    long lastWriteTimeTicks)
//              GET   long length, <length bytes>
// The port comes from the setting GUILINK_FILESERVICE_PORT (environment, default 4713), the host from
// HostName.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using GUILink.Events;

namespace GUILink.Client
{
    /// <summary>The directories the file service offers.</summary>
    public enum FileServiceDirectoryID { Content, Fonts, Data, User, Projects, VST }

    /// <summary>Builds and reads the file service's PDUs (wire format above).</summary>
    public static class CoreScanPDUFactory
    {
        public enum CoreModuleType { FileServiceModule }

        internal const int DefaultPort = 4713;
        internal const int BufferSize = 65536;

        internal static int Port
        {
            get
            {
                int port;
                return int.TryParse(Environment.GetEnvironmentVariable("GUILINK_FILESERVICE_PORT"), out port) ? port : DefaultPort;
            }
        }

        internal static void WriteHeader(BinaryWriter w, CoreModuleType module, string op, FileServiceDirectoryID dirID, string subDir)
        {
            w.Write(module.ToString());
            w.Write(op);
            w.Write((int)dirID);
            w.Write(subDir ?? "");
        }

        internal static void WriteReply(BinaryWriter w, string error)
        {
            w.Write(error == null);
            w.Write(error ?? "");
        }

        /// <summary>Reads ok/error; an error answer becomes an IOException with the host's message.</summary>
        internal static void ReadReply(BinaryReader r)
        {
            bool ok = r.ReadBoolean();
            string error = r.ReadString();
            if (!ok) throw new IOException(error);
        }

        /// <summary>Copies length bytes, reporting each block to progress.</summary>
        internal static void CopyStream(Stream from, Stream to, long length, Action<long> progress)
        {
            byte[] buffer = new byte[BufferSize];
            long done = 0;
            while (done < length)
            {
                int n = from.Read(buffer, 0, (int)Math.Min(buffer.Length, length - done));
                if (n <= 0) throw new EndOfStreamException();
                to.Write(buffer, 0, n);
                done += n;
                if (progress != null) progress(done);
            }
        }
    }

    public class ContentManagementClient : IDisposable
    {
        readonly CoreScanPDUFactory.CoreModuleType moduleType;
        bool disposed;

        public ContentManagementClient(CoreScanPDUFactory.CoreModuleType coreModuleType)
        {
            moduleType = coreModuleType;
        }

        public string HostName { get; set; }
        /// <summary>Folder inside the directory, relative ("" = its root).</summary>
        public string SubDir { get; set; }
        public FileServiceDirectoryID DirectoryID { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool EnableAuthentication { get; set; }

        public event EventHandler<TransferProgressEventArgs> ProgressChanged;
        public event EventHandler<TransferEventArgs> UploadStarted;
        public event EventHandler<TransferEventArgs> UploadCompleted;
        public event EventHandler<TransferEventArgs> UploadFailed;
        public event EventHandler<TransferEventArgs> DownloadStarted;
        public event EventHandler<TransferEventArgs> DownloadCompleted;
        public event EventHandler<TransferEventArgs> DownloadFailed;
        public event EventHandler<TransferEventArgs> DeleteCompleted;
        public event EventHandler<TransferEventArgs> DeleteFailed;
        public event EventHandler<TransferEventArgs> RenameCompleted;
        public event EventHandler<TransferEventArgs> RenameFailed;
        public event EventHandler<TransferEventArgs> CreateDirectoryCompleted;
        public event EventHandler<TransferEventArgs> CreateDirectoryFailed;

        /// <summary>
        /// Lists the folders matching path ("*" = all) and the files matching one of the comma
        /// separated patterns of filter in DirectoryID/SubDir. Without an answer the listing is empty.
        /// </summary>
        public DirectoryListing GetFileSystemEntries(string path, string filter)
        {
            var listing = new DirectoryListing();
            try
            {
                Request("LIST", w => { w.Write(path ?? "*"); w.Write(filter ?? "*.*"); }, r =>
                {
                    int count = r.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        var fse = new FileSystemEntry();
                        fse.Name = r.ReadString();
                        fse.FullName = r.ReadString();
                        fse.Typ = r.ReadBoolean() ? FileSystemEntry.FileSystemEntryType.Directory : FileSystemEntry.FileSystemEntryType.File;
                        fse.Length = r.ReadInt64();
                        fse.LastWriteTime = new DateTime(r.ReadInt64());
                        fse.Parent = SubDir;
                        listing.FileSystemEntries.Add(fse);
                    }
                });
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("FileService LIST: " + ex.Message);
            }
            return listing;
        }

        /// <summary>Sends the local file into DirectoryID/SubDir under its own name.</summary>
        public void Upload(string localFullName, object state)
        {
            var names = new List<string> { Path.GetFileName(localFullName) };
            Run(UploadStarted, UploadCompleted, UploadFailed, state, names, () =>
            {
                using (var fs = File.OpenRead(localFullName))
                {
                    long length = fs.Length;
                    Request("PUT", w =>
                    {
                        w.Write(names[0]);
                        w.Write(length);
                        CoreScanPDUFactory.CopyStream(fs, w.BaseStream, length, done => OnProgress(state, done, length));
                    }, null);
                }
            });
        }

        /// <summary>Fetches name from DirectoryID/SubDir into the local folder localDir.</summary>
        public void Download(string name, string localDir, object state)
        {
            var names = new List<string> { name };
            Run(DownloadStarted, DownloadCompleted, DownloadFailed, state, names, () =>
            {
                string target = Path.Combine(localDir, name);
                Request("GET", w => w.Write(name), r =>
                {
                    long length = r.ReadInt64();
                    using (var fs = File.Create(target))
                    {
                        CoreScanPDUFactory.CopyStream(r.BaseStream, fs, length, done => OnProgress(state, done, length));
                    }
                });
            });
        }

        public void Delete(List<string> names, object state)
        {
            Run(null, DeleteCompleted, DeleteFailed, state, names, () =>
                Request("DEL", w => { w.Write(names.Count); foreach (string n in names) w.Write(n); }, null));
        }

        public void Rename(string oldName, string newName, object state)
        {
            Run(null, RenameCompleted, RenameFailed, state, new List<string> { oldName, newName }, () =>
                Request("REN", w => { w.Write(oldName); w.Write(newName); }, null));
        }

        public void CreateDirectory(string name, object state)
        {
            Run(null, CreateDirectoryCompleted, CreateDirectoryFailed, state, new List<string> { name }, () =>
                Request("MKDIR", w => w.Write(name), null));
        }

        /// <summary>Runs a request off the caller's thread and reports it by the given events.</summary>
        void Run(EventHandler<TransferEventArgs> started, EventHandler<TransferEventArgs> completed,
            EventHandler<TransferEventArgs> failed, object state, List<string> names, Action request)
        {
            var args = new TransferEventArgs(state, names);
            if (started != null) started(this, args);
            Task.Run(() =>
            {
                try
                {
                    request();
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine("FileService: " + ex.Message);
                    if (failed != null) failed(this, args);
                    return;
                }
                if (completed != null) completed(this, args);
            });
        }

        void OnProgress(object state, long bytesRead, long length)
        {
            var handler = ProgressChanged;
            if (handler != null) handler(this, new TransferProgressEventArgs(state, bytesRead, length));
        }

        /// <summary>One connection per request: header, arguments, reply, reply data.</summary>
        void Request(string op, Action<BinaryWriter> writeArgs, Action<BinaryReader> readData)
        {
            if (disposed) throw new ObjectDisposedException("ContentManagementClient");
            using (var client = new TcpClient(HostName, CoreScanPDUFactory.Port))
            using (var stream = client.GetStream())
            using (var w = new BinaryWriter(stream, Encoding.UTF8))
            using (var r = new BinaryReader(stream, Encoding.UTF8))
            {
                CoreScanPDUFactory.WriteHeader(w, moduleType, op, DirectoryID, SubDir);
                writeArgs(w);
                w.Flush();
                CoreScanPDUFactory.ReadReply(r);
                if (readData != null) readData(r);
            }
        }

        public void Dispose()
        {
            disposed = true;
        }
    }
}
