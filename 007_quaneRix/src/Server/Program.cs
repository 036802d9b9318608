/*
 * Sends a fixed OSC bundle once per second until a key is pressed. Main builds a two-message
 * bundle and gives the first message an empty byte-array argument. It then starts a worker thread
 * that sends the shared bundle in a loop. The volatile flag is the only stop signal: Main clears
 * it after the key press and joins the worker.
 */
using System;
using System.Linq;
using System.Threading;
using System.IO;
using Bespoke.Common.Osc;
using System.Net;
using System.Net.Sockets;

namespace Server
{
    class Program
    {
        static readonly TransportType TransportType = TransportType.Udp;

        /// <summary>
        /// Reads the group address from app settings, falling back to the built-in address when the
        /// key is absent.
        /// </summary>
        static readonly IPAddress MulticastAddress = IPAddress.Parse(System.Configuration.ConfigurationManager.AppSettings["MulticastAddress"] ?? "224.25.26.27");
        static readonly int Port = 5103;
        static readonly IPEndPoint Destination = new IPEndPoint(MulticastAddress, Port);

        static readonly string AliveMethod = "/osctest/alive";

        static volatile bool sSendMessages;
        static OscBundle sBundle;
        static OscMessage sMessage;

        static OscClient sOscClient;


        static void Main(string[] args)
        {
            sSendMessages = true;
            if (TransportType == TransportType.Tcp)
            {
                sOscClient = new OscClient(Destination.Address, Destination.Port);
                sOscClient.Connect();
            }

            IPEndPoint destination = new IPEndPoint(IPAddress.Loopback, Port);


            sMessage = new OscMessage(destination, AliveMethod, sOscClient);
            sBundle = new OscBundle(destination, sOscClient);

            sBundle.Append(sMessage);

            OscMessage message2 = new OscMessage(destination, "/another/test/message", sOscClient);
            sBundle.Append(message2);

            MemoryStream stream = new MemoryStream();

            sMessage.Append(stream.ToArray());

            Thread t = new Thread(RunWorker);
            t.Start();

            System.Console.WriteLine("OSC Transmitter: " + TransportType);
            System.Console.WriteLine("Press any key to exit.");
            System.Console.ReadKey();

            // The worker sees the cleared flag only after its current one-second sleep, so Join
            // can wait about a second.
            sSendMessages = false;
            t.Join();

            if (TransportType == TransportType.Tcp) sOscClient.Close();
        }

        static void RunWorker()
        {
            try
            {
                while (sSendMessages)
                {
                    switch (TransportType)
                    {
                        case TransportType.Udp:
                            // Sends to the multicast endpoint, not the loopback one the bundle was
                            // built with.
                            sBundle.Send(Destination);
                            break;

                        case TransportType.Tcp:
                            sBundle.Send();
                            break;
                    }

                    Thread.Sleep(1000);
                }
            }
            catch (Exception err)
            {
                // A send failure ends the loop and the thread, so Join returns at once.
                System.Console.WriteLine(err.Message);
            }
        }
    }
}
