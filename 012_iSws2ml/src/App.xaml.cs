/*
 * Sets the Windows taskbar application ID at startup, but only where the taskbar API reports
 * platform support.
 */
using System.Windows;
using Microsoft.WindowsAPICodePack.Taskbar;

namespace iSws2ml
{
    public partial class App : Application
    {
        public App()
        {
            if (TaskbarManager.IsPlatformSupported)
            {
                TaskbarManager.Instance.ApplicationId = "lordaRixApplicationID";
            }
        }
    }
}
