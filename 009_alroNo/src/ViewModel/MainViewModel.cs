/*
 * Bridges a MasterLink network node to a set of PJLink projector devices and exposes the link
 * state to the UI. Outside design mode, the constructor attaches to MasterLink, registers its
 * commands and events, and starts a polling timer. Incoming commands do one of three things: add a
 * device to a dictionary keyed by id, add a polling query, or build a PJLink command and pass it
 * to one device. Device results come back through deviceCommandResult, which turns them into
 * slash-separated MasterLink events. Two locks guard the device dictionary and the polling list;
 * the timer takes the polling lock first and the device lock second, so code that needs both
 * should keep that order.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Threading;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using ML_Connection.Net;
using iSObjects.Net;
using System.IO.Ports;
using System.Threading;

namespace alroNo.ViewModel
{
    /// <summary>
    /// Derives from ViewModelBase, which supplies IsInDesignMode, RaisePropertyChanged and the
    /// Cleanup override point used below.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        #region Private fields

        /// <summary>
        /// Guards pjlinkDevices. The System.Threading.Timer callback runs on a thread-pool thread
        /// while command handlers add and look up devices, so every access to the dictionary here
        /// is taken under this lock.
        /// </summary>
        private object pjlinkDevicesLock = new object();
        /// <summary>
        /// Keyed by the id after QDeSlash. The default string comparer is ordinal and
        /// case-sensitive, so "P1" and "p1" are two separate devices.
        /// </summary>
        private Dictionary<string, alroNo.Model.PJLink.Device> pjlinkDevices = new Dictionary<string, Model.PJLink.Device>();
        /// <summary>
        /// Used both as the first due time and as the repeat period of pollingTimer; only
        /// MLSetPollingInterval replaces it, and that handler rejects values under 5 seconds.
        /// </summary>
        private TimeSpan pollingInterval = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Stays null in design mode because the constructor only creates it on the runtime branch.
        /// </summary>
        private Timer pollingTimer;

        /// <summary>
        /// Guards pollingCommands; onPolling enumerates the list under this lock, so adding to it
        /// without the lock could break that enumeration.
        /// </summary>
        private object pollingCommandsLock = new object();
        /// <summary>
        /// Holds template commands, at most one per concrete command type (see AddPollingCommand);
        /// each tick sends clones of them, never the templates themselves.
        /// </summary>
        private List<alroNo.Model.PJLink.Commands.Command> pollingCommands = new List<Model.PJLink.Commands.Command>();

        #endregion

        #region Public properties

        public const string IsConnectedPropertyName = "IsConnected";
        private bool isConnected;
        public bool IsConnected
        {
            get
            {
                return isConnected;
            }
            set
            {
                // Equal values return early, so bindings only get a notification on a real change.
                if (isConnected == value)
                {
                    return;
                }

                isConnected = value;
                RaisePropertyChanged(IsConnectedPropertyName);
            }
        }

        public const string CurrentMasterPropertyName = "CurrentMaster";
        /// <summary>
        /// Empty while there is no master; Disconnected resets it to "" and Connected fills it from
        /// the sender's Master.
        /// </summary>
        private string currentMaster = "";
        public string CurrentMaster
        {
            get
            {
                return currentMaster;
            }
            set
            {
                if (currentMaster == value)
                {
                    return;
                }
                currentMaster = value;
                RaisePropertyChanged(CurrentMasterPropertyName);
            }
        }

        #endregion

        /// <summary>
        /// Created once in InitMasterLink; every SendEvent call in this class goes through this
        /// instance.
        /// </summary>
        private MasterLink ml;
        private string MLName;

        public MainViewModel()
        {
            // In the designer no link, commands or timer are created, so ml and pollingTimer
            // remain null there.
            if (IsInDesignMode)
            {
            }
            else
            {
                InitMasterLink();
                // The single-argument Timer constructor leaves the timer unarmed; Change then arms
                // it, so with the default 30 s the first poll happens 30 s after construction and
                // then every 30 s.
                pollingTimer = new Timer(onPolling);
                pollingTimer.Change(pollingInterval, pollingInterval);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. Each tick sends every polling command to every device, so
        /// 3 devices with power and lamp polling enabled give 6 commands per tick.
        /// </summary>
        private void onPolling(object state)
        {
            lock (pollingCommandsLock)
            {
                // Returning before the device lock is taken means an idle tick never contends with
                // command handlers.
                if (pollingCommands.Count == 0)
                    return; // nothing to poll
                lock (pjlinkDevicesLock)
                {
                    foreach (alroNo.Model.PJLink.Device d in pjlinkDevices.Values)
                    {
                        foreach (alroNo.Model.PJLink.Commands.Command c in pollingCommands)
                        {
                            // Clone hands each device its own command object, so the stored
                            // template is never the instance passed to a device and cannot be
                            // shared between devices.
                            d.ExecuteCommand(c.Clone());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Detaches MasterLink first, then disposes and removes every device under the device lock,
        /// so ExecuteCommand and onPolling cannot reach a device while it is being disposed.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            CleanupMasterLink();

            lock (pjlinkDevicesLock)
            {
                foreach (alroNo.Model.PJLink.Device d in pjlinkDevices.Values)
                {
                    d.Dispose();
                }
                pjlinkDevices.Clear();
            }
        }

        /// <summary>
        /// Event handlers, commands and events are all registered before AttachMasterlink, so they
        /// are already in place when the link is attached.
        /// </summary>
        private void InitMasterLink()
        {
            MLName = alroNo.Properties.Settings.Default.MLName;

            MasterLink.SetUISynchronizationContext();
            ml = new MasterLink(MLName, "PJLink 1.0.0.0", 2605, true);

            // Register event handlers
            ml.Connected += new EventHandler<MLEventArgs>(MLClient_Connected);
            ml.ConnectionClosed += new EventHandler(MLClient_ConnectionClosed);
            ml.Disconnected += new EventHandler<MLEventArgs>(MLClient_Disconnected);
            ml.NameChanged += new EventHandler<MLEventArgs>(MLClient_NameChanged);
            ml.HostChanged += new EventHandler<MLEventArgs>(MLClient_HostChanged);
            ml.DataReceived += new EventHandler<MLDataReceivedArgs>(MLClient_DataReceived);
            ml.Registered += new EventHandler<MLEventArgs>(MLClient_Registered);
            ml.PresentationStarted += new EventHandler(MLClient_PresentationStarted);
            ml.PresentationStopped += new EventHandler(MLClient_PresentationStopped);

            // AddMLCommands and AddMLEvents must run while ml is set and before attaching, since
            // both call methods on ml.
            AddMLCommands();
            AddMLEvents();

            ml.AttachMasterlink(); // attach to introducer
        }

        /// <summary>
        /// Registers the incoming commands. The same command name is registered several times with
        /// different parameter patterns, all sharing one handler; that handler tells the variants
        /// apart by Params.Count, where Params[0] is the command itself, so "AddDevice/ID/IP"
        /// arrives with Count 3.
        /// </summary>
        private void AddMLCommands()
        {
            // AddDevice/"ID"/"IP"/(Port)/(Password)
            MLCommand MLCmd = new MLCommand(
                "AddDevice",
                "AddDevice",
                "[STRING]/[STRING]",
                "ID, IP",
                new MLCommand.MLCommandHandler(MLAddDevice)
            );
            // The three AddDevice variants take 2, 3 or 4 arguments; MLAddDevice accordingly
            // accepts Count 3 to 5 and supplies defaults for the port and password.
            ml.AddCommand(MLCmd);
            MLCmd = new MLCommand(
                "AddDevice",
                "AddDevice",
                "[STRING]/[STRING]/[INTEGER]",
                "ID, IP, Port",
                new MLCommand.MLCommandHandler(MLAddDevice)
            );
            ml.AddCommand(MLCmd);
            MLCmd = new MLCommand(
                "AddDevice",
                "AddDevice",
                "[STRING]/[STRING]/[INTEGER]/[STRING]",
                "ID, IP, Port, Password",
                new MLCommand.MLCommandHandler(MLAddDevice)
            );
            ml.AddCommand(MLCmd);

            // The single TIMECODE argument is converted by TC_Functions.iSyTC2TimeSpan in
            // MLSetPollingInterval.
            MLCmd = new MLCommand(
                "Polling",
                "SetPollingInterval",
                "[TIMECODE]",
                "",
                new MLCommand.MLCommandHandler(MLSetPollingInterval)
            );
            ml.AddCommand(MLCmd);
            MLCmd = new MLCommand(
                "Polling",
                "PollPowerState",
                "",
                "Activate polling for power state",
                new MLCommand.MLCommandHandler(MLPollPowerState)
            );
            // The Poll commands take no arguments and apply to all devices at once. An entry added
            // by them stays in the list for the life of this view model; nothing in this class
            // removes it.
            ml.AddCommand(MLCmd);
            MLCmd = new MLCommand(
                "Polling",
                "PollErrorState",
                "",
                "Activate polling for error state",
                new MLCommand.MLCommandHandler(MLPollErrorState)
            );
            ml.AddCommand(MLCmd);
            MLCmd = new MLCommand(
                "Polling",
                "PollLampState",
                "",
                "Activate polling for lamp state and hour count",
                new MLCommand.MLCommandHandler(MLPollLampState)
            );
            ml.AddCommand(MLCmd);
            MLCmd = new MLCommand(
                "Polling",
                "PollInputState",
                "",
                "Activate polling for input state",
                new MLCommand.MLCommandHandler(MLPollInputState)
            );
            ml.AddCommand(MLCmd);
            MLCmd = new MLCommand(
                "Polling",
                "PollMuteState",
                "",
                "Activate polling for AV mute state",
                new MLCommand.MLCommandHandler(MLPollMuteState)
            );
            ml.AddCommand(MLCmd);

            // GetState/"ID"
            MLCmd = new MLCommand(
                "GetState",
                "GetPowerState",
                "[STRING]",
                "Get power state for ID",
                new MLCommand.MLCommandHandler(MLGetPowerState)
            );
            // The GetState commands query one device once. The handler only queues the query; the
            // answer arrives later as a State event through deviceCommandResult, or as ReplyError
            // if the device rejects it.
            ml.AddCommand(MLCmd);
            MLCmd = new MLCommand(
                "GetState",
                "GetErrorState",
                "[STRING]",
                "Get error state for ID",
                new MLCommand.MLCommandHandler(MLGetErrorState)
            );
            ml.AddCommand(MLCmd);
            MLCmd = new MLCommand(
                "GetState",
                "GetLampState",
                "[STRING]",
                "Get lamp state and hour count for ID",
                new MLCommand.MLCommandHandler(MLGetLampState)
            );
            ml.AddCommand(MLCmd);
            MLCmd = new MLCommand(
                "GetState",
                "GetInputState",
                "[STRING]",
                "Get input channel for ID",
                new MLCommand.MLCommandHandler(MLGetInputState)
            );
            ml.AddCommand(MLCmd);
            MLCmd = new MLCommand(
                "GetState",
                "GetMuteState",
                "[STRING]",
                "Get input channel for ID",
                new MLCommand.MLCommandHandler(MLGetMuteState)
            );
            ml.AddCommand(MLCmd);

            // Power/"ID"/ON, "ID"/OFF
            MLCmd = new MLCommand(
                "Power",
                "SetPowerOn",
                "[STRING]",
                "Turn on ID",
                new MLCommand.MLCommandHandler(MLSetPowerOn)
            );
            // Power commands carry only the device id; the resulting power state is reported back
            // as a PowerState event.
            ml.AddCommand(MLCmd);
            MLCmd = new MLCommand(
                "Power",
                "SetPowerOff",
                "[STRING]",
                "Turn off ID",
                new MLCommand.MLCommandHandler(MLSetPowerOff)
            );
            ml.AddCommand(MLCmd);

            // SetInput/"ID" or "ID"/1
            MLCmd = new MLCommand(
                "SetInput",
                "SetInputRGB",
                "[STRING]",
                "ID",
                new MLCommand.MLCommandHandler(MLSetInputRGB)
            );
            // Each input type is registered with and without a port number; the handlers default
            // the port to 1 and accept 1 to 9.
            ml.AddCommand(MLCmd);
            MLCmd = new MLCommand(
                "SetInput",
                "SetInputRGB",
                "[STRING]/[INTEGER]",
                "ID, port number",
                new MLCommand.MLCommandHandler(MLSetInputRGB)
            );
            ml.AddCommand(MLCmd);
            MLCmd = new MLCommand(
                "SetInput",
                "SetInputVideo",
                "[STRING]",
                "ID",
                new MLCommand.MLCommandHandler(MLSetInputVideo)
            );
            ml.AddCommand(MLCmd);
            MLCmd = new MLCommand(
                "SetInput",
                "SetInputVideo",
                "[STRING]/[INTEGER]",
                "ID, port number",
                new MLCommand.MLCommandHandler(MLSetInputVideo)
            );
            ml.AddCommand(MLCmd);
            MLCmd = new MLCommand(
                "SetInput",
                "SetInputDigital",
                "[STRING]",
                "ID",
                new MLCommand.MLCommandHandler(MLSetInputDigital)
            );
            ml.AddCommand(MLCmd);
            MLCmd = new MLCommand(
                "SetInput",
                "SetInputDigital",
                "[STRING]/[INTEGER]",
                "ID, port number",
                new MLCommand.MLCommandHandler(MLSetInputDigital)
            );
            ml.AddCommand(MLCmd);
            MLCmd = new MLCommand(
                "SetInput",
                "SetInputStorage",
                "[STRING]",
                "ID",
                new MLCommand.MLCommandHandler(MLSetInputStorage)
            );
            ml.AddCommand(MLCmd);
            MLCmd = new MLCommand(
                "SetInput",
                "SetInputStorage",
                "[STRING]/[INTEGER]",
                "ID, port number",
                new MLCommand.MLCommandHandler(MLSetInputStorage)
            );
            ml.AddCommand(MLCmd);
            MLCmd = new MLCommand(
                "SetInput",
                "SetInputNetwork",
                "[STRING]",
                "ID",
                new MLCommand.MLCommandHandler(MLSetInputNetwork)
            );
            ml.AddCommand(MLCmd);
            MLCmd = new MLCommand(
                "SetInput",
                "SetInputNetwork",
                "[STRING]/[INTEGER]",
                "ID, port number",
                new MLCommand.MLCommandHandler(MLSetInputNetwork)
            );
            ml.AddCommand(MLCmd);

            // Mute/"ID"
            MLCmd = new MLCommand(
                "Mute",
                "CloseShutter",
                "[STRING]",
                "ID",
                new MLCommand.MLCommandHandler(MLCloseShutter)
            );
            // CloseShutter and OpenShutter map to video mute on and off, AudioMute and AudioUnmute
            // to audio mute, and AVDisable and AVEnable to both together; see MLCloseShutter
            // onward.
            ml.AddCommand(MLCmd);
            MLCmd = new MLCommand(
                "Mute",
                "OpenShutter",
                "[STRING]",
                "ID",
                new MLCommand.MLCommandHandler(MLOpenShutter)
            );
            ml.AddCommand(MLCmd);
            MLCmd = new MLCommand(
                "Mute",
                "AudioMute",
                "[STRING]",
                "ID",
                new MLCommand.MLCommandHandler(MLAudioMute)
            );
            ml.AddCommand(MLCmd);
            MLCmd = new MLCommand(
                "Mute",
                "AudioUnmute",
                "[STRING]",
                "ID",
                new MLCommand.MLCommandHandler(MLAudioUnmute)
            );
            ml.AddCommand(MLCmd);
            MLCmd = new MLCommand(
                "Mute",
                "AVDisable",
                "[STRING]",
                "ID",
                new MLCommand.MLCommandHandler(MLAVDisable)
            );
            ml.AddCommand(MLCmd);
            MLCmd = new MLCommand(
                "Mute",
                "AVEnable",
                "[STRING]",
                "ID",
                new MLCommand.MLCommandHandler(MLAVEnable)
            );
            ml.AddCommand(MLCmd);
        }

        /// <summary>
        /// Declares the outgoing events. The strings built in deviceCommandResult and
        /// deviceConnectionClosed use these names, and their fields follow these patterns: for
        /// example, ErrorState is the ID followed by six status values.
        /// </summary>
        private void AddMLEvents()
        {
            // State/"ID"/TYPE/STATE
            MLEvent ev = new MLEvent(
                "State",
                "PowerState",
                "[STRING]/[STRING]",
                "ID, state");
            ml.AddEvent(ev);
            ev = new MLEvent(
                "State",
                "ErrorState",
                "[STRING]/[STRING]/[STRING]/[STRING]/[STRING]/[STRING]/[STRING]",
                "ID, fan, lamp, temp, cover, filter, other");
            // Field order is fan, lamp, temp, cover, filter, other, matching the concatenation
            // order in the ErrorStatusCommand branch of deviceCommandResult.
            ml.AddEvent(ev);
            ev = new MLEvent(
                "State",
                "LampHours",
                "[STRING]/[INTEGER]",
                "ID, state");
            ml.AddEvent(ev);
            ev = new MLEvent(
                "State",
                "LampState",
                "[STRING]/[STRING]",
                "ID, state");
            ml.AddEvent(ev);
            ev = new MLEvent(
                "State",
                "InputState",
                "[STRING]/[STRING]/[INTEGER]",
                "ID, state, port");
            // The port is an unquoted integer after the quoted input type, matching how the
            // InputCommand branch builds it.
            ml.AddEvent(ev);
            ev = new MLEvent(
                "State",
                "MuteState",
                "[STRING]/[BOOL]/[BOOL]",
                "ID, shutter closed/open, audio muted/unmuted");
            // The first BOOL is video (shutter) mute and the second is audio mute, sent as TRUE or
            // FALSE.
            ml.AddEvent(ev);

            // Error/"ID"/ERROR
            ev = new MLEvent(
                "Error",
                "NoConnection",
                "[STRING]",
                "ID");
            // Sent by deviceConnectionClosed with the device name only.
            ml.AddEvent(ev);
            ev = new MLEvent(
                "Error",
                "ReplyError",
                "[STRING]/[STRING]",
                "ID, error message");
            ml.AddEvent(ev);
            ev = new MLEvent(
                "Error",
                "Nack",
                "[STRING]",
                "error message");
            // Nack is registered twice, once with just a message and once with an ID and a
            // message.
            ml.AddEvent(ev);
            ev = new MLEvent(
                "Error",
                "Nack",
                "[STRING]/[STRING]",
                "ID, error message");
            ml.AddEvent(ev);
        }

        private void CleanupMasterLink()
        {
            // Removing a handler with a newly created delegate works because C# delegate equality
            // compares the target object and the method, not the delegate instance.
            if (ml != null)
            {
                // Unregister event handlers
                ml.Connected -= new EventHandler<MLEventArgs>(MLClient_Connected);
                ml.ConnectionClosed -= new EventHandler(MLClient_ConnectionClosed);
                ml.Disconnected -= new EventHandler<MLEventArgs>(MLClient_Disconnected);
                ml.NameChanged -= new EventHandler<MLEventArgs>(MLClient_NameChanged);
                ml.HostChanged -= new EventHandler<MLEventArgs>(MLClient_HostChanged);
                ml.DataReceived -= new EventHandler<MLDataReceivedArgs>(MLClient_DataReceived);
                ml.Registered -= new EventHandler<MLEventArgs>(MLClient_Registered);
                ml.PresentationStarted -= new EventHandler(MLClient_PresentationStarted);
                ml.PresentationStopped -= new EventHandler(MLClient_PresentationStopped);
                // Detached only after every handler is removed, so none of this view model's
                // handlers run after detaching.
                ml.DetachMasterlink();
            }
        }

        private void Connect(MasterLink ml)
        {
            ml.Connect();
        }

        private void Disconnect(MasterLink ml)
        {
            ml.Disconnect();
        }

        /// <summary>
        /// Joins the event name and its parameter string with a slash, leaving the slash out when
        /// there are no parameters: ("NoConnection", "P1") gives "NoConnection/P1", and ("X", "")
        /// gives "X". Callers quote each field with QSlash themselves.
        /// </summary>
        private void SendEvent(MasterLink ml, string Event, string Parameters)
        {
            string fevent = Event;
            if (!String.IsNullOrEmpty(Parameters))
                fevent += "/" + Parameters;
            ml.SendEvent(fevent);
        }

        private void Connected(MasterLink ml)
        {
            // Both properties raise change notifications through their setters.
            IsConnected = true;
            CurrentMaster = ml.Master;
            DispatcherHelper.UIDispatcher.Invoke(() =>
            {
                ;
            });
        }

        private void Disconnected(MasterLink ml)
        {
            IsConnected = false;
            CurrentMaster = "";
            DispatcherHelper.UIDispatcher.Invoke(() =>
            {
                ;
            });
        }

        /// <summary>
        /// The sender is cast with as, so the MasterLink passed on is whatever instance raised the
        /// event.
        /// </summary>
        private void MLClient_Connected(object sender, MLEventArgs e)
        {
            Connected(sender as MasterLink);
        }

        /// <summary>
        /// ConnectionClosed and Disconnected both lead to the same reset of IsConnected and
        /// CurrentMaster.
        /// </summary>
        private void MLClient_ConnectionClosed(object sender, EventArgs e)
        {
            Disconnected(sender as MasterLink);
        }

        private void MLClient_Disconnected(object sender, MLEventArgs e)
        {
            Disconnected(sender as MasterLink);
        }

        private void MLClient_NameChanged(object sender, MLEventArgs e)
        {
        }

        private void MLClient_HostChanged(object sender, MLEventArgs e)
        {
        }

        private void MLClient_DataReceived(object sender, MLEventArgs e)
        {
        }

        /// <summary>
        /// The connection is only opened once the link reports Registered, after AttachMasterlink
        /// in InitMasterLink.
        /// </summary>
        private void MLClient_Registered(object sender, MLEventArgs e)
        {
            MasterLink ml = (sender as MasterLink);
            ml.Connect();
        }

        private void MLClient_PresentationStarted(object sender, EventArgs e)
        {
            // Broadcasts a bool true through the MVVM Light default messenger to any recipient
            // registered for bool messages; PresentationStopped sends nothing.
            Messenger.Default.Send(true);
            DispatcherHelper.UIDispatcher.Invoke(() =>
            {
                ;
            });
        }

        private void MLClient_PresentationStopped(object sender, EventArgs e)
        {
        }

        #region PJLink related

        /// <summary>
        /// Subscribes to the device's result and connection-closed events before returning, so the
        /// device is wired up by the time MLAddDevice stores it. The port arrives as 4352 unless
        /// given, and pass may be null.
        /// </summary>
        private alroNo.Model.PJLink.Device CreateDevice(String id, string ip, UInt16 port, String pass)
        {
            alroNo.Model.PJLink.Device d = new Model.PJLink.Device(id, ip, port, pass);
            d.CommandResult += new EventHandler<Model.PJLink.Commands.CommandResultEventArgs>(deviceCommandResult);
            d.ConnectionClosed += new EventHandler(deviceConnectionClosed);
            return d;
        }

        /// <summary>
        /// Reports a non-OK reply as "ReplyError/name/response", using the command's CmdResponse
        /// text as the message.
        /// </summary>
        private void SendReplyError(alroNo.Model.PJLink.Device dev, alroNo.Model.PJLink.Commands.Command cmd)
        {
            SendEvent(ml, "ReplyError", dev.Name.QSlash() + "/" + (cmd.CmdResponse.ToString()).QSlash());
        }

        /// <summary>
        /// Dispatches on the concrete type of the finished command. Each branch sends its State
        /// event when CmdResponse is OK and ReplyError otherwise; a command of any other type
        /// produces no event.
        /// </summary>
        private void deviceCommandResult(object sender, alroNo.Model.PJLink.Commands.CommandResultEventArgs e)
        {
            Model.PJLink.Device dev = sender as Model.PJLink.Device;

            if (e.Command is Model.PJLink.Commands.PowerCommand)
            {
                Model.PJLink.Commands.PowerCommand pcmd = e.Command as Model.PJLink.Commands.PowerCommand;
                if (pcmd.CmdResponse == Model.PJLink.Commands.Command.ResponseType.OK)
                {
                    // Example: a device named P1 reporting status ON gives "PowerState/P1/ON",
                    // each field passed through QSlash.
                    SendEvent(ml, "PowerState", dev.Name.QSlash() + "/" + (pcmd.Status.ToString()).QSlash());
                }
                else
                {
                    SendReplyError(dev, pcmd);
                }
            }
            else if (e.Command is Model.PJLink.Commands.ErrorStatusCommand)
            {
                Model.PJLink.Commands.ErrorStatusCommand ecmd = e.Command as Model.PJLink.Commands.ErrorStatusCommand;
                if (ecmd.CmdResponse == Model.PJLink.Commands.Command.ResponseType.OK)
                {
                    SendEvent(ml, "ErrorState",
                        dev.Name.QSlash() + "/" + (ecmd.FanStatus.ToString()).QSlash() +
                                              "/" + (ecmd.LampStatus.ToString()).QSlash() +
                                              "/" + (ecmd.TempStatus.ToString()).QSlash() +
                                              "/" + (ecmd.CoverStatus.ToString()).QSlash() +
                                              "/" + (ecmd.FilterStatus.ToString()).QSlash() +
                                              "/" + (ecmd.OtherStatus.ToString()).QSlash());
                }
                else
                {
                    SendReplyError(dev, ecmd);
                }
            }
            else if (e.Command is Model.PJLink.Commands.LampStatusCommand)
            {
                Model.PJLink.Commands.LampStatusCommand lcmd = e.Command as Model.PJLink.Commands.LampStatusCommand;
                if (lcmd.CmdResponse == Model.PJLink.Commands.Command.ResponseType.OK)
                {
                    // Lamp hours are plain numbers joined by slashes, one per lamp: two lamps at
                    // 1200 and 35 hours give "LampHours/P1/1200/35". The LampState line below
                    // quotes each status separately.
                    string s = String.Join("/", lcmd.HoursList.Select(h => h.ToString()));
                    SendEvent(ml, "LampHours", dev.Name.QSlash() + "/" + s);
                    s = String.Join("/", lcmd.StatusList.Select(st => st.ToString().QSlash()));
                    SendEvent(ml, "LampState", dev.Name.QSlash() + "/" + s);
                }
                else
                {
                    SendReplyError(dev, lcmd);
                }
            }
            else if (e.Command is Model.PJLink.Commands.InputCommand)
            {
                Model.PJLink.Commands.InputCommand icmd = e.Command as Model.PJLink.Commands.InputCommand;
                if (icmd.CmdResponse == Model.PJLink.Commands.Command.ResponseType.OK)
                {
                    // The input type is quoted and the numeric port is not, e.g.
                    // "InputState/P1/RGB/2".
                    SendEvent(ml, "InputState",
                        dev.Name.QSlash() + "/" + (icmd.Input.ToString()).QSlash() + "/" + icmd.Port.ToString());
                }
                else
                {
                    SendReplyError(dev, icmd);
                }
            }
            else if (e.Command is Model.PJLink.Commands.MuteCommand)
            {
                Model.PJLink.Commands.MuteCommand mcmd = e.Command as Model.PJLink.Commands.MuteCommand;
                if (mcmd.CmdResponse == Model.PJLink.Commands.Command.ResponseType.OK)
                {
                    // Maps the mute status to two flags: VIDEO gives TRUE/FALSE, AUDIO gives
                    // FALSE/TRUE, AUDIOVIDEO gives TRUE/TRUE, and any other status gives
                    // FALSE/FALSE.
                    bool bVideoMuted = (mcmd.Status == Model.PJLink.Commands.MuteCommand.MuteStatus.VIDEO ||
                                       mcmd.Status == Model.PJLink.Commands.MuteCommand.MuteStatus.AUDIOVIDEO);
                    bool bAudioMuted = (mcmd.Status == Model.PJLink.Commands.MuteCommand.MuteStatus.AUDIO ||
                                       mcmd.Status == Model.PJLink.Commands.MuteCommand.MuteStatus.AUDIOVIDEO);
                    SendEvent(ml, "MuteState",
                        dev.Name.QSlash() + "/" + (bVideoMuted ? "TRUE" : "FALSE") + "/" + (bAudioMuted ? "TRUE" : "FALSE"));
                }
                else
                {
                    SendReplyError(dev, mcmd);
                }
            }
        }

        /// <summary>
        /// Only reports the closed connection; the device stays in pjlinkDevices, so later commands
        /// for its id are still passed to it.
        /// </summary>
        private void deviceConnectionClosed(object sender, EventArgs e)
        {
            Model.PJLink.Device dev = sender as Model.PJLink.Device;
            SendEvent(ml, "NoConnection", dev.Name.QSlash());
        }

        private void AddPollingCommand(alroNo.Model.PJLink.Commands.Command cmd)
        {
            bool b;
            lock (pollingCommandsLock)
            {
                // Duplicates are detected by runtime type only, so a second PollPowerState is
                // ignored even if its parameters would differ.
                b = pollingCommands.Any(c => c.GetType() == cmd.GetType());
                if (!b)
                    pollingCommands.Add(cmd);
            }
        }

        /// <summary>
        /// Returns false only when the id is unknown; true means the command was passed to the
        /// device, not that the device answered. The lock keeps Cleanup from disposing the device
        /// during the call.
        /// </summary>
        private bool ExecuteCommand(string devID, alroNo.Model.PJLink.Commands.Command cmd)
        {
            lock (pjlinkDevicesLock)
            {
                Model.PJLink.Device dev;
                if (pjlinkDevices.TryGetValue(devID, out dev))
                {
                    dev.ExecuteCommand(cmd);
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region MasterLink command callbacks

        private int MLAddDevice(MasterLink sender, MLCommandArgs Params)
        {
            // Accepts 2 to 4 arguments after the command name (Count 3 to 5); otherwise the
            // handler sets Params.Error and returns -1.
            if (Params.Count < 3 || Params.Count > 5)
            {
                Params.Error = Params[0] + "has invalid count of arguments";
                return -1;
            }
            string id = Params[1].QDeSlash();
            string ip = Params[2].QDeSlash();
            // 4352 is the standard PJLink TCP port, used when no port argument is given.
            UInt16 port = 4352;
            if (Params.Count > 3)
            {
                // UInt16.Parse throws for non-numeric text or values above 65535.
                port = UInt16.Parse(Params[3]);
            }
            string pass = null;
            if (Params.Count > 4)
            {
                pass = Params[4].QDeSlash();
            }

            lock (pjlinkDevicesLock)
            {
                // A duplicate id leaves the existing device in place and fails the command; the
                // new device is created only after this check, inside the same lock.
                if (pjlinkDevices.ContainsKey(id))
                {
                    Params.Error = "Id already in use";
                    return -1;
                }
                pjlinkDevices.Add(id, CreateDevice(id, ip, port, pass));
            }

            return 0;
        }

        /// <summary>
        /// Example: a 10-second timecode passes the 5-second minimum; Change then restarts the
        /// timer so the next poll is 10 s after this call and then every 10 s.
        /// </summary>
        private int MLSetPollingInterval(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 2)
            {
                Params.Error = Params[0] + "has invalid count of arguments";
                return -1;
            }
            var ts = TC_Functions.iSyTC2TimeSpan(Params[1]);
            if (ts < TimeSpan.FromSeconds(5))
            {
                Params.Error = "Interval shouldn't be shorter than 5 seconds";
                return -1;
            }
            pollingInterval = ts;
            pollingTimer.Change(pollingInterval, pollingInterval);
            return 0;
        }
        /// <summary>
        /// Like the other Poll handlers, accepts only the bare command (Count 1) and adds a query
        /// for power state.
        /// </summary>
        private int MLPollPowerState(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 1)
            {
                Params.Error = Params[0] + "has invalid count of arguments";
                return -1;
            }
            AddPollingCommand(new Model.PJLink.Commands.PowerCommand(Model.PJLink.Commands.PowerCommand.Power.QUERY));
            return 0;
        }

        /// <summary>
        /// Adds an error-status query to polling; a repeat call is ignored by AddPollingCommand.
        /// </summary>
        private int MLPollErrorState(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 1)
            {
                Params.Error = Params[0] + "has invalid count of arguments";
                return -1;
            }
            AddPollingCommand(new Model.PJLink.Commands.ErrorStatusCommand());
            return 0;
        }
        /// <summary>
        /// Adds a lamp-status query, whose result yields both LampHours and LampState events.
        /// </summary>
        private int MLPollLampState(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 1)
            {
                Params.Error = Params[0] + "has invalid count of arguments";
                return -1;
            }
            AddPollingCommand(new Model.PJLink.Commands.LampStatusCommand());
            return 0;
        }

        /// <summary>
        /// Adds an input query built with no arguments.
        /// </summary>
        private int MLPollInputState(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 1)
            {
                Params.Error = Params[0] + "has invalid count of arguments";
                return -1;
            }
            AddPollingCommand(new Model.PJLink.Commands.InputCommand());
            return 0;
        }

        /// <summary>
        /// Adds a mute query, reported back as MuteState.
        /// </summary>
        private int MLPollMuteState(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 1)
            {
                Params.Error = Params[0] + "has invalid count of arguments";
                return -1;
            }
            AddPollingCommand(new Model.PJLink.Commands.MuteCommand(Model.PJLink.Commands.MuteCommand.Mute.QUERY));
            return 0;
        }

        /// <summary>
        /// The Get handlers need exactly one argument, the device id, and fail with "no such device
        /// id" when it is not in pjlinkDevices.
        /// </summary>
        private int MLGetPowerState(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 2)
            {
                Params.Error = Params[0] + "has invalid count of arguments";
                return -1;
            }
            string id = Params[1].QDeSlash();
            if (!ExecuteCommand(id, new Model.PJLink.Commands.PowerCommand(Model.PJLink.Commands.PowerCommand.Power.QUERY)))
            {
                Params.Error = "no such device id";
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Queues an error-status query for one device.
        /// </summary>
        private int MLGetErrorState(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 2)
            {
                Params.Error = Params[0] + "has invalid count of arguments";
                return -1;
            }
            string id = Params[1].QDeSlash();
            if (!ExecuteCommand(id, new Model.PJLink.Commands.ErrorStatusCommand()))
            {
                Params.Error = "no such device id";
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Queues a lamp-status query for one device.
        /// </summary>
        private int MLGetLampState(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 2)
            {
                Params.Error = Params[0] + "has invalid count of arguments";
                return -1;
            }
            string id = Params[1].QDeSlash();
            if (!ExecuteCommand(id, new Model.PJLink.Commands.LampStatusCommand()))
            {
                Params.Error = "no such device id";
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Queues an input query for one device.
        /// </summary>
        private int MLGetInputState(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 2)
            {
                Params.Error = Params[0] + "has invalid count of arguments";
                return -1;
            }
            string id = Params[1].QDeSlash();
            if (!ExecuteCommand(id, new Model.PJLink.Commands.InputCommand()))
            {
                Params.Error = "no such device id";
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Queues a mute query for one device.
        /// </summary>
        private int MLGetMuteState(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 2)
            {
                Params.Error = Params[0] + "has invalid count of arguments";
                return -1;
            }
            string id = Params[1].QDeSlash();
            if (!ExecuteCommand(id, new Model.PJLink.Commands.MuteCommand(Model.PJLink.Commands.MuteCommand.Mute.QUERY)))
            {
                Params.Error = "no such device id";
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Sends a power ON command; the device's reply comes back as PowerState or ReplyError.
        /// </summary>
        private int MLSetPowerOn(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 2)
            {
                Params.Error = Params[0] + "has invalid count of arguments";
                return -1;
            }
            string id = Params[1].QDeSlash();
            if (!ExecuteCommand(id, new Model.PJLink.Commands.PowerCommand(Model.PJLink.Commands.PowerCommand.Power.ON)))
            {
                Params.Error = "no such device id";
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Sends a power OFF command, handled the same way as power on.
        /// </summary>
        private int MLSetPowerOff(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 2)
            {
                Params.Error = Params[0] + "has invalid count of arguments";
                return -1;
            }
            string id = Params[1].QDeSlash();
            if (!ExecuteCommand(id, new Model.PJLink.Commands.PowerCommand(Model.PJLink.Commands.PowerCommand.Power.OFF)))
            {
                Params.Error = "no such device id";
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// The five SetInput handlers differ only in the InputType passed. The port defaults to 1;
        /// a given port must parse and lie in 1 to 9, so "SetInputRGB/P1/10" or "SetInputRGB/P1/x"
        /// fails with "Invalid port number".
        /// </summary>
        private int MLSetInputRGB(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 2 && Params.Count != 3)
            {
                Params.Error = Params[0] + "has invalid count of arguments";
                return -1;
            }
            string id = Params[1].QDeSlash();
            int port = 1;
            if (Params.Count == 3)
            {
                // When TryParse fails, port is set to 0, which the range check also rejects.
                if (!int.TryParse(Params[2], out port) || port < 1 || port > 9)
                {
                    Params.Error = "Invalid port number";
                    return -1;
                }
            }
            // The range is checked before the device lookup, so a bad port is reported even if the
            // id is unknown.
            if (!ExecuteCommand(id, new Model.PJLink.Commands.InputCommand(Model.PJLink.Commands.InputCommand.InputType.RGB, port)))
            {
                Params.Error = "no such device id";
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Same checks as MLSetInputRGB, with VIDEO as the input type.
        /// </summary>
        private int MLSetInputVideo(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 2 && Params.Count != 3)
            {
                Params.Error = Params[0] + "has invalid count of arguments";
                return -1;
            }
            string id = Params[1].QDeSlash();
            int port = 1;
            if (Params.Count == 3)
            {
                if (!int.TryParse(Params[2], out port) || port < 1 || port > 9)
                {
                    Params.Error = "Invalid port number";
                    return -1;
                }
            }
            if (!ExecuteCommand(id, new Model.PJLink.Commands.InputCommand(Model.PJLink.Commands.InputCommand.InputType.VIDEO, port)))
            {
                Params.Error = "no such device id";
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Same checks as MLSetInputRGB, with DIGITAL as the input type.
        /// </summary>
        private int MLSetInputDigital(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 2 && Params.Count != 3)
            {
                Params.Error = Params[0] + "has invalid count of arguments";
                return -1;
            }
            string id = Params[1].QDeSlash();
            int port = 1;
            if (Params.Count == 3)
            {
                if (!int.TryParse(Params[2], out port) || port < 1 || port > 9)
                {
                    Params.Error = "Invalid port number";
                    return -1;
                }
            }
            if (!ExecuteCommand(id, new Model.PJLink.Commands.InputCommand(Model.PJLink.Commands.InputCommand.InputType.DIGITAL, port)))
            {
                Params.Error = "no such device id";
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Same checks as MLSetInputRGB, with STORAGE as the input type.
        /// </summary>
        private int MLSetInputStorage(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 2 && Params.Count != 3)
            {
                Params.Error = Params[0] + "has invalid count of arguments";
                return -1;
            }
            string id = Params[1].QDeSlash();
            int port = 1;
            if (Params.Count == 3)
            {
                if (!int.TryParse(Params[2], out port) || port < 1 || port > 9)
                {
                    Params.Error = "Invalid port number";
                    return -1;
                }
            }
            if (!ExecuteCommand(id, new Model.PJLink.Commands.InputCommand(Model.PJLink.Commands.InputCommand.InputType.STORAGE, port)))
            {
                Params.Error = "no such device id";
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Same checks as MLSetInputRGB, with NETWORK as the input type.
        /// </summary>
        private int MLSetInputNetwork(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 2 && Params.Count != 3)
            {
                Params.Error = Params[0] + "has invalid count of arguments";
                return -1;
            }
            string id = Params[1].QDeSlash();
            int port = 1;
            if (Params.Count == 3)
            {
                if (!int.TryParse(Params[2], out port) || port < 1 || port > 9)
                {
                    Params.Error = "Invalid port number";
                    return -1;
                }
            }
            if (!ExecuteCommand(id, new Model.PJLink.Commands.InputCommand(Model.PJLink.Commands.InputCommand.InputType.NETWORK, port)))
            {
                Params.Error = "no such device id";
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Closing the shutter is sent as a video mute ON; the result arrives as MuteState with the
        /// first flag TRUE.
        /// </summary>
        private int MLCloseShutter(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 2)
            {
                Params.Error = Params[0] + "has invalid count of arguments";
                return -1;
            }
            string id = Params[1].QDeSlash();
            if (!ExecuteCommand(id, new Model.PJLink.Commands.MuteCommand(Model.PJLink.Commands.MuteCommand.Mute.VIDEOMUTEON)))
            {
                Params.Error = "no such device id";
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Opening the shutter is sent as a video mute OFF.
        /// </summary>
        private int MLOpenShutter(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 2)
            {
                Params.Error = Params[0] + "has invalid count of arguments";
                return -1;
            }
            string id = Params[1].QDeSlash();
            if (!ExecuteCommand(id, new Model.PJLink.Commands.MuteCommand(Model.PJLink.Commands.MuteCommand.Mute.VIDEOMUTEOFF)))
            {
                Params.Error = "no such device id";
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Sent as an audio mute ON, reported through the second MuteState flag.
        /// </summary>
        private int MLAudioMute(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 2)
            {
                Params.Error = Params[0] + "has invalid count of arguments";
                return -1;
            }
            string id = Params[1].QDeSlash();
            if (!ExecuteCommand(id, new Model.PJLink.Commands.MuteCommand(Model.PJLink.Commands.MuteCommand.Mute.AUDIOMUTEON)))
            {
                Params.Error = "no such device id";
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Sent as an audio mute OFF.
        /// </summary>
        private int MLAudioUnmute(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 2)
            {
                Params.Error = Params[0] + "has invalid count of arguments";
                return -1;
            }
            string id = Params[1].QDeSlash();
            if (!ExecuteCommand(id, new Model.PJLink.Commands.MuteCommand(Model.PJLink.Commands.MuteCommand.Mute.AUDIOMUTEOFF)))
            {
                Params.Error = "no such device id";
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Sent as an audio-and-video mute ON, which MuteState reports as TRUE/TRUE.
        /// </summary>
        private int MLAVDisable(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 2)
            {
                Params.Error = Params[0] + "has invalid count of arguments";
                return -1;
            }
            string id = Params[1].QDeSlash();
            if (!ExecuteCommand(id, new Model.PJLink.Commands.MuteCommand(Model.PJLink.Commands.MuteCommand.Mute.AUDIOVIDEOMUTEON)))
            {
                Params.Error = "no such device id";
                return -1;
            }
            return 0;
        }
        /// <summary>
        /// Sent as an audio-and-video mute OFF, the counterpart of MLAVDisable.
        /// </summary>
        private int MLAVEnable(MasterLink sender, MLCommandArgs Params)
        {
            if (Params.Count != 2)
            {
                Params.Error = Params[0] + "has invalid count of arguments";
                return -1;
            }
            string id = Params[1].QDeSlash();
            if (!ExecuteCommand(id, new Model.PJLink.Commands.MuteCommand(Model.PJLink.Commands.MuteCommand.Mute.AUDIOVIDEOMUTEOFF)))
            {
                Params.Error = "no such device id";
                return -1;
            }
            return 0;
        }

        #endregion
    }
}
