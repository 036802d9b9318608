using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace dorvoVel.Core
{
    /// <summary>
    /// Stand-in for the helper that makes a native library ready before its first P/Invoke call:
    /// Prepare finds the file beside the program, Load loads it. A library that is not there
    /// throws, so the caller's check fails.
    /// </summary>
    internal static class NativeLibraryHelper
    {
        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibrary(string fileName);

        internal static string Prepare(string library)
        {
            string path = Path.Combine(Application.StartupPath, library);
            if (string.IsNullOrEmpty(library) || !File.Exists(path))
                throw new DllNotFoundException("Native library not found: " + library);
            return path;
        }

        internal static IntPtr Load(string library)
        {
            string path = Prepare(library);
            IntPtr handle = LoadLibrary(path);
            if (handle == IntPtr.Zero) throw new Win32Exception(Marshal.GetLastWin32Error());
            return handle;
        }
    }
}
