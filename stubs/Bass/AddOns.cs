// Stand-in for the BASS add-ons (Un4seen.Bass.AddOn.Mix/.Fx/.Enc/.Tags/.Vst/.Cd and
// Un4seen.Bass.Misc): mixer and split-stream links, effect parameter records, encoder state,
// tags read from the file's content, a VST host that loads no plug-in code. Called members only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Un4seen.Bass.AddOn.Mix
{
    public static class BassMix
    {
        public static int BASS_Mixer_StreamCreate(int freq, int chans, BASSFlag flags)
        {
            if (freq <= 0 || chans <= 0) return Bass.Fail(BASSError.BASS_ERROR_ILLPARAM);
            return Bass.Create(freq, chans, flags, -1, null);
        }

        public static bool BASS_Mixer_StreamAddChannel(int handle, int channel, BASSFlag flags)
        {
            var m = Bass.Get(handle);
            var c = Bass.Get(channel);
            if (m == null || c == null) return false;
            lock (Bass.Lock)
            {
                if (c.Mixer != 0) return Bass.Error(BASSError.BASS_ERROR_ILLPARAM);
                c.Mixer = handle;
                m.Sources.Add(channel);
            }
            return Bass.Ok();
        }

        public static bool BASS_Mixer_ChannelRemove(int handle)
        {
            var c = Bass.Get(handle);
            if (c == null) return false;
            lock (Bass.Lock)
            {
                Channel m;
                if (c.Mixer == 0) return Bass.Error(BASSError.BASS_ERROR_HANDLE);
                if (Bass.Channels.TryGetValue(c.Mixer, out m)) m.Sources.Remove(handle);
                c.Mixer = 0;
            }
            return Bass.Ok();
        }

        public static bool BASS_Mixer_ChannelSetMatrix(int handle, float[,] matrix)
        {
            var c = Bass.Get(handle);
            if (c == null) return false;
            if (c.Mixer == 0) return Bass.Error(BASSError.BASS_ERROR_HANDLE);
            c.Matrix = (float[,])matrix.Clone();
            return Bass.Ok();
        }

        public static bool BASS_Mixer_ChannelPlay(int handle)
        {
            var c = Bass.Get(handle);
            if (c == null) return false;
            c.Paused = false;
            return Bass.Ok();
        }

        public static bool BASS_Mixer_ChannelPause(int handle)
        {
            var c = Bass.Get(handle);
            if (c == null) return false;
            c.Paused = true;
            return Bass.Ok();
        }

        public static bool BASS_Mixer_ChannelSetPosition(int handle, long pos, BASSMode mode)
        {
            return Bass.BASS_ChannelSetPosition(handle, pos);
        }

        /// <summary>A split stream reads the given source channels (-1 ends the list); null takes
        /// all channels of the source.</summary>
        public static int BASS_Split_StreamCreate(int channel, BASSFlag flags, int[] chanmap)
        {
            var s = Bass.Get(channel);
            if (s == null) return 0;
            int chans = chanmap == null ? s.Chans : chanmap.TakeWhile(i => i >= 0).Count();
            if (chans <= 0) return Bass.Fail(BASSError.BASS_ERROR_ILLPARAM);
            int h = Bass.Create(s.Freq, chans, flags, -1, null);
            Bass.Get(h).Source = channel;
            return h;
        }

        public static bool BASS_Split_StreamReset(int handle)
        {
            var c = Bass.Get(handle);
            if (c == null) return false;
            lock (Bass.Lock)
                foreach (var sp in Bass.Channels.Values.Where(x => x.Source == handle)) sp.Pos = 0;
            return Bass.Ok();
        }
    }
}

namespace Un4seen.Bass.AddOn.Fx
{
    public enum BASSBFXBQF { BASS_BFX_BQF_LOWPASS = 0, BASS_BFX_BQF_HIGHPASS = 1, BASS_BFX_BQF_BANDPASS_Q = 3, BASS_BFX_BQF_NOTCH = 4, BASS_BFX_BQF_ALLPASS = 5, BASS_BFX_BQF_LOWSHELF = 7, BASS_BFX_BQF_HIGHSHELF = 8 }

