using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Un4seen.Bass;

using iSObjects.Net;

using GUILink;
using dorvoVel.MMTimer;

namespace dorvoVel.Core
{
    /// <summary>
    /// holds the commands and functions shared by all player units
    /// (MediaPlayerUnit and SoundCardPlayerUnit)
    /// 
    /// derived from AudioUnitBase abstract class
    /// </summary>
    abstract class BasePlayerUnit : AudioUnitBase
    {
        #region variables
        /// <summary>
        /// flag that indicates if the unit is currently playing
        /// </summary>
        protected bool playing { get; set; }

        /// <summary>
        /// sets or gets the frames per second (e.g. 25)
        /// </summary>
        protected uint fps { get; private set; }

        /// <summary>
        /// Timer that sends periodically GUI updates (volume meters) to clients
        /// </summary>
        System.Threading.Timer GUIUpdTimer;

        /// <summary>
        /// background lock object for net timecode sender (NTCS)
        /// </summary>
        object netTCSenderLock = new object();

        /// <summary>
        /// net timecode sender (NTCS) 
        /// </summary>
        NetTCSender netTCSender;

        /// <summary>
        /// timer for net timecode sender
        /// </summary>
        Timer netTCTimer;

        /// <summary>
        /// the Midi output device
        /// </summary>
        radio42.Multimedia.Midi.MidiOutputDevice midiOut;

        /// <summary>
        /// timer that controls the modi timecode (MTC)
        /// </summary>
        Timer MTCTimer;

        #region MTC variables
        /// <summary>
        /// holds the state of the SMPTE timecode message
        /// </summary>
        int MTCSendStateCounter;

        /// <summary>
        /// holds the SMPTE timecode quarter frames of MTC
        /// </summary>
        byte[] MTCQuarterFrames = new byte[8];

        /// <summary>
        /// counter for current frame (only for time calc for MTC)
        /// </summary>
        uint FrameCounter,

        /// <summary>
        /// minimum of difference for reseting the counter
        /// </summary>
        MaxDiffFrames = 1;

        /// <summary>
        /// difference in time for resetting the frame counter
        /// </summary>
        double MaxDiffTime = 50;

        /// <summary>
        /// external offset in milliseconds for the MTC
        /// </summary>
        double MTCMilliSecOffset;

        /// <summary>
        /// temp. variable for SMPTE timecode/offset
        /// </summary>
        byte[] MTCTemp = new byte[4];

        /// <summary>
        /// full day timecode/offset
        /// </summary>
        byte[] MTCFullDay = new byte[] { 23, 59, 59, 24 };

        /// <summary>
        /// holds the SMPTE timecode as string which is the external offset which is needed
        /// in all PlayerUnits
        /// </summary>
        string MTCOffset;

        /// <summary>
        /// flag that indicates if the external offset is positive or negative
        /// </summary>
        bool MTCOffsetPositive;
        #endregion
        #endregion

        #region static constructor, plugin loading
        // loads plugins
        static BasePlayerUnit() 
        {
            // Runs once before any player unit exists, so every unit shares these plugin handles;
            // a handle of 0 means that plugin could not be loaded and its formats stay
            // unavailable.
            plugwma = Bass.BASS_PluginLoad("basswma.dll");
            plugflac = Bass.BASS_PluginLoad("bassflac.dll");
            plugaac = Bass.BASS_PluginLoad("bass_aac.dll");
            plugac3 = Bass.BASS_PluginLoad("bass_ac3.dll");
            plugalac = Bass.BASS_PluginLoad("bassalac.dll");
            plugape = Bass.BASS_PluginLoad("bass_ape.dll");
            plugopus = Bass.BASS_PluginLoad("bassopus.dll");
        }

        // static extensions helper extension fields
        static int plugwma, plugflac, plugaac, plugac3, plugalac, plugape, plugopus;
        #endregion

