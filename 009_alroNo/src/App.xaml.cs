/*
 * Sets up app-wide plumbing. A static constructor prepares the MvvmLight dispatcher helper, and
 * the instance constructor hooks AppDomain-level unhandled exceptions and sets the taskbar
 * application ID. Both unhandled-exception handlers go through WriteExceptionInfo. It appends a
 * report to a log file and then asks the user to send that file. If the log cannot be written, it
 * shows the exception text in the dialog instead.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Threading;
using Microsoft.WindowsAPICodePack.Taskbar;

namespace alroNo
{
	public partial class App : Application
	{
		/// <summary>
		/// Path.Combine joins this directory with the file name below, and the directory is created
		/// on demand before each append.
		/// </summary>
		private const String AppExcMsgDir = "c:\\zalnoTec";
		private const String AppExcMsgFile = "alrono.txt";
		private const String AppExcMsgTitle = "alroNo";

		/// <summary>
		/// Runs once, before the first App instance is built, so DispatcherHelper is ready before
		/// the constructor runs.
		/// </summary>
		static App()
		{
			DispatcherHelper.Initialize();
		}
		
		public App()
		{
			// Catches exceptions from any thread, while the dispatcher handler attached in
			// App.xaml covers the UI thread.
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
			// Guard keeps TaskbarManager.Instance from being touched where the taskbar API is
			// unsupported.
			if (TaskbarManager.IsPlatformSupported)
				TaskbarManager.Instance.ApplicationId = "lordaRixApplicationID";
		}

		void WriteUserMessage ()
		{
			MessageBox.Show(
				"Unexpected problem ocurred - please excuse the inconvenience." + Environment.NewLine + Environment.NewLine +
				"We kindly ask you to submit the file \"alrono.txt\" to \"info@support.example\" in order to resolve the issue.",
				AppExcMsgTitle,
				MessageBoxButton.OK,
				MessageBoxImage.Error);
		}

		/// <summary>
		/// Exc is reused as the loop cursor, so after the loop it has moved past the outer
		/// exception.
		/// </summary>
		void WriteExceptionInfo (String Comment, String ExcName, Exception Exc)
		{
			try {
				int indent;

				if (!Directory.Exists(AppExcMsgDir))
					Directory.CreateDirectory(AppExcMsgDir);
				using (var logFile = File.AppendText (Path.Combine (AppExcMsgDir, AppExcMsgFile))) {
					logFile.WriteLine ("===============");
					logFile.WriteLine (Comment);
					logFile.WriteLine ("{0} - Exception occurred: {1}", DateTime.Now, ExcName);
					indent = 0;
					// indent << 2 gives four spaces per nesting level: outer exception 0, first
					// inner 4, second inner 8.
					do {
						logFile.WriteLine ("{0}Exception Source: {1}",          String.Empty.PadLeft(indent << 2), Exc.Source);
						logFile.WriteLine ("{0}Exception Message: {1}",         String.Empty.PadLeft(indent << 2), Exc.Message);
						logFile.WriteLine ("{0}Exception Thrower Method: {1}",  String.Empty.PadLeft(indent << 2), Exc.TargetSite);
						logFile.WriteLine ("{0}Exception Trace: {1}",           String.Empty.PadLeft(indent << 2), Exc.StackTrace);
						logFile.WriteLine ("{0}Exception Object: {1}",          String.Empty.PadLeft(indent << 2), Exc.ToString());
						Exc = Exc.InnerException;
						indent ++;
					} while (Exc != null);
					logFile.WriteLine ();
				}
			}
			catch {
				MessageBox.Show(
					"Unexpected problem occurred - please excuse the inconvenience." + Environment.NewLine + Environment.NewLine +
					"Unfortunately an exception log cannot be written, because the directory \"c:\\zalnoTec\" does not exist or cannot be written to." + Environment.NewLine + Environment.NewLine +
					"Here is the exception which may be copied to the clipboard by Ctrl+C." + Environment.NewLine + Environment.NewLine +
					ExcName + Environment.NewLine + Exc.ToString(),
					AppExcMsgTitle,
					MessageBoxButton.OK,
					MessageBoxImage.Error);
				return;
			}
			// Reached only after the whole entry was written and the file closed.
			MessageBox.Show(
				"Unexpected problem occurred - please excuse the inconvenience." + Environment.NewLine + Environment.NewLine +
				"We kindly ask you to submit the file \"" + Path.Combine(AppExcMsgDir, AppExcMsgFile) + "\" to \"info@support.example\" in order to resolve the issue.",
				AppExcMsgTitle,
				MessageBoxButton.OK,
				MessageBoxImage.Error);
		}

		void CurrentDomain_UnhandledException (object sender, UnhandledExceptionEventArgs e)
		{
			// ExcName receives the event args' ToString(), not the exception type name.
			WriteExceptionInfo ("Unhandled AppDomain exception", e.ToString (), (Exception) e.ExceptionObject);
		}

		/// <summary>
		/// Attached in App.xaml, so UI-thread exceptions are logged too.
		/// </summary>
		void App_DispatcherUnhandledException (object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			WriteExceptionInfo ("Unhandled application thread exception", e.ToString (), e.Exception);
		}
	}
}
