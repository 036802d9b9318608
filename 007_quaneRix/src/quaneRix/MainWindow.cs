/*
 * Runs a desktop window that joins a MasterLink control network and bridges its text commands to
 * Open Sound Control over UDP, defining DEBUG so the Debug.Assert checks in this file stay active
 * in every build. When the form is shown it settles a name, creates the MasterLink, hooks its
 * events, registers the command and event syntax, and only then attaches. Commands build and send
 * OSC messages through per-ID device handlers kept in a dictionary, and configure a single OSC
 * server whose incoming messages are turned back into ReceivedOSCMessage events on the link.
 * Connection events switch the status picture and radio buttons, and closing the form unhooks the
 * handlers before detaching.
 */
#define DEBUG

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using System.Diagnostics;

using ML_Connection.Net;
using BespokeOSC = Bespoke.Common.Osc;
using iSObjects.Net;

namespace quaneRix
{
	public class MainWindow : System.Windows.Forms.Form
	{
		/// <summary>
		/// Created in MainForm_Shown, so it is null until the form has been shown; every command
		/// handler, button handler and SendEvent relies on it.
		/// </summary>
		private MasterLink masterLink;
		/// <summary>
		/// The one OSC receiver; each InitOSCUdpReceiver replaces it, and it stays null until the
		/// first such call, which the receiver commands check for.
		/// </summary>
		private BespokeOSC.OscServer oscReceiver;
		/// <summary>
		/// Outgoing OSC targets keyed by the ID text of the commands, compared case-sensitively;
		/// redefining an ID closes and replaces its old handler.
		/// </summary>
		private Dictionary<string, OSCDeviceHandlerUdp> oscDevices;

		private System.Windows.Forms.PictureBox MLLocalPicture;
		private System.Windows.Forms.PictureBox MLConnectedPicture;
		private System.Windows.Forms.GroupBox GBControl;
		private System.Windows.Forms.RadioButton rbMaster;
		private System.Windows.Forms.RadioButton rbLocal;
		private System.Windows.Forms.GroupBox GBName;
		private System.Windows.Forms.TextBox EMLName;
		private System.Windows.Forms.Label LMLName;
		private System.Windows.Forms.Button BChangeName;
		private System.Windows.Forms.GroupBox GBTraffic;
		private System.Windows.Forms.TextBox MLLog;
		private System.Windows.Forms.CheckBox ShowMLTraffic;
		private System.Windows.Forms.Label LMasterIP;
		private System.Windows.Forms.TextBox DebugLog;
		private System.Windows.Forms.CheckBox ShowDebugLog;
		private System.Windows.Forms.Button BSend;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ComboBox CBTestCommands;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.ComponentModel.IContainer components = null;

        public MainWindow()
        {
			// Required for Window Form Designer support
			InitializeComponent();
			// OSC puts numbers on the wire in big-endian order, so the library flag is cleared
			// before any packet is built or parsed.
			BespokeOSC.OscPacket.LittleEndianByteOrder = false;
			
			oscDevices = new Dictionary<string, OSCDeviceHandlerUdp>();
			// The edit box is moved onto the label's spot so the name can be edited in place;
			// BChangeName_Click toggles which of the two is visible.
			EMLName.Left = LMLName.Left;
			EMLName.Visible = false;
			// Both get the group width minus a margin on each side: with GBName 169 wide and Left
			// 6, the width is 169 - 2 * 6 = 157.
			LMLName.Width = EMLName.Width = GBName.Width - 2 * EMLName.Left;
			LMasterIP.Visible = false;
		}
		
		private void MainForm_Shown(object sender, EventArgs e)
		{
			string ip = MasterLink.LocalIP;
			if (string.IsNullOrEmpty(Properties.Settings.Default.MLName))
				NameChanged("quaneRix_" + ip.Substring(ip.LastIndexOf('.')+1));
			else
				NameChanged(Properties.Settings.Default.MLName);

			// Called before the MasterLink is constructed, while still on the UI thread inside the
			// Shown handler.
			MasterLink.SetUISynchronizationContext ();
			
			// NameChanged above has already written the setting, so this reads the name just
			// chosen, including the generated default.
			masterLink = new MasterLink (Properties.Settings.Default.MLName, "quaneRix v1.0", 1327, true);
			// Handlers, commands and events are all in place before AttachMasterlink, so anything
			// raised during attach already reaches them.
			InitML(masterLink);
			
			MLAddSyntax();
			
			masterLink.AttachMasterlink();
		}

		private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Handlers are removed first, so events raised while detaching no longer touch the
			// controls of the closing form.
			DeinitML(masterLink);
			masterLink.DetachMasterlink ();
		}
		
		private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
		{
		}
		
		/// <summary>
		/// Hooks all nine MasterLink events; DeinitML must remove the same set, or the link keeps a
		/// reference to this form.
		/// </summary>
		private void InitML(MasterLink Masterlink)
		{
			Masterlink.Registered 		  += new EventHandler<MLEventArgs> (myML_Registered);
			Masterlink.Connected 		  += new EventHandler<MLEventArgs> (myML_Connected);
			Masterlink.Disconnected 	  += new EventHandler<MLEventArgs> (myML_Disconnected);
			Masterlink.NameChanged 		  += new EventHandler<MLEventArgs> (myML_NameChanged);
			Masterlink.ConnectionClosed   += new EventHandler 			  (myML_ConnectionClosed);
			Masterlink.HostChanged 		  += new EventHandler<MLEventArgs> (myML_HostChanged);
			Masterlink.DataReceived 	  += new EventHandler<MLDataReceivedArgs> (myML_DataReceived);
			Masterlink.PresentationStarted+= new EventHandler				(myML_PresentationStarted);
			Masterlink.PresentationStopped+= new EventHandler				(myML_PresentationStopped);
		}

