// Stand-in for the sound-card and MIDI libraries (Un4seen.BassAsio, Un4seen.BassWasapi,
// radio42.Multimedia.Midi). BassAsio offers one virtual card, "ASIO stand-in", whose started
// output channels are called by a clock thread every buffer period (channel 0 first), as a driver
// would; nothing is heard. WASAPI offers no device. MIDI offers one loopback port: what is sent to
// output 0 arrives at input 0. Called members only.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Un4seen.Bass;

namespace Un4seen.BassAsio
{
    [Flags] public enum BASSASIOInit { BASS_ASIO_THREAD = 1 }
    public enum BASSASIOFormat { BASS_ASIO_FORMAT_FLOAT = 19 }
    public enum BASSASIOError { BASS_OK = 0, BASS_ERROR_FORMAT = 6, BASS_ERROR_INIT = 8, BASS_ERROR_START = 9, BASS_ERROR_ALREADY = 14, BASS_ERROR_ILLPARAM = 20, BASS_ERROR_DEVICE = 23 }
    public delegate int ASIOPROC(bool input, int channel, IntPtr buffer, int length, IntPtr user);

    public sealed class BASS_ASIO_INFO
    {
        public string name; public int version; public int inputs; public int outputs; public int bufmin; public int bufmax; public int bufpref; public int bufgran;
    }
    public sealed class BASS_ASIO_DEVICEINFO
    {
        public string name; public string driver;
    }

    public static class BassAsio
    {
        internal const string CardName = "ASIO stand-in";
        internal const int Inputs = 2, Outputs = 2, BufPref = 480;
        sealed class Chan { internal ASIOPROC Proc; internal IntPtr User; internal BASSASIOFormat Format = BASSASIOFormat.BASS_ASIO_FORMAT_FLOAT; internal double Rate; }
        static bool initialized;
        static int current = -1;
        static double rate = 48000;
        static readonly SortedDictionary<int, Chan> outputs = new SortedDictionary<int, Chan>();
        static readonly SortedDictionary<int, Chan> inputs = new SortedDictionary<int, Chan>();
        static Thread clock;
        static volatile bool running;
        static BASSASIOError lastError;

        static bool Fail(BASSASIOError e) { lastError = e; return false; }
        static bool Ok() { lastError = BASSASIOError.BASS_OK; return true; }

        public static BASSASIOError BASS_ASIO_ErrorGetCode() { return lastError; }
        public static int BASS_ASIO_GetDeviceCount() { return 1; }
        public static BASS_ASIO_DEVICEINFO BASS_ASIO_GetDeviceInfo(int device)
        {
            if (device != 0) { Fail(BASSASIOError.BASS_ERROR_DEVICE); return null; }
            Ok();
            return new BASS_ASIO_DEVICEINFO { name = CardName, driver = "standin" };
        }
        public static bool BASS_ASIO_Init(int device, BASSASIOInit flags)
        {
            if (device != 0) return Fail(BASSASIOError.BASS_ERROR_DEVICE);
            if (initialized) return Fail(BASSASIOError.BASS_ERROR_ALREADY);
            initialized = true; current = device;
            return Ok();
        }
        public static bool BASS_ASIO_SetDevice(int device)
        {
            if (device != 0) return Fail(BASSASIOError.BASS_ERROR_DEVICE);
            if (!initialized) return Fail(BASSASIOError.BASS_ERROR_INIT);
            current = device;
            return Ok();
        }
        public static bool BASS_ASIO_GetInfo(BASS_ASIO_INFO info)
        {
            if (!initialized || current != 0) return Fail(BASSASIOError.BASS_ERROR_INIT);
            info.name = CardName; info.version = 1; info.inputs = Inputs; info.outputs = Outputs;
            info.bufmin = 64; info.bufmax = 4096; info.bufpref = BufPref; info.bufgran = -1;
            return Ok();
        }
        public static BASS_ASIO_INFO BASS_ASIO_GetInfo()
        {
            var i = new BASS_ASIO_INFO();
            return BASS_ASIO_GetInfo(i) ? i : null;
        }
        public static double BASS_ASIO_GetRate() { if (!initialized) { Fail(BASSASIOError.BASS_ERROR_INIT); return -1; } Ok(); return rate; }
        public static bool BASS_ASIO_SetRate(double newRate)
        {
            if (!initialized) return Fail(BASSASIOError.BASS_ERROR_INIT);
            if (newRate <= 0) return Fail(BASSASIOError.BASS_ERROR_FORMAT);
            rate = newRate;
            return Ok();
        }
        public static int BASS_ASIO_GetLatency(bool input) { if (!initialized) { Fail(BASSASIOError.BASS_ERROR_INIT); return 0; } Ok(); return BufPref; }
        public static bool BASS_ASIO_ControlPanel() { return initialized ? Ok() : Fail(BASSASIOError.BASS_ERROR_INIT); }

