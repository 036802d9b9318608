/*
 * Wraps a BASS BiQuad high-pass effect in an audio unit with one input and one output. The
 * constructor creates two one-channel float mixer streams and plugs the input mixer into the
 * output mixer. It attaches the filter effect to the output mixer and registers both streams as
 * pins in Streams, output first. Commands arrive as parameter lists with their value at index 2.
 * They change the cutoff or the bypass, which detaches or re-attaches the effect, and they answer
 * through OnEvent or OnGUIEvent. The field bp keeps the last filter settings across a bypass; Save
 * writes it and Load replays it through the same handlers.
 */
using iSObjects.Net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Fx;
using Un4seen.Bass.AddOn.Mix;

namespace dorvoVel.Core
{
    class HighPassFilter : AudioUnitBase
    {
        #region Fields (9) 

        int _input;
        int _output;
        int _samplerate = 48000;
        /// <summary>
        /// Handle of the BiQuad effect on _output. It is set to 0 while the filter is bypassed and
        /// the effect is removed.
        /// </summary>
        int _fxEQ;
        /// <summary>
        /// Shared parameter buffer for the effect. Handlers read the live values into it before
        /// changing one field, and it keeps the settings while the effect is detached so that
        /// re-enabling and Save can still use them.
        /// </summary>
        private BASS_BFX_BQF bp;
        /// <summary>
        /// True while the effect is attached to _output. It starts true because the constructor
        /// attaches the effect.
        /// </summary>
        private bool _isActive = true;
        /// <summary>
        /// Reply lists for OnGUIEvent. Each handler builds a fresh list of unit name, reply name
        /// and value before sending it.
        /// </summary>
        List<string> RespSetFilter;
        List<string> RespBypassFilter;
        #endregion Fields 



        #region Constructors (1) 
        /// <summary>
        /// Konstruktor
        /// </summary>
        internal HighPassFilter(string name, int samplerate, int numChans) : base(name)
        {
            // Both mixer streams are created at this rate, replacing the field default of 48000.
            _samplerate = samplerate;

            CountOfInputs = 1;
            CountOfOutputs = 1;
            Type = "HighPassFilter";

            // Starting filter: high-pass on all channels with a 2000 Hz cutoff. Other fields keep
            // what the BASS_BFX_BQF constructor gives them.
            bp = new BASS_BFX_BQF();        // BiQuad filter parameters //
            bp.lChannel = BASSFXChan.BASS_BFX_CHANALL;
            bp.lFilter = BASSBFXBQF.BASS_BFX_BQF_HIGHPASS;
            bp.fCenter = 2000f;

            // Output mixer: one channel, 32-bit float and decode-only, so it cannot be played
            // directly and its data is fetched by whatever reads the pin.
            _output = BassMix.BASS_Mixer_StreamCreate(_samplerate, 1, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_MIXER_RESUME);
            // The output pin is added first, so it is Streams[0]. DestroyUnit relies on the input
            // pin following it.
            Streams.Add(new PinHandle(Name, 1, PinTyp.Out, _output));

            // Calls into the BASS_FX add-on before its BiQuad effect type is requested on the next
            // line.
            BassFx.BASS_FX_GetVersion();
            // The effect sits on _output, so it filters everything the output mixer produces from
            // its input.
            _fxEQ = Bass.BASS_ChannelSetFX(_output, BASSFXType.BASS_FX_BFX_BQF, 0);
            Bass.BASS_FXSetParameters(_fxEQ, bp);       // set the filter parameters //

            // Locking _output keeps it from mixing while the input stream is created and plugged
            // in. The lock is released once the input pin is registered.
            Bass.BASS_ChannelLock(_output, true);

            _input = BassMix.BASS_Mixer_StreamCreate(_samplerate, 1, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_MIXER_RESUME);
            // The input mixer is the source added to the output mixer, so audio routed into the
            // input pin passes through the effect.
            BassMix.BASS_Mixer_StreamAddChannel(_output, _input, BASSFlag.BASS_DEFAULT);
            Streams.Add(new PinHandle(Name, 1, PinTyp.In, _input));

            Bass.BASS_ChannelLock(_output, false);
            #region ASCommands (8) 
            // Each entry maps a command name and parameter pattern to a handler. SetBypass is
            // registered twice, with and without a boolean, and its handler tells the two forms
            // apart by parameter count.
            Commands.Add(new ASCommand(null, "Destroy", "", "Zerstört den Filter", false, HighPassFilter_Destroy));
            Commands.Add(new ASCommand(null, "SetCutOff", "/[FLOAT]", "Setzt Bandpass Center, Frequenz-Wert von 1Hz bis 20000Hz", true, SetCutOff));
            Commands.Add(new ASCommand(null, "SetBypass", "/[BOOL]", "Setzt Bandpass bypass", true, SetBypass));
            Commands.Add(new ASCommand(null, "SetBypass", "", "Toggelt Bandpass bypass", true, SetBypass));
            Commands.Add(new ASCommand(null, "GetCutOff", "", "Abfrage Center des Bandpass ", true, GetCutOff));
            Commands.Add(new ASCommand(null, "GetBypass", "", "Abfrage des Bypass ", true, GetBypass));
            Commands.Add(new ASCommand(null, "GetConfig", "", "Kommando für die Gui", false, GetConfig));
            #endregion ASCommands 


            #region ASEvents (5) 
            Events.Add(new ASEventArgs.ASEvent(null, "GetHighPass", "/[FLOAT]/[FLOAT]", "/CutOff/Gain"));
            Events.Add(new ASEventArgs.ASEvent(null, "GetGain", "/[FLOAT]", "/Gain"));
            Events.Add(new ASEventArgs.ASEvent(null, "GetCutOff", "/[FLOAT]", "/Center"));
            Events.Add(new ASEventArgs.ASEvent(null, "GetQuality", "/[FLOAT]", "/Quality"));
            Events.Add(new ASEventArgs.ASEvent(null, "GetHighPass", "/[BOOL]", "/Center/Gain/Quality"));
            #endregion ASEvents 
        }
        #endregion Constructors 