		/// <summary>
		/// Removing with a freshly created delegate works because delegate equality compares target
		/// and method, not instance.
		/// </summary>
		private void DeinitML(MasterLink Masterlink)
		{
			Masterlink.Registered 			-= new EventHandler<MLEventArgs> (myML_Registered);
			Masterlink.Connected 			-= new EventHandler<MLEventArgs> (myML_Connected);
			Masterlink.Disconnected 		-= new EventHandler<MLEventArgs> (myML_Disconnected);
			Masterlink.NameChanged 			-= new EventHandler<MLEventArgs> (myML_NameChanged);
			Masterlink.ConnectionClosed		-= new EventHandler 			 (myML_ConnectionClosed);
			Masterlink.HostChanged 			-= new EventHandler<MLEventArgs> (myML_HostChanged);
			Masterlink.DataReceived 		-= new EventHandler<MLDataReceivedArgs> (myML_DataReceived);
			Masterlink.PresentationStarted 	-= new EventHandler				 (myML_PresentationStarted);
			Masterlink.PresentationStopped 	-= new EventHandler				 (myML_PresentationStopped);
		}
		
		
		/// <summary>
		/// May be called from threads other than the UI thread; Invoke re-runs the method on the UI
		/// thread and blocks the caller until it has run. Lines are dropped, not buffered, while
		/// the box is unchecked.
		/// </summary>
		private void LogDebug(string s)
		{
			if (InvokeRequired)
			{
				Invoke(new Action<string>(LogDebug), s);
			}
			else
			{
				if (ShowDebugLog.Checked)
					DebugLog.AppendText(s + Environment.NewLine);
			}
		}

		/// <summary>
		/// Same marshalling as LogDebug for the traffic box; while "Show traffic" is off, nothing
		/// is kept.
		/// </summary>
		private void AppendTraffic(string s)
		{
			if (InvokeRequired)
			{
				Invoke(new Action<string>(AppendTraffic), s);
			}
			else
			{
				if (ShowMLTraffic.Checked)
					MLLog.AppendText(s + Environment.NewLine);
			}
		}
		
		
		/// <summary>
		/// Outgoing traffic is marked "&lt;-", incoming "-&gt;". Only the logging is marshalled;
		/// masterLink.SendEvent runs on whatever thread called, including the OSC receiver's.
		/// </summary>
		public void SendEvent(string Event)
		{
			AppendTraffic("<- " + Event);
			masterLink.SendEvent (Event);
		}
		
		/// <summary>
		/// Registration leads straight into a connection attempt on the same link.
		/// </summary>
		private void myML_Registered (object sender, MLEventArgs e)
		{
			AppendTraffic("Registered");
			Debug.Assert (sender != null && sender is MasterLink);
			
			MasterLink sklave = sender as MasterLink;
			sklave.Connect ();
		}

		private void myML_Connected (object sender, MLEventArgs e)
		{
			AppendTraffic("Connected");
			
			Debug.Assert (sender != null && sender is MasterLink);
			MasterLink sklave = sender as MasterLink;
			// The link's Master text becomes the label under the radio buttons.
			Connected(sklave.Master);
		}
		
		private void myML_Disconnected (object sender, MLEventArgs e)
		{
			AppendTraffic("Disconnected: " + e.Data ?? string.Empty);
			
			Debug.Assert (sender != null && sender is MasterLink);
			MasterLink sklave = sender as MasterLink;
			Disconnected();
		}

		private void myML_ConnectionClosed (object sender, EventArgs e)
		{
			AppendTraffic("Connection closed");
			
			Debug.Assert (sender != null && sender is MasterLink);
			MasterLink sklave = sender as MasterLink;
			// A closed connection is shown the same way as a disconnect.
			Disconnected();
		}
		
		private void myML_NameChanged (object sender, MLEventArgs e)
		{
			AppendTraffic("Name changed to " + e.Data);
			
			Debug.Assert (sender != null && sender is MasterLink);
			MasterLink sklave = sender as MasterLink;
			
            // The name from the link is saved and shown but not sent back to the link.
            NameChanged(e.Data);
		}
		
		private void myML_HostChanged (object sender, MLEventArgs e)
		{
			AppendTraffic("Host changed to " + e.Data);
			
			Debug.Assert (sender != null && sender is MasterLink);
			MasterLink sklave = sender as MasterLink;
			// A host change reuses Connected so the label shows the new master.
			Connected(sklave.Master);
		}
		
		private void myML_PresentationStarted (object sender, EventArgs e)
		{
			AppendTraffic("PresentationStarted");
			Debug.Assert (sender != null && sender is MasterLink);
			MasterLink sklave = sender as MasterLink;
			// Starting a presentation minimizes the window; stopping only logs and does not
			// restore it.
			WindowState = FormWindowState.Minimized;
		}
		
		private void myML_PresentationStopped (object sender, EventArgs e)
		{
			AppendTraffic("PresentationStopped");
			Debug.Assert (sender != null && sender is MasterLink);
			MasterLink sklave = sender as MasterLink;
		}
		
		private void myML_DataReceived (object sender, MLEventArgs e)
		{
			// Commands are dispatched to their registered handlers; this only records the raw
			// data.
			AppendTraffic("-> " + e.Data);
						
			Debug.Assert (sender != null && sender is MasterLink);
			MasterLink sklave = sender as MasterLink;
		}
		
		/// <summary>
		/// Shows the connected state: the connected picture replaces the local one at the same
		/// spot, and renaming is disabled while connected.
		/// </summary>
		private void Connected(string Name)
		{
			MLLocalPicture.Visible = false;
			MLConnectedPicture.Visible = true;
			
			LMasterIP.Visible = true;
			LMasterIP.Text = Name;
			
			GBControl.Enabled = true;
			// The radio handlers are detached while the buttons are set from code, so
			// rbMaster_CheckedChanged does not call Connect again for a connection that already
			// exists.
			rbLocal.CheckedChanged -= new EventHandler (rbLocal_CheckedChanged);
			rbMaster.CheckedChanged -= new EventHandler (rbMaster_CheckedChanged);
			rbLocal.Checked = false;
			rbMaster.Checked = true;
			rbLocal.CheckedChanged += new EventHandler (rbLocal_CheckedChanged);
			rbMaster.CheckedChanged += new EventHandler (rbMaster_CheckedChanged);
			
			BChangeName.Enabled = false;
		}
		