    public sealed class BASS_BFX_BQF
    {
        public BASSBFXBQF lFilter; public float fCenter = 200f; public float fGain; public float fBandwidth = 1f; public float fQ; public BASSFXChan lChannel = BASSFXChan.BASS_BFX_CHANALL;
    }
    public sealed class BASS_BFX_PEAKEQ
    {
        public int lBand; public float fBandwidth = 1f; public float fQ; public float fCenter = 1000f; public float fGain; public BASSFXChan lChannel = BASSFXChan.BASS_BFX_CHANALL;
    }
    public sealed class BASS_BFX_COMPRESSOR2
    {
        public float fGain = 5f; public float fThreshold = -15f; public float fRatio = 3f; public float fAttack = 20f; public float fRelease = 200f; public BASSFXChan lChannel = BASSFXChan.BASS_BFX_CHANALL;
    }
    public sealed class BASS_BFX_VOLUME { }
    public sealed class BASS_BFX_DAMP
    {
        public float fTarget = 1f; public float fGain = 1f; public BASSFXChan lChannel = BASSFXChan.BASS_BFX_CHANALL;
        public void Preset_Hard() { fTarget = 1f; fGain = 1f; }
    }

    public static class BassFx
    {
        public static int BASS_FX_GetVersion() { return 0x02040C00; }

        /// <summary>The tempo stream plays its decoding source.</summary>
        public static int BASS_FX_TempoCreate(int channel, BASSFlag flags)
        {
            var s = Bass.Get(channel);
            if (s == null) return 0;
            int h = Bass.Create(s.Freq, s.Chans, flags, s.Length, s.File);
            Bass.Get(h).Source = channel;
            Bass.Get(h).Attributes[BASSAttribute.BASS_ATTRIB_TEMPO_PITCH] = 0f;
            return h;
        }
    }
}

namespace Un4seen.Bass.AddOn.Enc
{
    [Flags]
    public enum BASSEncode { BASS_ENCODE_NOHEAD = 1, BASS_ENCODE_FP_16BIT = 4, BASS_ENCODE_PCM = 0x40, BASS_ENCODE_PAUSE = 0x20, BASS_ENCODE_RF64 = 0x80000 }
    public enum BASSEncodeNotify { BASS_ENCODE_NOTIFY_FREE = 5 }
    public delegate void ENCODENOTIFYPROC(int handle, BASSEncodeNotify status, IntPtr user);
    public delegate bool ENCODECLIENTPROC(int handle, bool connect, string client, IntPtr headers, IntPtr user);
    public delegate void ENCODEPROC(int handle, int channel, IntPtr buffer, int length, IntPtr user);

    /// <summary>Encoder state only: a PCM encoder writes the file's WAV header; command-line
    /// encoders and the server are recorded but run nothing.</summary>
    public static class BassEnc
    {
        sealed class Encoder { internal int Channel; internal string Target; internal bool Paused; internal ENCODENOTIFYPROC Notify; internal IntPtr User; internal string Port; }
        static readonly Dictionary<int, Encoder> encoders = new Dictionary<int, Encoder>();

        public static int BASS_Encode_Start(int handle, string cmdline, BASSEncode flags, ENCODEPROC proc, IntPtr user)
        {
            var c = Bass.Get(handle);
            if (c == null) return 0;
            if ((flags & BASSEncode.BASS_ENCODE_PCM) != 0)
            {
                try
                {
                    using (var w = new NAudio.Wave.WaveFileWriter(cmdline, NAudio.Wave.WaveFormat.CreateIeeeFloatWaveFormat(c.Freq, c.Chans))) { }
                }
                catch (Exception) { return Bass.Fail(BASSError.BASS_ERROR_FILEOPEN); }
            }
            int h = Bass.NewHandle();
            lock (encoders) encoders[h] = new Encoder { Channel = handle, Target = cmdline, Paused = (flags & BASSEncode.BASS_ENCODE_PAUSE) != 0 };
            Bass.Ok();
            return h;
        }

        public static int BASS_Encode_ServerInit(int handle, string port, int buffer, int burst, int flags, ENCODECLIENTPROC proc, IntPtr user)
        {
            Encoder e;
            lock (encoders) encoders.TryGetValue(handle, out e);
            if (e == null) return Bass.Fail(BASSError.BASS_ERROR_HANDLE);
            int p;
            if (!int.TryParse(port, out p)) return Bass.Fail(BASSError.BASS_ERROR_ILLPARAM);
            e.Port = port;
            Bass.Ok();
            return p;
        }

        public static bool BASS_Encode_SetNotify(int handle, ENCODENOTIFYPROC proc, IntPtr user)
        {
            Encoder e;
            lock (encoders) encoders.TryGetValue(handle, out e);
            if (e == null) return Bass.Error(BASSError.BASS_ERROR_HANDLE);
            e.Notify = proc; e.User = user;
            return Bass.Ok();
        }

