using System;
using System.Windows;
using Microsoft.WindowsAPICodePack.Taskbar;
using PandoraWPFConn;

namespace PandoraWPFConn
{
	/// <summary>
	/// This class encapsulates an exception that arise during media engine timer start.
	/// </summary>
	class TimerStartException : System.ApplicationException
	{
		public TimerStartException(string message) : base(message) {}
	}

	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application
	{
    /// <summary>
    /// Constructor executes upon singleton creation.
    /// </summary>
		public App()
		{
      // The application id is set only where the platform supports the taskbar API, and it is set
      // in the constructor before any window opens.
      if (TaskbarManager.IsPlatformSupported)
      {
        TaskbarManager.Instance.ApplicationId = "lordaRixApplicationID";
      }
		}
  }
}
