using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using dorvoVel.Core;
using GUILink.Events;
using iSObjects.Net;
using Xunit;
using static dorvoVel.Tests.ObteLorFixture;

namespace dorvoVel.Tests
{
    /// <summary>Commands of the player, recorder, streaming, VST, iPod and sound-card units, sent
    /// as the master (ML) or the GUI (Execute) send them to the one started server.</summary>
    public class UnitCommands_Players : IClassFixture<ObteLorFixture>, IDisposable
    {
        readonly ObteLorFixture fx;
        readonly List<List<string>> gui = new List<List<string>>();
        readonly string dir = Path.Combine(Path.GetTempPath(), "obteLor-units-" + Guid.NewGuid().ToString("N"));

        public UnitCommands_Players(ObteLorFixture fx)
        {
            this.fx = fx;
            Directory.CreateDirectory(dir);
            Controller.Instance.CoreEvent += OnGui;
        }

        public void Dispose()
        {
            Controller.Instance.CoreEvent -= OnGui;
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }

        void OnGui(object sender, GUIEventArgs e) { lock (gui) gui.Add(e.RecommitEventParams); }

        List<string> WaitGui(string unit, string what, int count = 0)
        {
            for (int i = 0; i < 500; i++, Thread.Sleep(20))
                lock (gui)
                {
                    var found = gui.LastOrDefault(g => g.Count > 1 && g[0] == unit && g[1] == what && (count == 0 || g.Count == count));
                    if (found != null) return found;
                }
            throw new TimeoutException(unit + "/" + what);
        }

        void Ml(string unit, string line) { fx.Master.SendCommand(unit, line); }
        void Expect(string unit, string evt) { fx.Master.WaitFor(l => l == unit + ": event\t" + evt); }

        /// <summary>A mono 16-bit WAV file of the given length, written by hand.</summary>
        string Wav(string name, double seconds, string folder = null)
        {
            string file = Path.Combine(folder ?? dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            int rate = 48000, data = (int)(seconds * rate) * 2;
            using (var w = new BinaryWriter(File.Create(file)))
            {
                w.Write(Encoding.ASCII.GetBytes("RIFF")); w.Write(36 + data); w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
                w.Write(Encoding.ASCII.GetBytes("data")); w.Write(data); w.Write(new byte[data]);
            }
            return file;
        }

        [Fact]
        public void Player_PlaylistVolumeAndState_AndAMissingFileAnswersNack()
        {
            Create("Player", "PL", "", 0, 2);
            Ml("PL", "GetFileLength/" + Path.Combine(dir, "track01.cda").QSlash());   // a CD track before any list
            Expect("PL", "FileLength/'00:00:00:00'");
            Ml("PL", "AddToPlaylist/" + Wav("a.wav", 2).QSlash());
            Ml("PL", "AddToPlaylist/" + Wav("b.wav", 1).QSlash());
            Ml("PL", "GetPlaylistLength");
            Expect("PL", "PlaylistLength/'00:00:03:00'");

            Ml("PL", "SetVolumedB/-6");
            Ml("PL", "GetVolume");
            Expect("PL", "Volume/0.5012");
            Ml("PL", "GetVolumedB");
            Expect("PL", "VolumedB/-6.0000");

            Ml("PL", "Play/2");
            Ml("PL", "GetCurrentListIndex");
            Expect("PL", "CurrentListIndex/2");
            Ml("PL", "SetMute/TRUE");
            Ml("PL", "SetVolumedB/-3");
            Ml("PL", "GetVolumedB");
            Expect("PL", "VolumedB/-3.0000");
            Assert.Equal(0f, UnitCommandsMixingTests.Vol(UnitCommandsMixingTests.Field<int>("PL", "_sourceStream")));   // still muted
            Ml("PL", "RemoveFromPlaylist/1");                   // an earlier entry: the playing track moves up
            Ml("PL", "GetCurrentListIndex");
            Expect("PL", "CurrentListIndex/1");

            Ml("PL", "AddToPlaylist/" + Path.Combine(dir, "none.wav").QSlash());
            fx.Master.WaitFor(l => l.StartsWith("PL: event\tNack/") && l.Contains("none.wav"));
            Ml("PL", "InsertIntoPlaylist/" + Path.Combine(dir, "gone.wav").QSlash() + "/1");
            fx.Master.WaitFor(l => l.StartsWith("PL: event\tNack/") && l.Contains("vorhanden"));
        }

        [Fact]
        public void MultiChPlayer_LoadsAFileAndReportsItsLength()
        {
            Create("MultiChPlayer", "MCP", "", 0, 2);
            Ml("MCP", "LoadFile/" + Wav("multi.wav", 4).QSlash());
            Ml("MCP", "GetLength");
            Expect("MCP", "Length/'00:00:04:00'");
            Ml("MCP", "SetVolumedB/-6");
            Ml("MCP", "GetVolumedB");
            Expect("MCP", "VolumedB/-6.0000");
            Ml("MCP", "SetFadeInFlag/TRUE");
            Ml("MCP", "SetFadeInTime/'00:00:10:00'");            // longer than the track: no fade-in
            Ml("MCP", "Play");
            fx.Master.WaitFor(l => l.StartsWith("MCP: event\tNack/") && l.Contains("Skipped FadeInFlag"));
            Assert.Equal(0.5012f, UnitCommandsMixingTests.Vol(UnitCommandsMixingTests.Field<List<int>>("MCP", "splitStreams")[0]), 4);
            Ml("MCP", "Stop");
        }

        [Fact]
        public void MTCOffsetAndNetworkTimecode_SendThePositionPlusOffsetToTheTarget()
        {
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                Create("Player", "TC", "", 0, 2);
                Ml("TC", "SetMTCOffset/'00:00:10:12'/TRUE");
                Ml("TC", "GetMTCOffset");
                Expect("TC", "MTCOffset/'00:00:10:12'/TRUE");
                Ml("TC", "SetMTCOffset/'00:00:10:12'");
                Expect("TC", "Nack/" + "Befehl hat zu wenig Parameter".QSlash());
                Ml("TC", "EnableNetTCSender/\"127.0.0.1\"/80");
                Expect("TC", "Nack/" + "Invalid port".QSlash());

                Ml("TC", "EnableNetTCSender/\"127.0.0.1\"/" + ((IPEndPoint)udp.Client.LocalEndPoint).Port);
                Ml("TC", "PlayFile/" + Wav("tc.wav", 2).QSlash());
                udp.Client.ReceiveTimeout = 10000;
                IPEndPoint from = null;
                string got = Encoding.ASCII.GetString(udp.Receive(ref from));
                Assert.StartsWith("CPos ", got);
                double seconds = double.Parse(got.Substring(5), CultureInfo.InvariantCulture);
                Assert.InRange(seconds, 10.48, 12.48); // 10 s 12 frames at 25 fps + up to 2 s played
                Ml("TC", "SetMTCOffset/'00:00:00:12'/FALSE");    // negative: the position moves back
                for (int n = 0; n < 100 && (n == 0 || seconds > 2); n++)  // before 0.48 s played it is the day before
                    seconds = double.Parse(Encoding.ASCII.GetString(udp.Receive(ref from)).Substring(5), CultureInfo.InvariantCulture);
                Assert.InRange(seconds, 0, 1.52);
                Ml("TC", "DisableNetTCSender");
                Ml("TC", "Stop");
            }
        }

