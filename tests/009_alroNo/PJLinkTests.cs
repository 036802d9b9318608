using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using alroNo.Model.PJLink;
using alroNo.Model.PJLink.Commands;
using Xunit;

namespace alroNo.Tests
{
    /// <summary>
    /// A projector on 127.0.0.1 that greets with the given line and answers each CR-terminated
    /// request through the given function.
    /// </summary>
    internal sealed class FakeProjector : IDisposable
    {
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly List<string> Received = new List<string>();

        public FakeProjector(string greeting, Func<string, string> answer)
        {
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (TcpClient c = listener.AcceptTcpClient())
                        {
                            NetworkStream s = c.GetStream();
                            byte[] g = Encoding.ASCII.GetBytes(greeting + "\r");
                            s.Write(g, 0, g.Length);
                            StringBuilder sb = new StringBuilder();
                            int b;
                            while ((b = s.ReadByte()) >= 0)
                            {
                                if (b != '\r') { sb.Append((char)b); continue; }
                                string line = sb.ToString();
                                sb.Clear();
                                lock (Received) Received.Add(line);
                                string a = answer(line);
                                if (a == null) break;
                                byte[] r = Encoding.ASCII.GetBytes(a + "\r");
                                s.Write(r, 0, r.Length);
                            }
                        }
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public ushort Port { get { return (ushort)((IPEndPoint)listener.LocalEndpoint).Port; } }

        public void Dispose() { listener.Stop(); }
    }

    public class PJLinkTests
    {
        /// <summary>
        /// Sends the commands through a Device and waits for one result per command.
        /// </summary>
        private static List<Command> Run(FakeProjector p, string password, params Command[] cmds)
        {
            var results = new List<Command>();
            using (var all = new CountdownEvent(cmds.Length))
            using (var d = new Device("P1", "127.0.0.1", p.Port, password))
            {
                d.CommandResult += (s, e) => { Assert.Same(d, s); lock (results) results.Add(e.Command); all.Signal(); };
                foreach (Command c in cmds)
                    d.ExecuteCommand(c);
                Assert.True(all.Wait(10000), "no result from the projector");
            }
            return results;
        }

        [Fact]
        public void PowerOnAuthenticatesWithMd5OfRandomAndPassword()
        {
            // The example of the PJLink class 1 document.
            using (var p = new FakeProjector("PJLINK 1 498e4a67", l => l.EndsWith("%1POWR 1") ? "%1POWR=OK" : "%1POWR=ERR1"))
            {
                var cmd = (PowerCommand)Run(p, "JBMIAProjectorLink", new PowerCommand(PowerCommand.Power.ON)).Single();
                Assert.Equal("5d8409bc1c3fa39749434aa3a5c38682%1POWR 1", p.Received[0]);
                Assert.Equal(Command.ResponseType.OK, cmd.CmdResponse);
                Assert.Equal(PowerCommand.PowerStatus.ON, cmd.Status);
            }
        }

        [Fact]
        public void WrongPasswordGivesAuthenticationError()
        {
            using (var p = new FakeProjector("PJLINK 1 498e4a67", l => "PJLINK ERRA"))
            {
                var cmd = Run(p, "wrong", new PowerCommand(PowerCommand.Power.OFF)).Single();
                Assert.Equal(Command.ResponseType.AUTHENTICATION_ERROR, cmd.CmdResponse);
            }
        }