        /// <summary>
        /// Same state as _isActive; GetBypass reads the field directly instead.
        /// </summary>
        private bool _IsActive
        {
            get { return _isActive; }
            set { _isActive = value; }
        }




        #region Methods (29) 

        #region ASCommandHandler (4) 

        /// <summary>
        /// Destroy command: reports success once Dispose returns.
        /// </summary>
        private bool HighPassFilter_Destroy(List<string> param, bool bFromMaster)
        {
            Dispose();
            return true;
        }

        #endregion ASCommandHandler 



        #region ASCommands (7) 

        /// <summary>
        /// Löschen
        /// </summary>
        protected override bool DestroyUnit()
        {
            // The input pins follow the output pin in Streams, because the output pin was added
            // first. _output is freed after the loop.
            for (int i = CountOfOutputs; i < CountOfOutputs + CountOfInputs; i++)
            {
                // Null pins are skipped. Each input present is detached from its mixer, freed in
                // BASS, and then its pin is disposed.
                if (Streams[i] != null)
                {
                    BassMix.BASS_Mixer_ChannelRemove(Streams[i].StreamID);
                    Bass.BASS_StreamFree(Streams[i].StreamID);
                    Streams[i].Dispose();
                }
            }
            Streams.Clear();

            // _output is freed last and zeroed so the old handle is not kept.
            Bass.BASS_StreamFree(_output);
            _output = 0;
            return true;
        }

        /// <summary>
        /// Stop only reports success, and the three overrides below do nothing for this unit.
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
        #endregion ASCommands 



        #region ASCommands (7) 

        /// <summary>
        /// Command Handler zum setzen des "Highpass" Filters.  
        /// </summary>
        private bool SetCutOff(List<string> param, bool bFromMaster)
        {
            // The value sits at index 2, after unit name and command name. A missing element, or
            // text XmlConvert cannot parse, throws, and the exception is not caught here.
            float fCutoff = XmlConvert.ToSingle(param[2]);

            // Accepts 0 to 20000 inclusive. For example, 25000 is answered with a Nack event and
            // the filter is left unchanged.
            if (fCutoff < 0.0f || fCutoff > 20000)
            {
                string sCommand = "Unzulässiger Wert für die Center Frequenz, Wertebereich 1.0 bis 20000.0";
                sCommand = Slash.QSlash(sCommand);
                OnEvent("Nack/" + sCommand);
                return false;
            }
            else
            {
                // Reading first keeps the other fields of bp in step with the live effect, so only
                // fCenter changes. bp.fCenter holds the new value afterwards, and that value is
                // what a re-attached effect and Save use.
                Bass.BASS_FXGetParameters(_fxEQ, bp);       // get the filter parameters //
                bp.fCenter = fCutoff;
                Bass.BASS_FXSetParameters(_fxEQ, bp);       // set the filter parameters //
                // The GUI reply echoes the value in XmlConvert form; for example, 1500 gives
                // "1500".
                RespSetFilter = new List<string>() { Name, "RespSetCutOff" };
                RespSetFilter.Add(XmlConvert.ToString(fCutoff));
                OnGUIEvent(RespSetFilter);
                return true;
            }
        }

