using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using dorvoVel.Core;
using GUILink.Events;
using radio42.Multimedia.Midi;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Fx;
using Un4seen.Bass.AddOn.Mix;
using Xunit;
using static dorvoVel.Tests.ObteLorFixture;

namespace dorvoVel.Tests
{
    /// <summary>Mixing, routing, filter, dynamics, panning and meter units driven through the
    /// running server: commands over iSConnect (as the master sends them) or the GUI entry,
    /// results read from the replies and from the BASS stand-in.</summary>
    public class UnitCommandsMixingTests : IClassFixture<ObteLorFixture>, IDisposable
    {
        readonly ObteLorFixture fx;
        readonly TcpClient tcp;
        readonly NetworkStream link;
        readonly StringBuilder frames = new StringBuilder();
        readonly BlockingCollection<string> gui = new BlockingCollection<string>();
        readonly BlockingCollection<string> data = new BlockingCollection<string>();

        public UnitCommandsMixingTests(ObteLorFixture fx)
        {
            this.fx = fx;
            tcp = new TcpClient("127.0.0.1", fx.Host.ISConnect.Port);
            link = tcp.GetStream();
            link.ReadTimeout = 10000;
            Controller.Instance.CoreEvent += OnGui;
            Controller.Instance.CoreDataEvent += OnData;
        }

        public void Dispose()
        {
            Controller.Instance.CoreEvent -= OnGui;
            Controller.Instance.CoreDataEvent -= OnData;
            tcp.Close();
        }

        void OnGui(object s, GUIEventArgs e) { gui.Add(string.Join("/", e.RecommitEventParams)); }
        void OnData(object s, DataEventArgs e) { data.Add(string.Join("/", e.RecommitEventParams)); }

        static void Run(params string[] command) { Assert.True(Controller.Instance.Execute(command.ToList())); }

        void Send(string pdu)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(pdu + "\u0003");
            link.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Sends "Unit=cmd/params" (nothing if null) and returns the first frame that
        /// starts with the given text; frames arrive in the order the commands ran.</summary>
        string Ask(string pdu, string expect)
        {
            if (pdu != null) Send(pdu);
            var buffer = new byte[8192];
            while (true)
            {
                int end;
                while ((end = frames.ToString().IndexOf('\u0003')) >= 0)
                {
                    string frame = frames.ToString(0, end);
                    frames.Remove(0, end + 1);
                    if (frame.StartsWith(expect)) return frame;
                }
                frames.Append(Encoding.UTF8.GetString(buffer, 0, link.Read(buffer, 0, buffer.Length)));
            }
        }

        static string Wait(BlockingCollection<string> events, string prefix)
        {
            string e;
            while (events.TryTake(out e, 10000)) if (e.StartsWith(prefix)) return e;
            return null;
        }

        static AudioUnitBase Unit(string name)
        {
            var isas = (UnitManager)typeof(Controller).GetProperty("isas", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Controller.Instance);
            return isas.GetUnitByName(name);
        }

        internal static T Field<T>(string unit, string field)
        {
            object u = Unit(unit);
            return (T)u.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(u);
        }

        static int Pin(string unit, string pin) { return Unit(unit).GetPinHandles().First(p => p.PinName == pin).StreamID; }

        static float Attr(int stream, BASSAttribute attribute)
        {
            float value = -1;
            Assert.True(Bass.BASS_ChannelGetAttribute(stream, attribute, ref value));
            return value;
        }

        internal static float Vol(int stream) { return Attr(stream, BASSAttribute.BASS_ATTRIB_VOL); }

