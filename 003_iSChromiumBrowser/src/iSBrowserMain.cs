/*
 * Main control window that registers this instance on a MasterLink network and exposes one browser
 * window to remote commands. On load it reads the settings and filter lists and names the node. It
 * then creates the MasterLink, subscribes its events, registers the command and event syntax and
 * attaches, in that order. Incoming commands run the fn_ handlers, which check the argument count
 * and the open flag before calling open_Browser or hfn_WindowState on the shared BrowserForm.
 * Connection events switch the radio buttons, status pictures and group boxes, and the traffic box
 * echoes messages when enabled.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using ML_Connection.Net;
using iSChromiumBrowser.Properties;
using NLog;
using iSObjects.Net;
using iSChromiumBrowser;
using System.IO;
using System.Text;
using CefSharp.WinForms;
using CefSharp;


namespace iSChromiumBrowser

{
	public class iSBrowserMain : 
	Form
	{
	  #region Variable

		//iSBrowser
		private MasterLink masterLink;
		/// <summary>
		/// Stays null until the first open command; every later command reuses this same instance.
		/// </summary>
		private BrowserFrm BrowserForm;

		//Browser Setting
		string s_homeURL = "";
		/// <summary>
		/// True until the first open creates BrowserFrm; while true, the window commands answer
		/// an error instead of reaching the null BrowserForm.
		/// </summary>
		bool b_browserisClose = true;
		/// <summary>
		/// Replaced by LoadSettings, which stores null when a list file is missing; BrowserFrm
		/// treats null as "no filter".
		/// </summary>
		string[] _blacklist = new string[] { };
		string[] _witelist = new string[] { };

		/// <summary>
		/// Overwritten from the saved settings on load; the true defaults apply only before
		/// LoadSettings runs.
		/// </summary>
		bool b_blacklist = true;
		bool b_whitelist = true;

		#endregion




		#region Logger
		/// <summary>
		/// Logger object, used for logging information to various targets
		/// </summary>
		static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
		#endregion


		#region Controls
		private GroupBox GBTraffic;
		private TextBox MLLog;
		private CheckBox ShowMLTraffic;
		private GroupBox GBName;
		private TextBox EMLName;
		private Label LMLName;
		private Button BChangeName;
		private GroupBox GBControl;
		private Label LMasterIP;
		private RadioButton rbMaster;
		private RadioButton rbLocal;
		private PictureBox MLLocalPicture;
		private PictureBox MLConnectedPicture;
		#endregion


		private IContainer components = null;

		public iSBrowserMain()
		{
		  this.InitializeComponent();
		}


		#region Form eventhandling
		private void iSBrowserMain_FormClosed(object sender, FormClosedEventArgs e)
		{
			logger.Trace("Closing...");
			logger.Trace("DeinitML");
			// Handlers are removed before DetachMasterlink, so no event arrives on a form that is
			// closing.
			DeinitML(masterLink);

			masterLink.DetachMasterlink();
			logger.Trace("############### Closing ###############");
		}

		private void iSBrowserMain_Load(object sender, EventArgs e)
		{
			// The name of the form iSBrowser plus the last octet of the local IP is used only when
			// no name is saved yet; a local IP ending in .42 gives iSBrowser42.
			string sIP = MasterLink.LocalIP;
			LoadSettings();

			if (string.IsNullOrEmpty(Settings.Default.MLName))
				NameChanged("iSBrowser" + sIP.Substring(sIP.LastIndexOf('.') + 1));
			else
				NameChanged(Settings.Default.MLName);


			// Called before the MasterLink is constructed, presumably so its events reach the UI
			// thread that the handlers below touch.
			MasterLink.SetUISynchronizationContext();
			// Settings.Default.MLName has just been set by NameChanged, so the link starts under
			// the saved or derived name.
			masterLink = new MasterLink(Settings.Default.MLName, "iSChromiumBrowser v1.0", 1336, true);
			InitML(masterLink);
			MLAddSyntax();
			// Attaching comes last, after handlers and the command syntax exist, so nothing can
			// arrive before it can be handled.
			masterLink.AttachMasterlink();
		}



		private void BChangeName_Click(object sender, EventArgs e)
		{
		  // Tag doubles as the edit-mode flag: empty means not editing. The first click shows the
		  // text box and saves the caption "Change" in Tag while the button reads "Ok". The second
		  // click restores the caption, clears Tag and applies the typed name.
		  if (BChangeName.Tag == null || (string) BChangeName.Tag == "")
		  {
			EMLName.Visible = true;
			BChangeName.Tag = (object) BChangeName.Text;
			BChangeName.Text = "Ok";
		  }
		  else
		  {
			EMLName.Visible = false;
			BChangeName.Text = (string) BChangeName.Tag;
			BChangeName.Tag = (object) null;
			this.NameChanged(EMLName.Text);
			this.masterLink.Name = EMLName.Text;
		  }
		}

		/// <summary>
		/// Wired to Click in InitializeComponent, so it runs on a user click and not when Checked
		/// is set in code. Choosing Local disconnects and re-enables the local settings.
		/// </summary>
		private void rbLocal_CheckedChanged(object sender, EventArgs e)
		{
		  this.masterLink.Disconnect();
		  this.GBTraffic.Enabled = true;
		  this.GBControl.Enabled = true;
		  this.GBName.Enabled = true;
		}

		/// <summary>
		/// Choosing iSMaster connects and locks the traffic, control and name groups until the
		/// connection events update the UI.
		/// </summary>
		private void rbMaster_CheckedChanged(object sender, EventArgs e)
		{
		  this.masterLink.Connect();
		  this.GBTraffic.Enabled = false;
		  this.GBControl.Enabled = false;
		  this.GBName.Enabled = false;
		}

		/// <summary>
		/// Keeps the saved setting, the label and the edit box in step and saves at once, so a name
		/// received from the network survives a restart.
		/// </summary>
		private void NameChanged(string newName)
		{
		  Properties.Settings.Default.MLName = newName;
		  this.LMLName.Text = newName;
		  this.EMLName.Text = newName;
		  Properties.Settings.Default.Save();
		}

		private void LoadSettings()
		{
			s_homeURL = fn_HttpCheck(Properties.Settings.Default.HomeURL);

			_blacklist = LoadListArray("Blacklist.txt");
			_witelist = LoadListArray("Whitelist.txt");

			b_blacklist = Properties.Settings.Default.Blacklist_Activ;
			b_whitelist = Properties.Settings.Default.Whitelist_Activ;

		}

		/// <summary>
		/// Reads one entry per line from a file next to the executable, using the system default
		/// encoding.
		/// </summary>
		private string[] LoadListArray(string FileListing)
		{
			string s_FilePath = AppDomain.CurrentDomain.BaseDirectory;
			string[] _list = new string[] { };
			var BlacklistFile = Path.Combine(s_FilePath, FileListing);

			if (!File.Exists(BlacklistFile))
			{
				// A missing file yields null rather than an empty array, which tells BrowserFrm to
				// skip that filter.
				return null;
			}
			_list = File.ReadAllLines(@BlacklistFile, Encoding.Default);

			return _list;
		}

		private string fn_HttpCheck(string Value)
		{
			if (Value.Contains("http"))
				return Value;
			else
				return "http://" + Value;
		}




		/// <summary>
		/// The first call creates BrowserFrm with the URL and the filter lists. Later calls only
		/// load the new URL into the existing browser, so the lists are fixed at creation. If the
		/// constructor throws, the flag stays true and the next call tries again.
		/// </summary>
		private void open_Browser(string URL)
		{
			if (!b_browserisClose)
			{
				BrowserForm.browser.Load(URL);
			}
			else
			{
				BrowserForm = new BrowserFrm(URL, _blacklist, _witelist, b_blacklist, b_whitelist);
			}
			BrowserForm.Show();
			hfn_WindowState(true);
			// Cleared only after a successful Show, which lets the Hide, Show and
			// Foreground/Background commands act on BrowserForm.
			b_browserisClose = false;
		}

		/// <summary>
		/// Foreground raises and maximizes the window; Top decides whether it also stays above
		/// other windows. Background minimizes it, hides it and sets TopMost to Top, false in every
		/// call shown.
		/// </summary>
		private void hfn_WindowState(bool Foreground = true, bool Top = false)
		{
			if (Foreground)
			{
				// Only SetForeground passes Top = true; ShowBrowser and open_Browser pass false,
				// which clears any earlier topmost state.
				BrowserForm.TopMost = Top;
				BrowserForm.Focus();
				BrowserForm.BringToFront();
				BrowserForm.Visible = true;
				BrowserForm.WindowState = FormWindowState.Maximized;
			}
			else
			{
				BrowserForm.WindowState = FormWindowState.Minimized;
				BrowserForm.Visible = false;
				BrowserForm.TopMost = Top;
				BrowserForm.Focus();
				BrowserForm.SendToBack();
			}
		}

		#endregion
		#region iSBrowser Masterlink
		/// <summary>
		/// Subscribes the handlers with the same method groups that DeinitML removes, so the two
		/// must be kept in matching pairs.
		/// </summary>
		private void InitML(
			  MasterLink Masterlink)
		{
		  Masterlink.Registered += new EventHandler<MLEventArgs>(this.myML_Registered);
		  Masterlink.Connected += new EventHandler<MLEventArgs>(this.myML_Connected);
		  Masterlink.Disconnected += new EventHandler<MLEventArgs>(this.myML_Disconnected);
		  Masterlink.NameChanged += new EventHandler<MLEventArgs>(this.myML_NameChanged);
		  Masterlink.ConnectionClosed += new EventHandler(this.myML_ConnectionClosed);
		  Masterlink.HostChanged += new EventHandler<MLEventArgs>(this.myML_HostChanged);
		  Masterlink.DataReceived += new EventHandler<MLDataReceivedArgs>(this.myML_DataReceived);
		  Masterlink.PresentationStarted += new EventHandler(this.myML_PresentationStarted);
		  Masterlink.PresentationStopped += new EventHandler(this.myML_PresentationStopped);
		}

		private void DeinitML(
		  MasterLink Masterlink)
		{
		  Masterlink.Registered -= new EventHandler<MLEventArgs>(this.myML_Registered);
		  Masterlink.Connected -= new EventHandler<MLEventArgs>(this.myML_Connected);
		  Masterlink.Disconnected -= new EventHandler<MLEventArgs>(this.myML_Disconnected);
		  Masterlink.NameChanged -= new EventHandler<MLEventArgs>(this.myML_NameChanged);
		  Masterlink.ConnectionClosed -= new EventHandler(this.myML_ConnectionClosed);
		  Masterlink.HostChanged -= new EventHandler<MLEventArgs>(this.myML_HostChanged);
		  Masterlink.DataReceived -= new EventHandler<MLDataReceivedArgs>(this.myML_DataReceived);
		  Masterlink.PresentationStarted -= new EventHandler(this.myML_PresentationStarted);
		  Masterlink.PresentationStopped -= new EventHandler(this.myML_PresentationStopped);
		}

		/// <summary>
		/// When "Show traffic" is unchecked, messages are dropped, not buffered; checking it later
		/// shows only new traffic.
		/// </summary>
		private void AppendTraffic(string s)
		{
		  if (!this.ShowMLTraffic.Checked)
			return;
		  this.MLLog.AppendText(s + Environment.NewLine);
		}

		/// <summary>
		/// Logs the event, echoes it with the "&lt;-" outgoing marker, then sends it over the link.
		/// </summary>
		public void SendEvent(string Event)
		{
		  logger.Trace("SendEvent: " + Event);
		  AppendTraffic("<- " + Event);
		  masterLink.SendEvent(Event);
		}

		/// <summary>
		/// Connects as soon as registration is confirmed, with no user action needed.
		/// </summary>
		private void myML_Registered(object sender, MLEventArgs e)
		{
			AppendTraffic("Registered");
		  Debug.Assert(sender != null && sender is MasterLink);
		  MasterLink masterLink = sender as MasterLink;
		  masterLink.Connect();
		}

		private void myML_Connected(object sender, MLEventArgs e)
		{
		  AppendTraffic("Connected");
		  Debug.Assert(sender != null && sender is MasterLink);
		  MasterLink masterLink = sender as MasterLink;
		  // Locks all three groups, then Connected re-enables GBControl, so only the
		  // Local/iSMaster choice stays usable while connected.
		  GBTraffic.Enabled = false;
		  GBControl.Enabled = false;
		  GBName.Enabled = false;
		  this.Connected(masterLink.Master);

		}

		private void myML_Disconnected(object sender, MLEventArgs e)
		{
		  AppendTraffic("Disconnected: " + e.Data ?? string.Empty);
		  Debug.Assert(sender != null && sender is MasterLink);
		  MasterLink masterLink = sender as MasterLink;
		  this.Disconnected();
		}

		private void myML_ConnectionClosed(object sender, EventArgs e)
		{
		  AppendTraffic("Connection closed");
		  Debug.Assert(sender != null && sender is MasterLink);
		  MasterLink masterLink = sender as MasterLink;
		  this.Disconnected();
		}

		private void myML_NameChanged(object sender, MLEventArgs e)
		{
		  AppendTraffic("Name changed to " + e.Data);
		  Debug.Assert(sender != null && sender is MasterLink);
		  MasterLink masterLink = sender as MasterLink;
		  this.NameChanged(e.Data);
		}

		/// <summary>
		/// Reuses Connected so the label shows the new master.
		/// </summary>
		private void myML_HostChanged(object sender, MLEventArgs e)
		{
		  AppendTraffic("Host changed to " + e.Data);
		  Debug.Assert(sender != null && sender is MasterLink);
		  MasterLink masterLink = sender as MasterLink;
		  this.Connected(masterLink.Master);
		}

		private void myML_PresentationStarted(object sender, EventArgs e)
		{
		  AppendTraffic("PresentationStarted");
		  Debug.Assert(sender != null && sender is MasterLink);
		  MasterLink masterLink = sender as MasterLink;
			// Minimizes this control window, not the browser window.
			this.WindowState = FormWindowState.Minimized;
		}

		private void myML_PresentationStopped(object sender, EventArgs e)
		{
		  AppendTraffic("PresentationStopped");
		  Debug.Assert(sender != null && sender is MasterLink);
		  MasterLink masterLink = sender as MasterLink;
		}

		/// <summary>
		/// Only logs and echoes incoming data with the "-&gt;" marker; commands reach the fn_
		/// handlers registered in MLAddCommands.
		/// </summary>
		private void myML_DataReceived(object sender, MLDataReceivedArgs e)
		{
		  logger.Trace("DataReceived: " + e.Data);
		  AppendTraffic("-> " + e.Data);
		  Debug.Assert(sender != null && sender is MasterLink);
		  MasterLink masterLink = sender as MasterLink;
	    }

		private void Connected(string Name)
		{
		  MLLocalPicture.Visible = false;
		  MLConnectedPicture.Visible = true;
		  LMasterIP.Visible = true;
		  LMasterIP.Text = Name;
		  this.GBControl.Enabled = true;
		  // Click handlers are detached while the radio states are set and reattached afterwards,
		  // so this UI update cannot call Connect or Disconnect.
		  this.rbLocal.Click -= new EventHandler(this.rbLocal_CheckedChanged);
		  this.rbMaster.Click -= new EventHandler(this.rbMaster_CheckedChanged);
		  this.rbLocal.Checked = false;
		  this.rbMaster.Checked = true;
		  this.rbLocal.Click += new EventHandler(this.rbLocal_CheckedChanged);
		  this.rbMaster.Click += new EventHandler(this.rbMaster_CheckedChanged);
		  // Renaming is blocked while connected; Disconnected enables it again.
		  this.BChangeName.Enabled = false;
		}

		/// <summary>
		/// Mirrors Connected: it shows the local picture, hides the master label and selects Local
		/// with the Click handlers detached.
		/// </summary>
		private void Disconnected()
		{
		  MLLocalPicture.Visible = true;
		  MLConnectedPicture.Visible = false;
		  LMasterIP.Visible = false;
		  this.GBControl.Enabled = true;
		  this.rbLocal.Click -= new EventHandler(this.rbLocal_CheckedChanged);
		  this.rbMaster.Click -= new EventHandler(this.rbMaster_CheckedChanged);
		  this.rbLocal.Checked = true;
		  this.rbMaster.Checked = false;
		  this.rbLocal.Click += new EventHandler(this.rbLocal_CheckedChanged);
		  this.rbMaster.Click += new EventHandler(this.rbMaster_CheckedChanged);
		  this.BChangeName.Enabled = true;
		}

		private void MLAddSyntax()
		{
			MLAddCommands();
			MLAddEvents();
		}

		private void MLAddCommands()
		{
		    // Each command binds a name, an argument syntax (null for none, "/[STRING]" for one
		    // string), a help text and a handler that returns 0 on success or -1 with Error set.
		    MLCommand viewCmd = new MLCommand(null, "OpenBrowserHome", null, "OpenBrowserHome", new MLCommand.MLCommandHandler(fn_Open_Browser_with_HomeURL));
			this.masterLink.AddCommand(viewCmd);

			viewCmd = new MLCommand(null, "OpenBrowserwithURL", "/[STRING]", "Open_Browser_with_URL (Parameter: 1. URL)", new MLCommand.MLCommandHandler(fn_Open_Browser_with_URL));
			this.masterLink.AddCommand(viewCmd);

			viewCmd = new MLCommand(null, "HideBrowser", null, "Hide_Browser", new MLCommand.MLCommandHandler(fn_Hide_Browser));
			this.masterLink.AddCommand(viewCmd);

			viewCmd = new MLCommand(null, "ShowBrowser", null, "Show_Browser", new MLCommand.MLCommandHandler(fn_Show_Browser));
			this.masterLink.AddCommand(viewCmd);

			// Identical in effect to OpenBrowserwithURL: both call open_Browser, so updating also
			// creates and shows the browser if it is not open yet.
			viewCmd = new MLCommand(null, "UpdateBrowserURL", "/[STRING]", "Update_Browser_URL (Parameter: 1. URL)", new MLCommand.MLCommandHandler(fn_Update_Browser_URL));
			this.masterLink.AddCommand(viewCmd);

			viewCmd = new MLCommand(null, "SetForeground", null, "SetForeground", new MLCommand.MLCommandHandler(fn_Set_Foreground));
			this.masterLink.AddCommand(viewCmd);

			viewCmd = new MLCommand(null, "SetBackground", null, "SetBackground", new MLCommand.MLCommandHandler(fn_Set_Background));
			this.masterLink.AddCommand(viewCmd);

		}
		private void MLAddEvents()
		{
		  // Nack is registered twice, with one and with two string parameters, so either form can
		  // be sent.
		  MLEvent mlEvent = new MLEvent(null, "Nack", "/[STRING]", "Fehlermeldung");
		  this.masterLink.AddEvent(mlEvent);
		  mlEvent = new MLEvent(null, "Nack", "/[STRING]/[STRING]", "Fehlermeldung");
		  this.masterLink.AddEvent(mlEvent);
		  mlEvent = new MLEvent(null, "Ack", "/[STRING]", "Server name");
		  this.masterLink.AddEvent(mlEvent);
		}

		#endregion

		#region
		/////////Command Handler
		private int fn_Open_Browser_with_HomeURL(MasterLink sender, MLCommandArgs mlcommandargs)
		{
			logger.Trace("Enter fn_Open_Browser_with_HomeURL");

			try
			{

				// A count of 1 matches a command with no parameters; the home URL comes from the
				// settings read at load.
				if (mlcommandargs.Count != 1)
				{
					mlcommandargs.Error = "Invalid parameter count";
					return -1;
				}

				// No open check is needed, because open_Browser creates the form when none exists.
				open_Browser(s_homeURL);
				return 0;
			}
			finally
			{
				logger.Trace("Leave fn_Open_Browser_with_HomeURL");
			}
		}
		private int fn_Open_Browser_with_URL(MasterLink sender, MLCommandArgs mlcommandargs)
		{
			logger.Trace("Enter fn_Open_Browser_with_URL");

			try
			{

				// A count of 2 matches the "/[STRING]" syntax; the URL is read at index 1 and
				// passed through Slash.QDeSlash before loading.
				if (mlcommandargs.Count != 2)
				{
					mlcommandargs.Error = "Invalid parameter count";
					return -1;
				}

				open_Browser(Slash.QDeSlash(mlcommandargs[1]));
				return 0;
			}
			finally
			{
				logger.Trace("Leave fn_Open_Browser_with_URL");
			}
		}
		private int fn_Hide_Browser(MasterLink sender, MLCommandArgs mlcommandargs)
		{
			logger.Trace("Enter fn_Hide_Browser");

			try
			{

				if (mlcommandargs.Count != 1)
				{
					mlcommandargs.Error = "Invalid parameter count";
					return -1;
				}
				// Guards against the null BrowserForm; the caller receives this Error text with
				// the -1 result.
				if (b_browserisClose)
				{
					mlcommandargs.Error = "Browser is not open";
					return -1;
				}


				// Hide and SetBackground send the same request.
				hfn_WindowState(false);

				return 0;
			}
			finally
			{
				logger.Trace("Leave fn_Hide_Browser");
			}
		}

		private int fn_Show_Browser(MasterLink sender, MLCommandArgs mlcommandargs)
		{
			logger.Trace("Enter fn_Show_Browser");

			try
			{

				if (mlcommandargs.Count != 1)
				{
					mlcommandargs.Error = "Invalid parameter count";
					return -1;
				}
				if (b_browserisClose)
				{
					mlcommandargs.Error = "Browser is not open";
					return -1;
				}

				// Restores a hidden or minimized browser to maximized without making it topmost.
				hfn_WindowState(true);
				return 0;
			}
			finally
			{
				logger.Trace("Leave fn_Show_Browser");
			}
		}
		private int fn_Update_Browser_URL(MasterLink sender, MLCommandArgs mlcommandargs)
		{
			logger.Trace("Enter fn_Update_Browser_URL");

			try
			{

				if (mlcommandargs.Count != 2)
				{
					mlcommandargs.Error = "Invalid parameter count";
					return -1;
				}

				open_Browser(Slash.QDeSlash(mlcommandargs[1]));

				return 0;
			}
			finally
			{
				logger.Trace("Leave fn_Update_Browser_URL");
			}
		}

		private int fn_Set_Foreground(MasterLink sender, MLCommandArgs mlcommandargs)
		{
			logger.Trace("Enter fn_Set_Foreground");

			try
			{

				if (mlcommandargs.Count != 1)
				{
					mlcommandargs.Error = "Invalid parameter count";
					return -1;
				}
				if (b_browserisClose)
				{
					mlcommandargs.Error = "Browser is not open";
					return -1;
				}

				// Same as ShowBrowser, but the window also stays above other windows until a later
				// Show or Background call clears TopMost.
				hfn_WindowState(true, true);

				return 0;
			}
			finally
			{
				logger.Trace("Leave fn_Set_Foreground");
			}
		}

		private int fn_Set_Background(MasterLink sender, MLCommandArgs mlcommandargs)
		{
			logger.Trace("Enter fn_Set_Background");

			try
			{

				if (mlcommandargs.Count != 1)
				{
					mlcommandargs.Error = "Invalid parameter count";
					return -1;
				}
				if (b_browserisClose)
				{
					mlcommandargs.Error = "Browser is not open";
					return -1;
				}


				hfn_WindowState(false);

				return 0;
			}
			finally
			{
				logger.Trace("Leave fn_Set_Background");
			}
		}
		#endregion

		/// <summary>
		/// Disposes only the designer component container; the MasterLink is detached in FormClosed
		/// instead.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
		  if (disposing && components != null)
		  {
			components.Dispose();
		  }
		  base.Dispose(disposing);
		}

		/// <summary>
		/// Designer-style layout: the two status pictures share one position, and
		/// Connected/Disconnected toggle which one is visible. The placeholder label texts are
		/// replaced at load or on connect. Equal minimum and maximum sizes fix the window size.
		/// </summary>
		private void InitializeComponent()
		{
		  ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof (iSBrowserMain));
		  this.GBTraffic = new GroupBox();
		  this.MLLog = new TextBox();
		  this.ShowMLTraffic = new CheckBox();
		  this.GBName = new GroupBox();
		  this.EMLName = new TextBox();
		  this.LMLName = new Label();
		  this.BChangeName = new Button();
		  this.GBControl = new GroupBox();
		  this.LMasterIP = new Label();
		  this.rbMaster = new RadioButton();
		  this.rbLocal = new RadioButton();
		  this.MLLocalPicture = new PictureBox();
		  this.MLConnectedPicture = new PictureBox();
		  this.GBTraffic.SuspendLayout();
		  this.GBName.SuspendLayout();
		  this.GBControl.SuspendLayout();
		  ((ISupportInitialize) this.MLLocalPicture).BeginInit();
		  ((ISupportInitialize) this.MLConnectedPicture).BeginInit();
		  this.SuspendLayout();
		  this.GBTraffic.Controls.Add((Control) this.MLLog);
		  this.GBTraffic.Controls.Add((Control) this.ShowMLTraffic);
		  this.GBTraffic.Location = new Point(12, 12);
		  this.GBTraffic.Name = "GBTraffic";
		  this.GBTraffic.Size = new Size(234, 235);
		  this.GBTraffic.TabIndex = 75;
		  this.GBTraffic.TabStop = false;
		  this.GBTraffic.Text = " Traffic ";
		  this.MLLog.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
		  this.MLLog.BackColor = SystemColors.Control;
		  this.MLLog.BorderStyle = BorderStyle.None;
		  this.MLLog.Enabled = false;
		  this.MLLog.Location = new Point(6, 19);
		  this.MLLog.Multiline = true;
		  this.MLLog.Name = "MLLog";
		  this.MLLog.ReadOnly = true;
		  this.MLLog.Size = new Size(221, 179);
		  this.MLLog.TabIndex = 1;
		  this.ShowMLTraffic.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
		  this.ShowMLTraffic.AutoSize = true;
		  this.ShowMLTraffic.Location = new Point(7, 212);
		  this.ShowMLTraffic.Name = "ShowMLTraffic";
		  this.ShowMLTraffic.Size = new Size(82, 17);
		  this.ShowMLTraffic.TabIndex = 0;
		  this.ShowMLTraffic.Text = "Show traffic";
		  this.ShowMLTraffic.UseVisualStyleBackColor = true;
		  this.GBName.Controls.Add((Control) this.EMLName);
		  this.GBName.Controls.Add((Control) this.LMLName);
		  this.GBName.Controls.Add((Control) this.BChangeName);
		  this.GBName.Location = new Point(12, 253);
		  this.GBName.Name = "GBName";
		  this.GBName.Size = new Size(234, 76);
		  this.GBName.TabIndex = 74;
		  this.GBName.TabStop = false;
		  this.GBName.Text = " Name ";
		  this.EMLName.Location = new Point(75, 16);
		  this.EMLName.Name = "EMLName";
		  this.EMLName.Size = new Size(152, 20);
		  this.EMLName.TabIndex = 2;
		  this.EMLName.Visible = false;
		  this.LMLName.Location = new Point(6, 20);
		  this.LMLName.Name = "LMLName";
		  this.LMLName.Size = new Size(64, 13);
		  this.LMLName.TabIndex = 1;
		  this.LMLName.Text = "iSGBVideoConverter";
		  this.BChangeName.Location = new Point(152, 42);
		  this.BChangeName.Name = "BChangeName";
		  this.BChangeName.Size = new Size(75, 23);
		  this.BChangeName.TabIndex = 0;
		  this.BChangeName.Text = "Change";
		  this.BChangeName.UseVisualStyleBackColor = true;
		  this.BChangeName.Click += new EventHandler(this.BChangeName_Click);
		  this.GBControl.Controls.Add((Control) this.LMasterIP);
		  this.GBControl.Controls.Add((Control) this.rbMaster);
		  this.GBControl.Controls.Add((Control) this.rbLocal);
		  this.GBControl.Location = new Point(12, 335);
		  this.GBControl.Name = "GBControl";
		  this.GBControl.Size = new Size(151, 77);
		  this.GBControl.TabIndex = 73;
		  this.GBControl.TabStop = false;
		  this.GBControl.Text = " Control ";
		  this.LMasterIP.Font = new Font("Microsoft Sans Serif", 6.75f, FontStyle.Regular, GraphicsUnit.Point, (byte) 0);
		  this.LMasterIP.Location = new Point(71, 59);
		  this.LMasterIP.Name = "LMasterIP";
		  this.LMasterIP.Size = new Size(74, 12);
		  this.LMasterIP.TabIndex = 2;
		  this.LMasterIP.Text = "192.168.100.106";
		  this.LMasterIP.TextAlign = ContentAlignment.MiddleRight;
		  this.LMasterIP.Visible = false;
		  this.rbMaster.AutoSize = true;
		  this.rbMaster.Location = new Point(10, 43);
		  this.rbMaster.Name = "rbMaster";
		  this.rbMaster.Size = new Size(66, 17);
		  this.rbMaster.TabIndex = 1;
		  this.rbMaster.Text = "iSMaster";
		  this.rbMaster.UseVisualStyleBackColor = true;
		  this.rbMaster.Click += new EventHandler(this.rbMaster_CheckedChanged);
		  this.rbLocal.AutoSize = true;
		  this.rbLocal.Checked = true;
		  this.rbLocal.Location = new Point(10, 20);
		  this.rbLocal.Name = "rbLocal";
		  this.rbLocal.Size = new Size(51, 17);
		  this.rbLocal.TabIndex = 0;
		  this.rbLocal.TabStop = true;
		  this.rbLocal.Text = "Local";
		  this.rbLocal.UseVisualStyleBackColor = true;
		  this.rbLocal.Click += new EventHandler(this.rbLocal_CheckedChanged);
		  this.MLLocalPicture.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		  this.MLLocalPicture.Image = (Image) Properties.Resources.iS;
		  this.MLLocalPicture.Location = new Point(169, 335);
		  this.MLLocalPicture.Name = "MLLocalPicture";
		  this.MLLocalPicture.Size = new Size(77, 77);
		  this.MLLocalPicture.TabIndex = 76;
		  this.MLLocalPicture.TabStop = false;
		  this.MLConnectedPicture.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		  this.MLConnectedPicture.Image = (Image) Properties.Resources.iS_Connect;
		  this.MLConnectedPicture.Location = new Point(169, 335);
		  this.MLConnectedPicture.Name = "MLConnectedPicture";
		  this.MLConnectedPicture.Size = new Size(77, 77);
		  this.MLConnectedPicture.TabIndex = 77;
		  this.MLConnectedPicture.TabStop = false;
		  this.MLConnectedPicture.Visible = false;
		  this.AutoScaleDimensions = new SizeF(6f, 13f);
		  this.AutoScaleMode = AutoScaleMode.Font;
		  this.ClientSize = new Size(267, 421);
		  this.Controls.Add((Control) this.MLLocalPicture);
		  this.Controls.Add((Control) this.MLConnectedPicture);
		  this.Controls.Add((Control) this.GBTraffic);
		  this.Controls.Add((Control) this.GBName);
		  this.Controls.Add((Control) this.GBControl);
		  this.Icon = (Icon) componentResourceManager.GetObject("$this.Icon");
		  this.MaximizeBox = false;
		  this.MaximumSize = new Size(283, 465);
		  this.MinimizeBox = false;
		  this.MinimumSize = new Size(283, 465);
		  this.Name = "iSBrowserMain";
		  this.Text = "iSChromiumBrowser";
		  this.FormClosed += new FormClosedEventHandler(this.iSBrowserMain_FormClosed);
		  this.Load += new EventHandler(this.iSBrowserMain_Load);
		  this.GBTraffic.ResumeLayout(false);
		  this.GBTraffic.PerformLayout();
		  this.GBName.ResumeLayout(false);
		  this.GBName.PerformLayout();
		  this.GBControl.ResumeLayout(false);
		  this.GBControl.PerformLayout();
		  ((ISupportInitialize) this.MLLocalPicture).EndInit();
		  ((ISupportInitialize) this.MLConnectedPicture).EndInit();
		  this.ResumeLayout(false);
		}
	}
}
