/*
 * Builds a mono routing matrix in BASS in which every input can reach every output with its own
 * gain, then pans one chosen input across the outputs according to its distance from each speaker
 * position. The constructor creates one mixer per input and per output and a splitter for each
 * input/output pair, registers them as pins, and registers the text commands and events.
 * RecordVolume writes the gains for the ActSource row from a source point, and UpdateMTC opens and
 * closes a recording window in frames derived from BeginTime and EndTime. Save and Load persist
 * the times and speaker positions, and DestroyUnit frees all streams.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Mix;
using System.Xml;

using dorvoVel.ASEventArgs;
using iSObjects.Net;

namespace dorvoVel.Core
{
    class DynPanning2 : AudioUnitBase, IMTCReader
    {

#region Global Variables

        /// <summary>
        /// One mixer stream per input pin; each one is split into one splitter per output.
        /// </summary>
        private int[] _input;
        private int[] _output;
        /// <summary>
        /// Splitter handles indexed [input, output]. The volume of [i, j] is the gain with which
        /// input i reaches output j, so output j is the sum of column j over all inputs.
        /// </summary>
        private int[,] _tempStreams;
        private TimeSpan _BeginTime;
        /// <summary>
        /// Setting the time also recomputes BeginTimeFrames from _fps, truncating: 1 min 5.4 s at
        /// 25 fps gives 65.4 * 25 = 1635.
        /// </summary>
        private TimeSpan BeginTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _BeginTime; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _BeginTime = value;
                BeginTimeFrames = (int)(value.TotalSeconds * _fps);
            }
        }
        /// <summary>
        /// First frame at which UpdateMTC starts recording; it stays 0 until a start time is
        /// assigned through BeginTime.
        /// </summary>
        int BeginTimeFrames;
        private TimeSpan _EndTime;

        private TimeSpan EndTime
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _EndTime; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set 
            { 
                _EndTime = value;
                EndTimeFrames = (int)(value.TotalSeconds * _fps);
            }
        }
        /// <summary>
        /// Exclusive end of the recording window: a frame equal to this value already ends
        /// recording.
        /// </summary>
        private int EndTimeFrames;
        /// <summary>
        /// Last frame passed to UpdateMTC while recording was active.
        /// </summary>
        private int ActFrame;
        /// <summary>
        /// Row of _tempStreams that RecordVolume writes; it is 0 until SetInput picks another
        /// input.
        /// </summary>
        private int ActSource;
        /// <summary>
        /// Position per output, indexed like the second dimension of _tempStreams.
        /// </summary>
        Speaker[] SpeakerPositions;

        private bool _iSRecording;
        private int _fps;
        /// <summary>
        /// Milliseconds per frame by integer division: 25 fps gives 40, 30 fps gives 33.
        /// </summary>
        private int _fpsInMs;
        private int _samplerate;

#endregion

        /// <summary>
        /// Channel counts of zero or less become 1. fps must be nonzero, or the division for
        /// _fpsInMs throws. All splitters are built before the output mixers because each output
        /// mixer takes a whole column of them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal DynPanning2(string name, int samplerate, int numOutChans, int numInChans, int fps) : base(name)
        {
            _fps = 25;
            _samplerate = 48000;
            _samplerate = samplerate;
            _fps = fps;
            _fpsInMs = 1000 / _fps;

            //Anzahl der Channels bestimmen
            if (numInChans > 0)
                CountOfInputs = numInChans;
            else
                CountOfInputs = 1;

            if (numOutChans > 0)
                CountOfOutputs = numOutChans;
            else
                CountOfOutputs = 1;

            //DynPanning-Einheit mit Eigenschaften belegen
            Type = "DynPanning2";

            _input = new int[CountOfInputs];
            _output = new int[CountOfOutputs];
            //Hilfsstreams
            _tempStreams = new int[CountOfInputs, CountOfOutputs]; 
            SpeakerPositions = new Speaker[CountOfOutputs];

            for (int i = 0; i < CountOfInputs; i++)
            {
                // Decoding mixers are not played directly; they produce data only when something
                // pulls from them, here the splitters and whatever reads the pins.
                _input[i] = BassMix.BASS_Mixer_StreamCreate(_samplerate, 1,
                    BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_MIXER_RESUME | BASSFlag.BASS_SAMPLE_FLOAT);
                PinHandle InputPin = new PinHandle(Name, i + 1, PinTyp.In, _input[i]);

                //PinHandle Adden
                Streams.Add(InputPin);

                // Locking keeps the input mixer from being processed while its splitters are
                // attached; the lock is released after the inner loop.
                Bass.BASS_ChannelLock(_input[i], true);

                for (int j = 0; j < CountOfOutputs; j++)
                {
                    try
                    {

                        // Any exception from splitter creation surfaces as a plain Exception with
                        // this message.
                        _tempStreams[i, j] = BassMix.BASS_Split_StreamCreate(_input[i],
                            BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_SAMPLE_FLOAT, null);
                    }
                    catch
                    {
                        throw new Exception("MatrixFehler Split StreamCreate");
                    }
                    // Every route starts muted, so the outputs stay silent until RecordVolume
                    // raises the gains.
                    Bass.BASS_ChannelSetAttribute(_tempStreams[i, j], BASSAttribute.BASS_ATTRIB_VOL, 0.0f);
                }

                Bass.BASS_ChannelLock(_input[i], false);
            }

            for (int i = 0; i < CountOfOutputs; i++)
            {
                _output[i] = BassMix.BASS_Mixer_StreamCreate(_samplerate, 1, 
                    BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_MIXER_RESUME | BASSFlag.BASS_SAMPLE_FLOAT);
                PinHandle OutputPin = new PinHandle(base.Name, i + 1, PinTyp.Out, _output[i]);

                //PinHandle adden
                Streams.Add(OutputPin);

                Bass.BASS_ChannelLock(_output[i], true); //Verriegeln für den Schreibprozess

                for (int j = 0; j < CountOfInputs; j++)
                {
                    // The index order is [j, i]: input j feeding output i, so each output mixer
                    // sums that output's column.
                    BassMix.BASS_Mixer_StreamAddChannel(_output[i], _tempStreams[j, i],
                        BASSFlag.BASS_DEFAULT);
                }

                Bass.BASS_ChannelLock(_output[i], false);
            }

            double Winkel = 0;

            // Default layout on the diagonal, 0.04 apart: output 0 at (0, 0), output 1 at (0.04,
            // 0.04), output 2 at (0.08, 0.08). SetSpeakerPosition or Load replace these values.
            for (int i = 0; i < CountOfOutputs; i++)
            {
                Winkel = i * 0.01 * 4;
                SpeakerPositions[i] = new Speaker("");
                SpeakerPositions[i].x = Winkel;
                SpeakerPositions[i].y = Winkel;

            }

            // Handlers receive the parameter list with the unit name in param[0] and the command
            // in param[1], and arguments start at param[2], as the list built in Load shows.
            Commands.Add(new ASCommand(null, "Destroy", "", "Zerstört DynPanning" ,false, DynPanning_Destroy));
            Commands.Add(new ASCommand(null, "SetStartTime", "/[TIMECODE]", "Setzt die Startzeit des dynamischen Pannings" , true, SetStartTime));
            Commands.Add(new ASCommand(null, "SetEndTime", "/[TIMECODE]", "Setzt die Endzeit des dynamischen Pannings", true, SetEndTime));
            Commands.Add(new ASCommand(null, "SetSpeakerPosition", "/[INTEGER]/[FLOAT]/[FLOAT]", "Setzt die Position eines Lautsprechers", true, SetSpeakerPosition));
            Commands.Add(new ASCommand(null, "SetInput", "/[INTEGER]", "Setzt die aktuell gewählte Quelle des Pannings", true, SetInput));
            // CalcVolume is served by RecordVolume.
            Commands.Add(new ASCommand(null, "CalcVolume", "/[TIMECODE]/[FLOAT]/[FLOAT]", "", true, RecordVolume));

            Commands.Add(new ASCommand(null, "GetStartTime", "", "ermittelt die gesetzte Startzeit" , true, GetStartTime));
            Commands.Add(new ASCommand(null, "GetEndTime", "", "ermittelt die gesetzte Startzeit" , true, GetEndTime));

            Commands.Add(new ASCommand(null, "SetConfig", "", "Kommando für die Gui" ,false, SetConfig));
            Commands.Add(new ASCommand(null, "GetConfig", "", "Kommando für die Gui", false, GetConfig));

            Events.Add(new ASEvent(null,"RespStartTime", "/[TIMECODE]", "Startzeit"));
            Events.Add(new ASEvent(null, "RespEndTime", "/[TIMECODE]", "Endzeit"));
            Events.Add(new ASEvent(null,"RespAllMidiDevices", "/[STRING]", "Liste aller Midi Devices im System"));


        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void Save(XmlElement Config)
        {
            base.Save(Config);
            // XmlConvert writes TimeSpans as ISO 8601 durations, for example PT1M5.4S for 1 min
            // 5.4 s, which Load reads back with XmlConvert.ToTimeSpan.
            Config.SetAttribute("StartTime", XmlConvert.ToString(BeginTime));
            Config.SetAttribute("EndTime", XmlConvert.ToString(EndTime));
            // One Speaker element per output, in output order; Load replays them through
            // SetSpeakerPosition.
            for (int i = 0; i < SpeakerPositions.Length; i++)
            {
                XmlElement speaker = Config.OwnerDocument.CreateElement("Speaker");
                speaker.SetAttribute("Id", XmlConvert.ToString(i));
                speaker.SetAttribute("x", XmlConvert.ToString(SpeakerPositions[i].x));
                speaker.SetAttribute("y", XmlConvert.ToString(SpeakerPositions[i].y));
                Config.AppendChild(speaker);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool Load(XmlElement Config, List<string> LoadProtocol)
        {
            base.Load(Config, LoadProtocol);
            // Projects saved without times keep the defaults.
            if (Config.Attributes["StartTime"] != null)
            {
                // Only StartTime is checked, so EndTime is read under the same condition and
                // expected with it. Assigning through the properties recomputes both frame counts.
                BeginTime = XmlConvert.ToTimeSpan(Config.GetAttribute("StartTime"));
                EndTime = XmlConvert.ToTimeSpan(Config.GetAttribute("EndTime"));
            }
            // Each saved speaker is replayed as a SetSpeakerPosition command with bFromMaster
            // false. A bad Id or number sends a Nack from that handler, but Load still returns
            // true.
            foreach (XmlElement speaker in Config.SelectNodes("Speaker"))
                SetSpeakerPosition(new List<string> { Name, "SetSpeakerPosition", speaker.GetAttribute("Id"), speaker.GetAttribute("x"), speaker.GetAttribute("y") }, false);
            return true;
        }

        #region *** Command Methods ***

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool GetStartTime(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 1)
                return false;

            // Emits HH:MM:SS followed by the Milliseconds component padded to at least two digits,
            // so 1 min 5.4 s yields RespStartTime/'00:01:05:400'. Only the Hours component is
            // used, so whole days do not appear.
            OnEvent("RespStartTime/'" + BeginTime.Hours.ToString("00", System.Globalization.CultureInfo.InvariantCulture) + ":" + BeginTime.Minutes.ToString("00", System.Globalization.CultureInfo.InvariantCulture) + ":" +
               BeginTime.Seconds.ToString("00", System.Globalization.CultureInfo.InvariantCulture) + ":" +
               BeginTime.Milliseconds.ToString("00", System.Globalization.CultureInfo.InvariantCulture) + "'");

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool GetEndTime(List<string> param, bool bFromMaster)
        {
           if (param.Count <= 1)
                return false;
 
            // Same layout as the RespStartTime event, built from EndTime.
            OnEvent("RespEndTime/'" + EndTime.Hours.ToString("00", System.Globalization.CultureInfo.InvariantCulture) + ":" + EndTime.Minutes.ToString("00", System.Globalization.CultureInfo.InvariantCulture) + ":" +
               EndTime.Seconds.ToString("00", System.Globalization.CultureInfo.InvariantCulture) + ":" +
               EndTime.Milliseconds.ToString("00", System.Globalization.CultureInfo.InvariantCulture) + "'");

            return true;
        }

        /// <summary>
        /// Setzt die Startzeit
        /// </summary>
        /// <param name="param">Liste der Parameter</param>
        /// <param name="bFromMaster">Kommando kommt vom Mastersystem</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SetStartTime(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 1)
                return false;

            try
            {
                // Expects a timecode 'HH:MM:SS:FF' in param[2]. "'00:01:05:10'" gives 1 min 5.4 s.
                // Missing fields or non-numeric text end up in the catch and send a Nack.
                BeginTime = TC_Functions.iSyTC2TimeSpan(param[2]);
                return true;
            }
            catch
            {
                string iIllegalString = "Falsches Eingabeformat : DynPan/SetStartTime ";
                iIllegalString = Slash.QSlash(iIllegalString);
                OnEvent("Nack/" + iIllegalString);
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SetEndTime(List<string> param, bool bFromMaster)
        {
           if (param.Count <= 1)
                return false;

           try
           {
                // Same timecode parse as SetStartTime; the setter recomputes EndTimeFrames. A
                // parse error sends a Nack and leaves EndTime unchanged.
                EndTime = TC_Functions.iSyTC2TimeSpan(param[2]);
                return true;
            }
            catch
            {
                string iIllegalString = "Falsches Eingabeformat : DynPan/SetStartTime ";
                iIllegalString = Slash.QSlash(iIllegalString);
                OnEvent("Nack/" + iIllegalString);
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SetSpeakerPosition(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 1)
                return false;

            try
            {
                // XmlConvert parses independently of culture, so x and y need a decimal point. An
                // Id outside 0 to outputs minus 1 throws and ends in the Nack below. If x parses
                // but y fails, x is already stored.
                int id = XmlConvert.ToInt32(param[2]);
                SpeakerPositions[id].x = XmlConvert.ToDouble(param[3]);
                SpeakerPositions[id].y = XmlConvert.ToDouble(param[4]);
                return true;
            }
            catch
            {
                string iIllegalString = "Falsches Eingabeformat : DynPan/SetSpeakerPosition ";
                iIllegalString = Slash.QSlash(iIllegalString);
                OnEvent("Nack/" + iIllegalString);
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SetInput(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 1)
                return false;

            try
            {
                int source = XmlConvert.ToInt32(param[2]);
                // Checked against the first dimension, the input count, so ActSource always stays
                // a valid row for RecordVolume.
                if (source < 0 || source >= _tempStreams.GetLength(0))
                    throw new ArgumentOutOfRangeException("param");
                ActSource = source;
                return true;
            }
            catch
            {
                string iIllegalString = "Falsches Eingabeformat : DynPan/SetSpeakerPosition ";
                iIllegalString = Slash.QSlash(iIllegalString);
                OnEvent("Nack/" + iIllegalString);
                return false;
            }
        }

       /// <summary>
       /// Sets the gain of each route from ActSource to an output by the distance of point (X, Y)
       /// from that output's speaker, with a fixed range of 0.5. Rows of other inputs keep their
       /// gains. Parse errors in param[3] or param[4] are not caught here and reach the caller.
       /// </summary>
       [MethodImpl(MethodImplOptions.NoInlining)]
        private bool RecordVolume(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 1)
                return false;

            string Timecode = param[2];
            double X = XmlConvert.ToDouble(param[3]);
            double Y = XmlConvert.ToDouble(param[4]);
            for (int i = 0; i < SpeakerPositions.Count(); i++)
            {
                // With the default speakers and a source at (0.1, 0.1): speaker 0 is about 0.141
                // away, giving gain 1 - 0.141/0.5 ≈ 0.717. Speaker 1 is about 0.085 away, giving ≈
                // 0.830.
                float erg = IsInRange(X, Y, SpeakerPositions[i].x, SpeakerPositions[i].y, 0.5);

                Bass.BASS_ChannelSetAttribute(_tempStreams[ActSource, i], BASSAttribute.BASS_ATTRIB_VOL, erg);
            }

            return true;
        }

        /// <summary>
        /// Linear falloff: 1 at the speaker position, 0 at or beyond Range. A distance of 0.25 with
        /// a range of 0.5 gives 0.5.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private float IsInRange(double SourcePx, double SourcePy, double SpeakerPx, double SpeakerPy, double Range)
        {
            double Abstand = Math.Sqrt((SourcePx - SpeakerPx) * (SourcePx - SpeakerPx)
                + (SourcePy - SpeakerPy) * (SourcePy - SpeakerPy));

            if (Abstand > Range)
                return 0;
            else
                return 1f - (float)(Abstand / Range);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SetConfig(List<string> param, bool bFromMaster)
        {
            // Only requires more than two entries and then reports success; no state changes.
            if (param.Count <= 2)
                return false;

          return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool GetConfig(List<string> param, bool bFromMaster)
        {
            //Command generieren
            OnGUIEvent(new List<string>() { Name, "RespCountOfInputs", XmlConvert.ToString(CountOfInputs) });

            return true;
        }


        /// <summary>
        /// Generische Destroy-Methode, CommandHandler
        /// </summary>
        /// <param name="strlst">Liste der Kommandoparameter</param>
        /// <param name="bFromMaster">Kommando kommt vom Mastersystem</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool DynPanning_Destroy(List<string> strlst, bool bFromMaster)
        {
            this.Dispose();
            return true;
        }

        /// <summary>
        /// Löscht alle Streams und Hilfsstreams
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool DestroyUnit()
        {
            //Entfernen der Output-Channels (Streams)
            for (int i = 0; i < Streams.Count; i++)
            {
                if (null != Streams[i])
                {
                    Bass.BASS_StreamFree(Streams[i].StreamID);
                    Streams[i].Dispose();
                }
            }
            Streams.Clear();

            //Entfernen der Output-Channels (TempStreams)
            for (int i = 0; i < this.CountOfInputs; i++)
            {
                // Splitters are not in Streams and are freed here separately; each slot is set to
                // 0 once its stream is freed.
                for (int j = 0; j < this.CountOfOutputs; j++)
                {
                    Bass.BASS_StreamFree(_tempStreams[i, j]);
                    _tempStreams[i, j] = 0;
                }
            }

            return true;

        }
        #endregion




        /// <summary>
        /// Kommt aus der Basisklasse zurück. Ist als ein Hilfskommando zu
        /// betrachten und darf nicht von Kommandohandlern aufgerufen werden
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool Stop()
        {
            // Does nothing and reports success.
            return true;
        }

        #region *** AudioUnit Interface ***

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
        #endregion

        #region *** IMTCReader-IF ***
        /// <summary>
        /// With 25 fps, a begin of 10 s (frame 250) and an end of 20 s (frame 500): frame 249 does
        /// nothing, frame 250 starts recording and raises RecordingStarted once, and frames 251 to
        /// 499 update ActFrame. If BeginTimeFrames is not below EndTimeFrames, recording never
        /// starts.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateMTC(int frames)
        {
            /* Annahme: Begin und End sind gesetzt, fps auch. */
            if (!_iSRecording && frames >= BeginTimeFrames && frames < EndTimeFrames)
            {
                //Starte Aufnahme
                _iSRecording = true;
                OnGUIEvent(new List<string>() { Name, "RecordingStarted" });
            }

            // This test does not look at _iSRecording, so RecordingEnded is sent on every call
            // whose frame is at or past EndTimeFrames.
            if (frames >= EndTimeFrames)
            {
                //Beende Aufnahme
                _iSRecording = false;
                OnGUIEvent(new List<string>() { Name, "RecordingEnded" });
            }

            if (_iSRecording)
            {
                ActFrame = frames;
            }
        }



        /// <summary>
        /// The frame passed in is ignored.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetMTC(int Frame)
        {
        }



        #endregion

        
    }

    /// <summary>
    /// Holds four values, _X, _Y, _R and _V, that are set once in the constructor and cannot be
    /// changed afterwards because the setters are private.
    /// </summary>
    class SourceValue
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal SourceValue(double x, double y, double r, float v)
        {
            _X = x;
            _Y = y;
            _R = r;
            _V = v;
        }
        internal double _X      { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        internal double _Y { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        internal double _R { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        internal float _V { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }


    }




}
