using System;
using System.Net;
using System.Threading;
using dorvoVel.Core;
using GUILink.Server;
using iSCommons.Connect;

namespace dorvoVel
{
    /// <summary>
    /// obteLor, the audio server's console program: starts the Controller, serves it to remote
    /// GUIs over GUILink (and the GUI's file service), takes iSConnect connections
    /// ("Branch=cmd/params" frames ending in ETX), serves the web player's (013) sessions at /control
    /// the same way and runs until Ctrl+C or "quit" on the console. Ports come from the settings
    /// GUILINK_PORT (default 4712), GUILINK_FILESERVICE_PORT (4713), ISCONNECT_PORT (4715) and
    /// ISCONNECT_HTTP_PORT (4530) in the environment.
    /// </summary>
    internal sealed class ObteLor : IDisposable
    {
        internal const int DefaultISConnectPort = 4715;
        internal const int DefaultISConnectHttpPort = 4530;

        internal GUILinkServer GUILinkServer { get; private set; }
        internal FileService FileService { get; private set; }
        internal iSConnectTCPServer ISConnect { get; private set; }
        internal iSConnectPollingDuplexServer ISConnectHttp { get; private set; }

        internal static int ISConnectPort
        {
            get
            {
                int port;
                return int.TryParse(Environment.GetEnvironmentVariable("ISCONNECT_PORT"), out port) ? port : DefaultISConnectPort;
            }
        }

        internal static int ISConnectHttpPort
        {
            get
            {
                int port;
                return int.TryParse(Environment.GetEnvironmentVariable("ISCONNECT_HTTP_PORT"), out port) ? port : DefaultISConnectHttpPort;
            }
        }

        internal static ObteLor Start()
        {
            var host = new ObteLor();
            Controller.Instance.Init();

            host.GUILinkServer = new GUILinkServer(Controller.Instance, Controller.Instance, Controller.Instance);
            host.GUILinkServer.Start();
            host.FileService = FileService.StartFromSettings(Controller.Instance.ProjectFilesPath);

            host.ISConnect = new iSConnectTCPServer(IPAddress.Any, ISConnectPort, iSConnectProtocolDelim.ETX);
            host.ISConnect.Start();
            Controller.Instance.AddListener(host.ISConnect);
            host.ISConnectHttp = new iSConnectPollingDuplexServer(ISConnectHttpPort);
            host.ISConnectHttp.Start();
            Controller.Instance.AddListener(host.ISConnectHttp);
            return host;
        }

        public void Dispose()
        {
            Controller.Instance.RemoveListener(ISConnectHttp);
            ISConnectHttp.Dispose();
            Controller.Instance.RemoveListener(ISConnect);
            ISConnect.Dispose();
            FileService.Dispose();
            GUILinkServer.Dispose();
            Controller.Instance.Dispose();
        }

        static int Main(string[] args)
        {
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };

            using (var host = Start())
            {
                Console.WriteLine("obteLor " + Controller.Instance.AudioServerVersion);
                Console.WriteLine("GUILink on port " + host.GUILinkServer.Port + ", file service on port " + host.FileService.Port + ", iSConnect on port " + host.ISConnect.Port + ", player service (/control) on port " + host.ISConnectHttp.Port);
                Console.WriteLine("Ctrl+C or \"quit\" stops the server.");
                new Thread(() =>
                {
                    string line;
                    while ((line = Console.ReadLine()) != null)
                    {
                        if (line.Trim() == "quit" || line.Trim() == "exit") { stop.Set(); return; }
                    }
                }) { IsBackground = true }.Start();
                stop.WaitOne();
            }
            return 0;
        }
    }
}
