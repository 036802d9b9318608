/*
 * Wraps a BASS all-pass biquad effect as an audio unit with one mono input and one mono output.
 * The constructor builds two mono float decoding mixers, feeds the input mixer into the output
 * mixer, attaches the BQF effect to the output, and registers both mixers as pins. Command
 * handlers read their values from param[2] onward, update the cached settings struct bp and the
 * live effect, and reply through OnEvent or OnGUIEvent. Bypass removes the effect and sets its
 * handle to 0, so bp is the state that carries settings across bypass, Save and Load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Un4seen.BassAsio;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Mix;
using System.Xml;
using Un4seen.Bass.AddOn.Fx;
using dorvoVel.ASEventArgs;
using iSObjects.Net;
using System.Globalization;

namespace dorvoVel.Core
{
    class AllPassFilter : AudioUnitBase
    {
        // Audio streams:
        //  Input      : mono stream        
        //  Output     : mono stream
        private int _input;
        /// <summary>
        /// Mixer that carries the effect and is exposed as the output pin; _input is added to it as
        /// its only source.
        /// </summary>
        private int _output;

        // samplerate
        private int _samplerate;
        /// <summary>
        /// Handle of the BQF effect on _output; it is 0 while bypassed, and the setters and getters
        /// then act only on bp.
        /// </summary>
        private int _fxEQ;                      // filter FX handle
        /// <summary>
        /// Cached filter settings. Handlers copy the live effect into it before changing a field,
        /// so it keeps the last values while the effect is removed and supplies them when the
        /// effect is recreated.
        /// </summary>
        private BASS_BFX_BQF bp;
        /// <summary>
        /// True while the effect is attached to _output; Save stores its inverse as "Bypass".
        /// </summary>
        private bool _isActive;
        /// <summary>
        /// Last reply list sent to the GUI; each setter rebuilds it from scratch.
        /// </summary>
        private List<string> RespSetFilter;
        private List<string> RespBypassFilter;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal AllPassFilter(string name,int samplerate, int numChans)
            : base(name)
        {
            // The samplerate argument overwrites this value two lines later.
            _samplerate = 48000;
            _isActive = true;            
            _samplerate = samplerate;
            CountOfInputs = 1 ;
            CountOfOutputs = 1 ;
            Type = "AllPassFilter";
            bp = new BASS_BFX_BQF();
            // Starting settings: all channels, all-pass type, 2000 Hz centre, gain 0 and bandwidth
            // 1; the setters change centre and bandwidth from here.
            bp.lChannel = BASSFXChan.BASS_BFX_CHANALL;
            bp.lFilter = BASSBFXBQF.BASS_BFX_BQF_ALLPASS;
            bp.fCenter = 2000f;
            bp.fQ = 1.0f;
            bp.fGain = 0.0f;
            bp.fBandwidth = 1.0f;
            // Output stream erzeugen
            _output = BassMix.BASS_Mixer_StreamCreate(_samplerate, 1, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_MIXER_RESUME | BASSFlag.BASS_STREAM_DECODE);
            // Pin erzeugen
            Streams.Add(new PinHandle(Name, 1, PinTyp.Out, _output));

            // FX erzeugen           
            BassFx.BASS_FX_GetVersion();           
            // Effect priority is 0; the returned handle is needed for every later parameter call
            // and for removal.
            _fxEQ=Bass.BASS_ChannelSetFX(_output, BASSFXType.BASS_FX_BFX_BQF, 0);
            Bass.BASS_FXSetParameters(_fxEQ,bp);            

            // Reihenfolge der Commands wichtig sonst Fehler bass bei processing
            Bass.BASS_ChannelLock(_output, true);

            // Input stream erzeugen
            _input = BassMix.BASS_Mixer_StreamCreate(_samplerate, 1, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_MIXER_RESUME | BASSFlag.BASS_STREAM_DECODE);

            // Input zum Output hinzufügen
            BassMix.BASS_Mixer_StreamAddChannel(_output, _input, BASSFlag.BASS_DEFAULT);

            // Pin erzeugen
      
            Streams.Add(new PinHandle(Name, 1, PinTyp.In, _input));

            // The input mixer is added to _output while _output is locked, so _output is not
            // processed while its source is being attached; this makes Streams hold the output pin
            // at index 0 and the input pin at index 1.
            Bass.BASS_ChannelLock(_output, false);

            // Each command name maps to a handler taking (param, bFromMaster); the handlers index
            // param as [unit name, command, value...].
            Commands.Add(new ASCommand(null, "Destroy", "", "Zerstört den Filter", false, new MLCommandHandler(AllPassFilter_Destroy)));
            Commands.Add(new ASCommand(null, "SetAllpass", "/[FLOAT]/[FLOAT]", "Setzt einen Bandpass /Center/Gain/Quality", true, new MLCommandHandler(SetFilter)));
            Commands.Add(new ASCommand(null, "SetCenter", "/[FLOAT]", "Setzt Bandpass Center, Frequenz-Wert von 1Hz bis 20000Hz", true, new MLCommandHandler(SetCutOff)));
            Commands.Add(new ASCommand(null, "SetBandwith", "/[FLOAT]", "Setzt Bandpass Güte, Güte von 0.1 bis n", true, new MLCommandHandler(SetBandwith)));
            // Both SetBypass entries route to the same handler, which uses param.Count to tell an
            // explicit value from a toggle.
            Commands.Add(new ASCommand(null, "SetBypass", "/[BOOL]", "Setzt Bandpass bypass", true, new MLCommandHandler(SetBypass)));
            Commands.Add(new ASCommand(null, "SetBypass", "", "Toggelt Bandpass bypass", true, new MLCommandHandler(SetBypass)));
            Commands.Add(new ASCommand(null, "GetBandPass", "", "Abfrage Einstellungen des Bandpass", true, new MLCommandHandler(GetFilter)));
            Commands.Add(new ASCommand(null, "GetCutOff", "", "Abfrage Center des Bandpass ", true, new MLCommandHandler(GetCutOff)));
            Commands.Add(new ASCommand(null, "GetBandwith", "", "Abfrage Quality des Bandpass ", true, new MLCommandHandler(GetBandwith)));
            Commands.Add(new ASCommand(null, "GetBypass", "", "Abfrage des Bypass ", true, new MLCommandHandler(GetBypass)));
            Commands.Add(new ASCommand(null, "GetConfig", "", "Kommando für die Gui", false, new MLCommandHandler(GetConfig)));

            // Declares the reply events that GetFilter, GetGain, GetCutOff and GetBandwith emit.
            Events.Add(new ASEvent(null, "GetBandPass", "/[FLOAT]/[FLOAT]", "/Center/Bandwith"));
            Events.Add(new ASEvent(null, "GetGain", "/[FLOAT]", "/Gain"));
            Events.Add(new ASEvent(null, "GetCenter", "/[FLOAT]", "/Center"));
            Events.Add(new ASEvent(null, "GetBandwith", "/[FLOAT]", "/Quality"));
        }                

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void Save(XmlElement Config)
        {
            // Base attributes are written first, then this unit's three settings are appended to
            // the same element.
            base.Save(Config);

            // speziell
            XmlAttribute a;
            Config.Attributes.Append(a = Config.OwnerDocument.CreateAttribute("Bypass"));
            // Stored as bypass, so true means the effect was removed.
            a.Value = XmlConvert.ToString(!_IsActive);

            Config.Attributes.Append(a = Config.OwnerDocument.CreateAttribute("CutOff"));
            // Taken from the cached bp rather than from the effect, so the saved value is still
            // right while bypassed.
            a.Value = XmlConvert.ToString(bp.fCenter);

            Config.Attributes.Append(a = Config.OwnerDocument.CreateAttribute("Bandwith"));
            a.Value = XmlConvert.ToString(bp.fBandwidth);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool Load(XmlElement Config, List<string> LoadProtocol)
        {
            // Each setting is replayed through its command handler with a list shaped like a
            // command, so Load gets the same range checks and GUI replies as a live command; each
            // of the three attributes must exist or .Value is read on null.
            base.Load(Config, LoadProtocol);            

            List<string> SetCutOFF = new List<string>() { Name, "SetCutOff" };
            SetCutOFF.Add(Config.Attributes["CutOff"].Value);
            // An out-of-range stored value makes the handler send a Nack and leaves bp unchanged;
            // the return value is not checked.
            this.SetCutOff(SetCutOFF, false);

            List<string> SetBandwith= new List<string>() { Name, "SetBandwith" };
            SetBandwith.Add(Config.Attributes["Bandwith"].Value);
            this.SetBandwith(SetBandwith, false);

            List<string> SetBypass = new List<string>() { Name, "SetBypass" };
            // XmlConvert.ToBoolean accepts only lowercase "true"/"false" or "1"/"0", so a
            // capitalised value is lowered first.
            SetBypass.Add(Config.Attributes["Bypass"].Value.ToLower());
            // Bypass is applied last: with three list entries SetBypass takes the explicit path,
            // so "true" removes the effect after bp already holds the loaded values, and "false"
            // pushes them into the effect.
            this.SetBypass(SetBypass, false);           
            return true;
        }
        // Kommandofunktionen

        private bool _IsActive
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _isActive; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _isActive = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool AllPassFilter_Destroy(List<string> param, bool bFromMaster)
        {
            // Cleanup goes through Dispose, which leads to DestroyUnit below.
            Dispose();
            return true;
        }

       [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool DestroyUnit()
        {
            // Input Streams zum Mixer entfernen
            for (int i = CountOfOutputs; i < CountOfOutputs + CountOfInputs; i++)
            {
                // Input pins follow the output pin in Streams; the output pin is freed separately
                // below through _output.
                if (Streams[i] != null)
                {
                    // The input mixer is removed from _output before it is freed, so _output no
                    // longer refers to a freed source.
                    BassMix.BASS_Mixer_ChannelRemove(Streams[i].StreamID);
                    Bass.BASS_StreamFree(Streams[i].StreamID);
                    Streams[i].Dispose();
                }
            }
            // Streams is emptied after the pins are disposed, so the index loop above still sees
            // them.
            Streams.Clear();

            // Ouput Stream zum Free
            Bass.BASS_StreamFree(_output);
            // The handle is reset so later code sees the stream as gone.
            _output = 0;

            return true;
        }

       [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool Stop()
        {
            // No playback of its own to halt; it reports success.
            return true;
        }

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
        private bool SetFilter(List<string> param, bool bFromMaster)
        {
            // The values are read from indices 2 and 3, with the centre first and the bandwidth
            // second.
            float _center = XmlConvert.ToSingle(param[2]);
            // Example: ["AP1","SetAllpass","1000","0.5"] gives centre 1000 and bandwidth 0.5;
            // XmlConvert expects a dot decimal separator and throws on text that is not a number.
            float _quality = XmlConvert.ToSingle(param[3]);

            // Bounds are inclusive, so 0 and 1.0 pass; on failure nothing is changed and a Nack
            // event carries the escaped message.
            if ((_quality < 0) || (_quality > 1.0))
            {
                String MessageTxt = ("Unzulässiger Wert für die Güte, Wertebereich 0.1 bis +1.0");
                MessageTxt = Slash.QSlash(MessageTxt);
                OnEvent("Nack/" + MessageTxt);
                return false;
            }

            if ((_center < 0) || (_center > 20000.0))
            {
                String MessageTxt = ("Unzulässiger Wert für die Center Frequenz, Wertebereich 1.0 bis 20000.0");
                MessageTxt = Slash.QSlash(MessageTxt);
                OnEvent("Nack/" + MessageTxt);
                return false;
            }

            // Reading the live effect first keeps its other fields, such as gain; while bypassed
            // the read and write fail and only bp takes the new values.
            Bass.BASS_FXGetParameters(_fxEQ, bp);
            bp.fBandwidth = _quality;
            bp.fCenter = _center;
            Bass.BASS_FXSetParameters(_fxEQ, bp);

            RespSetFilter = new List<string>() { Name};
            RespSetFilter.Add("RespSetFilter");
            // The reply lists bandwidth before centre, the reverse of the input order: for the
            // example above it is [Name,"RespSetFilter","0.5","1000"].
            RespSetFilter.Add(XmlConvert.ToString(_quality));
            RespSetFilter.Add(XmlConvert.ToString(_center));

            OnGUIEvent(RespSetFilter);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SetCutOff(List<string> param, bool bFromMaster)
        {
            // Only param[2] is read; a list with fewer than three entries throws.
            float _cutOff = XmlConvert.ToSingle(param[2]);        

            // The inclusive range is 0 to 20000; 20000.5 is rejected, 0 passes.
            if ((_cutOff < 0) || (_cutOff > 20000.0))
            {
                String MessageTxt = ("Unzulässiger Wert für die Center Frequenz, Wertebereich 1.0 bis 20000.0");
                MessageTxt = Slash.QSlash(MessageTxt);
                OnEvent("Nack/" + MessageTxt);
                return false;
            }

            // Same read, change, write pattern as SetFilter, touching only the centre.
            Bass.BASS_FXGetParameters(_fxEQ, bp);
            bp.fCenter = _cutOff;
            Bass.BASS_FXSetParameters(_fxEQ, bp);

            RespSetFilter = new List<string>() { Name };
            // The reply tag differs from the command name; the GUI receives "RespSetCutOff".
            RespSetFilter.Add("RespSetCutOff");
            RespSetFilter.Add(XmlConvert.ToString(_cutOff));
            OnGUIEvent(RespSetFilter);

            return true;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SetBandwith(List<string> param, bool bFromMaster)
        {
            float _bandwith = XmlConvert.ToSingle(param[2]);

            // Bandwidth is checked against 0 to 1 inclusive; for example 1.5 is rejected and bp
            // keeps its old value.
            if ((_bandwith < 0) || (_bandwith > 1.0))
            {
                String MessageTxt = ("Unzulässiger Wert für die Güte, Wertebereich 0.1 bis +1.0");
                MessageTxt = Slash.QSlash(MessageTxt);
                OnEvent("Nack/" + MessageTxt);
                return false;
            }

            Bass.BASS_FXGetParameters(_fxEQ, bp);
            bp.fBandwidth = _bandwith;
            Bass.BASS_FXSetParameters(_fxEQ, bp);

            RespSetFilter = new List<string>() { Name};
            // The GUI receives the value under "RespSetQuality".
            RespSetFilter.Add("RespSetQuality");
            RespSetFilter.Add(XmlConvert.ToString(_bandwith));
            OnGUIEvent(RespSetFilter);

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SetBypass(List<string> param, bool bFromMaster)
        {
            // The reply carries the active flag, which is the inverse of bypass: "true" means the
            // effect is attached.
            RespBypassFilter = new List<string>() { Name};
            RespBypassFilter.Add("RespBypassFilter");
            // Only an empty list reaches this branch; a list of exactly one or two entries is
            // treated as a toggle.
            if (param.Count <= 0)
            {
                String MessageTxt = ("Befehl hat das falsche Format");
                MessageTxt = Slash.QSlash(MessageTxt);
                OnEvent("Nack/" + MessageTxt);
                return false;
            }
            // With just name and command the state flips: inactive recreates the effect, active
            // removes it.
            if (param.Count <= 2) // toogle
            {
                if (!_IsActive)
                {
                    // create 

                    if (_fxEQ == 0)
                    {
                        // A new handle is created only when none exists, so repeated calls do not
                        // stack a second effect.
                        _fxEQ = Bass.BASS_ChannelSetFX(_output, BASSFXType.BASS_FX_BFX_BQF, 0);
                    }
                    // Pushing the cached bp restores the settings that were in force before
                    // bypass.
                    Bass.BASS_FXSetParameters(_fxEQ, bp);
                    _IsActive = true;
                    RespBypassFilter.Add(XmlConvert.ToString(_IsActive));
                    OnGUIEvent(RespBypassFilter);

                    return true;
                }
                
                // The live values are saved into bp before removal, so they survive until the
                // effect is recreated.
                Bass.BASS_FXGetParameters(_fxEQ, bp);
                // Remove FX; Handle nach setzen des FX wieder muss wieder mit GetFX abgefragt werden;
                Bass.BASS_ChannelRemoveFX(_output, _fxEQ);
                // Zero marks "no effect", which the create branches test and the FX calls then act
                // on.
                _fxEQ = 0;

                _IsActive = false;
                RespBypassFilter.Add(XmlConvert.ToString(_IsActive));
                OnGUIEvent(RespBypassFilter);

                return true;
            }
            // Explicit form: param[2] is the bypass value, so true removes the effect and false
            // attaches it; text other than true/false/1/0 throws.
            if (XmlConvert.ToBoolean(param[2])) // remove FX
            {
                // Bypassing when already bypassed calls these with handle 0; _IsActive simply
                // stays false.
                Bass.BASS_FXGetParameters(_fxEQ, bp);
                // Remove FX; Handle nach setzen des FX wieder muss wieder mit GetFX abgefragt werden;
                Bass.BASS_ChannelRemoveFX(_output, _fxEQ);
                _fxEQ = 0;
                _IsActive = false;
                RespBypassFilter.Add(XmlConvert.ToString(_IsActive));
                OnGUIEvent(RespBypassFilter);

                return true;
            }
            else // create FX
            {
                // Clearing bypass when already active reuses the existing handle and only rewrites
                // its parameters.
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

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool GetFilter(List<string> param, bool bFromMaster)
        {
            // The reply lists centre, gain and bandwidth, each formatted with four decimals in
            // invariant culture, for example "GetBandPass/2000.0000/0.0000/1.0000".
            Bass.BASS_FXGetParameters(_fxEQ, bp);
            OnEvent("GetBandPass/" + bp.fCenter.ToString("0.0000", CultureInfo.InvariantCulture) + "/" + bp.fGain.ToString("0.0000", CultureInfo.InvariantCulture) + "/" + bp.fBandwidth.ToString("0.0000", CultureInfo.InvariantCulture));
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool GetCutOff(List<string> param, bool bFromMaster)
        {
            // return the current CutOff
            Bass.BASS_FXGetParameters(_fxEQ, bp);
            // Reply example with the default centre: "GetCenter/2000.0000".
            OnEvent("GetCenter/" + bp.fCenter.ToString("0.0000", CultureInfo.InvariantCulture));
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool GetGain(List<string> param, bool bFromMaster)
        {
            // return the current Gain
            Bass.BASS_FXGetParameters(_fxEQ, bp);
            // Gain is never changed by this unit's setters, so it reports the starting 0 unless
            // the effect itself changed it.
            OnEvent("GetGain/" + bp.fGain.ToString("0.0000", CultureInfo.InvariantCulture));
            return true;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool GetBandwith(List<string> param, bool bFromMaster)
        {
            // return the current Quality
            Bass.BASS_FXGetParameters(_fxEQ, bp);
            // Four decimals in invariant culture, for example "GetBandwith/1.0000".
            OnEvent("GetBandwith/" + bp.fBandwidth.ToString("0.0000", CultureInfo.InvariantCulture));
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool GetBypass(List<string> param, bool bFromMaster)
        {
            // Reports bypass rather than active; bool.ToString gives "True"/"False", so the reply
            // is "GetBypass/TRUE" when bypassed.
            OnEvent("GetBypass/" + (!_isActive).ToString().ToUpper());
            return true;
        }

        # region GUI
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool GetConfig(List<string> param, bool bFromMaster)
        {
            

            // Bypass
            RespBypassFilter = new List<string>() { Name};
            // The GUI first receives the active flag in the same form that SetBypass replies with.
            RespBypassFilter.Add("RespBypassFilter");
            RespBypassFilter.Add(XmlConvert.ToString(_IsActive));
            OnGUIEvent(RespBypassFilter);

            // bp is filled from the FX; while bypassed the read fails and bp keeps the cached
            // settings.
            Bass.BASS_FXGetParameters(_fxEQ, bp);
            RespSetFilter = new List<string>() { Name};
            // Only the centre is sent in this reply; unlike SetFilter, it carries no bandwidth.
            RespSetFilter.Add("RespSetFilter");            
            RespSetFilter.Add(XmlConvert.ToString(bp.fCenter));
          
            OnGUIEvent(RespSetFilter);
            // Returns false in every case, while the other handlers return true on success.
            return false;
        }        
        # endregion    
    }
}
