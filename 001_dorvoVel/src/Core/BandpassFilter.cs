/*
 * Wraps a BASS_FX biquad bandpass as an audio unit with one input and one output, driven by text
 * commands. The constructor creates two decoding mono mixer streams and adds the input mixer as a
 * source of the output mixer. It then attaches the BQF effect to the output mixer, so audio fed to
 * the input pin leaves the output pin filtered. The bp structure is the shared copy of the filter
 * settings: setters read the live values into it, change fields and write it back. Bypass removes
 * the effect while bp keeps the last values, so re-enabling restores them. Results go out as Nack
 * or Get events through OnEvent and as response lists through OnGUIEvent, and Save and Load
 * persist the settings by replaying the setters.
 */
using System;
using System.Collections.Generic;
using Un4seen.Bass;
using Un4seen.BassAsio;
using Un4seen.BassWasapi;
using Un4seen.Bass.AddOn.Fx;
using Un4seen.Bass.AddOn.Mix;
using System.Xml;
using System.Globalization;
using iSObjects.Net;

namespace dorvoVel.Core
{
	/// <summary>
	/// Mono input to mono output bandpass
	/// </summary>
	internal class BandPassFilter : AudioUnitBase
	{

		#region  Fields 
		/// <summary>
		/// Mixer stream exposed as the input pin; it is added as a source of _output, so anything
		/// mixed into it reaches the filter.
		/// </summary>
		private int _input;
		/// <summary>
		/// Mixer stream that carries the effect and is exposed as the output pin; DestroyUnit frees
		/// it and sets it to 0.
		/// </summary>
		private int _output;
		private int _samplerate = 48000;
		/// <summary>
		/// Effect handle on _output, or 0 while bypassed; SetBypass tests for 0 to decide whether
		/// the effect must be created again.
		/// </summary>
		private int _fxEQ;
		/// <summary>
		/// Cached filter settings; unlike the effect handle it survives bypass, so the values
		/// applied on re-enable are the last ones read or set.
		/// </summary>
		private BASS_BFX_BQF bp;
		/// <summary>
		/// True while the effect is in the chain; Save and GetBypass report the inverse as the
		/// bypass state.
		/// </summary>
		private bool _isActive = true;
        /// <summary>
        /// Response list rebuilt by each setter and by GetConfig before it is passed to OnGUIEvent.
        /// </summary>
        private List<string> RespSetFilter;
        private List<string> RespBypassFilter;
        #endregion