        /// <summary>Takes an encoder handle or the channel handle (all its encoders).</summary>
        public static bool BASS_Encode_SetPaused(int handle, bool paused)
        {
            List<Encoder> list;
            lock (encoders) list = encoders.Where(e => e.Key == handle || e.Value.Channel == handle).Select(e => e.Value).ToList();
            if (list.Count == 0) return Bass.Error(BASSError.BASS_ERROR_HANDLE);
            foreach (var e in list) e.Paused = paused;
            return Bass.Ok();
        }

        public static bool BASS_Encode_Stop(int handle)
        {
            List<KeyValuePair<int, Encoder>> list;
            lock (encoders)
            {
                list = encoders.Where(e => e.Key == handle || e.Value.Channel == handle).ToList();
                foreach (var e in list) encoders.Remove(e.Key);
            }
            if (list.Count == 0) return Bass.Error(BASSError.BASS_ERROR_HANDLE);
            foreach (var e in list) e.Value.Notify?.Invoke(e.Key, BASSEncodeNotify.BASS_ENCODE_NOTIFY_FREE, e.Value.User);
            return Bass.Ok();
        }
    }
}

namespace Un4seen.Bass.AddOn.Tags
{
    /// <summary>Tags of a file; read from ID3v2/ID3v1 tags in the file's content.</summary>
    public class TAG_INFO
    {
        public string title = string.Empty, artist = string.Empty, album = string.Empty, albumartist = string.Empty;
        public string genre = string.Empty, year = string.Empty, comment = string.Empty;
        public string[] NativeTags = new string[0];
        readonly List<byte[]> pictures = new List<byte[]>();

        public TAG_INFO() { }
        public TAG_INFO(string FileName) { title = Path.GetFileNameWithoutExtension(FileName ?? string.Empty); }

        public int PictureCount { get { return pictures.Count; } }
        public System.Drawing.Image PictureGet(int i)
        {
            if (i < 0 || i >= pictures.Count) return null;
            try { return System.Drawing.Image.FromStream(new MemoryStream(pictures[i])); } catch (Exception) { return null; }
        }

        /// <summary>META tags of a web stream: "StreamTitle='Artist - Title';..."</summary>
        public bool UpdateFromMETA(IntPtr data, bool utf8, bool multiple)
        {
            if (data == IntPtr.Zero) return false;
            string meta = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(data);
            if (string.IsNullOrEmpty(meta)) return false;
            NativeTags = meta.Split(';').Where(s => s.Length > 0).ToArray();
            foreach (var t in NativeTags)
            {
                if (!t.StartsWith("StreamTitle=")) continue;
                string v = t.Substring(12).Trim('\'');
                int dash = v.IndexOf(" - ");
                if (dash >= 0) { artist = v.Substring(0, dash); title = v.Substring(dash + 3); } else title = v;
                return true;
            }
            return false;
        }

        internal void ReadFile(string file)
        {
            byte[] data = File.ReadAllBytes(file);
            var native = new List<string>();
            if (data.Length > 10 && data[0] == 'I' && data[1] == 'D' && data[2] == '3')
            {
                int ver = data[3];
                int size = (data[6] << 21) | (data[7] << 14) | (data[8] << 7) | data[9];
                int p = 10, end = Math.Min(data.Length, 10 + size);
                while (p + 10 <= end && data[p] != 0)
                {
                    string id = Encoding.ASCII.GetString(data, p, 4);
                    int fs = ver >= 4 ? (data[p + 4] << 21) | (data[p + 5] << 14) | (data[p + 6] << 7) | data[p + 7]
                                      : (data[p + 4] << 24) | (data[p + 5] << 16) | (data[p + 6] << 8) | data[p + 7];
                    p += 10;
                    if (fs <= 0 || p + fs > end) break;
                    if (id == "APIC") pictures.Add(Picture(data, p, fs));
                    else if (id[0] == 'T' || id == "COMM")
                    {
                        string v = Text(data, id == "COMM" ? p + 4 : p + 1, id == "COMM" ? fs - 4 : fs - 1, data[p]);
                        if (id == "COMM") { int z = v.IndexOf('\0'); if (z >= 0) v = v.Substring(z + 1); }
                        native.Add(id + "=" + v);
                        switch (id)
                        {
                            case "TIT2": title = v; break;
                            case "TPE1": artist = v; break;
                            case "TALB": album = v; break;
                            case "TPE2": albumartist = v; break;
                            case "TCON": genre = v; break;
                            case "TYER": case "TDRC": year = v; break;
                            case "COMM": comment = v; break;
                        }
                    }
                    p += fs;
                }
            }
            else if (data.Length >= 128 && data[data.Length - 128] == 'T' && data[data.Length - 127] == 'A' && data[data.Length - 126] == 'G')
            {
                int o = data.Length - 128;
                Func<int, int, string> f = (a, n) => Encoding.GetEncoding(28591).GetString(data, o + a, n).TrimEnd('\0', ' ');
                title = f(3, 30); artist = f(33, 30); album = f(63, 30); year = f(93, 4); comment = f(97, 30);
                native.Add("ID3v1");
            }
            NativeTags = native.ToArray();
        }

