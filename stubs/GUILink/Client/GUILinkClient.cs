// GUILink replacement (small working replacement of the product's own GUI link, not in the
// repository): the CLIENT end of the command link, used by the GUI (002) in place of the core's
// Controller. It speaks the wire format documented at the top of ../Server/GUILinkServer.cs:
// "Execute" out, "Result" / "CoreEvent" / "CoreDataEvent" / "CoreConfigChanged" in. The host is the
// one the GUI's HostInfo.Name names, the port comes from the setting GUILINK_PORT (default 4712).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using GUILink.Events;
using GUILink.Interfaces;
using GUILink.Server;

namespace GUILink.Client
{
    /// <summary>The core as the GUI sees it: Execute sends a command list to the host and returns
    /// its answer; the core's events, data and project view arrive as the three events.</summary>
    public sealed class GUILinkClient : ICmdEvt, IDataStream, IXmlConfig, IDisposable
    {
        readonly string hostName;
        TcpClient client;
        BinaryWriter writer;
        readonly Queue<TaskCompletionSource<bool>> pending = new Queue<TaskCompletionSource<bool>>();
        // Events are raised on their own thread, so a handler that waits for the UI thread cannot
        // hold up the Result a blocked Execute on that UI thread is waiting for.
        readonly BlockingCollection<Action> events = new BlockingCollection<Action>();

        public GUILinkClient(string hostName)
        {
            this.hostName = hostName;
        }

        /// <summary>How long Execute waits for the host's answer.</summary>
        static readonly TimeSpan ResultTimeout = TimeSpan.FromSeconds(30);

        public event EventHandler<GUIEventArgs> CoreEvent;
        public event EventHandler<DataEventArgs> CoreDataEvent;
        public event EventHandler<ConfigChangedEventArgs> CoreConfigChanged;

        /// <summary>Opens the connection to the host; throws a SocketException when it is not there.</summary>
        public void Connect()
        {
            client = new TcpClient(hostName, GUILinkWire.Port);
            client.NoDelay = true;
            writer = new BinaryWriter(client.GetStream(), new UTF8Encoding(false));
            var reader = new BinaryReader(client.GetStream(), new UTF8Encoding(false));
            new Thread(() => Read(reader)) { IsBackground = true, Name = "GUILink client read" }.Start();
            new Thread(RaiseEvents) { IsBackground = true, Name = "GUILink client events" }.Start();
        }

        /// <summary>Sends the command list; false when the host answers false, or is not reached.</summary>
        public bool Execute(List<string> Commands)
        {
            var result = new TaskCompletionSource<bool>();
            try
            {
                lock (pending)
                {
                    if (writer == null) return false;
                    GUILinkWire.Write(writer, "Execute", Commands);
                    pending.Enqueue(result);
                }
            }
            catch (IOException) { return false; }
            catch (ObjectDisposedException) { return false; }
            return result.Task.Wait(ResultTimeout) && result.Task.Result;
        }

        void Read(BinaryReader reader)
        {
            try
            {
                while (true)
                {
                    List<string> strings;
                    string kind = GUILinkWire.Read(reader, out strings);
                    if (kind == null) break;
                    switch (kind)
                    {
                        case "Result":
                            TaskCompletionSource<bool> result = null;
                            lock (pending) if (pending.Count > 0) result = pending.Dequeue();
                            if (result != null) result.TrySetResult(strings.Count > 0 && strings[0] == bool.TrueString);
                            break;
                        case "CoreEvent":
                            events.Add(() => { var h = CoreEvent; if (h != null) h(this, new GUIEventArgs(strings)); });
                            break;
                        case "CoreDataEvent":
                            events.Add(() => { var h = CoreDataEvent; if (h != null) h(this, new DataEventArgs(strings)); });
                            break;
                        case "CoreConfigChanged":
                            events.Add(() => { var h = CoreConfigChanged; if (h != null) h(this, new ConfigChangedEventArgs(ToElement(strings))); });
                            break;
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                // Commands still waiting get false once the link is gone.
                lock (pending)
                {
                    writer = null;
                    while (pending.Count > 0) pending.Dequeue().TrySetResult(false);
                }
                events.CompleteAdding();
            }
        }

        static XmlElement ToElement(List<string> strings)
        {
            if (strings.Count == 0 || string.IsNullOrEmpty(strings[0])) return null;
            var doc = new XmlDocument();
            doc.LoadXml(strings[0]);
            return doc.DocumentElement;
        }

        void RaiseEvents()
        {
            foreach (var raise in events.GetConsumingEnumerable())
            {
                try { raise(); }
                catch (Exception ex) { System.Diagnostics.Trace.WriteLine("GUILink client: " + ex.Message); }
            }
        }

        public void Dispose()
        {
            if (client != null) client.Close();
        }
    }
}
