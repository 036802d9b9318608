/*
 * Runs audio through a BASS biquad low-pass effect inside a two-pin unit: an input mixer stream is
 * mixed into an output mixer stream, and the effect sits on the output. Commands registered in the
 * constructor dispatch to the Set and Get methods. These share the parameter object bp and answer
 * through OnEvent or through GUI lists headed by the unit name. Bypass removes the effect and
 * zeroes its handle, leaving bp as the copy that Save and re-enabling use. Load replays saved
 * attributes through the same setters.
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
    class LowPassFilter : AudioUnitBase
    {
        #region Definitionen

        int _input;
        int _output;
        int _samplerate = 48000;
        /// <summary>
        /// Handle of the BQF effect on _output; it is 0 while bypassed, and SetBypass re-creates it
        /// when the filter is switched on again.
        /// </summary>
        int _fxEQ;
        /// <summary>
        /// Settings shared by all methods: setters refresh it from the effect, change one field and
        /// write it back.
        /// </summary>
        BASS_BFX_BQF bp;
        /// <summary>
        /// True while the effect is in the signal path; it is saved and reported inverted, as the
        /// bypass flag.
        /// </summary>
        private bool _isActive;
        /// <summary>
        /// Reply lists for OnGUIEvent; every call builds a new list, so these fields only hold the
        /// latest reply.
        /// </summary>
        List<String> RespSetFilter;
        List<String> RespBypassFilter;

        #endregion Definitionen

        #region Konstruktor

        internal LowPassFilter(string name, int samplerate, int numChans)
            : base(name)
        {
            _samplerate = samplerate;
            _isActive = true;

            // Konfiguration
            CountOfInputs = 1;
            CountOfOutputs = 1;
            Type = "LowPassFilter";

            // Filter type, channels and the 250 Hz centre are fixed here; only the centre is
            // changed later, by SetCutOff.
            bp = new BASS_BFX_BQF();
            bp.lChannel = BASSFXChan.BASS_BFX_CHANALL;      // all channels
            bp.lFilter = BASSBFXBQF.BASS_BFX_BQF_LOWPASS;   // set filter type
            bp.fCenter = 250f;                        // frequency 

            // ##########################################
            // Output erstellen
            _output = BassMix.BASS_Mixer_StreamCreate(_samplerate, 1, BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_MIXER_RESUME);
            // Pin-Handle für Ausgang erstellen
            Streams.Add(new PinHandle(Name,1,PinTyp.Out,_output));

            // EQ setzen
            // Versionskontrolle
            BassFx.BASS_FX_GetVersion();
            // EQ Voreinstellung
            _fxEQ = Bass.BASS_ChannelSetFX(_output, BASSFXType.BASS_FX_BFX_BQF,0);
            // EQ Filter setzen
            Bass.BASS_FXSetParameters(_fxEQ, bp);
            // Locking the output keeps BASS from processing it while the input mixer is created
            // and attached; it is unlocked once the input pin is registered.
            Bass.BASS_ChannelLock(_output, true);

            // Input erstellen und dem Output hinzufügen
            _input = BassMix.BASS_Mixer_StreamCreate(_samplerate, 1, BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_MIXER_RESUME);
            // Mixing the input into the output is what routes incoming audio through the effect.
            BassMix.BASS_Mixer_StreamAddChannel(_output, _input, BASSFlag.BASS_DEFAULT);
            // Pin-Handel für Eingänge erstellen
            Streams.Add(new PinHandle(Name, 1, PinTyp.In, _input));

            Bass.BASS_ChannelLock(_output, false);
            // ##########################################

            // ### Commands ###
            Commands.Add(new ASCommand(null, "Destroy", "", "Zerstört den Filter", false, LowPassFilter_Destroy));
            // The argument arrives as the third list element, which SetCutOff reads as param[2].
            Commands.Add(new ASCommand(null, "SetCutOff", "/[FLOAT]", "Setzt Bandpass Center, Frequenz-Wert von 1Hz bis 20000Hz", true, SetCutOff));
            Commands.Add(new ASCommand(null, "SetBypass", "/[BOOL]", "Setzt Bandpass bypass", true, SetBypass));
            // Registered again without an argument; SetBypass tells the two forms apart by list
            // length.
            Commands.Add(new ASCommand(null, "SetBypass", "", "Toggelt Bandpass bypass", true, SetBypass));

            Commands.Add(new ASCommand(null, "GetCutOff", "", "Abfrage Center des Bandpass ", true, GetCutOff));
            Commands.Add(new ASCommand(null, "GetBypass", "", "Abfrage des Bypass ", true, GetBypass));

            // ### Commands ###
            Commands.Add(new ASCommand(null, "GetConfig", "", "Kommando für die Gui", false, GetConfig));

            // ### Events
            Events.Add(new ASEvent(null, "GetLowPass", "/[FLOAT]/[FLOAT]", "/CutOff/Gain"));
            Events.Add(new ASEvent(null, "GetGain", "/[FLOAT]", "/Gain"));
            Events.Add(new ASEvent(null, "GetCutOff", "/[FLOAT]", "/Center"));
            Events.Add(new ASEvent(null, "GetQuality", "/[FLOAT]", "/Quality"));
            Events.Add(new ASEvent(null, "GetLowPass", "/[BOOL]", "/Center/Gain/Quality"));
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
            // Stored as a bypass flag, so true means the filter was off; SetBypass reads its
            // argument in the same sense.
            attr.Value = XmlConvert.ToString(!_IsActive);

            Config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("CutOff"));
            // Taken from bp rather than the effect, so the value survives while bypassed and the
            // effect handle is 0.
            attr.Value = XmlConvert.ToString(bp.fCenter);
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

            // CutOff setzen
            if (Config.Attributes["CutOff"] != null)
            {
                // Shaped like an incoming command (name, command word, value) because SetCutOff
                // reads index 2.
                List<String> cutOff = new List<string>();
                cutOff.Add(Name);
                cutOff.Add("SetCutOff");
                cutOff.Add(Config.Attributes["CutOff"].Value);
                // Applying the centre before the bypass state means a saved bypass removes the
                // effect only after bp holds the saved centre.
                SetCutOff(cutOff, false);
            }

            // Bypass setzen
            if (Config.Attributes["Bypass"] != null)
            {
                List<String> bypass = new List<string>();
                bypass.Add(Name);
                bypass.Add("SetBypass");
                // XmlConvert.ToBoolean accepts only lowercase true/false or 1/0, so the value is
                // lowered first.
                bypass.Add(Config.Attributes["Bypass"].Value.ToLower());
                SetBypass(bypass, false);
            }
            return true;
        }

        #endregion Speichern & Laden

        #region Methods

        private bool _IsActive
        {
            get { return _isActive; }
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
        bool LowPassFilter_Destroy(List<String> param, bool bFromMaster)
        {
            Dispose();

            return true;
        }

        /// <summary>
        /// Only the input pins of Streams are visited; they follow the output pin, which is freed
        /// below through _output.
        /// </summary>
        protected override bool DestroyUnit()
        {
            // Streams entfernen
            for (int i = CountOfOutputs; i < CountOfOutputs + CountOfInputs; i++)
            {
                // With one output and one input the loop runs once, at i = 1, the input pin added
                // second in the constructor.
                if (Streams[i] != null)
                {
                    BassMix.BASS_Mixer_ChannelRemove(Streams[i].StreamID);
                    Bass.BASS_StreamFree(Streams[i].StreamID);
                    Streams[i].Dispose();
                }
            }

            Streams.Clear();
            // The loop skips the output pin, so its stream is freed here and the handle cleared.
            Bass.BASS_StreamFree(_output);
            _output = 0;

            return true;
        }

        /// <summary>
        /// Nothing to halt; this and the empty overrides below only meet the base class.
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
            // XmlConvert parses culture-independently, e.g. "1000.5"; text that is not a number
            // throws rather than producing a Nack.
            float CutOff = XmlConvert.ToSingle(param[2]);

            // Accepts 0 to 20000 inclusive; e.g. 20000.5 or -1 gets a Nack and bp is left
            // unchanged.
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
            // Refreshing bp first means only the centre changes. While bypassed, the new centre
            // still lands in bp and is applied when SetBypass re-adds the effect.
            Bass.BASS_FXSetParameters(_fxEQ, bp);

            RespSetFilter = new List<string>();
            RespSetFilter.Add(Name);
            RespSetFilter.Add("RespSetCutOff");
            RespSetFilter.Add(XmlConvert.ToString(CutOff));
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

            // Two elements, name and command word, toggle: [lp, SetBypass] flips the state, while
            // [lp, SetBypass, true] bypasses.
            if (param.Count <= 2)
            {
                if (!_IsActive)
                {
                    // After a bypass the handle is 0, so the effect is re-created and given the
                    // settings kept in bp.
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

                // Settings are read back into bp before removal, so switching on again restores
                // them.
                Bass.BASS_FXGetParameters(_fxEQ, bp);
                Bass.BASS_ChannelRemoveFX(_output, _fxEQ);
                _fxEQ = 0;
                _IsActive = false;

                // The reply holds the active state, so false here means bypassed, the inverse of
                // the SetBypass argument.
                RespBypassFilter.Add(XmlConvert.ToString(_IsActive));
                OnGUIEvent(RespBypassFilter);
                return true;
            }

            // True means bypass, as in the saved attribute; false falls through to re-enable the
            // effect.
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

            // Four decimals in invariant culture: a 250 Hz centre gives GetCutOff/250.0000.
            OnEvent("GetCutOff/" + bp.fCenter.ToString("0.0000", CultureInfo.InvariantCulture));
            return true;
        }

        private bool GetBypass(List<String> param, bool bFromMaster)
        {
            // Sends the bypass flag in upper case, so an active filter gives GetBypass/FALSE.
            OnEvent("GetBypass/" + (!_isActive).ToString().ToUpper());
            return true;
        }

        bool GetConfig(List<String> param, bool bFromMaster)
        {
            RespBypassFilter = new List<string>();
            RespBypassFilter.Add(Name);
            RespBypassFilter.Add("RespBypassFilter");
            RespBypassFilter.Add(XmlConvert.ToString(_IsActive));
            OnGUIEvent(RespBypassFilter);

            // While bypassed, _fxEQ is 0 and bp keeps the last settings.
            Bass.BASS_FXGetParameters(_fxEQ, bp);
            RespSetFilter = new List<string>();
            RespSetFilter.Add(Name);
            RespSetFilter.Add("RespSetFilter");
            // Only the centre is reported, under RespSetFilter rather than RespSetCutOff.
            RespSetFilter.Add(XmlConvert.ToString(bp.fCenter));
            OnGUIEvent(RespSetFilter);

            return false;
        }



        #endregion Methods
    }
}