        static string Text(byte[] d, int p, int n, byte enc)
        {
            if (n <= 0) return string.Empty;
            Encoding e = enc == 1 ? Encoding.Unicode : enc == 2 ? Encoding.BigEndianUnicode : enc == 3 ? Encoding.UTF8 : Encoding.GetEncoding(28591);
            if (enc == 1 && n >= 2 && d[p] == 0xFE && d[p + 1] == 0xFF) e = Encoding.BigEndianUnicode;
            return e.GetString(d, p, n).Trim('\uFEFF', '\0');
        }

        static byte[] Picture(byte[] d, int p, int n)
        {
            int end = p + n, q = p + 1;
            while (q < end && d[q] != 0) q++;             // MIME type
            q += 2;                                        // picture type
            int step = d[p] == 1 || d[p] == 2 ? 2 : 1;
            while (q + step <= end && !(d[q] == 0 && (step == 1 || d[q + 1] == 0))) q += step;   // description
            q += step;
            return q < end ? d.Skip(q).Take(end - q).ToArray() : new byte[0];
        }
    }

    public static class BassTags
    {
        public static TAG_INFO BASS_TAG_GetFromFile(string file, bool setDefaultTitle, bool prescan)
        {
            if (!File.Exists(file)) return null;
            var t = new TAG_INFO(file);
            if (!setDefaultTitle) t.title = string.Empty;
            try { t.ReadFile(file); } catch (IOException) { return null; }
            return t;
        }

        public static bool BASS_TAG_GetFromURL(int stream, TAG_INFO tags)
        {
            return Bass.Get(stream) != null && tags.UpdateFromMETA(Bass.BASS_ChannelGetTags(stream, BASSTag.BASS_TAG_META), false, true);
        }
    }
}

namespace Un4seen.Bass.AddOn.Vst
{
    public enum BASSVSTDsp { BASS_VST_DEFAULT = 0 }

    public sealed class BASS_VST_INFO
    {
        public string effectName = string.Empty; public int chansIn; public int chansOut; public bool hasEditor; public int editorWidth; public int editorHeight;
    }

    public sealed class BASS_VST_PARAM_INFO
    {
        public string name = string.Empty; public string unit = string.Empty; public string display = string.Empty; public float defaultValue;
    }

    /// <summary>VST host stand-in: a plug-in file that exists gets a handle, a stereo in/out
    /// effect without editor, with three parameters at 0.5; no plug-in code is loaded.</summary>
    public static class BassVst
    {
        sealed class Plugin { internal int Channel; internal string File; internal int Scope; internal readonly Dictionary<int, float> Params = new Dictionary<int, float> { { 0, 0.5f }, { 1, 0.5f }, { 2, 0.5f } }; }
        static readonly Dictionary<int, Plugin> plugins = new Dictionary<int, Plugin>();

        static Plugin Find(int h) { Plugin p; lock (plugins) plugins.TryGetValue(h, out p); if (p == null) Bass.Fail(BASSError.BASS_ERROR_HANDLE); return p; }

        public static int BASS_VST_ChannelSetDSP(int chan, string dllFile, BASSVSTDsp flags, int priority)
        {
            if (chan != 0 && Bass.Get(chan) == null) return 0;
            if (!File.Exists(dllFile)) return Bass.Fail(BASSError.BASS_ERROR_FILEOPEN);
            int h = Bass.NewHandle();
            lock (plugins) plugins[h] = new Plugin { Channel = chan, File = dllFile };
            Bass.Ok();
            return h;
        }
        public static bool BASS_VST_ChannelRemoveDSP(int chan, int vstHandle)
        {
            var p = Find(vstHandle);
            return p != null && (p.Channel == chan ? Bass.Ok() : Bass.Error(BASSError.BASS_ERROR_HANDLE));
        }
        public static bool BASS_VST_ChannelFree(int vstHandle) { lock (plugins) return plugins.Remove(vstHandle) ? Bass.Ok() : Bass.Error(BASSError.BASS_ERROR_HANDLE); }

