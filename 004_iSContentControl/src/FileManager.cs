/*
 * Wraps a ContentManagementClient for browsing files on a remote host. The constructor connects to
 * the file service module, and GetRemoteData lists one remote path, filtered by SupportedFiles.
 * The client is the shared state: DirectoryID changes are pushed onto it as they happen, and
 * Connect copies DirectoryID into each new client. After CloseConnection or Dispose the client is
 * null, so GetRemoteData returns null until Connect is called again.
 */
using GUILink;
using GUILink.Client;
using System;
using System.Collections.ObjectModel;
using System.IO;

namespace iSContentControl
{
    public sealed class FileManager : IDisposable
    {
        /// <summary>
        /// Defaults to Content. Connect reads it through DirectoryID, so a value set while
        /// disconnected takes effect on the next Connect.
        /// </summary>
        FileServiceDirectoryID directoryID = FileServiceDirectoryID.Content;
        string supportedFiles;
        public ContentManagementClient ContentManagementClient { get; private set; }
        public string SupportedFiles
        {
            // An unset or empty filter falls back to matching every name, so GetRemoteData never
            // passes an empty pattern; for example, setting "" makes this return "*.*".
            get { return string.IsNullOrEmpty(supportedFiles) ? "*.*" : supportedFiles; }
            set { supportedFiles = value; }
        }
        public FileServiceDirectoryID DirectoryID
        {
            get { return directoryID; }
            set { directoryID = value; SetCMSettings(directoryID); }
        }

        private void SetCMSettings(FileServiceDirectoryID dirID)
        {
            if (ContentManagementClient != null)
            {
                ContentManagementClient.DirectoryID = dirID;
                // Fonts and Data reset the subfolder to the root. Any other directory ID, Content
                // included, keeps the current SubDir.
                switch (ContentManagementClient.DirectoryID)
                {
                    case FileServiceDirectoryID.Fonts: ContentManagementClient.SubDir = @""; break;
                    case FileServiceDirectoryID.Data:
                        ContentManagementClient.SubDir = @""; break;
                }
            }
        }

        public FileManager(string Hostname)
        {
            Connect(CoreScanPDUFactory.CoreModuleType.FileServiceModule, Hostname);
        }

        /// <summary>
        /// Builds a fresh client with SubDir at the root and the current DirectoryID, so browsing
        /// starts at the top of that directory.
        /// </summary>
        public void Connect(CoreScanPDUFactory.CoreModuleType CoreModuleType, string HostName)
        {
            ContentManagementClient = new ContentManagementClient(CoreModuleType);
            ContentManagementClient.HostName = HostName;
            ContentManagementClient.SubDir = "";
            ContentManagementClient.DirectoryID = DirectoryID;
            ContentManagementClient.UserName = "iSAdmin";
            ContentManagementClient.Password = "PASSWORD_PLACEHOLDER";
            ContentManagementClient.EnableAuthentication = false;
        }

        public void CloseConnection()
        {
            if (ContentManagementClient != null)
            {
                ContentManagementClient.Dispose();
                ContentManagementClient = null;
            }
        }

        public ObservableCollection<FileSystemEntry> GetRemoteData(string Path)
        {
            // When disconnected, this returns null rather than an empty list, so callers must
            // check for it.
            if (ContentManagementClient == null) return null;
            DirectoryListing dList = ContentManagementClient.GetFileSystemEntries(Path, SupportedFiles);
            var DirListing = new ObservableCollection<FileSystemEntry>();
            // A non-empty SubDir means the view is below the root, so a ".." directory entry goes
            // first. Its Length of -1 marks it as no real file, and Parent holds the folder to go
            // up to; with a backslash separator, SubDir "a\b" gives Parent "a".
            if (!string.IsNullOrEmpty(ContentManagementClient.SubDir))
            {
                DirListing.Add(new FileSystemEntry { Name = "..", Typ = FileSystemEntry.FileSystemEntryType.Directory, Length = -1, Parent = GetParentDir(ContentManagementClient.SubDir) });
            }
            foreach (FileSystemEntry fe in dList.FileSystemEntries)
            {
                DirListing.Add(fe);
            }
            return DirListing;
        }
        string GetParentDir(string path)
        {
            // Only the local platform's separator is searched for. With a backslash, "a\b\c" gives
            // "a\b". If the last separator sits at index 0 or 1, or there is none, the parent is
            // the root, an empty path, as in the window's GetParentDir.
            int len = path.Length;
            if (!string.IsNullOrEmpty(path))
            {
                int pos = path.LastIndexOf(Path.DirectorySeparatorChar);
                if (pos > 1)
                    return path.Substring(0, pos);
                return string.Empty;
            }
            // An empty path comes back unchanged, as the root.
            return path;
        }
        public void Dispose()
        {
            // CloseConnection checks for null, so calling Dispose more than once is harmless.
            CloseConnection();
        }
    }
}
