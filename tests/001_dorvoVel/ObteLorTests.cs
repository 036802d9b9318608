using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using dorvoVel;
using dorvoVel.Core;
using GUILink.Client;
using Tests;
using Xunit;
using static dorvoVel.Tests.ObteLorFixture;

namespace dorvoVel.Tests
{
    /// <summary>The audio server started once through its console program's start, with its
    /// config folder in a temporary profile, ports chosen free and the master on 127.0.0.1.</summary>
    public sealed class ObteLorFixture : IDisposable
    {
        static readonly string[] Settings = { "XDG_CONFIG_HOME", "GUILINK_PORT", "ISCONNECT_PORT", "ISCONNECT_HTTP_PORT", "GUILINK_FILESERVICE_PORT", "GUILINK_FILESERVICE_ROOT" };
        readonly Dictionary<string, string> saved = Settings.ToDictionary(s => s, Environment.GetEnvironmentVariable);
        public readonly string Profile = Path.Combine(Path.GetTempPath(), "obteLor-test-" + Guid.NewGuid().ToString("N"));
        public readonly FakeMaster Master;
        internal readonly ObteLor Host;

        public ObteLorFixture()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Profile);
            Environment.SetEnvironmentVariable("GUILINK_PORT", "0");
            Environment.SetEnvironmentVariable("ISCONNECT_PORT", "0");
            Environment.SetEnvironmentVariable("ISCONNECT_HTTP_PORT", FakeMaster.FreePort().ToString());
            Environment.SetEnvironmentVariable("GUILINK_FILESERVICE_PORT", "0");
            Environment.SetEnvironmentVariable("GUILINK_FILESERVICE_ROOT", Path.Combine(Profile, "files"));
            // The recorder's folder, otherwise in the user's profile.
            dorvoVel.Properties.Settings.Default["AudioRecordingPath"] = Path.Combine(Profile, "rec");
            Master = new FakeMaster();
            Host = ObteLor.Start();
        }

        internal static bool Run(params string[] command) { return Controller.Instance.Execute(command.ToList()); }

        internal static void Create(string type, string name, string freeParam, int ins, int outs)
        {
            Assert.True(Run("Controller", "CreateUnit", type, name, freeParam, "", ins.ToString(), outs.ToString()));
        }

        public void Dispose()
        {
            Host.Dispose();
            Master.Dispose();
            foreach (var s in saved) Environment.SetEnvironmentVariable(s.Key, s.Value);
            try { Directory.Delete(Profile, true); } catch (IOException) { }
        }
    }

    public class ObteLorTests : IClassFixture<ObteLorFixture>
    {
        readonly ObteLorFixture fx;

        public ObteLorTests(ObteLorFixture fx) { this.fx = fx; }

        [Fact]
        public void Start_RegistersTheControlLinkWithTheUnlicensedChannels()
        {
            // No licence library: all 4 channels of the stand-in card (2 in, 2 out) are unlicensed.
            string line = fx.Master.WaitFor(l => l.StartsWith("ControlChannel: register"));
            Assert.Equal("ControlChannel: register\tControlChannel\tiSAud\t" + (4 << 8 | 32), line);
        }

        [Fact]
        public void GUILink_CreatedAndConnectedUnitAnswersItsCommands()
        {
            var events = new BlockingCollection<string>();
            Environment.SetEnvironmentVariable("GUILINK_PORT", fx.Host.GUILinkServer.Port.ToString());
            using (var client = new GUILinkClient("127.0.0.1"))
            {
                client.CoreEvent += (s, e) => events.Add(string.Join("/", e.RecommitEventParams));
                client.Connect();
                Assert.True(client.Execute(new List<string> { "Controller", "CreateUnit", "Player", "GL_P", "", "", "0", "1" }));
                Assert.True(client.Execute(new List<string> { "Controller", "CreateUnit", "LowPassFilter", "GL_LP", "", "", "1", "1" }));
                Assert.True(client.Execute(new List<string> { "Controller", "ConnectPins", "GL_P.Out1", "GL_LP.In1" }));
                Assert.True(client.Execute(new List<string> { "GL_LP", "SetCutOff", "1234" }));

                string e1;
                while (events.TryTake(out e1, 10000) && e1 != "GL_LP/RespSetCutOff/1234") { }
                Assert.Equal("GL_LP/RespSetCutOff/1234", e1);
            }
        }

        static string UnitsAndConnections(string file)
        {
            var doc = new XmlDocument();
            using (var z = new GZipStream(File.OpenRead(file), CompressionMode.Decompress)) doc.Load(z);
            return doc.DocumentElement["Units"].OuterXml + doc.DocumentElement["Connections"].OuterXml;
        }

        [Fact]
        public void Project_LoadsIntoTheUnitGraphAndSavesBackTheSame()
        {
            Assert.True(Run("Controller", "ProjectNew", "RoundTrip"));
            Create("AllPassFilter", "RT_AP", "", 1, 1);
            Create("DynPanning2", "RT_DP", "", 2, 2);
            Create("Mixer", "RT_MX", "", 2, 1);
            Assert.True(Run("Controller", "ConnectPins", "RT_AP.Out1", "RT_MX.In1"));
            Assert.True(Run("RT_AP", "SetCutOff", "321"));
            Assert.True(Run("Controller", "ProjectSave", "RoundTrip"));
            string file = Path.Combine(fx.Profile, "obraFen", "obteLor", "RoundTrip.asz");
            string saved = UnitsAndConnections(file);

            Assert.True(Run("Controller", "ProjectNew", "Empty"));
            Assert.True(Run("Controller", "ProjectLoad", "RoundTrip"));
            Assert.True(Run("Controller", "ProjectSave", "RoundTrip"));

            Assert.Equal(saved, UnitsAndConnections(file));
            Assert.Contains("Type=\"AllPassFilter\"", saved);
            Assert.Contains("Type=\"DynPanning2\"", saved);
            Assert.Contains("RT_AP.Out1", saved);
        }

        [Fact]
        public void ML_CommandReachesTheUnit_AndAnErrorAnswersNack()
        {
            Create("LowPassFilter", "ML_LP", "", 1, 1);
            fx.Master.SendCommand("ML_LP", "SetCutOff/500");
            fx.Master.SendCommand("ML_LP", "GetCutOff");
            fx.Master.WaitFor(l => l == "ML_LP: event\tGetCutOff/500.0000");
            fx.Master.SendCommand("ML_LP", "SetCutOff/-5");
            fx.Master.WaitFor(l => l.StartsWith("ML_LP: event\tNack/"));
        }

        [Fact]
        public void ISConnect_BranchMessageReachesItsUnit_AndAnUnknownUnitAnswersNack()
        {
            Create("LowPassFilter", "IC_LP", "", 1, 1);
            using (var tcp = new TcpClient("127.0.0.1", fx.Host.ISConnect.Port))
            {
                var stream = tcp.GetStream();
                byte[] pdu = Encoding.UTF8.GetBytes("IC_LP=SetCutOff/777\u0003IC_LP=GetCutOff\u0003NoSuchUnit=GetCutOff\u0003");
                stream.Write(pdu, 0, pdu.Length);
                stream.ReadTimeout = 10000;
                var got = new StringBuilder();
                var buffer = new byte[4096];
                while (!got.ToString().Contains("Nack/"))
                    got.Append(Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length)));
                Assert.Equal("IC_LP=GetCutOff/777.0000\u0003Nack/\"Unknown unit\"\u0003", got.ToString());
            }
        }

        [Fact]
        public void FileService_ProjectsAreTheServersProjects_AndAnUploadedOneLoads()
        {
            Assert.True(Run("Controller", "ProjectNew", "FS_Saved"));
            Create("LowPassFilter", "FS_LP", "", 1, 1);
            Assert.True(Run("Controller", "ProjectSave", "FS_Saved"));
            string local = Path.Combine(fx.Profile, "FS_Uploaded.asz");
            File.Copy(Path.Combine(fx.Profile, "obraFen", "obteLor", "FS_Saved.asz"), local);
            Environment.SetEnvironmentVariable("GUILINK_FILESERVICE_PORT", fx.Host.FileService.Port.ToString());
            var uploaded = new BlockingCollection<string>();
            // As 004's "Project Files" filter sets it.
            using (var fm = new iSContentControl.FileManager("127.0.0.1") { SupportedFiles = "*.asz", DirectoryID = FileServiceDirectoryID.Projects })
            {
                Assert.Contains("FS_Saved.asz", fm.GetRemoteData("*").Select(f => f.Name));
                fm.ContentManagementClient.UploadCompleted += (s, e) => uploaded.Add(e.FileNames[0]);
                fm.ContentManagementClient.Upload(local, null);
                Assert.True(uploaded.TryTake(out _, 10000), "no upload");
            }
            Assert.True(Run("Controller", "ProjectNew", "FS_Empty"));
            Assert.True(Run("Controller", "ProjectLoad", "FS_Uploaded"));
            Assert.True(Run("FS_LP", "SetCutOff", "400"));
        }

        [Fact]
        public void UnitRegistersItsCommandsAndEventsWithTheHelpTextsOfTheTables()
        {
            Create("Splitter", "HELP_SP", "", 1, 2);
            fx.Master.WaitFor(l => l == "HELP_SP: command\t\tSetMute\t[INTEGER]\tmutet den Ausgang, toggelt parameterlos");
            fx.Master.WaitFor(l => l == "HELP_SP: event\t\tNack\t[STRING]\tsignalisiert einen Fehler");
        }
    }

    /// <summary>A server of its own, as fresh as a new install: the Settings dialog's change.</summary>
    public class SettingsTests : IClassFixture<ObteLorFixture>
    {
        public SettingsTests(ObteLorFixture fx) { }

        static string[] AudioProperty(BlockingCollection<string> events)
        {
            Run("Controller", "GetAudioProperty");
            string e;
            while (events.TryTake(out e, 10000)) if (e.StartsWith("GUI|GetAudioPropertyResp|")) return e.Split('|');
            throw new TimeoutException("no GetAudioPropertyResp");
        }

        [Fact]
        public void SettingsDialog_OnAFreshServer_ChangesTheSampleRate()
        {
            var events = new BlockingCollection<string>();
            EventHandler<GUILink.Events.GUIEventArgs> onGui = (s, e) => events.Add(string.Join("|", e.RecommitEventParams));
            Controller.Instance.CoreEvent += onGui;
            try
            {
                string[] p = AudioProperty(events);
                // The dialog checks the bitrate radio named after field 3; with none checked it sends 6 fields.
                Assert.Contains(p[3], new[] { "64", "128", "256", "512", "1024", "2048" });
                Run("Controller", "SetAudioProperty", "44100", p[3], p[4], p[5], p[6]);
                Assert.Equal("44100", AudioProperty(events)[2]);
            }
            finally { Controller.Instance.CoreEvent -= onGui; }
        }
    }
}