		#region  Constructors 
		/// <summary>
		/// Mono input to mono output bandpass filter
		/// </summary>
		/// <param name="name">Uniquename</param>
		/// <param name="samplerate">System-Samplerate</param>
		internal BandPassFilter(string name, int samplerate, int numChans) : base(name)
		{
			_samplerate = samplerate;

			CountOfInputs = 1;
			CountOfOutputs = 1;

			Type = "BandPassFilter";

			bp = new BASS_BFX_BQF();
			//Bass Fx BQF auf allen Kanälen, IIR biquad bandpass filter
			bp.lChannel = BASSFXChan.BASS_BFX_CHANALL;
			// Initial settings are a 2000 Hz center, no gain and a bandwidth of 1.0; SetBandwith
			// and SetFilter later accept bandwidths from 0 to 1.
			bp.lFilter = BASSBFXBQF.BASS_BFX_BQF_BANDPASS_Q;
			bp.fCenter = 2000.0f;
			bp.fQ = 1.0f;
			bp.fGain = 0.0f;
			bp.fBandwidth = 1.0f;

			// Created first so that its pin is Streams[0], ahead of the input pin; the decode flag
			// means the mixer only produces data when its consumer pulls it.
			_output = BassMix.BASS_Mixer_StreamCreate(_samplerate, 1, BASSFlag.BASS_MIXER_RESUME | BASSFlag.BASS_STREAM_DECODE);
			Streams.Add(new PinHandle(Name, 1, PinTyp.Out, _output));

            // The returned version is discarded; the call only touches the BASS_FX add-on before
            // its effect type is requested on the next line.
            BassFx.BASS_FX_GetVersion();

			// Keeps the effect handle; every later get or set of the filter settings goes through
			// it.
			_fxEQ = Bass.BASS_ChannelSetFX(_output, BASSFXType.BASS_FX_BFX_BQF, 0); // set BQ filter on the stream with priority 0
            Bass.BASS_FXSetParameters(_fxEQ, bp);
            // Holds the output mixer while its source is attached; it is released once the input
            // pin is registered.
            Bass.BASS_ChannelLock(_output, true);

            
                // Same rate, one channel and decode flag as the output mixer, so it can be added
                // to it as a source without format conversion.
                _input = BassMix.BASS_Mixer_StreamCreate(_samplerate, 1, (BASSFlag.BASS_MIXER_RESUME | BASSFlag.BASS_STREAM_DECODE));
                BassMix.BASS_Mixer_StreamAddChannel(_output, _input, (BASSFlag.BASS_DEFAULT));
           
			// Pin order matters: DestroyUnit frees the entries after the CountOfOutputs output
			// pins as inputs.
			Streams.Add(new PinHandle(Name, 1, PinTyp.In, _input));
            Bass.BASS_ChannelLock(_output, false);

			#region Commands
			Commands.Add(new ASCommand(null, "Destroy", "", "Zerstört den Filter", false, this.BandPassFilter_Destroy));
            // Takes three values, center, gain and bandwidth, as param[2..4].
            Commands.Add(new ASCommand(null, "SetBandpass", "/[FLOAT]/[FLOAT]/[FLOAT]", "Setzt einen Bandpass /Center/Gain/Quality", true, SetFilter));
			Commands.Add(new ASCommand(null, "SetCenter", "/[FLOAT]", "Setzt Bandpass Center, Frequenz-Wert von 1Hz bis 20000Hz", true, this.SetCutOff));
            Commands.Add(new ASCommand(null, "SetBandwith", "/[FLOAT]", "Setzt Bandpass Güte, Güte von 0.1 bis n", true, this.SetBandwith));
			// Both entries map to SetBypass, which tells them apart by parameter count: with a
			// value it sets the state, without one it toggles.
			Commands.Add(new ASCommand(null, "SetBypass", "/[BOOL]", "Setzt Bandpass bypass", true, this.SetBypass));
			Commands.Add(new ASCommand(null, "SetBypass", "", "Toggelt Bandpass bypass", true, this.SetBypass));

			Commands.Add(new ASCommand(null, "GetBandPass", "", "Abfrage Einstellungen des Bandpass", true, this.GetFilter));
			Commands.Add(new ASCommand(null, "GetCutOff", "", "Abfrage Center des Bandpass ", true, this.GetCutOff));
			Commands.Add(new ASCommand(null, "GetBandwith", "", "Abfrage Quality des Bandpass ", true, this.GetBandwith));
			Commands.Add(new ASCommand(null, "GetBypass", "", "Abfrage des Bypass ", true, this.GetBypass));

			//Gui Kommandos
			Commands.Add(new ASCommand(null, "GetConfig", "", "Kommando für die Gui", false, this.GetConfig));

			#endregion
			#region Events
			// Event signatures for the values sent back by the Get handlers, each formatted with
			// four decimals.
			Events.Add(new ASEventArgs.ASEvent(null, "GetBandPass", "/[FLOAT]/[FLOAT]/[FLOAT]", "/Center/Gain/Bandwith"));
			Events.Add(new ASEventArgs.ASEvent(null, "GetGain", "/[FLOAT]", "/Gain"));
			Events.Add(new ASEventArgs.ASEvent(null, "GetCenter", "/[FLOAT]", "/Center"));
			Events.Add(new ASEventArgs.ASEvent(null, "GetBandwith", "/[FLOAT]", "/Quality"));
			#endregion
		}
		#endregion

		#region Overrides

		/// <summary>
		/// Reads the live settings first so the saved values match the effect; while bypassed the
		/// read on handle 0 fails and the cached bp values are saved instead.
		/// </summary>
		internal override void Save(XmlElement Config)
		{
			base.Save(Config);

			Bass.BASS_FXGetParameters(_fxEQ, bp);
			XmlAttribute a;
			Config.Attributes.Append(a = Config.OwnerDocument.CreateAttribute("Bypass"));
			// Stored inverted: an active filter is written as Bypass="false".
			a.Value = XmlConvert.ToString(!_IsActive);
			Config.Attributes.Append(a = Config.OwnerDocument.CreateAttribute("Center"));
			a.Value = XmlConvert.ToString(bp.fCenter);
			Config.Attributes.Append(a = Config.OwnerDocument.CreateAttribute("Gain"));
			a.Value = XmlConvert.ToString(bp.fGain);
			Config.Attributes.Append(a = Config.OwnerDocument.CreateAttribute("Quality"));
			a.Value = XmlConvert.ToString(bp.fBandwidth);
		}

