/*
 * Routes each of several mono inputs to several mono outputs through a matrix of BASS split
 * streams, and changes the gain of every input-output pair over time from timecode. The
 * constructor builds one decoding mixer per input and splits it once per output at volume zero. It
 * adds one split from each input to every output mixer, so the volume of split [i, j] is the gain
 * from input i to output j. Commands edit a panning configuration of sources with timed keyframes
 * and speakers, and each edit rebuilds a volume table per pair and tick. UpdateMTC and SetMTC map
 * timecode frames to a tick of two frames, and SetVolumeFrame copies that tick's volumes onto the
 * splits.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using iSObjects.Net;
using System.Threading;
using Timer = System.Timers;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Mix;
using System.Runtime.ConstrainedExecution;

namespace dorvoVel.Core
{
    class DynPanning : AudioUnitBase, IMTCReader
    {
        /// <summary>
        /// Input mixer handles, one per input pin; each is the source of one row of splits in
        /// _tempStreams.
        /// </summary>
        private int[] _input;
        private int[] _output;
		/// <summary>
		/// _tempStreams[i, j] is the split of input i that feeds output j; its volume attribute is
		/// the only place where a gain is set.
		/// </summary>
		private int[,] _tempStreams;
        /// <summary>
        /// Index into the third dimension of _volumes, counted in pairs of timecode frames from
        /// BeginTimeFrames.
        /// </summary>
        private int _tick;
        /// <summary>
        /// DPC holds the sources with their keyframes, the speakers, the start time, the duration
        /// and the area size; every volume rebuild reads it.
        /// </summary>
        private DynamicPanningConfig DPC;

        private TimeSpan _BeginTime;
        private TimeSpan _EndTime;
        /// <summary>
        /// BeginTimeFrames and EndTimeFrames are set by the BeginTime and EndTime setters and are
        /// compared against incoming timecode frames.
        /// </summary>
        private int BeginTimeFrames;
        private int EndTimeFrames;
        /// <summary>
        /// Serialized configuration that Save writes and GetConfig returns, so every change to DPC
        /// is followed by saving it here again.
        /// </summary>
        private string DPCCurrentString;
        private TimeSpan _meanTime;

        /// <summary>
        /// Filled only by PreCalculation. It is null until the first call and is replaced by a new
        /// all-zero array on every rebuild.
        /// </summary>
        private float[,,] _volumes; //[inputs][outputs][ticks]

        /// <summary>
        /// Set when timecode enters the animation window, cleared at its end or by ClearParameter.
        /// </summary>
        private bool _aniIsWorking;
        private int _fps = 25;

        /// <summary>
        /// Milliseconds per frame by integer division, 40 at 25 fps.
        /// </summary>
        private int _fpsInMs;
        private int _samplerate = 48000;

        /// <summary>
        /// fps must be nonzero because it divides 1000 below; channel counts of zero or less fall
        /// back to one.
        /// </summary>
        internal DynPanning(string name, Int32 samplerate, int numOutChans, int numInChans, int fps) : base(name)
        {
            this._samplerate = samplerate;
            this._fps = fps;
            this._fpsInMs = 1000 / _fps;

            if (numInChans > 0) this.CountOfInputs = numInChans;
            else this.CountOfInputs = 1;
            if (numOutChans > 0) this.CountOfOutputs = numOutChans;
            else this.CountOfOutputs = 1;

            this.Type = "DynPanning";

            this._input = new int[this.CountOfInputs];
            this._output = new int[this.CountOfOutputs];
            this._tempStreams = new int[this.CountOfInputs, this.CountOfOutputs];

            // create Inputs
            for (int i = 0; i < this.CountOfInputs; i++)
            {
                // Each input is a mono float decoding mixer; it yields data only when the splits
                // that read from it are pulled.
                this._input[i] = BassMix.BASS_Mixer_StreamCreate(this._samplerate, 1, BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_MIXER_RESUME | BASSFlag.BASS_SAMPLE_FLOAT);
				// Pins are numbered from 1, and the input pins are registered in Streams ahead of
				// the output pins.
				this.Streams.Add(new PinHandle(this.Name, i + 1, PinTyp.In, this._input[i]));
				// avoid inefficient splits for ALL channels
				Bass.BASS_ChannelLock(this._input[i], true);
                for (int j = 0; j < this.CountOfOutputs; j++)
                {
					try
					{
					// The split reads from the input mixer; with no channel map it carries the
					// input's single channel.
					this._tempStreams[i, j] = BassMix.BASS_Split_StreamCreate(this._input[i], BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_SAMPLE_FLOAT, null);
					} catch
					{
						// Any failure leaves the constructor with this generic exception in place
						// of the original one.
						throw new System.Exception("MatrixFehler Split StreamCreate");
					}
					// set volume to minimum for each pin separately (volume may change in mtc)
					Bass.BASS_ChannelSetAttribute(this._tempStreams[i, j], BASSAttribute.BASS_ATTRIB_VOL, 0f);
                }
				// Unlocking lets the input mixer process again once all of its splits exist.
				Bass.BASS_ChannelLock(this._input[i], false);
			}

            // create outputs
            for (int i = 0; i < this.CountOfOutputs; i++)
            {
                // create output
                this._output[i] = BassMix.BASS_Mixer_StreamCreate(this._samplerate, 1, BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_MIXER_RESUME | BASSFlag.BASS_SAMPLE_FLOAT);
				// Output i receives split [j, i] of every input j, so each output sums all inputs
				// weighted by their split volumes.
				this.Streams.Add(new PinHandle(this.Name, i + 1, PinTyp.Out, this._output[i]));
				// avoid inefficient updating of output
				Bass.BASS_ChannelLock(this._output[i], true);
				// connect all signals (splitstreams) to it
				for (int j = 0; j < this.CountOfInputs; j++)
					BassMix.BASS_Mixer_StreamAddChannel(this._output[i], this._tempStreams[j, i], BASSFlag.BASS_DEFAULT);

				// now we can do updates
				Bass.BASS_ChannelLock(this._output[i], false);

            }

            // In the handlers below, the first argument of a command is param[2].
            this.Commands.Add(new ASCommand(null,
				"Destroy",
				"",
				"Zerstört DynPanning",
				 false,
				new MLCommandHandler(this.DynPanning_Destroy)));

			Commands.Add(new ASCommand(null,
				"SetStartTime",
				"/[TIMECODE]",
				ResManager.GetCmdHelp("Gen_SetStartTime"),
				true,
				new MLCommandHandler(this.SetStartTime)));

			Commands.Add(new ASCommand(null,
				"GetAllMidiDevices",
				"",
				"Schliesst das aktuell geöffnete Mididevice",
				false,
				new MLCommandHandler(this.GetAllMidiDevices)));

			Commands.Add(new ASCommand(null,
				"InsertKeyFrame",
				"/[STRING]/[TIMECODE]/[FLOAT]/[FLOAT]/[FLOAT]",
				"SourceName/TimeCode/Xpos/YPos/Range",
				false,
				new MLCommandHandler(this.InsertKeyFrame)));

			Commands.Add(new ASCommand(null,
				"DeleteKeyFrame",
				"/[STRING]/[TIMECODE]",
				"SourceName/TimeCode",
				false,
				new MLCommandHandler(this.DeleteKeyFrame)));

			Commands.Add(new ASCommand(null,
				"PreCalculate",
				"",
				"Precalc",
				false,
				new MLCommandHandler(this.PreCalculate)));

			Commands.Add(new ASCommand(null,
				"GetStartTime",
				"",
				ResManager.GetCmdHelp("Gen_GetStartTime"),
				true,
				new MLCommandHandler(this.GetStartTime)));

			Commands.Add(new ASCommand(null,
				"GetEndTime",
				"",
				ResManager.GetCmdHelp("Gen_GetEndTime"),
				true,
				new MLCommandHandler(this.GetEndTime)));

			Commands.Add(new ASCommand(null,
				"SetConfig",
				"",
				"Kommando für die Gui",
				false,
				new MLCommandHandler(this.SetConfig)));

			Commands.Add(new ASCommand(null,
				"GetConfig",
				"",
				"Kommando für die Gui",
				false,
				new MLCommandHandler(this.GetConfig)));


			// RespStartTime and RespEndTime are the events sent by GetStartTime and GetEndTime.
			this.Events.Add(new ASEventArgs.ASEvent(null,
				"RespStartTime",
				"/[TIMECODE]",
				ResManager.GetEvtHelp("Gen_StartTimeResp")));

			this.Events.Add(new ASEventArgs.ASEvent(null,
				"RespEndTime",
				"/[TIMECODE]",
				ResManager.GetEvtHelp("Gen_EndTimeResp")));

            // Defaults are a start at zero, ten minutes length and a 510 by 425 area;
            // PreCalculation multiplies positions by SizeX and SizeY.
            this.DPC = new DynamicPanningConfig();
            this.DPC.StartTime = TimeSpan.Zero;
            this.DPC.Duration = TimeSpan.FromMinutes(10);
            this.DPC.SizeX = 510;
            this.DPC.SizeY = 425;

            // The defaults are serialized at once, so GetConfig and Save have a string before any
            // SetConfig or Load.
            this.DPCCurrentString = this.DPC.Save();
        }

        #region Saving/Loading
        /// <summary>
        /// The configuration is written as the inner XML of a DynamicPanning child, taken from
        /// DPCCurrentString rather than by saving DPC again.
        /// </summary>
        internal override void Save(XmlElement Config)
        {
            base.Save(Config);

            var element = Config.OwnerDocument.CreateElement("DynamicPanning");
            element.InnerXml = this.DPCCurrentString;
            Config.AppendChild(element);
        }

        /// <summary>
        /// Without a DynamicPanning child the constructor defaults stay and no volumes are built.
        /// The method returns true whatever base.Load reports.
        /// </summary>
        internal override bool Load(XmlElement Config, List<string> LoadProtocol)
        {
            base.Load(Config, LoadProtocol);

            var dynpanelements = Config["DynamicPanning"];

            if (dynpanelements != null)
            {
                this.DPCCurrentString = dynpanelements.InnerXml;
                DPC.Load(this.DPCCurrentString);

                this.BeginTime = DPC.StartTime;
                this.PreCalculation();
            }
            return true;
        }
        #endregion

        #region Properties
        /// <summary>
        /// The setter also stores the frame number, truncated: 2.5 s at 25 fps is 62.5, stored as
        /// 62.
        /// </summary>
        private TimeSpan BeginTime
        {
            get
            {
                return this._BeginTime;
            }
            set
            {
                this._BeginTime = value;
                this.BeginTimeFrames = (int)(value.TotalSeconds * this._fps);
            }
        }
        /// <summary>
        /// Set only by PreCalculation; its frame number closes the animation window in UpdateMTC
        /// and SetMTC.
        /// </summary>
        private TimeSpan EndTime
        {
            get
            {
                return this._EndTime;
            }
            set
            {
                this._EndTime = value;
                this.EndTimeFrames = (int)(value.TotalSeconds * this._fps);
            }
        }
        /// <summary>
        /// Reading the getter has a side effect: a zero Duration sends a Nack event and yields
        /// zero.
        /// </summary>
        private TimeSpan _MeanTime
        {
            get
            {
                if (this.DPC.Duration == TimeSpan.Zero)
                {
                    string text = "Duration must not be 0";
					text = Slash.QSlash(text);
					OnEvent("Nack/" + text);
                    return this._meanTime = TimeSpan.Zero;
                }

                this._meanTime = this.DPC.Duration;
                return this._meanTime;
            }
            set
            {
                this._meanTime = value;
            }
        }
        #endregion

        #region MatrixCommand
        /// <summary>
        /// Needs at least two words in param and reports DPC.StartTime. The format "00" pads to two
        /// digits but does not cut, so 250 ms prints as 250 and 5 ms prints as 05.
        /// </summary>
        private bool GetStartTime(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 1)
                return false;

            this.OnEvent("RespStartTime/'" + this.DPC.StartTime.Hours.ToString("00", CultureInfo.InvariantCulture) + ":"
                                           + this.DPC.StartTime.Minutes.ToString("00", CultureInfo.InvariantCulture) + ":"
                                           + this.DPC.StartTime.Seconds.ToString("00", CultureInfo.InvariantCulture) + ":"
                                           + this.DPC.StartTime.Milliseconds.ToString("00", CultureInfo.InvariantCulture) + "'");


            return true;
        }

        /// <summary>
        /// Reports EndTime as last computed by PreCalculation, which can be a keyframe time rather
        /// than start plus duration.
        /// </summary>
        private bool GetEndTime(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 1)
                return false;

            this.OnEvent("RespEndTime/'" + this.EndTime.Hours.ToString("00", CultureInfo.InvariantCulture) + ":"
                                         + this.EndTime.Minutes.ToString("00", CultureInfo.InvariantCulture) + ":"
                                         + this.EndTime.Seconds.ToString("00", CultureInfo.InvariantCulture) + ":"
                                         + this.EndTime.Milliseconds.ToString("00", CultureInfo.InvariantCulture) + "'");

            return true;
        }

        /// <summary>
        /// Sends all MIDI input device descriptions in one event, each one followed by a slash; any
        /// exception while listing them becomes a Nack.
        /// </summary>
        private bool GetAllMidiDevices(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 1)
                return false;
            try
            {
                string deviceList = "RespAllMidiDevices" + "/";
                foreach (string s in radio42.Multimedia.Midi.MidiInputDevice.GetDeviceDescriptions())
                {
                    deviceList += s;
                    deviceList += "/";
                }
                OnEvent(deviceList);
                return true;
            } catch
            {
				string text = " Midi Interfaces konnten nicht geöffnet werden";
				text = Slash.QSlash(text);
				OnEvent("Nack/" + text);
                return false;
            }
        }

        /// <summary>
        /// An exception from parsing param[2], or a missing argument, lands in the catch and is
        /// answered with a Nack.
        /// </summary>
        private bool SetStartTime(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 1)
                return false;

            // StartTime
            try
            {
                TimeSpan ts = TC_Functions.iSyTC2TimeSpan(param[2]);

                this.DPC.StartTime = ts;
                // The timecode follows BeginTime and the volumes are rebuilt for the new start;
                // GetConfig and Save follow DPCCurrentString.
                this.BeginTime = ts;
                this.PreCalculation();
                this.DPCCurrentString = this.DPC.Save();
                return true;
            }
            catch
            {
				string text = "Falsches Eingabeformat : DynPan/SetStartTime ";
				text = Slash.QSlash(text);
				OnEvent("Nack/" + text);
                return false;
            }
        }

        /// <summary>
        /// Needs param[2]. The raw string is stored and echoed to the GUI before DPC.Load reads it,
        /// and no exception here is caught.
        /// </summary>
        private bool SetConfig(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 2)
                return false;

            this.DPCCurrentString = param[2];
            this.OnGUIEvent(new List<string>() {this.Name, "SetConfig", this.DPCCurrentString});
            
            this.DPC.Load(this.DPCCurrentString);
            this.BeginTime = DPC.StartTime;

            this.PreCalculation();

            return true;
        }

        /// <summary>
        /// Returns the stored string without checking param.
        /// </summary>
        private bool GetConfig(List<string> param, bool bFromMaster)
        {
            this.OnGUIEvent(new List<string>() { this.Name, "GetConfigResp", this.DPCCurrentString });
            return true;
        }
        /// <summary>
        /// Rebuilds the volume table on request; any exception is answered with a Nack about the
        /// end time.
        /// </summary>
        private bool PreCalculate(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 1)
                return false;
            try
            { 
                this.PreCalculation();
                return true;
            }
            catch
            {
				string text = "Endzeit darf nicht kleiner Null sein ";
				text = Slash.QSlash(text);
				OnEvent("Nack/" + text);
                return false;
            }
        }

		/// <summary>
		/// Expects source name, quoted timecode, x, y and range in param[2] to param[6]. With fewer
		/// words an index throws and the catch sends a Nack. For example '00:01:02:250' gives 0 h,
		/// 1 min, 2 s, 250 ms.
		/// </summary>
		private bool InsertKeyFrame(List<string> param, bool bFromMaster)
		{
			if (param.Count <= 1)
				return false;
		    try
		    {
                SourceKeyFrame skf = new SourceKeyFrame();
                string SourceName = param[2];

                // The timecode arrives in the quoted form that RespStartTime emits. The first
                // character of the first field and the last character of the last field (the
                // quotes) are dropped before parsing.
                string[] vs = param[3].Split(':');
                vs[0] = vs[0].Remove(0, 1);
                vs[3] = vs[3].Remove(vs[3].Length - 1);

                skf.t = new TimeSpan(0,
                                  Convert.ToInt32(vs[0]),
                                  Convert.ToInt32(vs[1]),
                                  Convert.ToInt32(vs[2]),
                                  Convert.ToInt32(vs[3]));

                skf.x = Convert.ToDouble(param[4]);
                skf.y = Convert.ToDouble(param[5]);
                skf.Range = Convert.ToDouble(param[6]);

                // Unknown source names are refused; keyframes are added only to sources that
                // already exist in the configuration.
                if (DPC.Sources.ContainsKey(SourceName))
                {
                    // DPCCurrentString is saved again after the rebuild, so Save and GetConfig
                    // include the new keyframe.
                    this.DPC.Sources[SourceName].KeyFrames.Add(skf.t, skf);
                    this.PreCalculation(SourceName);
                    this.DPCCurrentString = this.DPC.Save();
                }
                else
                {
					string text = "Source konnte nicht gefunden werden : DynPan/InsertKeyFrame";
					text = Slash.QSlash(text);
					OnEvent("Nack/" + text);
                    return false;
				}

			return true;
		    }
		    catch
            {
				string text = "Keyframe konnte nicht gesetzt werden : DynPan/InsertKeyFrame";
				text = Slash.QSlash(text);
				OnEvent("Nack/" + text);
				return false;
		    }
		}

        /// <summary>
        /// Parses the timecode the same way as InsertKeyFrame, and the keyframe time must match
        /// exactly.
        /// </summary>
        private bool DeleteKeyFrame(List<string> param, bool bFromMaster)
		{
			if (param.Count <= 1)
				return false;

		    try
		    {
                string SourceName = param[2];

                string[] vs = param[3].Split(':');
                vs[0] = vs[0].Remove(0, 1);
                vs[3] = vs[3].Remove(vs[3].Length - 1);

                TimeSpan t = new TimeSpan(0,
                                  Convert.ToInt32(vs[0]),
                                  Convert.ToInt32(vs[1]),
                                  Convert.ToInt32(vs[2]),
                                  Convert.ToInt32(vs[3]));
                if (DPC.Sources.ContainsKey(SourceName))
                {
                    if (DPC.Sources[SourceName].KeyFrames.ContainsKey(t))
                    {
                        // The volumes are rebuilt at once, as InsertKeyFrame does.
                        this.DPC.Sources[SourceName].KeyFrames.Remove(t);
                        this.PreCalculation(SourceName);
                        this.DPCCurrentString = this.DPC.Save();
                        return true;
                    }

                    string text = "KeyFrame konnte nicht gefunden werden : DynPan/DeleteKeyFrame";
                    text = Slash.QSlash(text);
                    OnEvent("Nack/" + text);
                    return false;
                }
                else
                {
					string text = "Source konnte nicht gefunden werden : DynPan/DeleteKeyFrame";
					text = Slash.QSlash(text);
					OnEvent("Nack/" + text);
                    return false;
                }
		    }
		    catch
		    {

				// Parse and index failures are reported with the same message as a missing
				// keyframe.
				string text = "KeyFrame konnte nicht gefunden werden : DynPan/DeleteKeyFrame";
				text = Slash.QSlash(text);
				OnEvent("Nack/" + text);
                return false;
		    }


		}

        private bool DynPanning_Destroy(List<string> strlst, bool bFromMaster)
        {
            this.Dispose();
            return true;
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Frees every pin stream, both the input and the output mixers, and disposes each handle
        /// object before clearing the list.
        /// </summary>
        protected override bool DestroyUnit()
        {
            for (int i = 0; i < this.Streams.Count; i++)
            {
                if (this.Streams[i] != null)
                {
                    Bass.BASS_StreamFree(this.Streams[i].StreamID);
                    this.Streams[i].Dispose();
                }
            }
            this.Streams.Clear();

			// free splits manually, because parent mixer is not dynamic
			for (int i = 0; i < this.CountOfInputs; i++)
				for (int j = 0; j < this.CountOfOutputs; j++)
				{
					// The handles are zeroed so the array holds no freed handles after
					// destruction.
					Bass.BASS_StreamFree(this._tempStreams[i, j]);
					this._tempStreams[i, j] = 0;
				}
            return true;
        }

        protected override bool Stop()
        {
            return true;
        }

        /// <summary>
        /// Clearing the flag makes the next UpdateMTC call inside the window work out _tick again
        /// on entry.
        /// </summary>
        protected override void ClearParameter()
        {
            this._aniIsWorking = false;
        }

        protected override void StartUpdate()
        {}

        protected override void StopUpdate()
        {}
        #endregion

        #region Methods
        /// <summary>
        /// EndTime is the latest keyframe over all sources; StartTime plus Duration applies only
        /// when no source has any keyframe. With keyframes up to 00:00:30, EndTime is 30 s even
        /// with the ten-minute default.
        /// </summary>
        private void PreCalculation()
        {
            this.EndTime = this.DPC.Sources.Values
                            .Where(a => a.KeyFrames.Count > 0)
                            .Select(a => a.KeyFrames.Keys.Max())
                            .DefaultIfEmpty(this.DPC.StartTime + this.DPC.Duration)
                            .Max();


            // At 25 fps and 30 s after the start: 30 × 25 / 2 = 375, so the table has 376 ticks,
            // indices 0 to 375.
            int ticks = this.CalcTicks(this.DPC.StartTime, this.EndTime);
            // The new array starts at zero, so any source skipped below stays silent on every
            // output.
            this._volumes = new float[this.CountOfInputs, this.CountOfOutputs, ticks + 1];

            SortedList<TimeSpan, SourceKeyFrame> _sourceKeyFrames = new SortedList<TimeSpan, SourceKeyFrame>(); // temporary SourceKeyFrames

            for (int si = 0; si < this.DPC.Sources.Count; si++)
            {
                // A source needs two keyframes to interpolate; with zero or one, its volumes stay
                // zero.
                if (this.DPC.Sources.ElementAt(si).Value.KeyFrames.Count >= 2)
                {
                    _sourceKeyFrames.Clear();
                    foreach (KeyValuePair<TimeSpan, SourceKeyFrame> kf in this.DPC.Sources.ElementAt(si).Value.KeyFrames)
                    {
                        _sourceKeyFrames.Add(kf.Key, kf.Value);
                    }
                    // A copy of the last keyframe is appended at EndTime so the last position
                    // holds until the end. The ContainsKey check keeps SortedList.Add from
                    // throwing on a duplicate key.
                    if (!this.DPC.Sources.ElementAt(si).Value.KeyFrames.ContainsKey(this.EndTime))
                    {
                        SourceKeyFrame last = this.DPC.Sources.ElementAt(si).Value.KeyFrames.Last().Value;
                        SourceKeyFrame kf = new SourceKeyFrame();

                        kf.t = this.EndTime;
                        kf.x = last.x;
                        kf.y = last.y;
                        kf.Range = last.Range;

                        _sourceKeyFrames.Add(this.EndTime, kf);
                    }

                    int FrameCounter = 0;
                    SourceKeyFrame vorne = null;
                    // vorne and hinten are the earlier and later keyframe of the current segment,
                    // and FrameCounter indexes the next keyframe to take.
                    SourceKeyFrame hinten = _sourceKeyFrames.ElementAt(FrameCounter++).Value;
                    double deltaX = 0, deltaY = 0, deltaT = 0;

                    double deltaXframe = 0, deltaYframe = 0, deltaRangeframe = 0;

                    int stepCountForDeltas = 0;
                    double nextKeyFrameExactFrame = 0;
                    for (int currentframe = 0; currentframe <= ticks; currentframe++)
                    {
                        // A new segment starts on the first tick and whenever the tick passes the
                        // rounded tick of hinten.
                        if (currentframe > nextKeyFrameExactFrame || vorne == null)
                        {
                            vorne = hinten;
                            hinten = _sourceKeyFrames.ElementAt(FrameCounter++).Value;

                            deltaX = hinten.x - vorne.x;
                            deltaY = hinten.y - vorne.y;
                            double deltaRange = hinten.Range - vorne.Range;

                            // deltaT is the segment length in ticks: keyframes 4 s apart at 25 fps
                            // give 50.
                            deltaT = (hinten.t.TotalSeconds - vorne.t.TotalSeconds) * this._fps / 2;
                            stepCountForDeltas = 0;
                            // The later keyframe's time, counted from the start like the tick,
                            // is converted to ticks with half-up rounding, the same formula
                            // CalcTicks uses.
                            nextKeyFrameExactFrame = 0.5 + (((hinten.t - this.DPC.StartTime).TotalSeconds * (double)this._fps) / 2);

                            // For example, vorne at 0 s, hinten at 4 s, StartTime 0 and 25 fps
                            // give nextKeyFrameExactFrame 50.5. Ticks 0 to 50 step from vorne, and
                            // tick 50 reaches hinten exactly. Tick 51 opens the next segment with
                            // stepCountForDeltas back at 0.
                            deltaXframe = deltaX / deltaT;
                            deltaYframe = deltaY / deltaT;
                            deltaRangeframe = deltaRange / deltaT;
                        }

                        // MaxDistance and YDistance are the interpolated source x and y in area
                        // units, Range is the radius scaled by SizeX, and stepCountForDeltas
                        // counts ticks since vorne.
                        double MaxDistance = (vorne.x + (deltaXframe * stepCountForDeltas)) * DPC.SizeX;
                        double YDistance = (vorne.y + (deltaYframe * stepCountForDeltas)) * DPC.SizeY;
                        double Range = (vorne.Range + (deltaRangeframe * stepCountForDeltas)) * DPC.SizeX;

                        // Speakers are taken in the order of DPC.Speakers.Values. Speaker index cl
                        // serves as output index, just as source index si serves as input index.
                        for (int cl = 0; cl < DPC.Speakers.Count; cl++)
                        {
                            Speaker s = DPC.Speakers.Values.ElementAt(cl);
                            this._volumes[si, cl, currentframe] = IsInRange(MaxDistance,
                                                                            YDistance,
                                                                            s.x * DPC.SizeX,
                                                                            s.y * DPC.SizeY,
                                                                            Range
                                                                           );
                        }

                        stepCountForDeltas++;
                    }
                }
            }
        }



        private void PreCalculation(string source)
        {
            // The volumes of every source are rebuilt, since the new keyframe can move EndTime.
            this.PreCalculation();
        }

        /// <summary>
        /// Converts a span to ticks of two frames, rounding half up, and an end at or before the
        /// start gives zero. At 25 fps, 10 s gives 125 ticks, and 1 s gives 12.5 + 0.5, so 13.
        /// </summary>
        private int CalcTicks(TimeSpan starttime, TimeSpan endtime)
        {
            TimeSpan stimespan = new TimeSpan();

            if (starttime < endtime)
            {
                stimespan = endtime - starttime;
            }

            return (int)(0.5 + ((stimespan.TotalSeconds * (double)this._fps) / 2));
        }


        /// <summary>
        /// Gain falls linearly from 1 at the speaker to 0 at Range. Range 100 and distance 25 give
        /// 0.75, and a distance of Range or more gives 0.
        /// </summary>
        private float IsInRange(double SourcePx, double SourcePy, double SpeakerPx, double SpeakerPy, double Range)
        {
            double distance = Math.Sqrt((SourcePx - SpeakerPx) * (SourcePx - SpeakerPx) + (SourcePy - SpeakerPy) * (SourcePy - SpeakerPy));

            if (distance > Range)
            {
                return 0;
            }

            return 1 - ((float)(distance / Range));
        }

        #endregion

        #region SetVolume
        /// <summary>
        /// Each pair is set inside its own try, so a failure on one split does not stop the others.
        /// If _volumes is not built yet or _tick is past its last tick, the indexing throws inside
        /// the try and the split keeps its previous volume.
        /// </summary>
        private void SetVolumeFrame() // update every node in AudioThreadChain by modifying the mixer
        {
            // go over all splitStreams + all outputs, hence all stream+output combos

            for (int i = 0; i < this.CountOfInputs; i++)
            {
                for (int j = 0; j < this.CountOfOutputs; j++)
                {
                    try
                    {
                        Bass.BASS_ChannelSetAttribute(this._tempStreams[i, j], BASSAttribute.BASS_ATTRIB_VOL, this._volumes[i, j, this._tick]);
                    }
                    catch
                    {
                    }
                }
            }
        }
        #endregion

        #region MTC-Update
        /// <summary>
        /// For example, BeginTimeFrames 50, EndTimeFrames 800 and frames 120 give tick (120 − 50)
        /// &gt;&gt; 1 = 35. A frame at or past the end resets the tick and stops the animation
        /// until timecode enters the window again.
        /// </summary>
        public void UpdateMTC(int frames)
        {
            // The animation starts only when timecode enters [BeginTimeFrames, EndTimeFrames). The
            // first tick is taken relative to the start, two frames to a tick.
            if (!this._aniIsWorking && frames >= this.BeginTimeFrames && frames < this.EndTimeFrames)
            {
                this._tick = (frames - this.BeginTimeFrames) >> 1;
                this._aniIsWorking = true;
            }
            if (frames >= this.EndTimeFrames)
            {
                this._tick = 0;
                this._aniIsWorking = false;
            }

            if (this._aniIsWorking)
            {
                SetVolumeFrame();
                // The volume for the current tick is applied first, then the next tick is derived
                // from the frames since the start, halved.
                this._tick = (frames - this.BeginTimeFrames) >> 1; // divide by 2 (converted to frame2)
            }
        }

        public void SetMTC(int Frame)
        {
            // A seek applies a single volume frame at the tick relative to the start.
            // Positions outside the animation window are ignored.
            this._tick = (Frame - this.BeginTimeFrames) >> 1;
            // An arithmetic shift keeps a negative difference negative: frame 49 with start 50
            // gives −1 >> 1 = −1, so every frame before the start is rejected.
            if (this._tick < 0 || Frame >= this.EndTimeFrames)
                return;

            SetVolumeFrame();
        }
        #endregion
    }
}
