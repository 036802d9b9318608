using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Tests.iSTCPServer
{
    public class MainFormTests
    {
        [Fact]
        public void ClientsAndMasterAreBridged()
        {
            using (FakeMaster master = new FakeMaster())
            {
                int port = FakeMaster.FreePort();
                Type settingsType = typeof(global::iSTCPServer.MainForm).Assembly.GetType("iSTCPServer.Properties.Settings");
                object settings = settingsType.GetProperty("Default").GetValue(null);
                settingsType.GetProperty("TCPServerPort").SetValue(settings, port);
                settingsType.GetProperty("MLName").SetValue(settings, "tcp");

                Form form = UiThread.Invoke(() => { Form f = new global::iSTCPServer.MainForm(); f.Show(); return f; });
                try
                {
                    master.WaitFor(l => l == "tcp: connect");
                    using (TcpClient client = new TcpClient())
                    {
                        client.Connect(IPAddress.Loopback, port);
                        master.WaitFor(l => l == "tcp: event\tConnected/\"127.0.0.1\"");

                        client.GetStream().Write(new byte[] { 0x01, 0xAB }, 0, 2);
                        master.WaitFor(l => l == "tcp: event\tDataReceived/\"127.0.0.1\"/\"0x01AB\"");

                        master.SendCommand("tcp", "BroadcastSendBinaryHex/\"0x48690A\"");
                        byte[] buffer = new byte[3];
                        client.ReceiveTimeout = 10000;
                        int n = 0;
                        while (n < 3)
                            n += client.GetStream().Read(buffer, n, 3 - n);
                        Assert.Equal(new byte[] { 0x48, 0x69, 0x0A }, buffer);

                        master.SendCommand("tcp", "BroadcastSendBinaryHex/\"4869\"");
                        master.WaitFor(l => l == "tcp: event\tNack/\"Bad input format - must start with '0x'\"");
                    }
                    master.WaitFor(l => l == "tcp: event\tDisconnected/\"127.0.0.1\"");

                    using (TcpClient leaving = new TcpClient())
                    {
                        leaving.Connect(IPAddress.Loopback, port);
                        leaving.Client.Shutdown(SocketShutdown.Send);  // the server drops this client and closes it
                        leaving.ReceiveTimeout = 10000;
                        Assert.Equal(0, leaving.GetStream().Read(new byte[1], 0, 1));
                    }
                }
                finally
                {
                    UiThread.Invoke(form.Close);
                }
            }
        }
    }
}
