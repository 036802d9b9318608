namespace quaneRix
{
    /// <summary>
    /// Command names as text; changing a value renames that command for everything that sends or
    /// matches it.
    /// </summary>
    public static class MLCommands
    {

        /// <summary>
        /// Create an OSC over UDP device
        /// </summary>
        public const string Cmd_DefineOSCUdpDevice = "DefineOSCUdpDevice";

        /// <summary>
        /// Every value here is its field name without the Cmd_ prefix; keep that pattern when
        /// adding commands.
        /// </summary>
        public const string Cmd_StartOSCMessage = "StartOSCMessage";
        public const string Cmd_ClearOSCMessageParams = "ClearOSCMessageParams";

        /// <summary>
        /// Add a Float param to the OSC message
        /// </summary>
        public const string Cmd_SetOSCMessageParamFloat = "SetOSCMessageParamFloat";

        /// <summary>
        /// Add an 32bit Integer param to the OSC message
        /// </summary>
        public const string Cmd_SetOSCMessageParamInt32 = "SetOSCMessageParamInt32";

        /// <summary>
        /// String counterpart of the Float and Int32 parameter commands above.
        /// </summary>
        public const string Cmd_SetOSCMessageParamString = "SetOSCMessageParamString";
        public const string Cmd_SendOSCMessage = "SendOSCMessage";


        /// <summary>
        /// Create an OSC over UDP receiver service. 
        /// </summary>
        public const string Cmd_InitOSCUdpReceiver = "InitOSCUdpReceiver";

        /// <summary>
        /// Register a method to the receiver service.
        /// </summary>
        public const string Cmd_RegisterOSCReceiverMessage = "RegisterOSCReceiverMessage";

        /// <summary>
        /// Remove a registered method from the receiver
        /// </summary>
        public const string Cmd_UnregisterOSCReceiverMessage = "UnregisterOSCReceiverMessage";

        /// <summary>
        /// Remove all the registered methods.
        /// </summary>
        public const string Cmd_ClearOSCReceiverMessages = "ClearOSCReceiverMessages";

        /// <summary>
        /// Activates/deactivates the "filter mode" of the receiver. If enabled, only those messages
        /// that are registered will be reported to MaxMSP.
        /// Otherwise all received messages will be sent as an event no matter if they are registered or not.
        /// </summary>
        public const string Cmd_FilterRegisteredOSCMessages = "FilterRegisteredOSCMessages";
    }


    /// <summary>
    /// Event names, kept apart from the command names in MLCommands.
    /// </summary>
    public static class MLEvents
    {
        /// <summary>
        /// Event is sent by MaxMSP when a message is received.
        /// </summary>
        public const string Evt_ReceivedOSCMessage = "ReceivedOSCMessage";

        public const string Evt_Nack = "Nack";
    }
}
