// Replacement (small working one) of the outside OSC library's TCP client: connects to a server and
// sends each packet with the OSC 1.0 stream framing (int32 size, big-endian, then the packet bytes).
using System;
using System.Net;
using System.Net.Sockets;

namespace Bespoke.Common.Osc
{
    public class OscClient
    {
        private readonly IPAddress mServerIPAddress;
        private readonly int mServerPort;
        private TcpClient mClient;

        public OscClient(IPAddress serverIPAddress, int serverPort)
        {
            mServerIPAddress = serverIPAddress;
            mServerPort = serverPort;
        }

        public void Connect()
        {
            mClient = new TcpClient();
            mClient.Connect(mServerIPAddress, mServerPort);
        }

        public void Close()
        {
            mClient.Close();
            mClient = null;
        }

        public void Send(OscPacket packet)
        {
            byte[] data = packet.ToByteArray();
            byte[] size = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(data.Length));
            NetworkStream stream = mClient.GetStream();
            stream.Write(size, 0, size.Length);
            stream.Write(data, 0, data.Length);
        }
    }
}