		/// <summary>
		/// Mirrors Connected; with the handlers attached, checking rbLocal here would call
		/// Disconnect from inside a disconnect event.
		/// </summary>
		private void Disconnected()
		{
			MLLocalPicture.Visible = true;
			MLConnectedPicture.Visible = false;
			LMasterIP.Visible = false;

			GBControl.Enabled = true;
			rbLocal.CheckedChanged -= new EventHandler (rbLocal_CheckedChanged);
			rbMaster.CheckedChanged -= new EventHandler (rbMaster_CheckedChanged);
			rbLocal.Checked = true;
			rbMaster.Checked = false;
			rbLocal.CheckedChanged += new EventHandler (rbLocal_CheckedChanged);
			rbMaster.CheckedChanged += new EventHandler (rbMaster_CheckedChanged);
			
			BChangeName.Enabled = true;
		}
		
		
		/// <summary>
		/// Only updates settings and the two name controls; renaming the link itself is left to
		/// BChangeName_Click.
		/// </summary>
		private void NameChanged(string newName)
		{
			// display and save new name
			Properties.Settings.Default.MLName = newName;
			// Label and edit box are kept equal so entering edit mode starts from the current
			// name.
			LMLName.Text = newName;
			EMLName.Text = newName;
			
			// Saved at once so the name survives a restart and is read again by MainForm_Shown.
			Properties.Settings.Default.Save();
		}
		
		
		private void MLAddSyntax()
		{
			MLAddCommands ();
			MLAddEvents ();
		}

		/// <summary>
		/// Each command pairs a name with a slash-separated syntax and a handler. The intended OSC
		/// send flow is DefineOSCUdpDevice, then StartOSCMessage, then the SetOSCMessageParam
		/// commands, then SendOSCMessage, all naming the same ID.
		/// </summary>
		private void MLAddCommands()
		{
			MLCommand Command = null;
			
			Command = new MLCommand(null, "DefineOSCUdpDevice", "/[STRING]/[STRING]/[INTEGER]/[BOOL]", "ID, IP, Port, Multicast", new MLCommand.MLCommandHandler(DefineOSCUdpDevice));
			masterLink.AddCommand (Command);

			Command = new MLCommand(null, "StartOSCMessage", "/[STRING]/[STRING]", "ID, OscMethodAddress", new MLCommand.MLCommandHandler(StartOSCMessage));
			masterLink.AddCommand (Command);

			Command = new MLCommand(null, "ClearOSCMessageParams", "/[STRING]", "ID", new MLCommand.MLCommandHandler(ClearOSCMessageParams));
			masterLink.AddCommand (Command);

			Command = new MLCommand(null, "SetOSCMessageParamFloat", "/[STRING]/[INTEGER]/[FLOAT]", "ID, Idx, Wert", new MLCommand.MLCommandHandler(SetOSCMessageParamFloat));
			masterLink.AddCommand (Command);

			Command = new MLCommand(null, "SetOSCMessageParamInt32", "/[STRING]/[INTEGER]/[INTEGER]", "ID, Idx, Wert", new MLCommand.MLCommandHandler(SetOSCMessageParamInt32));
			masterLink.AddCommand (Command);

			Command = new MLCommand(null, "SetOSCMessageParamString", "/[STRING]/[INTEGER]/[STRING]", "ID, Idx, Wert", new MLCommand.MLCommandHandler(SetOSCMessageParamString));
			masterLink.AddCommand (Command);

			Command = new MLCommand(null, "SendOSCMessage", "/[STRING]", "ID", new MLCommand.MLCommandHandler(SendOSCMessage));
			masterLink.AddCommand (Command);
			
			
			// Three syntaxes share one handler, which tells them apart by Params.Count.
			Command = new MLCommand(null, "InitOSCUdpReceiver", "/[INTEGER]", "Port - not multicast", new MLCommand.MLCommandHandler(InitOSCUdpReceiver));
			masterLink.AddCommand (Command);
			Command = new MLCommand(null, "InitOSCUdpReceiver", "/[STRING]/[INTEGER]", "IP, Port - multicast", new MLCommand.MLCommandHandler(InitOSCUdpReceiver));
			masterLink.AddCommand (Command);
			Command = new MLCommand(null, "InitOSCUdpReceiver", "/[STRING]/[INTEGER]/[BOOL]", "IP, Port, Multicast or not - use IP 0.0.0.0 for 'any' interface (only if not multicast)", new MLCommand.MLCommandHandler(InitOSCUdpReceiver));
			masterLink.AddCommand (Command);
			
			Command = new MLCommand(null, "RegisterOSCReceiverMessage", "/[STRING]", "OSC method address", new MLCommand.MLCommandHandler(RegisterOSCReceiverMessage));
			masterLink.AddCommand (Command);

			Command = new MLCommand(null, "UnregisterOSCReceiverMessage", "/[STRING]", "OSC method address", new MLCommand.MLCommandHandler(UnregisterOSCReceiverMessage));
			masterLink.AddCommand (Command);

			// A null syntax registers a command that takes no arguments, which is why its handler
			// expects Count 1.
			Command = new MLCommand(null, "ClearOSCReceiverMessages", null
			                        , string.Empty, new MLCommand.MLCommandHandler(ClearOSCReceiverMessages));
			masterLink.AddCommand (Command);
			

			Command = new MLCommand(null, "FilterRegisteredOSCMessages", "/[BOOL]"
			                        , "enable or disable", new MLCommand.MLCommandHandler(FilterRegisteredOSCMessages));
			masterLink.AddCommand (Command);

			
			// Filled after every command is added, so the test combo box lists the whole set.
			foreach (string thisCommand in masterLink.Commands)
				CBTestCommands.Items.Add(thisCommand);
		}
		