		/// <summary>
		/// Builds lists shaped like a received command, [Name, command, value], so each setter
		/// finds its value at param[2]. The setters run in a fixed order: bypass first, then
		/// center, gain and quality. If bypass was restored as true, the later setters still update
		/// bp even though the effect calls fail, so re-enabling applies the loaded values. The
		/// method returns true even when a setter rejects a value.
		/// </summary>
		internal override bool Load(XmlElement Config, List<string> LoadProtocol)
		{
			base.Load(Config, LoadProtocol);

			if (Config.Attributes["Bypass"] != null)
			{
				List<string> tmpCmd = new List<string> { Name, "SetBypass" };
				// Lower-cased because XmlConvert.ToBoolean in SetBypass accepts only "true",
				// "false", "1" and "0".
				tmpCmd.Add(Config.Attributes["Bypass"].Value.ToLower());
				SetBypass(tmpCmd, false);
			}
			if (Config.Attributes["Center"] != null)
			{
				List<string> tmpCmd = new List<string> { Name, "SetCenter" };
				tmpCmd.Add(Config.Attributes["Center"].Value);
				SetCutOff(tmpCmd, false);
			}
			if (Config.Attributes["Gain"] != null)
			{
				List<string> tmpCmd = new List<string> { Name, "SetGain" };
				tmpCmd.Add(Config.Attributes["Gain"].Value);
				SetGain(tmpCmd, false);
			}
			if (Config.Attributes["Quality"] != null)
			{
				List<string> tmpCmd = new List<string> { Name, "SetBandwith" };
				tmpCmd.Add(Config.Attributes["Quality"].Value);
				SetBandwith(tmpCmd, false);
			}

			return true;
		}
        #endregion

        #region Properties
        private bool _IsActive
        {
            get { return _isActive; }
            set { _isActive = value; }
        }
        #endregion

        #region Private Methoden

        /// <summary>
		/// Zerstört den Filter
		/// </summary>
		private bool BandPassFilter_Destroy(List<string> param, bool bFromMaster)
		{
			Dispose();
			return true;
		}

		protected override bool DestroyUnit()
		{
			// Only the input pins, which follow the output pin, are freed here. The output handle
			// is freed separately below and zeroed so later calls do not reuse it.
			for (int i = CountOfOutputs; i < CountOfOutputs + CountOfInputs; i++)
			{
				if (this.Streams[i] != null)
				{
					BassMix.BASS_Mixer_ChannelRemove(Streams[i].StreamID);
					Bass.BASS_StreamFree(Streams[i].StreamID);
					Streams[i].Dispose();
				}
			}
			Streams.Clear();

			Bass.BASS_StreamFree(_output);
			_output = 0;
			return true;
		}

	
		/// <summary>
		/// Stopt den Filter
		/// </summary>
		protected override bool Stop()
		{
			return true;
		}

	
		protected override void ClearParameter()
		{
		}

	
		protected override void StartUpdate()
		{
		}

		protected override void StopUpdate()
		{
		}

