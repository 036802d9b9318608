using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using alroNo.Model.PJLink.Commands;

namespace alroNo.Model.PJLink
{
    /// <summary>
    /// Speaks PJLink class 1 to one projector over TCP. Commands are queued from any thread and
    /// sent one at a time on a worker; each answer is reported through CommandResult. The link is
    /// opened for a batch of queued commands and closed when the queue is empty, since the
    /// projector drops an idle connection after 30 seconds.
    /// </summary>
    public class PJLinkConnection : IDisposable
    {
        private const int Timeout = 5000;

        private string ip;
        private ushort port;
        private string password;

        private object queueLock = new object();
        private Queue<Command> queue = new Queue<Command>();
        private bool busy;
        private bool disposed;

        private TcpClient client;
        private NetworkStream stream;
        /// <summary>
        /// The MD5 digest put in front of the first command after an authenticated connect.
        /// </summary>
        private string digest;

        public event EventHandler<CommandResultEventArgs> CommandResult;
        public event EventHandler ConnectionClosed;

        /// <summary>
        /// A null password connects without authentication.
        /// </summary>
        public PJLinkConnection(string ip, ushort port, string password)
        {
            this.ip = ip;
            this.port = port;
            this.password = password;
        }

        /// <summary>
        /// Queues the command and returns at once.
        /// </summary>
        public void SendCommand(Command cmd)
        {
            lock (queueLock)
            {
                if (disposed)
                    return;
                queue.Enqueue(cmd);
                if (!busy)
                {
                    busy = true;
                    ThreadPool.QueueUserWorkItem(processQueue);
                }
            }
        }

        private void processQueue(object state)
        {
            while (true)
            {
                Command cmd;
                lock (queueLock)
                {
                    if (queue.Count == 0 || disposed)
                    {
                        busy = false;
                        close();
                        return;
                    }
                    cmd = queue.Dequeue();
                }
                try
                {
                    if (client == null)
                        open();
                    string answer = transceive(digest + cmd.getCommandString());
                    digest = "";
                    bool ok = cmd.processAnswerString(answer);
                    // The projector closes the link after an authentication error.
                    if (cmd.CmdResponse == Command.ResponseType.AUTHENTICATION_ERROR)
                        close();
                    OnCommandResult(cmd, ok ? Command.Response.SUCCESS : Command.Response.FAILURE);
                }
                catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
                {
                    bool report;
                    lock (queueLock)
                    {
                        // The commands waiting for a lost link are dropped.
                        queue.Clear();
                        close();
                        report = !disposed;
                    }
                    if (report)
                        OnConnectionClosed();
                }
            }
        }

        /// <summary>
        /// Connects and reads the greeting: "PJLINK 0" without, "PJLINK 1 &lt;random&gt;" with
        /// authentication, where the digest is the MD5 of random and password in lower-case hex.
        /// </summary>
        private void open()
        {
            client = new TcpClient();
            client.ReceiveTimeout = Timeout;
            client.SendTimeout = Timeout;
            client.Connect(ip, port);
            stream = client.GetStream();
            string greeting = readLine();
            digest = "";
            if (greeting.StartsWith("PJLINK 1 ") && password != null)
            {
                using (MD5 md5 = MD5.Create())
                {
                    byte[] hash = md5.ComputeHash(Encoding.ASCII.GetBytes(greeting.Substring(9) + password));
                    digest = BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                }
            }
            else if (greeting != "PJLINK 0" && !greeting.StartsWith("PJLINK 1 "))
            {
                throw new IOException("No PJLink greeting: " + greeting);
            }
        }

        private string transceive(string request)
        {
            byte[] data = Encoding.ASCII.GetBytes(request + "\r");
            stream.Write(data, 0, data.Length);
            return readLine();
        }

        /// <summary>
        /// Reads up to the terminating CR.
        /// </summary>
        private string readLine()
        {
            StringBuilder sb = new StringBuilder();
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0)
                    throw new IOException("Connection closed by projector");
                if (b == '\r')
                    return sb.ToString();
                if (b != '\n')
                    sb.Append((char)b);
            }
        }

        private void close()
        {
            if (client != null)
            {
                client.Close();
                client = null;
                stream = null;
            }
        }

        private void OnCommandResult(Command command, Command.Response response)
        {
            EventHandler<CommandResultEventArgs> handler = CommandResult;
            if (handler != null)
            {
                handler(this, new CommandResultEventArgs(command, response));
            }
        }

        private void OnConnectionClosed()
        {
            EventHandler handler = ConnectionClosed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            lock (queueLock)
            {
                disposed = true;
                queue.Clear();
            }
        }
    }
}