        [Fact]
        public void MixersAndRouters_SetVolumesRoutesAndCrosspoints()
        {
            Run("Controller", "ProjectNew", "Mix");
            Create("Mixer", "MX", "", 2, 1);
            Send("MX=SetVolume/0.5");
            Send("MX=SetMute");                                  // no value: toggles
            Assert.Equal("MX=Mute/TRUE", Ask("MX=GetMute", "MX=Mute/"));
            Send("MX=SetVolume/0.4");                            // muted: only the level is kept
            Assert.Equal("MX=Volume/0.4000", Ask("MX=GetVolume", "MX=Volume/"));
            Assert.Equal(0f, Vol(Pin("MX", "Out1")));
            Send("MX=SetMute");
            Assert.Equal("MX=Mute/FALSE", Ask("MX=GetMute", "MX=Mute/"));
            Assert.Equal(0.4f, Vol(Pin("MX", "Out1")));
            Assert.StartsWith("MX=Nack/", Ask("MX=SetVolume/5", "MX=Nack/"));
            Send("MX=SetVolumedB/-6");
            Assert.Equal("MX=VolumedB/-6.0000", Ask("MX=GetVolumedB", "MX=VolumedB/"));
            Send("MX=SetVolumedB/4.5");                          // above +4 dB: the level of +4 dB
            Send("MX=SetMute/TRUE");
            Ask("MX=GetMute", "MX=Mute/");
            SaveAndReload("Mix");
            Assert.Equal("MX=Volume/1.5849", Ask("MX=GetVolume", "MX=Volume/"));
            Assert.Equal("MX=Mute/TRUE", Ask("MX=GetMute", "MX=Mute/"));

            Create("MatrixMixer", "MM", "", 2, 2);
            int split = Field<int[,]>("MM", "_tempStreams")[0, 1];
            Run("MM", "SetVolumeCrosspoint", "1", "2", "0.25");
            Assert.Equal(0f, Vol(split));                        // crosspoints start muted
            Run("MM", "SetUnMuteCrosspoint", "1", "2");
            Assert.Equal(0.25f, Vol(split));
            Assert.Equal("MM=VolumeCrosspointdB/1/2/-12.0412", Ask("MM=GetVolumeCrosspointdB/1/2", "MM=VolumeCrosspointdB/"));
            Send("MM=SetVolume/2/0.5");
            Assert.Equal("MM=Volume/2/0.5000", Ask("MM=GetVolume/2", "MM=Volume/"));
            Assert.Equal(0.5f, Vol(Pin("MM", "Out2")));
            Assert.StartsWith("MM=Nack/", Ask("MM=GetVolumeCrosspoint/3/1", "MM=Nack/"));

            Create("MatrixSwitcher", "MS", "", 2, 2);
            Send("MS=SetRoute/1/2");
            Assert.Equal("MS=Route/1/2/TRUE", Ask("MS=GetRoute/1/2", "MS=Route/"));
            Assert.StartsWith("MS=Nack/", Ask("MS=SetRoute/1/2", "MS=Nack/"));
            Send("MS=SetRoute/2/2");                             // an output takes one source
            Assert.Equal("MS=Route/1/2/FALSE", Ask("MS=GetRoute/1/2", "MS=Route/"));
            Assert.Equal("MS=Route/2/2/TRUE", Ask("MS=GetRoute/2/2", "MS=Route/"));
            Assert.StartsWith("MS=Nack/", Ask("MS=DeleteRoute/1/1", "MS=Nack/"));
            Run("MS", "DeleteRoute", "1", "1");                  // the GUI counts from 0
            Assert.Equal("MS/ResDeleteRoute/1/1", Wait(gui, "MS/ResDeleteRoute/"));
            Send("MS=SetRoute/1/1");
            Send("MS=DeleteRoute/1/1");                          // the master counts from 1, the reply from 0
            Assert.Equal("MS/ResDeleteRoute/0/0", Wait(gui, "MS/ResDeleteRoute/"));
            Assert.Equal("MS=Route/2/2/FALSE", Ask("MS=GetRoute/2/2", "MS=Route/"));
            Run("Controller", "NewPreset", "Open", "MS");        // a preset without routes
            Send("MS=SetRoute/1/1");
            Assert.Equal("MS=Route/1/1/TRUE", Ask("MS=GetRoute/1/1", "MS=Route/"));
            Run("Controller", "LoadPreset", "Open");
            Assert.Equal("MS=Route/1/1/FALSE", Ask("MS=GetRoute/1/1", "MS=Route/"));
            Assert.False(BassMix.BASS_Mixer_ChannelRemove(Pin("MS", "In1")));  // its link went with the route

            Create("Splitter", "SP", "", 1, 2);
            Send("SP=SetVolume/2/0.3");
            Assert.Equal("SP=Volume/2/0.3000", Ask("SP=GetVolume/2", "SP=Volume/"));
            Assert.Equal(0.3f, Vol(Pin("SP", "Out2")));
            Assert.StartsWith("SP=Nack/", Ask("SP=SetVolume/5/0.3", "SP=Nack/"));

            Create("MasterVolume", "MV", "", 2, 2);
            Send("MV=SetVolumedB/-6");
            Send("MV=ToggleMute");
            Assert.Equal("MV=MuteState/TRUE", Ask("MV=GetMute", "MV=MuteState/"));
            Assert.Equal(0f, Vol(Pin("MV", "Out2")));
            Send("MV=ToggleMute");
            Assert.Equal("MV=VolumedB/-6.0000", Ask("MV=GetVolumedB", "MV=VolumedB/"));
            Assert.Equal(0.5012f, Vol(Pin("MV", "Out2")), 4);
            Send("MV=ToggleMute");
            Send("MV=FadeTo/'00:00:00:00'/50");                  // muted: only the level is kept
            Assert.Equal("MV=MuteState/TRUE", Ask("MV=GetMute", "MV=MuteState/"));
            System.Threading.Thread.Sleep(100);
            Assert.Equal(0f, Vol(Pin("MV", "Out2")));
        }

