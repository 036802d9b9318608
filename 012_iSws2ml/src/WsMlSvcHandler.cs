/*
 * Bridges one WebSocket client session to its own MasterLink connection. The client first sends a
 * config indication that names its module and defines its commands and events. These replace the
 * stored syntax and are registered with MasterLink, and the connection is then renamed and
 * reconnected. Later send-event messages become slash-separated MasterLink event strings built
 * from the stored event definitions. MasterLink commands arrive in MLEvent4WebSocket, are checked
 * against the command definitions and sent to the client as receive-command JSON. Socket and
 * MasterLink lifecycle changes are raised again as plain events for the window.
 */
using iSObjects.Net;
using ML_Connection.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace iSws2ml
{
    //
    // Represents the handler for a WebSocket connection.
    //
    public sealed class WsMlSvcHandler : WebSocketBehavior, IDisposable
    {
        /// <summary>
        /// Every event starts with an empty delegate, so raising it without subscribers cannot
        /// throw a NullReferenceException.
        /// </summary>
        public event EventHandler WSOpened = delegate { };

        public event EventHandler<ErrorEventArgs> WSFailed = delegate { };

        public event EventHandler<CloseEventArgs> WSClosed = delegate { };

        public event EventHandler<MessageEventArgs> WSMessageReceived = delegate { };

        public event EventHandler<EventArgs<string>> MLConnected = delegate { };

        public event EventHandler MLDisconnected = delegate { };

        public event EventHandler MLPresentationStarted = delegate { };

        public event EventHandler MLPresentationStopped = delegate { };

        public event EventHandler<EventArgs<string>> MLNameChanged = delegate { };

        /// <summary>
        /// Holds the module name from the latest config indication; it prefixes the MasterLink
        /// name.
        /// </summary>
        private string MLName;

        // wsMasterdefintion from endpoints
        private Dictionary<string, CommandOrEvent> wsCmdSyntax = new Dictionary<string, CommandOrEvent>();
        /// <summary>
        /// Both maps are keyed by definition name and replaced together on each config indication.
        /// Commands and events are looked up here as messages flow in either direction.
        /// </summary>
        private Dictionary<string, CommandOrEvent> wsEvtSyntax = new Dictionary<string, CommandOrEvent>();

        MasterLink ml;

        public WsMlSvcHandler()
        {
            // The MasterLink object exists from construction, before OnOpen, so a config
            // indication always finds it.
            InitMasterLink();
        }

        public void Dispose()
        {
            // Closes the socket before detaching MasterLink; CleanupMasterLink also raises
            // MLDisconnected.
            Context.WebSocket.Close();
            CleanupMasterLink();
        }

        public void SetLoggerOutput(Action<LogData, string> action)
        {
            Context.WebSocket.Log.Output = action;
        }

        protected override void OnOpen()
        {
            WSOpened(this, EventArgs.Empty);
        }

        protected override void OnError(ErrorEventArgs e)
        {
            WSFailed(this, e);
        }

        protected override void OnClose(CloseEventArgs e)
        {
            WSClosed(this, e);
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            // Raised before parsing, so listeners see the raw message even if HandleWSMessage then
            // throws.
            WSMessageReceived(this, e);
            HandleWSMessage(e);
        }

        private void HandleWSMessage(MessageEventArgs e)
        {
            var wsData = JsonConvert.DeserializeObject(e.Data) as JObject;
            var value = wsData.GetValue("type");
            // A missing "type" yields a null string, and an unrecognised type matches no case;
            // both leave the message without effect.
            var wsType = (string)value;
            if (wsType != null)
            {
                switch (wsType)
                {
                    case wsMessageType.ProtocolConfigIndication:
                        MLName = (wsData.GetValue("moduleName")).ToString();
                        CommandOrEvent[] d = wsData.GetValue("definitions").ToObject<CommandOrEvent[]>();
                        // ToDictionary throws on duplicate names. Both maps are built before
                        // either is assigned, so such a failure leaves the previous syntax in
                        // place.
                        var newCmds = d.Where(d2 => d2.Type == TDefinitionType.Command).ToDictionary(v => v.Name);
                        var newEvts = d.Where(d2 => d2.Type == TDefinitionType.Event).ToDictionary(v => v.Name);

                        wsCmdSyntax = newCmds;
                        wsEvtSyntax = newEvts;

                        // Definitions are registered first, then the name is set, and only then is
                        // Reconnect called.
                        UpdateMLSyntax();

                        byte[] ipBytes = Context.UserEndPoint.Address.GetAddressBytes();
                        byte lastIpByte = ipBytes.Last();
                        ml.Name = MLName + "_" + lastIpByte.ToString();
                        ml.Reconnect();
                        break;

                    case wsMessageType.ProtocolSendEvent:
                        var wsEvValues = wsData.GetValue("event").ToObject<ActualParameters>();
                        // An event name absent from the stored definitions makes this lookup throw
                        // KeyNotFoundException.
                        var wsEvent = wsEvtSyntax[wsEvValues.EventOrCommandName];
                        var sbEvent = new StringBuilder(wsEvValues.EventOrCommandName);
                        // Values are appended in definition order, each after a '/'. Example:
                        // event "cue" with Integer n=3 and TimeCode tc="01:00:00:00" gives
                        // "cue/3/'01:00:00:00'".
                        foreach (var wsParameter in wsEvent.Parameters)
                        {
                            var wsParameterType = wsParameter.Type;
                            // A missing value is replaced by a String placeholder, so the number
                            // of values sent still matches the definition.
                            if (!wsEvValues.Parameters.TryGetValue(wsParameter.Name, out JToken wsValue))
                            {
                                // fill in own garbage error values for fault tolerance
                                wsParameterType = TDataTypeDefinition.String;
                                wsValue = "Invalid data from endpoint";
                            }
                            switch (wsParameterType)
                            {
                                case TDataTypeDefinition.Boolean:
                                    // An explicit JToken cast throws when the JSON value cannot
                                    // convert, e.g. "abc" for an integer, which abandons the whole
                                    // event before SendMLEvent.
                                    bool wsValueBool = (bool)wsValue;
                                    sbEvent.Append('/').Append(wsValueBool.Bool2String());
                                    break;

                                case TDataTypeDefinition.Float:
                                    var wsValueFloat = (double)wsValue;
                                    sbEvent.Append('/').Append(wsValueFloat.Float2String());
                                    break;

                                case TDataTypeDefinition.Integer:
                                    int wsValueInt = (int)wsValue;
                                    // Invariant culture keeps the number free of locale-specific
                                    // signs or separators.
                                    sbEvent.Append('/').Append(wsValueInt.ToString(CultureInfo.InvariantCulture));
                                    break;

                                case TDataTypeDefinition.String:
                                    sbEvent.Append('/').Append(((string)wsValue).QSlash());
                                    break;

                                case TDataTypeDefinition.TimeCode:
                                    // Timecodes are wrapped in single quotes; the parse result is
                                    // discarded and the quoted text is sent unchanged.
                                    var wsValueTimecode = $"'{(string)wsValue}'";
                                    TC_Functions.iSyTC2TimeSpan(wsValueTimecode); // check on garbage
                                    sbEvent.Append('/').Append(wsValueTimecode);
                                    break;
                            }
                        }

                        SendMLEvent(sbEvent.ToString());
                        break;
                }
            }
        }

        private void UpdateMLSyntax()
        {
            // Each call clears the MasterLink object, then adds every stored command and event
            // anew.
            ml.Clear();

            foreach (var csCmd in wsCmdSyntax.Values)
            {
                // Commands carry MLEvent4WebSocket as their callback; events get none, since they
                // go out through SendMLEvent.
                var mlCommand = new MLCommand(csCmd.Branch,
                                              csCmd.Name,
                                              csCmd.MLParameterString,
                                              csCmd.Help,
                                              MLEvent4WebSocket);
                ml.AddCommand(mlCommand);
            }

            foreach (var csEvt in wsEvtSyntax.Values)
            {
                var mlEvent = new MLEvent(csEvt.Branch,
                                          csEvt.Name,
                                          csEvt.MLParameterString,
                                          csEvt.Help);
                ml.AddEvent(mlEvent);
            }
        }

        #region MasterLink Anbindung

        private void InitMasterLink()
        {
            ml = new MasterLink("na", "iSws2ml 1.0.0.0", 52, false);
            // These subscriptions must match the removals in CleanupMasterLink.
            ml.Connected += ml_Client_Connected;
            ml.ConnectionClosed += ml_Client_ConnectionClosed;
            ml.Disconnected += ml_Client_Disconnected;
            ml.Registered += ml_Registered;
            ml.DataReceived += ml_DataReceived;
            ml.NameChanged += ml_NameChanged;
            ml.PresentationStarted += ml_PresentationStarted;
            ml.PresentationStopped += ml_PresentationStopped;
        }

        private void CleanupMasterLink()
        {
            // Returns without raising MLDisconnected when no MasterLink exists.
            if (ml == null) return;

            // Handlers are removed before DetachMasterlink, so later MasterLink callbacks no
            // longer reach this session.
            ml.Connected -= ml_Client_Connected;
            ml.ConnectionClosed -= ml_Client_ConnectionClosed;
            ml.Disconnected -= ml_Client_Disconnected;
            ml.NameChanged -= ml_NameChanged;
            ml.DataReceived -= ml_DataReceived;
            ml.Registered -= ml_Registered;
            ml.PresentationStarted -= ml_PresentationStarted;
            ml.PresentationStopped -= ml_PresentationStopped;
            ml.DetachMasterlink();
            // Raised here as well, so the window hides its indicator even when MasterLink reports
            // no disconnect of its own.
            MLDisconnected(this, EventArgs.Empty);
        }

        private void ml_Client_Connected(object sender, MLEventArgs e)
        {
            var instance = sender as MasterLink;
            // Passes on the master's name from the sender; the window shows it beside the
            // connected indicator.
            MLConnected(this, new EventArgs<string>(instance.Master));
        }

        private void ml_Client_ConnectionClosed(object sender, EventArgs e)
        {
            // A closed connection and a disconnect both map to the same MLDisconnected event.
            MLDisconnected(this, EventArgs.Empty);
        }

        private void ml_Client_Disconnected(object sender, MLEventArgs e)
        {
            MLDisconnected(this, EventArgs.Empty);
        }

        private void ml_NameChanged(object sender, MLEventArgs e)
        {
            MLNameChanged(this, new EventArgs<string>(e.Data));
        }

        private void ml_Registered(object sender, MLEventArgs e)
        {
            (sender as MasterLink).Connect();
            (sender as MasterLink).Connect();
        }

        private void ml_DataReceived(object sender, MLDataReceivedArgs e)
        {
        }

        private void ml_PresentationStarted(object sender, EventArgs e)
        {
            MLPresentationStarted(this, EventArgs.Empty);
        }

        private void ml_PresentationStopped(object sender, EventArgs e)
        {
            MLPresentationStopped(this, EventArgs.Empty);
        }

        private void SendMLEvent(string mlEvent)
        {
            ml.SendEvent(mlEvent);
        }

        /// <summary>
        /// Forwards a MasterLink command to the WebSocket endpoint.
        /// </summary>
        /// <param name="sender">MLClient</param>
        private int MLEvent4WebSocket(MasterLink sender, MLCommandArgs Params)
        {
            // Params[0] is the command name and Params[1..] hold its values as text; a name not
            // found in wsCmdSyntax throws here.
            CommandOrEvent cmd = wsCmdSyntax[Params[0]];
            // Returns -1 with Params.Error set on a count mismatch, and 0 once the command is
            // queued for the client. Example: a definition with two parameters needs Params.Count
            // 3.
            if (cmd.Parameters.Count != Params.Count - 1)
            {
                Params.Error = "Invalid number of arguments";
                return -1;
            }

            var _values = new ActualParameters
            {
                EventOrCommandName = Params[0]
            };

            for (int i = 0; i < cmd.Parameters.Count; i++)
            {
                // A value that is not a string becomes null here.
                var mlParam = Params[i + 1] as string;
                JToken jsInvalidParam = null;
                ParameterDefinition wsParam = cmd.Parameters[i];
                switch (wsParam.Type)
                {
                    case TDataTypeDefinition.Boolean:
                        jsInvalidParam = JToken.FromObject(mlParam.String2Bool());
                        break;

                    case TDataTypeDefinition.Float:
                        jsInvalidParam = JToken.FromObject(mlParam.String2Double());
                        break;

                    case TDataTypeDefinition.Integer:
                        // Parsing uses invariant culture and throws FormatException on text that
                        // is not a whole number.
                        jsInvalidParam = JToken.FromObject(int.Parse(mlParam, NumberStyles.Integer, CultureInfo.InvariantCulture));
                        break;

                    case TDataTypeDefinition.String:
                        jsInvalidParam = JToken.FromObject(mlParam.QDeSlash());
                        break;

                    case TDataTypeDefinition.TimeCode:
                        TC_Functions.iSyTC2TimeSpan(mlParam); // check on garbage
                        // Drops the first and last character, e.g. "'00:01:00:00'" becomes
                        // "00:01:00:00", matching the quotes HandleWSMessage adds to outgoing
                        // timecodes.
                        jsInvalidParam = JToken.FromObject(mlParam.Substring(1, mlParam.Length - 2));
                        break;
                }
                // Add throws if a definition repeats a parameter name.
                _values.Parameters.Add(wsParam.Name, jsInvalidParam);
            }

            var result = new SendCommand
            {
                Type = wsMessageType.ProtocolReceiveCommand,
                ActualParameters = _values,
            };

            // Produces {"type": receive-command type, "command": {"name": ..., "values": {...}}}
            // through the DataMember names.
            string wsData = JsonConvert.SerializeObject(result);
            // SendAsync does not wait for delivery and the success flag is ignored, so a return of
            // 0 means queued, not received.
            SendAsync(wsData, success =>
            {
                // do nothing
            });
            return 0;
        }
        #endregion MasterLink Anbindung
    }
}