        public static bool BASS_ASIO_ChannelEnable(bool input, int channel, ASIOPROC proc, IntPtr user)
        {
            if (!initialized) return Fail(BASSASIOError.BASS_ERROR_INIT);
            if (channel < 0 || channel >= (input ? Inputs : Outputs)) return Fail(BASSASIOError.BASS_ERROR_ILLPARAM);
            var map = input ? inputs : outputs;
            lock (map) { if (proc == null) map.Remove(channel); else map[channel] = new Chan { Proc = proc, User = user, Rate = rate }; }
            return Ok();
        }
        public static bool BASS_ASIO_ChannelSetFormat(bool input, int channel, BASSASIOFormat format)
        {
            var map = input ? inputs : outputs;
            lock (map) { Chan c; if (!map.TryGetValue(channel, out c)) return Fail(BASSASIOError.BASS_ERROR_ILLPARAM); c.Format = format; }
            return Ok();
        }
        public static bool BASS_ASIO_ChannelSetRate(bool input, int channel, double newRate)
        {
            var map = input ? inputs : outputs;
            lock (map) { Chan c; if (!map.TryGetValue(channel, out c)) return Fail(BASSASIOError.BASS_ERROR_ILLPARAM); c.Rate = newRate; }
            return Ok();
        }

        /// <summary>Starts the clock: every buffer period each enabled output channel is asked
        /// for one buffer of float samples.</summary>
        public static bool BASS_ASIO_Start(int buflen)
        {
            if (!initialized) return Fail(BASSASIOError.BASS_ERROR_INIT);
            if (running) return Fail(BASSASIOError.BASS_ERROR_ALREADY);
            int frames = buflen > 0 ? buflen : BufPref;
            running = true;
            clock = new Thread(() =>
            {
                IntPtr buffer = Marshal.AllocHGlobal(frames * 4);
                try
                {
                    var next = DateTime.UtcNow;
                    while (running)
                    {
                        KeyValuePair<int, Chan>[] chans;
                        lock (outputs) chans = outputs.ToArray();
                        foreach (var c in chans)
                        {
                            if (!running) break;
                            try { c.Value.Proc(false, c.Key, buffer, frames * 4, c.Value.User); }
                            catch (Exception ex) { System.Diagnostics.Trace.WriteLine("ASIO stand-in: " + ex.Message); }
                        }
                        next = next.AddSeconds(frames / rate);
                        var wait = next - DateTime.UtcNow;
                        if (wait > TimeSpan.Zero) Thread.Sleep(wait); else next = DateTime.UtcNow;
                    }
                }
                finally { Marshal.FreeHGlobal(buffer); }
            }) { IsBackground = true, Name = "ASIO stand-in clock" };
            clock.Start();
            return Ok();
        }
        public static bool BASS_ASIO_Stop()
        {
            if (!running) return Fail(BASSASIOError.BASS_ERROR_START);
            running = false;
            if (clock != null && clock != Thread.CurrentThread) clock.Join(1000);
            clock = null;
            return Ok();
        }
        public static bool BASS_ASIO_Free()
        {
            if (!initialized) return Fail(BASSASIOError.BASS_ERROR_INIT);
            if (running) BASS_ASIO_Stop();
            lock (outputs) outputs.Clear();
            lock (inputs) inputs.Clear();
            initialized = false; current = -1;
            return Ok();
        }
    }

