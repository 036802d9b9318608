/*
 * Wraps a delay effect as a pluggable audio unit. The constructor builds two mono, float,
 * decode-only BASS mixer streams and feeds the input mixer into the output mixer. A DSP_IIRDelay
 * is attached to the output, so all audio leaving the unit passes the delay. Remote commands
 * registered by name route string parameter lists to the Set/Get handlers. These convert between
 * user units (milliseconds, percent) and the DSP's seconds and 0–1 fractions, and answer through
 * OnEvent or OnGUIEvent. Save writes the settings as XML attributes in user units, and Load
 * replays them through the same setters, so both share the same validation.
 */
using ML_Connection.Net;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using iSObjects.Net;
using dorvoVel.ASEventArgs;
using Un4seen.Bass;
using Un4seen.Bass.Misc;
using Un4seen.Bass.AddOn.Mix;
using System.Xml;
using System.Globalization;
namespace dorvoVel.Core
{
    class TimeDelay : AudioUnitBase
    {
        #region Variablen

        /// <summary>
        /// BASS handle of the mixer that serves as the input pin; it is added as a source channel
        /// of _output, so audio written here reaches the delay.
        /// </summary>
        int _input;
        /// <summary>
        /// BASS handle of the mixer the delay DSP is attached to, exposed as the output pin;
        /// DestroyUnit frees it and sets it back to 0.
        /// </summary>
        int _output;
        int _samplerate;

        /// <summary>
        /// Delay effect on _output. It holds the live delay time in seconds and the wet/dry and
        /// feedback values as 0–1 fractions, which Save, the getters and GetConfig read back.
        /// </summary>
        DSP_IIRDelay DID;
        /// <summary>
        /// True while the delay is audible, i.e. the inverse of the DSP bypass flag; every call to
        /// DID.SetBypass is followed by a matching update of this property.
        /// </summary>
        bool isActive
        {
            get
            {
                return _Active;
            }
            set
            {
                _Active = value;
            }
        }

        bool _Active;



        /// <summary>
        /// GUI response lists, rebuilt fresh before each send with the layout { Name, response
        /// name, value }.
        /// </summary>
        List<String> RespDelayTime;
        List<String> RespDelayBypass;
        List<String> RespWetDryMix;
        List<String> RespFeedback;
        #endregion


        #region TimeDelay

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="name"></param>
        /// <param name="samplerate"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]