        #region constructor
        /// <summary>
        /// fps drives every timecode calculation in this class (frame length, frame field, the
        /// offset frame part) and is set once here.
        /// </summary>
        internal BasePlayerUnit(string name, uint fps) : base(name)
        {
            // create the GUI Udpate timer
            // this can be adapted if there are performance issues
            GUIUpdTimer = new System.Threading.Timer(new System.Threading.TimerCallback(GUIUpdate));

            AddCommands();

            AddEvents();
            this.fps = fps;
        }
        #endregion

        #region Commands and Events registration
        private void AddCommands()
        {
            // common member for PlayerUnits
            Commands.Add(new ASCommand(null, "GetAllMidiDevices", "", ResManager.GetCmdHelp("Player_GetAllMidiDevices"), true, new MLCommandHandler(this.GetAllMidiDevices)));
            Commands.Add(new ASCommand(null, "StopAndCloseMIDIDevice", "", ResManager.GetCmdHelp("Player_StopAndCloseMIDIDevice"), true, new MLCommandHandler(this.StopAndCloseMIDIDevice)));
            Commands.Add(new ASCommand(null, "OpenMIDIDevice", "/[INTEGER]", ResManager.GetCmdHelp("Player_OpenMIDIDevice"), true, new MLCommandHandler(this.OpenMIDIDevice)));
            Commands.Add(new ASCommand(null, "SetMTCOffset", "/[TIMECODE]/[BOOL]", ResManager.GetCmdHelp("Player_SetMIDIOffset"), true, new MLCommandHandler(this.SetMTCOffset)));
            Commands.Add(new ASCommand(null, "GetMTCOffset", "", ResManager.GetCmdHelp("Player_GetMIDIOffset"), true, new MLCommandHandler(this.GetMTCOffset)));
            Commands.Add(new ASCommand(null, "EnableNetTCSender", "/[STRING]/[INTEGER]", ResManager.GetCmdHelp("Player_EnableNetTCSender"), true, new MLCommandHandler(this.EnableNetTCSender)));
            Commands.Add(new ASCommand(null, "DisableNetTCSender", "", ResManager.GetCmdHelp("Player_DisableNetTCSender"), true, new MLCommandHandler(this.DisableNetTCSender)));
        }

        private void AddEvents()
        {
            // common Events
            Events.Add(new ASEventArgs.ASEvent(null, "OpenMidiInterface", "/[STRING]", "liefert das geöffnete Midi-Device"));
            Events.Add(new ASEventArgs.ASEvent(null, "MTCOffset", "/[TIMECODE]/[BOOL]", "gibt einen Timecode Offset an"));
            Events.Add(new ASEventArgs.ASEvent(null, "MidiInDevice", "/[INTEGER]/[STRING]", "liefert alle verfügbaren Midi-In-Devices"));
            Events.Add(new ASEventArgs.ASEvent(null, "MidiOutDevice", "/[INTEGER]/[STRING]", "liefert alle verfügbaren Midi-Out-Devices"));
            Events.Add(new ASEventArgs.ASEvent(null, "MidiDevicesDone", "", "no more devices..."));
        }
        #endregion

        #region destructor & update handling
        protected override bool DestroyUnit()
        {
            // dispose timers
            GUIUpdTimer.Dispose();
            // Closes the MIDI output and disposes the MTC timer on teardown; the parameter list
            // only mimics a command call, since the handler ignores its arguments.
            StopAndCloseMIDIDevice(new List<string> { Name, "StopAndCloseMidiDevice" }, false);
            DisableNetTCSender();
            return true;
        }

        protected override void StartUpdate()
        {
            // starts periodic GUI update; each second
            GUIUpdTimer.Change(1000, 1000);
        }

        protected override void StopUpdate()
        {
            // stops periodic GUI update;
            GUIUpdTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        }

        // abstract update method
        protected abstract void GUIUpdate(object state);

        // abstract method to return the absolute position
        // in Millisec // in derived classes
        protected abstract double GetAbsPos();
        #endregion

