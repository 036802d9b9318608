// Stand-in for Microsoft.WindowsAPICodePack.Taskbar.TaskbarManager (Windows API Code Pack, not served).
// Only the three members the parts call: IsPlatformSupported, Instance, ApplicationId.
// On Windows 7 or later the application id becomes the process AppUserModelID; elsewhere the platform is not supported.
using System;
using System.Runtime.InteropServices;

namespace Microsoft.WindowsAPICodePack.Taskbar
{
    public class TaskbarManager
    {
        private static readonly TaskbarManager instance = new TaskbarManager();

        private TaskbarManager() { }

        public static TaskbarManager Instance { get { return instance; } }

        public static bool IsPlatformSupported
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version >= new Version(6, 1); }
        }

        public string ApplicationId
        {
            set
            {
                if (IsPlatformSupported)
                    SetCurrentProcessExplicitAppUserModelID(value);
            }
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SetCurrentProcessExplicitAppUserModelID(string appId);
    }
}