        [Fact]
        public void FiltersAndEqs_KeepTheirParametersInTheEffect()
        {
            Create("AllPassFilter", "AP", "", 1, 1);
            Send("AP=SetAllpass/1500/0.5");
            Assert.Equal("AP=GetCenter/1500.0000", Ask("AP=GetCutOff", "AP=GetCenter/"));
            Assert.Equal("AP=GetBandwith/0.5000", Ask("AP=GetBandwith", "AP=GetBandwith/"));
            Assert.StartsWith("AP=Nack/", Ask("AP=SetAllpass/1500/2", "AP=Nack/"));

            Create("BandPassFilter", "BP", "", 1, 1);
            Send("BP=SetBandpass/1000/3/0.5");
            Assert.Equal("BP=GetBandPass/1000.0000/3.0000/0.5000", Ask("BP=GetBandPass", "BP=GetBandPass/"));
            Assert.Equal("BP=GetBandwith/0.5000", Ask("BP=GetBandwith", "BP=GetBandwith/"));

            Create("NotchFilter", "NF", "", 1, 1);
            Send("NF=SetQuality/0.7");
            Assert.Equal("NF=GetQuality/0.7000", Ask("NF=GetQuality", "NF=GetQuality/"));

            Create("LowShelfFilter", "LS", "", 1, 1);
            Send("LS=SetQuality/0.3");
            Assert.Equal("LS=GetQuality/0.3000", Ask("LS=GetQuality", "LS=GetQuality/"));
            Send("LS=SetGain/6");
            Assert.Equal("LS=GetGain/6.0000", Ask("LS=GetGain", "LS=GetGain/"));
            Assert.StartsWith("LS=Nack/", Ask("LS=SetGain/20", "LS=Nack/"));

            Create("HighShelfFilter", "HS", "", 1, 1);
            Send("HS=SetCutOff/4000");
            Send("HS=SetBypass");                                // no value: toggles
            Assert.Equal("HS=GetBypass/TRUE", Ask("HS=GetBypass", "HS=GetBypass/"));
            Send("HS=SetBypass/FALSE");
            Assert.Equal("HS=GetCutOff/4000.0000", Ask("HS=GetCutOff", "HS=GetCutOff/"));

            Create("OctaveEQ", "EQ", "10", 1, 1);
            Send("EQ=SetEQBand/3/6");                            // bands count from 1 on the link
            Assert.Equal("EQ=GetEQBand/3/125.0/6.0000", Ask("EQ=GetEQBand/3", "EQ=GetEQBand/"));
            var band = new BASS_BFX_PEAKEQ { lBand = 2 };
            Assert.True(Bass.BASS_FXGetParameters(Field<int>("EQ", "fxEQ"), band));
            Assert.Equal(6f, band.fGain);
            Assert.Equal(125f, band.fCenter);
            Assert.StartsWith("EQ=Nack/", Ask("EQ=SetEQBand/11/0", "EQ=Nack/"));

            Create("ParameticEQ", "PE", "5", 1, 1);
            Assert.Equal("PE=GetEQBand/2/160.0000/0.0000/0.1000", Ask("PE=GetEQBand/2", "PE=GetEQBand/"));
            Send("PE=SetEQBand/2/500/-3/0.5");                   // bands count from 1 on the link
            Assert.Equal("PE=GetEQBand/2/500.0000/-3.0000/0.5000", Ask("PE=GetEQBand/2", "PE=GetEQBand/"));
            Send("PE=SetBypass");
            Assert.Equal("PE/RespEQBypass/false", Wait(gui, "PE/RespEQBypass/"));

            Create("Crossover", "XO", "", 1, 2);
            Send("XO=SetFrequency/800");
            Assert.Equal("XO=GetFrequency/800.0000", Ask("XO=GetFrequency", "XO=GetFrequency/"));
            var bqf = new BASS_BFX_BQF();
            Assert.True(Bass.BASS_FXGetParameters(Field<int[]>("XO", "_fx")[1], bqf));
            Assert.Equal(800f, bqf.fCenter);
            Assert.Equal(BASSBFXBQF.BASS_BFX_BQF_HIGHPASS, bqf.lFilter);
            Assert.StartsWith("XO=Nack/", Ask("XO=SetFrequency/0", "XO=Nack/"));
        }