        #region needed some functions for the derived classes
        /// <summary>
        /// Resetting the state counter to 0 makes the next MTC tick send a full frame message
        /// before any quarter frames, so the receiver relocates to the current position.
        /// </summary>
        protected void InternalStart()
        {
            // has for each derived class its own code

            if (MTCTimer != null)
                MTCTimer.Start();

            // Timers that were never created (no MIDI device open, no network sender enabled) are
            // skipped, so starting playback without them is allowed.
            MTCSendStateCounter = 0;

            // if NetTCS device is open => start timer
            if (netTCTimer != null)
            {
                netTCTimer.Start();
            }
        }

        protected void InternalStop()
        {
            // MTC Midi Timecode
            if (MTCTimer != null)
                MTCTimer.Stop();

            // NetTimecode

            if (netTCTimer != null)
            {
                netTCTimer.Stop();
            }
        }

        /// <summary>
        /// Forces the next MTC tick to start over at state 0, which resends a full frame for the
        /// new position.
        /// </summary>
        protected void InternalReset()
        {
            // MidiTimecode MTC
            MTCSendStateCounter = 0;
        }
        #endregion

        #region NetTCS
        void EnableNetTCSender(System.Net.IPAddress udpSyncMulticastGroup, int udpSyncMulticastPort)
        {
            // Re-enabling replaces the existing timer and sender instead of running two side by
            // side.
            if (netTCTimer != null)
                DisableNetTCSender();

            // 20 is a magic number, because a frame timing of 25 frames
            // need a spacing of 40 ms
            netTCTimer = new Timer();
            // Ticks every 20 ms, twice per 40 ms frame at 25 fps, so each frame is reported at
            // least once.
            netTCTimer.Period = 20;
            netTCTimer.Resolution = 1;
            netTCTimer.Mode = TimerMode.Periodic;
            netTCTimer.Tick += new EventHandler(netTCTimer_Tick);

            // The lock keeps the tick handler from sending through a sender that is being closed
            // or replaced.
            lock (netTCSenderLock)
            {
                if (netTCSender != null)
                {
                    netTCSender.Close();
                }
                netTCSender = new NetTCSender(udpSyncMulticastGroup, udpSyncMulticastPort);
            }
        }

        void DisableNetTCSender()
        {
            if (netTCTimer != null)
            {
                netTCTimer.Stop();
                netTCTimer.Dispose();
                netTCTimer = null;
            }

            lock (netTCSenderLock)
            {
                if (netTCSender != null)
                {
                    netTCSender.Close();
                    netTCSender = null;
                }
            }
        }

        void netTCTimer_Tick(object sender, EventArgs e)
        {
            // The MTC offset is added here too, so the network position and the MIDI timecode show
            // the same shifted time.
            double abspos = GetAbsPos();
            abspos += MTCMilliSecOffset;
            abspos %= 86400000;
            // Converts to seconds with millisecond precision, e.g. 12345.6 ms plus a zero offset
            // gives 12.346 s.
            abspos = Math.Round(0.001 * abspos, 3);

            // abspos ist jetzt in Sekunden!

            lock (netTCSenderLock)
            {
                if (netTCSender != null)
                {
                    try
                    {
                        // Exceptions from the send are swallowed so a failing send during a device
                        // change does not end the timer thread.
                        netTCSender.UdpSendCurrentPos(abspos);
                    }
                    catch
                    {
                        // dummy try catch,
                        // sometimes a thread crashes when changing audio device
                    }
                }
            }
        }

