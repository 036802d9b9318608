/*
 * Hosts one ChromiumWebBrowser that fills the form and configures it for unattended display. The
 * constructor builds the browser with its start URL. It installs handlers that auto-confirm
 * JavaScript dialogs and suppress popups. It also attaches a resource filter: the whitelist if it
 * is present and active, otherwise the blacklist under the same condition, and no filter when
 * neither applies. Keyboard events go through keyDown to inputHandling, whose body is empty, as
 * are the console and status handlers. Closing the form disposes the browser and ends the whole
 * application, so the host window creates it only once per run.
 */
using System;
using System.Windows.Forms;
using iSChromiumBrowser.Properties;
using CefSharp;
using CefSharp.WinForms;
using NLog;
using iSObjects.Net;

namespace iSChromiumBrowser

{
	public partial class BrowserFrm : Form
	{
		#region Variable

		static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

		#endregion



		public BrowserFrm(string URL, string[] blacklist, string[] whitelist, bool bBlacklist, bool bWhitelist)
		{
			InitializeComponent();
			// Lets the form see key events before the docked browser does, so the form-level KeyUp
			// subscription below can fire.
			KeyPreview = true;
			InitializeChromium(URL, blacklist, whitelist, bBlacklist, bWhitelist);

		}

		public ChromiumWebBrowser browser;

		protected override void OnClosed(EventArgs e)
		{
			try
			{
				// The browser is disposed before Application.Exit ends the message loop, which
				// also closes the main iSBrowserMain window.
				this.browser.Dispose();
				Application.Exit();
			}
			catch (Exception ex)
			{
			}
		}

		#region OnEvents
		private void inputHandling(KeyEventArgs e)
		{
		}

		#endregion
		private void InitializeChromium(string URL, string[] blacklist, string[] whitelist, bool bBlacklistActive, bool bWhitelistActive)
		{
			try
			{
				browser = new ChromiumWebBrowser(URL);
				this.Controls.Add(browser);
				browser.StatusMessage += OnBrowserStatusMessage;
				browser.Name = "Browser";
				browser.Dock = DockStyle.Fill;
				browser.ConsoleMessage += OnBrowserConsoleMessage;
				browser.JsDialogHandler = new JsDialogHandler();
				browser.LifeSpanHandler = new PopupHandler();
				// The form's KeyUp event is routed to the handler named keyDown.
				browser.KeyPress += new KeyPressEventHandler(keyPress);
				this.KeyUp += new KeyEventHandler(keyDown);

				// The whitelist wins when both lists are usable; a null list means its file was
				// missing, and that filter is skipped.
				if (whitelist != null && bWhitelistActive)
				{
					browser.ResourceHandlerFactory = new WhitelistResourceHandlerFactory(whitelist);
				}
				else if (blacklist != null && bBlacklistActive)
				{
					browser.ResourceHandlerFactory = new BlacklistResourceHandlerFactory(blacklist);
				}
			}
			catch (Exception ex)
			{
		
				logger.Error("InitializeChromium : " + ex.Message);
				// Rethrowing makes the constructor fail, so the caller never receives a
				// half-configured form.
				throw;
			}
		}

		#region Keyboard-Eventhandler

		private void keyPress(object Sender, KeyPressEventArgs e)
		{
		}

		private void keyDown(object Sender, KeyEventArgs e)
		{
			
			try
			{
				
				inputHandling(e);
			}
			catch (Exception ex)
			{
				logger.Error("keyDown : " + ex.Message);
				throw;
			}
		}
		#endregion

		#region OnEvents
		private void OnBrowserConsoleMessage(object sender, ConsoleMessageEventArgs args)
		{
		}

		private void OnBrowserStatusMessage(object sender, StatusMessageEventArgs e)
		{
		}
	#endregion


	}
}