        internal TimeDelay(String name, int samplerate)
            : base(name)
        {
            #region Init
            _samplerate = 48000;
            _samplerate = samplerate;
            //Anzahl der Eingänge
            CountOfInputs = CountOfOutputs = 1;

            //Typ des Objektes
            Type = "TimeDelay";

            // Output mixer: mono, 32-bit float and decode-only. It is registered before the input
            // pin, which places it at Streams index 0 and the input at index 1, as DestroyUnit's
            // index range expects.
            this._output = BassMix.BASS_Mixer_StreamCreate(_samplerate, 1, BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_SAMPLE_FLOAT);

            //Ausgang mit Endpunkt verknüpfen (obligatorisch)
            Streams.Add(new PinHandle(Name, 1, PinTyp.Out, _output));

            // Stream erstellen
            _input = BassMix.BASS_Mixer_StreamCreate(_samplerate, 1, BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_SAMPLE_FLOAT);

            // Attach the delay to the output mixer with priority 0 and a 5-second maximum delay,
            // which is why SetDelayTime rejects anything above 5000 ms.
            DID = new DSP_IIRDelay(this._output, 0, 5.0f);
            // The unit starts bypassed, and isActive is set false to match.
            DID.SetBypass(true);
            isActive = false;

            // Defaults are fully wet (1.0) with no feedback (0.0), so lifting the bypass yields a
            // single delayed copy.
            DID.WetDry = 1.0;

            DID.Feedback = 0.0;



            // Route the input mixer into the output mixer so that incoming audio reaches the DSP.
            BassMix.BASS_Mixer_StreamAddChannel(this._output, this._input, BASSFlag.BASS_DEFAULT);

            //Eingang zum BASS-Objekt hinzufügen
            Streams.Add(new PinHandle(Name, 1, PinTyp.In, _input));

            #endregion

            #region Remote Commands

            // Command parameter lists arrive as { unit name, command, value }, and each handler
            // parses the value at index 2.
            Commands.Add(new ASCommand(null, "SetDelayTime", "/[INTEGER]", ResManager.GetCmdHelp("TimeDelay_SetDelayTime"), true, SetDelayTime));
            Commands.Add(new ASCommand(null, "SetWetDryMix", "/[INTEGER]", ResManager.GetCmdHelp("TimeDelay_SetWetDryMix"), true, SetWetDryMix));
            Commands.Add(new ASCommand(null, "SetFeedback", "/[INTEGER]", ResManager.GetCmdHelp("TimeDelay_SetFeedback"), true, SetFeedback));
            // SetDelayBypass is registered twice: with a BOOL argument the handler sets the
            // bypass, and without one the same handler toggles it.
            Commands.Add(new ASCommand(null, "SetDelayBypass", "/[BOOL]", ResManager.GetCmdHelp("Gen_SetBypass"), true, SetDelayBypass));
            Commands.Add(new ASCommand(null, "SetDelayBypass", "", ResManager.GetCmdHelp("Gen_SetBypassTog"), true, SetDelayBypass));
            Commands.Add(new ASCommand(null, "GetDelayTime", "", ResManager.GetCmdHelp("TimeDelay_GetDelayTime"), true, GetDelayTime));
            Commands.Add(new ASCommand(null, "GetWetDryMix", "", ResManager.GetCmdHelp("TimeDelay_GetWetDryMix"), true, GetWetDryMix));
            Commands.Add(new ASCommand(null, "GetFeedback", "", ResManager.GetCmdHelp("TimeDelay_GetFeedback"), true, GetFeedback));
            Commands.Add(new ASCommand(null, "GetDelayBypass", "", ResManager.GetCmdHelp("Gen_GetBypass"), true, GetDelayBypass));
            Commands.Add(new ASCommand(null, "GetConfig", "", "Kommando für die Gui", false, GetConfig));
            Commands.Add(new ASCommand(null, "Destroy", "", "Zerstört den EQ", false, TimeDelay_Destroy));

            #endregion

            #region Remote Events

            // Events raised by the getters through OnEvent; Nack carries the error text the
            // setters send when a value is out of range or setting fails.
            Events.Add(new ASEvent(null, "GetDelayTime", "/[INTEGER]", ResManager.GetEvtHelp("TimeDelay_GetDelayTimeResp")));
            Events.Add(new ASEvent(null, "GetWetDryMix", "/[INTEGER]", ResManager.GetEvtHelp("TimeDelay_GetWetDryMixResp")));
            Events.Add(new ASEvent(null, "GetFeedback", "/[INTEGER]", ResManager.GetEvtHelp("TimeDelay_GetFeedbackResp")));
            Events.Add(new ASEvent(null, "GetDelayBypass", "/[BOOL]", ResManager.GetEvtHelp("Gen_BypassResp")));
            Events.Add(new ASEvent(null, "Nack", "/[STRING]", ResManager.GetEvtHelp("Gen_NAckResp")));

            #endregion
        }


        #endregion

        #region Save/Load


        [MethodImpl(MethodImplOptions.NoInlining)]

        internal override void Save(XmlElement Config)
        {
            base.Save(Config);
            // Values are written in user units: a 0.25 s delay is stored as DelayTime 250 and
            // WetDry 0.5 as WetDryMix 50, while Bypass holds the inverse of isActive. Load hands
            // these strings straight back to the setters, so both sides must use the same units.
            XmlAttribute xmLA;
            Config.Attributes.Append(xmLA = Config.OwnerDocument.CreateAttribute("Bypass"));
            xmLA.Value = XmlConvert.ToString(!isActive);
            Config.Attributes.Append(xmLA = Config.OwnerDocument.CreateAttribute("DelayTime"));
            xmLA.Value = XmlConvert.ToString(DID.DelaySeconds * 1000);
            Config.Attributes.Append(xmLA = Config.OwnerDocument.CreateAttribute("WetDryMix"));
            xmLA.Value = XmlConvert.ToString(DID.WetDry * 100);
            Config.Attributes.Append(xmLA = Config.OwnerDocument.CreateAttribute("Feedback"));
            xmLA.Value = XmlConvert.ToString(DID.Feedback * 100);
        }