        bool EnableNetTCSender(List<string> param, bool bFromMaster)
        {
            // Expects exactly four entries; the IP address is taken from index 2 and the port from
            // index 3.
            if (param.Count != 4)
            {
                OnEvent("Nack/" + Slash.QSlash("Invalid count of parameters"));
                return false;
            }

            System.Net.IPAddress ip;
            // The address may arrive quoted, so it is unquoted before parsing.
            if (!System.Net.IPAddress.TryParse(Slash.QDeSlash(param[2]), out ip))
            {
                OnEvent("Nack/" + Slash.QSlash("Invalid IP address"));
                return false;
            }
            int port;
            // Only non-privileged ports from 1024 up to 65535 are accepted.
            if (!int.TryParse(param[3], out port) || port < 1024 || port > ushort.MaxValue /* 65535 */)
            {
                OnEvent("Nack/" + Slash.QSlash("Invalid port"));
                return false;
            }

            EnableNetTCSender(ip, port);

            // anders der Timer nicht funktioniert wenn man ihn später dazu schaltet 
            if (playing)
            {
                netTCTimer.Start();
            }
            return true;
        }

        bool DisableNetTCSender(List<string> param, bool bFromMaster)
        {
            // Expects exactly two entries; none of them is used beyond this count check.
            if (param.Count != 2)
            {
                OnEvent("Nack/" + Slash.QSlash("Invalid count of parameters"));
                return false;
            }

            DisableNetTCSender();
            return true;
        }
        #endregion

        #region MTC
        /// <summary>
        /// Runs every 10 ms. States 1 to 8 send the eight quarter frames, one per tick, so one
        /// cycle takes 80 ms, which is two frames at 25 fps. State 0 only follows a start or reset
        /// and sends a full frame instead.
        /// </summary>
        void tctimer_Tick(object sender, EventArgs e)
        {
            // With no open output device the state counter is left unchanged, so sending resumes
            // where it stopped once a device is open.
            if (midiOut == null) // nur wenn das Midi-Device geöffnet wurde!
                return;

            switch (MTCSendStateCounter)
            {
                case 0:
                case 8:
                    // State 0 starts counting frames from zero; the resync check below then snaps
                    // the counter to the real position.
                    if (MTCSendStateCounter == 0)
                    {
                        FrameCounter = 0;
                    }
                    else
                    {
                        // State 8 sends the last quarter frame (index 7) of the cycle that began
                        // in state 1.
                        midiOut.Send(new radio42.Multimedia.Midi.MidiShortMessage(radio42.Multimedia.Midi.MIDIStatus.MidiTimeCode, 0, MTCQuarterFrames[MTCSendStateCounter - 1], 0, 0L));
                        // every timercell do 2 quarterframes => Framecouter + 2
                        FrameCounter += 2;
                    }

                    // Frame count converted back to ms, e.g. 50 frames at 25 fps gives 2000 ms.
                    double GenTime = (FrameCounter * 1000d) / fps;
                    double GenAbsPos = GetAbsPos();

                    // wenn die Differenz ZU groß ist, dann Rücksetzen auf definierten Framewert
                    if (Math.Abs(GenAbsPos - GenTime) > MaxDiffTime)
                    {
                        // Snaps the frame counter to the actual position when the drift exceeds
                        // MaxDiffTime (50 ms), e.g. 1000 ms at 25 fps gives 25 frames.
                        FrameCounter = (uint)((GenAbsPos * fps) / 1000.0);
                        GenTime = (FrameCounter * 1000d) / fps;
                    }

                    #region MTC Time
                    // Muß hier generiert werden bevor das
                    // Fullframe/Wegspulen generiert wird
                    // weil sonst die Zeit um eine Timercell verschoben ist!
                    // => Chaos ...
                    MTCQuarterFrames = Millisec2Timecode((int)fps, GenTime);
                    #endregion

                    if (MTCSendStateCounter == 0)
                    {
                        // wegspulen wegen Positionierung erkannt da Playstate = stop
                        BuildAndSendFullFrameTimecode((int)fps, GenAbsPos);
                    }
                    else
                    {
                        // Set to 0 so the increment at the end of the method makes the next state
                        // 1; this way state 0 and its full frame are not repeated during playback.
                        MTCSendStateCounter = 0;
                    }
                    break;
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 7:
                    midiOut.Send(new radio42.Multimedia.Midi.MidiShortMessage(radio42.Multimedia.Midi.MIDIStatus.MidiTimeCode, 0, MTCQuarterFrames[MTCSendStateCounter - 1], 0, 0L));
                    break;
                default:
                    break;
            }
            MTCSendStateCounter++;
        }

