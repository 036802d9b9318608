// Stand-in for the BASS audio engine (Bass.Net 2.4 API surface, namespace Un4seen.Bass): no sound
// is produced. It keeps what it is told - handles, attributes, effect parameters, positions,
// lengths, syncs and mixer links - and moves positions forward when data is pulled from a stream.
// Lengths of files come from their content (NAudio). Only the members the audio server calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Un4seen.Bass
{
    [Flags]
    public enum BASSFlag
    {
        BASS_DEFAULT = 0, BASS_SAMPLE_FLOAT = 0x100, BASS_MUSIC_DECODE = 0x200000, BASS_STREAM_DECODE = 0x200000,
        BASS_STREAM_PRESCAN = 0x20000, BASS_STREAM_STATUS = 0x800000, BASS_MIXER_NONSTOP = 0x20000,
        BASS_MIXER_RESUME = 0x1000, BASS_MIXER_MATRIX = 0x10000, BASS_MIXER_DOWNMIX = 0x400000
    }
    public enum BASSAttribute { BASS_ATTRIB_VOL = 2, BASS_ATTRIB_PAN = 3, BASS_ATTRIB_TEMPO_PITCH = 0x10001 }
    public enum BASSConfig { BASS_CONFIG_UPDATEPERIOD = 6, BASS_CONFIG_FLOATDSP = 24, BASS_CONFIG_NET_PLAYLIST = 21, BASS_CONFIG_NET_AGENT = 16 }
    [Flags] public enum BASSInit { BASS_DEVICE_DEFAULT = 0 }
    public enum BASSError
    {
        BASS_OK = 0, BASS_ERROR_FILEOPEN = 2, BASS_ERROR_HANDLE = 5, BASS_ERROR_FILEFORM = 41, BASS_ERROR_CODEC = 44,
        BASS_ERROR_ILLPARAM = 20, BASS_ERROR_NONET = 32, BASS_ERROR_TIMEOUT = 40, BASS_ERROR_BUSY = 46, BASS_ERROR_UNKNOWN = -1
    }
    [Flags] public enum BASSSync { BASS_SYNC_END = 2, BASS_SYNC_META = 4, BASS_SYNC_SLIDE = 5, BASS_SYNC_MIXTIME = 0x40000000 }
    public enum BASSActive { BASS_ACTIVE_STOPPED = 0, BASS_ACTIVE_PLAYING = 1, BASS_ACTIVE_PAUSED = 3 }
    public enum BASSMode { BASS_POS_BYTE = 0 }
    public enum BASSTag { BASS_TAG_META = 5 }
    public enum BASSFXType { BASS_FX_BFX_PEAKEQ = 0x10004, BASS_FX_BFX_DAMP = 0x10008, BASS_FX_BFX_COMPRESSOR2 = 0x10011, BASS_FX_BFX_BQF = 0x10013 }
    [Flags] public enum BASSFXChan { BASS_BFX_CHANALL = -1 }

    public delegate void SYNCPROC(int handle, int channel, int data, IntPtr user);
    public delegate int STREAMPROC(int handle, IntPtr buffer, int length, IntPtr user);

    public sealed class BASS_CHANNELINFO
    {
        public int chans;
    }

    public sealed class BASS_DX8_COMPRESSOR { }

    public static class BassNet
    {
        public static void Registration(string eMail, string registrationKey) { }
    }

    /// <summary>State of one handle: a file/URL stream, mixer, split stream or push stream.</summary>
    internal sealed class Channel
    {
        internal int Handle;
        internal int Freq;
        internal int Chans;
        internal BASSFlag Flags;
        internal long Length = -1;
        internal long Pos;
        internal string File;
        internal int Mixer;            // mixer this channel is plugged into
        internal int Source;           // source of a split stream / tempo stream
        internal bool Paused;
        internal bool Locked;
        internal float[,] Matrix;
        internal STREAMPROC Proc;       // user stream: the callback writes the data
        internal IntPtr User;
        internal readonly List<int> Sources = new List<int>();
        internal double Read;           // seconds read so far, shared by all consumers
        internal readonly Dictionary<int, double> Served = new Dictionary<int, double>();   // seconds each consumer took
        internal readonly Dictionary<BASSAttribute, float> Attributes = new Dictionary<BASSAttribute, float>();
        internal readonly Dictionary<BASSAttribute, DateTime> SlideEnd = new Dictionary<BASSAttribute, DateTime>();
        internal readonly Dictionary<int, object> FX = new Dictionary<int, object>();
        internal readonly Dictionary<int, Sync> Syncs = new Dictionary<int, Sync>();
        internal long BytesPerSecond { get { return (long)Math.Max(1, Freq) * Math.Max(1, Chans) * 4; } }
    }

    internal sealed class Sync
    {
        internal BASSSync Type; internal long Param; internal SYNCPROC Proc; internal IntPtr User; internal bool Fired;
    }

    public static class Bass
    {
        internal static readonly object Lock = new object();
        internal static readonly Dictionary<int, Channel> Channels = new Dictionary<int, Channel>();
        static readonly Dictionary<int, int> fxOwner = new Dictionary<int, int>();
        static readonly Dictionary<int, Dictionary<int, object>> peakBands = new Dictionary<int, Dictionary<int, object>>();
        static int nextHandle = 0x10000;
        [ThreadStatic] static BASSError lastError;

        internal static int NewHandle() { lock (Lock) return ++nextHandle; }

        internal static int Fail(BASSError e) { lastError = e; return 0; }
        internal static bool Ok() { lastError = BASSError.BASS_OK; return true; }
        internal static bool Error(BASSError e) { lastError = e; return false; }

        internal static Channel Get(int handle)
        {
            lock (Lock)
            {
                Channel c;
                Channels.TryGetValue(handle, out c);
                if (c == null) lastError = BASSError.BASS_ERROR_HANDLE;
                return c;
            }
        }

        internal static int Create(int freq, int chans, BASSFlag flags, long length, string file)
        {
            var c = new Channel { Handle = NewHandle(), Freq = freq, Chans = chans, Flags = flags, Length = length, File = file };
            c.Attributes[BASSAttribute.BASS_ATTRIB_VOL] = 1f;
            c.Attributes[BASSAttribute.BASS_ATTRIB_PAN] = 0f;
            lock (Lock) Channels[c.Handle] = c;
            Ok();
            return c.Handle;
        }

        public static BASSError BASS_ErrorGetCode() { return lastError; }

        public static bool BASS_Init(int device, int freq, BASSInit flags, IntPtr win)
        {
            return Ok();
        }
        public static bool BASS_Free() { return Ok(); }
        public static bool BASS_Stop() { return Ok(); }
        public static bool BASS_SetConfig(BASSConfig option, int newValue) { return Ok(); }
        public static bool BASS_SetConfig(BASSConfig option, bool newValue) { return Ok(); }
        public static bool BASS_SetConfigPtr(BASSConfig option, IntPtr newValue) { return Ok(); }

        /// <summary>Codec plug-ins: a plug-in file that exists beside the program is "loaded".</summary>
        public static int BASS_PluginLoad(string file)
        {
            if (!System.IO.File.Exists(file)) return Fail(BASSError.BASS_ERROR_FILEOPEN);
            Ok();
            return NewHandle();
        }

        public static int BASS_StreamCreateFile(string file, long offset, long length, BASSFlag flags)
        {
            if (!System.IO.File.Exists(file)) return Fail(BASSError.BASS_ERROR_FILEOPEN);
            AudioFileInfo info = AudioFileInfo.Read(file);
            if (info == null) return Fail(BASSError.BASS_ERROR_FILEFORM);
            // Decoded to float: the byte length is that of the float samples.
            long bytes = (long)(info.Seconds * info.Freq) * info.Chans * 4;
            return Create(info.Freq, info.Chans, flags, bytes, file);
        }

        /// <summary>User stream: its data comes from the callback when pulled.</summary>
        public static int BASS_StreamCreate(int freq, int chans, BASSFlag flags, STREAMPROC proc, IntPtr user)
        {
            if (proc == null || freq <= 0 || chans <= 0) return Fail(BASSError.BASS_ERROR_ILLPARAM);
            int h = Create(freq, chans, flags, -1, null);
            Channels[h].Proc = proc;
            Channels[h].User = user;
            return h;
        }

        public static int BASS_StreamCreateURL(string url, int offset, BASSFlag flags, DOWNLOADPROC proc, IntPtr user)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri)) return Fail(BASSError.BASS_ERROR_FILEOPEN);
            AudioFileInfo info;
            try
            {
                // Opens the connection and reads the format from the first MP3 frames the station
                // sends; the stream itself has no end.
                var req = System.Net.WebRequest.Create(uri);
                req.Timeout = 5000;
                using (var resp = req.GetResponse())
                {
                    var stream = resp.GetResponseStream();
                    var head = new byte[16384];
                    int n = 0, r;
                    while (n < head.Length && (r = stream.Read(head, n, head.Length - n)) > 0) n += r;
                    info = AudioFileInfo.ReadMp3(new MemoryStream(head, 0, n));
                }
            }
            catch (System.Net.WebException) { return Fail(BASSError.BASS_ERROR_NONET); }
            catch (Exception) { return Fail(BASSError.BASS_ERROR_FILEOPEN); }
            if (info == null) return Fail(BASSError.BASS_ERROR_FILEFORM);
            return Create(info.Freq, info.Chans, flags, -1, url);
        }

        public static bool BASS_StreamFree(int handle)
        {
            lock (Lock)
            {
                Channel c;
                if (!Channels.TryGetValue(handle, out c)) return Error(BASSError.BASS_ERROR_HANDLE);
                Channels.Remove(handle);
                foreach (var fx in c.FX.Keys) fxOwner.Remove(fx);
                Channel m;
                if (c.Mixer != 0 && Channels.TryGetValue(c.Mixer, out m)) m.Sources.Remove(handle);
                foreach (var s in c.Sources) { Channel sc; if (Channels.TryGetValue(s, out sc) && sc.Mixer == handle) sc.Mixer = 0; }
                return Ok();
            }
        }

        /// <summary>Push stream: adding no data returns the amount queued, which is none here.</summary>
        public static int BASS_StreamPutData(int handle, IntPtr buffer, int length)
        {
            if (Get(handle) == null) return -1;
            Ok();
            return 0;
        }

        public static BASS_CHANNELINFO BASS_ChannelGetInfo(int handle)
        {
            var c = Get(handle);
            if (c == null) return null;
            Ok();
            return new BASS_CHANNELINFO { chans = c.Chans };
        }

        public static long BASS_ChannelGetLength(int handle)
        {
            var c = Get(handle);
            if (c == null) return -1;
            if (c.Length < 0 && c.Source != 0)
            {
                var s = Get(c.Source);
                if (s != null && s.Length >= 0) return s.Length * c.Chans / Math.Max(1, s.Chans);
            }
            Ok();
            return c.Length;
        }

        public static long BASS_ChannelGetPosition(int handle)
        {
            var c = Get(handle);
            if (c == null) return -1;
            Ok();
            return c.Pos;
        }

        public static bool BASS_ChannelSetPosition(int handle, long pos)
        {
            var c = Get(handle);
            if (c == null) return false;
            if (pos < 0 || (c.Length >= 0 && pos > c.Length)) return Error(BASSError.BASS_ERROR_ILLPARAM);
            c.Pos = pos;
            foreach (var s in c.Syncs.Values) s.Fired = false;
            return Ok();
        }

        public static bool BASS_ChannelSetPosition(int handle, double seconds)
        {
            var c = Get(handle);
            if (c == null) return false;
            return BASS_ChannelSetPosition(handle, (long)(seconds * c.BytesPerSecond));
        }

        public static double BASS_ChannelBytes2Seconds(int handle, long pos)
        {
            var c = Get(handle);
            if (c == null) return -1;
            Ok();
            return (double)pos / c.BytesPerSecond;
        }
        public static long BASS_ChannelSeconds2Bytes(int handle, double pos)
        {
            var c = Get(handle);
            if (c == null) return -1;
            Ok();
            long b = (long)(pos * c.BytesPerSecond);
            return b - b % (4 * Math.Max(1, c.Chans));
        }

        public static BASSActive BASS_ChannelIsActive(int handle)
        {
            var c = Get(handle);
            if (c == null) return BASSActive.BASS_ACTIVE_STOPPED;
            Ok();
            if (c.Paused) return BASSActive.BASS_ACTIVE_PAUSED;
            if (c.Length >= 0 && c.Pos >= c.Length) return BASSActive.BASS_ACTIVE_STOPPED;
            return BASSActive.BASS_ACTIVE_PLAYING;
        }

        public static bool BASS_ChannelLock(int handle, bool state)
        {
            var c = Get(handle);
            if (c == null) return false;
            c.Locked = state;
            return Ok();
        }

        public static bool BASS_ChannelSetAttribute(int handle, BASSAttribute attrib, float value)
        {
            var c = Get(handle);
            if (c == null) return false;
            lock (Lock) { c.Attributes[attrib] = value; c.SlideEnd.Remove(attrib); }
            return Ok();
        }
        public static bool BASS_ChannelGetAttribute(int handle, BASSAttribute attrib, ref float value)
        {
            var c = Get(handle);
            if (c == null) return false;
            lock (Lock) { if (!c.Attributes.TryGetValue(attrib, out value)) return Error(BASSError.BASS_ERROR_ILLPARAM); }
            return Ok();
        }

        /// <summary>The value is reached after the given time; a negative volume slides to 0 and
        /// then stops the channel. SLIDE syncs fire at the end.</summary>
        public static bool BASS_ChannelSlideAttribute(int handle, BASSAttribute attrib, float value, int time)
        {
            var c = Get(handle);
            if (c == null) return false;
            bool stop = attrib == BASSAttribute.BASS_ATTRIB_VOL && value < 0;
            DateTime end = DateTime.UtcNow.AddMilliseconds(Math.Max(0, time));
            lock (Lock) c.SlideEnd[attrib] = end;
            Task.Delay(Math.Max(0, time)).ContinueWith(t =>
            {
                List<Sync> fire;
                lock (Lock)
                {
                    DateTime e;
                    if (!Channels.ContainsKey(handle) || !c.SlideEnd.TryGetValue(attrib, out e) || e != end) return;
                    c.SlideEnd.Remove(attrib);
                    c.Attributes[attrib] = stop ? 0f : value;
                    if (stop) c.Pos = c.Length >= 0 ? c.Length : c.Pos;
                    fire = c.Syncs.Where(s => (s.Value.Type & ~BASSSync.BASS_SYNC_MIXTIME) == BASSSync.BASS_SYNC_SLIDE).Select(s => s.Value).ToList();
                }
                foreach (var s in fire) s.Proc?.Invoke(0, handle, (int)attrib, s.User);
            });
            return Ok();
        }
        public static bool BASS_ChannelIsSliding(int handle, BASSAttribute attrib)
        {
            var c = Get(handle);
            if (c == null) return false;
            lock (Lock) return c.SlideEnd.ContainsKey(attrib);
        }

        public static int BASS_ChannelSetSync(int handle, BASSSync type, long param, SYNCPROC proc, IntPtr user)
        {
            var c = Get(handle);
            if (c == null) return 0;
            int h = NewHandle();
            lock (Lock) c.Syncs[h] = new Sync { Type = type, Param = param, Proc = proc, User = user };
            Ok();
            return h;
        }
        public static bool BASS_ChannelRemoveSync(int handle, int sync)
        {
            var c = Get(handle);
            if (c == null) return false;
            lock (Lock) return c.Syncs.Remove(sync) ? Ok() : Error(BASSError.BASS_ERROR_HANDLE);
        }

        public static IntPtr BASS_ChannelGetTags(int handle, BASSTag tags)
        {
            Get(handle);
            return IntPtr.Zero;     // a stream of the stand-in carries no META tags
        }

        public static int BASS_ChannelSetFX(int handle, BASSFXType type, int priority)
        {
            var c = Get(handle);
            if (c == null) return 0;
            object par = null;
            switch (type)
            {
                case BASSFXType.BASS_FX_BFX_BQF: par = new Un4seen.Bass.AddOn.Fx.BASS_BFX_BQF(); break;
                case BASSFXType.BASS_FX_BFX_PEAKEQ: par = new Un4seen.Bass.AddOn.Fx.BASS_BFX_PEAKEQ(); break;
                case BASSFXType.BASS_FX_BFX_DAMP: par = new Un4seen.Bass.AddOn.Fx.BASS_BFX_DAMP(); break;
                case BASSFXType.BASS_FX_BFX_COMPRESSOR2: par = new Un4seen.Bass.AddOn.Fx.BASS_BFX_COMPRESSOR2(); break;
                default: return Fail(BASSError.BASS_ERROR_ILLPARAM);
            }
            int h = NewHandle();
            lock (Lock) { c.FX[h] = par; fxOwner[h] = handle; }
            Ok();
            return h;
        }
        public static bool BASS_ChannelRemoveFX(int handle, int fx)
        {
            var c = Get(handle);
            if (c == null) return false;
            lock (Lock) { fxOwner.Remove(fx); peakBands.Remove(fx); return c.FX.Remove(fx) ? Ok() : Error(BASSError.BASS_ERROR_HANDLE); }
        }

        static object FxParams(int fx)
        {
            lock (Lock)
            {
                int owner;
                Channel c;
                if (fxOwner.TryGetValue(fx, out owner) && Channels.TryGetValue(owner, out c)) return c.FX[fx];
                return null;
            }
        }
        static void CopyFields(object from, object to)
        {
            foreach (FieldInfo f in to.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) f.SetValue(to, f.GetValue(from));
        }
        public static bool BASS_FXSetParameters(int handle, object par) { return FxParameters(handle, par, true); }
        public static bool BASS_FXGetParameters(int handle, object par) { return FxParameters(handle, par, false); }

        /// <summary>Copies the parameters into the effect (set) or out of it; a peaking EQ keeps one
        /// parameter set per band (lBand).</summary>
        static bool FxParameters(int handle, object par, bool set)
        {
            object stored = FxParams(handle);
            if (stored == null) return Error(BASSError.BASS_ERROR_HANDLE);
            if (par == null || par.GetType() != stored.GetType()) return Error(BASSError.BASS_ERROR_ILLPARAM);
            lock (Lock)
            {
                var eq = par as Un4seen.Bass.AddOn.Fx.BASS_BFX_PEAKEQ;
                if (eq != null)
                {
                    Dictionary<int, object> bands;
                    if (!peakBands.TryGetValue(handle, out bands)) peakBands[handle] = bands = new Dictionary<int, object>();
                    if (!bands.TryGetValue(eq.lBand, out stored))
                    {
                        if (!set) return Error(BASSError.BASS_ERROR_ILLPARAM);
                        bands[eq.lBand] = stored = new Un4seen.Bass.AddOn.Fx.BASS_BFX_PEAKEQ();
                    }
                }
                if (set) CopyFields(par, stored); else CopyFields(stored, par);
            }
            return Ok();
        }

        /// <summary>Pulls decoded data (silence) from a stream. Mixers pull the same time span from
        /// their sources, split streams from their source; a source is read once for a span of
        /// time and shared by all its consumers. The position moves on and END syncs fire at the
        /// end.</summary>
        public static int BASS_ChannelGetData(int handle, IntPtr buffer, int length)
        {
            var c = Get(handle);
            if (c == null) return -1;
            if (buffer != IntPtr.Zero) System.Runtime.InteropServices.Marshal.Copy(new byte[length], 0, buffer, length);
            return Pull(c, length, 0);
        }

        internal static int Pull(Channel c, int length, int depth)
        {
            if (depth > 32) return 0;
            List<Channel> sources;
            List<Sync> fire = new List<Sync>();
            int got;
            lock (Lock)
            {
                long n = length;
                if (c.Length >= 0) n = Math.Max(0, Math.Min(n, c.Length - c.Pos));
                bool mixerNonstop = (c.Flags & BASSFlag.BASS_MIXER_NONSTOP) != 0 || c.Sources.Count != 0;
                if (c.Paused) n = 0;
                c.Pos += n;
                got = (int)n;
                if (c.Length >= 0 && c.Pos >= c.Length)
                    fire.AddRange(c.Syncs.Values.Where(s => (s.Type & ~BASSSync.BASS_SYNC_MIXTIME) == BASSSync.BASS_SYNC_END && !s.Fired));
                foreach (var s in fire) s.Fired = true;
                sources = c.Sources.Select(h => { Channel x; Channels.TryGetValue(h, out x); return x; }).Where(x => x != null && !x.Paused).ToList();
                Channel src;
                if (c.Source != 0 && Channels.TryGetValue(c.Source, out src)) sources.Add(src);
            }
            if (c.Proc != null && got > 0)
            {
                IntPtr buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(got);
                try { c.Proc(c.Handle, buffer, got, c.User); }
                finally { System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer); }
            }
            double seconds = (double)length / c.BytesPerSecond;
            foreach (var s in sources)
            {
                // The consumer takes its span; the source reads on only as far as the consumer
                // furthest ahead. A consumer lags at most one span, so a new one starts where the source is.
                long bytes;
                lock (Lock)
                {
                    double served;
                    s.Served.TryGetValue(c.Handle, out served);
                    served = Math.Max(served, s.Read - seconds) + seconds;
                    s.Served[c.Handle] = served;
                    bytes = (long)(served * s.BytesPerSecond) - (long)(s.Read * s.BytesPerSecond);
                    s.Read = Math.Max(s.Read, served);
                }
                if (bytes > 0) Pull(s, (int)bytes, depth + 1);
            }
            foreach (var s in fire) s.Proc?.Invoke(0, c.Handle, 0, s.User);
            return got;
        }
    }

    public delegate void DOWNLOADPROC(IntPtr buffer, int length, IntPtr user);

    public static class Utils
    {
        public static double DBToLevel(double dB, double maxLevel) { return Math.Pow(10.0, dB / 20.0) * maxLevel; }
        public static double LevelToDB(double level, double maxLevel) { return level <= 0 ? -100.0 : 20.0 * Math.Log10(level / maxLevel); }
        public static int HighWord32(int dWord) { return (dWord >> 16) & 0xFFFF; }
        public static int LowWord32(int dWord) { return dWord & 0xFFFF; }
        public static string IntPtrAsStringAnsi(IntPtr ansiPtr) { return ansiPtr == IntPtr.Zero ? null : System.Runtime.InteropServices.Marshal.PtrToStringAnsi(ansiPtr); }

        /// <summary>Formats seconds: HH hours, MM minutes, SS seconds, FFF milliseconds; other
        /// characters are kept as they are.</summary>
        public static string FixTimespan(double seconds, string format)
        {
            var ts = TimeSpan.FromSeconds(Math.Max(0, seconds));
            // "HHMMSSFFF" gives "HH:MM:SS.fff": fields joined by ':', the fraction after a '.'.
            return format.Replace("HH", ((int)ts.TotalHours).ToString("00") + ":").Replace("MM", ts.Minutes.ToString("00") + ":")
                .Replace("SS", ts.Seconds.ToString("00") + ".").Replace("FFF", ts.Milliseconds.ToString("000")).TrimEnd(':', '.');
        }
    }

    /// <summary>Reads sample rate, channels and duration of a sound file from its content.</summary>
    internal sealed class AudioFileInfo
    {
        internal int Freq; internal int Chans; internal double Seconds;

        internal static AudioFileInfo Read(string file)
        {
            try
            {
                string ext = Path.GetExtension(file).ToLowerInvariant();
                if (ext == ".wav" || ext == ".wave" || ext == ".rf64")
                {
                    using (var r = new NAudio.Wave.WaveFileReader(file))
                        return new AudioFileInfo { Freq = r.WaveFormat.SampleRate, Chans = r.WaveFormat.Channels, Seconds = r.TotalTime.TotalSeconds };
                }
                using (var fs = File.OpenRead(file))
                    return ReadMp3(fs);
            }
            catch (Exception) { return null; }
        }

        /// <summary>MP3 data: format of the first frame, duration of all frames; null without a frame.</summary>
        internal static AudioFileInfo ReadMp3(Stream s)
        {
            NAudio.Wave.Id3v2Tag.ReadTag(s);
            AudioFileInfo info = null;
            double total = 0;
            NAudio.Wave.Mp3Frame frame;
            while ((frame = NAudio.Wave.Mp3Frame.LoadFromStream(s, false)) != null)
            {
                if (info == null) info = new AudioFileInfo { Freq = frame.SampleRate, Chans = frame.ChannelMode == NAudio.Wave.ChannelMode.Mono ? 1 : 2 };
                total += (double)frame.SampleCount / frame.SampleRate;
            }
            if (info != null) info.Seconds = total;
            return info;
        }
    }
}