		private void MLAddEvents()
		{
			MLEvent Event = null;

			// The event is extensible: oscReceiver_MessageReceived appends one parameter per OSC
			// address part and per usable argument.
			Event = new MLEvent(null, "ReceivedOSCMessage", "/[STRING]", "'extensible event - is split OSC address and may add arbitrary parameters depending on OSC clients");
			masterLink.AddEvent(Event);

			Event = new MLEvent(null, "Nack", "/[STRING]", "error message");
			masterLink.AddEvent(Event);
			
			Event = new MLEvent(null, "Nack", "/[STRING]/[STRING]", "error message and details");
			masterLink.AddEvent(Event);
		}

		/// <summary>
		/// Handlers return 0 on success and -1 after setting Params.Error. Arguments sit at indices
		/// 1 to 4 here, so Count is 5 with four arguments.
		/// </summary>
		private int DefineOSCUdpDevice(MasterLink sender, MLCommandArgs Params)
		{
			if (Params.Count != 5) 
			{
				Params.Error = "Invalid parameter count";
				return -1;
			}
			string ID;
			try {
				// A failure inside QDeSlash is reported as an invalid ID instead of escaping the
				// handler.
				ID = Params[1].QDeSlash();
			} catch (Exception ex) {
				Params.Error = "Parameter ID invalid";
				return -1;
			}
			
			IPAddress ip;
			try {
				// IPAddress.Parse throws on text that is not an address; the catch turns that into
				// a parameter error.
				ip = IPAddress.Parse(Params[2].QDeSlash());
			} catch (Exception ex) {
				Params.Error = "Parameter IP invalid";
				return -1;
			}
			
			int port;
			if (!int.TryParse(Params[3], out port)) 
			{
				Params.Error = "Parameter Port invalid";
				return -1;
			}
			
			bool multicast;
			// Only the exact uppercase words TRUE and FALSE are accepted; "true" or "1" fails.
			if (Params[4] == "TRUE")
				multicast = true;
			else if (Params[4] == "FALSE")
				multicast = false;
			else {
				Params.Error = "Parameter Multicast invalid";
				return -1;
			}
				
			OSCDeviceHandlerUdp oscDevice;
			// An existing device under the same ID is removed and closed before the new one is
			// added, so Add cannot hit a duplicate key.
			if (oscDevices.TryGetValue (ID, out oscDevice)) {
				oscDevices.Remove(ID);
				oscDevice.Close();
				oscDevice = null;
			}
			oscDevice = new OSCDeviceHandlerUdp(ip, port, multicast);
			oscDevices.Add(ID, oscDevice);

			return 0;
		}

		private int StartOSCMessage(MasterLink sender, MLCommandArgs Params)
		{
			if (Params.Count != 3) 
			{
				Params.Error = "Invalid parameter count";
				return -1;
			}
			string ID;
			try {
				ID = Params[1].QDeSlash();
			} catch (Exception ex) {
				Params.Error = "Parameter ID invalid";
				return -1;
			}
			
			OSCDeviceHandlerUdp oscDevice;
			// The device must have been defined first; an unknown ID fails before the address is
			// read.
			if (!oscDevices.TryGetValue (ID, out oscDevice)) {
				Params.Error = "No such ID";
				return -1;
			}
			string MethodAddress;
			try {
				MethodAddress = Params[2].QDeSlash();
			} catch (Exception ex) {
				Params.Error = "Parameter MethodAddress invalid";
				return -1;
			}
			
			// Starts a fresh message on this device; parameters set later attach to it.
			oscDevice.StartNewMessage(MethodAddress);
			return 0;
		}

		private int ClearOSCMessageParams(MasterLink sender, MLCommandArgs Params)
		{
			if (Params.Count != 2) 
			{
				Params.Error = "Invalid parameter count";
				return -1;
			}
			string ID;
			try {
				ID = Params[1].QDeSlash();
			} catch (Exception ex) {
				Params.Error = "Parameter ID invalid";
				return -1;
			}
			
			OSCDeviceHandlerUdp oscDevice;
			if (!oscDevices.TryGetValue (ID, out oscDevice)) {
				Params.Error = "No such ID";
				return -1;
			}
			
			// Drops the parameters gathered so far for this device's message.
			oscDevice.ClearMessageParams();
			return 0;
		}