        /// <summary>
        /// Splits position plus offset into hours, minutes, seconds and frames and packs them into
        /// eight quarter frame data bytes, whose high nibble is the piece number 0 to 7. Example at
        /// 25 fps: 3723480 ms gives 1 h 2 min 3 s, and 480 ms * 25 / 1000 = 12 frames.
        /// </summary>
        byte[] Millisec2Timecode(int fps, double ms)
        {
            ms += MTCMilliSecOffset;
            ms %= 86400000;

            byte hour = (byte)(ms / 3600000); // wie weit ist die Pos. in Stunden
            // The cast to uint truncates the fractional milliseconds before the remainder is
            // taken.
            uint hourcorr = ((uint)ms % 3600000);// Rest für Stunden abziehen

            byte min = (byte)(hourcorr / 60000);
            uint mincorr = (hourcorr % 60000);

            byte sec = (byte)(mincorr / 1000);

            byte frame = (byte)((((mincorr % 1000)) * fps) / 1000); //wieviele Millisekunden sind noch übrig, welcher Frame liegt dannzugrunde(SMPTE)

            byte rateEncoded;

            // Only 24, 25, 29 and 30 have their own rate code; any other fps is sent with the 25
            // fps code 1.
            switch (fps)
            {
                case 24:
                    rateEncoded = 0;
                    break;

                case 25:
                    rateEncoded = 1;
                    break;

                case 29:
                    rateEncoded = 2;
                    break;

                case 30:
                    rateEncoded = 3;
                    break;

                default:
                    rateEncoded = 1;        // means 25
                    break;
            }

            byte[] Arr = new byte[8] {
                (byte)(0x00 | ((frame) & 0x0F)),                             // Timecode Frames LS-Nibble
                (byte)(0x10 | ((frame >> 4) & 0x0F)),                        // Timecode Frames MS-Bit

                (byte)(0x20 | ((sec) & 0x0F)),                               // Timecode Seconds LS-Nibble
                (byte)(0x30 | ((sec >> 4) & 0x0F)),                          // Timecode Seconds MS-Bit

                (byte)(0x40 | ((min) & 0x0F)),                               // Timecode Minutes LS-Nibble
                (byte)(0x50 | ((min >> 4) & 0x0F)),                          // Timecode Minutes MS-Bit

                (byte)(0x60 | ((hour) & 0x0F)),                              // Timecode Hours LS-Nibble

                // this definition is according to the midi specification
                (byte)(0x70 | ((((rateEncoded << 5) | (hour & 31))) >> 4) & 0x0F),
            };

            return Arr;
        }