        [MethodImpl(MethodImplOptions.NoInlining)]

        internal override bool Load(XmlElement Config, List<String> LoadProtocol)
        {
            base.Load(Config, LoadProtocol);


            // Replays each saved attribute through its command handler with bFromMaster false, so
            // the range checks still apply but no GUI responses are sent. Bypass is applied first,
            // and the first setter that returns false ends the load, leaving the remaining
            // settings at their current values.
            List<String> param = new List<String>() { Name, "SetDelayBypass" };
            param.Add((Config.Attributes["Bypass"].Value));
            if (!SetDelayBypass(param, false))
            {
                return false;
            }
            List<String> param1 = new List<String>() { Name, "SetDelayTime" };
            param1.Add((Config.Attributes["DelayTime"].Value));
            if (!SetDelayTime(param1, false))
            {
                return false;
            }
            List<String> param2 = new List<String>() { Name, "SetWetDryMix" };
            param2.Add((Config.Attributes["WetDryMix"].Value));
            if (!SetWetDryMix(param2, false))
            {
                return false;
            }
            List<String> param3 = new List<String>() { Name, "SetFeedback" };
            param3.Add((Config.Attributes["Feedback"].Value));
            if (!SetFeedback(param3, false))
            {
                return false;
            }
            return true;
        }
        #endregion


        /// <summary>
        /// Handler for the remote Destroy command; it hands teardown to Dispose and returns true in
        /// every case.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]

        private bool TimeDelay_Destroy(List<String> strlst, bool bFromMaster)
        {
            this.Dispose();
            return true;
        }

        /// <summary>
        /// Zerlegt das Objekt wieder. Es stehen keine Ressourcen mehr zur Verfügung. 
        /// </summary>
        /// <returns>Wahrheitswert</returns>
        /// 
        [MethodImpl(MethodImplOptions.NoInlining)]

        override protected bool DestroyUnit()
        {
            // Input pins follow the output pins in Streams, so the indices run from CountOfOutputs
            // to CountOfOutputs + CountOfInputs; with one pin of each, that is only index 1, the
            // input mixer.
            for (int i = CountOfOutputs; i < CountOfOutputs + CountOfInputs; i++)
            {
                if (this.Streams[i] != null)
                {
                    // Den Kanal von Quelle removen
                    BassMix.BASS_Mixer_ChannelRemove(this.Streams[i].StreamID);
                    //den Kanal freigeben
                    Bass.BASS_StreamFree(this.Streams[i].StreamID);

                    this.Streams[i].Dispose();
                }
                //Den Mixer-Kanal freigeben
                Bass.BASS_StreamFree(this._output);

                this._output = 0;
            }

            // Empties the pin list, including the output pin at index 0, whose stream was released
            // through _output.
            this.Streams.Clear();

            return true;
        }



        [MethodImpl(MethodImplOptions.NoInlining)]

        protected override bool Stop()
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]

        protected override void ClearParameter()
        {
            // Resets the delay DSP; the setters call the same Reset whenever they change a
            // parameter.
            DID.Reset();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]

        protected override void StartUpdate()
        {
        }


        [MethodImpl(MethodImplOptions.NoInlining)]

        protected override void StopUpdate()
        {
        }

        #region Commands

        [MethodImpl(MethodImplOptions.NoInlining)]