        [Fact]
        public void Recorder_WritesNumberedFilesIntoItsFolder_AndKeepsItsStartTime()
        {
            string folder = Path.Combine(dir, "rec") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            Create("MultiChRecorder", "REC", "", 2, 0);
            // StartRecording takes its step (InitRecording / StartRecording) as parameter.
            fx.Master.WaitFor(l => l.StartsWith("REC: command\t\tStartRecording\t[STRING]\t"));
            Ml("REC", "SetAudioPath/" + folder.QSlash());
            Ml("REC", "SetFileName/\"Take\"");
            Ml("REC", "StartRecording/InitRecording");
            Ml("REC", "StartRecording/StartRecording");
            WaitGui("REC", "ResRecStarted");
            Assert.True(File.Exists(folder + "Take0000.wav"));
            Ml("REC", "StopRecording");
            WaitGui("REC", "ResRecStopped");

            // The next take with the same name is numbered on.
            Ml("REC", "SetFileName/\"Take\"");
            Ml("REC", "StartRecording/InitRecording");
            Ml("REC", "GetEndTime");
            Expect("REC", "EndTime/'00:00:00:00'");
            Assert.True(File.Exists(folder + "Take0002.wav"));
            Assert.True(Run("REC", "StopRecording"));
            Assert.True(Run("REC", "StartRecording", "InitRecording"));  // the same name again is numbered on
            Assert.True(File.Exists(folder + "Take0003.wav"));
            Create("MultiChRecorder", "REC2", "", 2, 0);
            Assert.True(Run("REC2", "SetAudioPath", folder));
            Assert.True(Run("REC2", "StartRecording", "InitRecording"));  // no name set: the default one
            Assert.True(File.Exists(folder + "Multichannel0000.wav"));

            Assert.True(Run("REC", "SetStartTime", "00:00:10:12"));
            Ml("REC", "GetStartTime");
            Expect("REC", "StartTime/'00:00:10:480'");
            Assert.True(Run("REC", "SetStartTime", "10:12"));
            Expect("REC", "Nack/" + "Falsches Eingabeformat : Recorder/SetStartTime ".QSlash());
        }

