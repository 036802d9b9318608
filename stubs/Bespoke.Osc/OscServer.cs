// Replacement (small working one) of the outside OSC library's receiver: an OscServer that receives
// OSC packets over UDP (unicast or multicast) on a background thread, filters messages by registered
// method addresses and raises the packet, bundle and message events.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Bespoke.Common.Net;

namespace Bespoke.Common.Net
{
    public enum TransmissionType
    {
        Unicast,
        Multicast
    }
}

namespace Bespoke.Common.Osc
{
    public delegate void OscPacketReceivedHandler(object sender, OscPacketReceivedEventArgs e);
    public delegate void OscBundleReceivedHandler(object sender, OscBundleReceivedEventArgs e);
    public delegate void OscMessageReceivedHandler(object sender, OscMessageReceivedEventArgs e);

    public class OscPacketReceivedEventArgs : EventArgs { }

    public class OscBundleReceivedEventArgs : EventArgs { }

    public class OscMessageReceivedEventArgs : EventArgs
    {
        public OscMessageReceivedEventArgs(OscMessage message) { Message = message; }
        public OscMessage Message { get; private set; }
    }

    public class OscServer
    {
        private readonly IPAddress mIPAddress;
        private readonly int mPort;
        private readonly IPAddress mMulticastAddress;
        private readonly TransmissionType mTransmissionType;
        private readonly List<string> mRegisteredMethods = new List<string>();
        private UdpClient mUdpClient;

        public event OscPacketReceivedHandler PacketReceived;
        public event OscBundleReceivedHandler BundleReceived;
        public event OscMessageReceivedHandler MessageReceived;

        /// <summary>When set, only messages whose address was registered raise MessageReceived.</summary>
        public bool FilterRegisteredMethods { get; set; }

        public OscServer(TransportType transportType, IPAddress ipAddress, int port)
            : this(transportType, ipAddress, port, null, TransmissionType.Unicast) { }

        public OscServer(TransportType transportType, IPAddress ipAddress, int port, IPAddress multicastAddress, TransmissionType transmissionType)
        {
            if (transportType != TransportType.Udp)
                throw new NotSupportedException("Only UDP is supported");
            mIPAddress = ipAddress;
            mPort = port;
            mMulticastAddress = multicastAddress;
            mTransmissionType = transmissionType;
        }

        public void RegisterMethod(string method)
        {
            lock (mRegisteredMethods)
                if (!mRegisteredMethods.Contains(method))
                    mRegisteredMethods.Add(method);
        }

        public void UnRegisterMethod(string method)
        {
            lock (mRegisteredMethods)
                mRegisteredMethods.Remove(method);
        }

        public void ClearMethods()
        {
            lock (mRegisteredMethods)
                mRegisteredMethods.Clear();
        }

        public void Start()
        {
            UdpClient client;
            // Multicast listens on the port of every interface and joins the group; unicast binds to ipAddress.
            if (mTransmissionType == TransmissionType.Multicast)
            {
                client = new UdpClient();
                client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                client.Client.Bind(new IPEndPoint(IPAddress.Any, mPort));
                client.JoinMulticastGroup(mMulticastAddress);
            }
            else
                client = new UdpClient(new IPEndPoint(mIPAddress, mPort));
            mUdpClient = client;

            Thread thread = new Thread(() => Receive(client));
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            if (mUdpClient != null)
                mUdpClient.Close();
            mUdpClient = null;
        }

        private void Receive(UdpClient client)
        {
            while (true)
            {
                IPEndPoint source = new IPEndPoint(IPAddress.Any, 0);
                byte[] data;
                try
                {
                    data = client.Receive(ref source);
                }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }

                OscPacket packet;
                try
                {
                    int start = 0;
                    packet = OscPacket.FromByteArray(source, data, ref start, data.Length);
                }
                catch (Exception)
                {
                    continue; // not a valid OSC packet
                }

                PacketReceived?.Invoke(this, new OscPacketReceivedEventArgs());
                OnPacketReceived(packet);
            }
        }

        /// <summary>A bundle raises BundleReceived, then each packet in it is taken in turn.</summary>
        private void OnPacketReceived(OscPacket packet)
        {
            OscBundle bundle = packet as OscBundle;
            if (bundle != null)
            {
                BundleReceived?.Invoke(this, new OscBundleReceivedEventArgs());
                foreach (OscPacket p in bundle.Data)
                    OnPacketReceived(p);
                return;
            }
            OscMessage message = (OscMessage)packet;
            if (FilterRegisteredMethods)
                lock (mRegisteredMethods)
                    if (!mRegisteredMethods.Contains(message.Address))
                        return;
            MessageReceived?.Invoke(this, new OscMessageReceivedEventArgs(message));
        }
    }
}