    /// <summary>Joins an ASIO channel to a BASS stream. An input handler offers the card's input
    /// as the decode stream OutputChannel; an output handler reads OutputChannel in the
    /// callback.</summary>
    public class BassAsioHandler : IDisposable
    {
        public BassAsioHandler() { }
        public BassAsioHandler(bool input, int asioDevice, int asioChannel, int asioNumChans, BASSASIOFormat asioFormat, double samplerate)
        {
            IsInput = input;
            if (input) OutputChannel = Un4seen.Bass.Bass.Create((int)samplerate, asioNumChans, BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_SAMPLE_FLOAT, -1, null);
        }
        bool IsInput;
        public int OutputChannel { get; set; }
        public bool UseInput { get; set; }
        public bool BypassFullDuplex { get; set; }
        public float Volume { get; set; } = 1f;

        public bool SetFullDuplex(int bassDevice, BASSFlag flags, bool buffered) { return OutputChannel != 0; }
        public bool SetMirror(int outputChannel) { return outputChannel != 0; }
        public bool RemoveMirror() { return true; }

        /// <summary>Fills the ASIO buffer from OutputChannel.</summary>
        public int AsioOutputCallback(bool input, int channel, IntPtr buffer, int length, IntPtr user)
        {
            int got = Un4seen.Bass.Bass.BASS_ChannelGetData(OutputChannel, buffer, length);
            return got < 0 ? 0 : got;
        }

        public void Dispose()
        {
            if (IsInput && OutputChannel != 0) Un4seen.Bass.Bass.BASS_StreamFree(OutputChannel);
            OutputChannel = 0;
        }
    }
}

namespace Un4seen.BassWasapi
{
    [Flags] public enum BASSWASAPIInit { BASS_WASAPI_SHARED = 0 }
    public delegate int WASAPIPROC(IntPtr buffer, int length, IntPtr user);

    public sealed class BASS_WASAPI_DEVICEINFO
    {
        public string name; public int mixfreq; public int mixchans; public bool IsEnabled; public bool IsInitialized;
    }
    public sealed class BASS_WASAPI_INFO
    {
        public int chans;
    }

    /// <summary>WASAPI stand-in: this machine offers no WASAPI device.</summary>
    public static class BassWasapi
    {
        public static int BASS_WASAPI_GetDeviceCount() { return 0; }
        public static BASS_WASAPI_DEVICEINFO[] BASS_WASAPI_GetDeviceInfos() { return new BASS_WASAPI_DEVICEINFO[0]; }
        public static BASS_WASAPI_DEVICEINFO BASS_WASAPI_GetDeviceInfo(int device) { return null; }
        public static bool BASS_WASAPI_GetDeviceInfo(int device, BASS_WASAPI_DEVICEINFO info) { return false; }
        public static bool BASS_WASAPI_Init(int device, int freq, int chans, BASSWASAPIInit flags, float buffer, float period, WASAPIPROC proc, IntPtr user) { return false; }
        public static bool BASS_WASAPI_SetDevice(int device) { return false; }
        public static BASS_WASAPI_INFO BASS_WASAPI_GetInfo() { return null; }
        public static bool BASS_WASAPI_Start() { return false; }
        public static bool BASS_WASAPI_Stop(bool reset) { return false; }
        public static bool BASS_WASAPI_Free() { return false; }
    }
}


namespace Un4seen.BassWasapi
{
    public class BassWasapiHandler : IDisposable
    {
        public BassWasapiHandler(int device, bool exclusive, int freq, int chans, float buffer, float period)
        {
            OutputChannel = Un4seen.Bass.Bass.Create(freq, chans, BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_SAMPLE_FLOAT, -1, null);
        }
        public int OutputChannel { get; private set; }
        public bool BypassFullDuplex { get; set; }
        public float Volume { get; set; } = 1f;
        public bool SetFullDuplex(int bassDevice, BASSFlag flags, bool buffered) { return false; }
        public void Dispose() { if (OutputChannel != 0) Un4seen.Bass.Bass.BASS_StreamFree(OutputChannel); OutputChannel = 0; }
    }
}

namespace radio42.Multimedia.Midi
{
    public enum MIDIStatus { MidiTimeCode = 0xF1, SystemExclusive = 0xF0 }
    public enum MIDIMTCType { SingleF = 0, MultipleF = 1, SingleS = 2, MultipleS = 3, SingleM = 4, MultipleM = 5, SingleH = 6, MultipleH = 7 }
    [Flags] public enum MidiMessageEventType { ShortMessage = 1, SystemExclusive = 2 }

