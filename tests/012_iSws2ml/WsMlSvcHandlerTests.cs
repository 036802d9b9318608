using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using iSws2ml;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

namespace Tests.iSws2ml
{
    /// <summary>
    /// WsMlSvcHandler between a real WebSocket endpoint on 127.0.0.1 and a fake master speaking the
    /// line protocol of the ML_Connection replacement, joined as MainWindow joins it.
    /// </summary>
    public class WsMlSvcHandlerTests : IDisposable
    {
        private const string Config = @"{""type"":""de.lordarix.is-master.protocol.config-indication"",""moduleName"":""lights"",""definitions"":[
            {""type"":""command"",""branch"":""b"",""name"":""Play"",""help"":""plays"",""parameters"":[{""name"":""clip"",""type"":""string""},{""name"":""loops"",""type"":""integer""},{""name"":""at"",""type"":""timecode""}]},
            {""type"":""event"",""branch"":""b"",""name"":""Done"",""help"":""done"",""parameters"":[{""name"":""ok"",""type"":""boolean""},{""name"":""level"",""type"":""float""},{""name"":""text"",""type"":""string""}]}]}";

        private readonly FakeMaster master = new FakeMaster();
        private readonly WebSocketServer server;
        private readonly WebSocket endpoint;
        private readonly BlockingCollection<string> toEndpoint = new BlockingCollection<string>();
        private readonly ManualResetEventSlim closed = new ManualResetEventSlim();
        private readonly BlockingCollection<string> connectedTo = new BlockingCollection<string>();

        public WsMlSvcHandlerTests()
        {
            Environment.SetEnvironmentVariable("ML_MASTER", "127.0.0.1:" + master.Port);
            int port = FreePort();
            server = new WebSocketServer(IPAddress.Loopback, port);
            server.AddWebSocketService<WsMlSvcHandler>("/ml", h =>
            {
                // as MainWindow.SetupServiceHandler / WsmlSvcHandler_WSClosed join it
                h.MLConnected += (s, e) => connectedTo.Add(e.Value);
                h.WSClosed += (s, e) => { ((WsMlSvcHandler)s).Dispose(); closed.Set(); };
            });
            server.Start();
            endpoint = new WebSocket("ws://127.0.0.1:" + port + "/ml");
            endpoint.OnMessage += (s, e) => toEndpoint.Add(e.Data);
            endpoint.Connect();
        }

        public void Dispose()
        {
            if (endpoint.ReadyState == WebSocketState.Open)
                endpoint.Close();
            server.Stop();
            master.Dispose();
        }

        private void Configure()
        {
            endpoint.Send(Config);
            master.Expect("connect");
        }

        [Fact]
        public void ConfigIndicationRegistersNamedLinkWithItsDefinitions()
        {
            endpoint.Send(Config);

            Assert.Equal("register\tlights_1\tiSws2ml 1.0.0.0\t52", master.Next());
            Assert.Equal("command\tb\tPlay\t[STRING]/[INTEGER]/[TIMECODE]\tplays", master.Next());
            Assert.Equal("event\tb\tDone\t[BOOL]/[FLOAT]/[STRING]\tdone", master.Next());
            Assert.Equal("attach", master.Next());
            Assert.Equal("connect", master.Next());
            Assert.True(connectedTo.TryTake(out string m, 5000));
            Assert.Equal("FakeMaster", m);
        }

        [Fact]
        public void SendEventBecomesMLEvent()
        {
            Configure();
            endpoint.Send(@"{""type"":""de.lordarix.is-master.protocol.send-event"",""event"":{""name"":""Done"",""values"":{""text"":""a/b"",""ok"":true,""level"":0.5}}}");

            Assert.Equal("event\tDone/TRUE/0.5/\"a/b\"", master.Expect("event\t"));
        }

        [Fact]
        public void SendEventWithMissingValueSendsErrorText()
        {
            Configure();
            endpoint.Send(@"{""type"":""de.lordarix.is-master.protocol.send-event"",""event"":{""name"":""Done"",""values"":{""ok"":false,""level"":1}}}");

            Assert.Equal("event\tDone/FALSE/1/\"Invalid data from endpoint\"", master.Expect("event\t"));
        }

        [Fact]
        public void MLCommandReachesSocketAsReceiveCommand()
        {
            Configure();
            master.Send("cmd\tPlay/\"intro\"/3/'00:00:02:10'");

            Assert.True(toEndpoint.TryTake(out string json, 5000));
            JObject msg = JObject.Parse(json);
            Assert.Equal("de.lordarix.is-master.protocol.receive-command", (string)msg["type"]);
            Assert.Equal("Play", (string)msg["command"]["name"]);
            Assert.Equal("intro", (string)msg["command"]["values"]["clip"]);
            Assert.Equal(3, (int)msg["command"]["values"]["loops"]);
            Assert.Equal("00:00:02:10", (string)msg["command"]["values"]["at"]);
        }

        [Fact]
        public void MLCommandWithWrongArgumentCountIsNacked()
        {
            Configure();
            master.Send("cmd\tPlay/\"intro\"");

            Assert.Equal("event\tNack/\"Invalid number of arguments\"", master.Expect("event\t"));
            Assert.False(toEndpoint.TryTake(out _, 300));
        }

        [Fact]
        public void ClosedSocketEndsItsLink()
        {
            Configure();
            endpoint.Close();

            Assert.True(closed.Wait(5000));
            Assert.Equal("bye", master.Expect("bye"));
        }

        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Fake master: one link; confirms registration and connect, records every line.</summary>
        private sealed class FakeMaster : IDisposable
        {
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly BlockingCollection<string> lines = new BlockingCollection<string>();
            private StreamWriter writer;

            public FakeMaster()
            {
                listener.Start();
                new Thread(Serve) { IsBackground = true }.Start();
            }

            public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

            private void Serve()
            {
                try
                {
                    TcpClient c = listener.AcceptTcpClient();
                    var reader = new StreamReader(c.GetStream(), Encoding.UTF8);
                    writer = new StreamWriter(c.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        lines.Add(line);
                        if (line == "attach")
                            Send("registered");
                        else if (line == "connect")
                            Send("connected\tFakeMaster");
                    }
                }
                catch (Exception) { }
            }

            public void Send(string line)
            {
                lock (this)
                    writer.WriteLine(line);
            }

            public string Next()
            {
                Assert.True(lines.TryTake(out string line, 5000), "master received nothing");
                return line;
            }

            /// <summary>Skips lines up to the first one starting with prefix.</summary>
            public string Expect(string prefix)
            {
                string line;
                while (!(line = Next()).StartsWith(prefix, StringComparison.Ordinal)) { }
                return line;
            }

            public void Dispose()
            {
                listener.Stop();
            }
        }
    }
}
