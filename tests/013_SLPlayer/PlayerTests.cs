using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SLPlayer;
using SLPlayer.ViewModel;
using Xunit;

namespace Tests.SLPlayer
{
	public class PlayerTests
	{
		/// <summary>Waits while the page's thread (the UI thread) runs the proxy's calls.</summary>
		private static void WaitUntil(Func<bool> cond)
		{
			DateTime end = DateTime.Now.AddSeconds(15);
			while (!cond() && DateTime.Now < end)
				Thread.Sleep(20);
			Assert.True(cond());
		}

		/// <summary>Service end at /control: keeps what is posted, answers polls with nothing.</summary>
		private static HttpListener Service(int port, ConcurrentQueue<string> posted)
		{
			var listener = new HttpListener();
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			new Thread(() =>
			{
				while (listener.IsListening)
				{
					HttpListenerContext ctx;
					try { ctx = listener.GetContext(); } catch (Exception) { return; }
					string body = new StreamReader(ctx.Request.InputStream).ReadToEnd();
					byte[] answer = new byte[0];
					if (ctx.Request.Url.AbsolutePath != "/control")
						ctx.Response.StatusCode = 404;
					else if (ctx.Request.Headers["X-Polling-Duplex"] == null)
						posted.Enqueue(body);
					else
						Thread.Sleep(200);
					ctx.Response.ContentLength64 = answer.Length;
					ctx.Response.OutputStream.Write(answer, 0, answer.Length);
					ctx.Response.Close();
				}
			}) { IsBackground = true }.Start();
			return listener;
		}

		[Fact]
		public void PlayPauseStopReachTheServiceAtControl()
		{
			int port = FakeMaster.FreePort();
			var posted = new ConcurrentQueue<string>();
			var listener = Service(port, posted);
			try
			{
				UiThread.Invoke(() => System.Windows.Application.Start(new App(), "http://127.0.0.1/SLPlayer.html?ServicePort=" + port + "&UnitName=Lobby"));
				MainViewModel main = ViewModelLocator.MainStatic;
				string all = "";
				Func<string, bool> arrived = text =>
				{
					string b;
					while (posted.TryDequeue(out b))
						all += b;
					return all.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes(text)));
				};
				// The proxy is built on a pool thread after Connect; a command before that fails.
				WaitUntil(() => { try { UiThread.Invoke(() => main.PlayCommand.Execute(null)); return true; } catch (Exception) { return false; } });
				WaitUntil(() => arrived("Lobby=Play"));
				UiThread.Invoke(() => { main.PauseCommand.Execute(null); main.StopCommand.Execute(null); });
				WaitUntil(() => arrived("Lobby=Pause") && arrived("Lobby=Stop"));
				Assert.Contains("IiSConnectDataServiceContract/Send2Service", all);
			}
			finally
			{
				listener.Stop();
			}
		}

		[Fact]
		public void MissingOrBadQueryAbortsInitialization()
		{
			System.Windows.Application.Start(new System.Windows.Application(), "http://127.0.0.1/SLPlayer.html?UnitName=Lobby");
			var main = new MainViewModel();
			Assert.Equal("Initialization aborted - ServicePort missing", main.LastError);
			Assert.Null(main.PlayCommand);
			System.Windows.Application.Start(new System.Windows.Application(), "http://127.0.0.1/SLPlayer.html?ServicePort=70000&UnitName=Lobby");
			Assert.Equal("Initialization aborted - ServicePort invalid", new MainViewModel().LastError);
			System.Windows.Application.Start(new System.Windows.Application(), "http://127.0.0.1/SLPlayer.html?ServicePort=4530");
			Assert.Equal("Initialization aborted - UnitName missing", new MainViewModel().LastError);
		}
	}
}
