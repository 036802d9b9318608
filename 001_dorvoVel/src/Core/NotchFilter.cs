/*
 * Runs a mono notch filter as an audio unit on BASS. An input mixer stream feeds an output mixer
 * stream, and a BASS_FX biquad notch effect sits on the output. Command handlers set and query the
 * center frequency, the Q and the bypass state, and report back through OnEvent and OnGUIEvent.
 * The struct bp holds the filter settings across calls, and _fxEQ is 0 whenever the effect is
 * detached for bypass. Load replays the saved XML attributes through the same setters that remote
 * commands use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ML_Connection.Net;
using System.Xml;
using dorvoVel.ASEventArgs;
using iSObjects.Net;
using Un4seen.Bass;
using Un4seen.BassWasapi;
using Un4seen.BassAsio;
using System.Runtime.InteropServices;
using Un4seen.Bass.AddOn.Fx;
using Un4seen.Bass.AddOn.Mix;

namespace dorvoVel.Core
{
    /// <summary>
    /// One unit with one input pin and one output pin. Streams[0] is the output pin and Streams[1]
    /// is the input pin, in the order the constructor adds them.
    /// </summary>
    class NotchFilter : AudioUnitBase
    {
        /// <summary>
        /// Handle of the decoding mixer stream exposed as the input pin. It is plugged into _output
        /// as a source.
        /// </summary>
        int _input;
        int _output;
        int _samplerate;

        /// <summary>
        /// Handle of the BQF effect on _output. SetBypass sets it to 0 when it removes the effect,
        /// and checks for 0 before attaching a new one.
        /// </summary>
        int _fxEQ;

        /// <summary>
        /// Shared parameter buffer. Most handlers refresh it from the effect before changing or
        /// reporting it, and it keeps the settings while the effect is detached, so reactivating
        /// restores them.
        /// </summary>
        BASS_BFX_BQF bp;
        /// <summary>
        /// True means the filter is in the signal path. Save and GetBypass report the inverse of
        /// this value as the bypass flag.
        /// </summary>
        bool _isActive;

        /// <summary>
        /// Response lists are rebuilt on each send as [Name, response name, value].
        /// </summary>
        List<string> RespSetFilter;
        List<string> RespBypassFilter;

        internal NotchFilter(string name, int samplerate, int numChans) : base(name)                
        {
            _samplerate = 48000;
            this._isActive = true;
            // The constructor argument replaces the value assigned two lines above.
            this._samplerate = samplerate;
            this.CountOfInputs = 1;
            this.CountOfOutputs = 1;
            this.Type = "NotchFilter";
            bp = new BASS_BFX_BQF();
            // In BASS_FX, -1 means the filter applies to all channels.
            bp.lChannel = unchecked((BASSFXChan)(-1));
            bp.lFilter = BASSBFXBQF.BASS_BFX_BQF_NOTCH; // type of filter
            bp.fCenter = 2000f;
            bp.fQ = 1f;

            // Creates a mono float mixer with decode flags, so it only produces data when a
            // downstream consumer pulls it. BASS_MIXER_RESUME lets it continue after it has
            // stalled for lack of source data.
            this._output = BassMix.BASS_Mixer_StreamCreate(this._samplerate, 1, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_MIXER_RESUME | BASSFlag.BASS_STREAM_DECODE);
            this.Streams.Add(new PinHandle(this.Name, 1, PinTyp.Out, this._output));

            // Calling into BASS_FX makes the add-on load, so its effect types are available before
            // the next line.
            BassFx.BASS_FX_GetVersion();
            this._fxEQ = Bass.BASS_ChannelSetFX(_output, BASSFXType.BASS_FX_BFX_BQF, 0);
            Bass.BASS_FXSetParameters(_fxEQ, bp);

            // The lock keeps the output mixer from processing while the input stream is created
            // and attached.
            Bass.BASS_ChannelLock(this._output, true);
            this._input = BassMix.BASS_Mixer_StreamCreate(this._samplerate, 1, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_MIXER_RESUME | BASSFlag.BASS_STREAM_DECODE);
            BassMix.BASS_Mixer_StreamAddChannel(this._output, this._input, (BASSFlag)0);
            this.Streams.Add(new PinHandle(this.Name, 1, PinTyp.In, this._input));
            Bass.BASS_ChannelLock(this._output, false);




            // Each entry holds the command name, the argument pattern, a description, a flag and
            // the handler. SetBypass is registered twice: once with a bool argument and once
            // without one, which toggles.
            this.Commands.Add(new ASCommand(null, "Destroy", "", "Zerstört den Filter", false, new MLCommandHandler(this.NotchFilter_Destroy)));
            this.Commands.Add(new ASCommand(null, "SetCutOff", "/[FLOAT]", "Setzt Bandpass Center, Frequenz-Wert von 1Hz bis 20000Hz", true, new MLCommandHandler(this.SetCutOff)));
            this.Commands.Add(new ASCommand(null, "SetQuality", "/[FLOAT]", "Setzt Bandpass Güte, Güte von 0.1 bis n", true, new MLCommandHandler(this.SetQuality)));
            this.Commands.Add(new ASCommand(null, "SetBypass", "/[BOOL]", "Setzt Bandpass bypass", true, new MLCommandHandler(this.SetBypass)));
            this.Commands.Add(new ASCommand(null, "SetBypass", "", "Toggelt Bandpass bypass", true, new MLCommandHandler(this.SetBypass)));

            this.Commands.Add(new ASCommand(null, "GetCutOff", "", "Abfrage Center des Bandpass ", true, new MLCommandHandler(this.GetCutOff)));
            this.Commands.Add(new ASCommand(null, "GetQuality", "", "Abfrage Quality des Bandpass ", true, new MLCommandHandler(this.GetQuality)));
            this.Commands.Add(new ASCommand(null, "GetBypass", "", "Abfrage des Bypass ", true, new MLCommandHandler(this.GetBypass)));
            this.Commands.Add(new ASCommand(null, "GetConfig", "", "Kommando für die Gui", false, new MLCommandHandler(this.GetConfig)));

            this.Events.Add(new ASEvent(null, "GetNotchFilter", "/[FLOAT]/[FLOAT]", "/CutOff/Gain"));
            this.Events.Add(new ASEvent(null, "GetGain", "/[FLOAT]", "/Gain"));
            this.Events.Add(new ASEvent(null, "GetCutOff", "/[FLOAT]", "/Center"));
            this.Events.Add(new ASEvent(null, "GetQuality", "/[FLOAT]", "/Quality"));
            this.Events.Add(new ASEvent(null, "GetNotchFilter", "/[BOOL]", "/Center/Gain/Quality"));


        }

        /// <summary>
        /// Writes the base attributes plus the bypass flag (the inverse of _IsActive), the center
        /// frequency and the Q from bp. XmlConvert gives culture-invariant text.
        /// </summary>
        internal override void Save(XmlElement Config)                             // Filter speichern
        {
            base.Save(Config);
            XmlAttribute attrib;
            Config.Attributes.Append(attrib = Config.OwnerDocument.CreateAttribute("Bypass"));
            attrib.Value = XmlConvert.ToString(!this._IsActive);
            Config.Attributes.Append(attrib = Config.OwnerDocument.CreateAttribute("CutOff"));
            attrib.Value = XmlConvert.ToString(this.bp.fCenter);
            Config.Attributes.Append(attrib = Config.OwnerDocument.CreateAttribute("Quality"));
            attrib.Value = XmlConvert.ToString(this.bp.fQ);

        }

        /// <summary>
        /// Each value is wrapped as [Name, command, value] so the setters find it at param[2], as
        /// they would in a remote command. A missing attribute throws NullReferenceException. The
        /// method returns true whatever the setters return.
        /// </summary>
        internal override bool Load(XmlElement Config, List<string> LoadProtocol)     // mit return true wird dem MixerController mitgeteilt der letzte Befehl in der Zeile ist abgearbeitet worden (MixerController)
        {
            bool blResult = base.Load(Config, LoadProtocol);

            List<string> paramCutOff = new List<string> { Name, "SetCutOff" };  // List steht für Mehrwertigkeit(mehere Werte rein möglich); parameter von Commands
            paramCutOff.Add(Config.Attributes["CutOff"].Value);
            SetCutOff(paramCutOff, false);

            List<string> paramQ = new List<string>() { Name, "SetQuality" };
            paramQ.Add(Config.Attributes["Quality"].Value);
            SetQuality(paramQ, false);

            List<string> paramBypass = new List<string> { Name, "SetBypass" };
            // XmlConvert.ToBoolean accepts only lowercase "true" and "false", so "True" becomes
            // "true". Because three items are passed, SetBypass takes its explicit branch: "true"
            // removes the effect.
            paramBypass.Add(Config.Attributes["Bypass"].Value.ToLower());
            SetBypass(paramBypass, false);
            return true;
        }

        bool _IsActive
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
        /// Handler for the Destroy command. It always reports success after Dispose returns.
        /// </summary>
        bool NotchFilter_Destroy(List<string> param, bool bFromMaster)
        {
            Dispose();
            return true;
        }

        /// <summary>
        /// With one output and one input, the loop runs only for i = 1, the input pin. It detaches
        /// that stream from the mixer, frees it and disposes the pin. The output stream is freed
        /// after the list is cleared, and its handle is set to 0.
        /// </summary>
        protected override bool DestroyUnit()
        {
            for (int i = this.CountOfOutputs; i < this.CountOfOutputs + this.CountOfInputs; i++)
            {
                if (this.Streams[i] != null)
                {
                    BassMix.BASS_Mixer_ChannelRemove(this.Streams[i].StreamID);
                    Bass.BASS_StreamFree(this.Streams[i].StreamID);
                    this.Streams[i].Dispose();
                }
            }

            this.Streams.Clear();
            Bass.BASS_StreamFree(this._output);
            this._output = 0;

            return true;

        }

        /// <summary>
        /// Stop always reports success. The overrides below it do nothing.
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
        /// Parses param[2] with XmlConvert, which throws on badly formatted text. Values from 0 to
        /// 20000 inclusive are accepted. Any other value sends a Nack with a QSlash-escaped message
        /// and leaves bp unchanged. Example: "1000" sets fCenter to 1000 and sends [Name,
        /// "RespSetCutOff", "1000"] to the GUI.
        /// </summary>
        bool SetCutOff(List<string> param, bool bFromMaster)
        {

            float _cut = XmlConvert.ToSingle(param[2]);

            if ((_cut < 0.000f) || (_cut > 20000.00f))
            {
                string sError = "Unzulässiger Wert für die Center Frequenz, Wertebereich 1.0 bis 20000.0";
                sError = Slash.QSlash(sError);
                this.OnEvent("Nack/" + sError);
                return false;
            }         

            // Reading the parameters first means only fCenter changes. The new value stays in bp
            // even while bypassed, and SetBypass writes bp when it attaches the effect again.
            Bass.BASS_FXGetParameters(_fxEQ, bp);
            bp.fCenter = _cut;          // cutoff Frequenz eingelesen
            Bass.BASS_FXSetParameters(_fxEQ, bp);


            this.RespSetFilter = new List<string> { Name, "RespSetCutOff" };
            this.RespSetFilter.Add(XmlConvert.ToString(_cut));
            this.OnGUIEvent(this.RespSetFilter); // gibt ans client, Respekt von setCutoff *.Event
            return true;
        }

        /// <summary>
        /// Same flow as SetCutOff for fQ. The accepted range is 0 to 1 inclusive, so "0.5" is
        /// applied and "2" is answered with a Nack.
        /// </summary>
        bool SetQuality(List<string> param, bool bFromMaster)
        {

            float _quality = XmlConvert.ToSingle(param[2]);

            if ((_quality < 0.000f) || (_quality > 1.000f))
            {
                string sError = "Unzulässiger Wert für die Güte, Wertebereich 0.1 bis +1.0";
                sError = Slash.QSlash(sError);
                this.OnEvent("Nack/" + sError);
                return false;
            }

            Bass.BASS_FXGetParameters(_fxEQ, bp);
            bp.fQ = _quality;          // Quality eingelesen   
            Bass.BASS_FXSetParameters(_fxEQ, bp);

            this.RespSetFilter = new List<string> { Name, "RespSetQuality" };
            this.RespSetFilter.Add(XmlConvert.ToString(_quality));
            this.OnGUIEvent(this.RespSetFilter); // gibt ans client, Respekt von setCutoff *.Event
            return true;
        }

        /// <summary>
        /// With only a name and a command (two items), the state toggles. With a third item, that
        /// item is parsed as a bool: true bypasses the filter and false activates it. The response
        /// always carries _IsActive, not the bypass flag. An empty list gets a Nack.
        /// </summary>
        bool SetBypass(List<string> param, bool bFromMaster)       
        {
            this.RespBypassFilter = new List<string> { Name, "RespBypassFilter" };

            if (param.Count <= 0)
            {
                string sError = "Befehl hat das falsche Format";
                sError = Slash.QSlash(sError);
                this.OnEvent("Nack/" + sError);
                return false;
            }

            if (param.Count <= 2)
            {

                if (_isActive == false)
                {

                    // The effect is attached only if there is none yet, so activating twice does
                    // not stack a second filter on _output.
                    if (_fxEQ == 0)  
                    {
                        this._fxEQ = Bass.BASS_ChannelSetFX(this._output, BASSFXType.BASS_FX_BFX_BQF, 0);
                    }
                    Bass.BASS_FXSetParameters(_fxEQ, bp);

                    _isActive = true;
                    RespBypassFilter.Add(XmlConvert.ToString(_IsActive));
                    this.OnGUIEvent(this.RespBypassFilter); // gibt ans client, Respekt von setBypass *.Event
                    return true;
                }

                else
                {
                    // The settings are read into bp before the effect is removed, so the latest
                    // values survive the bypass.
                    Bass.BASS_FXGetParameters(_fxEQ, bp);
                    Bass.BASS_ChannelRemoveFX(this._output, this._fxEQ);
                    this._fxEQ = 0;

                    _isActive = false;
                    RespBypassFilter.Add(XmlConvert.ToString(_IsActive));
                    this.OnGUIEvent(this.RespBypassFilter); // gibt ans client, Respekt von setBypass *.Event
                    return true;
                }


            }


            else if (XmlConvert.ToBoolean(param[2]) == true)
            {
                // Same removal as the toggle's bypass path. _fxEQ is reset to 0 so a later
                // activation attaches a new effect.
                Bass.BASS_FXGetParameters(_fxEQ, bp);
                Bass.BASS_ChannelRemoveFX(this._output, this._fxEQ);
                this._fxEQ = 0;

                _isActive = false;
                RespBypassFilter.Add(XmlConvert.ToString(_IsActive));
                this.OnGUIEvent(this.RespBypassFilter); // gibt ans client, Respekt von setBypass *.Event
                return true;
            }

            else
            {
                if (_fxEQ == 0)  
                {
                    this._fxEQ = Bass.BASS_ChannelSetFX(this._output, BASSFXType.BASS_FX_BFX_BQF, 0);
                }
                Bass.BASS_FXSetParameters(_fxEQ, bp);

                this._isActive = true;
                this.RespBypassFilter.Add(XmlConvert.ToString(this._IsActive));
                this.OnGUIEvent(this.RespBypassFilter); // gibt ans client, Respekt von setBypass *.Event
                return true;
            }



        }

        //------------------------------------------------------------------------------------------------
        //--------------------------------------Abfrage Befehle------------------------------------------- 

        bool GetCutOff(List<string> param, bool bFromMaster)
        {
            // Formats the center with four decimals in the invariant culture, for example 2000
            // becomes "GetCutOff/2000.0000".
            Bass.BASS_FXGetParameters(_fxEQ, bp);

            this.OnEvent("GetCutOff/" + bp.fCenter.ToString("0.0000", System.Globalization.CultureInfo.InvariantCulture));
            return true;
        }

        bool GetQuality(List<string> param, bool bFromMaster)
        {

            Bass.BASS_FXGetParameters(_fxEQ, bp);

            this.OnEvent("GetQuality/" + bp.fQ.ToString("0.0000", System.Globalization.CultureInfo.InvariantCulture));
            return true;
        }

        /// <summary>
        /// Inverts _isActive to report the bypass flag, so a detached filter answers
        /// "GetBypass/TRUE".
        /// </summary>
        bool GetBypass(List<string> param, bool bFromMaster)
        {

            this.OnEvent("GetBypass/" + (!_isActive).ToString().ToUpper());           // invertiert wegen _Innaktiv!!!               
            return true;
        }


        /// <summary>
        /// Sends the active state and the center frequency to the GUI as two responses, and returns
        /// false.
        /// </summary>
        bool GetConfig(List<string> param, bool bFromMaster) // GUI + Client Parameter
        {
            RespBypassFilter = new List<string> { Name, "RespBypassFilter" };
            RespBypassFilter.Add(XmlConvert.ToString(_IsActive));
            this.OnGUIEvent(this.RespBypassFilter); // gibt ans client, Respekt von setBypass *.Event

            Bass.BASS_FXGetParameters(_fxEQ, bp);

            this.RespSetFilter = new List<string> { Name, "RespSetFilter" };
            this.RespSetFilter.Add(XmlConvert.ToString(bp.fCenter));
            this.OnGUIEvent(this.RespSetFilter); // gibt ans client, Respekt von setCutoff *.Event
            return false;                       // nur für GUI-Update
        }




    }
}
