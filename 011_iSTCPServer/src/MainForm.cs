/*
 * Bridges a TCP server with a MasterLink connection. Clients accepted on the configured port are
 * kept in a locked list. Each block of bytes a client sends is reported as a hex DataReceived
 * event, and connects and disconnects are reported too. The BroadcastSendBinaryHex command writes
 * decoded bytes to every client. On Shown, settings are loaded, MasterLink is attached and then
 * the listener starts. Closing detaches MasterLink, stops the listener and closes the clients.
 * Socket callbacks arrive on pool threads, so the client list goes through tcpClientListLock and
 * UI updates go through Invoke or BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Net;

using iSObjects.Net;
using ML_Connection.Net;

namespace iSTCPServer
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Holds null until Form1_Shown copies the saved name; NameChanged keeps it in step with
        /// settings.
        /// </summary>
        private string mlName = null;
        MasterLink mlClient = null;
        /// <summary>
        /// Passed with the version text to the MasterLink constructor.
        /// </summary>
        private int MLDevType = 43;
        private string MLDevTypeAndVersion = "iSTCPServer v1.0";
        /// <summary>
        /// Read only when the listener starts, so a new value takes effect on the next start.
        /// </summary>
        private int tcpServerPort;
        private TcpListener listener;
        /// <summary>
        /// Set before the first accept and cleared before Stop; the accept callback's failure path
        /// checks it to decide whether to accept again.
        /// </summary>
        private bool listenerActive = false;
        /// <summary>
        /// Guards tcpClientList, which the accept, read and write callbacks and the broadcast
        /// command touch from different threads.
        /// </summary>
        private object tcpClientListLock;
        private List<ClientProperties> tcpClientList;

        public MainForm()
        {
            InitializeComponent();

            ///Substitui o label por uma textbox
            this.EMLName.Left = this.LMLName.Left;
            this.EMLName.Visible = false;
            
            // Both get the group width minus a margin on each side; with the designer's width of
            // 169 and a left of 6 this is 169 - 2*6 = 157.
            this.LMLName.Width = this.EMLName.Width = this.MLNameConfig.Width - 2 * this.EMLName.Left;

            // Esconde o ML-IP
            this.LMasterIP.Visible = false;

            tcpClientListLock = new object();
            tcpClientList = new List<ClientProperties>();
            
            MasterLink.SetUISynchronizationContext();
        }

        private void Form1_Shown(object sender, EventArgs e)
        {
            // Hooked here, after construction, so every later settings change is saved at once.
            Properties.Settings.Default.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Default_PropertyChanged);
            
            this.mlName = Properties.Settings.Default.MLName;
            this.tcpServerPort = Properties.Settings.Default.TCPServerPort;
            // NumericUpDown throws if the saved port lies outside its 1024–65535 range. Setting a
            // different value raises ValueChanged, which writes the same port back.
            nudPort.Value = tcpServerPort;
            
            // MasterLink is set up before the listener starts, so mlClient exists before any
            // client callback calls Send2ML.
            this.InitMasterlink();
            this.StartTcpListener();
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            this.CleanupMasterLink();
            this.StopTcpListener();
            // The listener is stopped first, which ends the accept chain before the existing
            // clients are closed.
            this.DisconnectAllClients();
        }

        private void AppendTraffic(string s)
        {
            // Called from socket callbacks and MasterLink events; the synchronous Invoke re-enters
            // this method on the UI thread.
            if (this.InvokeRequired)
            {
                this.Invoke(new Action<string>(p => this.AppendTraffic(p)), s);
                return;
            }

            if (this.ShowMLTraffic.Checked)
            {
                // Once the line count passes 30 the box is cleared, so the log restarts instead of
                // scrolling.
                if (this.MLLog.Lines.Length > 30)
                    this.MLLog.Clear();
                this.MLLog.AppendText(s + Environment.NewLine);
            }
        }

        private void Default_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // NameChanged and nudPort_ValueChanged also save after setting a property, so such a
            // change is saved twice.
            Properties.Settings.Default.Save();
        }

        #region Masterlink

        private void InitMasterlink()
        {
            string ip = MasterLink.LocalIP;
            // With no saved name, the default is iSTCPServer_ plus the last part of the local IP;
            // for an address ending in .25 it is iSTCPServer_25. NameChanged stores and saves that
            // name, so the next run takes the else branch.
            if (string.IsNullOrEmpty(this.mlName))
                this.NameChanged("iSTCPServer_" + ip.Substring(ip.LastIndexOf('.') + 1));
            else
                this.NameChanged(mlName);

            MasterLink.SetUISynchronizationContext();
            // mlName here is the value NameChanged has just stored.
            this.mlClient = new MasterLink(mlName, MLDevTypeAndVersion, MLDevType, false);

            this.mlClient.Connected += new System.EventHandler<ML_Connection.Net.MLEventArgs>(MLClient_Connected);
            this.mlClient.ConnectionClosed += new System.EventHandler(MLClient_ConnectionClosed);
            this.mlClient.Disconnected += new System.EventHandler<ML_Connection.Net.MLEventArgs>(MLClient_Disconnected);
            this.mlClient.NameChanged += new System.EventHandler<ML_Connection.Net.MLEventArgs>(MLClient_NameChanged);
            this.mlClient.HostChanged += new System.EventHandler<ML_Connection.Net.MLEventArgs>(MLClient_HostChanged);
            this.mlClient.DataReceived += new System.EventHandler<ML_Connection.Net.MLDataReceivedArgs>(MLClient_DataReceived);
            this.mlClient.Registered += new System.EventHandler<ML_Connection.Net.MLEventArgs>(MLClient_Registered);
            this.mlClient.PresentationStarted += new System.EventHandler(MLClient_PresentationStarted);
            this.mlClient.PresentationStopped += new System.EventHandler(MLClient_PresentationStopped);

            this.AddMLCommands();
            this.AddMLEvents();

            this.mlClient.AttachMasterlink();
        }

        private void AddMLCommands()
        {
            MLCommand c;
            // The handler checks for two arguments and reads the hex text from args[1].
            c = new MLCommand(null, "BroadcastSendBinaryHex", "[STRING]", string.Empty, MLBroadcastSendBinaryHex);
            mlClient.AddCommand(c);
        }

        private void AddMLEvents()
        {
            MLEvent e;
            e = new MLEvent(null, "Connected", "[STRING]", string.Empty);
            this.mlClient.AddEvent(e);
            e = new MLEvent(null, "Disconnected", "[STRING]", string.Empty);
            this.mlClient.AddEvent(e);
            // The two strings are the quoted client IP and the quoted 0x-prefixed hex data, as
            // BeginReadCompleted builds them.
            e = new MLEvent(null, "DataReceived", "[STRING]/[STRING]", string.Empty);
            this.mlClient.AddEvent(e);
            e = new MLEvent(null, "Nack", "[STRING]", string.Empty);
            this.mlClient.AddEvent(e);
        }

        private void CleanupMasterLink()
        {
            if (this.mlClient == null)
                return;

            // Delegates compare equal by target and method, so these fresh instances remove the
            // handlers added in InitMasterlink.
            this.mlClient.Connected -= new System.EventHandler<ML_Connection.Net.MLEventArgs>(MLClient_Connected);
            this.mlClient.ConnectionClosed -= new System.EventHandler(MLClient_ConnectionClosed);
            this.mlClient.Disconnected -= new System.EventHandler<ML_Connection.Net.MLEventArgs>(MLClient_Disconnected);
            this.mlClient.NameChanged -= new System.EventHandler<ML_Connection.Net.MLEventArgs>(MLClient_NameChanged);
            this.mlClient.HostChanged -= new System.EventHandler<ML_Connection.Net.MLEventArgs>(MLClient_HostChanged);
            this.mlClient.DataReceived -= new System.EventHandler<ML_Connection.Net.MLDataReceivedArgs>(MLClient_DataReceived);
            this.mlClient.Registered -= new System.EventHandler<ML_Connection.Net.MLEventArgs>(MLClient_Registered);
            this.mlClient.PresentationStarted -= new System.EventHandler(MLClient_PresentationStarted);
            this.mlClient.PresentationStopped -= new System.EventHandler(MLClient_PresentationStopped);

            this.mlClient.DetachMasterlink();
        }

        /// <summary>
        /// Builds Event or Event/Parameters; for example, "Connected" with a quoted IP gives
        /// Connected/ followed by that IP. An empty or null Parameters sends the bare name. The
        /// text is logged with a "&lt;- " prefix.
        /// </summary>
        private void Send2ML(string Event, string Parameters)
        {
            string cmd = Event;
            if (!string.IsNullOrEmpty(Parameters))
                cmd += "/" + Parameters;
            AppendTraffic("<- " + cmd);
            mlClient.SendEvent(cmd);
        }

        #endregion

        #region TCP Server

        /// <summary>
        /// Start is enabled only while the listener is stopped, and Stop only while it runs.
        /// </summary>
        private void EnableStartStopButton()
        {
            StartServerBtn.Enabled = !this.listenerActive;
            StopServerBtn.Enabled = this.listenerActive;
        }

        #endregion

        #region MasterLink

        private void Connected(MasterLink ml)
        {
            // The UI changes run synchronously on the form's thread through Invoke.
            this.Invoke(new Action(() =>
            {
                this.MLLocalPicture.Visible = false;
                this.MLConnectedPicture.Visible = true;
                this.LMasterIP.Visible = true;
                this.LMasterIP.Text = ml.Master;

                this.MLControl.Enabled = true;
                // The Click handlers, which call Connect and Disconnect, are detached while the
                // radio state is set here and attached again afterwards.
                this.rbLocal.Click -= new System.EventHandler(this.rbLocal_CheckedChanged);
                this.rbMaster.Click -= new System.EventHandler(this.rbMaster_CheckedChanged);
                this.rbLocal.Checked = false;
                this.rbMaster.Checked = true;
                this.rbLocal.Click += new System.EventHandler(this.rbLocal_CheckedChanged);
                this.rbMaster.Click += new System.EventHandler(this.rbMaster_CheckedChanged);

                // While a master is connected, starting, stopping and renaming stay disabled;
                // Disconnected restores them from listenerActive.
                this.StartServerBtn.Enabled = false;
                this.StopServerBtn.Enabled = false;
                this.BChangeName.Enabled = false;
            }));
        }

        private void Disconnected(MasterLink ml)
        {
            this.Invoke(new Action(() =>
            {
                this.MLLocalPicture.Visible = true;
                this.MLConnectedPicture.Visible = false;
                this.LMasterIP.Visible = false;

                this.MLControl.Enabled = true;
                this.rbLocal.Click -= new System.EventHandler(this.rbLocal_CheckedChanged);
                this.rbMaster.Click -= new System.EventHandler(this.rbMaster_CheckedChanged);
                this.rbLocal.Checked = true;
                this.rbMaster.Checked = false;
                this.rbLocal.Click += new System.EventHandler(this.rbLocal_CheckedChanged);
                this.rbMaster.Click += new System.EventHandler(this.rbMaster_CheckedChanged);

                this.EnableStartStopButton();
                this.BChangeName.Enabled = true;
            }));
        }

        /// <summary>
        /// The field and settings change at once on the calling thread. The two text controls are
        /// updated later through BeginInvoke, which does not wait.
        /// </summary>
        private void NameChanged(string newName)
        {
            this.mlName = newName;
            Properties.Settings.Default.MLName = newName;
            Properties.Settings.Default.Save();
            this.BeginInvoke(new Action(() =>
            {
                this.LMLName.Text = newName;
                this.EMLName.Text = newName;
            }));
        }

        private void MLClient_Connected(object sender, MLEventArgs e)
        {
            this.Connected(sender as MasterLink);
        }

        private void MLClient_ConnectionClosed(object sender, EventArgs e)
        {
            this.Disconnected(sender as MasterLink);
        }

        private void MLClient_Disconnected(object sender, MLEventArgs e)
        {
            this.Disconnected(sender as MasterLink);
        }

        private void MLClient_NameChanged(object sender, MLEventArgs e)
        {
            NameChanged(e.Data);
        }

        /// <summary>
        /// Reuses Connected to refresh the shown master address.
        /// </summary>
        private void MLClient_HostChanged(object sender, MLEventArgs e)
        {
            this.Connected(sender as MasterLink);
        }

        private void MLClient_DataReceived(object sender, MLEventArgs e)
        {
            this.AppendTraffic("-> " + e.Data);
        }

        private void MLClient_Registered(object sender, MLEventArgs e)
        {
            // Registration immediately triggers Connect.
            MasterLink ml = (sender as MasterLink);
            ml.Connect();
        }

        private void MLClient_PresentationStarted(object sender, EventArgs e)
        {
        }

        private void MLClient_PresentationStopped(object sender, EventArgs e)
        {
        }

        private int MLProxy(object sender, MLCommandArgs args)
        {
            if (args.Count != 1)
            {
                args.Error = "Invalid parameter count";
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Strips quoting with QDeSlash and requires a 0x or 0X prefix. The rest is passed on for
        /// conversion; for example, 0x0A1B passes 0A1B. It returns -1 with args.Error set on a bad
        /// count or prefix, and 0 otherwise.
        /// </summary>
        private int MLBroadcastSendBinaryHex(object sender, MLCommandArgs args)
        {
            if (args.Count != 2)
            {
                args.Error = "Invalid parameter count";
                return -1;
            }

            string HexString = Slash.QDeSlash(args[1]);
            if (!HexString.StartsWith("0x") && !HexString.StartsWith("0X"))
            {
                args.Error = "Bad input format - must start with '0x'";
                return -1;
            }
            byte[] Data = Utils.StringToByteArray(HexString.Substring(2));

            // Writes only start here; a failed write surfaces in BeginWriteCompleted, which drops
            // that client.
            lock (this.tcpClientListLock)
            {
                foreach (ClientProperties clientProperties in this.tcpClientList)
                    this.BeginWrite(clientProperties, Data);
            }

            return 0;
        }

        /// <summary>
        /// Wired to Click in the designer, so it runs on user clicks only.
        /// </summary>
        private void rbLocal_CheckedChanged(object sender, EventArgs e)
        {
            mlClient.Disconnect();
        }

        private void rbMaster_CheckedChanged(object sender, EventArgs e)
        {
            mlClient.Connect();
        }

        #endregion

        /// <summary>
        /// Only stores and saves the port; a running listener keeps its old port until it is
        /// stopped and started again.
        /// </summary>
        private void nudPort_ValueChanged(object sender, EventArgs e)
        {
            this.tcpServerPort = (int)nudPort.Value;
            Properties.Settings.Default.TCPServerPort = tcpServerPort;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// A null Tag means the name is being shown. The first click shows the edit box and keeps
        /// the caption in Tag while the button reads Ok. The second click restores the caption,
        /// clears Tag and applies the typed name both locally and to MasterLink.
        /// </summary>
        private void BChangeName_Click(object sender, EventArgs e)
        {
            if (this.BChangeName.Tag == null)
            {
                this.EMLName.Visible = true;
                this.BChangeName.Tag = this.BChangeName.Text;
                this.BChangeName.Text = "Ok";
            }
            else
            {
                this.EMLName.Visible = false;
                this.BChangeName.Text = (string)this.BChangeName.Tag;
                this.BChangeName.Tag = null;
                NameChanged(EMLName.Text);
                this.mlClient.Name = EMLName.Text;
            }
        }

        private void StartServerBtn_Click(object sender, EventArgs e)
        {
            this.StartTcpListener();
            this.EnableStartStopButton();
        }

        private void StopServerBtn_Click(object sender, EventArgs e)
        {
            this.StopTcpListener();
            this.EnableStartStopButton();
        }

        #region TCP Server

        #region Listener

        private void StartTcpListener()
        {
            // Listens on all local interfaces; a new TcpListener is created on each start.
            listener = new TcpListener(IPAddress.Any, this.tcpServerPort);
            listener.Start();
            this.listenerActive = true;
            this.BeginAcceptTcpClient();
        }

        private void StopTcpListener()
        {
            // The flag is cleared before Stop, so the failing accept callback that Stop causes
            // does not start another accept.
            this.listenerActive = false;
            listener.Stop();
        }

        private void BeginAcceptTcpClient()
        {
            // Only one accept is pending at a time; each completion starts the next.
            listener.BeginAcceptTcpClient(new AsyncCallback(this.BeginAcceptTcpClientCompleted), null);
        }

        private void DisconnectAllClients()
        {
            lock (this.tcpClientListLock)
            {
                // Close leaves the entries in the list; a pending read that then fails runs
                // ClientDisconnected, which waits for this lock.
                foreach (ClientProperties clientProperties in tcpClientList)
                    clientProperties.Close();
            }
        }

        /// <summary>
        /// The ObjectDisposedException from Stop ends the accept chain until the listener is
        /// started again; other failures drop the client and keep accepting.
        /// </summary>
        private void BeginAcceptTcpClientCompleted(IAsyncResult ar)
        {
            // Stays null until the client is wrapped, so the catch drops a client only if one was
            // created.
            ClientProperties clientProperties = null;
            try
            {
                TcpClient tcpClient = listener.EndAcceptTcpClient(ar);
                clientProperties = new ClientProperties(tcpClient);
                lock (this.tcpClientListLock)
                    this.tcpClientList.Add(clientProperties);
                // Sent before the first read starts, so Connected precedes any DataReceived from
                // this client.
                Send2ML("Connected", Slash.QSlash(clientProperties.IP));
                this.BeginRead(clientProperties);
                // The next accept is started only after this client is fully set up.
                this.BeginAcceptTcpClient();
            }
            catch (ObjectDisposedException) { }
            catch (Exception)
            {
                if (clientProperties != null)
                    this.ClientDisconnected(clientProperties);
                if (this.listenerActive)
                    this.BeginAcceptTcpClient();
            }
        }

        #endregion

        #region Clients interface

        private void BeginRead(ClientProperties clientProperties)
        {
            NetworkStream ns = clientProperties.TcpClient.GetStream();
            // The client's single buffer is reused; the next read starts only after this one
            // completes.
            ns.BeginRead(clientProperties.ReceiveBuffer, 0, clientProperties.ReceiveBuffer.Length, new AsyncCallback(this.BeginReadCompleted), clientProperties);
        }
        
        private void BeginReadCompleted(IAsyncResult ar)
        {
            ClientProperties clientProperties = (ClientProperties)ar.AsyncState;

            try
            {
                NetworkStream ns = clientProperties.TcpClient.GetStream();
                int bytesRead = ns.EndRead(ar);
                // A zero-byte read means the peer closed the connection.
                if (bytesRead == 0)
                {
                    this.ClientDisconnected(clientProperties);
                    return;
                }
                
                // Only the first bytesRead bytes are converted, so leftover bytes from an earlier,
                // longer read are not reported again.
                string data = Utils.ByteArrayToString(clientProperties.ReceiveBuffer, bytesRead);
                Send2ML("DataReceived", Slash.QSlash(clientProperties.IP) + "/" + Slash.QSlash("0x" + data));
            }
            catch (ObjectDisposedException)
            {
                this.ClientDisconnected(clientProperties);
                return;
            }
            catch (Exception)
            {
                this.ClientDisconnected(clientProperties);
                return;
            }

            // Reached only after a successful read, which keeps the read loop going.
            this.BeginRead(clientProperties);
        }

        private void BeginWrite(ClientProperties clientProperties, byte[] data)
        {
            NetworkStream ns = clientProperties.TcpClient.GetStream();
            // In a broadcast, every client's write uses the same data array.
            ns.BeginWrite(data, 0, data.Length, new AsyncCallback(this.BeginWriteCompleted), clientProperties);
        }

        private void BeginWriteCompleted(IAsyncResult ar)
        {
            ClientProperties clientProperties = (ClientProperties)ar.AsyncState;

            try
            {
                NetworkStream ns = clientProperties.TcpClient.GetStream();
                ns.EndWrite(ar);
            }
            catch (ObjectDisposedException)
            {
                this.ClientDisconnected(clientProperties);
            }
            catch (Exception)
            {
                this.ClientDisconnected(clientProperties);
            }
        }

        /// <summary>
        /// Entries are closed here, and this can run more than once for a client when both a
        /// read and a write fail.
        /// </summary>
        private void ClientDisconnected(ClientProperties clientProperties)
        {
            // List.Remove returns false for an entry that is already gone, so a repeat call leaves
            // the list unchanged.
            lock (this.tcpClientListLock)
                this.tcpClientList.Remove(clientProperties);
            try
            {
                // Errors from closing or reporting are swallowed, so a failing callback ends
                // quietly.
                clientProperties.Close();
                Send2ML("Disconnected", Slash.QSlash(clientProperties.IP));
            }
            catch (Exception) { }
        }

        #endregion

        #endregion
    }
}