        /// <summary>
        /// building fullframe timecode byte sequence
        /// </summary>
        bool BuildAndSendFullFrameTimecode(int fps, double ms)
        {
            ms += MTCMilliSecOffset;
            ms %= 86400000;

            byte hour = (byte)(ms / 3600000); // wie weit ist die Pos. in Stunden
            uint hourcorr = ((uint)ms % 3600000);// Rest für Stunden abziehen

            byte min = (byte)(hourcorr / 60000);
            uint mincorr = (hourcorr % 60000);

            byte sec = (byte)(mincorr / 1000);
            byte frame = (byte)((((mincorr % 1000)) * fps) / 1000); //wieviele Millisekunden sind noch übrig, welcher Frame liegt dannzugrunde(SMPTE)

            byte rateEncoded;

            switch (fps)
            {
                case 24:
                    rateEncoded = 0;
                    break;

                case 25:
                    rateEncoded = 1;
                    break;

                case 29:
                    rateEncoded = 2;
                    break;

                case 30:
                    rateEncoded = 3;
                    break;

                default:
                    rateEncoded = 1;        // means 25
                    break;
            }

            // Requires midiOut to be set; the only caller, tctimer_Tick, returns early when it is
            // null.
            var sysex = new radio42.Multimedia.Midi.MidiSysExMessage(false, midiOut.Device);
            sysex.CreateBuffer(new byte[] {
                    0xF0,                               // SysEx message start
                    0x7F,                               // real time messages
                    0x7F,                               // recepient id
                    0x01,                               // sub id, type 1 == timecode message

                    0x01,                               // sub id, type 01 == Full Frame

                    (byte)((rateEncoded << 5) | (hour & 31)),  // rate and hours
                    (byte)(min),                        // minutes
                    (byte)(sec),                        // seconds
                    (byte)(frame),                      // frames

                    0xF7                                // message end
            });
            midiOut.Send(sysex);
            return true;
        }

        /// <summary>
        /// Open the MidiOutputDevice if not opened yet
        /// </summary>
        /// <param name="param">param[2]: Converts to Int32, Device number</param>
        /// <param name="bFromMaster"></param>
        /// <returns></returns>
        bool OpenMIDIDevice(List<string> param, bool bFromMaster)
        {
            // Needs at least three entries; index 2 is the device number, and a non-numeric value
            // makes XmlConvert throw.
            if (param.Count <= 2)
            {
                string strMsg = "Befehl hat zu wenig Parameter";
                strMsg = Slash.QSlash(strMsg);
                OnEvent("Nack/" + strMsg);
                return false;
            }
            int DeviceNo = XmlConvert.ToInt32(param[2]);

            if (MTCTimer == null)
            {
                MTCTimer = new Timer();
                MTCTimer.Period = 10;
                MTCTimer.Resolution = 1;
                MTCTimer.Mode = TimerMode.Periodic;
                MTCTimer.Tick += new EventHandler(tctimer_Tick);
            }
            else // timer nur mal vorsichtshalber stoppen
                MTCTimer.Stop(); // neu start...

            // neu öffnen
            if (midiOut != null)
            {
                midiOut.Close();
                midiOut = null;
            }

            // das wird irgendwie durcheinander gebracht, der Netzwerktimer im PlayerUnit und der MTC - Timer
            // Midi tcs Timer hält an, sobald ein neues midiDevice geöffnet wird, deshalb erst verwenden!
            midiOut = new radio42.Multimedia.Midi.MidiOutputDevice(DeviceNo);

            if (midiOut == null)
            {
                OnEvent("Nack/" + Slash.QSlash("midi device does not exist"));
                return false;
            }

            // When Open fails, a Nack is sent, midiOut is cleared and the method returns false.
            if (midiOut.Open())
            {
                string videxoname = radio42.Multimedia.Midi.MidiOutputDevice.GetDeviceDescription(DeviceNo);
                videxoname = Slash.QSlash(videxoname);
                OnEvent("OpenMidiInterface/" + videxoname);
            }
            else
            {
                midiOut = null;
                OnEvent("Nack/" + Slash.QSlash("midi device could not be opened"));
                return false;
            }
            return true;
        }

