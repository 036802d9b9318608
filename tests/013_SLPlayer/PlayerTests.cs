using System;
using System.Linq;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using dorvoVel.Tests;
using iSObjects.Net;
using SLPlayer;
using SLPlayer.ViewModel;
using Xunit;

namespace Tests.SLPlayer
{
	public class PlayerTests : IClassFixture<ObteLorFixture>
	{
		readonly ObteLorFixture fx;

		public PlayerTests(ObteLorFixture fx) { this.fx = fx; }

		/// <summary>Waits while the page's thread (the UI thread) runs the proxy's calls.</summary>
		private static void WaitUntil(Func<bool> cond)
		{
			DateTime end = DateTime.Now.AddSeconds(15);
			while (!cond() && DateTime.Now < end)
				Thread.Sleep(20);
			Assert.True(cond());
		}

		/// <summary>One poll of the service at /control for the session, as the player's binding polls.</summary>
		private static string Poll(int port, string session)
		{
			var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + port + "/control");
			request.Method = "POST";
			request.ContentLength = 0;
			request.Headers["X-Polling-Duplex"] = "poll";
			request.Headers["X-Polling-Duplex-Session"] = session;
			using (var response = request.GetResponse())
				return new StreamReader(response.GetResponseStream()).ReadToEnd();
		}

		[Fact]
		public void PlayPauseStopReachTheServersPlayer_AndItsRepliesComeBackOnThePoll()
		{
			string wav = Path.Combine(fx.Profile, "p.wav");
			using (var w = new BinaryWriter(File.Create(wav)))
			{
				w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + 48000); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
				w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(24000); w.Write(48000); w.Write((short)2); w.Write((short)16);
				w.Write(Encoding.ASCII.GetBytes("data")); w.Write(48000); w.Write(new byte[48000]);
			}
			ObteLorFixture.Create("Player", "Player1", "", 0, 2);
			fx.Master.SendCommand("Player1", "AddToPlaylist/" + wav.QSlash());
			fx.Master.SendCommand("Player1", "SetTrackUpdate/TRUE");
			int port = fx.Host.ISConnectHttp.Port;
			// Replies go to every session of the service: a second one, known from its first poll.
			Assert.Equal("", Poll(port, "watcher"));
			UiThread.Invoke(() => System.Windows.Application.Start(new App(), "http://127.0.0.1/SLPlayer.html?ServicePort=" + port + "&UnitName=Player1"));
			MainViewModel main = ViewModelLocator.MainStatic;
			// The proxy is built on a pool thread after Connect; a command before that is dropped.
			var client = (global::SLPlayer.Model.SLPlayerClient)typeof(MainViewModel).GetField("client", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main);
			WaitUntil(() => client.IsConnected);
			UiThread.Invoke(() => main.PlayCommand.Execute(null));
			fx.Master.WaitFor(l => l == "Player1: event\tNewTrack/1/\"p.wav\"");
			string reply = Poll(port, "watcher");
			Assert.Contains("http://tempuri.org/IiSConnectDataServiceContract/Send2Client", reply);
			Assert.Contains("<Data>" + Convert.ToBase64String(Encoding.UTF8.GetBytes("Player1=NewTrack/1/\"p.wav\"")) + "</Data>", reply);
			Action<string> state = st => WaitUntil(() => { fx.Master.SendCommand("Player1", "GetState"); Thread.Sleep(100); return fx.Master.Lines.Contains("Player1: event\tState/\"" + st + "\""); });
			// A channel closed after 20 s without traffic: the next send starts a fresh Connect.
			typeof(global::SLPlayer.Model.SLPlayerClient).GetMethod("Channel_Closed", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(client, new object[] { null, EventArgs.Empty });
			UiThread.Invoke(() => main.PauseCommand.Execute(null));
			WaitUntil(() => client.IsConnected);
			UiThread.Invoke(() => main.PauseCommand.Execute(null));
			state("Pause");
			UiThread.Invoke(() => main.StopCommand.Execute(null));
			state("Stop");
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