		/// <summary>
		/// Values are parsed with XmlConvert, so a dot is the decimal separator in every culture,
		/// and text that is not a number throws instead of producing a Nack. Bandwidth is checked
		/// first, then gain, then center. The first value out of range sends a Nack and leaves the
		/// filter unchanged. Example: SetBandpass/1000/3/0.5 passes all three checks and sends
		/// RespSetFilter with 1000, 3 and 0.5.
		/// </summary>
		private bool SetFilter(List<string> param, bool bFromMaster)
		{


			float fCenter = XmlConvert.ToSingle(param[2]);
			float fGain = XmlConvert.ToSingle(param[3]);
			float fBandwidth = XmlConvert.ToSingle(param[4]);

			if (fBandwidth < 0.0f || fBandwidth > 1.0f)
			{
				string strReason = "Unzulässiger Wert für die Güte, Wertebereich 0.1 bis +1.0";
				strReason = Slash.QSlash(strReason);
				OnEvent("Nack/" + strReason);
				return false;
			}
			if (fGain < -15.0f || fGain > 15.0f)
			{
				string strReason = "Unzulässiger Wert für die Güte, Wertebereich 0.1 bis +1.0";
				strReason = Slash.QSlash(strReason);
				OnEvent("Nack/" + strReason);
				return false;
			}

			if (fCenter < 0.0f || fCenter > 20000.0f)
			{
				string strReason = "Unzulässiger Wert für die Center Frequenz, Wertebereich 1.0 bis 20000.0";
				strReason = Slash.QSlash(strReason);
				OnEvent("Nack/" + strReason);
				return false;
			}

			// Reading before writing keeps the fields not set here, such as the channel, filter
			// type and fQ, at their current values.
			Bass.BASS_FXGetParameters(_fxEQ, bp);
			bp.fGain = fGain;
			bp.fBandwidth = fBandwidth;
			bp.fCenter = fCenter;
			Bass.BASS_FXSetParameters(_fxEQ, bp);

            RespSetFilter = new List<string> { this.Name, "RespSetFilter" };
            RespSetFilter.Add(XmlConvert.ToString(fCenter));
            RespSetFilter.Add(XmlConvert.ToString(fGain));
            RespSetFilter.Add(XmlConvert.ToString(fBandwidth));
            OnGUIEvent(RespSetFilter);

			return true;
		}


         
		/// <summary>
		/// Setzt die CutOff Frequenz
		/// </summary>
		private bool SetCutOff(List<string> param, bool bFromMaster)
		{


			float fCenter = XmlConvert.ToSingle(param[2]);

			if (fCenter < 0.0f || fCenter > 20000.0f)
			{
				string strReason = "Unzulässiger Wert für die Center Frequenz, Wertebereich 1.0 bis 20000.0";
				strReason = Slash.QSlash(strReason);
				OnEvent("Nack/" + strReason);
				return false;
			}

			Bass.BASS_FXGetParameters(_fxEQ, bp);
			bp.fCenter = fCenter;

			Bass.BASS_FXSetParameters(_fxEQ, bp);

            RespSetFilter = new List<string> { this.Name, "RespSetCutOff" };
            RespSetFilter.Add(XmlConvert.ToString(fCenter));
            OnGUIEvent(RespSetFilter);

			return true;
		}

		/// <summary>
		/// Setzt die Güte der Bandbreite
		/// </summary>
		private bool SetBandwith(List<string> param, bool bFromMaster)
		{
            float q = XmlConvert.ToSingle(param[2]);
            if (q < 0.0f || q > 1.0f)
            {
                string strReason = "Unzulässiger Wert für die Güte, Wertebereich 0.1 bis +1.0";
                strReason = Slash.QSlash(strReason);
                OnEvent("Nack/" + strReason);
                return false;
            }

            Bass.BASS_FXGetParameters(_fxEQ, bp);
            bp.fBandwidth = q;
            Bass.BASS_FXSetParameters(_fxEQ, bp);

            RespSetFilter = new List<string> { this.Name, "RespSetQuality" };
            RespSetFilter.Add(XmlConvert.ToString(q));
            OnGUIEvent(RespSetFilter);

			return true;
		}

		/// <summary>
		/// Accepts -15 to 15 inclusive, so 15 passes and 15.5 sends a Nack; no change is made on
		/// rejection.
		/// </summary>
		private bool SetGain(List<string> param, bool bFromMaster)
		{
			float fGain = XmlConvert.ToSingle(param[2]);
			if (fGain < -15.0f || fGain > 15.0f)
			{
				string strReason = "Unzulässiger Wert für die Amplitude, Wertebereich -15.0 bis +15.0";
				strReason = Slash.QSlash(strReason);
				OnEvent("Nack/" + strReason);
				return false;
			}
			Bass.BASS_FXGetParameters(_fxEQ, bp);
			bp.fGain = fGain;
			Bass.BASS_FXSetParameters(_fxEQ, bp);

			RespSetFilter = new List<string> { this.Name, "RespSetGain" };
			RespSetFilter.Add(XmlConvert.ToString(fGain));
			OnGUIEvent(RespSetFilter);

			return true;
		}