        [Fact]
        public void StreamingServer_StartsWithTheEncoderFromItsPath_AndReportsAMissingEncoder()
        {
            Create("StreamingServer", "SRV", "", 2, 2);
            Ml("SRV", "StartStreaming/18008/192");
            Expect("SRV", "Error/" + "Lame.exe missing".QSlash());

            string lame = Path.Combine(dir, "lame");
            Directory.CreateDirectory(lame);
            File.WriteAllText(Path.Combine(lame, "Lame.exe"), "");
            Ml("SRV", "SetLamePath/" + lame.QSlash());
            Expect("SRV", "LamePath/" + "Lame.exe set to new location".QSlash() + "/" + Path.Combine(lame, "Lame.exe").QSlash());
            Ml("SRV", "StartStreaming/18008/192");
            Expect("SRV", "Info/" + "Streaming started".QSlash());
            Assert.True(Run("SRV", "GetConfig"));
            Assert.Equal(new[] { "SRV", "ResStreamConfig", "18008", "192", "-1000", "true", "4", Path.Combine(lame, "Lame.exe") }, WaitGui("SRV", "ResStreamConfig"));
            Ml("SRV", "StopStreaming");
            Expect("SRV", "Info/" + "Streaming Stopped".QSlash());

            // An encoder folder without Lame.exe is reported as missing, not as the last state.
            Ml("SRV", "SetLamePath/" + dir.QSlash());
            Expect("SRV", "Error/" + "Lame.exe not found!".QSlash());
            Assert.Equal("False", WaitGui("SRV", "ResStreamLameState", 4)[2]);
        }

        [Fact]
        public void StreamingClient_KeepsItsAddressListAndFlags_AndRefusesADoubleAlias()
        {
            Create("StreamingClient", "WEB", "", 0, 2);
            Ml("WEB", "AddToPlaylist/\"http://127.0.0.1:9/radio\"/\"R1\"");
            Ml("WEB", "AddToPlaylist/\"http://127.0.0.1:9/other\"/\"R1\"");
            Expect("WEB", "Nack/" + "Alias already defined".QSlash());
            Ml("WEB", "GetPlaylist");
            Expect("WEB", "AllTracksEnd");
            Assert.Equal(1, fx.Master.Lines.Count(l => l.StartsWith("WEB: event\tPlayListEntry/")));
            Expect("WEB", "PlayListEntry/\"http://127.0.0.1:9/radio\"/\"R1\"");
            Ml("WEB", "SetFadeInTime/'00:00:01:99'");              // frame 99 does not exist
            Expect("WEB", "Nack/" + "Unzulässige Zeiteingabe | Player, SetPosition".QSlash());

            // The flags the GUI sets reach the client.
            Ml("WEB", "SetLoopFlag/FALSE");
            Assert.Equal("false", WaitGui("WEB", "ResLoopState")[2]);
            Ml("WEB", "SetRandomFlag/TRUE");
            Assert.Equal("true", WaitGui("WEB", "ResRandomState")[2]);
        }

        [Fact]
        public void VSTPlugIn_WithoutItsPlugInReportsItAndRefusesParameters()
        {
            Create("VSTPlugIn", "VST", "NoSuchPlugIn", 2, 2);
            Assert.True(Run("VST", "GetConfig"));
            Assert.Equal(new[] { "VST", "RespPluginNotFound", "NoSuchPlugIn" }, WaitGui("VST", "RespPluginNotFound"));
            Ml("VST", "SetParameter/0/0.5");
            Expect("VST", "Nack/" + "Dieser Parameter existiert nicht".QSlash());
            Ml("VST", "GetAllParams");
            Expect("VST", "GetAllParams/");
            Assert.True(Run("VST", "OpenEditor"));                // no plug-in, no editor
            Assert.True(Run("Controller", "DeleteUnit", "VST"));
        }

        [Fact]
        public void IpodUnit_ListsAndLoadsPlaylists_AndPlaysATrackById()
        {
            Create("IpodUnit", "POD", "", 0, 2);
            Environment.SetEnvironmentVariable("IPOD_ROOT", null);
            Ml("POD", "GetAllPlaylists");
            Expect("POD", "Nack/" + "Keinen Ipod gefunden".QSlash());

            string root = Path.Combine(dir, "ipod");
            Wav("a.wav", 1, Path.Combine(root, "Mix"));
            Wav("b.wav", 1, Path.Combine(root, "Mix"));
            Environment.SetEnvironmentVariable("IPOD_ROOT", root);
            try
            {
                Ml("POD", "GetConnectedIPod");
                Ml("POD", "GetAllPlaylists");
                Expect("POD", "PlaylistEntry/\"Mix\"");
                Ml("POD", "LoadPlaylist/\"Mix\"");
                Ml("POD", "GetPlaylist");
                Expect("POD", "TrackEntry/\"Mix\"/\"b\"/\"2\"");
                Ml("POD", "Play/9");
                Expect("POD", "Nack/" + "Datei auf dem Ipod nicht gefunden".QSlash());
                Ml("POD", "Play/2");
                Ml("POD", "Stop");
            }
            finally { Environment.SetEnvironmentVariable("IPOD_ROOT", null); }
        }

