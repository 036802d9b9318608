// GUILink replacement (small working replacement, written from its callers in 004_iSContentControl and
// 002_obtaTra): the entries of a file-service listing and the rows of the transfer list.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace GUILink.Client
{
    /// <summary>A file or folder, on this machine (IsLocal) or in a file-service directory.</summary>
    public class FileSystemEntry : INotifyPropertyChanged
    {
        public enum FileSystemEntryType { File, Directory }

        string name;
        bool isEditActive;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get { return name; }
            set { name = value; OnPropertyChanged("Name"); }
        }
        /// <summary>Full path; for a remote entry the path on the host.</summary>
        public string FullName { get; set; }
        public long Length { get; set; }
        public DateTime LastWriteTime { get; set; }
        /// <summary>For a remote entry: the SubDir it was listed in.</summary>
        public string Parent { get; set; }
        public FileSystemEntryType Typ { get; set; }
        public bool IsLocal { get; set; }
        /// <summary>True while the name is being edited (rename).</summary>
        public bool IsEditActive
        {
            get { return isEditActive; }
            set { isEditActive = value; OnPropertyChanged("IsEditActive"); }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>A file being uploaded or downloaded, shown with its progress.</summary>
    public class MovedFile : FileSystemEntry
    {
        double progress;
        /// <summary>Percent done, 0..100.</summary>
        public double Progress
        {
            get { return progress; }
            set { progress = value; OnPropertyChanged("Progress"); }
        }
        /// <summary>"Upload" or "Download".</summary>
        public string Direction { get; set; }
    }

    /// <summary>The answer of a directory listing.</summary>
    public class DirectoryListing
    {
        public DirectoryListing()
        {
            FileSystemEntries = new List<FileSystemEntry>();
        }
        public List<FileSystemEntry> FileSystemEntries { get; private set; }
    }
}
