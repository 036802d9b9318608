// GUILink replacement (small working replacement of the product's own GUI link, not in the
// repository): the SERVER end of the command link between the audio server core (001) and its
// GUIs. It serves one ICmdEvt/IDataStream/IXmlConfig (the core's Controller) to TCP clients.
//
// Wire format (TCP, any number of clients, each connection full duplex):
//   message  = string kind, int count, count x string          (System.IO.BinaryWriter/BinaryReader:
//              strings are UTF-8 with a 7-bit-encoded length prefix, int is 4 bytes little-endian)
//   client -> server:  "Execute"            strings = the command list ([0] target "Core"/"Controller"
//                                           or unit name, [1] command, [2..] parameters)
//   server -> client:  "Result"             one string "True"/"False": the answer of ICmdEvt.Execute,
//                                           one per "Execute", in the order they were sent
//                      "CoreEvent"          GUIEventArgs.RecommitEventParams
//                      "CoreDataEvent"      DataEventArgs.RecommitEventParams
//                      "CoreConfigChanged"  one string: GUIConfig.OuterXml
//   Events are sent to every client as they occur, so they may come before the "Result" of the
//   command that caused them. An unknown kind is answered with "Result" "False".
// The port comes from the setting GUILINK_PORT (environment, default 4712); the server listens on
// all addresses.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GUILink.Events;
using GUILink.Interfaces;

namespace GUILink.Server
{
    /// <summary>Reads and writes the messages of the command link (format above).</summary>
    internal static class GUILinkWire
    {
        internal const int DefaultPort = 4712;

        internal static int Port
        {
            get
            {
                int port;
                return int.TryParse(Environment.GetEnvironmentVariable("GUILINK_PORT"), out port) ? port : DefaultPort;
            }
        }

        internal static void Write(BinaryWriter w, string kind, IList<string> strings)
        {
            w.Write(kind);
            w.Write(strings == null ? 0 : strings.Count);
            if (strings != null)
                foreach (var s in strings) w.Write(s ?? "");
            w.Flush();
        }

        /// <summary>Reads one message; returns null at the end of the stream.</summary>
        internal static string Read(BinaryReader r, out List<string> strings)
        {
            strings = null;
            string kind;
            try { kind = r.ReadString(); }
            catch (EndOfStreamException) { return null; }
            int count = r.ReadInt32();
            strings = new List<string>(count);
            for (int i = 0; i < count; i++) strings.Add(r.ReadString());
            return kind;
        }
    }

    /// <summary>Serves the core's commands and events to GUI clients over TCP.</summary>
    public sealed class GUILinkServer : IDisposable
    {
        readonly ICmdEvt core;
        readonly IDataStream data;
        readonly IXmlConfig config;
        readonly TcpListener listener;
        readonly List<Connection> connections = new List<Connection>();
        bool disposed;

        sealed class Connection
        {
            internal TcpClient Client;
            internal BinaryWriter Writer;
        }

        public GUILinkServer(ICmdEvt core, IDataStream data, IXmlConfig config)
            : this(core, data, config, GUILinkWire.Port)
        {
        }

        public GUILinkServer(ICmdEvt core, IDataStream data, IXmlConfig config, int port)
        {
            this.core = core;
            this.data = data;
            this.config = config;
            listener = new TcpListener(IPAddress.Any, port);
        }

        /// <summary>The port it listens on (useful when started on port 0).</summary>
        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public void Start()
        {
            listener.Start();
            if (core != null) core.CoreEvent += Core_CoreEvent;
            if (data != null) data.CoreDataEvent += Data_CoreDataEvent;
            if (config != null) config.CoreConfigChanged += Config_CoreConfigChanged;
            new Thread(Accept) { IsBackground = true, Name = "GUILink accept" }.Start();
        }

        void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                client.NoDelay = true;
                var c = new Connection { Client = client, Writer = new BinaryWriter(client.GetStream(), new UTF8Encoding(false)) };
                lock (connections) connections.Add(c);
                new Thread(() => Serve(c)) { IsBackground = true, Name = "GUILink client" }.Start();
            }
        }

        void Serve(Connection c)
        {
            try
            {
                var reader = new BinaryReader(c.Client.GetStream(), new UTF8Encoding(false));
                while (true)
                {
                    List<string> strings;
                    string kind = GUILinkWire.Read(reader, out strings);
                    if (kind == null) break;
                    bool result = false;
                    if (kind == "Execute" && strings.Count > 0)
                    {
                        try { result = core.Execute(strings); }
                        catch (Exception ex) { System.Diagnostics.Trace.WriteLine("GUILink: " + ex.Message); }
                    }
                    Send(c, "Result", new[] { result.ToString() });
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                lock (connections) connections.Remove(c);
                c.Client.Close();
            }
        }

        void Send(Connection c, string kind, IList<string> strings)
        {
            try { lock (c) GUILinkWire.Write(c.Writer, kind, strings); }
            catch (IOException) { c.Client.Close(); }
            catch (ObjectDisposedException) { }
            catch (InvalidOperationException) { }
        }

        void SendAll(string kind, IList<string> strings)
        {
            Connection[] all;
            lock (connections) all = connections.ToArray();
            foreach (var c in all) Send(c, kind, strings);
        }

        void Core_CoreEvent(object sender, GUIEventArgs e) { SendAll("CoreEvent", e.RecommitEventParams); }
        void Data_CoreDataEvent(object sender, DataEventArgs e) { SendAll("CoreDataEvent", e.RecommitEventParams); }
        void Config_CoreConfigChanged(object sender, ConfigChangedEventArgs e) { SendAll("CoreConfigChanged", new[] { e.GUIConfig == null ? "" : e.GUIConfig.OuterXml }); }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            if (core != null) core.CoreEvent -= Core_CoreEvent;
            if (data != null) data.CoreDataEvent -= Data_CoreDataEvent;
            if (config != null) config.CoreConfigChanged -= Config_CoreConfigChanged;
            listener.Stop();
            Connection[] all;
            lock (connections) { all = connections.ToArray(); connections.Clear(); }
            foreach (var c in all) c.Client.Close();
        }
    }
}
