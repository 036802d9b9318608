using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace quaneRix.Tests
{
    /// <summary>Starts MainWindow on the UI thread, linked to the shared fake master on 127.0.0.1.</summary>
    public sealed class QuaneRixFixture : IDisposable
    {
        private readonly global::Tests.FakeMaster master = new global::Tests.FakeMaster();
        private readonly string link;
        private int read;
        public MainWindow Form;

        public QuaneRixFixture()
        {
            Form = global::Tests.UiThread.Invoke(() => { MainWindow w = new MainWindow(); w.Show(); return w; });
            string register = master.WaitFor(l => l.Contains(": register\t") && l.Contains("\tquaneRix v1.0\t"));
            link = register.Substring(0, register.IndexOf(": "));
            Next("connect");
            // The tests start from local mode, where the name can be changed.
            Sync();
            Ui(() => Control<RadioButton>("rbLocal").PerformClick());
            Next("disconnect");
            Sync();
        }

        public void Command(string command) { master.SendCommand(link, command); }

        /// <summary>Next line from the link that starts with prefix; others are skipped.</summary>
        public string Next(string prefix)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (true)
            {
                string[] lines = master.Lines;
                for (; read < lines.Length; read++)
                    if (lines[read].StartsWith(link + ": " + prefix))
                        return lines[read++].Substring(link.Length + 2);
                Assert.True(DateTime.Now < end, "no line " + prefix + " from " + link);
                Thread.Sleep(20);
            }
        }

        /// <summary>Waits until all commands sent before have run (a failing command answers with Nack).</summary>
        public void Sync()
        {
            Command("SendOSCMessage/\"sync\"");
            Assert.Equal("event\tNack/\"No such ID\"", Next("event\t"));
        }

        public T Control<T>(string name) where T : Control
        {
            return (T)Form.Controls.Find(name, true).Single();
        }

        public void Ui(Action action) { global::Tests.UiThread.Invoke(action); }

        public void Dispose()
        {
            Ui(Form.Close);
            master.Dispose();
        }
    }

    public class MainWindowTests : IClassFixture<QuaneRixFixture>
    {
        private readonly QuaneRixFixture f;

        public MainWindowTests(QuaneRixFixture fixture) { f = fixture; }

        private static byte[] Str(string s)
        {
            byte[] b = Encoding.UTF8.GetBytes(s);
            return b.Concat(new byte[4 - b.Length % 4]).ToArray();
        }

        private static byte[] BigEndian(byte[] b) { Array.Reverse(b); return b; }

        /// <summary>An OSC 1.0 message, written here independently of the OSC library.</summary>
        private static byte[] Osc(string address, params object[] args)
        {
            List<byte> data = new List<byte>(Str(address));
            data.AddRange(Str("," + new string(args.Select(a => a is int ? 'i' : a is float ? 'f' : a is double ? 'd' : a is long ? 'h' : a is string ? 's' : 'b').ToArray())));
            foreach (object a in args)
            {
                if (a is int) data.AddRange(BigEndian(BitConverter.GetBytes((int)a)));
                else if (a is float) data.AddRange(BigEndian(BitConverter.GetBytes((float)a)));
                else if (a is double) data.AddRange(BigEndian(BitConverter.GetBytes((double)a)));
                else if (a is long) data.AddRange(BigEndian(BitConverter.GetBytes((long)a)));
                else if (a is string) data.AddRange(Str((string)a));
                else { data.AddRange(BigEndian(BitConverter.GetBytes(((byte[])a).Length))); data.AddRange((byte[])a); data.AddRange(new byte[3]); }
            }
            return data.ToArray();
        }

        private static byte[] Bundle(params byte[][] elements)
        {
            List<byte> data = new List<byte>(Str("#bundle"));
            data.AddRange(BigEndian(BitConverter.GetBytes(1L)));
            foreach (byte[] e in elements)
            {
                data.AddRange(BigEndian(BitConverter.GetBytes(e.Length)));
                data.AddRange(e);
            }
            return data.ToArray();
        }

        private static UdpClient Listen(out int port)
        {
            UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            udp.Client.ReceiveTimeout = 5000;
            port = ((IPEndPoint)udp.Client.LocalEndPoint).Port;
            return udp;
        }

        private static void SendUdp(int port, byte[] packet)
        {
            using (UdpClient udp = new UdpClient())
                udp.Send(packet, packet.Length, new IPEndPoint(IPAddress.Loopback, port));
        }

        [Fact]
        public void MessageBuiltByCommandsLeavesOnUdp()
        {
            int port;
            using (UdpClient udp = Listen(out port))
            {
                f.Command("DefineOSCUdpDevice/\"out\"/\"127.0.0.1\"/" + port + "/FALSE");
                f.Command("StartOSCMessage/\"out\"/\"/mixer/fader\"");
                f.Command("SetOSCMessageParamString/\"out\"/5/\"on\"");
                f.Command("SetOSCMessageParamInt32/\"out\"/1/42");
                f.Command("SetOSCMessageParamFloat/\"out\"/0/0.5");
                f.Command("SendOSCMessage/\"out\"");
                IPEndPoint from = null;
                Assert.Equal(Osc("/mixer/fader", 0.5f, 42, "on"), udp.Receive(ref from));
            }
        }

        [Fact]
        public void TestBoxRunsCommandLocally()
        {
            int port;
            using (UdpClient udp = Listen(out port))
            {
                foreach (string command in new[] { "DefineOSCUdpDevice/\"box\"/\"127.0.0.1\"/" + port + "/FALSE",
                                                   "StartOSCMessage/\"box\"/\"/box\"", "SendOSCMessage/\"box\"" })
                    f.Ui(() => { f.Control<ComboBox>("CBTestCommands").Text = command; f.Control<Button>("BSend").PerformClick(); });
                IPEndPoint from = null;
                Assert.Equal(Osc("/box"), udp.Receive(ref from));
            }
        }

        [Fact]
        public void ReceivedOscBecomesMLEvent()
        {
            int port;
            using (Listen(out port)) { }
            f.Command("InitOSCUdpReceiver/" + port);
            f.Sync();
            SendUdp(port, Osc("/mixer/fader", 7, 0.25f, "x y", 1.5, 5L, new byte[] { 1 }));
            Assert.Equal("event\tReceivedOSCMessage/\"/mixer\"/\"/fader\"/7/0.250000/\"x y\"/1.500000", f.Next("event\t"));
        }

        [Fact]
        public void MulticastReceiverGetsGroupMessages()
        {
            int port;
            using (Listen(out port)) { }
            f.Command("InitOSCUdpReceiver/\"239.255.0.7\"/" + port);
            f.Sync();
            using (UdpClient udp = new UdpClient())
            {
                // TTL 0 keeps the group message on this machine.
                udp.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 0);
                udp.Send(Osc("/group", 1), Osc("/group", 1).Length, new IPEndPoint(IPAddress.Parse("239.255.0.7"), port));
            }
            Assert.Equal("event\tReceivedOSCMessage/\"/group\"/1", f.Next("event\t"));
        }

        [Fact]
        public void FilterPassesOnlyRegisteredMessages()
        {
            int port;
            using (Listen(out port)) { }
            f.Command("InitOSCUdpReceiver/\"127.0.0.1\"/" + port + "/FALSE");
            f.Command("RegisterOSCReceiverMessage/\"/keep\"");
            f.Command("RegisterOSCReceiverMessage/\"/gone\"");
            f.Command("UnregisterOSCReceiverMessage/\"/gone\"");
            f.Command("FilterRegisteredOSCMessages/TRUE");
            f.Sync();
            SendUdp(port, Bundle(Osc("/gone", 1), Osc("/other", 2), Osc("/keep", 3)));
            Assert.Equal("event\tReceivedOSCMessage/\"/keep\"/3", f.Next("event\t"));
        }

        [Theory]
        [InlineData("DefineOSCUdpDevice/\"err\"/\"127.0.0.1\"/9/true", "Parameter Multicast invalid")]
        [InlineData("DefineOSCUdpDevice/\"err\"/\"no.ip\"/9/FALSE", "Parameter IP invalid")]
        [InlineData("StartOSCMessage/\"none\"/\"/a\"", "No such ID")]
        [InlineData("SetOSCMessageParamFloat/\"err\"/0/0,5", "Parameter value invalid")]
        [InlineData("SendOSCMessage/\"err\"", "Message not initialized")]
        [InlineData("StartOSCMessage/\"err\"/\"a\"|SendOSCMessage/\"err\"", "Address must start with '/'")]
        public void FaultyCommandIsAnsweredWithNack(string commands, string error)
        {
            f.Command("DefineOSCUdpDevice/\"err\"/\"127.0.0.1\"/9/FALSE");
            foreach (string command in commands.Split('|'))
                f.Command(command);
            Assert.Equal("event\tNack/\"" + error + "\"", f.Next("event\t"));
        }

        [Fact]
        public void NameChangeGoesToMaster()
        {
            f.Ui(() => f.Control<Button>("BChangeName").PerformClick());
            string name = "quaneRix_renamed";
            f.Ui(() => { f.Control<TextBox>("EMLName").Text = name; f.Control<Button>("BChangeName").PerformClick(); });
            Assert.Equal("name\t" + name, f.Next("name"));
            f.Ui(() => Assert.Equal(name, f.Control<Label>("LMLName").Text));
        }

        [Fact]
        public void ControlButtonsConnectAndDisconnect()
        {
            f.Ui(() => f.Control<RadioButton>("rbMaster").PerformClick());
            Assert.Equal("connect", f.Next("connect"));
            f.Sync();
            f.Ui(() => Assert.Equal("FakeMaster", f.Control<Label>("LMasterIP").Text));
            f.Ui(() => f.Control<RadioButton>("rbLocal").PerformClick());
            Assert.Equal("disconnect", f.Next("disconnect"));
            f.Sync();
            f.Ui(() => Assert.True(f.Control<Button>("BChangeName").Enabled));
        }
    }
}
