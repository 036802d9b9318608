// GUILink replacement (small working replacement of the host's file service, not in the repository):
// serves the FileServiceDirectoryID directories to ContentManagementClient. Wire format: see the header
// of ../Client/ContentManagementClient.cs. Each directory is the folder <root>\<ID> (Content, Fonts, Data,
// User, VST), Projects the folder the host hands over (the server's project folder); root comes from the
// setting GUILINK_FILESERVICE_ROOT (environment, default obteLor\FileService in the user's profile), the
// port from GUILINK_FILESERVICE_PORT (default 4713).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using GUILink.Client;

namespace GUILink.Server
{
    public sealed class FileService : IDisposable
    {
        readonly string root, projects;
        readonly TcpListener listener;

        public FileService(string root, int port, string projects)
        {
            this.root = root;
            this.projects = projects;
            listener = new TcpListener(IPAddress.Any, port);
        }

        /// <summary>Starts the file service with root and port from the settings and projects as Projects.</summary>
        public static FileService StartFromSettings(string projects)
        {
            string root = Environment.GetEnvironmentVariable("GUILINK_FILESERVICE_ROOT");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "obteLor", "FileService");
            var fs = new FileService(root, CoreScanPDUFactory.Port, projects);
            fs.Start();
            return fs;
        }

        /// <summary>The port it listens on (useful when started on port 0).</summary>
        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public void Start()
        {
            foreach (FileServiceDirectoryID id in Enum.GetValues(typeof(FileServiceDirectoryID)))
                Directory.CreateDirectory(Folder(id));
            listener.Start();
            listener.BeginAcceptTcpClient(OnAccept, null);
        }

        void OnAccept(IAsyncResult ar)
        {
            TcpClient client;
            try
            {
                client = listener.EndAcceptTcpClient(ar);
                listener.BeginAcceptTcpClient(OnAccept, null);
            }
            catch (ObjectDisposedException) { return; }
            catch (SocketException) { return; }
            Task.Run(() => Serve(client));
        }

        void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            using (var r = new BinaryReader(stream, Encoding.UTF8))
            using (var w = new BinaryWriter(stream, Encoding.UTF8))
            {
                try
                {
                    string module = r.ReadString();
                    string op = r.ReadString();
                    var dirID = (FileServiceDirectoryID)r.ReadInt32();
                    string folder = Path.Combine(Folder(dirID), Local(r.ReadString()));
                    if (module != CoreScanPDUFactory.CoreModuleType.FileServiceModule.ToString())
                        throw new NotSupportedException("Unknown module " + module);
                    switch (op)
                    {
                        case "LIST": List(folder, r.ReadString(), r.ReadString(), w); break;
                        case "PUT":
                            {
                                string target = Path.Combine(folder, Local(r.ReadString()));
                                long length = r.ReadInt64();
                                using (var fs = File.Create(target))
                                    CoreScanPDUFactory.CopyStream(stream, fs, length, null);
                                CoreScanPDUFactory.WriteReply(w, null);
                                break;
                            }
                        case "GET":
                            {
                                using (var fs = File.OpenRead(Path.Combine(folder, Local(r.ReadString()))))
                                {
                                    CoreScanPDUFactory.WriteReply(w, null);
                                    w.Write(fs.Length);
                                    CoreScanPDUFactory.CopyStream(fs, stream, fs.Length, null);
                                }
                                break;
                            }
                        case "DEL":
                            {
                                int count = r.ReadInt32();
                                var names = Enumerable.Range(0, count).Select(i => r.ReadString()).ToList();
                                foreach (string name in names)
                                {
                                    string path = Path.Combine(folder, Local(name));
                                    if (Directory.Exists(path)) Directory.Delete(path, true);
                                    else if (File.Exists(path)) File.Delete(path);
                                    else throw new FileNotFoundException(name + " not found");
                                }
                                CoreScanPDUFactory.WriteReply(w, null);
                                break;
                            }
                        case "REN":
                            {
                                string from = Path.Combine(folder, Local(r.ReadString()));
                                string to = Path.Combine(folder, Local(r.ReadString()));
                                if (Directory.Exists(from)) Directory.Move(from, to);
                                else File.Move(from, to);
                                CoreScanPDUFactory.WriteReply(w, null);
                                break;
                            }
                        case "MKDIR":
                            {
                                string path = Path.Combine(folder, Local(r.ReadString()));
                                if (Directory.Exists(path)) throw new IOException(Path.GetFileName(path) + " exists");
                                Directory.CreateDirectory(path);
                                CoreScanPDUFactory.WriteReply(w, null);
                                break;
                            }
                        default: throw new NotSupportedException("Unknown request " + op);
                    }
                    w.Flush();
                }
                catch (Exception ex)
                {
                    try
                    {
                        CoreScanPDUFactory.WriteReply(w, ex.Message);
                        w.Flush();
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>Folders matching dirPattern, then files matching one of the filter's patterns.</summary>
        static void List(string folder, string dirPattern, string filter, BinaryWriter w)
        {
            var dirs = new DirectoryInfo(folder).GetDirectories(dirPattern);
            var files = filter.Split(',').Select(p => p.Trim()).Where(p => p.Length > 0)
                .SelectMany(p => new DirectoryInfo(folder).GetFiles(p))
                .GroupBy(f => f.FullName).Select(g => g.First()).OrderBy(f => f.Name).ToList();
            CoreScanPDUFactory.WriteReply(w, null);
            w.Write(dirs.Length + files.Count);
            foreach (var d in dirs.OrderBy(d => d.Name))
            {
                w.Write(d.Name); w.Write(d.FullName); w.Write(true); w.Write(0L); w.Write(d.LastWriteTime.Ticks);
            }
            foreach (var f in files)
            {
                w.Write(f.Name); w.Write(f.FullName); w.Write(false); w.Write(f.Length); w.Write(f.LastWriteTime.Ticks);
            }
        }

        string Folder(FileServiceDirectoryID id)
        {
            return id == FileServiceDirectoryID.Projects ? projects : Path.Combine(root, id.ToString());
        }

        /// <summary>Client paths use either separator; they are taken in this machine's form.</summary>
        static string Local(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