        [Fact]
        public void DynamicsAndDelay_SetCompressorDelayAndPitch()
        {
            Create("Compressor", "CP", "", 1, 1);
            Assert.Equal("CP=GetBypass/FALSE", Ask("CP=GetBypass", "CP=GetBypass/"));
            Send("CP=SetThreshold/-20");
            Send("CP=SetRatio/4");
            Assert.Equal("CP=GetThreshold/-20", Ask("CP=GetThreshold", "CP=GetThreshold/"));
            Assert.Equal("CP=GetRatio/4", Ask("CP=GetRatio", "CP=GetRatio/"));
            var cpr = new BASS_BFX_COMPRESSOR2();
            int effect = Field<int>("CP", "_fx");
            Assert.True(Bass.BASS_FXGetParameters(effect, cpr));
            Assert.Equal(-20f, cpr.fThreshold);
            Assert.Equal(4f, cpr.fRatio);
            Assert.StartsWith("CP=Nack/", Ask("CP=SetAttackTime/1000", "CP=Nack/"));
            Send("CP=SetBypass/TRUE");
            Assert.Equal("CP=GetBypass/TRUE", Ask("CP=GetBypass", "CP=GetBypass/"));
            Assert.False(Bass.BASS_FXGetParameters(effect, cpr));      // the effect is gone

            Create("TimeDelay", "TD", "", 1, 1);
            Assert.Equal("TD=GetDelayBypass/TRUE", Ask("TD=GetDelayBypass", "TD=GetDelayBypass/"));
            Send("TD=SetDelayTime/250");
            Send("TD=SetWetDryMix/40");
            Send("TD=SetDelayBypass");                           // no value: toggles
            Assert.Equal("TD=GetDelayTime/250", Ask("TD=GetDelayTime", "TD=GetDelayTime/"));
            Assert.Equal("TD=GetWetDryMix/40", Ask("TD=GetWetDryMix", "TD=GetWetDryMix/"));
            Assert.Equal("TD=GetDelayBypass/FALSE", Ask("TD=GetDelayBypass", "TD=GetDelayBypass/"));
            var delay = Field<Un4seen.Bass.Misc.DSP_IIRDelay>("TD", "DID");
            Assert.Equal(0.25, delay.DelaySeconds, 6);
            Assert.False(delay.IsBypassed);
            Assert.StartsWith("TD=Nack/", Ask("TD=SetFeedback/120", "TD=Nack/"));

            Create("Pitch", "PI", "", 1, 1);
            Send("PI=SetPitch/3");
            Assert.Equal("PI=GetPitch/3.0000", Ask("PI=GetPitch", "PI=GetPitch/"));
            Assert.Equal(3f, Attr(Pin("PI", "Out1"), BASSAttribute.BASS_ATTRIB_TEMPO_PITCH));
            Send("PI=SetBypass/TRUE");
            Assert.Equal("PI=GetBypass/TRUE", Ask("PI=GetBypass", "PI=GetBypass/"));
            Assert.Equal(0f, Attr(Pin("PI", "Out1"), BASSAttribute.BASS_ATTRIB_TEMPO_PITCH));
            Assert.StartsWith("PI=Nack/", Ask("PI=SetPitch/70", "PI=Nack/"));
        }

        static void SendFullFrame(int hours, int minutes, int seconds, int frames)
        {
            SendSysEx(0xF0, 0x7F, 0x7F, 0x01, 0x01, (byte)hours, (byte)minutes, (byte)seconds, (byte)frames, 0xF7);
        }

        static void SendQuarterFrames(int hours, int minutes, int seconds, int frames)
        {
            var midi = new MidiOutputDevice(0);
            Assert.True(midi.Open());
            int[] values = { frames, seconds, minutes, hours };
            for (int piece = 0; piece < 8; piece++)
                Assert.True(midi.Send(new MidiShortMessage(MIDIStatus.MidiTimeCode, 0, (byte)(piece << 4 | (values[piece / 2] >> (piece % 2 * 4)) & 0x0F), 0, 0L)));
            midi.Close();
        }

        static void SendSysEx(params byte[] message)
        {
            var midi = new MidiOutputDevice(0);
            Assert.True(midi.Open());
            var sysex = new MidiSysExMessage(false, midi.Device);
            sysex.CreateBuffer(message);
            Assert.True(midi.Send(sysex));
            midi.Close();
        }