        [Fact]
        public void QueriesWithoutPasswordAreParsed()
        {
            var answers = new Dictionary<string, string>
            {
                { "%1POWR ?", "%1POWR=3" },
                { "%1ERST ?", "%1ERST=000120" },
                { "%1LAMP ?", "%1LAMP=1200 1 800 0" },
                { "%1INPT ?", "%1INPT=31" },
                { "%1AVMT ?", "%1AVMT=21" },
            };
            using (var p = new FakeProjector("PJLINK 0", l => answers[l]))
            {
                var r = Run(p, null, new PowerCommand(PowerCommand.Power.QUERY), new ErrorStatusCommand(),
                    new LampStatusCommand(), new InputCommand(), new MuteCommand(MuteCommand.Mute.QUERY));
                Assert.All(r, c => Assert.Equal(Command.ResponseType.OK, c.CmdResponse));
                Assert.Equal(PowerCommand.PowerStatus.WARMUP, r.OfType<PowerCommand>().Single().Status);
                var e = r.OfType<ErrorStatusCommand>().Single();
                Assert.Equal(ErrorStatusCommand.Status.OK, e.TempStatus);
                Assert.Equal(ErrorStatusCommand.Status.WARNING, e.CoverStatus);
                Assert.Equal(ErrorStatusCommand.Status.ERROR, e.FilterStatus);
                var lamp = r.OfType<LampStatusCommand>().Single();
                Assert.Equal(new[] { 1200, 800 }, lamp.HoursList);
                Assert.Equal("ON,OFF", string.Join(",", lamp.StatusList));
                var input = r.OfType<InputCommand>().Single();
                Assert.Equal(InputCommand.InputType.DIGITAL, input.Input);
                Assert.Equal(1, input.Port);
                Assert.Equal(MuteCommand.MuteStatus.AUDIO, r.OfType<MuteCommand>().Single().Status);
                // One connection serves the whole batch: no greeting is answered twice.
                Assert.Equal(5, p.Received.Count);
            }
        }

        [Fact]
        public void SetInputSendsTypeAndPortDigits()
        {
            using (var p = new FakeProjector("PJLINK 0", l => "%1INPT=OK"))
            {
                var cmd = (InputCommand)Run(p, null, new InputCommand(InputCommand.InputType.VIDEO, 3)).Single();
                Assert.Equal("%1INPT 23", p.Received.Single());
                Assert.Equal(Command.ResponseType.OK, cmd.CmdResponse);
            }
        }

        [Fact]
        public void ErrorAnswersAreClassified()
        {
            var errs = new Queue<string>(new[] { "ERR1", "ERR2", "ERR3", "ERR4" });
            using (var p = new FakeProjector("PJLINK 0", l => "%1POWR=" + errs.Dequeue()))
            {
                var r = Run(p, null, Enumerable.Range(0, 4).Select(i => (Command)new PowerCommand(PowerCommand.Power.QUERY)).ToArray());
                Assert.Equal("UNDEFINED_COMMAND,OUT_OF_PARAMETER,UNAVAILABLE_TIME,PROJECTOR_FAILURE", string.Join(",", r.Select(c => c.CmdResponse)));
                Assert.Equal(PowerCommand.PowerStatus.UNKNOWN, ((PowerCommand)r[3]).Status);
            }
        }

        [Fact]
        public void LostConnectionRaisesConnectionClosedAndNextCommandReconnects()
        {
            int calls = 0;
            // The first connection is dropped without an answer, the second one answers.
            using (var p = new FakeProjector("PJLINK 0", l => Interlocked.Increment(ref calls) == 1 ? null : "%1POWR=0"))
            using (var closed = new ManualResetEventSlim())
            using (var answered = new ManualResetEventSlim())
            using (var d = new Device("P1", "127.0.0.1", p.Port))
            {
                Command result = null;
                d.ConnectionClosed += (s, e) => closed.Set();
                d.CommandResult += (s, e) => { result = e.Command; answered.Set(); };
                d.ExecuteCommand(new PowerCommand(PowerCommand.Power.QUERY));
                Assert.True(closed.Wait(10000));
                Assert.False(answered.IsSet);
                d.ExecuteCommand(new PowerCommand(PowerCommand.Power.QUERY));
                Assert.True(answered.Wait(10000));
                Assert.Equal(PowerCommand.PowerStatus.OFF, ((PowerCommand)result).Status);
            }
        }
    }
}
