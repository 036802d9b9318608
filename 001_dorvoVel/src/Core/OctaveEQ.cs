/*
 * Implements a mono graphic equalizer unit with 31, 15, 10 or 3 bands as one BASS_FX peaking-EQ
 * effect on a mixer stream. That stream is both the input and the output pin. gainPuffer is the
 * single record of the user's band gains. SetEQBand, Load and the bypass toggle write or replay
 * it, while the live effect holds either those gains or all zeros when bypassed. Commands from the
 * master use 1-based band numbers, whereas Load, Save and the GUI events use 0-based indices. The
 * band count given at construction fixes the frequency table and the bandwidth for the unit's
 * whole lifetime.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using dorvoVel.ASEventArgs;
using synoFen.Net;
using Un4seen.BassAsio;
using Un4seen.Bass.AddOn.Fx;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Mix;


namespace dorvoVel.Core
{
    class OctaveEQ : AudioUnitBase
    {
        #region Private Members
        private int _output;

        /// <summary>
        /// Number of bands parsed from the constructor argument. It bounds every band index and
        /// sizes gainPuffer.
        /// </summary>
        private int countOfBaender;

        #region EQ Frequency´s
        /// <summary>
        /// Band centre frequencies in Hz. CreateEQ picks one table by band count and assigns it to
        /// selectedFrequency.
        /// </summary>
        private static readonly float[] EinUndDreiszigBand = { 10, 25, 32, 40, 50, 63, 80, 100, 125, 160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500, 3150, 4000, 5000, 6300, 8000, 10000, 12500, 16000, 20000 };

        private static readonly float[] FünfzehnBand = { 25, 40, 63, 100, 160, 250, 400, 630, 1000, 1600, 2500, 4000, 6300, 10000, 16000 };

        private static readonly float[] ZehnBand = { 32, 63, 125, 250, 500, 1000, 2000, 4000, 8000, 16000 };

        private static readonly float[] DreiBand = { 125, 1000, 8000 };
        #endregion

        /// <summary>
        /// Gain per band in dB, indexed 0-based. It holds the user's values even while bypassed, so
        /// RecallGain can reapply them and Save can store them.
        /// </summary>
        private float[] gainPuffer;

        /// <summary>
        /// The table chosen by CreateEQ. GetEQBand uses it to report a band's centre frequency.
        /// </summary>
        private float[] selectedFrequency;

        private int _samplerate;

        /// <summary>
        /// Handle of the peaking-EQ effect on _output. ClearParameter replaces it.
        /// </summary>
        private int fxEQ;
        /// <summary>
        /// A single parameter object reused for every band. UpdateFX reloads a band's stored
        /// settings into it before changing the gain, so fields left over from another band are not
        /// written back.
        /// </summary>
        private BASS_BFX_PEAKEQ eq;

        /// <summary>
        /// True means the EQ is applied and false means bypassed. Save, SetBypass and GetEQBypass
        /// all report its negation.
        /// </summary>
        private bool _isActive;

        /// <summary>
        /// Set while the output volume is forced to 0. The volume setters skip applying the volume
        /// while this is set.
        /// </summary>
        private bool _muteflag;

        /// <summary>
        /// Volume restored on unmute.
        /// </summary>
        private float _trackVolume;

        private float _trackVolumePre;

        private List<string> RespEQSet;

        private List<string> RespEQBypass;

        private List<string> RespEQDesign;

        private List<string> RespPreVolume;

        private List<string> RespPostVolume;

        private List<string> RespEQMute;
        #endregion

        #region Internal Members
        internal OctaveEQ(string name, int samplerate, string baender, int numChans)
            : base(name)
        {
            _samplerate = 48000;
            _isActive = true;
            _trackVolume = 1;
            _trackVolumePre = 1;

            //hier Member mit Parameter belegen.
            _samplerate = samplerate;

            //Freie Eigenschaft setzen
            this.FreeParam = baender;

            //Anzahl der Ein- und Ausgänge einstellen
            this.CountOfInputs = this.CountOfOutputs = 1;

            // An empty band string falls back to 31 bands. Any other string must parse as an
            // integer, or XmlConvert throws. It must also be 31, 15, 10 or 3, or CreateEQ throws.
            baender = (baender.Equals(string.Empty)) ? "31" : baender;
            countOfBaender = XmlConvert.ToInt32(baender);
            gainPuffer = new float[countOfBaender];

            //und den Typ.
            this.Type = "OctaveEQ";

            #region Stream Handling
            // One-channel float mixer created as a decode stream, so it produces no sound itself.
            // Some other stage must pull data from it.
            _output = BassMix.BASS_Mixer_StreamCreate(_samplerate, 1, BASSFlag.BASS_MIXER_RESUME | BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_SAMPLE_FLOAT);

            BassFx.BASS_FX_GetVersion();

            // The output and input pins share the _output handle. Sources routed into the input
            // are mixed here, and the output carries the signal after the EQ effect.
            Streams.Add(new PinHandle(this.Name, 1, PinTyp.Out, _output));

            Streams.Add(new PinHandle(this.Name, 1, PinTyp.In, _output));

            // Must run after _output exists, because the effect is attached to that stream.
            CreateEQ(countOfBaender);
            #endregion

            #region Incoming commands
            // The band argument is 1-based here, and the gain must lie within -15 to 15 dB
            // inclusive.
            Commands.Add(new ASCommand(null, "SetEQBand", "/[INTEGER]/[FLOAT]", "Setzt ein EQ-Band /Band/Gain, Gain-Wert von -15dB bis 15dB", true, new MLCommandHandler(SetEQBand)));
            Commands.Add(new ASCommand(null, "SetBypass", "/[BOOL]", "Setzt Bandpass bypass", true, new MLCommandHandler(SetBypass)));
            // Registered under the same name with no argument. SetBypass tells the two forms apart
            // by the parameter count.
            Commands.Add(new ASCommand(null, "SetBypass", "", "Toggelt Bandpass bypass", true, new MLCommandHandler(SetBypass)));
            Commands.Add(new ASCommand(null, "GetEQBand", "/[INTEGER]", "Abfrage der Mittenfrequenz und Gain des übermittelten Bandes", true, new MLCommandHandler(GetEQBand)));
            Commands.Add(new ASCommand(null, "GetBypass", "", "Abfrage des Mute Status ", true, new MLCommandHandler(GetEQBypass)));
            Commands.Add(new ASCommand(null, "GetConfig", "", "Kommando für die Gui", false, new MLCommandHandler(GetConfig)));

            Commands.Add(new ASCommand(null, "Destroy", "", "Zerstört den EQ", false, new MLCommandHandler(OctaveEQ_Destroy)));
            #endregion

            #region Outgoing events
            Events.Add(new ASEvent(null, "GetEQBand", "/[INTEGER]/[FLOAT]/[FLOAT]", "Mittenfrequenz und Gain des geforderten Bandes"));
            Events.Add(new ASEvent(null, "GetEQBypass", "/[BOOL]", "Bypass des Equalizer"));
            #endregion
        }

        /// <summary>
        /// Writes the Bypass attribute as the inverse of _IsActive, then one EQBand child per band
        /// with its 0-based index and its buffered gain.
        /// </summary>
        internal override void Save(System.Xml.XmlElement Config)
        {
            //Basisinfo speichern
            base.Save(Config);

            XmlAttribute abfrage;

            Config.Attributes.Append(abfrage = Config.OwnerDocument.CreateAttribute("Bypass"));
            abfrage.Value = System.Xml.XmlConvert.ToString(!_IsActive);

            for (int i = 0; i < countOfBaender; i++)
            {
                XmlElement BandElement = Config.OwnerDocument.CreateElement("EQBand");
                // Gains are written from gainPuffer rather than from the effect, so the stored
                // curve is kept while bypassed.

                BandElement.Attributes.Append(abfrage = Config.OwnerDocument.CreateAttribute("Band"));
                abfrage.Value = System.Xml.XmlConvert.ToString(i);
                BandElement.Attributes.Append(abfrage = Config.OwnerDocument.CreateAttribute("Gain"));
                abfrage.Value = System.Xml.XmlConvert.ToString(gainPuffer[i]);

                Config.AppendChild(BandElement);
            }
        }

        /// <summary>
        /// Restores the bypass state first, then every saved band. The order matters: if the unit
        /// is bypassed, the band gains only fill the buffer and the effect stays flat. A missing
        /// Bypass attribute throws. Any rejected value aborts the load with false.
        /// </summary>
        internal override bool Load(System.Xml.XmlElement Config, List<string> LoadProtocol)
        {
            //zuerst die Basis laden
            base.Load(Config, LoadProtocol);

            List<string> lstTemp = new List<string> { Name, "SetBypass" };
            // Passing the stored flag as the third entry makes SetBypass set the state explicitly
            // instead of toggling it.
            lstTemp.Add(Config.Attributes["Bypass"].Value);
            if (SetBypass(lstTemp, false) == false)
                return false; // Loadprozess abbrechen!

            // Bands load after bypass. While bypassed, each SetEQBand only stores its gain in the
            // buffer.
            foreach (XmlNode BandNode in Config.SelectNodes("EQBand"))
            {
                // Called with bFromMaster false, so the index is not decremented. That matches the
                // 0-based Band values that Save writes.
                List<string> lstTempBand = new List<string> { Name, "SetEQ" };
                lstTempBand.Add(BandNode.Attributes["Band"].Value);
                lstTempBand.Add(BandNode.Attributes["Gain"].Value);
                if (SetEQBand(lstTempBand, false) == false)
                    return false;
            }
            return true;
        }
        #endregion 

        #region Private properties und Funktionen
        private bool _IsActive
        {
            get { return _isActive; }
            set { _isActive = value; }
        }
        private bool _Muteflag
        {
            get { return _muteflag; }
            set { _muteflag = value; }
        }
        private float _TrackVolume
        {
            get { return _trackVolume; }
            set { _trackVolume = value; }
        }
        private float _TrackVolumePre
        {
            get { return _trackVolumePre; }
            set { _trackVolumePre = value; }
        }

        private bool OctaveEQ_Destroy(List<string> param, bool bFromMaster)
        {
            Dispose();
            return true;
        }

        /// <summary>
        /// CountOfInputs is 1, so only Streams[0] is handled in the loop. The Count check keeps a
        /// second call, after Streams.Clear, from indexing an empty list.
        /// </summary>
        protected override bool DestroyUnit()
        {
            for (int i = 0; i < this.CountOfInputs; i++)
            {
                if (Streams.Count > 0)
                {
                    BassMix.BASS_Mixer_ChannelRemove(Streams[i].StreamID);
                    Bass.BASS_StreamFree(Streams[i].StreamID);
                    Streams[i].Dispose();
                }
            }

            Bass.BASS_StreamFree(this._output);
            _output = 0;

            Streams.Clear();

            return true;
        }

        protected override bool Stop()
        {
            return true;
        }

        /// <summary>
        /// Returns the unit to defaults: active, unmuted, unit volumes, zero gains. Zeroing through
        /// ResetGain uses the current fxEQ, so it must come before that effect is removed. A fresh
        /// effect is then built with the same band count.
        /// </summary>
        protected override void ClearParameter()
        {
            _isActive = true;

            _Muteflag = false;

            _TrackVolumePre = 1;

            _TrackVolume = 1;

            ResetGain();

            Array.Clear(gainPuffer, 0, gainPuffer.Length);

            Bass.BASS_ChannelRemoveFX(_output, this.fxEQ);
            fxEQ = 0;

            CreateEQ(countOfBaender);
        }
        #region Start and Stop Update
        protected override void StartUpdate()
        {
        }

        protected override void StopUpdate()
        {
        }
        #endregion

        #region Incoming Commands
        /// <summary>
        /// Validates the band and then the gain, and stores the gain in the buffer. Only master
        /// calls receive a Nack. For example, master "SetEQBand/1/3.5" decrements to index 0,
        /// stores 3.5, applies it if active, and sends RespEQSet with band 0.
        /// </summary>
        private bool SetEQBand(List<string> param, bool bFromMaster)
        {
            int index = XmlConvert.ToInt32(param[2]);
            // The master numbers bands from 1. Internal callers such as Load pass 0-based indices.
            if (bFromMaster) index--;

            if (index < 0 || index >= countOfBaender)
            {
                if (bFromMaster)
                {
                    string sssAnswer = "Value out of range: Band 1 - " + countOfBaender;
                    sssAnswer = Slash.QSlash(sssAnswer);
                    OnEvent("Nack/" + sssAnswer);
                    return false;
                }
                return false;
            }

            // Uses XmlConvert, so the gain must use a dot decimal separator whatever the system
            // culture; malformed text throws.
            float gain = XmlConvert.ToSingle(param[3]);

            if (gain < -15 || gain > 15)
            {
                if (bFromMaster)
                {
                    string sssAnswer = "Value out of range: Range -15.0 - 15.0";
                    sssAnswer = Slash.QSlash(sssAnswer);
                    OnEvent("Nack/" + sssAnswer);
                    return false;
                }
                return false;
            }

            gainPuffer[index] = gain;
            // Applied only while active. The buffer keeps it for the next recall.
            if (_IsActive)
                UpdateFX(index, gain);

            // The GUI is told the new gain even while bypassed.
            UpdateGUI(index, gain);
            return true;
        }

        /// <summary>
        /// With two or fewer parameters it toggles. With a third it takes that value as the bypass
        /// flag, so "true" deactivates the EQ. Activating reapplies the buffered gains, and
        /// deactivating sets every band to 0 dB. The GUI receives the bypass flag, not the active
        /// flag.
        /// </summary>
        private bool SetBypass(List<string> param, bool bFromMaster)
        {
            this.RespEQBypass = new List<string> { base.Name, "RespEQBypass" };
            if (param.Count <= 0)
                return false;
            if (param.Count <= 2)
            {
                _IsActive = !_IsActive;
            }
            else
            {
                _IsActive = !XmlConvert.ToBoolean(param[2]);
            }

            if (_IsActive)
                RecallGain(gainPuffer);
            else ResetGain();

            RespEQBypass.Add(XmlConvert.ToString(!_IsActive));
            OnGUIEvent(RespEQBypass);
            return true;
        }

        /// <summary>
        /// Accepts 0 to 1 inclusive and stores it as the volume restored on unmute. While muted, or
        /// without an output stream, it stores the value but does not apply it, sends no GUI
        /// response and returns false.
        /// </summary>
        private bool SetEQPostVolume(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 1) return false;

            RespPostVolume = new List<string> { base.Name, "RespPostVolume" };
            float volume = XmlConvert.ToSingle(param[2]);
            if (volume < 0.0F || volume > 1.0F)
            {
                var sssAnswer = "Unzulässiger Lautstärkewert, Wertebereich 0 - 1.0F";
                sssAnswer = Slash.QSlash(sssAnswer);
                OnEvent("Nack/" + sssAnswer);
                return false;
            }

            RespPostVolume.Add(XmlConvert.ToString(volume));
            _TrackVolume = volume;
            if (_output != 0 && !_Muteflag)
            {
                Bass.BASS_ChannelSetAttribute(_output, BASSAttribute.BASS_ATTRIB_VOL, volume);
                OnGUIEvent(RespPostVolume);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Validates and stores like SetEQPostVolume, but writes the same volume attribute on
        /// _output. It stores into _trackVolumePre, which SetMute does not restore.
        /// </summary>
        private bool SetEQPreVolume(List<string> param, bool bFromMaster)
        {

            if (param.Count <= 1) return false;

            RespPreVolume = new List<string> { base.Name, "RespPreVolume" };
            float volume = XmlConvert.ToSingle(param[2]);
            if (volume < 0.0F || volume > 1.0F)
            {
                var sssAnswer = "Unzulässiger Lautstärkewert, Wertebereich 0 - 1.0F";
                sssAnswer = Slash.QSlash(sssAnswer);
                OnEvent("Nack/" + sssAnswer);
                return false;
            }

            RespPreVolume.Add(XmlConvert.ToString(volume));
            _trackVolumePre = volume;
            if (_output != 0 && !_Muteflag)
            {

                Bass.BASS_ChannelSetAttribute(_output, BASSAttribute.BASS_ATTRIB_VOL, volume);
                OnGUIEvent(RespPreVolume);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Two parameters toggle the mute and three set it from param[2]. Muting sets the volume to
        /// 0, and unmuting restores _TrackVolume. The GUI gets the resulting flag upper-cased, for
        /// example "TRUE".
        /// </summary>
        private bool SetMute(List<string> param, bool bFromMaster)
        {
            RespEQMute = new List<string> { base.Name, "RespEQMute" };
            if (param.Count <= 0)
                return false;
            if (param.Count == 2)
            {
                if (!_Muteflag)
                {
                    Bass.BASS_ChannelSetAttribute(_output, BASSAttribute.BASS_ATTRIB_VOL, 0);
                    _Muteflag = true;

                }
                else
                {
                    Bass.BASS_ChannelSetAttribute(_output, BASSAttribute.BASS_ATTRIB_VOL, _TrackVolume);
                    _Muteflag = false;
                }

                RespEQMute.Add(XmlConvert.ToString(_Muteflag).ToUpper());
                OnGUIEvent (RespEQMute);
                return true;

            }
            else if (param.Count == 3)
            {
                if (XmlConvert.ToBoolean(param[2]))
                {
                    Bass.BASS_ChannelSetAttribute(_output, BASSAttribute.BASS_ATTRIB_VOL, 0);
                    _Muteflag = true;
                }
                else
                {
                    Bass.BASS_ChannelSetAttribute(_output, BASSAttribute.BASS_ATTRIB_VOL, _TrackVolume);
                    _Muteflag = false;
                }

                RespEQMute.Add(XmlConvert.ToString(_Muteflag).ToUpper()); 
                OnGUIEvent(RespEQMute);
                return true;
            }
            return false;
        }

        #region Get Commands
        /// <summary>
        /// Always expects a 1-based band, whoever calls. For example, band 18 on a 31-band unit
        /// maps to index 17 and sends "GetEQBand/18/1000.0/" plus the buffered gain with four
        /// decimals. The band is echoed as received, and invariant culture keeps the dot separator.
        /// </summary>
        private bool GetEQBand(List<string> param, bool bFromMaster)
        {
            int index = XmlConvert.ToInt32(param[2]);
            index--;
            if (index < 0 || index >= countOfBaender)
            {

                string sssAnswer = "Value out of range: Band 1 - " + countOfBaender;
                sssAnswer = Slash.QSlash(sssAnswer);
                OnEvent("Nack/" + sssAnswer);
                return false;
            }

            OnEvent("GetEQBand/" + param[2] + "/" + selectedFrequency[index].ToString("0.0",CultureInfo.InvariantCulture) + "/" + gainPuffer[index].ToString("0.0000", CultureInfo.InvariantCulture));
            return true;
        }

        private bool GetEQBypass(List<string> param, bool bFromMaster)
        {
            // Reports bypass, so an active EQ answers FALSE.
            OnEvent("GetEQBypass/" + (_IsActive ? "FALSE" : "TRUE")); 

            return true;
        }
        private bool GetEQMute(List<string> param, bool bFromMaster)
        {
            OnEvent("GetMute/" + (_Muteflag ? "TRUE" : "FALSE"));
            return true;
        }

        /// <summary>
        /// Sends the band count first, then the bypass flag, then one RespEQSet per band with its
        /// buffered gain.
        /// </summary>
        private bool GetConfig(List<string> param, bool bFromMaster)
        {
            #region Design
            RespEQDesign = new List<string> { base.Name, "RespEQDesign" };
            RespEQDesign.Add(XmlConvert.ToString(countOfBaender));
            OnGUIEvent(RespEQDesign);
            #endregion

            #region Bypass
            RespEQBypass = new List<string> { base.Name, "RespEQBypass" };
            RespEQBypass.Add(XmlConvert.ToString(!_IsActive));
            OnGUIEvent(RespEQBypass);
            #endregion

            #region EQ
            for (int i = 0; i < countOfBaender; i++)
            {
                UpdateGUI(i, gainPuffer[i]);
            }
            #endregion

            #region PreVolume
            RespPreVolume = new List<string> { base.Name, "RespPreVolume", XmlConvert.ToString(_trackVolumePre) };
            #endregion

            return false;
        }
        #endregion

        #endregion

        #region EQ-Berechnung
        /// <summary>
        /// Adds one peaking-EQ effect at priority 0 to _output and configures one band per table
        /// entry at 0 dB. Bandwidth is in octaves: one third for 31 bands, two thirds for 15, one
        /// for 10 and 2.5 for 3. An unsupported count throws after the effect has already been
        /// added.
        /// </summary>
        private void CreateEQ(int baender)
        {
            
            fxEQ = Bass.BASS_ChannelSetFX(_output, BASSFXType.BASS_FX_BFX_PEAKEQ, 0);
            eq = new BASS_BFX_PEAKEQ();
            eq.fGain = 0;
            eq.fQ = 0f;
            eq.lChannel = BASSFXChan.BASS_BFX_CHANALL;

            switch (baender)
            {
                case 31:
                    selectedFrequency = EinUndDreiszigBand;
                    eq.fBandwidth = 1F / 3F;
                    break;

                case 15:
                    selectedFrequency = FünfzehnBand;
                    eq.fBandwidth = 2F / 3F;
                    break;
                case 10:
                    selectedFrequency = ZehnBand;
                    eq.fBandwidth = 1F;
                    break;
                case 3:
                    selectedFrequency = DreiBand;
                    eq.fBandwidth = 2.5F;
                    break;
                default:
                    throw new ArgumentException("Unsupported EQ band");
            }

            
            for (int i = 0; i < selectedFrequency.Length; i++)
            {
                eq.lBand = i;
                eq.fCenter = selectedFrequency[i];
                Bass.BASS_FXSetParameters(fxEQ, eq);
            }
            
        }

        /// <summary>
        /// Writes 0 dB to the live effect but leaves gainPuffer untouched, so a later RecallGain
        /// can restore the curve.
        /// </summary>
        private void ResetGain()
        {
            for (int i = 0; i < countOfBaender; i++)
            {
                UpdateFX(i, 0);
            }
        }

        private void RecallGain(float[] GainPuffer)
        {
            for (int i = 0; i < GainPuffer.Length; i++)
            {
                UpdateFX(i, GainPuffer[i]);
            }
        }
        #endregion

        #region Update Functions
        /// <summary>
        /// Selects the band and reads its current centre and bandwidth back into eq before
        /// overwriting only the gain. Skipping the read would write back the fields of whichever
        /// band eq last held.
        /// </summary>
        private void UpdateFX(int lBand, float fGain)
        {
            eq.lBand = lBand;
            Bass.BASS_FXGetParameters(fxEQ, eq);
            eq.fGain = fGain;
            Bass.BASS_FXSetParameters(fxEQ, eq);
        }

        /// <summary>
        /// The band index sent to the GUI is 0-based, unlike the master commands.
        /// </summary>
        private void UpdateGUI(int band, float gain)
        {
            this.RespEQSet = new List<string> { base.Name, "RespEQSet" };
            RespEQSet.Add(XmlConvert.ToString(band));
            RespEQSet.Add(XmlConvert.ToString(gain));

            OnGUIEvent(RespEQSet);
        }
        #endregion

        #endregion

    }
}