        private bool SetDelayTime(List<String> param, bool bFromMaster)
        {
            // The value must sit at index 2; a list holding only name and command is rejected
            // without a Nack.
            if (param.Count <= 2)
            {
                return false;
            }

            // XmlConvert parses in invariant format, so "250" or "250.5" is accepted but a comma
            // as decimal separator is not.
            float Get = XmlConvert.ToSingle(param[2]);
            try
            {
                // The range is 0–5000 milliseconds, matching the DSP's 5-second maximum; an
                // out-of-range value sends a Nack and leaves the current delay unchanged.
                if ((Get < 0) || (Get > 5000))
                {
                    String emsg = "DelayTime" + ", " + "Zulässiger Wertebereich 0 - 5000";
                    emsg = Slash.QSlash(emsg);
                    OnEvent("Nack/" + emsg);
                    return false;
                }

                // Reset the DSP, then set the new delay converted to seconds, e.g. 250 → 0.25 s.
                DID.Reset();
                DID.DelaySeconds = Get / 1000;

                if (bFromMaster)
                {
                    RespDelayTime = new List<String>() { Name, "RespDelayTime" };
                    // The reply echoes milliseconds with four decimals in invariant culture, e.g.
                    // "250.0000".
                    RespDelayTime.Add((DID.DelaySeconds * 1000).ToString("0.0000", System.Globalization.CultureInfo.InvariantCulture));
                    OnGUIEvent(RespDelayTime);
                    return true;
                }
                return true;
            }
            catch
            {
                String emsg = "Setzen des Delays fehlgeschlagen";
                emsg = Slash.QSlash(emsg);
                OnEvent("Nack/" + emsg);
                return false;
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]

        private bool SetWetDryMix(List<String> param, bool bFromMaster)
        {
            if (param.Count <= 2)
            {
                return false;
            }

            float Get = XmlConvert.ToSingle(param[2]);
            try
            {
                // Accepts 0–100 percent, which maps to WetDry 0–1; for example, 50 becomes 0.5.
                if ((Get < 0) || (Get > 100))
                {
                    String emsg = "WetDryMix" + ", " + "Zulässiger Wertebereich 0 - 100";
                    emsg = Slash.QSlash(emsg);
                    OnEvent("Nack/" + emsg);
                    return false;
                }

                DID.WetDry = Get / 100;
                DID.Reset();


                if (bFromMaster)
                {
                    RespWetDryMix = new List<String>() { Name, "RespWetDryMix" };
                    // This reply carries the 0–1 fraction with one decimal, e.g. 50 → "0.5",
                    // whereas GetConfig sends percent.
                    RespWetDryMix.Add(DID.WetDry.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture));
                    OnGUIEvent(RespWetDryMix);
                }
                return true;
            }
            catch
            {
                String emsg = "Setzen des WetDryMix fehlgeschlagen";
                emsg = Slash.QSlash(emsg);
                OnEvent("Nack/" + emsg);
                return false;
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]

        private bool SetFeedback(List<String> param, bool bFromMaster)
        {
            if (param.Count <= 2)
            {
                return false;
            }

            float Get = XmlConvert.ToSingle(param[2]);
            try
            {
                if ((Get < 0) || (Get > 100))
                {
                    String emsg = "Feedback" + ", " + "Zulässiger Wertebereich 0 - 100";
                    emsg = Slash.QSlash(emsg);
                    OnEvent("Nack/" + emsg);
                    return false;
                }

                // Percent is mapped to a 0–1 fraction, e.g. 30 → Feedback 0.3, which the reply
                // echoes as "0.3000".
                DID.Feedback = Get / 100;
                DID.Reset();

                if (bFromMaster)
                {
                    RespFeedback = new List<String>() { Name, "RespFeedback" };
                    RespFeedback.Add(DID.Feedback.ToString("0.0000", System.Globalization.CultureInfo.InvariantCulture));
                    OnGUIEvent(RespFeedback);
                }
                return true;
            }
            catch
            {
                String emsg = "Setzen des Feedback fehlgeschlagen";
                emsg = Slash.QSlash(emsg);
                OnEvent("Nack/" + emsg);
                return false;
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]

        private bool SetDelayBypass(List<String> param, bool bFromMaster)
        {
            // A fresh list on each call keeps repeated toggles from piling values into the reply.
            RespDelayBypass = new List<String>() { Name, "RespDelayBypass" };

            // Only an empty list fails here; a list with just name and command falls through to
            // the toggle branch.
            if (param.Count <= 0)
            {
                return false;
            }

            // Wenn BYPASS nicht mitgegeben wird, Bypass schalten
            if (param.Count <= 2)
            {
                // Toggle branch: an inactive delay is enabled and its DSP state reset, and the
                // reply sends isActive in upper case, so "TRUE" means the delay now runs.
                if (!isActive)
                {
                    DID.SetBypass(false);
                    DID.Reset();
                    isActive = true;

                    if (bFromMaster)
                    {
                        RespDelayBypass.Add(XmlConvert.ToString(isActive).ToUpper());
                        OnGUIEvent(RespDelayBypass);
                    }
                    return true;
                }
                // The delay is already active, so bypass it; the reply then reads "FALSE".
                DID.SetBypass(true);
                isActive = false;

                if (bFromMaster)
                {
                    RespDelayBypass.Add(XmlConvert.ToString(isActive).ToUpper());
                    OnGUIEvent(RespDelayBypass);
                }
                return true;
            }

            // wenn BYPASS mitgegeben wird, vorhandenem Bypass-Wert setzen
            DID.SetBypass(XmlConvert.ToBoolean(param[2]));
            // An explicit value is the bypass flag itself, so "true" or "1" bypasses the delay and
            // sets isActive false. This path replies with lowercase XmlConvert text such as
            // "false", unlike the uppercased replies of the toggle branch.
            isActive = !XmlConvert.ToBoolean(param[2]);

            if (bFromMaster)
            {
                RespDelayBypass.Add(XmlConvert.ToString(isActive));
                OnGUIEvent(RespDelayBypass);
            }
            return true;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]

        private bool GetDelayTime(List<String> param, bool bFromMaster)
        {
            // Convert.ToInt16 rounds the millisecond value to a whole number, e.g. 0.25 s → 250;
            // the 5000 ms maximum fits within Int16.
            int GainValue = Convert.ToInt16(DID.DelaySeconds * 1000);
            OnEvent("GetDelayTime/" + GainValue.ToString());
            return true;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]

        private bool GetWetDryMix(List<String> param, bool bFromMaster)
        {
            // Fraction to whole percent, e.g. WetDry 0.5 → 50.
            int GainValue = Convert.ToInt16(DID.WetDry * 100);
            OnEvent("GetWetDryMix/" + GainValue.ToString());
            return true;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]

        private bool GetFeedback(List<String> param, bool bFromMaster)
        {
            // Fraction to whole percent, e.g. Feedback 0.3 → 30.
            int GainValue = Convert.ToInt16(DID.Feedback * 100);
            OnEvent("GetFeedback/" + GainValue.ToString());
            return true;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]

        private bool GetDelayBypass(List<String> param, bool bFromMaster)
        {
            // Reports the bypass state, the inverse of isActive, so TRUE means the delay is
            // bypassed.
            OnEvent("GetDelayBypass/" + (isActive ? "FALSE" : "TRUE"));

            return true;

        }


        [MethodImpl(MethodImplOptions.NoInlining)]

        private bool GetConfig(List<String> strlst, bool bFromMaster)
        {
            // Sends the full state to the GUI in Save's units, one response per setting, in this
            // order: bypass flag, delay in milliseconds, wet/dry percent and feedback percent.
            RespDelayBypass = new List<String>() { Name, "RespDelayBypass" };
            RespDelayBypass.Add(XmlConvert.ToString(!isActive));
            OnGUIEvent(RespDelayBypass);

            RespDelayTime = new List<String>() { Name, "RespDelayTime" };
            RespDelayTime.Add(XmlConvert.ToString((float)DID.DelaySeconds * 1000));
            OnGUIEvent(RespDelayTime);

            RespWetDryMix = new List<String>() { Name, "RespWetDryMix" };
            RespWetDryMix.Add(XmlConvert.ToString((float)DID.WetDry * 100));
            OnGUIEvent(RespWetDryMix);

            RespFeedback = new List<String>() { Name, "RespFeedback" };
            RespFeedback.Add(XmlConvert.ToString((float)DID.Feedback * 100));
            OnGUIEvent(RespFeedback);

            return false;
        }
    }
    #endregion

}
