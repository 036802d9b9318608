/*
 * Wraps one accepted TCP connection together with its remote address text and a receive buffer
 * that the form's asynchronous reads fill. Closing goes through the explicit IDisposable.Dispose,
 * which closes the socket and suppresses the finalizer.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Net;

namespace iSTCPServer
{
    public class ClientProperties : IDisposable
    {
        /// <summary>
        /// Caps each read: a block larger than 1024 bytes arrives as several reads, each reported
        /// separately.
        /// </summary>
        private const int InitialReceiveBufferSize = 1024;

        /// <summary>
        /// TCP client object
        /// </summary>
        public TcpClient TcpClient { get; private set; }
        

        /// <summary>
        /// IP address as a string
        /// </summary>
        public string IP { get; private set; }


        /// <summary>
        /// Data received from the client
        /// </summary>
        public byte[] ReceiveBuffer { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public ClientProperties(TcpClient newTcpClient)
        {
            TcpClient = newTcpClient;
            IPEndPoint ep = (IPEndPoint)TcpClient.Client.RemoteEndPoint;
            // The address is captured once here, so IP can still be read after the socket is
            // closed, as the disconnect report does.
            IP = ep.Address.ToString();
            ReceiveBuffer = new byte[InitialReceiveBufferSize];
        }

        /// <summary>
        /// The finalizer and the explicit Dispose both end in Dispose(bool), which closes the
        /// TcpClient on either path.
        /// </summary>
        ~ClientProperties()
        {
            Dispose(false);
        }

        public void Close()
        {
            ((IDisposable)this).Dispose();
        }

        #region IDisposable Support
        void IDisposable.Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool fDisposing)
        {
            TcpClient.Close();
        }
        #endregion
    }
}
