// Replacement of the outside library ML_Connection.Net (not served): a small working library with
// only the members the suite's parts call. Its real wire protocol is unknown, so it speaks its own
// line protocol: one TCP connection per MasterLink to the master at ML_MASTER (host:port, from the
// environment or the appSettings key "MLMaster"; default 127.0.0.1:4711), UTF-8 lines, fields split
// by TAB.
//   device -> master: register<TAB>name<TAB>typeAndVersion<TAB>deviceType
//                     command<TAB>branch<TAB>name<TAB>syntax<TAB>help   (one line per command)
//                     event<TAB>branch<TAB>name<TAB>syntax<TAB>help     (one line per event)
//                     attach (end of registration), connect, disconnect, name<TAB>new,
//                     event<TAB>Name/p1/p2 (SendEvent), bye
//   master -> device: registered, connected<TAB>master, disconnected<TAB>reason, name<TAB>new,
//                     host<TAB>new, presentation<TAB>start|stop, cmd<TAB>Name/p1/p2
// A command whose handler returns a negative value, fails or is unknown is answered with the event
// Nack/"error".
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using iSObjects.Net;

namespace ML_Connection.Net
{
    public class MasterLink
    {
        private static SynchronizationContext uiContext;

        private readonly string typeAndVersion;
        private readonly int deviceType;
        private readonly SynchronizationContext context;
        private readonly List<MLCommand> commands = new List<MLCommand>();
        private readonly List<MLEvent> events = new List<MLEvent>();
        private readonly object sendLock = new object();
        private string name;
        private TcpClient client;
        private StreamWriter writer;
        private volatile bool attached;

        public MasterLink(string name, string typeAndVersion, int deviceType, bool raiseOnUiContext)
        {
            this.name = name;
            this.typeAndVersion = typeAndVersion;
            this.deviceType = deviceType;
            this.context = raiseOnUiContext ? uiContext : null;
        }

        public event EventHandler<MLEventArgs> Registered;
        public event EventHandler<MLEventArgs> Connected;
        public event EventHandler<MLEventArgs> Disconnected;
        public event EventHandler<MLEventArgs> NameChanged;
        public event EventHandler<MLEventArgs> HostChanged;
        public event EventHandler ConnectionClosed;
        public event EventHandler PresentationStarted;
        public event EventHandler PresentationStopped;
        public event EventHandler<MLDataReceivedArgs> DataReceived;

        /// <summary>Dotted IPv4 address of this machine (127.0.0.1 when it has no other).</summary>
        public static string LocalIP
        {
            get
            {
                try
                {
                    IPAddress ip = Dns.GetHostAddresses(Dns.GetHostName())
                        .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(a));
                    if (ip != null)
                        return ip.ToString();
                }
                catch (SocketException) { }
                return IPAddress.Loopback.ToString();
            }
        }

        /// <summary>Captures the calling (UI) thread's context for links created with raiseOnUiContext.</summary>
        public static void SetUISynchronizationContext()
        {
            uiContext = SynchronizationContext.Current;
        }

        public string Name
        {
            get { return name; }
            set
            {
                // While registered the master confirms the new name, which raises NameChanged.
                if (value == name || !Send("name\t" + value))
                    name = value;
            }
        }

        public string Master { get; private set; }

        public bool IsConnected { get; private set; }

        public IEnumerable<string> Commands
        {
            get { lock (commands) return commands.Select(c => c.Name + (string.IsNullOrEmpty(c.Syntax) ? "" : "/" + c.Syntax)).ToList(); }
        }

        public void AddCommand(MLCommand command)
        {
            lock (commands) commands.Add(command);
        }

        public void AddEvent(MLEvent mlEvent)
        {
            lock (events) events.Add(mlEvent);
        }

        public void Clear()
        {
            lock (commands) commands.Clear();
            lock (events) events.Clear();
        }

        public void AttachMasterlink()
        {
            if (attached)
                return;
            attached = true;
            Thread t = new Thread(Run) { IsBackground = true, Name = "MasterLink " + name };
            t.Start();
        }

        public void DetachMasterlink()
        {
            attached = false;
            Send("bye");
            CloseSocket();
        }

        /// <summary>Registers again with the current name, commands and events.</summary>
        public void Reconnect()
        {
            if (attached)
                CloseSocket();
            else
                AttachMasterlink();
        }

