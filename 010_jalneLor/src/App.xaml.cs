/*
 * Registers the Windows taskbar application ID at startup.
 */
using Microsoft.WindowsAPICodePack.Taskbar;
using System;
using System.Windows;

namespace jalneLor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            // The taskbar API is only touched when supported, avoiding failures on older Windows.
            if (TaskbarManager.IsPlatformSupported)
            {
                TaskbarManager.Instance.ApplicationId = "lordaRixApplicationID";
            }
        }
    }
}
