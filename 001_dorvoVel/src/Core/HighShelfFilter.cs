/*
 * Wraps a BASS BiQuad high-shelf effect in an audio unit with one input and one output, with
 * adjustable cutoff, quality and bypass. Two one-channel float mixer streams are created; the
 * input mixer feeds the output mixer, which carries the effect. Both streams are registered as
 * pins, output first. Command handlers read their value from index 2 of the parameter list, update
 * the effect through the shared buffer bp, and answer with OnEvent text or OnGUIEvent lists.
 * Bypass removes the effect after saving its settings into bp and re-attaches it from bp later.
 * Save writes bp, and Load replays the stored attributes through the same handlers in a fixed
 * order.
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
    class HighShelfFilter : AudioUnitBase
    {
        #region Fields (9) 

        int _input;
        int _output;
        int _samplerate = 48000;
        /// <summary>
        /// Effect handle on _output; 0 while bypassed, because the effect is then removed rather
        /// than muted.
        /// </summary>
        int _fxEQ;
        /// <summary>
        /// Parameter buffer shared by every handler. It is refreshed from the live effect before
        /// edits and keeps cutoff and quality while the effect is detached.
        /// </summary>
        BASS_BFX_BQF bp;
        /// <summary>
        /// True while the effect is attached; the constructor attaches it, so it starts true.
        /// </summary>
        private bool _isActive = true; 
        List<string> RespSetFilter;
        List<string> RespBypassFilter;
        #endregion Fields 



        #region Constructors (1) 
        /// <summary>
        /// Konstruktor
        /// </summary>
        internal HighShelfFilter(string name, int samplerate, int numChans) : base(name)
        {
            _samplerate = samplerate;

            CountOfInputs = 1;
            CountOfOutputs = 1;
            Type = "HighShelfFilter";

            bp = new BASS_BFX_BQF();        // BiQuad filter parameters //
            bp.lChannel = BASSFXChan.BASS_BFX_CHANALL;
            bp.lFilter = BASSBFXBQF.BASS_BFX_BQF_HIGHSHELF;
            bp.fCenter = 2000f;
            // Starting shelf: 2000 Hz cutoff and quality 1.0, the top of the range SetQuality
            // accepts.
            bp.fQ = 1.0f;

            // Decode-only float mixer with one channel; its output is fetched by whatever reads
            // the pin, not played directly.
            _output = BassMix.BASS_Mixer_StreamCreate(_samplerate, 1, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_MIXER_RESUME);
            // Output pin goes in first as Streams[0]; DestroyUnit's loop starts after it.
            Streams.Add(new PinHandle(Name, 1, PinTyp.Out, _output));

            // Calls into the BASS_FX add-on before its BiQuad effect type is requested below.
            BassFx.BASS_FX_GetVersion();
            _fxEQ = Bass.BASS_ChannelSetFX(_output, BASSFXType.BASS_FX_BFX_BQF, 0);
            Bass.BASS_FXSetParameters(_fxEQ, bp);       // set the filter parameters //

            // The lock keeps _output from mixing while the input stream is created and attached;
            // it is released after the input pin is registered.
            Bass.BASS_ChannelLock(_output, true);

            _input = BassMix.BASS_Mixer_StreamCreate(_samplerate, 1, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_MIXER_RESUME);
            // Adding the input mixer as a source of _output routes everything entering the input
            // pin through the shelf effect.
            BassMix.BASS_Mixer_StreamAddChannel(_output, _input, BASSFlag.BASS_DEFAULT);
            Streams.Add(new PinHandle(Name, 1, PinTyp.In, _input));

            Bass.BASS_ChannelLock(_output, false);
            #region ASCommands (9) 
            // Commands map names and parameter patterns to handlers. Both SetBypass entries share
            // one handler, which separates the toggle form from the boolean form by list length.
            Commands.Add(new ASCommand(null, "Destroy", "", "Zerstört den Filter", false, HighShelfFilter_Destroy));
            Commands.Add(new ASCommand(null, "SetCutOff", "/[FLOAT]", "Setzt Bandpass Center, Frequenz-Wert von 1Hz bis 20000Hz", true, SetCutOff));
            // The handler accepts quality from 0 to 1 inclusive.
            Commands.Add(new ASCommand(null, "SetQuality", "/[FLOAT]", "Setzt Bandpass Güte, Güte von 0.1 bis n", true, SetQuality));
            Commands.Add(new ASCommand(null, "SetBypass", "/[BOOL]", "Setzt Bandpass bypass", true, SetBypass));
            Commands.Add(new ASCommand(null, "SetBypass", "", "Toggelt Bandpass bypass", true, SetBypass));
            Commands.Add(new ASCommand(null, "GetCutOff", "", "Abfrage Center des Bandpass ", true, GetCutOff));
            Commands.Add(new ASCommand(null, "GetQuality", "", "Abfrage Quality des Bandpass ", true, GetQuality));
            Commands.Add(new ASCommand(null, "GetBypass", "", "Abfrage des Bypass ", true, GetBypass));
            Commands.Add(new ASCommand(null, "GetConfig", "", "Kommando für die Gui", false, GetConfig));
            #endregion ASCommands 

            #region ASEvents (5) 

            Events.Add(new ASEventArgs.ASEvent(null, "GetHighShelfFilter", "/[FLOAT]/[FLOAT]", "/CutOff/Gain"));
            Events.Add(new ASEventArgs.ASEvent(null, "GetGain", "/[FLOAT]", "/Gain"));
            Events.Add(new ASEventArgs.ASEvent(null, "GetCutOff", "/[FLOAT]", "/Center"));
            Events.Add(new ASEventArgs.ASEvent(null, "GetQuality", "/[FLOAT]", "/Quality"));
            Events.Add(new ASEventArgs.ASEvent(null, "GetHighShelfFilter", "/[BOOL]", "/Center/Gain/Quality"));
            #endregion ASEvents 
        }
        #endregion Constructors 


        /// <summary>
        /// Wraps _isActive; GetBypass reads the field itself.
        /// </summary>
        private bool _IsActive
        {
            get { return _isActive; }
            set { _isActive = value; }
        }


        #region Methods (29) 

        #region ASCommandHandler (4) 

        /// <summary>
        /// Destroy command: calls Dispose and always reports success.
        /// </summary>
        private bool HighShelfFilter_Destroy(List<string> param, bool bFromMaster)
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
            // The input pins follow the output pins in Streams, since the output was added before
            // the input. _output is freed after the list is cleared.
            for (int i = CountOfOutputs; i < CountOfOutputs + CountOfInputs; i++)
            {
                // Only non-null input pins are handled: removed from the mixer, freed in BASS,
                // then disposed.
                if (Streams[i] != null)
                {
                    BassMix.BASS_Mixer_ChannelRemove(Streams[i].StreamID);
                    Bass.BASS_StreamFree(Streams[i].StreamID);
                    Streams[i].Dispose();
                }
            }
            Streams.Clear();

            // The output stream and its handle are released last, after the pin list is emptied.
            Bass.BASS_StreamFree(_output);
            _output = 0;
            return true;
        }

        /// <summary>
        /// Stop just reports success; ClearParameter, StartUpdate and StopUpdate have no work here.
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
        /// Command Handler zum setzen des "CutOff" des Filters.  
        /// </summary>
        private bool SetCutOff(List<string> param, bool bFromMaster)
        {
            // Index 2 holds the value after name and command. Too short a list or unparsable text
            // throws, and the exception is not caught here.
            float fCutoff = XmlConvert.ToSingle(param[2]);

            // Valid range is 0 to 20000 inclusive. Anything outside, such as -5, produces a Nack
            // event and leaves bp untouched.
            if (fCutoff < 0.0f || fCutoff > 20000)
            {
                string sCommand = "Unzulässiger Wert für die Center Frequenz, Wertebereich 1.0 bis 20000.0";
                sCommand = Slash.QSlash(sCommand);
                OnEvent("Nack/" + sCommand);
                return false;
            }
            else
            {
                // The live effect is read first so that only fCenter changes. bp keeps the new
                // value afterwards for a later re-attach and for Save.
                Bass.BASS_FXGetParameters(_fxEQ, bp);       // get the filter parameters //
                bp.fCenter = fCutoff;
                Bass.BASS_FXSetParameters(_fxEQ, bp);       // set the filter parameters //
                RespSetFilter = new List<string>() { Name, "RespSetCutOff" };
                RespSetFilter.Add(XmlConvert.ToString(fCutoff));
                OnGUIEvent(RespSetFilter);
                return true;
            }
        }

        /// <summary>
        /// Command Handler zum setzen der "Quality" des Filters.  
        /// </summary>
        private bool SetQuality(List<string> param, bool bFromMaster)
        {

            // Same layout as SetCutOff: the value is at index 2, and parsing errors propagate to
            // the caller.
            float fQuality = XmlConvert.ToSingle(param[2]);

            // Accepts 0 to 1 inclusive. For example, 1.5 is rejected with a Nack, while 0.5 is
            // written into bp.fQ and the effect.
            if (fQuality < 0.0f || fQuality > 1f)
            {
                string sCommand = "Unzulässiger Wert für die Güte, Wertebereich 0.1 bis +1.0";
                sCommand = Slash.QSlash(sCommand);
                OnEvent("Nack/" + sCommand);
                return false;
            }
            else
            {
                // Reading before writing keeps cutoff and filter type as they are while only fQ
                // changes.
                Bass.BASS_FXGetParameters(_fxEQ, bp);       // get the filter parameters //
                bp.fQ = fQuality;
                Bass.BASS_FXSetParameters(_fxEQ, bp);       // set the filter parameters //

                // The reply carries the new quality in XmlConvert form; for example, 0.5 gives
                // "0.5".
                RespSetFilter = new List<string>() { Name, "RespSetQuality" };
                RespSetFilter.Add(XmlConvert.ToString(fQuality));
                OnGUIEvent(RespSetFilter);
                return true;
            }
        }

        #endregion ASCommands 

        #region ASCommands (7) 

        /// <summary>
        /// Command Handler zum setzen des Bypass.  
        /// </summary>
        private bool SetBypass(List<string> param, bool bFromMaster)
        {
            // The reply list is created before branching; every successful path appends the active
            // flag and sends it.
            RespBypassFilter = new List<string>() { Name, "RespBypassFilter", };

            // Count 0 gets a Nack. Count up to 2 (name and command only) toggles the state. A
            // third element is parsed, where true bypasses and false enables.
            if (param.Count > 0)
            {
                if (param.Count <= (2))
                {
                    if (_IsActive == false)
                    {
                        // A bypassed filter has handle 0, so the effect is attached again before
                        // bp's kept settings are applied.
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
                    else
                    {
                        // Settings are saved into bp before removal, so a later enable restores
                        // cutoff and quality.
                        Bass.BASS_FXGetParameters(_fxEQ, bp);
                        Bass.BASS_ChannelRemoveFX(_output, _fxEQ);
                        _fxEQ = 0;
                        _IsActive = false;
                        RespBypassFilter.Add(XmlConvert.ToString(_IsActive));
                        OnGUIEvent(RespBypassFilter);
                        return true;
                    }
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
        /// <summary>
        /// Gibt aktuellen "CutOff" des Filters zurück.  
        /// </summary>
        private bool GetCutOff(List<string> param, bool bFromMaster)
        {
            // Reads the live effect and formats it with four decimals in invariant culture; for
            // example, 2000 gives "GetCutOff/2000.0000".
            Bass.BASS_FXGetParameters(_fxEQ, bp);
            OnEvent("GetCutOff/" + bp.fCenter.ToString("0.0000", CultureInfo.InvariantCulture));
            return true;
        }
        /// <summary>
        /// Gibt aktuelle "Quality" des Filters zurück.  
        /// </summary>
        private bool GetQuality(List<string> param, bool bFromMaster)
        {
            // Same format for quality; for example, 1 gives "GetQuality/1.0000".
            Bass.BASS_FXGetParameters(_fxEQ, bp);
            OnEvent("GetQuality/" + bp.fQ.ToString("0.0000", CultureInfo.InvariantCulture));
            return true;
        }

        private bool GetBypass(List<string> param, bool bFromMaster)
        {

            // Sends the inverse of _isActive in upper case, so a bypassed filter gives
            // "GetBypass/TRUE".
            OnEvent("GetBypass/" + (!_isActive).ToString().ToUpper());
            return true;
        }

        private bool GetConfig(List<string> param, bool bFromMaster)
        {
            // Sends the GUI two replies, the active flag and then the cutoff under RespSetFilter;
            // quality is not included. The method returns false after sending.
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
            // Inverse of the active flag, so "true" in the file means bypassed, the same meaning
            // SetBypass gives param[2].
            attr.Value = System.Xml.XmlConvert.ToString(!_IsActive);
            Config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("CutOff"));
            attr.Value = System.Xml.XmlConvert.ToString(bp.fCenter);
            Config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Quality"));
            // Cutoff and quality are written from bp, which holds the last values even while the
            // effect is detached.
            attr.Value = System.Xml.XmlConvert.ToString(bp.fQ);
        }
        internal override bool Load(System.Xml.XmlElement Config,
            List<string> LoadProtocol)
        {
            base.Load(Config, LoadProtocol);
            List<string> param;
            // Attributes are replayed through the command handlers: cutoff, then quality, then
            // bypass, so both values reach the live effect before a bypass may detach it. A
            // missing attribute leaves the constructor value, and Load returns true regardless of
            // handler results.
            if (Config.Attributes["CutOff"] != null)
            {
                param = new List<string>() { Name, "SetCutOff" };
                param.Add(Config.Attributes["CutOff"].Value);
                SetCutOff(param, false);
            }
            if (Config.Attributes["Quality"] != null)
            {
                param = new List<string>() { Name, "SetQuality" };
                param.Add(Config.Attributes["Quality"].Value);
                SetQuality(param, false);
            }
            if (Config.Attributes["Bypass"] != null)
            {
                List<string> bypass = new List<string>() { Name, "SetBypass" };
                // Lowercased because XmlConvert.ToBoolean only accepts lowercase true and false,
                // so "True" also loads.
                bypass.Add(Config.Attributes["Bypass"].Value.ToLower());
                SetBypass(bypass, false);
            }
            return true;
        }

        #endregion LOAD/SAVE   
    }
}
