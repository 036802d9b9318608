// Stand-in for the master controller, a server that commands other machines and is not rebuilt.
// It speaks the line protocol of the ML_Connection.Net replacement (see stubs/ML_Connection/MasterLink.cs):
// listens on the port of ML_MASTER (host:port, default 4711), prints every line a link sends
// (registration, events, Nack), confirms registration, connect, disconnect and renaming, and sends each
// line typed on standard input as "LinkName Command/p1/p2" to the link of that name as a command.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MLMaster
{
    internal static class Program
    {
        private static readonly Dictionary<string, StreamWriter> links = new Dictionary<string, StreamWriter>();

        private static void Main(string[] args)
        {
            string address = Environment.GetEnvironmentVariable("ML_MASTER");
            int port = string.IsNullOrEmpty(address) ? 4711 : int.Parse(address.Substring(address.LastIndexOf(':') + 1));
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("MLMaster listening on " + listener.LocalEndpoint);
            new Thread(() => { while (true) Serve(listener.AcceptTcpClient()); }) { IsBackground = true }.Start();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                int space = line.IndexOf(' ');
                StreamWriter link;
                lock (links)
                    link = space > 0 && links.TryGetValue(line.Substring(0, space), out link) ? link : null;
                if (link == null)
                    Console.WriteLine("no link named in: " + line);
                else
                    Write(link, "cmd\t" + line.Substring(space + 1));
            }
        }

        private static void Serve(TcpClient client)
        {
            new Thread(() =>
            {
                StreamWriter writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                StreamReader reader = new StreamReader(client.GetStream(), new UTF8Encoding(false));
                string name = "?";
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
                        Console.WriteLine(name + ": " + line);
                        switch (f[0])
                        {
                            case "attach":
                                Write(writer, "registered");
                                break;
                            case "connect":
                                Write(writer, "connected\tMLMaster");
                                break;
                            case "disconnect":
                                Write(writer, "disconnected\tdisconnected by device");
                                break;
                            case "name":
                                lock (links) { links.Remove(name); links[f[1]] = writer; }
                                Write(writer, "name\t" + f[1]);
                                name = f[1];
                                break;
                        }
                    }
                }
                catch (IOException) { }
                lock (links)
                    if (links.TryGetValue(name, out StreamWriter w) && w == writer)
                        links.Remove(name);
                Console.WriteLine(name + ": closed");
                client.Close();
            }) { IsBackground = true }.Start();
        }

        private static void Write(StreamWriter writer, string line)
        {
            lock (writer)
                writer.WriteLine(line);
        }
    }
}
