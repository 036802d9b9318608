/*
 * Sends a current-position value as an ASCII text datagram over UDP to one fixed multicast group
 * and port. The constructor creates the client and the endpoint, UdpSendCurrentPos formats and
 * sends the value, and Close or Dispose closes the socket. The finalizer calls Dispose(false),
 * which closes nothing.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Text;
using System.Timers;
using System.Globalization;


namespace dorvoVel.Core
{
    class NetTCSender : IDisposable
    {
        IPEndPoint multicastEndPoint;
        UdpClient udpSender;

        public NetTCSender(IPAddress udpSyncMulticastGroup, int udpSyncMulticastPort)
        {
            udpSender = new UdpClient();
            udpSender.EnableBroadcast = true;
            multicastEndPoint = new IPEndPoint(udpSyncMulticastGroup, udpSyncMulticastPort);            
        }

        void UdpSend(string sData)
        {
            byte[] uData = Encoding.ASCII.GetBytes(sData);
            udpSender.Send(uData, uData.Length, multicastEndPoint);
        }

        public void UdpSendCurrentPos(double cpos)
        {
            // Uses two decimals and a period separator whatever the culture, so 3.14159 is sent as
            // "CPos 3.14".
            UdpSend("CPos "+cpos.ToString("F2", CultureInfo.InvariantCulture));
        }

        public void Close()
        {
            ((IDisposable)this).Dispose();
        }

        void IDisposable.Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~NetTCSender()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool fDisposing)
        {
            if (fDisposing)
            {
                udpSender.Close();
            }
        }
    }
}