        const string PanningConfig =
            "<DynamicPanningConfig><MTCStart Time=\"PT0S\" /><PanningDuration Time=\"PT10M\" /><Size x=\"510\" y=\"425\" />" +
            "<Speakers><Speaker Name=\"L\" x=\"0\" y=\"0\" v=\"1\"><KeyFrames /></Speaker>" +
            "<Speaker Name=\"M\" x=\"0.25\" y=\"0\" v=\"1\"><KeyFrames /></Speaker></Speakers>" +
            "<Sources><Source Name=\"S1\" x=\"0\" y=\"0\" r=\"0.5\"><Speakers /><KeyFrames>" +
            "<KeyFrame Name=\"\" Time=\"PT2S\" x=\"0\" y=\"0\" r=\"0.5\" /><KeyFrame Name=\"\" Time=\"PT4S\" x=\"0\" y=\"0\" r=\"0.5\" />" +
            "</KeyFrames></Source></Sources></DynamicPanningConfig>";

        [Fact]
        public void Panning_KeyframesAndPositionsSetTheSplitVolumes()
        {
            Create("DynPanning", "DP", "", 1, 2);
            Run("DP", "SetConfig", PanningConfig);
            Run("Controller", "SetMidiDevtoUnit", "0", MidiInputDevice.GetDeviceDescription(0), "DP");
            int[,] splits = Field<int[,]>("DP", "_tempStreams");
            SendFullFrame(0, 0, 0, 0);
            Assert.Equal(1f, Vol(splits[0, 0]));                 // source on speaker L, M at half its range
            Assert.Equal(0.5f, Vol(splits[0, 1]));
            Assert.Equal("DP=RespEndTime/'00:00:04:00'", Ask("DP=GetEndTime", "DP=RespEndTime/"));

            Run("DP", "InsertKeyFrame", "S1", "'00:00:00:00'", "0.25", "0", "0.5");
            Run("DP", "PreCalculate");
            SendFullFrame(0, 0, 0, 0);
            Assert.Equal(0.5f, Vol(splits[0, 0]));               // the new keyframe puts it on M
            Assert.Equal(1f, Vol(splits[0, 1]));
            Run("DP", "InsertKeyFrame", "S1", "'00:00:00:00'", "0", "0", "0.5");
            Assert.Contains("Keyframe", Ask(null, "DP=Nack/"));  // one keyframe per time
            Run("DP", "InsertKeyFrame", "S9", "'00:00:01:00'", "0", "0", "0.5");
            Assert.Contains("Source", Ask(null, "DP=Nack/"));

            Create("DynPanning2", "D2", "", 1, 2);
            int[,] splits2 = Field<int[,]>("D2", "_tempStreams");
            Send("D2=SetSpeakerPosition/1/0.25/0");
            Send("D2=SetInput/0");
            Send("D2=CalcVolume/'00:00:01:00'/0/0");
            Ask("D2=GetStartTime", "D2=RespStartTime/");
            Assert.Equal(1f, Vol(splits2[0, 0]));
            Assert.Equal(0.5f, Vol(splits2[0, 1]));
            Assert.StartsWith("D2=Nack/", Ask("D2=SetInput/3", "D2=Nack/"));
        }

        [Fact]
        public void MetersAndGenerator_ReportLabelsPeaksAndLevel()
        {
            Create("LevelMeter", "LM", "", 2, 2);
            Run("LM", "SetLabel", "Links", "Rechts");
            Run("LM", "GetConfig");
            Assert.Equal("LM/ResLabel/Links/Rechts", Wait(gui, "LM/ResLabel/"));
            Run("LM", "StartUpdate");
            // silence through the stand-in; a channel with no new reading yet sends -1
            Assert.Equal("LM/ResSetPeak/0/0", Wait(data, "LM/ResSetPeak/0/0"));
            Run("LM", "StopUpdate");

            Create("Scope", "SC", "", 1, 1);
            Run("Controller", "ConnectPins", "LM.Out1", "SC.In1");
            Run("Controller", "DeleteUnit", "SC");
            Assert.Null(Unit("SC"));

            Create("NoiseGen", "NG", "", 0, 2);
            Send("NG=SetLevel/0.5");
            Assert.Equal("NG=GetLevel/0.5000", Ask("NG=GetLevel", "NG=GetLevel/"));
            Assert.StartsWith("NG=Nack/", Ask("NG=SetLevel/2", "NG=Nack/"));
        }