        bool SetMTCOffset(List<string> param, bool bFromMaster)
        {
            // Needs at least four entries: index 2 is the timecode and index 3 the sign flag.
            if (param.Count <= 3)
            {
                string strMsg = "Befehl hat zu wenig Parameter";
                strMsg = Slash.QSlash(strMsg);
                OnEvent("Nack/" + strMsg);
                return false;
            }
            // The raw string is kept so GetMTCOffset can echo it back exactly as it was received.
            MTCOffset = param[2];

            // Expects a quoted form such as 'HH:MM:SS:FF'. The first Remove drops the leading
            // quote; after that the closing quote sits at index 11, which the second Remove drops,
            // leaving four fields.
            string[] values = param[2].Remove(0, 1).Remove(11, 1).Split(':');

            MTCTemp[0] = XmlConvert.ToByte(values[0]);
            MTCTemp[1] = XmlConvert.ToByte(values[1]);
            MTCTemp[2] = XmlConvert.ToByte(values[2]);
            MTCTemp[3] = XmlConvert.ToByte(values[3]);

            MTCOffsetPositive = Convert.ToBoolean(param[3]);

            // A negative offset is stored as its complement to a full day (23:59:59 and one
            // second of frames), so it is added like a positive offset, and the sum wraps at
            // 86400000 ms.
            if (!MTCOffsetPositive)
            {
                MTCTemp[0] = (byte)(MTCFullDay[0] - MTCTemp[0]);
                MTCTemp[1] = (byte)(MTCFullDay[1] - MTCTemp[1]);
                MTCTemp[2] = (byte)(MTCFullDay[2] - MTCTemp[2]);
                MTCTemp[3] = (byte)(fps - MTCTemp[3]);
            }

            // Frames are converted with integer division, e.g. 00:00:10:12 at 25 fps gives 10000 +
            // 480 = 10480 ms.
            MTCMilliSecOffset = ((MTCTemp[0] * 3600000) + (MTCTemp[1] * 60000) + (MTCTemp[2] * 1000) + ((MTCTemp[3] * 1000) / (int)fps));

            return true;
        }

        bool GetMTCOffset(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 1)
            {
                string strMsg = "Befehl hat zu wenig Parameter";
                strMsg = Slash.QSlash(strMsg);
                OnEvent("Nack/" + strMsg);
                return false;
            }

            // Before any offset has been set, a zero offset in the same quoted format is reported;
            // the flag then prints as FALSE.
            if (string.IsNullOrEmpty(MTCOffset))
                MTCOffset = "'00:00:00:00'";

            OnEvent("MTCOffset/" + MTCOffset + "/" + MTCOffsetPositive.ToString().ToUpper());
            return true;
        }

        /// <summary>
        /// close midi interface
        /// </summary>
        /// <param name="param"></param>
        /// <param name="bFromMaster"></param>
        /// <returns></returns>
        bool StopAndCloseMIDIDevice(List<string> param, bool bFromMaster)
        {
            // Safe to call repeatedly: each resource is released only if it exists and is nulled
            // afterwards.
            if (MTCTimer != null)
            {
                MTCTimer.Stop();
                MTCTimer.Dispose();
                MTCTimer = null;
            }

            if (midiOut != null)
            {
                midiOut.Close();
                midiOut = null;
            }
            return true;
        }

        /// <summary>
        /// searches for available Midi-Devices and reports all midi-in and midi-out devices
        /// </summary>
        /// <param name="param"></param>
        /// <param name="bFromMaster"></param>
        /// <returns></returns>
        bool GetAllMidiDevices(List<string> param, bool bFromMaster)
        {
            // MIDI In Devices listing
            string[] Midi_InDevs = radio42.Multimedia.Midi.MidiInputDevice.GetDeviceDescriptions();
            // The list index is the device number that OpenMIDIDevice expects.
            for (int i = 0; i < Midi_InDevs.Length; i++)
            {
                OnEvent("MidiInDevice/" + i + "/" + Slash.QSlash(Midi_InDevs[i]));
            }
            // MIDI out Devices listing
            string[] Midi_OutDevs = radio42.Multimedia.Midi.MidiOutputDevice.GetDeviceDescriptions();
            for (int i = 0; i < Midi_OutDevs.Length; i++)
            {
                OnEvent("MidiOutDevice/" + i + "/" + Slash.QSlash(Midi_OutDevs[i]));
            }
            // Marks the end of the listing so clients know the device list is complete.
            OnEvent("MidiDevicesDone");
            return true;
        }
        #endregion
    }
}
