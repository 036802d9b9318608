// Part of the replacement of the outside connection library (see Connect.cs): IiSConnectData carried over the plug-in's polling duplex HTTP wire (the player's service at /control):
// every request is a POST carrying the session id in "X-Polling-Duplex-Session". A POST with a SOAP
// 1.2 Send2Service message (Data base64, DataSize) arrives as DataReceived with the session id as ID;
// a POST with "X-Polling-Duplex: poll" is answered with the session's next queued Send2Client message,
// or with an empty body when there is none. Each message is one frame: ProtocolDelim RAW, ETX "".
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace iSCommons.Connect
{
    /// <summary>HTTP server carrying IiSConnectData for polling duplex clients: every session is a channel.</summary>
    public sealed class iSConnectPollingDuplexServer : IiSConnectData, IDisposable
    {
        const string Ns = "http://tempuri.org/";
        const string Send2Client = "<s:Envelope xmlns:s=\"http://www.w3.org/2003/05/soap-envelope\" xmlns:a=\"http://www.w3.org/2005/08/addressing\">"
            + "<s:Header><a:Action s:mustUnderstand=\"1\">http://tempuri.org/IiSConnectDataServiceContract/Send2Client</a:Action></s:Header>"
            + "<s:Body><Send2Client xmlns=\"http://tempuri.org/\"><Data>{0}</Data><DataSize>{1}</DataSize></Send2Client></s:Body></s:Envelope>";
        /// <summary>A session that has not polled for this long is gone and gets nothing more.</summary>
        static readonly TimeSpan SessionTimeout = TimeSpan.FromMinutes(1);

        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, Session> sessions = new Dictionary<string, Session>();

        sealed class Session
        {
            public readonly Queue<string> Messages = new Queue<string>();
            public DateTime Seen;
        }

        /// <summary>Serves http://+:port/control (on Windows the prefix needs a URL reservation or an administrator).</summary>
        public iSConnectPollingDuplexServer(int port)
        {
            Port = port;
            listener.Prefixes.Add("http://+:" + port + "/");
            Encoding = Encoding.UTF8;
            ProtocolDelim = iSConnectProtocolDelim.RAW;
            ETX = "";
        }

        public event EventHandler<iSConnectDataEventArgs> DataReceived;
        public Encoding Encoding { get; private set; }
        public iSConnectProtocolDelim ProtocolDelim { get; private set; }
        public string ETX { get; private set; }
        public int Port { get; private set; }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true, Name = "iSConnect polling duplex" }.Start();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (HttpListenerException) { return; }
                catch (ObjectDisposedException) { return; }
                catch (InvalidOperationException) { return; }
                try { Answer(ctx); }
                catch (Exception ex) { System.Diagnostics.Trace.WriteLine("iSConnect polling duplex: " + ex.Message); ctx.Response.Abort(); }
            }
        }

        void Answer(HttpListenerContext ctx)
        {
            string id = ctx.Request.Headers["X-Polling-Duplex-Session"];
            string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
            bool poll = ctx.Request.Headers["X-Polling-Duplex"] == "poll";
            string answer = null;
            if (ctx.Request.Url.AbsolutePath != "/control" || id == null)
                ctx.Response.StatusCode = 404;
            else
            {
                lock (sessions)
                {
                    Session session;
                    if (!sessions.TryGetValue(id, out session)) sessions[id] = session = new Session();
                    session.Seen = DateTime.UtcNow;
                    if (poll && session.Messages.Count > 0) answer = session.Messages.Dequeue();
                }
                if (!poll)
                {
                    var doc = new XmlDocument();
                    doc.LoadXml(body);
                    byte[] data = Convert.FromBase64String(doc.GetElementsByTagName("Data", Ns)[0].InnerText);
                    int size = int.Parse(doc.GetElementsByTagName("DataSize", Ns)[0].InnerText);
                    DataReceived?.Invoke(this, new iSConnectDataEventArgs(data, size, id));
                }
            }
            byte[] bytes = answer == null ? new byte[0] : Encoding.UTF8.GetBytes(answer);
            if (answer != null) ctx.Response.ContentType = "application/soap+xml; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        public void SendData(string Data)
        {
            string[] all;
            lock (sessions)
            {
                foreach (var id in new List<string>(sessions.Keys))
                    if (DateTime.UtcNow - sessions[id].Seen > SessionTimeout) sessions.Remove(id);
                all = new List<string>(sessions.Keys).ToArray();
            }
            foreach (var id in all) SendData(id, Data);
        }

        public void SendData(object Channel, string Data)
        {
            byte[] bytes = Encoding.GetBytes(Data);
            lock (sessions)
            {
                Session session;
                if (Channel is string && sessions.TryGetValue((string)Channel, out session))
                    session.Messages.Enqueue(string.Format(Send2Client, Convert.ToBase64String(bytes), bytes.Length));
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
