using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using iSws2ml;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

namespace Tests.iSws2ml
{
    /// <summary>
    /// WsMlSvcHandler between a real WebSocket endpoint on 127.0.0.1 and the shared fake master, joined as MainWindow joins it.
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
            int port = FakeMaster.FreePort();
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
            master.WaitFor(l => l == "lights_1: connect");
        }

        [Fact]
        public void ConfigIndicationRegistersNamedLinkWithItsDefinitions()
        {
            Configure();

            Assert.Equal(new[] { "lights_1: register\tlights_1\tiSws2ml 1.0.0.0\t52", "lights_1: command\tb\tPlay\t[STRING]/[INTEGER]/[TIMECODE]\tplays",
                "lights_1: event\tb\tDone\t[BOOL]/[FLOAT]/[STRING]\tdone", "lights_1: attach", "lights_1: connect" }, master.Lines.Take(5));
            Assert.True(connectedTo.TryTake(out string m, 5000));
            Assert.Equal("FakeMaster", m);
        }

        [Fact]
        public void SendEventBecomesMLEvent()
        {
            Configure();
            endpoint.Send(@"{""type"":""de.lordarix.is-master.protocol.send-event"",""event"":{""name"":""Done"",""values"":{""text"":""a/b"",""ok"":true,""level"":0.5}}}");

            master.WaitFor(l => l == "lights_1: event\tDone/TRUE/0.5/\"a/b\"");
        }

        [Fact]
        public void SendEventWithMissingValueSendsErrorText()
        {
            Configure();
            endpoint.Send(@"{""type"":""de.lordarix.is-master.protocol.send-event"",""event"":{""name"":""Done"",""values"":{""ok"":false,""level"":1}}}");

            master.WaitFor(l => l == "lights_1: event\tDone/FALSE/1/\"Invalid data from endpoint\"");
        }

        [Fact]
        public void MLCommandReachesSocketAsReceiveCommand()
        {
            Configure();
            master.SendCommand("lights_1", "Play/\"intro\"/3/'00:00:02:10'");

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
            master.SendCommand("lights_1", "Play/\"intro\"");

            master.WaitFor(l => l == "lights_1: event\tNack/\"Invalid number of arguments\"");
            Assert.False(toEndpoint.TryTake(out _, 300));
        }

        [Fact]
        public void ClosedSocketEndsItsLink()
        {
            Configure();
            endpoint.Close();

            Assert.True(closed.Wait(5000));
            master.WaitFor(l => l == "lights_1: bye");
        }
    }
}
