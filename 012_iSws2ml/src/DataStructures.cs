/*
 * Defines the JSON contracts exchanged with a WebSocket client and turns them into MasterLink type
 * notation. A client describes its commands and events as CommandOrEvent items, each with a typed
 * ParameterDefinition list. Those definitions give the slash-separated parameter strings
 * registered with MasterLink. ActualParameters carries concrete values by name and is wrapped in
 * SendCommand for outgoing commands. Only [DataMember] members take part in Newtonsoft JSON
 * serialization, under the given lowercase names, so the computed name properties never appear on
 * the wire.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace iSws2ml
{
    [DataContract]
    public class SendCommand
    {
        [DataMember(Name = "type")]
        public string Type { get; set; }

        /// <summary>
        /// Starts with an empty values container; MLEvent4WebSocket replaces it with its own filled
        /// instance.
        /// </summary>
        [DataMember(Name = "command")]
        public ActualParameters ActualParameters = new ActualParameters();
    }

    [DataContract]
    public class ParameterDefinition
    {
        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "type")]
        public TDataTypeDefinition Type { get; set; }

        /// <summary>
        /// Type name in the notation expected by MasterLink, e.g. [INTEGER].
        /// </summary>
        public string MasterTypeName
        {
            get
            {
                switch (Type)
                {
                    case TDataTypeDefinition.Boolean:
                        return "[BOOL]";

                    case TDataTypeDefinition.Float:
                        return "[FLOAT]";

                    case TDataTypeDefinition.Integer:
                        return "[INTEGER]";

                    case TDataTypeDefinition.String:
                        return "[STRING]";

                    case TDataTypeDefinition.TimeCode:
                        return "[TIMECODE]";
                }

                // Reached only by values outside the five defined members, such as a number cast
                // to the enum, whose ToString gives the bare number.
                return Type.ToString();
            }
        }
    }

    public enum TDataTypeDefinition
    {
        [EnumMember(Value = "string")]
        String,

        [EnumMember(Value = "integer")]
        Integer,

        [EnumMember(Value = "float")]
        Float,

        [EnumMember(Value = "boolean")]
        Boolean,

        [EnumMember(Value = "timecode")]
        TimeCode,
    }

    [DataContract]
    public class CommandOrEvent
    {
        [DataMember(Name = "type")]
        public TDefinitionType Type { get; set; }

        [DataMember(Name = "branch")]
        public string Branch { get; set; }

        [DataMember(Name = "help")]
        public string Help { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }

        [DataMember(Name = "parameters")]
        public readonly List<ParameterDefinition> Parameters = new List<ParameterDefinition>();

        /// <summary>
        /// Name/type[/type]/help
        /// </summary>
        public string MasterName
        {
            get
            {
                // Example: Name "play", parameters Integer and String, Help "Starts" gives
                // "play/[INTEGER]/[STRING]/Starts"; with no parameters it gives "play//Starts".
                return Name + "/" + string.Join("/", Parameters.Select(p => p.MasterTypeName)) + "/" + Help;
            }
        }

        public string MLParameterString
        {
            get
            {
                // The same join without name and help, e.g. "[INTEGER]/[STRING]"; a definition
                // with no parameters gives an empty string.
                return string.Join("/", Parameters.Select(p => p.MasterTypeName)) ?? "";
            }
        }
    }

    public enum TDefinitionType
    {
        [EnumMember(Value = "command")]
        Command,

        [EnumMember(Value = "event")]
        Event,
    }

    public static class wsMessageType
    {
        public const string ProtocolConfigIndication = "de.lordarix.is-master.protocol.config-indication";
        public const string ProtocolSendEvent = "de.lordarix.is-master.protocol.send-event";
        public const string ProtocolReceiveCommand = "de.lordarix.is-master.protocol.receive-command";
    }

    [DataContract]
    public class ActualParameters
    {
        [DataMember(Name = "name")]
        public string EventOrCommandName { get; set; }

        [DataMember(Name = "values")]
        public readonly Dictionary<string, JToken> Parameters = new Dictionary<string, JToken>();
    }

    public class EventArgs<T> : EventArgs
    {
        /// <summary>
        /// The private setter fixes the value at construction.
        /// </summary>
        public T Value { get; private set; }

        public EventArgs(T value)
        {
            Value = value;
        }
    }
}