        public void Connect()
        {
            Send("connect");
        }

        public void Disconnect()
        {
            Send("disconnect");
        }

        public void SendEvent(string eventLine)
        {
            Send("event\t" + Flat(eventLine));
        }

        /// <summary>Runs a command line locally; errors go to onError instead of the master.</summary>
        public void ExecuteCommand(string commandLine, Action<string> onError)
        {
            string error = Dispatch(commandLine);
            if (error != null && onError != null)
                onError(error);
        }

        private void Run()
        {
            string[] master = MasterAddress().Split(':');
            while (attached)
            {
                try
                {
                    TcpClient c = new TcpClient();
                    c.Connect(master[0], int.Parse(master[1]));
                    StreamReader reader = new StreamReader(c.GetStream(), new UTF8Encoding(false));
                    lock (sendLock)
                    {
                        client = c;
                        writer = new StreamWriter(c.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                    }
                    Register();
                    string line;
                    while ((line = reader.ReadLine()) != null)
                        Handle(line);
                }
                catch (Exception) { }
                bool wasOpen = CloseSocket();
                IsConnected = false;
                if (wasOpen && attached)
                    Raise(() => ConnectionClosed?.Invoke(this, EventArgs.Empty));
                if (attached)
                    Thread.Sleep(2000);
            }
        }

        private static string MasterAddress()
        {
            string address = Environment.GetEnvironmentVariable("ML_MASTER");
            if (string.IsNullOrEmpty(address))
                address = ConfigurationManager.AppSettings["MLMaster"];
            return string.IsNullOrEmpty(address) ? "127.0.0.1:4711" : address;
        }

        private void Register()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("register\t" + name + "\t" + typeAndVersion + "\t" + deviceType + "\n");
            lock (commands)
                foreach (MLCommand c in commands)
                    sb.Append("command\t" + c.Branch + "\t" + c.Name + "\t" + c.Syntax + "\t" + Flat(c.Help) + "\n");
            lock (events)
                foreach (MLEvent e in events)
                    sb.Append("event\t" + e.Branch + "\t" + e.Name + "\t" + e.Syntax + "\t" + Flat(e.Help) + "\n");
            sb.Append("attach");
            Send(sb.ToString());
        }

        private static string Flat(string s)
        {
            return (s ?? "").Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
        }

        private void Handle(string line)
        {
            int tab = line.IndexOf('\t');
            string kind = tab < 0 ? line : line.Substring(0, tab);
            string data = tab < 0 ? "" : line.Substring(tab + 1);
            switch (kind)
            {
                case "registered":
                    Raise(() => Registered?.Invoke(this, new MLEventArgs(data)));
                    break;
                case "connected":
                    Master = data;
                    IsConnected = true;
                    Raise(() => Connected?.Invoke(this, new MLEventArgs(data)));
                    break;
                case "disconnected":
                    IsConnected = false;
                    Raise(() => Disconnected?.Invoke(this, new MLEventArgs(data)));
                    break;
                case "name":
                    // Handlers still see the old Name.
                    Raise(() => NameChanged?.Invoke(this, new MLEventArgs(data)));
                    name = data;
                    break;
                case "host":
                    Master = data;
                    Raise(() => HostChanged?.Invoke(this, new MLEventArgs(data)));
                    break;
                case "presentation":
                    if (data == "start")
                        Raise(() => PresentationStarted?.Invoke(this, EventArgs.Empty));
                    else
                        Raise(() => PresentationStopped?.Invoke(this, EventArgs.Empty));
                    break;
                case "cmd":
                    Raise(() => DataReceived?.Invoke(this, new MLDataReceivedArgs(data)));
                    string error = null;
                    Raise(() => error = Dispatch(data));
                    if (error != null)
                        SendEvent("Nack/" + Slash.QSlash(error));
                    break;
            }
        }

