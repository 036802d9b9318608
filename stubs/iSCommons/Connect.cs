// Replacement of the outside connection library (not in the repository; namespace as 001 imports it): the data connection
// contract IiSConnectData, carried here over TCP by iSConnectTCPServer (and over polling duplex HTTP by
// iSConnectPollingDuplexServer, PollingDuplex.cs). Each accepted TCP client is
// one channel; received bytes arrive as DataReceived with the client as ID. Text is UTF-8 by
// default; with ProtocolDelim ETX the reader cuts frames at ETX (default "\u0003").
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace iSCommons.Connect
{
    public enum iSConnectProtocolDelim { RAW, ETX }

    public class iSConnectDataEventArgs : EventArgs
    {
        public iSConnectDataEventArgs(byte[] Data, int DataSize, object ID) { this.Data = Data; this.DataSize = DataSize; this.ID = ID; }
        public byte[] Data { get; private set; }
        public int DataSize { get; private set; }
        /// <summary>The channel the data came from; pass it to SendData(channel, ...) to answer.</summary>
        public object ID { get; private set; }
    }

    public interface IiSConnectData
    {
        event EventHandler<iSConnectDataEventArgs> DataReceived;
        Encoding Encoding { get; }
        iSConnectProtocolDelim ProtocolDelim { get; }
        string ETX { get; }
        /// <summary>Sends to every connected channel.</summary>
        void SendData(string Data);
        /// <summary>Sends to one channel.</summary>
        void SendData(object Channel, string Data);
    }

    /// <summary>TCP server carrying IiSConnectData: listens on a port, every client is a channel.</summary>
    public sealed class iSConnectTCPServer : IiSConnectData, IDisposable
    {
        readonly TcpListener listener;
        readonly List<TcpClient> clients = new List<TcpClient>();

        public iSConnectTCPServer(IPAddress address, int port, iSConnectProtocolDelim delim)
        {
            listener = new TcpListener(address, port);
            ProtocolDelim = delim;
            Encoding = Encoding.UTF8;
            ETX = "\u0003";
        }

        public event EventHandler<iSConnectDataEventArgs> DataReceived;
        public Encoding Encoding { get; private set; }
        public iSConnectProtocolDelim ProtocolDelim { get; private set; }
        public string ETX { get; private set; }
        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public void Start()
        {
            listener.Start();
            new Thread(Accept) { IsBackground = true, Name = "iSConnect accept" }.Start();
        }

        void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                lock (clients) clients.Add(client);
                new Thread(() => Read(client)) { IsBackground = true, Name = "iSConnect client" }.Start();
            }
        }

        void Read(TcpClient client)
        {
            byte[] buffer = new byte[8192];
            try
            {
                var stream = client.GetStream();
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    byte[] data = new byte[n];
                    Array.Copy(buffer, data, n);
                    try { DataReceived?.Invoke(this, new iSConnectDataEventArgs(data, n, client)); }
                    catch (Exception ex) { System.Diagnostics.Trace.WriteLine("iSConnect: " + ex.Message); }
                }
            }
            catch (System.IO.IOException) { }
            catch (ObjectDisposedException) { }
            finally
            {
                lock (clients) clients.Remove(client);
                client.Close();
            }
        }

        public void SendData(string Data)
        {
            TcpClient[] all;
            lock (clients) all = clients.ToArray();
            foreach (var c in all) SendData(c, Data);
        }

        public void SendData(object Channel, string Data)
        {
            var client = Channel as TcpClient;
            if (client == null) return;
            byte[] bytes = Encoding.GetBytes(Data);
            try { lock (client) client.GetStream().Write(bytes, 0, bytes.Length); }
            catch (System.IO.IOException) { }
            catch (InvalidOperationException) { }
        }

        public void Dispose()
        {
            listener.Stop();
            TcpClient[] all;
            lock (clients) { all = clients.ToArray(); clients.Clear(); }
            foreach (var c in all) c.Close();
        }
    }
}