        public static bool BASS_VST_GetInfo(int vstHandle, BASS_VST_INFO ret)
        {
            var p = Find(vstHandle);
            if (p == null) return false;
            ret.effectName = Path.GetFileNameWithoutExtension(p.File);
            ret.chansIn = 2; ret.chansOut = 2; ret.hasEditor = false;
            return Bass.Ok();
        }
        public static BASS_VST_INFO BASS_VST_GetInfo(int vstHandle)
        {
            var i = new BASS_VST_INFO();
            return BASS_VST_GetInfo(vstHandle, i) ? i : null;
        }
        public static int BASS_VST_GetParamCount(int vstHandle) { var p = Find(vstHandle); return p == null ? 0 : p.Params.Count; }
        public static float BASS_VST_GetParam(int vstHandle, int paramIndex) { var p = Find(vstHandle); float v = -1; if (p != null) p.Params.TryGetValue(paramIndex, out v); return v; }
        public static bool BASS_VST_SetParam(int vstHandle, int paramIndex, float value)
        {
            var p = Find(vstHandle);
            if (p == null || !p.Params.ContainsKey(paramIndex)) return Bass.Error(BASSError.BASS_ERROR_ILLPARAM);
            p.Params[paramIndex] = value;
            return Bass.Ok();
        }
        public static BASS_VST_PARAM_INFO BASS_VST_GetParamInfo(int vstHandle, int paramIndex)
        {
            var i = new BASS_VST_PARAM_INFO();
            return BASS_VST_GetParamInfo(vstHandle, paramIndex, i) ? i : null;
        }
        public static bool BASS_VST_GetParamInfo(int vstHandle, int paramIndex, BASS_VST_PARAM_INFO ret)
        {
            var p = Find(vstHandle);
            if (p == null || !p.Params.ContainsKey(paramIndex)) return Bass.Error(BASSError.BASS_ERROR_ILLPARAM);
            ret.name = "Param" + paramIndex; ret.display = p.Params[paramIndex].ToString(System.Globalization.CultureInfo.InvariantCulture);
            return Bass.Ok();
        }
        public static string[] BASS_VST_GetProgramNames(int vstHandle) { return Find(vstHandle) == null ? null : new string[0]; }
        public static bool BASS_VST_SetScope(int vstHandle, int scope) { var p = Find(vstHandle); if (p == null) return false; p.Scope = scope; return Bass.Ok(); }
        public static bool BASS_VST_EmbedEditor(int vstHandle, IntPtr parentWindow) { return Find(vstHandle) != null && Bass.Error(BASSError.BASS_ERROR_ILLPARAM); }
    }
}

namespace Un4seen.Bass.AddOn.Cd
{
    /// <summary>CD audio stand-in: no drive, every call fails.</summary>
    public static class BassCd
    {
        public static int BASS_CD_StreamCreateFile(string file, BASSFlag flags) { return Bass.Fail(BASSError.BASS_ERROR_FILEOPEN); }
        public static int BASS_CD_StreamGetTrack(int handle) { return Bass.Get(handle) == null ? -1 : 0; }
        public static double BASS_CD_GetTrackLengthSeconds(int drive, int track) { Bass.Fail(BASSError.BASS_ERROR_ILLPARAM); return -1; }
    }
}

namespace Un4seen.Bass.Misc
{
    /// <summary>Peak meter DSP: measures what flows through the channel (silence here) and
    /// notifies every UpdateTime seconds while started.</summary>
    public sealed class DSP_PeakLevelMeter
    {
        System.Threading.Timer timer;
        public DSP_PeakLevelMeter(int channel, int priority) { ChannelHandle = channel; }
        public int ChannelHandle { get; set; }
        public bool CalcRMS { get; set; }
        public float UpdateTime { get; set; } = 0.1f;
        public int LevelL { get; private set; }
        public event EventHandler Notification;

        public bool Start()
        {
            if (Bass.Get(ChannelHandle) == null) return false;
            int ms = Math.Max(1, (int)(UpdateTime * 1000));
            Stop();
            timer = new System.Threading.Timer(s => { LevelL = 0; Notification?.Invoke(this, EventArgs.Empty); }, null, ms, ms);
            return true;
        }
        public bool Stop()
        {
            var t = timer; timer = null;
            if (t != null) t.Dispose();
            return true;
        }
    }

    /// <summary>IIR delay DSP: keeps its settings; the sound engine stand-in processes nothing.</summary>
    public sealed class DSP_IIRDelay
    {
        public DSP_IIRDelay(int channel, int priority, float maxDelay) { }
        public double DelaySeconds { get; set; }
        public double WetDry { get; set; } = 0.5;
        public double Feedback { get; set; } = 0.5;
        public bool IsBypassed { get; private set; }
        public void SetBypass(bool bypass) { IsBypassed = bypass; }
        public void Reset() { }
    }
}