        /// <summary>Calls the handler registered under the command's name and parameter count (else the
        /// first of that name); returns the error text, or null on success.</summary>
        private string Dispatch(string commandLine)
        {
            MLCommandArgs args = new MLCommandArgs();
            SplitParams.SplitMLCommand(commandLine, args);
            if (args.Count == 0)
                return "Invalid command";
            MLCommand command;
            lock (commands)
                command = commands.FirstOrDefault(c => c.Name == args[0] && c.ParameterCount == args.Count - 1)
                    ?? commands.FirstOrDefault(c => c.Name == args[0]);
            if (command == null)
                return "Unknown command " + args[0];
            try
            {
                if (command.Handler(this, args) < 0)
                    return args.Error ?? "Error in " + args[0];
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return null;
        }

        private void Raise(Action action)
        {
            if (context != null)
                context.Send(_ => action(), null);
            else
                action();
        }

        private bool Send(string line)
        {
            lock (sendLock)
            {
                if (writer == null)
                    return false;
                try
                {
                    writer.WriteLine(line.Replace("\r", "").Replace("\n", writer.NewLine));
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        private bool CloseSocket()
        {
            lock (sendLock)
            {
                if (client == null)
                    return false;
                client.Close();
                client = null;
                writer = null;
                return true;
            }
        }
    }

    public class MLCommand
    {
        public delegate int MLCommandHandler(MasterLink sender, MLCommandArgs args);

        public MLCommand(string branch, string name, string syntax, string help, MLCommandHandler handler)
        {
            Branch = branch;
            Name = name;
            // "/[STRING]", "[STRING]", "" and null all name the same syntax.
            Syntax = (syntax ?? "").TrimStart('/');
            Help = help;
            Handler = handler;
        }

        internal string Branch { get; }
        internal string Name { get; }
        internal string Syntax { get; }
        internal string Help { get; }
        internal MLCommandHandler Handler { get; }
        internal int ParameterCount { get { return Syntax.Count(ch => ch == '['); } }
    }

    public class MLEvent
    {
        public MLEvent(string branch, string name, string syntax, string help)
        {
            Branch = branch;
            Name = name;
            Syntax = (syntax ?? "").TrimStart('/');
            Help = help;
        }

        internal string Branch { get; }
        internal string Name { get; }
        internal string Syntax { get; }
        internal string Help { get; }
    }

    /// <summary>[0] the command name, [1..] the raw parameter tokens.</summary>
    public class MLCommandArgs : List<string>
    {
        public string Error { get; set; }
    }

    public class MLEventArgs : EventArgs
    {
        public MLEventArgs(string data)
        {
            Data = data;
        }

        public string Data { get; }
    }

    public class MLDataReceivedArgs : MLEventArgs
    {
        public MLDataReceivedArgs(string data) : base(data) { }
    }

    public static class SplitParams
    {
        /// <summary>Splits "cmd/p1/p2" at each '/' outside double or single quotes; tokens stay raw.
        /// Leaves target empty when the line has no command name or an open quote.</summary>
        public static void SplitMLCommand(string commandLine, MLCommandArgs target)
        {
            target.Clear();
            if (string.IsNullOrEmpty(commandLine))
                return;
            List<string> tokens = new List<string>();
            StringBuilder token = new StringBuilder();
            char quote = '\0';
            for (int i = 0; i < commandLine.Length; i++)
            {
                char ch = commandLine[i];
                if (quote != '\0')
                {
                    if (ch == '\\' && quote == '"' && i + 1 < commandLine.Length)
                        token.Append(ch).Append(commandLine[++i]);
                    else
                    {
                        token.Append(ch);
                        if (ch == quote)
                            quote = '\0';
                    }
                }
                else if (ch == '/')
                {
                    tokens.Add(token.ToString());
                    token.Clear();
                }
                else
                {
                    if (ch == '"' || ch == '\'')
                        quote = ch;
                    token.Append(ch);
                }
            }
            tokens.Add(token.ToString());
            if (quote != '\0' || tokens[0].Trim().Length == 0)
                return;
            tokens[0] = tokens[0].Trim();
            target.AddRange(tokens);
        }
    }

    public static class Utils
    {
        /// <summary>"0A1B" -> {0x0A, 0x1B}.</summary>
        public static byte[] StringToByteArray(string hex)
        {
            byte[] data = new byte[hex.Length / 2];
            for (int i = 0; i < data.Length; i++)
                data[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            return data;
        }

        /// <summary>The first count bytes as upper-case hex, without "0x".</summary>
        public static string ByteArrayToString(byte[] data, int count)
        {
            StringBuilder sb = new StringBuilder(count * 2);
            for (int i = 0; i < count; i++)
                sb.Append(data[i].ToString("X2"));
            return sb.ToString();
        }
    }
}
