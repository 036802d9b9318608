/*
 * Records a configurable number of mono inputs into one multichannel WAV file while passing each
 * channel back out. Every input pin feeds a mono mixer placed on its own channel of a shared
 * recording mixer. Every output pin is a splitter that takes one channel of that mixer back out,
 * so the outputs and the encoder are fed from the same stream. A file is opened paused by
 * InitRecording or StartRecordTimer. It is unpaused by the StartRecording subcommand or, when
 * armed by the timer, by UpdateMTC once the incoming frame reaches the start frame, and UpdateMTC
 * also stops it at the end frame. Save and Load keep path, times, last file name and flags as XML
 * attributes.
 */
using System;
using System.IO;
using System.Linq;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Fx;
using Un4seen.Bass.AddOn.Mix;
using Un4seen.BassWasapi;
using Un4seen.Bass.AddOn.Enc;
using dorvoVel.ASEventArgs;
using dorvoVel.Core;
using iSObjects.Net;
using dorvoVel;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.IO.Pipes;
using System.Runtime.CompilerServices;
using ML_Connection.Net;

namespace dorvoVel.Core
{
    /// <summary>
    /// Liefert die Funktionalität eines Multikanalrekorders. Die Anzahl der Eingänge und Ausgänge entsprechen sich.
    /// </summary>
    class MultiChRecorder : AudioUnitBase, IMTCReader
    {
        /// <summary>
        /// One mono mixer per input; each is added to _record and backs input pin c+1.
        /// </summary>
        private int[] _input;
        /// <summary>
        /// Splitter streams on _record; output c carries channel c of the recording mixer and backs
        /// output pin c+1.
        /// </summary>
        private int[] _output;
        /// <summary>
        /// Shared one-row matrix; the constructor sets a single entry to 1 while applying it to an
        /// input and resets it to 0 afterwards.
        /// </summary>
        private float[,] _matrix;
        /// <summary>
        /// Encoder handle from StartRecordInit; StartRecord() unpauses it, so InitRecording or
        /// StartRecordTimer must run first.
        /// </summary>
        private int recHandle;
        private TimeSpan _BeginTime;
        private TimeSpan _EndTime;
        /// <summary>
        /// Start and end times as frame numbers at _fps, kept in step by the BeginTime and EndTime
        /// setters; UpdateMTC compares incoming frames against them.
        /// </summary>
        private int BeginTimeFrames;
        private int EndTimeFrames;
        /// <summary>
        /// When true, SetFileName keeps the current number even if that file exists, so the encoder
        /// writes over it.
        /// </summary>
        private bool _override;
        private string sFileName = "Multichannel";
        /// <summary>
        /// Four-digit number appended to sFileName; it and i persist across SetFileName calls, so
        /// numbering continues rather than restarting for a new base name.
        /// </summary>
        private string sNo = "0000";
        private int i = 1;
        /// <summary>
        /// Default folder: the user profile joined with the configured setting, ending in a
        /// separator because file names are appended by plain concatenation.
        /// </summary>
        private string sPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), Properties.Settings.Default.AudioRecordingPath) + Path.DirectorySeparatorChar;
        private string sExt = ".wav";
        /// <summary>
        /// _isWorking marks a take that UpdateMTC has started; _attention arms UpdateMTC to start
        /// and stop recording at the set frames.
        /// </summary>
        private bool _isWorking = false, _attention = false;

        private string sCompleteFileName = String.Empty;
        private string sFileWithoutPath = String.Empty;
        private string sLastRecordedFile = String.Empty;

        /// <summary>
        /// Multichannel decoding mixer that combines all inputs and is the source of both the
        /// encoder and the output splitters.
        /// </summary>
        private int _record = 0;
        /// <summary>
        /// True while the encoder runs unpaused; reported through GetConfig.
        /// </summary>
        private bool _state = false;
        private int _samplerate = 48000;
        private int _fps = 25;

        /// <summary>
        /// Reply lists for GUI events, each starting with the unit name and the event tag;
        /// ResActTimeCode is built once and reused per frame, the others are rebuilt on each use.
        /// </summary>
        List<string> ResRecStarted;
        List<string> ResRecHalted;
        List<string> ResRecStopped;
        List<string> ResRecConfig;
        List<string> ResActTimeCode;

        /// <summary>
        /// Liefert eine MutliChRecorder.
        /// </summary>
        /// <param name="name">Der Unitname.</param>
        /// <param name="samplerate">Die gewünschte Samplerate.</param>
        /// <param name="numInChans">Die gewünschte Anzahl Ein- und Ausgänge.</param>
        /// <returns>Liefert eine MultiChRecorder.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal MultiChRecorder(string name, int samplerate, int numInChans, int fps)
            : base(name)
            {
                _samplerate = samplerate;
                _fps = fps;
                // Inputs and outputs are equal in number, one output per recorded channel.
                CountOfInputs = numInChans;
                CountOfOutputs = numInChans;
                Type = "MultiChRecorder";
                _input = new int[CountOfInputs];
                _output = new int[CountOfOutputs];
                _matrix = new float[1, CountOfInputs];
                // The third entry is a placeholder that UpdateMTC overwrites with the current
                // frame number.
                ResActTimeCode = new List<string>() { Name, "ResActTime" };
                ResActTimeCode.Add("");
                // The recording mixer must exist before the loop because every input is added to
                // it.
                _record = BassMix.BASS_Mixer_StreamCreate(_samplerate, CountOfInputs, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE);    // immer nur 32Bit float
                for (int c = 0; c < CountOfInputs; c++)
                {
                    _matrix[0, c] = 1;
                    // Each input pin is backed by its own mono 32-bit float mixer at the unit's
                    // sample rate.
                    _input[c] = BassMix.BASS_Mixer_StreamCreate(_samplerate, 1, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE);        // immer nur 32Bit float
                    // Added with matrix mixing so the following matrix decides which channel of
                    // _record this mono input lands on.
                    BassMix.BASS_Mixer_StreamAddChannel(_record, _input[c], BASSFlag.BASS_MIXER_MATRIX);
                    // Example: with three inputs, input c = 1 is applied while the matrix holds
                    // {0, 1, 0}.
                    BassMix.BASS_Mixer_ChannelSetMatrix(_input[c], _matrix);
                    // Reset so the next input sees only its own entry set.
                    _matrix[0, c] = 0;
                    // Pin numbers are 1-based while the arrays are 0-based.
                    Streams.Add(new PinHandle(Name, c + 1, PinTyp.In, _input[c]));
                }
                // Channel map for the splitter: the first entry names the source channel of
                // _record and -1 ends the list; the initial 1 is overwritten before first use.
                var tabChannels = new int[] { 1, -1 };
                for (int c = 0; c < CountOfOutputs; c++)
                {
                    tabChannels[0] = c;
                    // Output c carries only channel c of the recording mixer, e.g. output pin 3
                    // takes channel 2.
                    _output[c] = BassMix.BASS_Split_StreamCreate(_record, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE, tabChannels);
                    Streams.Add(new PinHandle(Name, c + 1, PinTyp.Out, _output[c]));
                }
                // Only the default folder is created here; a path set later by SetAudioPath or
                // Load is used as given.
                if (!Directory.Exists(sPath))
                    Directory.CreateDirectory(sPath);
                // Handlers read their argument from param[2]; entries 0 and 1 hold the unit name
                // and the command name, as the internal SetFileName calls show.
                Commands.Add(new ASCommand(null, "Destroy", "", "Zerstört den Splitter", false, MultiChRecorder_Destroy));
                Commands.Add(new ASCommand(null, "SetAudioPath", "/[STRING]", ResManager.GetCmdHelp("Player_SetAudiopath"), true, SetAudiopath));
                Commands.Add(new ASCommand(null, "SetFileName", "/[STRING]", ResManager.GetCmdHelp("MultiChRecorder_SetFileName"), true, SetFileName));
                Commands.Add(new ASCommand(null, "StartRecording", "/[STRING]", ResManager.GetCmdHelp("MultiChRecorder_StartRecording"), true, StartRecord));
                Commands.Add(new ASCommand(null, "StartRecordTimer", "", ResManager.GetCmdHelp("MultiChRecorder_StartRecordTimer"), true, StartRecordTimer));
                Commands.Add(new ASCommand(null, "StopRecording", "", ResManager.GetCmdHelp("MultiChRecorder_StopRecording"), true, StopRecord));
                Commands.Add(new ASCommand(null, "SetStartTime", "/[TIMECODE]", ResManager.GetCmdHelp("Gen_SetStartTime"), true, SetStartTime));
                Commands.Add(new ASCommand(null, "SetEndTime", "/[TIMECODE]", ResManager.GetCmdHelp("Gen_SetEndTime"), true, SetEndTime));
                Commands.Add(new ASCommand(null, "GetStartTime", "", ResManager.GetCmdHelp("Gen_GetStartTime"), true, GetStartTime));
                Commands.Add(new ASCommand(null, "GetEndTime", "", ResManager.GetCmdHelp("Gen_GetEndTime"), true, GetEndTime));
                Commands.Add(new ASCommand(null, "GetConfig", "", "", false, GetConfig));
                Events.Add(new ASEvent(null, "StartTime", "/[TIMECODE]", ResManager.GetEvtHelp("Gen_StartTimeResp")));
                Events.Add(new ASEvent(null, "EndTime", "/[TIMECODE]", ResManager.GetEvtHelp("Gen_EndTimeResp")));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void RenameTo(string newName)
        {
            base.RenameTo(newName);
            // ResActTimeCode is built only once, so its first entry has to follow the new name;
            // the other reply lists pick up Name when they are rebuilt.
            ResActTimeCode[0] = Name;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void Save(XmlElement Config)
        {
            // Times are stored as TimeSpan ticks; Load passes them back through the setters, which
            // recompute the frame counts.
            base.Save(Config);
            XmlAttribute attr;
            Config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("FileDestination"));
            attr.Value = sPath;
            Config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("StartTime"));
            attr.Value = XmlConvert.ToString(this.BeginTime.Ticks);
            Config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("EndTime"));
            attr.Value = XmlConvert.ToString(this.EndTime.Ticks);
            Config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("LastRecordedFile"));
            attr.Value = sLastRecordedFile;
            Config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Override"));
            attr.Value = XmlConvert.ToString(_override);
            Config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Attention"));
            attr.Value = XmlConvert.ToString(_attention);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override Boolean Load(XmlElement Config, List<string> LoadProtocol)
        {
            base.Load(Config, LoadProtocol);
            // Every attribute except Attention must be present, since a missing one makes the
            // Value access throw.
            sPath = Config.Attributes["FileDestination"].Value;
            // Assigning through the properties recalculates the frame positions with the unit's
            // current _fps.
            this.BeginTime = new TimeSpan(XmlConvert.ToInt64(Config.Attributes["StartTime"].Value));
            this.EndTime = new TimeSpan(XmlConvert.ToInt64(Config.Attributes["EndTime"].Value));
            sLastRecordedFile = Config.Attributes["LastRecordedFile"].Value;
            _override = XmlConvert.ToBoolean(Config.Attributes["Override"].Value);
            // Attention is optional; when it is absent the current flag is kept.
            if (Config.Attributes["Attention"] != null)
                _attention = XmlConvert.ToBoolean(Config.Attributes["Attention"].Value);
            return true;
        }

        TimeSpan BeginTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _BeginTime; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _BeginTime = value;
                // Truncates toward zero: 00:01:30 at 25 fps gives 2250, and 1.03 s gives 25.75 and
                // thus 25.
                BeginTimeFrames = (int)(value.TotalSeconds * _fps);
            }
        }

        TimeSpan EndTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _EndTime; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _EndTime = value;
                // Same conversion as BeginTime; this frame is the inclusive upper bound for
                // starting and the trigger for stopping in UpdateMTC.
                EndTimeFrames = (int)(value.TotalSeconds * _fps);
            }
        }
        /// <summary>
        /// Liefert die Startzeit der Aufnahme.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="bFromMaster"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool GetStartTime(List<string> param, bool bFromMaster)
        {
            // A list with fewer than two entries is rejected without an event.
            if (param.Count <= 1)
                return false;
            // Sends hours, minutes, seconds and milliseconds joined by colons in single quotes;
            // days are dropped, and "00" gives milliseconds at least two digits, so 1 h 2 min
            // 3.045 s becomes '01:02:03:45'.
            OnEvent("StartTime/'" + BeginTime.Hours.ToString("00", CultureInfo.InvariantCulture) + ":" + BeginTime.Minutes.ToString("00", CultureInfo.InvariantCulture) + ":" + BeginTime.Seconds.ToString("00", CultureInfo.InvariantCulture) + ":" + BeginTime.Milliseconds.ToString("00", CultureInfo.InvariantCulture) + "'");
            return true;
        }
        /// <summary>
        /// Liefert die Endzeit der Aufnahme.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="bFromMaster"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool GetEndTime(List<string> param, bool bFromMaster)
        {

            if (param.Count <= 1)
                return false;
            // Same format as GetStartTime, built from EndTime.
            OnEvent("EndTime/'" + EndTime.Hours.ToString("00", CultureInfo.InvariantCulture) + ":" + EndTime.Minutes.ToString("00", CultureInfo.InvariantCulture) + ":" + EndTime.Seconds.ToString("00", CultureInfo.InvariantCulture) + ":" + EndTime.Milliseconds.ToString("00", CultureInfo.InvariantCulture) + "'");
            return true;
        }

        /// <summary>
        /// Gibt das Mediafile zurück
        /// </summary>
        /// <param name="param"></param>
        /// <param name="bFromMaster"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool GetFileDestination(List<string> param, bool bFromMaster)
        {
            // Reports the full path last computed by StartRecord or StartRecordTimer, escaped with
            // QSlash.
            string pfad = Slash.QSlash(sCompleteFileName);
            OnEvent("AudioPath/" + pfad);
            return true;
        }
