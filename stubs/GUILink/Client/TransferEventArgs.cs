// GUILink replacement (small working replacement, written from its callers in 004_iSContentControl):
// the event arguments of the file-service client's transfers (ContentManagementClient).
using System;
using System.Collections.Generic;

namespace GUILink.Events
{
    /// <summary>Result of an upload, download, delete, rename or create-folder request.</summary>
    public class TransferEventArgs : EventArgs
    {
        public TransferEventArgs(object state, List<string> fileNames)
        {
            State = state;
            FileNames = fileNames;
        }
        /// <summary>The state object handed to the request.</summary>
        public object State { get; private set; }
        /// <summary>The names the request was about (for a rename: old name, new name).</summary>
        public List<string> FileNames { get; private set; }
    }

    /// <summary>Progress of a running upload or download.</summary>
    public class TransferProgressEventArgs : EventArgs
    {
        public TransferProgressEventArgs(object state, long bytesRead, long length)
        {
            State = state;
            BytesRead = bytesRead;
            Length = length;
        }
        public object State { get; private set; }
        /// <summary>Bytes moved so far.</summary>
        public long BytesRead { get; private set; }
        /// <summary>Size of the whole file in bytes.</summary>
        public long Length { get; private set; }
    }
}