        private bool SetBypass(List<string> param, bool bFromMaster)
        {
            RespBypassFilter = new List<string>() { Name, "RespBypassFilter", };

            // An empty list gets a Nack. With only name and command (Count up to 2) the state
            // toggles. Otherwise param[2] is parsed, where true means bypass and false means
            // filter on.
            if (param.Count > 0)
            {
                if (param.Count <= (2))
                {
                    if (_IsActive == false)
                    {
                        // After a bypass the handle is 0, so the effect is attached again before
                        // bp's kept settings are applied.
                        if (_fxEQ == 0)
                        {
                            _fxEQ = Bass.BASS_ChannelSetFX(_output, BASSFXType.BASS_FX_BFX_BQF, 0);
                        }
                        Bass.BASS_FXSetParameters(_fxEQ, bp);
                        _IsActive = true;
                    }
                    else
                    {
                        // Current settings are copied into bp before the effect is removed, so
                        // re-enabling restores them.
                        Bass.BASS_FXGetParameters(_fxEQ, bp);
                        Bass.BASS_ChannelRemoveFX(_output, _fxEQ);
                        _fxEQ = 0;
                        _IsActive = false;
                    }
                    // The reply reports whether the filter runs, for example "false" right after a
                    // bypass.
                    RespBypassFilter.Add(XmlConvert.ToString(_IsActive));
                    OnGUIEvent(RespBypassFilter);
                    return true;
                }
                else if (XmlConvert.ToBoolean(param[2]))
                {
                    Bass.BASS_FXGetParameters(_fxEQ, bp);
                    Bass.BASS_ChannelRemoveFX(_output, _fxEQ);
                    _fxEQ = 0;
                    _IsActive = false;
                    RespBypassFilter.Add(XmlConvert.ToString(_IsActive));
                    OnGUIEvent(RespBypassFilter);
                    return true;
                }
                else
                {
                    if (_fxEQ == 0)
                    {
                        _fxEQ = Bass.BASS_ChannelSetFX(_output, BASSFXType.BASS_FX_BFX_BQF, 0);
                    }
                    Bass.BASS_FXSetParameters(_fxEQ, bp);
                    _IsActive = true;
                    RespBypassFilter.Add(XmlConvert.ToString(_IsActive));
                    OnGUIEvent(RespBypassFilter);
                    return true;
                }
            }
            else
            {
                string sCommand = "Befehl hat das falsche Format";
                sCommand = Slash.QSlash(sCommand);
                OnEvent("Nack/" + sCommand);
                return false;
            }
        }

        private bool GetCutOff(List<string> param, bool bFromMaster)
        {
            // Reads the live effect and formats it with four decimals in invariant culture; for
            // example, 2000 gives "GetCutOff/2000.0000".
            Bass.BASS_FXGetParameters(_fxEQ, bp);
            OnEvent("GetCutOff/" + bp.fCenter.ToString("0.0000", CultureInfo.InvariantCulture));
            return true;
        }

        private bool GetBypass(List<string> param, bool bFromMaster)
        {

            // Reports the bypass flag, the inverse of _isActive, in upper case, so an active
            // filter gives "GetBypass/FALSE".
            OnEvent("GetBypass/" + (!_isActive).ToString().ToUpper());
            return true;
        }

        private bool GetConfig(List<string> param, bool bFromMaster)
        {
            // Sends the GUI two replies, the active flag and then the cutoff under RespSetFilter.
            // The method returns false after both are sent.
            RespBypassFilter = new List<string>() { Name, "RespBypassFilter", };
            RespBypassFilter.Add(XmlConvert.ToString(_IsActive));
            OnGUIEvent(RespBypassFilter);
            Bass.BASS_FXGetParameters(_fxEQ, bp);     // collect the filter parameters //
            RespSetFilter = new List<string>() { Name, "RespSetFilter", };
            RespSetFilter.Add(XmlConvert.ToString(bp.fCenter));
            OnGUIEvent(RespSetFilter);
            return false;
        }
        #endregion ASCommands 
        #endregion Methods 


        #region LOAD/SAVE

        internal override void Save(System.Xml.XmlElement Config)
        {
            base.Save(Config);
            System.Xml.XmlAttribute attr;
            Config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Bypass"));
            // Stored as the inverse of the active flag, so true here means bypassed, matching what
            // SetBypass expects in param[2].
            attr.Value = System.Xml.XmlConvert.ToString(!_IsActive);
            Config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("CutOff"));
            // Written from bp, which keeps the last cutoff even while the effect is detached.
            attr.Value = System.Xml.XmlConvert.ToString(bp.fCenter);
        }
        internal override bool Load(System.Xml.XmlElement Config,
            List<string> LoadProtocol)
        {
            base.Load(Config, LoadProtocol);
            // Each attribute is replayed through its command handler with the value at index 2.
            // Cutoff comes before bypass so that it reaches the live effect before a bypass may
            // detach it. Load returns true whatever the handlers report.
            if (Config.Attributes["CutOff"] != null)
            {
                List<string> param = new List<string>() { Name, "SetCutOff" };
                param.Add(Config.Attributes["CutOff"].Value);
                SetCutOff(param, false);
            }
            if (Config.Attributes["Bypass"] != null)
            {
                List<string> bypass = new List<string>() { Name, "SetBypass" };
                // Lowercased because XmlConvert.ToBoolean accepts only lowercase true and false,
                // so a hand-edited "True" still loads.
                bypass.Add(Config.Attributes["Bypass"].Value.ToLower());
                SetBypass(bypass, false);
            }
            return true;
        }

        #endregion LOAD/SAVE
    }
}