        /// <summary>Saves the current project, empties the graph and loads the project back.</summary>
        static void SaveAndReload(string project)
        {
            Run("Controller", "ProjectSave", project);
            Run("Controller", "ProjectNew", "Empty");
            Run("Controller", "ProjectLoad", project);
            var isas = (UnitManager)typeof(Controller).GetProperty("isas", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Controller.Instance);
            // Load joins the units' events, which carry the replies, on a background task.
            var unitEvent = typeof(AudioUnitBase).GetField("Event", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (AudioUnitBase unit in isas.Units)
                while (unitEvent.GetValue(unit) == null) System.Threading.Thread.Sleep(10);
        }

        /// <summary>Bypass on, GetConfig (which reads the removed effect), bypass off.</summary>
        void BypassRoundTrip(string unit)
        {
            Send(unit + "=SetBypass/TRUE");
            Assert.Equal(unit + "=GetBypass/TRUE", Ask(unit + "=GetBypass", unit + "=GetBypass/"));
            ObteLorFixture.Run(unit, "GetConfig");               // answers false: only updates the GUI
            Send(unit + "=SetBypass/FALSE");
        }

        [Fact]
        public void Filters_KeepTheirSettingsThroughBypassAndGetConfig()
        {
            Create("LowPassFilter", "KL", "", 1, 1);
            Send("KL=SetCutOff/4321");
            BypassRoundTrip("KL");
            Assert.Equal("KL=GetCutOff/4321.0000", Ask("KL=GetCutOff", "KL=GetCutOff/"));

            Create("NotchFilter", "KN", "", 1, 1);
            Send("KN=SetCutOff/3000");
            Send("KN=SetQuality/0.7");
            BypassRoundTrip("KN");
            Assert.Equal("KN=GetCutOff/3000.0000", Ask("KN=GetCutOff", "KN=GetCutOff/"));
            Assert.Equal("KN=GetQuality/0.7000", Ask("KN=GetQuality", "KN=GetQuality/"));

            Create("BandPassFilter", "KB", "", 1, 1);
            Send("KB=SetCenter/1500");
            Send("KB=SetBandwith/0.7");                          // the third value is the bandwidth
            BypassRoundTrip("KB");
            Assert.Equal("KB=GetBandPass/1500.0000/0.0000/0.7000", Ask("KB=GetBandPass", "KB=GetBandPass/"));

            Create("AllPassFilter", "KA", "", 1, 1);
            Send("KA=SetAllpass/1200/0.4");
            BypassRoundTrip("KA");
            Assert.Equal("KA=GetBandPass/1200.0000/0.0000/0.4000", Ask("KA=GetBandPass", "KA=GetBandPass/"));

            Create("Compressor", "KC", "", 1, 1);
            int effect = Field<int>("KC", "_fx");
            Send("KC=SetBypass/FALSE");                          // already active: keeps its one effect
            Assert.Equal("KC=GetBypass/FALSE", Ask("KC=GetBypass", "KC=GetBypass/"));
            Assert.Equal(effect, Field<int>("KC", "_fx"));

            Create("Pitch", "KI", "", 1, 1);
            Send("KI=SetBypass/TRUE");
            Send("KI=SetPitch/5");                               // stored only while bypassed
            Assert.Equal("KI=GetPitch/5.0000", Ask("KI=GetPitch", "KI=GetPitch/"));
            Assert.Equal(0f, Attr(Pin("KI", "Out1"), BASSAttribute.BASS_ATTRIB_TEMPO_PITCH));
            Send("KI=SetBypass/FALSE");
            Assert.Equal("KI=GetBypass/FALSE", Ask("KI=GetBypass", "KI=GetBypass/"));
            Assert.Equal(5f, Attr(Pin("KI", "Out1"), BASSAttribute.BASS_ATTRIB_TEMPO_PITCH));
        }

        [Fact]
        public void EqsAndLowShelf_KeepBandsAndGainThroughBypassAndProject()
        {
            Run("Controller", "ProjectNew", "Eq");
            Create("ParameticEQ", "KE", "5", 1, 1);
            Create("LowShelfFilter", "KS", "", 1, 1);
            Create("OctaveEQ", "KO", "10", 1, 1);
            Send("KO=SetEQBand/3/6");
            Send("KO=SetBypass/TRUE");
            Send("KO=SetEQBand/4/3");                            // bypassed: kept, not heard
            Send("KE=SetEQBand/2/500/-3/0.5");
            Send("KE=SetEQBand/4/2000/6/0.3");
            Send("KE=SetBypass");
            Send("KE=SetBypass");                                // toggled back on: every band returns
            Assert.Equal("KE=GetEQBand/4/2000.0000/6.0000/0.3000", Ask("KE=GetEQBand/4", "KE=GetEQBand/"));
            int effect = Field<int>("KE", "_fxEQ");
            Send("KE=SetBypass/FALSE");                          // already active: keeps its one effect
            Send("KE=SetBypass/TRUE");                           // bypassed: bands read from what is kept
            Assert.Equal("KE=GetEQBand/2/500.0000/-3.0000/0.5000", Ask("KE=GetEQBand/2", "KE=GetEQBand/"));
            Assert.Equal(effect, Field<int>("KE", "_fxEQ"));
            Send("KS=SetGain/6");
            Send("KS=SetCutOff/300");
            Ask("KS=GetGain", "KS=GetGain/");                    // the commands above have run
            var band = new BASS_BFX_PEAKEQ { lBand = 3 };
            Assert.True(Bass.BASS_FXGetParameters(Field<int>("KO", "fxEQ"), band));
            Assert.Equal(0f, band.fGain);

            SaveAndReload("Eq");
            Assert.Equal("KE=GetEQBand/2/500.0000/-3.0000/0.5000", Ask("KE=GetEQBand/2", "KE=GetEQBand/"));
            Assert.Equal("KE=GetEQBand/4/2000.0000/6.0000/0.3000", Ask("KE=GetEQBand/4", "KE=GetEQBand/"));
            Assert.Equal("KS=GetGain/6.0000", Ask("KS=GetGain", "KS=GetGain/"));
            Assert.Equal("KS=GetCutOff/300.0000", Ask("KS=GetCutOff", "KS=GetCutOff/"));
            Assert.False(Field<bool>("KE", "_isActive"));
            Assert.Equal("KO=GetEQBand/3/125.0/6.0000", Ask("KO=GetEQBand/3", "KO=GetEQBand/"));
        }

        [Fact]
        public void Panning_EditsTakeEffectAndComeBackFromTheProject()
        {
            Run("Controller", "ProjectNew", "Pan");
            Create("DynPanning", "KP", "", 1, 2);
            Run("KP", "SetConfig", PanningConfig);
            Run("Controller", "SetMidiDevtoUnit", "0", MidiInputDevice.GetDeviceDescription(0), "KP");
            int[,] splits = Field<int[,]>("KP", "_tempStreams");
            SendSysEx(0xF0, 0x7E, 0x7F, 0x06, 0x01, 0xF7);      // a SysEx that is no timecode is passed over
            Run("KP", "InsertKeyFrame", "S1", "'00:00:00:00'", "0.25", "0", "0.5");
            Send("KP=SetStartTime/'00:00:00:12'");               // a timecode as the master sends it
            Assert.Equal("KP=RespStartTime/'00:00:00:480'", Ask("KP=GetStartTime", "KP=RespStartTime/"));
            SendFullFrame(0, 0, 0, 12);
            Assert.Equal(0.5f, Vol(splits[0, 0]));               // the new keyframe, at the new start
            Assert.Equal(1f, Vol(splits[0, 1]));
            SendQuarterFrames(0, 0, 0, 14);                      // running timecode: a tick is two frames from the start
            Assert.Equal(0.52f, Vol(splits[0, 0]), 4);
            SendQuarterFrames(0, 0, 0, 16);                      // the tick found at 14 is applied
            Assert.Equal(0.52f, Vol(splits[0, 0]), 4);
            SendFullFrame(0, 0, 2, 6);                           // tick 22: the 2 s keyframe is reached at tick 20
            Assert.Equal(1f, Vol(splits[0, 0]));
            Run("KP", "DeleteKeyFrame", "S1", "'00:00:02:00'");
            SendFullFrame(0, 0, 2, 0);                           // 38 frames after the start: tick 19 of 50 to x 0
            Assert.Equal(0.69f, Vol(splits[0, 0]), 4);
            Run("KP", "InsertKeyFrame", "S1", "'00:00:06:480'", "0", "0", "0.5");
            Assert.Equal("KP=RespEndTime/'00:00:06:480'", Ask("KP=GetEndTime", "KP=RespEndTime/"));
            Run("KP", "GetConfig");
            string config = Wait(gui, "KP/GetConfigResp/");
            Assert.Contains("Time=\"PT0.48S\"", config);
            Assert.Contains("x=\"0.25\"", config);
            Assert.DoesNotContain("PT2S", config);

            Create("DynPanning2", "K2", "", 1, 2);
            Send("K2=SetStartTime/'00:00:10:12'");
            Send("K2=SetEndTime/'00:00:20:00'");
            Send("K2=SetSpeakerPosition/1/0.25/0");
            Ask("K2=GetStartTime", "K2=RespStartTime/");
            SaveAndReload("Pan");
            SendFullFrame(0, 0, 0, 12);                          // the project's timecode device is open again
            Assert.Equal("K2=RespStartTime/'00:00:10:480'", Ask("K2=GetStartTime", "K2=RespStartTime/"));
            Assert.Equal("K2=RespEndTime/'00:00:20:00'", Ask("K2=GetEndTime", "K2=RespEndTime/"));
            Send("K2=CalcVolume/'00:00:11:00'/0.25/0");
            Ask("K2=GetStartTime", "K2=RespStartTime/");
            Assert.Equal(1f, Vol(Field<int[,]>("K2", "_tempStreams")[0, 1]));
            Assert.Contains("PT0.48S", Field<string>("KP", "DPCCurrentString"));
        }

        [Fact]
        public void InputDialog_RepliesPerChannel_GainOnThePin_ConfigKeptInTheProject_AndMeters()
        {
            Create("Input", "INP", "0", 0, 2);
            Run("INP", "SetVolume", "1", "0.5");
            Assert.Equal("INP/ResSetOutputVolume/2/0.5", Wait(gui, "INP/ResSetOutput"));
            Run("INP", "SetMute", "0", "true");
            Assert.Equal("INP/ResSetOutputMute/1", Wait(gui, "INP/ResSetOutput"));
            fx.Master.SendCommand("INP", "SetVolume/2/0.25");
            Assert.Equal("INP/ResSetOutputVolume/2/0.25", Wait(gui, "INP/ResSetOutput"));
            Run("INP", "SetInputGaindB", "Out2", "6");
            Assert.Equal("INP/ResSetInputGaindB/2/6", Wait(gui, "INP/ResSetInputGaindB/"));
            Run("INP", "SetInputGaindB", "Out9", "6");
            Assert.Equal(1.995f, Vol(Pin("INP", "Out2")), 3);
            Assert.Equal("INP=Volume/2/0.2500", Ask("INP=GetVolume/2", "INP=Volume/"));

            SaveAndReload("Input");
            string e;
            while (gui.TryTake(out e)) { }
            Run("INP", "GetConfig");
            Assert.Equal(new[] { "INP/ResSetOutputVolume/1/1", "INP/ResSetOutputMute/1", "INP/ResSetInputGaindB/1/0",
                "INP/ResSetOutputVolume/2/0.25", "INP/ResSetOutputUnMute/2", "INP/ResSetInputGaindB/2/6" }, gui.GetConsumingEnumerable().Where(x => x.StartsWith("INP/ResSet")).Take(6).ToArray());

            Run("INP", "StartUpdate");
            Assert.Equal("INP/ResSetOutputPeak/1/0", Wait(data, "INP/ResSetOutputPeak/1/"));
            Assert.Equal("INP/ResSetOutputPeak/2/0", Wait(data, "INP/ResSetOutputPeak/2/"));
            Run("INP", "StopUpdate");
            System.Threading.Thread.Sleep(100);
            while (data.TryTake(out e)) { }
            Assert.False(data.TryTake(out e, 300));
        }

        [Fact]
        public void VstPlugIn_ParameterSetIsReadBackAndKeptInTheProject()
        {
            string dir = System.IO.Path.Combine(fx.Profile, "vst");
            System.IO.Directory.CreateDirectory(dir);
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(dir, "Echo.dll"), new byte[0]);
            typeof(Controller).GetMethod("RenameVSTPluginPath", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Controller.Instance, new object[] { dir });
            Run("Controller", "ProjectNew", "Vst");
            Create("VSTPlugIn", "KV", "Echo", 2, 2);
            Assert.Equal("KV=GetAllParams/0: Param0| 1: Param1| 2: Param2| ", Ask("KV=GetAllParams", "KV=GetAllParams/"));
            Send("KV=SetParameter/1/0.25");
            Assert.Equal("KV=GetParameter/Param1/0.2500", Ask("KV=GetParameter/1", "KV=GetParameter/"));
            ObteLorFixture.Run("KV", "GetConfig");
            Assert.StartsWith("KV/RespGetConfig/0/Param0/", Wait(gui, "KV/RespGetConfig/"));

            SaveAndReload("Vst");
            Assert.Equal("KV=GetParameter/Param1/0.2500", Ask("KV=GetParameter/1", "KV=GetParameter/"));
        }
    }
}
