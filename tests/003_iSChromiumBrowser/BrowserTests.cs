using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using iSChromiumBrowser;
using Xunit;

namespace Tests.iSChromiumBrowser
{
	public class BrowserTests
	{
		// The program's NLog.config writes beside the program, here the test output: the tests keep no log.
		static BrowserTests() { NLog.LogManager.Configuration = new NLog.Config.LoggingConfiguration(); }

		/// <summary>Waits until cond, asked on the UI thread, holds.</summary>
		private static void PumpUntil(Func<bool> cond)
		{
			DateTime end = DateTime.Now.AddSeconds(10);
			while (!UiThread.Invoke(cond) && DateTime.Now < end)
				Thread.Sleep(10);
			Assert.True(UiThread.Invoke(cond));
		}

		private static BrowserFrm OpenBrowser()
		{
			return Application.OpenForms.OfType<BrowserFrm>().FirstOrDefault();
		}

		[Fact]
		public void MLCommandsOpenTheBrowserAndWrongCountIsNacked()
		{
			using (var master = new FakeMaster())
			{
				global::iSChromiumBrowser.Properties.Settings.Default["HomeURL"] = "127.0.0.1/home";
				var main = UiThread.Invoke(() => { var m = new iSBrowserMain(); m.Show(); return m; });
				try
				{
					string name = global::iSChromiumBrowser.Properties.Settings.Default.MLName;
					master.SendCommand(name, "ShowBrowser");
					Task<string> notOpen = Task.Run(() => master.WaitFor(l => l.StartsWith(name + ": event\tNack/")));
					PumpUntil(() => notOpen.IsCompleted);
					Assert.Equal(name + ": event\tNack/\"Browser is not open\"", notOpen.Result);
					master.SendCommand(name, "OpenBrowserHome");
					PumpUntil(() => OpenBrowser() != null);
					Assert.Equal("http://127.0.0.1/home", UiThread.Invoke(() => OpenBrowser().browser.Address));

					master.SendCommand(name, "OpenBrowserwithURL/\"http://127.0.0.1/page?a=1\"");
					PumpUntil(() => OpenBrowser().browser.Address == "http://127.0.0.1/page?a=1");

					master.SendCommand(name, "UpdateBrowserURL");
					Task<string> nack = Task.Run(() => master.WaitFor(l => l.StartsWith(name + ": event\tNack/") && l != notOpen.Result));
					PumpUntil(() => nack.IsCompleted);
					Assert.Equal(name + ": event\tNack/\"Invalid parameter count\"", nack.Result);
				}
				finally
				{
					UiThread.Invoke(() =>
					{
						OpenBrowser()?.Hide();
						OpenBrowser()?.Dispose();
						main.Close();
					});
				}
			}
		}

		private static string Shown(string url, string[] blacklist, string[] whitelist)
		{
			return UiThread.Invoke(() =>
			{
				using (var frm = new BrowserFrm(url, blacklist, whitelist, true, true))
				{
					var handle = frm.browser.Handle;
					return frm.browser.Text;
				}
			});
		}

		[Fact]
		public void WhitelistLetsThroughOnlyListedAddressesAndWinsOverBlacklist()
		{
			string[] whitelist = { "", "example.org", "http://127.0.0.1/kiosk/" };
			string[] blacklist = { "example.org" };
			Assert.Equal("http://www.example.org/a", Shown("http://www.example.org/a", blacklist, whitelist));
			Assert.Equal("http://127.0.0.1/kiosk/start", Shown("http://127.0.0.1/kiosk/start", blacklist, whitelist));
			Assert.StartsWith("Blocked", Shown("http://127.0.0.1/other", blacklist, whitelist));
			Assert.StartsWith("Blocked", Shown("http://example.com/", blacklist, new string[0]));
		}

		[Fact]
		public void BlacklistBlocksOnlyListedAddresses()
		{
			string[] blacklist = { "bad.example", "" };
			Assert.StartsWith("Blocked", Shown("https://www.bad.example/x", blacklist, null));
			Assert.Equal("http://good.example/", Shown("http://good.example/", blacklist, null));
			Assert.Equal("http://good.example/", Shown("http://good.example/", new string[0], null));
		}
	}
}
