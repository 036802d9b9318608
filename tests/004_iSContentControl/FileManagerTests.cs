using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GUILink.Client;
using GUILink.Events;
using GUILink.Server;
using Xunit;

namespace iSContentControl.Tests
{
    /// <summary>004's FileManager and its ContentManagementClient against the file service on 127.0.0.1.</summary>
    public class FileManagerTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "fs_" + Guid.NewGuid().ToString("N"));
        readonly string local = Path.Combine(Path.GetTempPath(), "fl_" + Guid.NewGuid().ToString("N"));
        readonly FileService service;
        readonly FileManager fm;
        readonly BlockingCollection<KeyValuePair<string, TransferEventArgs>> events = new BlockingCollection<KeyValuePair<string, TransferEventArgs>>();
        long lastProgress;

        public FileManagerTests()
        {
            Directory.CreateDirectory(local);
            service = new FileService(root, 0, Path.Combine(root, "Projects"));
            service.Start();
            Environment.SetEnvironmentVariable("GUILINK_FILESERVICE_PORT", service.Port.ToString());
            fm = new FileManager("127.0.0.1");
            fm.DirectoryID = FileServiceDirectoryID.User;
            var c = fm.ContentManagementClient;
            c.ProgressChanged += (s, e) => lastProgress = e.BytesRead;
            c.UploadCompleted += (s, e) => Add("UploadCompleted", e);
            c.UploadFailed += (s, e) => Add("UploadFailed", e);
            c.DownloadCompleted += (s, e) => Add("DownloadCompleted", e);
            c.DownloadFailed += (s, e) => Add("DownloadFailed", e);
            c.DeleteCompleted += (s, e) => Add("DeleteCompleted", e);
            c.DeleteFailed += (s, e) => Add("DeleteFailed", e);
            c.RenameCompleted += (s, e) => Add("RenameCompleted", e);
            c.RenameFailed += (s, e) => Add("RenameFailed", e);
            c.CreateDirectoryCompleted += (s, e) => Add("CreateDirectoryCompleted", e);
            c.CreateDirectoryFailed += (s, e) => Add("CreateDirectoryFailed", e);
        }

        void Add(string name, TransferEventArgs e) { events.Add(new KeyValuePair<string, TransferEventArgs>(name, e)); }

        KeyValuePair<string, TransferEventArgs> Next()
        {
            KeyValuePair<string, TransferEventArgs> e;
            Assert.True(events.TryTake(out e, 10000), "no transfer event");
            return e;
        }

        string User(string name) { return Path.Combine(root, "User", name); }

        string[] RemoteNames() { return fm.GetRemoteData("*").Select(f => f.Name).ToArray(); }

        [Fact]
        public void ListsFoldersAndFilteredFiles_WithParentEntryInSubfolder()
        {
            File.WriteAllText(User("a.mp3"), "x");
            File.WriteAllText(User("b.txt"), "x");
            Directory.CreateDirectory(User("Live"));
            File.WriteAllText(Path.Combine(User("Live"), "c.wav"), "x");
            fm.SupportedFiles = "*.mp3,*.wav";

            Assert.Equal(new[] { "Live", "a.mp3" }, RemoteNames());

            fm.ContentManagementClient.SubDir = "Live";
            var list = fm.GetRemoteData("*");
            Assert.Equal(new[] { "..", "c.wav" }, list.Select(f => f.Name).ToArray());
            Assert.Equal(-1, list[0].Length);
            Assert.Equal("", list[0].Parent);                    // one level deep: back up is the root
            Assert.Equal(Path.Combine(User("Live"), "c.wav"), list[1].FullName);
        }

        [Fact]
        public void DirectoryChoice_FontsGoesBackToItsRoot_OthersKeepSubDir()
        {
            Directory.CreateDirectory(Path.Combine(root, "Projects", "Live"));
            File.WriteAllText(Path.Combine(root, "Projects", "Live", "show.asz"), "x");
            File.WriteAllText(Path.Combine(root, "Fonts", "arial.ttf"), "x");
            fm.ContentManagementClient.SubDir = "Live";

            fm.DirectoryID = FileServiceDirectoryID.Projects;
            Assert.Equal(new[] { "..", "show.asz" }, RemoteNames());

            fm.DirectoryID = FileServiceDirectoryID.Fonts;
            Assert.Equal("", fm.ContentManagementClient.SubDir);
            Assert.Equal(new[] { "arial.ttf" }, RemoteNames());
        }

        [Fact]
        public void UploadThenDownload_CarriesTheBytesWithProgress()
        {
            var data = Enumerable.Range(0, 200000).Select(i => (byte)(i * 7)).ToArray();
            string file = Path.Combine(local, "song.mp3");
            File.WriteAllBytes(file, data);
            var mf = new MovedFile();

            fm.ContentManagementClient.Upload(file, mf);
            var up = Next();
            Assert.Equal("UploadCompleted", up.Key);
            Assert.Same(mf, up.Value.State);
            Assert.Equal(data, File.ReadAllBytes(User("song.mp3")));
            Assert.Equal(data.Length, lastProgress);

            string target = Path.Combine(local, "down");
            Directory.CreateDirectory(target);
            fm.ContentManagementClient.Download("song.mp3", target, mf);
            Assert.Equal("DownloadCompleted", Next().Key);
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(target, "song.mp3")));
        }

        [Fact]
        public void CreateRenameDelete_ChangeTheServedFolder()
        {
            File.WriteAllText(User("a.mp3"), "x");
            fm.ContentManagementClient.CreateDirectory("New Folder", null);
            Assert.Equal("CreateDirectoryCompleted", Next().Key);
            fm.ContentManagementClient.Rename("a.mp3", "b.mp3", null);
            Assert.Equal("RenameCompleted", Next().Key);
            Assert.Equal(new[] { "New Folder", "b.mp3" }, RemoteNames());

            var names = new List<string> { "b.mp3", "New Folder" };
            fm.ContentManagementClient.Delete(names, names);
            var del = Next();
            Assert.Equal("DeleteCompleted", del.Key);
            Assert.Same(names, del.Value.State);
            Assert.Empty(RemoteNames());
        }

        [Fact]
        public void MissingFile_AnswersFailed()
        {
            fm.ContentManagementClient.Download("missing.mp3", local, null);
            var e = Next();
            Assert.Equal("DownloadFailed", e.Key);
            Assert.Equal("missing.mp3", e.Value.FileNames[0]);
            Assert.False(File.Exists(Path.Combine(local, "missing.mp3")));

            fm.ContentManagementClient.Delete(new List<string> { "missing.mp3" }, null);
            Assert.Equal("DeleteFailed", Next().Key);
        }

        public void Dispose()
        {
            fm.Dispose();
            service.Dispose();
            try { Directory.Delete(root, true); Directory.Delete(local, true); } catch (IOException) { }
        }
    }
}
