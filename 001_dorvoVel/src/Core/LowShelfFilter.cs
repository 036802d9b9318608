/*
 * Puts a BASS biquad low-shelf effect, with adjustable centre, gain and Q, on a two-pin audio
 * unit: an input mixer stream is mixed into an output mixer stream, and the effect runs on the
 * output. Commands registered in the constructor dispatch to Set and Get methods that share one
 * parameter object, bp. Setters refresh bp from the live effect, change one field, write it back
 * and tell the GUI the accepted value. Bypassing removes the effect and zeroes its handle, leaving
 * bp as the only copy of the settings for Save and for re-enabling. Load replays saved attributes
 * through the setters, with the bypass state last.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Fx;
using Un4seen.Bass.AddOn.Mix;
using iSObjects.Net;
using dorvoVel.ASEventArgs;
using System.Globalization;

namespace dorvoVel.Core
{
    class LowShelfFilter : AudioUnitBase
    {
        #region Definitionen

        /// <summary>
        /// Handle of the mixer stream behind the input pin, which is mixed into _output.
        /// </summary>
        int _input;
        /// <summary>
        /// Handle of the mixer stream behind the output pin, which carries the low-shelf effect.
        /// </summary>
        int _output;
        int _samplerate = 48000;
        /// <summary>
        /// Effect handle on _output; it is 0 while bypassed, and SetBypass re-creates it on
        /// re-enable.
        /// </summary>
        int _fxEQ;
        /// <summary>
        /// Holds centre, gain and Q for every method; while bypassed it is the only copy of them.
        /// </summary>
        BASS_BFX_BQF bp;
        /// <summary>
        /// True while the effect is in the path; Save and GetBypass store and report it inverted.
        /// </summary>
        private bool _isActive;
        /// <summary>
        /// Rebuilt on every reply, so these fields only keep the last list passed to OnGUIEvent.
        /// </summary>
        List<String> RespSetFilter;
        List<String> RespBypassFilter;

        #endregion Definitionen

        #region Konstruktor

        internal LowShelfFilter(string name, int samplerate, int numChans)
            : base(name)
        {
            // Replaces the 48000 default before any stream is created with it.
            _samplerate = samplerate;
            _isActive = true;

            // Konfiguration
            CountOfInputs = 1;
            CountOfOutputs = 1;
            Type = "LowShelfFilter";

            // Centre 2000 Hz and Q 1 are set below; gain stays at the object's initial value until
            // SetGain or Load sets it.
            bp = new BASS_BFX_BQF();
            bp.lChannel = BASSFXChan.BASS_BFX_CHANALL;      // all channels
            bp.lFilter = BASSBFXBQF.BASS_BFX_BQF_LOWSHELF;   // set filter type
            bp.fCenter = 2000f;                       // frequency 
            bp.fQ = 1f;                               // bandwidth 0.1 ~ n, best setting 0.5 to 1.0
            
            

            // ##########################################
            // Output erstellen
            _output = BassMix.BASS_Mixer_StreamCreate(_samplerate, 1, BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_MIXER_RESUME);
            // Pin-Handle für Ausgang erstellen
            // Pin-Handle (Name, Kanal, Pintyp, StreamID)
            Streams.Add(new PinHandle(Name, 1, PinTyp.Out, _output));

            // EQ setzen
            // Versionskontrolle
            BassFx.BASS_FX_GetVersion();
            // EQ Voreinstellung
            _fxEQ = Bass.BASS_ChannelSetFX(_output, BASSFXType.BASS_FX_BFX_BQF, 0);
            // EQ Filter setzen
            Bass.BASS_FXSetParameters(_fxEQ, bp);
            // The output is locked so BASS does not process it while the input mixer is created
            // and added; the unlock follows the input pin.
            Bass.BASS_ChannelLock(_output, true);

            // Input erstellen und dem Output hinzufügen
            _input = BassMix.BASS_Mixer_StreamCreate(_samplerate, 1, BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_MIXER_RESUME);
            // This mix-in is what feeds the input pin's audio through the shelf effect.
            BassMix.BASS_Mixer_StreamAddChannel(_output, _input, BASSFlag.BASS_DEFAULT);
            // Pin-Handel für Eingänge erstellen
            // Pin-Handle (Name, Kanal, Pintyp, StreamID)
            Streams.Add(new PinHandle(Name, 1, PinTyp.In, _input));

            Bass.BASS_ChannelLock(_output, false);

            // ##########################################

            // ### Commands ###
            Commands.Add(new ASCommand(null, "Destroy", "", "Zerstört den Filter", false, LowShelfFilter_Destroy));
            // SetGain enforces the -15 to 15 dB range given here.
            Commands.Add(new ASCommand(null, "SetGain", "/[FLOAT]", "Setzt Bandpass Gain, Gain-Wert von -15dB bis 15dB", true, SetGain));
            Commands.Add(new ASCommand(null, "SetCutOff", "/[FLOAT]", "Setzt Bandpass Center, Frequenz-Wert von 1Hz bis 20000Hz", true, SetCutOff));
            // SetQuality accepts 0 to 1 inclusive.
            Commands.Add(new ASCommand(null, "SetQuality", "/[FLOAT]", "Setzt Bandpass Güte, Güte von 0.1 bis n", true, SetQuality));
            Commands.Add(new ASCommand(null, "SetBypass", "/[BOOL]", "Setzt Bandpass bypass", true, SetBypass));
            // Same name without an argument; SetBypass picks toggle or explicit state from the
            // list length.
            Commands.Add(new ASCommand(null, "SetBypass", "", "Toggelt Bandpass bypass", true, SetBypass));

            Commands.Add(new ASCommand(null, "GetGain", "", "Abfrage Gain des Bandpass ", true, GetGain));
            Commands.Add(new ASCommand(null, "GetCutOff", "", "Abfrage Center des Bandpass ", true, GetCutOff));
            Commands.Add(new ASCommand(null, "GetQuality", "", "Abfrage Quality des Bandpass ", true, GetQuality));
            Commands.Add(new ASCommand(null, "GetBypass", "", "Abfrage des Bypass ", true, GetBypass));

            // ### Commands ###
            Commands.Add(new ASCommand(null, "GetConfig", "", "Kommando für die Gui", false, GetConfig));

            // ### Events
            Events.Add(new ASEvent(null, "GetLowShelfFilter", "/[FLOAT]/[FLOAT]", "/CutOff/Gain"));
            Events.Add(new ASEvent(null, "GetGain", "/[FLOAT]", "/Gain"));
            Events.Add(new ASEvent(null, "GetCutOff", "/[FLOAT]", "/Center"));
            Events.Add(new ASEvent(null, "GetQuality", "/[FLOAT]", "/Quality"));
            Events.Add(new ASEvent(null, "GetLowShelfFilter", "/[BOOL]", "/Center/Gain/Quality"));
        }

        #endregion Konstruktor

        #region Speichern & Laden

        /// <summary>
        /// Ein bisschen Speicher
        /// </summary>
        /// <param name="Config"></param>
        internal override void Save(XmlElement Config)
        {
            base.Save(Config);

            // ### Parameter
            XmlAttribute attr;

            Config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Bypass"));
            // Inverted active flag, so true means bypassed, the sense SetBypass expects on Load.
            attr.Value = XmlConvert.ToString(!_IsActive);

            Config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("CutOff"));
            attr.Value = XmlConvert.ToString(bp.fCenter);

            Config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Gain"));
            // Centre, gain and Q come from bp, so they are saved correctly even while the effect
            // is removed.
            attr.Value = XmlConvert.ToString(bp.fGain);

            Config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Quality"));
            attr.Value = XmlConvert.ToString(bp.fQ);

        }

        /// <summary>
        /// Mal was neu aufmachen
        /// </summary>
        /// <param name="Config"></param>
        /// <param name="LoadProtocol"></param>
        /// <returns></returns>
        internal override bool Load(XmlElement Config, List<string> LoadProtocol)
        {
            base.Load(Config, LoadProtocol);

            // CutOff, Quality and Bypass are read without a null check, so the element must carry
            // all three; only Gain is optional.
            List<String> cutOff = new List<string>();
            cutOff.Add(Name);
            cutOff.Add("SetCutOff");
            // The list mirrors an incoming command (name, command word, value), since each setter
            // reads index 2.
            cutOff.Add(Config.Attributes["CutOff"].Value);
            SetCutOff(cutOff, false);

            // Gain setzen; projects saved without it keep the default gain.
            if (Config.Attributes["Gain"] != null)
                SetGain(new List<string> { Name, "SetGain", Config.Attributes["Gain"].Value }, false);

            //Quality setzen
            List<String> quality = new List<string>();
            quality.Add(Name);
            quality.Add("SetQuality");
            quality.Add(Config.Attributes["Quality"].Value);
            // A stored Q outside 0 to 1 gets a Nack, and the Q from the constructor stays.
            SetQuality(quality, false);

            List<String> bypass = new List<string>();
            bypass.Add(Name);
            bypass.Add("SetBypass");
            // Lowered because XmlConvert.ToBoolean accepts only lowercase true/false or 1/0.
            bypass.Add(Config.Attributes["Bypass"].Value.ToLower());
            // Bypass is replayed last, so a saved bypass removes the effect only after bp has
            // taken centre, gain and Q.
            SetBypass(bypass, false);


            // Returns true even if a setter rejected a stored value.
            return true;
        }

        #endregion Speichern & Laden

        #region Methods

        /// <summary>
        /// Private wrapper over _isActive; GetBypass reads the field directly with the same result.
        /// </summary>
        private bool _IsActive
        {
            get 
            { 
                return _isActive;
            }
            set 
            {
                _isActive = value;
            }
        }

        /// <summary>
        /// Entfernt Parametric Filter
        /// </summary>
        /// <param name="param"></param>
        /// <param name="bFromMaster"></param>
        /// <returns></returns>
        bool LowShelfFilter_Destroy(List<String> param, bool bFromMaster)
        {
            // Teardown is left to the base class's Dispose.
            Dispose();

            return true;
        }

        /// <summary>
        /// Only the input pins of Streams, which follow the output pin, are visited, then _output
        /// is freed separately.
        /// </summary>
        protected override bool DestroyUnit()
        {
            // Streams entfernen
            for (int i = CountOfOutputs; i < CountOfOutputs + CountOfInputs; i++)
            {
                // With one output and one input the loop body runs once, at i = 1, the input pin
                // registered second.
                if (Streams[i] != null)
                {
                    // Detached from the output mixer before being freed.
                    BassMix.BASS_Mixer_ChannelRemove(Streams[i].StreamID);
                    Bass.BASS_StreamFree(Streams[i].StreamID);
                    Streams[i].Dispose();
                }
            }

            Streams.Clear();
            // The loop skips the output pin at index 0, so its stream is freed here and the handle
            // cleared.
            Bass.BASS_StreamFree(_output);
            _output = 0;

            return true;
        }

        /// <summary>
        /// No work of its own; it and the empty overrides below only meet the base class.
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

        bool SetCutOff(List<String> param, bool bFromMaster)
        {
            // Invariant-format parse, e.g. "2000"; non-numeric text throws instead of producing a
            // Nack.
            float CutOff = XmlConvert.ToSingle(param[2]);

            // 0 to 20000 inclusive passes; e.g. 25000 gets a Nack and bp is untouched.
            if (CutOff < 0f || CutOff > 20000f)
            {
                string msg = "Unzulässiger Wert für die Center Frequenz, Wertebereich 1.0 bis 20000.0";
                msg = Slash.QSlash(msg);
                OnEvent("Nack/" + msg);
                return false;
            }

            // aktuelle Einstellungen holen
            Bass.BASS_FXGetParameters(_fxEQ, bp);

            // und gewünschte Einstellung übernehmen
            bp.fCenter = CutOff;
            // bp is refreshed from the effect first, so only the centre changes. While bypassed,
            // the value still reaches bp and SetBypass applies it on re-enable.
            Bass.BASS_FXSetParameters(_fxEQ, bp);

            RespSetFilter = new List<string>();
            RespSetFilter.Add(Name);
            RespSetFilter.Add("RespSetCutOff");
            RespSetFilter.Add(XmlConvert.ToString(CutOff));
            // The GUI gets the accepted value, e.g. [name, RespSetCutOff, 2000].
            OnGUIEvent(RespSetFilter);

            return true;
        }

        bool SetGain(List<String> param, bool bFromMaster)
        {
            // Same culture-independent parse as the centre, e.g. "-3.5".
            float Gain = XmlConvert.ToSingle(param[2]);

            // Gain -15 bis 15
            if (Gain < -15f || Gain > 15f)
            {
                // A value out of range, e.g. 15.5 or -20, is answered with a Nack before bp is
                // touched.
                string msg = "Unzulässiger Lautstärkewert, Wertebereich -15.0 bis +15.0";
                msg = Slash.QSlash(msg);
                OnEvent("Nack/" + msg);
                return false;
            }

            // aktuelle Einstellungen holen
            Bass.BASS_FXGetParameters(_fxEQ, bp);

            // und gewünschte Einstellung übernehmen
            bp.fGain = Gain;
            // Only fGain changes; e.g. 6 sets a 6 dB gain while centre and Q keep what was read
            // back.
            Bass.BASS_FXSetParameters(_fxEQ, bp);

            RespSetFilter = new List<string>();
            RespSetFilter.Add(Name);
            RespSetFilter.Add("RespSetGain");
            RespSetFilter.Add(XmlConvert.ToString(Gain));
            OnGUIEvent(RespSetFilter);

            return true;
        }

        bool SetQuality(List<String> param, bool bFromMaster)
        {
            float Quality = XmlConvert.ToSingle(param[2]);

            // Accepts 0 to 1 inclusive; e.g. 0.7 passes and 1.5 gets a Nack.
            if (Quality < 0f || Quality > 1f)
            {
                string msg = "Unzulässiger Wert für die Güte, Wertebereich 0.1 bis +1.0";
                msg = Slash.QSlash(msg);
                OnEvent("Nack/" + msg);
                return false;
            }

            // aktuelle Einstellungen holen
            Bass.BASS_FXGetParameters(_fxEQ, bp);

            // und gewünschte Einstellung übernehmen
            bp.fQ = Quality;
            // As in the other setters, reading back first means only fQ changes.
            Bass.BASS_FXSetParameters(_fxEQ, bp);

            RespSetFilter = new List<string>();
            RespSetFilter.Add(Name);
            RespSetFilter.Add("RespSetQuality");
            RespSetFilter.Add(XmlConvert.ToString(Quality));
            // Reply shape: [name, RespSetQuality, value].
            OnGUIEvent(RespSetFilter);

            return true;
        }

        bool SetBypass(List<String> param, bool bFromMaster)
        {
            RespBypassFilter = new List<string>();
            RespBypassFilter.Add(Name);
            RespBypassFilter.Add("RespBypassFilter");
            // Es kam nur ein einzelner Befehl, also Toggel ich mal

            if (param.Count <= 0)
            {
                string msg = "Befehl hat das falsche Format";
                msg = Slash.QSlash(msg);
                OnEvent("Nack/" + msg);
                return false;
            }

            // A list of only name and command word toggles; a third element sets the state, with
            // true meaning bypass.
            if (param.Count <= 2)
            {
                if (!_IsActive)
                {
                    // Handle 0 means the effect was removed, so it is re-created and loaded with
                    // bp.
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

                // bp is refreshed before the effect is removed, so re-enabling restores centre,
                // gain and Q.
                Bass.BASS_FXGetParameters(_fxEQ, bp);
                Bass.BASS_ChannelRemoveFX(_output, _fxEQ);
                _fxEQ = 0;
                _IsActive = false;

                // The reply holds the active state: false here means bypassed, the inverse of the
                // command argument.
                RespBypassFilter.Add(XmlConvert.ToString(_IsActive));
                OnGUIEvent(RespBypassFilter);
                return true;
            }

            if (XmlConvert.ToBoolean(param[2]))
            {
                Bass.BASS_FXGetParameters(_fxEQ, bp);
                Bass.BASS_ChannelRemoveFX(_output, _fxEQ);
                _fxEQ = 0;
                _IsActive = false;
                RespBypassFilter.Add(XmlConvert.ToString(_IsActive));
                OnGUIEvent(RespBypassFilter);
                return true;
            }

            // Reached with false: the effect is re-created if needed and bp applied, as in the
            // toggle.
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

        private bool GetCutOff(List<String> param, bool bFromMaster)
        {
            Bass.BASS_FXGetParameters(_fxEQ, bp);

            // Four fixed decimals in invariant culture: 2000 Hz gives GetCutOff/2000.0000.
            OnEvent("GetCutOff/" + bp.fCenter.ToString("0.0000", CultureInfo.InvariantCulture));
            return true;
        }

        private bool GetGain(List<String> param, bool bFromMaster)
        {
            Bass.BASS_FXGetParameters(_fxEQ, bp);

            // Gain in the same format, e.g. -3 gives GetGain/-3.0000.
            OnEvent("GetGain/" + bp.fGain.ToString("0.0000", CultureInfo.InvariantCulture));
            return true;
        }

        private bool GetQuality(List<String> param, bool bFromMaster)
        {
            Bass.BASS_FXGetParameters(_fxEQ, bp);

            // Q in the same format, e.g. 1 gives GetQuality/1.0000.
            OnEvent("GetQuality/" + bp.fQ.ToString("0.0000", CultureInfo.InvariantCulture));
            return true;
        }

        private bool GetBypass(List<String> param, bool bFromMaster)
        {
            // bool.ToString gives True or False, upper-cased here; an active filter reports
            // GetBypass/FALSE.
            OnEvent("GetBypass/" + (!_isActive).ToString().ToUpper());
            return true;
        }

        bool GetConfig(List<String> param, bool bFromMaster)
        {
            RespBypassFilter = new List<string>();
            RespBypassFilter.Add(Name);
            RespBypassFilter.Add("RespBypassFilter");
            // Carries the active state, not the bypass flag.
            RespBypassFilter.Add(XmlConvert.ToString(_IsActive));
            OnGUIEvent(RespBypassFilter);

            // While bypassed, _fxEQ is 0 and bp keeps the stored settings.
            Bass.BASS_FXGetParameters(_fxEQ, bp);
            RespSetFilter = new List<string>();
            RespSetFilter.Add(Name);
            RespSetFilter.Add("RespSetFilter");
            // Only the centre is sent; gain and Q are not part of this reply.
            RespSetFilter.Add(XmlConvert.ToString(bp.fCenter));
            OnGUIEvent(RespSetFilter);

            return false;
        }

        #endregion Methods
    }
}