#region Steuerfunktionen
        /// <summary>
        /// Zerstört den MultiChRecorder.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="bFromMaster"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool MultiChRecorder_Destroy(List<string> param, bool bFromMaster)
        {
            this.Dispose();
            return true;
        }
        /// <summary>
        /// Stoppt die Aufnahme.
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool Stop()
        {
            // Ends the file but, unlike the StopRecording command, leaves _attention set.
            StopRecord();
            return true;
        }
        /// <summary>
        /// Änderungsfunktionen werden alle zurückgesetzt
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void ClearParameter()
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void StartUpdate()
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void StopUpdate()
        {
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool DestroyUnit()
        {
            // The recording mixer is freed first, then each pin stream; pins are disposed and the
            // list cleared so no handle stays referenced.
            Bass.BASS_StreamFree(_record);
            for (int c = 0; c < Streams.Count; c++)
            {
                if (Streams[c] != null)
                {
                    Bass.BASS_StreamFree(Streams[c].StreamID);      // streams sind bereits im record entalten
                    Streams[c].Dispose();
                }
            }
            Streams.Clear();
            CountOfInputs = 0; // blockiert weitere Eingänge

            return true;
        }
        #endregion  
#region Eigene Funktionen

        /// <summary>
        /// Setzt die Startzeit der Aufnahme.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="bFromMaster"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SetStartTime(List<string> param, bool bFromMaster)
        {
            TimeSpan time;

            if (param.Count <= 1) return false;
            try
            {
                // The argument at param[2] is parsed as timecode; any exception from reading or
                // converting it ends in a Nack event and false, with BeginTime unchanged.
                time = TC_Functions.iSyTC2TimeSpan(param[2]);
                BeginTime = time;
                return true;
            }
            catch
            {
                string tmpString = "Falsches Eingabeformat : Recorder/SetStartTime ";
                tmpString = Slash.QSlash(tmpString);
                OnEvent("Nack/" + tmpString);
                return false;
            }
        }
        /// <summary>
        /// Setzt die Endzeit der Aufnahme.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="bFromMaster"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SetEndTime(List<string> param, bool bFromMaster)
        {
            TimeSpan time;
            if (param.Count <= 1) return false;
            try
            {
                // On any exception EndTime keeps its previous value and a Nack with fixed text,
                // escaped by QSlash, is sent.
                time = TC_Functions.iSyTC2TimeSpan(param[2]);
                EndTime = time;
                return true;
            }
            catch
            {
                string tmpString = "Endzeit darf nicht kleiner Null sein ";
                tmpString = Slash.QSlash(tmpString);
                OnEvent("Nack/" + tmpString);
                return false;
            }
        }

        /// <summary>
        /// Setzt den Audiopath
        /// </summary>
        /// <param name="param"></param>
        /// <param name="bFromMaster"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SetAudiopath(List<string> param, bool bFromMaster)
        {
            try
            {
                // QDeSlash removes escaping; if it throws, the argument is used as given. The path
                // is later joined to file names by concatenation, so it needs its own trailing
                // separator.
                sPath = Slash.QDeSlash(param[2]);
            }
            catch
            {
                sPath = param[2];
            }
            return true;
        }

        /// <summary>
        /// Setzt den Dateinamen
        /// </summary>
        /// <param name="param"></param>
        /// <param name="bFromMaster"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SetFileName(List<string> param, bool bFromMaster)
        {
            try
            {
                // Same fallback as SetAudiopath: the raw argument is used if unescaping throws.
                sFileName = Slash.QDeSlash(param[2]);
            }
            catch
            {
                sFileName = param[2];
            }
            // Example: with sNo "0000" and i 1, an existing Take0000.wav moves i to 2 and sNo to
            // "0002", then to "0003" if that exists too.
            while ((File.Exists(sPath + sFileName + sNo + sExt)) && _override == false)
            {
                i++;
                sNo = i.ToString("0000");
            }
            // Only the name is stored; StartRecord and StartRecordTimer prepend sPath.
            sFileWithoutPath = sFileName + sNo + sExt;
            return true;
        }

        /// <summary>
        /// Setzt ein Wert, ob überschrieben werden darf oder nicht
        /// </summary>
        /// <param name="param"></param>
        /// <param name="bFromMaster"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SetOverride(List<string> param, bool bFromMaster)
        {
            // XmlConvert accepts "true", "false", "1" and "0"; any other text throws.
            _override = XmlConvert.ToBoolean(param[2]);
            return true;
        }
        /// <summary>
        /// Aufnahme starten
        /// </summary>
        /// <param name="param"></param>
        /// <param name="bFromMaster"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool StartRecord(List<string> param, bool bFromMaster)
        {
            // Computed before the argument check from the previously chosen name, so the path is
            // refreshed even when the call is rejected.
            sCompleteFileName = sPath + sFileWithoutPath;
            if (param.Count() < 3)
            {
                return false;
            }
            // Two-step protocol: InitRecording opens a new numbered file in paused state, then
            // StartRecording unpauses it; any other subcommand returns false.
            switch (param[2].ToString())
            {
                case "InitRecording":
                    // Re-runs the numbering with the current base name, so a file left by an
                    // earlier take moves the number on unless _override is set.
                    SetFileName(new List<string>() { Name, "SetFileName", sFileName }, false);
                    sCompleteFileName = sPath + sFileWithoutPath;
                    StartRecordInit(sCompleteFileName);
                    break;
                case "StartRecording":
                    StartRecord();
                    break;
                
                default:
                    return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool StartRecordTimer(List<string> param, bool bFromMaster)
        {
            // Same file preparation as InitRecording, but sets _attention so UpdateMTC unpauses
            // and stops the encoder at the configured frames.
            SetFileName(new List<string>() { Name, "SetFileName", sFileName }, false);
            sCompleteFileName = sPath + sFileWithoutPath;
            _attention = true;
            StartRecordInit(sCompleteFileName);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StartRecordInit(string file)
        {
            // Writes 32-bit float PCM from _record into a WAV file that starts paused; RF64 lets
            // the header switch to RF64 once the file outgrows plain WAV. Since _record is a
            // decoding stream, audio reaches the file only as _record is read.
            recHandle = BassEnc.BASS_Encode_Start(_record, file,
                BASSEncode.BASS_ENCODE_PCM | BASSEncode.BASS_ENCODE_PAUSE | BASSEncode.BASS_ENCODE_RF64, null, IntPtr.Zero);
            Bass.BASS_ErrorGetCode();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool StartRecord()
        {
            // Requires recHandle from StartRecordInit; _state is reported through GetConfig.
            BassEnc.BASS_Encode_SetPaused(recHandle, false);
            _state = true;
            ResRecStarted = new List<string>() { Name, "ResRecStarted"};
            OnGUIEvent(ResRecStarted);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool PauseRecord(List<string> param, bool bFromMaster)
        {
            // Pause goes through the channel handle, which addresses every encoder on _record.
            BassEnc.BASS_Encode_SetPaused(_record, true);
            _state = false;
            return true;
        }
        /// <summary>
        /// Stoppt die Aufnahme
        /// </summary>
        /// <param name="param"></param>
        /// <param name="bFromMaster"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool StopRecord(List<string> param, bool bFromMaster)
        {
            StopRecord();
            // The command variant also disarms the timer, so later frames in UpdateMTC no longer
            // start a take.
            _attention = false;
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool StopRecord()
        {
            // Stopping through the channel handle ends every encoder on _record and closes the
            // file; a new take needs InitRecording or StartRecordTimer again.
            BassEnc.BASS_Encode_Stop(_record);
            _state = false;
            _isWorking = false;
            // Stores the base name without number, folder or extension.
            sLastRecordedFile = sFileName;
            ResRecStopped = new List<string>() { Name, "ResRecStopped" };
            OnGUIEvent (ResRecStopped);
            return true;
        }
        /// <summary>
        /// Liefert die Konfiguration des Audiorecorders
        /// </summary>
        /// <param name="param"></param>
        /// <param name="bFromMaster"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool GetConfig(List<string> param, bool bFromMaster)
        {
            ResRecConfig = new List<string>() { Name, "ResRecConfig" };
            // Entry order is fixed: name, tag, start, end, state, file name, last file, override;
            // TimeSpans are written in XML duration form, e.g. 90 seconds as PT1M30S.
            ResRecConfig.Add(XmlConvert.ToString(_BeginTime));
            ResRecConfig.Add(XmlConvert.ToString(_EndTime));
            ResRecConfig.Add(XmlConvert.ToString(_state));
            ResRecConfig.Add(sFileName);
            ResRecConfig.Add(sLastRecordedFile);
            ResRecConfig.Add(XmlConvert.ToString(_override));
            OnGUIEvent(ResRecConfig);
            return true;
        }

#endregion
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateMTC(int Frame)
        {
            // Every frame is pushed to the GUI as the current timecode, whether or not recording
            // is armed.
            ResActTimeCode[2] = XmlConvert.ToString(Frame);
            OnGUIDataEvent(ResActTimeCode);
            // The start window is inclusive at both ends. At 25 fps with start 00:00:10 and end
            // 00:00:20, frames 250 to 500 qualify; a jump from 200 straight to 600 never starts
            // the take.
            if (!_isWorking && _attention && Frame >= BeginTimeFrames && Frame <= EndTimeFrames)
            {
                StartRecord();
                _isWorking = true;
                ResRecStarted = new List<string>() { Name, "ResRecStarted"};
                OnGUIEvent(ResRecStarted); 
            }
            // Checked after the start block, so a first frame equal to EndTimeFrames starts and
            // stops in the same call; in the example above frames 250 to 499 are recorded and
            // frame 500 stops.
            if (Frame >= EndTimeFrames && _attention && _isWorking)
            {
                // _attention stays set on this path, unlike with the StopRecording command.
                StopRecord();
                _isWorking = false;
                ResRecHalted = new List<string>() { Name, "ResRecHalted" };
                OnGUIEvent (ResRecHalted);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetMTC(int Frame)
        {
        }
    }
}