		private int SetOSCMessageParamFloat(MasterLink sender, MLCommandArgs Params)
		{
			if (Params.Count != 4) 
			{
				Params.Error = "Invalid parameter count";
				return -1;
			}
			string ID;
			try {
				ID = Params[1].QDeSlash();
			} catch (Exception ex) {
				Params.Error = "Parameter ID invalid";
				return -1;
			}
			
			OSCDeviceHandlerUdp oscDevice;
			if (!oscDevices.TryGetValue (ID, out oscDevice)) {
				Params.Error = "No such ID";
				return -1;
			}
			
			int Idx;
			if (!int.TryParse(Params[2], out Idx)) 
			{
				Params.Error = "Parameter Idx invalid";
				return -1;
			}
			
			double tmpVal;
			// Parsed with the invariant culture so "0.5" reads the same on every locale, then
			// narrowed to float: "0.1" becomes the nearest single, about 0.100000001.
			if (!double.TryParse(Params[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out tmpVal)) 
			{
				Params.Error = "Parameter value invalid";
				return -1;
			}
			
			oscDevice.AppendMessageParam(Idx, (float)tmpVal);
			return 0;
		}

		private int SetOSCMessageParamInt32(MasterLink sender, MLCommandArgs Params)
		{
			if (Params.Count != 4) 
			{
				Params.Error = "Invalid parameter count";
				return -1;
			}
			string ID;
			try {
				ID = Params[1].QDeSlash();
			} catch (Exception ex) {
				Params.Error = "Parameter ID invalid";
				return -1;
			}
			
			OSCDeviceHandlerUdp oscDevice;
			if (!oscDevices.TryGetValue (ID, out oscDevice)) {
				Params.Error = "No such ID";
				return -1;
			}
			
			int Idx;
			if (!int.TryParse(Params[2], out Idx)) 
			{
				Params.Error = "Parameter Idx invalid";
				return -1;
			}
			
			int tmpVal;
			// Parsed with the default style and current culture, so a decimal such as "1.5" is
			// rejected.
			if (!int.TryParse(Params[3], out tmpVal)) 
			{
				Params.Error = "Parameter value invalid";
				return -1;
			}
			
			oscDevice.AppendMessageParam(Idx, tmpVal);
			return 0;
		}

		private int SetOSCMessageParamString(MasterLink sender, MLCommandArgs Params)
		{
			if (Params.Count != 4) 
			{
				Params.Error = "Invalid parameter count";
				return -1;
			}
			string ID;
			try {
				ID = Params[1].QDeSlash();
			} catch (Exception ex) {
				Params.Error = "Parameter ID invalid";
				return -1;
			}
			
			OSCDeviceHandlerUdp oscDevice;
			if (!oscDevices.TryGetValue (ID, out oscDevice)) {
				Params.Error = "No such ID";
				return -1;
			}
			
			int Idx;
			if (!int.TryParse(Params[2], out Idx)) 
			{
				Params.Error = "Parameter Idx invalid";
				return -1;
			}
			
			string sVal;
			try {
				// The value is unwrapped through QDeSlash like the ID.
				sVal = Params[3].QDeSlash();
			} catch (Exception ex) {
				Params.Error = "Parameter value invalid";
				return -1;
			}
			
			oscDevice.AppendMessageParam(Idx, sVal);
			return 0;
		}

		private int SendOSCMessage(MasterLink sender, MLCommandArgs Params)
		{
			if (Params.Count != 2) 
			{
				Params.Error = "Invalid parameter count";
				return -1;
			}
			string ID;
			try {
				ID = Params[1].QDeSlash();
			} catch (Exception ex) {
				Params.Error = "Parameter ID invalid";
				return -1;
			}
			
			OSCDeviceHandlerUdp oscDevice;
			if (!oscDevices.TryGetValue (ID, out oscDevice)) {
				Params.Error = "No such ID";
				return -1;
			}
			
			// The message built for this ID goes out to the address and port given when it was
			// defined.
			oscDevice.SendMessage();
			return 0;
		}

		
		
		private int InitOSCUdpReceiver(MasterLink sender, MLCommandArgs Params)
		{
			// The old server is stopped before any argument is checked or a new server created.
			if (oscReceiver != null)
				oscReceiver.Stop();
			
			int result;
			// Count 2 is a port only, 3 adds a multicast group, 4 adds an explicit multicast flag.
			if (Params.Count == 2)
				result = InitOSCUdpReceiver_LokalPort(Params);
			else if (Params.Count == 3)
				result = InitOSCUdpReceiver_MulticastPort(Params);
			else if (Params.Count == 4)
				result = InitOSCUdpReceiver_Flexible(Params);
			else {
				Params.Error = "Invalid parameter count";
				return -1;
			}
			
			if (result == -1)
				return -1;

			// Filtering is reset on every init, so until FilterRegisteredOSCMessages TRUE is sent,
			// registered addresses do not limit what arrives.
			oscReceiver.FilterRegisteredMethods = false;
			// Handlers are attached to the new server instance; each init creates a new server, so
			// each gets its own set.
			oscReceiver.PacketReceived +=new BespokeOSC.OscPacketReceivedHandler(oscReceiver_PacketReceived);
			oscReceiver.BundleReceived +=new BespokeOSC.OscBundleReceivedHandler(oscReceiver_BundleReceived);
			oscReceiver.MessageReceived +=new BespokeOSC.OscMessageReceivedHandler(oscReceiver_MessageReceived);
			oscReceiver.Start();
			return 0;
		}

		private void oscReceiver_PacketReceived(object sender, BespokeOSC.OscPacketReceivedEventArgs e)
		{
			LogDebug("Packet received");
		}
		
		private void oscReceiver_BundleReceived(object sender, BespokeOSC.OscBundleReceivedEventArgs e)
		{
			LogDebug("Bundle received");
		}
		
		/// <summary>
		/// Rebuilds the OSC address and arguments as a slash-separated event. "/fader/1" splits
		/// into "fader" and "1", each is passed to QSlash as "/fader" and "/1", and each result is
		/// appended after a "/".
		/// </summary>
		private void oscReceiver_MessageReceived(object sender, BespokeOSC.OscMessageReceivedEventArgs e)
		{
			try {
				string MethodAddress = e.Message.Address;
				// RemoveEmptyEntries drops the empty piece before the leading slash and any from
				// doubled slashes.
				string[] p = MethodAddress.Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
				
				string reply = "";
				foreach (string a in p)
					reply += "/" + ("/" + a).QSlash();
				
				// Arguments are appended in order after the address parts.
				foreach (object o in e.Message.Data)
				{
					string dataTypeName = o.GetType().Name;
					switch (dataTypeName) {
					    case "Int32":
					        reply += "/" + o.ToString();
					        break;
					    case "Single":
					    	float f = (float)o;
					        // Floats use six fixed decimals and the invariant culture: 0.5f
					        // becomes "/0.500000" whatever the locale.
					        reply += "/" + f.ToString("0.000000", System.Globalization.CultureInfo.InvariantCulture);;
					        break;
					    case "Double":
					    	double d = (double)o;
					        reply += "/" + d.ToString("0.000000", System.Globalization.CultureInfo.InvariantCulture);;
					        break;
					    case "String":
					        reply += "/" + o.ToString().QSlash();
					        break;
					    case "Int64"  :
					    // Int64 and byte-array arguments add nothing, and since there is no
					    // default case, neither does any other type not listed.
					    case "Byte[]" :
					        //ignore for now
					        break;
					}
				}
				
                SendEvent ("ReceivedOSCMessage" + reply);
			} catch (Exception ex) {
				// Any exception is logged and no event is sent for that message.
				LogDebug("Exception in message receiver" + Environment.NewLine + ex.ToString());
			}
		}
		

		private int InitOSCUdpReceiver_LokalPort(MLCommandArgs Params)
		{
			int Port;
			if (!int.TryParse(Params[1], out Port)) 
			{
				Params.Error = "Parameter Port invalid";
				return -1;
			}
			
			// IPAddress.Any listens on every local interface.
			oscReceiver = new BespokeOSC.OscServer(TransportType.Udp, IPAddress.Any, Port);
			return 0;
		}
		
		private int InitOSCUdpReceiver_MulticastPort(MLCommandArgs Params)
		{
			IPAddress ip;
			try {
				ip = IPAddress.Parse(Params[1].QDeSlash());
			} catch (Exception ex) {
				Params.Error = "Parameter IP invalid";
				return -1;
			}
			
			int port;
			if (!int.TryParse(Params[2], out port)) 
			{
				Params.Error = "Parameter Port invalid";
				return -1;
			}
			
			// The given address is passed as the multicast group, with the loopback address as the
			// local endpoint.
			oscReceiver = new BespokeOSC.OscServer(TransportType.Udp, IPAddress.Loopback, port, ip, Bespoke.Common.Net.TransmissionType.Multicast);
			return 0;
		}
		
		private int InitOSCUdpReceiver_Flexible(MLCommandArgs Params)
		{
			IPAddress ip;
			try {
				ip = IPAddress.Parse(Params[1].QDeSlash());
			} catch (Exception ex) {
				Params.Error = "Parameter IP invalid";
				return -1;
			}
			
			int port;
			if (!int.TryParse(Params[2], out port)) 
			{
				Params.Error = "Parameter Port invalid";
				return -1;
			}
			
			bool multicast;
			if (Params[3] == "TRUE")
				multicast = true;
			else if (Params[3] == "FALSE")
				multicast = false;
			else {
				Params.Error = "Parameter Multicast invalid";
				return -1;
			}
			
			if (multicast)
				oscReceiver = new BespokeOSC.OscServer(TransportType.Udp, IPAddress.Loopback, port, ip, Bespoke.Common.Net.TransmissionType.Multicast);
			else
				oscReceiver = new BespokeOSC.OscServer(TransportType.Udp, ip, port);
			return 0;
		}

		private int RegisterOSCReceiverMessage(MasterLink sender, MLCommandArgs Params)
		{
			if (Params.Count != 2) 
			{
				Params.Error = "Invalid parameter count";
				return -1;
			}
			// Receiver commands need an earlier InitOSCUdpReceiver; before that the field is null.
			if (oscReceiver == null) 
			{
				Params.Error = "OSC receiver not initialized";
				return -1;
			}
			string receiverMessage;
			try {
				receiverMessage = Params[1].QDeSlash();
			} catch (Exception ex) {
				Params.Error = "Receiver messsage invalid";
				return -1;
			}
			
			// The address is added to the server's list, which matters only while
			// FilterRegisteredMethods is true.
			oscReceiver.RegisterMethod(receiverMessage);
			return 0;
		}

		private int UnregisterOSCReceiverMessage(MasterLink sender, MLCommandArgs Params)
		{
			if (Params.Count != 2) 
			{
				Params.Error = "Invalid parameter count";
				return -1;
			}
			if (oscReceiver == null) 
			{
				Params.Error = "OSC receiver not initialized";
				return -1;
			}
			string receiverMessage;
			try {
				receiverMessage = Params[1].QDeSlash();
			} catch (Exception ex) {
				Params.Error = "Receiver messsage invalid";
				return -1;
			}
			
			oscReceiver.UnRegisterMethod(receiverMessage);
			return 0;
		}

		private int ClearOSCReceiverMessages(MasterLink sender, MLCommandArgs Params)
		{
			if (Params.Count != 1) 
			{
				Params.Error = "Invalid parameter count";
				return -1;
			}
			if (oscReceiver == null) 
			{
				Params.Error = "OSC receiver not initialized";
				return -1;
			}
			
			// Clears every registered address from the current server.
			oscReceiver.ClearMethods();
			return 0;
		}

		private int FilterRegisteredOSCMessages(MasterLink sender, MLCommandArgs Params)
		{
			if (Params.Count != 2) 
			{
				Params.Error = "Invalid parameter count";
				return -1;
			}
			if (oscReceiver == null) 
			{
				Params.Error = "OSC receiver not initialized";
				return -1;
			}
			bool filter;
			// Uses the same exact TRUE/FALSE words as the other boolean arguments.
			if (Params[1] == "TRUE")
				filter = true;
			else if (Params[1] == "FALSE")
				filter = false;
			else {
				Params.Error = "Parameter Multicast invalid";
				return -1;
			}
			
			oscReceiver.FilterRegisteredMethods = filter;
			return 0;
		}
		
		
		/*
		 * UI stuff
		 */
		private void BChangeName_Click(object sender, System.EventArgs e)
		{
			// Switch to EMLName-Entering and vice versa
			if (BChangeName.Tag == null)
			{
				// A null Tag marks display mode: the edit box appears, and the button's caption is
				// stored in Tag while it reads "Ok".
				EMLName.Visible = true;
				BChangeName.Tag = BChangeName.Text;
				BChangeName.Text = "Ok";
			}
			else
			{
				// Second click: restore the caption, clear Tag for the next round, then save the
				// typed name and pass it to the link.
				EMLName.Visible = false;
				BChangeName.Text = (string) BChangeName.Tag;
				BChangeName.Tag = null;
				
				NameChanged(EMLName.Text);
				masterLink.Name = EMLName.Text;
			}
		}

		private void rbLocal_CheckedChanged (object sender, System.EventArgs e)
		{
			// CheckedChanged fires both when a button is checked and when it is unchecked, so only
			// the newly checked button acts.
			if (rbLocal.Checked)
				masterLink.Disconnect ();
		}
		
		private void rbMaster_CheckedChanged (object sender, System.EventArgs e)
		{
			if (rbMaster.Checked)
				masterLink.Connect ();
		}

		private void BSend_Click(object sender, EventArgs e)
		{
			string Command = CBTestCommands.Text;
			// Runs the selected or typed command text through the link's own dispatcher; any error
			// text is shown by showErrorMsgBox.
			masterLink.ExecuteCommand(Command, showErrorMsgBox);
		}
		
		private void showErrorMsgBox(string sError)
		{
			MessageBox.Show (sError, "Test", MessageBoxButtons.OK, MessageBoxIcon.Error);
		}
		
		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// components is only disposed when it was created and disposal comes from Dispose
			// rather than a finalizer.
			if( disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion
		
		/// <summary>
		/// Designer layout: rbLocal starts checked and MLConnectedPicture starts hidden, and both
		/// pictures share the point 547,285, so toggling their visibility swaps the status image in
		/// place.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainWindow));
			this.GBControl = new System.Windows.Forms.GroupBox();
			this.LMasterIP = new System.Windows.Forms.Label();
			this.rbMaster = new System.Windows.Forms.RadioButton();
			this.rbLocal = new System.Windows.Forms.RadioButton();
			this.GBName = new System.Windows.Forms.GroupBox();
			this.EMLName = new System.Windows.Forms.TextBox();
			this.LMLName = new System.Windows.Forms.Label();
			this.BChangeName = new System.Windows.Forms.Button();
			this.GBTraffic = new System.Windows.Forms.GroupBox();
			this.MLLog = new System.Windows.Forms.TextBox();
			this.ShowMLTraffic = new System.Windows.Forms.CheckBox();
			this.MLLocalPicture = new System.Windows.Forms.PictureBox();
			this.MLConnectedPicture = new System.Windows.Forms.PictureBox();
			this.DebugLog = new System.Windows.Forms.TextBox();
			this.ShowDebugLog = new System.Windows.Forms.CheckBox();
			this.BSend = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.CBTestCommands = new System.Windows.Forms.ComboBox();
			this.GBControl.SuspendLayout();
			this.GBName.SuspendLayout();
			this.GBTraffic.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.MLLocalPicture)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.MLConnectedPicture)).BeginInit();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// GBControl
			// 
			this.GBControl.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.GBControl.Controls.Add(this.LMasterIP);
			this.GBControl.Controls.Add(this.rbMaster);
			this.GBControl.Controls.Add(this.rbLocal);
			this.GBControl.Location = new System.Drawing.Point(379, 285);
			this.GBControl.Name = "GBControl";
			this.GBControl.Size = new System.Drawing.Size(155, 77);
			this.GBControl.TabIndex = 65;
			this.GBControl.TabStop = false;
			this.GBControl.Text = " Control ";
			// 
			// LMasterIP
			// 
			this.LMasterIP.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.LMasterIP.Location = new System.Drawing.Point(75, 59);
			this.LMasterIP.Name = "LMasterIP";
			this.LMasterIP.Size = new System.Drawing.Size(74, 12);
			this.LMasterIP.TabIndex = 2;
			this.LMasterIP.Text = "192.168.100.106";
			this.LMasterIP.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
			// 
			// rbMaster
			// 
			this.rbMaster.AutoSize = true;
			this.rbMaster.Location = new System.Drawing.Point(10, 43);
			this.rbMaster.Name = "rbMaster";
			this.rbMaster.Size = new System.Drawing.Size(66, 17);
			this.rbMaster.TabIndex = 1;
			this.rbMaster.Text = "iSMaster";
			this.rbMaster.UseVisualStyleBackColor = true;
			this.rbMaster.CheckedChanged += new System.EventHandler(this.rbMaster_CheckedChanged);
			// 
			// rbLocal
			// 
			this.rbLocal.AutoSize = true;
			this.rbLocal.Checked = true;
			this.rbLocal.Location = new System.Drawing.Point(10, 20);
			this.rbLocal.Name = "rbLocal";
			this.rbLocal.Size = new System.Drawing.Size(51, 17);
			this.rbLocal.TabIndex = 0;
			this.rbLocal.TabStop = true;
			this.rbLocal.Text = "Local";
			this.rbLocal.UseVisualStyleBackColor = true;
			this.rbLocal.CheckedChanged += new System.EventHandler(this.rbLocal_CheckedChanged);
			// 
			// GBName
			// 
			this.GBName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.GBName.Controls.Add(this.EMLName);
			this.GBName.Controls.Add(this.LMLName);
			this.GBName.Controls.Add(this.BChangeName);
			this.GBName.Location = new System.Drawing.Point(204, 285);
			this.GBName.Name = "GBName";
			this.GBName.Size = new System.Drawing.Size(169, 77);
			this.GBName.TabIndex = 66;
			this.GBName.TabStop = false;
			this.GBName.Text = " Name ";
			// 
			// EMLName
			// 
			this.EMLName.Location = new System.Drawing.Point(75, 16);
			this.EMLName.Name = "EMLName";
			this.EMLName.Size = new System.Drawing.Size(80, 20);
			this.EMLName.TabIndex = 2;
			// 
			// LMLName
			// 
			this.LMLName.Location = new System.Drawing.Point(6, 20);
			this.LMLName.Name = "LMLName";
			this.LMLName.Size = new System.Drawing.Size(64, 13);
			this.LMLName.TabIndex = 1;
			this.LMLName.Text = "quaneRix";
			// 
			// BChangeName
			// 
			this.BChangeName.Location = new System.Drawing.Point(47, 45);
			this.BChangeName.Name = "BChangeName";
			this.BChangeName.Size = new System.Drawing.Size(75, 23);
			this.BChangeName.TabIndex = 0;
			this.BChangeName.Text = "Change";
			this.BChangeName.UseVisualStyleBackColor = true;
			this.BChangeName.Click += new System.EventHandler(this.BChangeName_Click);
			// 
			// GBTraffic
			// 
			this.GBTraffic.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.GBTraffic.Controls.Add(this.MLLog);
			this.GBTraffic.Controls.Add(this.ShowMLTraffic);
			this.GBTraffic.Location = new System.Drawing.Point(379, 12);
			this.GBTraffic.Name = "GBTraffic";
			this.GBTraffic.Size = new System.Drawing.Size(234, 260);
			this.GBTraffic.TabIndex = 67;
			this.GBTraffic.TabStop = false;
			this.GBTraffic.Text = " Traffic ";
			// 
			// MLLog
			// 
			this.MLLog.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			            | System.Windows.Forms.AnchorStyles.Left) 
			            | System.Windows.Forms.AnchorStyles.Right)));
			this.MLLog.BackColor = System.Drawing.SystemColors.Control;
			this.MLLog.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.MLLog.Location = new System.Drawing.Point(7, 19);
			this.MLLog.Multiline = true;
			this.MLLog.Name = "MLLog";
			this.MLLog.ReadOnly = true;
			this.MLLog.Size = new System.Drawing.Size(221, 212);
			this.MLLog.TabIndex = 1;
			// 
			// ShowMLTraffic
			// 
			this.ShowMLTraffic.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.ShowMLTraffic.AutoSize = true;
			this.ShowMLTraffic.Location = new System.Drawing.Point(7, 237);
			this.ShowMLTraffic.Name = "ShowMLTraffic";
			this.ShowMLTraffic.Size = new System.Drawing.Size(82, 17);
			this.ShowMLTraffic.TabIndex = 0;
			this.ShowMLTraffic.Text = "Show traffic";
			this.ShowMLTraffic.UseVisualStyleBackColor = true;
			// 
			// MLLocalPicture
			// 
			this.MLLocalPicture.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.MLLocalPicture.Image = global::quaneRix.Properties.Resources.MLLocal;
			this.MLLocalPicture.Location = new System.Drawing.Point(547, 285);
			this.MLLocalPicture.Name = "MLLocalPicture";
			this.MLLocalPicture.Size = new System.Drawing.Size(77, 77);
			this.MLLocalPicture.TabIndex = 63;
			this.MLLocalPicture.TabStop = false;
			// 
			// MLConnectedPicture
			// 
			this.MLConnectedPicture.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.MLConnectedPicture.Image = global::quaneRix.Properties.Resources.MLConnected;
			this.MLConnectedPicture.Location = new System.Drawing.Point(547, 285);
			this.MLConnectedPicture.Name = "MLConnectedPicture";
			this.MLConnectedPicture.Size = new System.Drawing.Size(77, 77);
			this.MLConnectedPicture.TabIndex = 64;
			this.MLConnectedPicture.TabStop = false;
			this.MLConnectedPicture.Visible = false;
			// 
			// DebugLog
			// 
			this.DebugLog.AcceptsReturn = true;
			this.DebugLog.Location = new System.Drawing.Point(6, 19);
			this.DebugLog.Multiline = true;
			this.DebugLog.Name = "DebugLog";
			this.DebugLog.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.DebugLog.Size = new System.Drawing.Size(348, 162);
			this.DebugLog.TabIndex = 68;
			// 
			// ShowDebugLog
			// 
			this.ShowDebugLog.AutoSize = true;
			this.ShowDebugLog.Location = new System.Drawing.Point(6, 187);
			this.ShowDebugLog.Name = "ShowDebugLog";
			this.ShowDebugLog.Size = new System.Drawing.Size(115, 17);
			this.ShowDebugLog.TabIndex = 69;
			this.ShowDebugLog.Text = "Activate debug log";
			this.ShowDebugLog.UseVisualStyleBackColor = true;
			// 
			// BSend
			// 
			this.BSend.Location = new System.Drawing.Point(314, 15);
			this.BSend.Name = "BSend";
			this.BSend.Size = new System.Drawing.Size(40, 23);
			this.BSend.TabIndex = 71;
			this.BSend.Text = "Send";
			this.BSend.UseVisualStyleBackColor = true;
			this.BSend.Click += new System.EventHandler(this.BSend_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.CBTestCommands);
			this.groupBox1.Controls.Add(this.BSend);
			this.groupBox1.Location = new System.Drawing.Point(13, 12);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(360, 43);
			this.groupBox1.TabIndex = 72;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Test";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.DebugLog);
			this.groupBox2.Controls.Add(this.ShowDebugLog);
			this.groupBox2.Location = new System.Drawing.Point(13, 62);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(360, 210);
			this.groupBox2.TabIndex = 73;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Debug";
			// 
			// CBTestCommands
			// 
			this.CBTestCommands.FormattingEnabled = true;
			this.CBTestCommands.Location = new System.Drawing.Point(7, 15);
			this.CBTestCommands.Name = "CBTestCommands";
			this.CBTestCommands.Size = new System.Drawing.Size(301, 21);
			this.CBTestCommands.TabIndex = 72;
			// 
			// MainWindow
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(624, 362);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.GBName);
			this.Controls.Add(this.GBTraffic);
			this.Controls.Add(this.GBControl);
			this.Controls.Add(this.MLLocalPicture);
			this.Controls.Add(this.MLConnectedPicture);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "MainWindow";
			this.Text = "quaneRix";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
			this.Shown += new System.EventHandler(this.MainForm_Shown);
			this.GBControl.ResumeLayout(false);
			this.GBControl.PerformLayout();
			this.GBName.ResumeLayout(false);
			this.GBName.PerformLayout();
			this.GBTraffic.ResumeLayout(false);
			this.GBTraffic.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.MLLocalPicture)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.MLConnectedPicture)).EndInit();
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
