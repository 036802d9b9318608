using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace Tests
{
    internal static class TestProfile
    {
        /// <summary>Before any test runs: the parts' saved user settings go to a temporary folder
        /// (Mono keeps them under XDG_DATA_HOME), so no run reads what an earlier one saved.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void UseTemporarySettings()
        {
            string dir = Path.Combine(Path.GetTempPath(), "Tests-settings-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
            EventHandler delete = (s, e) => { try { Directory.Delete(dir, true); } catch (IOException) { } };
            AppDomain.CurrentDomain.DomainUnload += delete;
            AppDomain.CurrentDomain.ProcessExit += delete;
        }
    }

    /// <summary>A master on 127.0.0.1 that speaks the ML replacement's line protocol, confirms
    /// registration, connect, disconnect and renaming, and records every line it receives. Creating it
    /// points ML_MASTER at it.</summary>
    public sealed class FakeMaster : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Dictionary<string, StreamWriter> links = new Dictionary<string, StreamWriter>();
        private readonly List<string> lines = new List<string>();

        public FakeMaster()
        {
            listener.Start();
            Environment.SetEnvironmentVariable("ML_MASTER", "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            new Thread(Accept) { IsBackground = true }.Start();
        }

        /// <summary>Lines received, each as "linkName: line".</summary>
        public string[] Lines { get { lock (lines) return lines.ToArray(); } }

        public void SendCommand(string link, string commandLine)
        {
            WaitFor(l => l.StartsWith(link + ": connect"));
            lock (links) links[link].WriteLine("cmd\t" + commandLine);
        }

        public string WaitFor(Func<string, bool> match, int timeoutMs = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (DateTime.Now < end)
            {
                string found = Lines.FirstOrDefault(match);
                if (found != null)
                    return found;
                Thread.Sleep(20);
            }
            throw new TimeoutException("master did not receive the expected line; got:\n" + string.Join("\n", Lines));
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
        }

        private void Serve(TcpClient client)
        {
            StreamWriter writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
            StreamReader reader = new StreamReader(client.GetStream(), new UTF8Encoding(false));
            string name = "";
            try
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    string[] f = line.Split('\t');
                    if (f[0] == "register")
                    {
                        name = f[1];
                        lock (links) links[name] = writer;
                    }
                    lock (lines) lines.Add(name + ": " + line);
                    if (f[0] == "attach") writer.WriteLine("registered");
                    if (f[0] == "connect") writer.WriteLine("connected\tFakeMaster");
                    if (f[0] == "disconnect") writer.WriteLine("disconnected\tby device");
                    if (f[0] == "name") writer.WriteLine("name\t" + f[1]);
                }
            }
            catch (IOException) { }
        }

        public void Dispose()
        {
            listener.Stop();
        }

        /// <summary>A port that is free now, for servers that need one given. It lies below the
        /// range the system hands to sockets on port 0, so none of those takes it before the server.</summary>
        public static int FreePort()
        {
            for (int port = new Random().Next(20000, 32000); ; port++)
            {
                TcpListener l = new TcpListener(IPAddress.Any, port);
                try { l.Start(); l.Stop(); return port; }
                catch (SocketException) { }
            }
        }
    }
}
