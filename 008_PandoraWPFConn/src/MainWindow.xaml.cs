/*
 * Runs a WPF window that registers named commands and events with a MasterLink and forwards each
 * incoming command to a matching static Auto call. On failure a handler puts the AutoError text in
 * Params.Error and returns -1; on success it returns 0. InitMasterLink, called from Window_Loaded,
 * hooks the connection handlers, registers commands and events, then attaches; once registration
 * is reported the link is told to connect, and connection changes update two window controls
 * through the dispatcher. Query commands answer by sending events back over MasterLink.
 * FadeParamDouble queues a FadeCommand in a list shared under a lock with a 20 ms periodic timer,
 * which steps each queued fade and drops finished ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using ML_Connection.Net;
using iSObjects.Net;
using dorvoVel.MMTimer;
using Timer = dorvoVel.MMTimer.Timer;

namespace PandoraWPFConn
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Name of the error event registered in AddEvents; GetLastError sends its messages as this
        /// text followed by a slash and the escaped error.
        /// </summary>
        private const string MLEventError = "PandorasBoxError:";
        /// <summary>
        /// The one MasterLink, created in InitMasterLink and released in CleanupMasterLink; it
        /// stays null until Window_Loaded has run.
        /// </summary>
        private MasterLink ml;
        /// <summary>
        /// Drives the fade steps; created and started in Window_Loaded after the MasterLink is
        /// attached, and stopped first in Window_Closing.
        /// </summary>
        private Timer fadeTimer;
        /// <summary>
        /// Fades still running. ML_DeviceFade adds to it and fadeTimer_Tick steps and prunes it;
        /// every access after creation goes through fadeCommandsLock.
        /// </summary>
        private List<FadeCommand> fadeCommands;
        /// <summary>
        /// Name handed to the MasterLink constructor; the constructor overwrites the initial value
        /// from application settings before the window loads.
        /// </summary>
        private string mlName = "";
        /// <summary>
        /// Serialises the timer's walk over fadeCommands with Add calls from ML_DeviceFade, so a
        /// removal by index never overlaps an insertion.
        /// </summary>
        private object fadeCommandsLock = new object();

        /// <summary>
        /// Reads the configured name here, before Loaded fires, so InitMasterLink already has it
        /// when it builds the MasterLink.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            mlName = PandoraWPFConn.Properties.Settings.Default.MLName;
        }

        /// <summary>
        /// The order is list, then MasterLink, then timer, so the timer never ticks against a null
        /// list, and a fade queued before the timer starts begins on its first tick.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The fade list exists before MasterLink is created and attached, so a FadeParamDouble
            // command that arrives at once finds it.
            fadeCommands = new List<FadeCommand>();

            InitMasterLink();

            fadeTimer = new Timer();
            // Each tick advances every queued fade by one step, so steps land about every 20 ms
            // for the whole fade duration.
            fadeTimer.Period = 20;
            fadeTimer.Resolution = 1;
            fadeTimer.Mode = TimerMode.Periodic;
            fadeTimer.Tick += fadeTimer_Tick;
            // Started last, after the Tick handler is attached, so the first tick already reaches
            // fadeTimer_Tick.
            fadeTimer.Start();
        }

        /// <summary>
        /// Stops the timer before tearing down MasterLink, so no new tick begins a fade step once
        /// the connection is being detached.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            fadeTimer.Stop();

            CleanupMasterLink();
        }

        /// <summary>
        /// Builds the MasterLink and makes it live. The steps run in this order: set the UI
        /// context, construct, hook handlers, register commands and events, then attach.
        /// </summary>
        private void InitMasterLink()
        {
            MasterLink.SetUISynchronizationContext();
            // The name comes from settings; the other three constructor arguments are fixed values
            // passed as they stand.
            ml = new MasterLink(mlName, "iSPandora 1.0.0.0", 6193, false);
            // Handlers are hooked before AttachMasterlink so the first Registered or Connected
            // notification is not missed; CleanupMasterLink removes the same eight handlers.
            ml.Connected += ml_Client_Connected;
            ml.ConnectionClosed += ml_Client_ConnectionClosed;
            ml.Disconnected += ml_Client_Disconnected;
            ml.Registered += ml_Registered;
            ml.DataReceived += ml_DataReceived;
            ml.NameChanged += ml_NameChanged;
            ml.PresentationStarted += ml_PresentationStarted;
            ml.PresentationStopped += ml_PresentationStopped;

            // Commands and events are registered before attaching, so they are already in place
            // when AttachMasterlink runs.
            AddCommands();
            AddEvents();

            ml.AttachMasterlink();
        }

        /// <summary>
        /// Each MLCommand pairs a name, an argument signature, help text and a handler. Handlers
        /// treat Params[0] as the command name and later entries as the arguments in signature
        /// order, so each Count check equals the number of signature fields plus one. For example,
        /// Initialize with /[STRING]/[INTEGER] is checked for 3.
        /// </summary>
        private void AddCommands()
        {
            // Initialize and InitializeTCP both take a host string and an integer; the TCP form
            // adds a bool, so its handler checks for 4 entries instead of 3.
            ml.AddCommand(new MLCommand(null, "Initialize", @"/[STRING]/[INTEGER]", "Initializes the connection to a Pandoras Box Master System using TCP. First String= IP Address of the machine running, Integer: Domain ID", Initialize));
            ml.AddCommand(new MLCommand(null, "InitializeTCP", @"/[STRING]/[INTEGER]/[BOOL]", "Initializes the connection to a Pandoras Box Master System using TCP. First String= IP Address of the machine running, Integer: Domain ID, BOOL: True= start a background thread to wait for a new connection", InitializeTCP));
            // The empty signature means only the command name is present, so UnInitialize checks
            // for a Count of exactly 1.
            ml.AddCommand(new MLCommand(null, "UnInitialize", @"", "Close All Connections", UnInitialize));
            ml.AddCommand(new MLCommand(null, "MoveSequenceToCue", @"/[INTEGER]/[INTEGER]", "Moves the nowpointer to the position of the cue with given ID", MoveSequenceToCue));
            ml.AddCommand(new MLCommand(null, "MoveSequenceToTime", @"/[INTEGER]/[INTEGER]/[INTEGER]/[INTEGER]/[INTEGER]", "Moves the nowpointer of the sequence with given ID to the time hours/minutes/seconds/frames", MoveSequenceToTime));
            ml.AddCommand(new MLCommand(null, "ActivateAll", @"", "", ActivateAll));
            ml.AddCommand(new MLCommand(null, "ChangeFullScreenStateByID", @"/[INTEGER]/[BOOL]", "", ChangeFullScreenStateByID));
            ml.AddCommand(new MLCommand(null, "ChangeFullScreenStateByIP", @"/[STRING]/[BOOL]", "", ChangeFullScreenStateByIP));
            ml.AddCommand(new MLCommand(null, "GetMediaInfo", @"/[INTEGER]", "", GetMediaInfo));
            ml.AddCommand(new MLCommand(null, "SetParamDouble", @"/[INTEGER]/[INTEGER]/[STRING]/[FLOAT]", "Add or subtract a value from a parameter, siteNum: Site ID, deviceNum: Device ID, ParamName: Name for the parameter. (see Class Param or this parameter list), value: Value to add, can be negative Success. When false is returned check AutoGetLastError()", SetParamDouble));
            ml.AddCommand(new MLCommand(null, "SetParamDoubleExtended", @"/[INTEGER]/[INTEGER]/[STRING]/[FLOAT]/[BOOL]/[BOOL]", "Add or subtract a value from a parameter, First Int: Site ID, Second Int: Device ID, STRING: Name for the parameter. (see Class Param or this parameter list), Float: Value to add, can be negative Success, First Bool: Silent Mode, Second  Bool: Transistion ON/OFF When false is returned check AutoGetLastError()", SetParamDoubleExtended));

            // Registered twice under one name, without and with a trailing TIMECODE delay. Both
            // registrations route to the same handler, which accepts 3 or 4 entries.
            ml.AddCommand(new MLCommand(null, "SetSequenceTransportMode", @"/[INTEGER]/[STRING]", "Sets the transport mode for sequence with given ID, Integer = ID, String = Transport mode, case sensitive (Play/Pause/Stop)", SetSequenceTransportMode));
            ml.AddCommand(new MLCommand(null, "SetSequenceTransportMode", @"/[INTEGER]/[STRING]/[TIMECODE]", "Sets the transport mode for sequence with given ID, Integer = ID, String = Transport mode, case sensitive (Play/Pause/Stop), [TIMECODE = Delay before the command]", SetSequenceTransportMode));
            ml.AddCommand(new MLCommand(null, "GetLastError", @"", "", GetLastError));

            ml.AddCommand(new MLCommand(null, "SetSequenceCuePlayMode", @"/[INTEGER]/[INTEGER]/[STRING]", "", SetSequenceCuePlayMode));
            ml.AddCommand(new MLCommand(null, "ActivateParam", @"/[INTEGER]/[INTEGER]/[STRING]", "", ActivateParam));

            ml.AddCommand(new MLCommand(null, "ClearActiveParam", @"/[INTEGER]/[INTEGER]/[STRING]", "", ClearActiveParam));
            ml.AddCommand(new MLCommand(null, "SetSequenceTransparency", @"/[INTEGER]/[INTEGER]", "", SetSequenceTransparency));

            ml.AddCommand(new MLCommand(null, "ReloadResource", @"/[STRING]", "", ReloadResource));
            ml.AddCommand(new MLCommand(null, "ReloadResourceMedia", @"/[INTEGER]/[INTEGER]", "Trigger reload for media with given ID ID1: Folder-ID ID2: Item ID", ReloadResourceMedia));
            ml.AddCommand(new MLCommand(null, "ReloadAndSpreadresourceByItemIndex", @"/[INTEGER]", "Trigger reload and spread for resource identified by tree item index ID: tree item id of resource", ReloadAndSpreadresourceByItemIndex));
            ml.AddCommand(new MLCommand(null, "GetSequenceTime", @"/[INTEGER]", "", GetSequenceTime));

            ml.AddCommand(new MLCommand(null, "GetRemainingTimeUntilNextCue", @"/[INTEGER]", "Get remaining time until the next cue for given sequence ID: Sequence ID", GetRemainingTimeUntilNextCue));

            MLCommand c;
            // Eight signature fields plus the command name give the 9 entries that ML_DeviceFade
            // checks for before parsing.
            c = new MLCommand(null, "FadeParamDouble", @"/[INTEGER]/[INTEGER]/[STRING]/[BOOL]/[BOOL]/[FLOAT]/[FLOAT]/[TIMECODE]", "First Int: Site ID, Second Int: Device ID, STRING: Name of parameter. (see SDK parameter list),First Bool: Silent Mode, Second  Bool: Transistion ON/OFF,First Float: From, Second Float: To, Timecode: Fade duration", ML_DeviceFade);
            ml.AddCommand(c);
            c = new MLCommand(null, "AssignMedia", @"/[INTEGER]/[INTEGER]/[INTEGER]/[INTEGER]", "site id, device id, dmx id (Folder), dmx id (item)", AssignMedia);
            ml.AddCommand(c);
            c = new MLCommand(null, "SetContentAtTime", @"/[INTEGER]/[INTEGER]/[INTEGER]/[TIMECODE]/[INTEGER]/[INTEGER]", "site id, device id, seq id, tc, dmx id (Folder), dmx id (item)", SetContentAtTime);
            ml.AddCommand(c);
            c = new MLCommand(null, "GetIsConnected", @"", "", GetIsConnected);
            ml.AddCommand(c);
            c = new MLCommand(null, "SetSequenceCueJumpTargetTime", @"/[INTEGER]/[INTEGER]/[TIMECODE]", "seq id, cue id, tc[nr]cue id must be a jump cue", SetSequenceCueJumpTargetTime);
            ml.AddCommand(c);
            c = new MLCommand(null, "SetSequenceCueJumpCount", @"/[INTEGER]/[INTEGER]/[INTEGER]", "seq id, cue id, jumpCount", SetSequenceCueJumpCount);
            ml.AddCommand(c);
            c = new MLCommand(null, "ResetSequenceCueTriggerCount", @"/[INTEGER]/[INTEGER]", "seq id, cue id", ResetSequenceCueTriggerCount);
            ml.AddCommand(c);
            c = new MLCommand(null, "ResetDevice", @"[INTEGER]/[INTEGER]", "site id, device id", ResetDevice);
            ml.AddCommand(c);

            // LoadProject takes two strings and a bool, so its handler checks for 4 entries;
            // CloseProject takes one bool and checks for 2.
            ml.AddCommand(new MLCommand(null, "LoadProject", @"/[STRING]/[STRING]/[BOOL]", "Loads a project from given path with given filename. First param: Folder name, Second param: Project file name, Third param: Save the existing project before opening the new one?", LoadProject));
            ml.AddCommand(new MLCommand(null, "CloseProject", @"/[BOOL]", "Closes the current project Param: Save project before close?", CloseProject));
        }

        /// <summary>
        /// Declares the events sent back over MasterLink. The names match the prefixes that
        /// GetLastError, GetIsConnected, GetSequenceTime and GetRemainingTimeUntilNextCue put in
        /// front of their data.
        /// </summary>
        private void AddEvents()
        {
            // Uses MLEventError as its name with a single STRING field; GetLastError fills that
            // field with the escaped AutoError text.
            MLEvent m = new MLEvent(null, MLEventError, @"[STRING]", @"Letzte Fehlermeldung aus Pandoras Box System (GetLastError-Antwort)");
            ml.AddEvent(m);

            m = new MLEvent(null, "IsConnected", @"[BOOL]", @"");
            ml.AddEvent(m);

            m = new MLEvent(null, "SequenceTime", @"[TIMECODE]", @"");
            ml.AddEvent(m);

            m = new MLEvent(null, "TimeUntilNextCue", @"[TIMECODE]", @"");
            ml.AddEvent(m);

            m = new MLEvent(null, "Nack", @"[STRING]", @"");
            ml.AddEvent(m);
        }

        /// <summary>
        /// Undoes InitMasterLink: it removes every handler added there, then detaches.
        /// </summary>
        private void CleanupMasterLink()
        {
            // Nothing to undo when InitMasterLink never created a MasterLink.
            if (ml == null)
            {
                return;
            }

            ml.Connected -= ml_Client_Connected;
            ml.ConnectionClosed -= ml_Client_ConnectionClosed;
            ml.Disconnected -= ml_Client_Disconnected;
            ml.NameChanged -= ml_NameChanged;
            ml.DataReceived -= ml_DataReceived;
            ml.Registered -= ml_Registered;
            ml.PresentationStarted -= ml_PresentationStarted;
            ml.PresentationStopped -= ml_PresentationStopped;

            // Detached only after all eight handlers are removed, so no handler of this window is
            // invoked for events raised during or after detaching.
            ml.DetachMasterlink();
        }

        /// <summary>
        /// Shared by the Connected handler; it shows the connection indicator and the master's
        /// name.
        /// </summary>
        private void Connected(MasterLink ml)
        {
            // Fires when the sender was not a MasterLink, because the callers pass sender as
            // MasterLink, which yields null for any other type.
            Trace.Assert(ml != null);
            Trace.WriteLine("Connected to master " + ml.Master);
            Action a = delegate
            {
                MLConnected.Visibility = Visibility.Visible;
                CurrentMaster.Text = ml.Master;
            };
            // BeginInvoke queues the control updates on the window's dispatcher thread, which owns
            // MLConnected and CurrentMaster, and returns without waiting. The delegate reads
            // Master when it runs, not when it is queued.
            Dispatcher.BeginInvoke(a, System.Array.Empty<object>());
        }

        /// <summary>
        /// Reached from both ConnectionClosed and Disconnected. It hides the indicator and clears
        /// the master name, queued on the dispatcher like Connected.
        /// </summary>
        private void Disconnected(MasterLink ml)
        {
            Trace.Assert(ml != null);
            Trace.WriteLine("Disconnected from master");
            Action a = delegate
            {
                MLConnected.Visibility = Visibility.Hidden;
                CurrentMaster.Text = "";
            };
            Dispatcher.BeginInvoke(a, System.Array.Empty<object>());
        }

        private void ml_Client_Connected(object sender, MLEventArgs e)
        {
            Connected(sender as MasterLink);
        }

        /// <summary>
        /// ConnectionClosed carries plain EventArgs and Disconnected carries MLEventArgs; both end
        /// in the same UI reset.
        /// </summary>
        private void ml_Client_ConnectionClosed(object sender, EventArgs e)
        {
            Disconnected(sender as MasterLink);
        }

        private void ml_Client_Disconnected(object sender, MLEventArgs e)
        {
            Disconnected(sender as MasterLink);
        }

        private void ml_NameChanged(object sender, MLEventArgs e)
        {
        }

        /// <summary>
        /// Connect is called only once MasterLink reports registration, so connecting starts on a
        /// link that has finished registering.
        /// </summary>
        private void ml_Registered(object sender, MLEventArgs e)
        {
            (sender as MasterLink).Connect();
        }

        /// <summary>
        /// Logs inbound traffic with an inward arrow; SendEvent logs outgoing data with the arrow
        /// the other way, so the two directions can be told apart in the trace.
        /// </summary>
        private void ml_DataReceived(object sender, MLDataReceivedArgs e)
        {
            Trace.WriteLine("-> " + e.Data);
        }

        /// <summary>
        /// Minimises the window each time a presentation starts; the change goes through the
        /// dispatcher like the other UI updates.
        /// </summary>
        private void ml_PresentationStarted(object sender, EventArgs e)
        {
            Action a = delegate
            {
                WindowState = System.Windows.WindowState.Minimized;
            };
            Dispatcher.BeginInvoke(a, System.Array.Empty<object>());
        }

        private void ml_PresentationStopped(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Every outgoing event in this window passes through here, so each one is traced before
        /// the MasterLink sends it; the caller chooses which MasterLink is used.
        /// </summary>
        private void SendEvent(MasterLink ml, string Data)
        {
            Trace.WriteLine("<- " + Data);
            ml.SendEvent(Data);
        }

        /// <summary>
        /// Runs on each timer tick and advances every queued fade by one step under the lock that
        /// ML_DeviceFade also takes.
        /// </summary>
        private void fadeTimer_Tick(object sender, EventArgs e)
        {
            lock (fadeCommandsLock)
            {
                // Walks backwards so RemoveAt(i) only shifts entries already visited. With three
                // fades where the last and first finish, index 2 is stepped and removed, index 1
                // is stepped, and index 0 is stepped and removed; none is skipped.
                for (int i = fadeCommands.Count - 1; i >= 0; i--)
                {
                    var f = fadeCommands[i];
                    // The step runs before the finish check, so a fade is dropped on the same tick
                    // where IsFinished first reads true after a step.
                    f.NextStep();
                    if (f.IsFinished)
                        fadeCommands.RemoveAt(i);
                }
            }
        }

        #region Implementation of MasterLinkServer

        /// <summary>
        /// The handlers below share one pattern: check the entry count, parse the arguments, call
        /// Auto, and on false copy Auto.GetLastError into Params.Error and return -1. A return of 0
        /// means success.
        /// </summary>
        private int Initialize(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 3)
            {
                // Params[0] is the command name, so the message names the command that was sent
                // with the wrong number of arguments.
                Params.Error = Params[0] + " has wrong number of arguments";
                return -1;
            }

            // Slash.QDeSlash turns the received string argument back into plain text before Auto
            // sees it; every STRING argument below goes through it.
            string host = Slash.QDeSlash(Params[1]);
            // int.Parse throws on text that is not a whole number; like every handler here, this
            // one does not catch the exception.
            int port = int.Parse(Params[2]);

            bool result = Auto.Initialize(host, port);
            if (!result)
            {
                AutoError error = Auto.GetLastError();
                // The result reads as the command name, then "failed", then the AutoError's
                // ToString in parentheses.
                Params.Error = string.Format("{0} failed ({1})", Params[0], error.ToString());
                return -1;
            }

            return 0;
        }

        private int InitializeTCP(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 4)
            {
                Params.Error = Params[0] + " has wrong number of arguments";
                return -1;
            }
            string host = Slash.QDeSlash(Params[1]);
            int port = int.Parse(Params[2]);
            // bool.Parse accepts True or False in any letter case, ignoring surrounding spaces,
            // and throws on anything else.
            bool startReceiveThread = bool.Parse(Params[3]);

            bool result = Auto.InitializeTCP(host, port, startReceiveThread);
            if (!result)
            {
                AutoError error = Auto.GetLastError();
                Params.Error = string.Format("{0} failed ({1})", Params[0], error.ToString());
                return -1;
            }

            return 0;
        }

        private int UnInitialize(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 1)
            {
                Params.Error = Params[0] + " has wrong number of arguments";
                return -1;
            }

            bool result = Auto.UnInitialize();
            if (!result)
            {
                AutoError error = Auto.GetLastError();
                Params.Error = string.Format("{0} failed ({1})", Params[0], error.ToString());
                return -1;
            }

            return 0;
        }

        private int MoveSequenceToCue(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 3)
            {
                Params.Error = Params[0] + " has wrong number of arguments";
                return -1;
            }

            int seqId = int.Parse(Params[1]);
            int cueId = int.Parse(Params[2]);

            bool result = Auto.MoveSequenceToCue(seqId, cueId);
            if (!result)
            {
                AutoError error = Auto.GetLastError();
                Params.Error = string.Format("{0} failed ({1})", Params[0], error.ToString());
                return -1;
            }

            return 0;
        }


        /// <summary>
        /// The target time arrives as four separate integers rather than a TIMECODE, which gives
        /// six entries in all.
        /// </summary>
        private int MoveSequenceToTime(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 6)
            {
                Params.Error = Params[0] + " has wrong number of arguments";
                return -1;
            }

            int Id = int.Parse(Params[1]);
            int hours = int.Parse(Params[2]);
            int minutes = int.Parse(Params[3]);
            int seconds = int.Parse(Params[4]);
            int frames = int.Parse(Params[5]);

            bool result = Auto.MoveSequenceToTime(Id, hours, minutes, seconds, frames);
            if (!result)
            {
                AutoError error = Auto.GetLastError();
                Params.Error = string.Format("{0} failed ({1})", Params[0], error.ToString());
                return -1;
            }

            return 0;
        }

        private int ActivateAll(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 1)
            {
                Params.Error = Params[0] + " has wrong number of arguments";
                return -1;
            }

            bool result = Auto.ActivateAll();
            if (!result)
            {
                AutoError error = Auto.GetLastError();
                Params.Error = string.Format("{0} failed ({1})", Params[0], error.ToString());
                return -1;
            }

            return 0;
        }

        private int ActivateParam(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 4)
            {
                Params.Error = Params[0] + " has wrong number of arguments";
                return -1;
            }

            // The parameter name is the fourth entry; the site and device IDs are parsed inline in
            // the call.
            string paramName = Slash.QDeSlash(Params[3]);
            bool result = Auto.ActivateParam(int.Parse(Params[1]), int.Parse(Params[2]), paramName);
            if (!result)
            {
                AutoError error = Auto.GetLastError();
                Params.Error = string.Format("{0} failed ({1})", Params[0], error.ToString());
                return -1;
            }

            return 0;
        }

        private int ClearActiveParam(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 4)
            {
                Params.Error = Params[0] + " has wrong number of arguments";
                return -1;
            }

            string paramName = Slash.QDeSlash(Params[3]);
            bool result = Auto.ClearActiveParam(int.Parse(Params[1]), int.Parse(Params[2]), paramName);
            if (!result)
            {
                AutoError error = Auto.GetLastError();
                Params.Error = string.Format("{0} failed ({1})", Params[0], error.ToString());
                return -1;
            }

            return 0;
        }

        private int ChangeFullScreenStateByID(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 3)
            {
                Params.Error = Params[0] + " has wrong number of arguments";
                return -1;
            }

            int monitorId = int.Parse(Params[1]);
            bool set = bool.Parse(Params[2]);
            bool result = Auto.ChangeFullscreenStateById(monitorId, set);
            if (!result)
            {
                AutoError error = Auto.GetLastError();
                Params.Error = string.Format("{0} failed ({1})", Params[0], error.ToString());
                return -1;
            }

            return 0;
        }

        private int ChangeFullScreenStateByIP(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 3)
            {
                Params.Error = Params[0] + " has wrong number of arguments";
                return -1;
            }

            string monitorId = Slash.QDeSlash(Params[1]);
            bool set = bool.Parse(Params[2]);
            bool result = Auto.ChangeFullscreenStateByIp(monitorId, set);
            if (!result)
            {
                AutoError error = Auto.GetLastError();
                Params.Error = string.Format("{0} failed ({1})", Params[0], error.ToString());
                return -1;
            }

            return 0;
        }

        private int GetMediaInfo(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 2)
            {
                Params.Error = Params[0] + " has wrong number of arguments";
                return -1;
            }

            int id = int.Parse(Params[1]);
            MediaType1 mediaData = new MediaType1();
            bool result = Auto.GetMediaInfo1(id, ref mediaData);
            if (!result)
            {
                AutoError error = Auto.GetLastError();
                Params.Error = string.Format("{0} failed ({1})", Params[0], error.ToString());
                return -1;
            }

            return 0;
        }

        private int SetParamDouble(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 5)
            {
                Params.Error = Params[0] + " has wrong number of arguments";
                return -1;
            }

            // The invariant culture makes "0.5" parse as 0.5 whatever the machine locale. "0,5"
            // reads the comma as a group separator and gives 5.
            double d = double.Parse(Params[4], System.Globalization.CultureInfo.InvariantCulture);

            bool result = Auto.SetParamDouble(int.Parse(Params[1]), int.Parse(Params[2]), Slash.QDeSlash(Params[3]), d);
            if (!result)
            {
                AutoError error = Auto.GetLastError();
                Params.Error = string.Format("{0} failed ({1})", Params[0], error.ToString());
                return -1;
            }

            return 0;
        }

        private int SetParamDoubleExtended(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 7)
            {
                Params.Error = Params[0] + " has wrong number of arguments";
                return -1;
            }

            // Entries 5 and 6 are the two bools, passed after the value in signature order.
            double d = double.Parse(Params[4], System.Globalization.CultureInfo.InvariantCulture);

            bool result = Auto.SetParamDoubleExtended(int.Parse(Params[1]), int.Parse(Params[2]), Slash.QDeSlash(Params[3]), d, bool.Parse(Params[5]), bool.Parse(Params[6]));
            if (!result)
            {
                AutoError error = Auto.GetLastError();
                Params.Error = string.Format("{0} failed ({1})", Params[0], error.ToString());
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Queues a fade rather than setting the value at once. Each timer tick later calls
        /// SetParamDoubleExtended with the fade's current value.
        /// </summary>
        private int ML_DeviceFade(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 9)
            {
                Params.Error = Params[0] + " has wrong number of arguments";
                return -1;
            }

            int siteNum = int.Parse(Params[1]);
            int deviceNum = int.Parse(Params[2]);
            string paramName = Slash.QDeSlash(Params[3]);
            bool silent = bool.Parse(Params[4]);
            bool direct = bool.Parse(Params[5]);

            // Both ends of the fade use the invariant culture, for the same reason as
            // SetParamDouble.
            double from = double.Parse(Params[6], System.Globalization.CultureInfo.InvariantCulture);
            double to = double.Parse(Params[7], System.Globalization.CultureInfo.InvariantCulture);

            // The duration arrives as TIMECODE text. The lambda below captures the parsed site,
            // device, parameter and flags, so every step of this fade writes to the same target.
            // Casting TotalMilliseconds to int drops any fraction, so 1.5 s becomes 1500.
            System.TimeSpan fadeLength = TC_Functions.iSyTC2TimeSpan(Params[8]);

            // creating and starting the fade command
            FadeCommand fade = new FadeCommand(
                f => Auto.SetParamDoubleExtended(siteNum, deviceNum, paramName, f, silent, direct),
                from,
                to,
                (int)fadeLength.TotalMilliseconds);

            // Added under the lock shared with fadeTimer_Tick. The command returns 0 as soon as
            // the fade is queued, before any step runs, so this result does not cover the later
            // steps.
            lock (fadeCommandsLock)
            {
                fadeCommands.Add(fade);
            }

            return 0;
        }

        /// <summary>
        /// Accepts 3 entries, or 4 when the TIMECODE delay form is used.
        /// </summary>
        private int SetSequenceTransportMode(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 3 && Params.Count != 4)
            {
                Params.Error = Params[0] + " has wrong number of arguments";
                return -1;
            }

            if (Params.Count == 4)
            {
                System.TimeSpan delay = TC_Functions.iSyTC2TimeSpan(Params[3]);
                // A zero or negative delay skips the wait. A positive delay holds this handler for
                // its whole length before the mode is sent; for example, 2 s of timecode holds the
                // call for about 2000 ms.
                if (delay > TimeSpan.Zero)
                {
                    // I know Wait & Sleep is not very precise but I hope it's precise enough in this case
                    Thread.Sleep((int)delay.TotalMilliseconds);
                }
            }

            // The mode text is passed on after unescaping; unlike SetSequenceCuePlayMode, it is
            // not checked against a list here.
            bool result = Auto.SetSequenceTransportMode(int.Parse(Params[1]), Slash.QDeSlash(Params[2]));
            if (!result)
            {
                AutoError error = Auto.GetLastError();
                Params.Error = string.Format("{0} failed ({1})", Params[0], error.ToString());
                return -1;
            }

            return 0;
        }

        private int SetSequenceTransparency(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 3)
            {
                Params.Error = Params[0] + " has wrong number of arguments";
                return -1;
            }

            bool result = Auto.SetSequenceTransparency(int.Parse(Params[1]), int.Parse(Params[2]));
            if (!result)
            {
                AutoError error = Auto.GetLastError();
                Params.Error = string.Format("{0} failed ({1})", Params[0], error.ToString());
                return -1;
            }

            return 0;
        }

        private int ReloadResource(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 2)
            {
                Params.Error = Params[0] + " has wrong number of arguments";
                return -1;
            }

            bool result = Auto.ReloadResource(Slash.QDeSlash(Params[1]));
            if (!result)
            {
                AutoError error = Auto.GetLastError();
                Params.Error = string.Format("{0} failed ({1})", Params[0], error.ToString());
                return -1;
            }

            return 0;
        }

        private int ReloadResourceMedia(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 3)
            {
                Params.Error = Params[0] + " has wrong number of arguments";
                return -1;
            }

            bool result = Auto.ReloadMediaById(int.Parse(Params[1]), int.Parse(Params[2]));
            if (!result)
            {
                AutoError error = Auto.GetLastError();
                Params.Error = string.Format("{0} failed ({1})", Params[0], error.ToString());
                return -1;
            }

            return 0;
        }


        private int ReloadAndSpreadresourceByItemIndex(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 2)
            {
                Params.Error = Params[0] + " has wrong number of arguments";
                return -1;
            }

            bool result = Auto.ReloadAndSpreadResourceByItemIndex(int.Parse(Params[1]));
            if (!result)
            {
                AutoError error = Auto.GetLastError();
                Params.Error = string.Format("{0} failed ({1})", Params[0], error.ToString());
                return -1;
            }

            return 0;
        }


        /// <summary>
        /// Maps the text to a CuePlayMode by exact, case-sensitive match. "play" falls to the
        /// default branch and fails without calling Auto.
        /// </summary>
        private int SetSequenceCuePlayMode(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 4)
            {
                Params.Error = Params[0] + " has wrong number of arguments";
                return -1;
            }

            string playModeStr = Slash.QDeSlash(Params[3]);
            bool result = false;
            switch (playModeStr)
            {
                case "Play":
                    result = Auto.SetSequenceCuePlayMode(int.Parse(Params[1]), int.Parse(Params[2]), CuePlayMode.Play);
                    break;
                case "Stop":
                    result = Auto.SetSequenceCuePlayMode(int.Parse(Params[1]), int.Parse(Params[2]), CuePlayMode.Stop);
                    break;
                case "Pause":
                    result = Auto.SetSequenceCuePlayMode(int.Parse(Params[1]), int.Parse(Params[2]), CuePlayMode.Pause);
                    break;
                case "Wait":
                    result = Auto.SetSequenceCuePlayMode(int.Parse(Params[1]), int.Parse(Params[2]), CuePlayMode.Wait);
                    break;
                case "Jump":
                    result = Auto.SetSequenceCuePlayMode(int.Parse(Params[1]), int.Parse(Params[2]), CuePlayMode.Jump);
                    break;
                default:
                    // This failure does not read Auto.GetLastError, since no Auto call was made.
                    Params.Error = string.Format("{0} failed ({1})", Params[0], "no such playmode");
                    return -1;
            }

            if (!result)
            {
                AutoError error = Auto.GetLastError();
                Params.Error = string.Format("{0} failed ({1})", Params[0], error.ToString());
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Answers by event rather than through Params.Error. The error text is escaped with
        /// Slash.QSlash and sent after the error prefix and a slash.
        /// </summary>
        private int GetLastError(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 1)
            {
                Params.Error = Params[0] + " has wrong number of arguments";
                return -1;
            }

            AutoError error = Auto.GetLastError();
            SendEvent(sender, "PandorasBoxError:/" + Slash.QSlash(error.ToString()));
            return 0;
        }

        /// <summary>
        /// Reads the sequence's current time into a TimeType through ref and, on success, sends it
        /// as a SequenceTime event.
        /// </summary>
        private int GetSequenceTime(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 2)
            {
                Params.Error = Params[0] + " has wrong number of arguments";
                return -1;
            }

            int seqId = int.Parse(Params[1]);
            TimeType timeData = new TimeType();
            bool result = Auto.GetSequenceTime(seqId, ref timeData);
            if (!result)
            {
                AutoError error = Auto.GetLastError();
                Params.Error = string.Format("{0} failed ({1})", Params[0], error.ToString());
                return -1;
            }

            int frames = timeData.Frames;
            int seconds = timeData.Seconds;
            int minutes = timeData.Minutes;
            int hours = timeData.Hours;

            // Each field is zero-padded to two digits and the whole is wrapped in single quotes.
            // Hours 1, minutes 2, seconds 3 and frames 4 give '01:02:03:04'; values of 100 or more
            // keep all their digits.
            string strrt = "'" + hours.ToString("00") + ":" + minutes.ToString("00") + ":" + seconds.ToString("00") + ":" + frames.ToString("00") + "'";
            SendEvent(ml, "SequenceTime/" + strrt);

            return 0;
        }
        /// <summary>
        /// Follows the same flow as GetSequenceTime, but reads the remaining time before the next
        /// cue and sends it as a TimeUntilNextCue event in the same quoted format.
        /// </summary>
        private int GetRemainingTimeUntilNextCue(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 2)
            {
                Params.Error = Params[0] + " has wrong number of arguments";
                return -1;
            }

            int seqId = int.Parse(Params[1]);
            TimeType timeData = new TimeType();
            bool result = Auto.GetRemainingTimeUntilNextCue(seqId, ref timeData);
            if (!result)
            {
                AutoError error = Auto.GetLastError();
                Params.Error = string.Format("{0} failed ({1})", Params[0], error.ToString());
                return -1;
            }

            int frames = timeData.Frames;
            int seconds = timeData.Seconds;
            int minutes = timeData.Minutes;
            int hours = timeData.Hours;

            string strrrt = "'" + hours.ToString("00") + ":" + minutes.ToString("00") + ":" + seconds.ToString("00") + ":" + frames.ToString("00") + "'";
            SendEvent(ml, "TimeUntilNextCue/" + strrrt);
            return 0;
        }

        /// <summary>
        /// Passes the four integers to Auto.AssignMedia in the order they were received.
        /// </summary>
        private int AssignMedia(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 5)
            {
                Params.Error = Params[0] + " has wrong number of arguments";
                return -1;
            }

            int seqId = int.Parse(Params[1]);
            int siteNum = int.Parse(Params[2]);
            int deviceNum = int.Parse(Params[3]);
            int contentInfoId = int.Parse(Params[4]);
            bool result = Auto.AssignMedia(seqId, siteNum, deviceNum, contentInfoId);
            if (!result)
            {
                AutoError error = Auto.GetLastError();
                Params.Error = string.Format("{0} failed ({1})", Params[0], error.ToString());
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Splits a TIMECODE into the hours, minutes, seconds and frames that Auto.SetContentAtTime
        /// takes, along with the IDs around it.
        /// </summary>
        private int SetContentAtTime(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 7)
            {
                Params.Error = Params[0] + " has wrong number of arguments";
                return -1;
            }

            int siteNum = int.Parse(Params[1]);
            int deviceNum = int.Parse(Params[2]);
            int seqId = int.Parse(Params[3]);
            System.TimeSpan timecode = TC_Functions.iSyTC2TimeSpan(Params[4]);
            int hours = timecode.Hours;
            int minutes = timecode.Minutes;
            int seconds = timecode.Seconds;
            // Frames are derived from the millisecond part at 25 per second with integer division.
            // 480 ms gives 480*25/1000 = 12 and 999 ms gives 24, so the result stays within 0..24.
            int frames = timecode.Milliseconds * 25 / 1000;
            int contentInfoId = int.Parse(Params[5]);
            int deviceLocalId = int.Parse(Params[6]);
            bool result = Auto.SetContentAtTime(siteNum, deviceNum, seqId, hours, minutes, seconds, frames, contentInfoId, deviceLocalId);
            if (!result)
            {
                AutoError error = Auto.GetLastError();
                Params.Error = string.Format("{0} failed ({1})", Params[0], error.ToString());
                return -1;
            }
            return 0;
        }

        private int SetSequenceCueJumpTargetTime(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 4)
            {
                Params.Error = Params[0] + " has wrong number of arguments";
                return -1;
            }

            int seqId = int.Parse(Params[1]);
            int deviceCueId = int.Parse(Params[2]);
            System.TimeSpan timecode = TC_Functions.iSyTC2TimeSpan(Params[3]);
            int hours = timecode.Hours;
            int minutes = timecode.Minutes;
            int seconds = timecode.Seconds;
            // Uses the same 25-per-second conversion as SetContentAtTime: 40 ms gives 1 frame and
            // 39 ms gives 0.
            int frames = timecode.Milliseconds * 25 / 1000;
            bool result = Auto.SetSequenceCueJumpTargetTime(seqId, deviceCueId, hours, minutes, seconds, frames);
            if (!result)
            {
                AutoError error = Auto.GetLastError();
                Params.Error = string.Format("{0} failed ({1})", Params[0], error.ToString());
                return -1;
            }
            return 0;
        }

        private int SetSequenceCueJumpCount(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 4)
            {
                Params.Error = Params[0] + " has wrong number of arguments";
                return -1;
            }

            int seqId = int.Parse(Params[1]);
            int deviceCueId = int.Parse(Params[2]);
            int jumpCount = int.Parse(Params[3]);
            bool result = Auto.SetSequenceCueJumpCount(seqId, deviceCueId, jumpCount);
            if (!result)
            {
                AutoError error = Auto.GetLastError();
                Params.Error = string.Format("{0} failed ({1})", Params[0], error.ToString());
                return -1;
            }
            return 0;
        }

        private int ResetSequenceCueTriggerCount(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 3)
            {
                Params.Error = Params[0] + " has wrong number of arguments";
                return -1;
            }

            int seqId = int.Parse(Params[1]);
            int deviceCueId = int.Parse(Params[2]);
            bool result = Auto.ResetSequenceCueTriggerCount(seqId, deviceCueId);
            if (!result)
            {
                AutoError error = Auto.GetLastError();
                Params.Error = string.Format("{0} failed ({1})", Params[0], error.ToString());
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Answers with an IsConnected event carrying TRUE or FALSE in capitals. No Error is set
        /// either way, so a correct count leads to a return of 0.
        /// </summary>
        private int GetIsConnected(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 1)
            {
                Params.Error = Params[0] + " has wrong number of arguments";
                return -1;
            }

            bool isConnected = Auto.GetIsConnected();
            SendEvent(sender, "IsConnected/" + (isConnected ? "TRUE" : "FALSE"));

            return 0;
        }

        private int ResetDevice(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 3)
            {
                Params.Error = Params[0] + " has wrong number of arguments";
                return -1;
            }

            int siteNum = int.Parse(Params[1]);
            int deviceNum = int.Parse(Params[2]);
            bool result = Auto.ResetDevice(siteNum, deviceNum);
            if (!result)
            {
                AutoError error = Auto.GetLastError();
                Params.Error = string.Format("{0} failed ({1})", Params[0], error.ToString());
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Both the folder and the file name are unescaped; the third entry is passed to
        /// Auto.LoadProject as its save flag.
        /// </summary>
        private int LoadProject(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 4)
            {
                Params.Error = Params[0] + " has wrong number of arguments";
                return -1;
            }
            string filepath = Slash.QDeSlash(Params[1]);
            string filename = Slash.QDeSlash(Params[2]);
            bool save = bool.Parse(Params[3]);
            bool result = Auto.LoadProject(filepath, filename, save);
            if (!result)
            {
                AutoError error = Auto.GetLastError();
                Params.Error = string.Format("{0} failed ({1})", Params[0], error.ToString());
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// One bool entry plus the name, so Count must be 2; that bool is passed straight to
        /// Auto.CloseProject.
        /// </summary>
        private int CloseProject(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 2)
            {
                Params.Error = Params[0] + " has wrong number of arguments";
                return -1;
            }
            bool result = Auto.CloseProject(bool.Parse(Params[1]));
            if (!result)
            {
                AutoError error = Auto.GetLastError();
                Params.Error = string.Format("{0} failed ({1})", Params[0], error.ToString());
                return -1;
            }
            return 0;
        }
        #endregion
    }
}