	    /// <summary>
	    /// Setzt den Filter auf Bypass
	    /// </summary>
	    private bool SetBypass(List<string> param, bool bFromMaster)
	    {
            RespBypassFilter = new List<string> { this.Name, "RespBypassFilter"  };

            if (param.Count <= 0)
            {
                string strReason = "Befehl hat das falsche Format";
                strReason = Slash.QSlash(strReason);
                OnEvent("Nack/" + strReason);
                return false;
            }

            // Only name and command were given, so the state is toggled. When active, the settings
            // are read into bp before the effect is removed so they can be restored. When
            // inactive, the effect is created again and bp is written to it.
            if (param.Count <= 2)
            {
                if (false == _IsActive)
                {
                    if (_fxEQ == 0)
                    {
                        _fxEQ = Bass.BASS_ChannelSetFX(_output, BASSFXType.BASS_FX_BFX_BQF, 0); // set BQ filter on the stream with priority 0 
                    }
                    Bass.BASS_FXSetParameters(_fxEQ, bp);
                    _IsActive = true;

                    RespBypassFilter.Add(XmlConvert.ToString(_IsActive));
                    OnGUIEvent(RespBypassFilter);

                    return true;
                }
                Bass.BASS_FXGetParameters(_fxEQ, bp);
                Bass.BASS_ChannelRemoveFX(_output, _fxEQ);
                _fxEQ = 0;
                _IsActive = false;

                RespBypassFilter.Add(XmlConvert.ToString(_IsActive));
                OnGUIEvent(RespBypassFilter);
                return true;
            }

	        // An explicit value sets the state directly: true means bypass. Asking for bypass
	        // while already bypassed calls the effect functions with handle 0, and the state stays
	        // inactive.
	        bool bypass = XmlConvert.ToBoolean(param[2]);
	        if (bypass)
	        {
	            Bass.BASS_FXGetParameters(_fxEQ, bp);
	            Bass.BASS_ChannelRemoveFX(_output, _fxEQ);
	            _fxEQ = 0;
	            _IsActive = false;
	        }
	        else
	        {
	            if (_fxEQ == 0)
	            {
	                _fxEQ = Bass.BASS_ChannelSetFX(_output, BASSFXType.BASS_FX_BFX_BQF, 0); // set BQ filter on the stream with priority 0 
	            }
	            Bass.BASS_FXSetParameters(_fxEQ, bp);
	            _IsActive = true;
	        }

            RespBypassFilter.Add(XmlConvert.ToString(_IsActive));
            OnGUIEvent(RespBypassFilter);

	        return true;
	    }

		/// <summary>
		/// With the initial settings this sends GetBandPass/2000.0000/0.0000/1.0000; while bypassed
		/// the read fails and bp's cached values are reported.
		/// </summary>
		private bool GetFilter(List<string> param, bool bFromMaster)
		{
			Bass.BASS_FXGetParameters(_fxEQ, bp);
			OnEvent("GetBandPass/" + bp.fCenter.ToString("0.0000", CultureInfo.InvariantCulture)
				+ "/" + bp.fGain.ToString("0.0000", CultureInfo.InvariantCulture)
				+ "/" + bp.fBandwidth.ToString("0.0000", CultureInfo.InvariantCulture));
			return true;
		}

		private bool GetCutOff(List<string> param, bool bFromMaster)
		{
			Bass.BASS_FXGetParameters(_fxEQ, bp);
			OnEvent("GetCenter/" + bp.fCenter.ToString("0.0000", CultureInfo.InvariantCulture));
			return true;
		}

		private bool GetGain(List<string> param, bool bFromMaster)
		{
			Bass.BASS_FXGetParameters(_fxEQ, bp);
			OnEvent("GetGain/" + bp.fGain.ToString("0.0000", CultureInfo.InvariantCulture));
			return true;
		}

		private bool GetBandwith(List<string> param, bool bFromMaster)
		{
			Bass.BASS_FXGetParameters(_fxEQ, bp);
			OnEvent("GetBandwith/" + bp.fBandwidth.ToString("0.0000", CultureInfo.InvariantCulture));
			return true;
		}

		/// <summary>
		/// Bool.ToString gives "True" or "False", so the payload is TRUE or FALSE, the inverse of
		/// the active flag.
		/// </summary>
		private bool GetBypass(List<string> param, bool bFromMaster)
		{
			OnEvent("GetBypass/" + (!_isActive).ToString().ToUpper());
			return true;
		}

		/// <summary>
		/// Sends the GUI the active state first, then a RespSetFilter that carries only the center
		/// frequency; the method returns false after sending both.
		/// </summary>
		private bool GetConfig(List<string> param, bool bFromMaster)
		{

            RespBypassFilter = new List<string> { this.Name, "RespBypassFilter" };
            RespBypassFilter.Add(XmlConvert.ToString(_IsActive));
            OnGUIEvent(RespBypassFilter);


            // While bypassed (_fxEQ = 0) the read fails and bp keeps the stored values.
            Bass.BASS_FXGetParameters(_fxEQ, bp);
            RespSetFilter = new List<string> { this.Name, "RespSetFilter" };
            RespSetFilter.Add(XmlConvert.ToString(bp.fCenter));
            OnGUIEvent(RespSetFilter);

			return false;
		}

		#endregion


	}
}