        [Fact]
        public void Input_SetsAndReportsChannelVolumeAnddB_AndRefusesOutOfRange()
        {
            Create("Input", "IN", "0", 0, 2);
            Ml("IN", "SetVolume/2/2.5");
            Ml("IN", "GetVolume/2");
            Expect("IN", "Volume/2/2.5000");
            Ml("IN", "SetVolume/2/5");
            Expect("IN", "Nack/" + "ungültiger Lautstärkewert, Wertebereich 0.0 - 4.0".QSlash());
            Ml("IN", "SetMute/1/TRUE");
            Ml("IN", "GetMute/1");
            Expect("IN", "Mute/1/TRUE");
            Ml("IN", "SetVolumedB/2/-6");
            Ml("IN", "GetVolume/2");
            Expect("IN", "Volume/2/0.5012");
            Ml("IN", "SetVolumedB/2/6");
            Ml("IN", "GetVolume/2");
            Expect("IN", "Volume/2/1.9953");
        }

        [Fact]
        public void Player_ThroughARecorder_EndsItsTrackAfterItsLengthOnTheWallClock()
        {
            // The stereo player's two split outputs feed the recorder, whose two split outputs are
            // pulled by the server's clock: the file is still read once per span of time.
            Create("Player", "CLK", "", 0, 2);
            Create("MultiChRecorder", "CLKREC", "", 2, 0);
            Assert.True(Run("Controller", "ConnectPins", "CLK.Out1", "CLKREC.In1"));
            Assert.True(Run("Controller", "ConnectPins", "CLK.Out2", "CLKREC.In2"));
            var clock = System.Diagnostics.Stopwatch.StartNew();
            Ml("CLK", "PlayFile/" + Wav("clock.wav", 1.5).QSlash());
            Expect("CLK", "TrackEnd");
            Assert.InRange(clock.Elapsed.TotalSeconds, 1.4, 4);
        }

        [Fact]
        public void Player_FastEntryKeepsItsAlias_AndPlaylistPositionLandsInsideTheNextTrack()
        {
            Create("Player", "PLX", "", 0, 2);
            Ml("PLX", "AddToPlaylist/" + Wav("x1.wav", 2).QSlash());
            Ml("PLX", "AddToPlaylist/" + Wav("x2.wav", 4).QSlash());
            Ml("PLX", "AddToPlaylistFast/" + Wav("x3.wav", 1).QSlash() + "/\"AlphaFast\"");
            Ml("PLX", "GetIDAllTracks");
            Expect("PLX", "IDTrack/\"AlphaFast\"/\"x3.wav\"");

            Ml("PLX", "Play/1");
            Ml("PLX", "SetPlaylistPosition/'00:00:04:12'");
            Ml("PLX", "GetCurrentListIndex");
            Expect("PLX", "CurrentListIndex/2");
            Ml("PLX", "GetCurrentTrackPosition");
            string pos = fx.Master.WaitFor(l => l.StartsWith("PLX: event\tPos/"));
            Assert.InRange(TimeSpan.Parse(pos.Substring(pos.IndexOf('\'') + 1, 8)).TotalSeconds, 2, 3);
            Ml("PLX", "Stop");
        }

        [Fact]
        public void RecorderTimesSplitterToggleAndMultiChPlayerLength_GiveTheRightValues()
        {
            Create("MultiChRecorder", "RECX", "", 2, 0);
            Ml("RECX", "SetStartTime/'00:00:10:12'");
            Ml("RECX", "SetEndTime/'00:00:20:12'");
            Ml("RECX", "GetStartTime");
            Expect("RECX", "StartTime/'00:00:10:480'");
            Ml("RECX", "GetEndTime");
            Expect("RECX", "EndTime/'00:00:20:480'");

            Create("Splitter", "SPX", "", 1, 2);
            Ml("SPX", "SetMute/1");
            Ml("SPX", "GetMute/1");
            Expect("SPX", "Mute/1/TRUE");

            Create("MultiChPlayer", "MCPX", "", 0, 2);
            Ml("MCPX", "LoadFile/" + Wav("mx.wav", 4).QSlash());
            Ml("MCPX", "GetLength");
            Expect("MCPX", "Length/'00:00:04:00'");
            Assert.True(Run("MCPX", "GetConfig"));
            Assert.Equal("4000", WaitGui("MCPX", "ResAddToPlaylist", 4)[3]);
        }
    }
}