    public class MidiShortMessage
    {
        public MidiShortMessage(MIDIStatus status, byte channel, byte data1, byte data2, long timestamp)
        {
            Data1 = data1;
        }
        byte Data1;
        /// <summary>Quarter-frame piece: high 3 bits of data1 are the type, low 4 bits the value.</summary>
        public MIDIMTCType TimeCodeType { get { return (MIDIMTCType)((Data1 >> 4) & 7); } }
        public int TimeCodeValue { get { return Data1 & 0x0F; } }
    }

    public class MidiSysExMessage
    {
        public MidiSysExMessage(bool input, IntPtr handle) { }
        public byte[] Message { get; private set; }
        public bool CreateBuffer(byte[] data) { if (data == null || data.Length == 0) return false; Message = (byte[])data.Clone(); return true; }
    }

    public class MidiMessageEventArgs : EventArgs
    {
        public MidiMessageEventArgs(MidiShortMessage s, MidiSysExMessage x) { ShortMessage = s; SysExMessage = x; }
        public MidiShortMessage ShortMessage { get; private set; }
        public MidiSysExMessage SysExMessage { get; private set; }
        public bool IsShortMessage { get { return ShortMessage != null; } }
        public bool IsSysExMessage { get { return SysExMessage != null; } }
        public MidiMessageEventType EventType { get { return IsSysExMessage ? MidiMessageEventType.SystemExclusive : MidiMessageEventType.ShortMessage; } }
    }

    internal static class Loopback
    {
        internal const string Name = "MIDI loopback stand-in";
        internal static readonly List<MidiInputDevice> Started = new List<MidiInputDevice>();
    }

    public class MidiInputDevice
    {
        public MidiInputDevice(int deviceID) { DeviceID = deviceID; }
        public int DeviceID { get; private set; }
        bool IsOpened;
        public bool IsStarted { get; private set; }
        public bool AutoPairController { get; set; }
        public event EventHandler<MidiMessageEventArgs> MessageReceived;

        public static int GetDeviceCount() { return 1; }
        public static string GetDeviceDescription(int id) { return id == 0 ? Loopback.Name : null; }
        public static string[] GetDeviceDescriptions() { return new[] { Loopback.Name }; }

        public bool Open() { IsOpened = DeviceID == 0; return IsOpened; }
        public bool Start()
        {
            if (!IsOpened) return false;
            lock (Loopback.Started) if (!IsStarted) Loopback.Started.Add(this);
            IsStarted = true;
            return true;
        }
        public bool Stop() { lock (Loopback.Started) Loopback.Started.Remove(this); IsStarted = false; return IsOpened; }
        public bool Close() { Stop(); bool was = IsOpened; IsOpened = false; return was; }
        internal void Raise(MidiMessageEventArgs e) { MessageReceived?.Invoke(this, e); }
    }

    public class MidiOutputDevice
    {
        public MidiOutputDevice(int deviceID) { DeviceID = deviceID; }
        readonly int DeviceID;
        bool IsOpened;
        public IntPtr Device { get; private set; }

        public static string GetDeviceDescription(int id) { return id == 0 ? Loopback.Name : null; }
        public static string[] GetDeviceDescriptions() { return new[] { Loopback.Name }; }

        public bool Open() { IsOpened = DeviceID == 0; Device = IsOpened ? new IntPtr(1) : IntPtr.Zero; return IsOpened; }
        public bool Close() { bool was = IsOpened; IsOpened = false; Device = IntPtr.Zero; return was; }
        public bool Send(MidiShortMessage msg) { return Deliver(new MidiMessageEventArgs(msg, null)); }
        public bool Send(MidiSysExMessage msg) { return Deliver(new MidiMessageEventArgs(null, msg)); }

        bool Deliver(MidiMessageEventArgs e)
        {
            if (!IsOpened) return false;
            MidiInputDevice[] targets;
            lock (Loopback.Started) targets = Loopback.Started.ToArray();
            foreach (var t in targets) t.Raise(e);
            return true;
        }
    }
}
