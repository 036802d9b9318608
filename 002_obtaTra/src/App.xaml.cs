using System;
#if DEBUG
using System.Diagnostics;
#endif
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace obtaTra
{
	/// <summary>
	/// This is the main application.
	/// </summary>
	public partial class App : Application
	{
		private const String AppExcMsgDir = @"c:\iSData";
		private const String AppExcMsgFile = "obtaTra.txt";

		private static Mutex mtx;

		/// <summary>
		/// Initializes the application object.
		/// </summary>
		public App()
		{
			mtx = new Mutex(false, "obtaTra");
			if (!mtx.WaitOne(1000))
			{
				Shutdown(0);
				return;
			}

			Int32 wt_min, io_min;
			ThreadPool.GetMinThreads(out wt_min, out io_min);

			ThreadPool.SetMinThreads(Math.Max(wt_min, 5 * Environment.ProcessorCount), Math.Max(io_min, 5 * Environment.ProcessorCount));

			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
		}


		private void WriteUserMessage()
		{
			MessageBox.Show("Unexpected problem ocurred - please excuse the inconvenience." + Environment.NewLine + Environment.NewLine +
			                "We kindly ask you to submit the file \"obtaTra.txt\" to \"info@vendor.example\" in order to resolve the issue.",
			                "dorvoVel Remote", MessageBoxButton.OK, MessageBoxImage.Error);
		}

		private void WriteExceptionInfo(String Comment, String ExcName, Exception Exc)
		{
			Int32 lv = 0;

			try
			{
				if (!Directory.Exists(AppExcMsgDir))
				{
					Directory.CreateDirectory(AppExcMsgDir);
				}

				using (StreamWriter sw = File.AppendText(Path.Combine(AppExcMsgDir, AppExcMsgFile)))
				{
					sw.WriteLine(String.Empty.PadLeft(15, '='));
					sw.WriteLine(Comment);
					sw.WriteLine(DateTime.Now + " - Exception occurred: " + ExcName);

					do
					{
						sw.WriteLine(String.Empty.PadLeft(lv << 2, ' ') + "Exception Source: " + Exc.Source);
						sw.WriteLine(String.Empty.PadLeft(lv << 2, ' ') + "Exception Message: " + Exc.Message);
						sw.WriteLine(String.Empty.PadLeft(lv << 2, ' ') + "Exception Thrower Method: " + Exc.TargetSite);
						sw.WriteLine(String.Empty.PadLeft(lv << 2, ' ') + "Exception Trace: " + Exc.StackTrace);
						sw.WriteLine(String.Empty.PadLeft(lv << 2, ' ') + "Exception Object: " + Exc.ToString());
						Exc = Exc.InnerException;
						++lv;
					}
					while (Exc != null);

					sw.WriteLine();
				}
			}
			catch
			{
				System.Windows.Forms.MessageBox.Show("Unexpected problem occurred - please excuse the inconvenience." + Environment.NewLine + Environment.NewLine +
				                                     "Unfortunately an exception log cannot be written, because the directory " + @"""c:\iSData""" + " does not exist or cannot be written to." + Environment.NewLine + Environment.NewLine +
				                                     "Here is the exception which may be copied to the clipboard by Ctrl+C." + Environment.NewLine + Environment.NewLine +
				                                     ExcName + Environment.NewLine + Exc.ToString(),
				                                     "dorvoVel Remote", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);

				return;
			}

			System.Windows.Forms.MessageBox.Show("Unexpected problem occurred - please excuse the inconvenience." + Environment.NewLine + Environment.NewLine +
			                                     "We kindly ask you to submit the file " + @"""" + Path.Combine(AppExcMsgDir, AppExcMsgFile) + @"""" + " to " + @"""info@vendor.example""" + " in order to resolve the issue.",
			                                     "dorvoVel Remote", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
		}

		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
#if DEBUG
			Debugger.Break();
#endif
			WriteExceptionInfo("Unhandled AppDomain exception", e.ToString(), (Exception)e.ExceptionObject);
		}

		private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
#if DEBUG
			Debugger.Break();
#endif
			WriteExceptionInfo("Unhandled application thread exception", e.ToString(), e.Exception);
		}
	}
}
