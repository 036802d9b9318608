/*
 * Sums a number of mono inputs into one mono output and applies a volume and a mute to that
 * output. Each input is itself a decoding BASSmix stream, plugged into the output mixer at
 * construction, and every stream is registered as a pin. _volumePuffer holds the last accepted
 * linear volume and _muteState the mute flag. The set commands write BASS_ATTRIB_VOL on the output
 * (0 while muted, _volumePuffer otherwise) and report to the GUI, while the get commands answer
 * through events. Save stores both values as attributes and Load replays them through SetVolume
 * and then SetMute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Un4seen.Bass;
using Un4seen.BassAsio;
using Un4seen.BassWasapi;
using Un4seen.Bass.AddOn.Mix;
using Un4seen.Bass.AddOn.Enc;
using System.Xml;
using System.Resources;
using iSObjects.Net;
using dorvoVel.ASEventArgs;
using System.Runtime.InteropServices;
using System.Globalization;

namespace dorvoVel.Core
{
    class Mixer : AudioUnitBase
    {
        private int[] _input;
        private int _output;
        /// <summary>
        /// Last accepted linear volume, 1 at start. It survives muting, so unmuting can restore it.
        /// </summary>
        private float _volumePuffer;
        private bool _muteState;
        private int _samplerate = 48000;
        private List<string> ResVolume;
        private List<string> ResVolumedB;
        private List<string> ResMute;

        #region Functions
        internal Mixer(string name, int samplerate, int numChans)
            : base(name)
        {
            this._samplerate = samplerate;
            // A channel count of zero or less falls back to a single input.
            if ( numChans > 0)
            {
                CountOfInputs = numChans;
            }
            else
            {
                CountOfInputs = 1;
            }
            CountOfOutputs = 1;
            Type = "Mixer";
            _output = BassMix.BASS_Mixer_StreamCreate(
                _samplerate, 
                1, 
                BASSFlag.BASS_MIXER_RESUME | 
                BASSFlag.BASS_SAMPLE_FLOAT | 
                BASSFlag.BASS_STREAM_DECODE);
            _volumePuffer = 1;
            // The output is registered as out pin 1, and the inputs follow as in pins 1 to
            // numChans.
            this.Streams.Add(new PinHandle(Name, 1, PinTyp.Out, _output));
            _input = new int[CountOfInputs];
            // The output is locked while the inputs are added, so the mixer is not processed
            // between additions. The lock is released right after the loop.
            Bass.BASS_ChannelLock(_output, true);
            for (int a = 0; a < CountOfInputs; a++)
            {
               _input[a] = BassMix.BASS_Mixer_StreamCreate(
                   _samplerate, 
                   1, 
                   BASSFlag.BASS_MIXER_RESUME |
                   BASSFlag.BASS_SAMPLE_FLOAT |
                   BASSFlag.BASS_STREAM_DECODE);
               BassMix.BASS_Mixer_StreamAddChannel(_output, _input[a], BASSFlag.BASS_DEFAULT);
               this.Streams.Add(new PinHandle(Name, a + 1, PinTyp.In, _input[a]));
            }
            Bass.BASS_ChannelLock(_output, false);            
            this.Commands.Add(new ASCommand(null, "Destroy", "", "Zerstört den Mixer", false, this.Mixer_Destroy));
            this.Commands.Add(new ASCommand(null, "SetVolume", "/[FLOAT]", ResManager.GetCmdHelp("Gen_SetVolume"), true, this.SetVolume));
            this.Commands.Add(new ASCommand(null, "SetVolumedB", "/[FLOAT]", ResManager.GetCmdHelp("Gen_SetVolumedB"), true, this.SetVolumedB));
            this.Commands.Add(new ASCommand(null, "SetMute", "/[BOOL]", ResManager.GetCmdHelp("Gen_SetMute"), true, this.SetMute));
            // SetMute is registered twice, with and without a BOOL. Both map to the same handler,
            // which toggles when no value follows.
            this.Commands.Add(new ASCommand(null, "SetMute", "", ResManager.GetCmdHelp("Gen_SetMuteTog"), true, this.SetMute));                        
            this.Commands.Add(new ASCommand(null, "GetVolume", "", ResManager.GetCmdHelp("Gen_GetVolume"), true, this.GetVolume));
            this.Commands.Add(new ASCommand(null, "GetVolumedB", "", ResManager.GetCmdHelp("Gen_GetVolumedB"), true, this.GetVolumedB));
            this.Commands.Add(new ASCommand(null, "GetMute", "", ResManager.GetCmdHelp("Gen_GetMute"), true, this.GetMute));
            
            this.Events.Add(new ASEvent(null, "Volume", "/[FLOAT]", ResManager.GetEvtHelp("Gen_SingleVolumeResp")));
            this.Events.Add(new ASEvent(null, "VolumedB", "/[FLOAT]", ResManager.GetEvtHelp("Gen_SingleVolumedBResp")));
            this.Events.Add(new ASEvent(null, "Mute", "/[BOOL]", ResManager.GetEvtHelp("Gen_SingleMuteResp")));
            this.Events.Add(new ASEvent(null, "Nack", "/[STRING]", ResManager.GetEvtHelp("Gen_NAckResp")));
        }
        internal override void Save(System.Xml.XmlElement Config)
        {
            base.Save(Config);
            XmlAttribute attr;
            Config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Volume"));
            // Saves the buffered volume, not the output's current attribute. A muted mixer
            // therefore keeps its real level in the file alongside Mute=true.
            attr.Value = XmlConvert.ToString(_volumePuffer);
            Config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Mute"));
            attr.Value = XmlConvert.ToString(_muteState);
        }
        internal override bool Load(System.Xml.XmlElement Config, List<string> LoadProtocol)
        {
            base.Load(Config, LoadProtocol);
            List<string> cmd = new List<string>() { this.Name, "SetVolume" };
            cmd.Add(Config.Attributes["Volume"].Value);            
            // Volume is restored before mute, so a saved mute ends with the output at 0 and the
            // buffer holding the saved level. A rejected value from either call stops the load
            // with false.
            if (this.SetVolume(cmd, false))
            {
                cmd = new List<string>() { this.Name, "SetMute" };
                cmd.Add(Config.Attributes["Mute"].Value);
                if (!this.SetMute(cmd, false))
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }
        private bool Mixer_Destroy(List<string> param, bool bFromMaster)
        {
            this.Dispose();
            return (true);
        }
        #endregion
        #region Overwrites

        protected override bool DestroyUnit()
        {
            for (int a = 0; a < Streams.Count; a++)
            {
                if (Streams[a] != null)
                {
                    // Every pin stream, the output included, is detached from any mixer and freed
                    // before its pin is disposed. After the loop, _output is freed and set to 0.
                    BassMix.BASS_Mixer_ChannelRemove(Streams[a].StreamID);
                    Bass.BASS_StreamFree(Streams[a].StreamID);
                    Streams[a].Dispose();
                }
            }
            Streams.Clear();
            Bass.BASS_StreamFree(_output);
            _output = 0;           
            return (true);
        }

        protected override bool Stop()
        {
            return (true);
        }

        protected override void ClearParameter()
        {
            // Only the stored values are reset. The output's BASS volume attribute is left as it
            // is.
            _volumePuffer = 1;
            _muteState = false;
        }

        protected override void StartUpdate()
        {
        }

        protected override void StopUpdate()
        {
        }
        /// <summary>
        /// Accepts a linear value from 0 to 4, inclusive at both ends, the range SetVolumedB gives
        /// and Load restores. Outside that range a Nack is sent. While muted, only the value is
        /// kept; unmuting writes it to the output.
        /// </summary>
        private bool SetVolume(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 0)
            {
                return (false);
            }
            // param[2] carries the value, and XmlConvert expects invariant format, so "0.5" is
            // accepted.
            float vol = XmlConvert.ToSingle(param[2]);
            ResVolume = new List<string>() { this.Name, "ResVolume" };
            ResVolume.Add(XmlConvert.ToString(vol));
            // Both ends are allowed: for example, 4.0 is applied and 4.01 is refused.
            if (vol <= 4.0 & vol >= 0)
            {
                // While muted, the output stays at 0 and the new level is only buffered.
                if (!_muteState)
                    Bass.BASS_ChannelSetAttribute(_output, BASSAttribute.BASS_ATTRIB_VOL, vol);
                _volumePuffer = vol;
                OnGUIEvent(ResVolume);
                return (true);
            }
            else
            {
                string nack = "ungültiger Lautstärkewert, Wertebereich 0.0 - 4.0";
                nack = Slash.QSlash(nack);
                OnEvent("Nack/" + nack);
                return (false);
            }
        }
        /// <summary>
        /// Input in dB is clamped. Below -60 becomes silence (0). Above +4 dB becomes the linear
        /// value of +4 dB. Example: -6 dB gives about 0.501, and +4 dB gives about 1.585.
        /// </summary>
        private bool SetVolumedB(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 0)
            {
                return (false);
            }
            float vol = 1;
            // temp is in dB and is clamped before conversion, so a request of +10 is applied as
            // +4.
            double temp = XmlConvert.ToDouble(param[2]);
            if (temp < -60)
            {
                vol = 0;
            }
            else if (temp > +4)
            {
                vol = (float)Utils.DBToLevel(4, 1);
            }
            else
            {
                vol = (float)Utils.DBToLevel(temp, 1);
            }
            ResVolumedB = new List<string>() { this.Name, "ResVolumedB" };
            // The reply carries the linear value, not the dB input.
            ResVolumedB.Add(XmlConvert.ToString(vol));
            if (vol <= 4 & vol >= 0)
            {
                if (!_muteState)
                    Bass.BASS_ChannelSetAttribute(_output, BASSAttribute.BASS_ATTRIB_VOL, vol);
                _volumePuffer = vol;
                OnGUIEvent(ResVolumedB);
                return (true);
            }
            else
            {
                string nack = "ungültiger Lautstärkewert, Wertebereich 0.0 - 4.0";
                nack = Slash.QSlash(nack);
                OnEvent("Nack/" + nack);
                return (false);
            }
        }
        private bool SetMute(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 0)
            {
                return (false);
            }
            ResMute = new List<string>() { this.Name, "ResMute" };
            // A list holding only the name and the command means toggle. A third element is read
            // as a boolean.
            if (param.Count <= 2)//toggle
            {
                if (_muteState == false)
                {
                    Bass.BASS_ChannelSetAttribute(_output, BASSAttribute.BASS_ATTRIB_VOL, 0);
                    _muteState = true;
                    ResMute.Add(XmlConvert.ToString(_muteState));
                    OnGUIEvent(ResMute);
                    return (true);
                }
                else
                {
                    // Unmuting writes the buffered volume back to the output.
                    Bass.BASS_ChannelSetAttribute(_output, BASSAttribute.BASS_ATTRIB_VOL, _volumePuffer);
                    _muteState = false;
                    ResMute.Add(XmlConvert.ToString(_muteState));
                    OnGUIEvent(ResMute);
                    return (true);
                }
            }
            else //normal switch
            {
                // XmlConvert.ToBoolean accepts true, false, 1 and 0. Setting the current state
                // again still writes the attribute and sends a reply.
                if (XmlConvert.ToBoolean(param[2]) == true)
                {
                    Bass.BASS_ChannelSetAttribute(_output, BASSAttribute.BASS_ATTRIB_VOL, 0);
                    _muteState = true;
                    ResMute.Add(XmlConvert.ToString(_muteState));
                    OnGUIEvent(ResMute);
                    return (true);
                }
                else
                {
                    Bass.BASS_ChannelSetAttribute(_output, BASSAttribute.BASS_ATTRIB_VOL, _volumePuffer);
                    _muteState = false;
                    ResMute.Add(XmlConvert.ToString(_muteState));
                    OnGUIEvent(ResMute);
                    return (true);
                }
            }
        }
        private bool GetVolume(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 0)
            {
                return false;
            }
            // Reports the buffered volume even when muted, with four decimals in invariant
            // culture: for example, 1 becomes 1.0000.
            this.OnEvent("Volume/" + _volumePuffer.ToString("0.0000", CultureInfo.InvariantCulture));
            return (true);
        }
        private bool GetVolumedB(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 0)
            {
                return (false);
            }
            // Converts the buffered linear volume to dB, so 0.5 gives about -6.0206. A volume of 0
            // gives negative infinity, which the clamp below turns into -60.
            double dVolume = 20 * Math.Log10(_volumePuffer / 1);
            if (dVolume < -60)
            {
                dVolume = -60;
            }
            this.OnEvent("VolumedB/" + dVolume.ToString("0.0000", CultureInfo.InvariantCulture));
            return (true);
        }
        private bool GetMute(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 0)
            {
                return (false);
            }
            // Sends the mute state as upper-case TRUE or FALSE, unlike the lower-case value
            // XmlConvert writes in the GUI reply.
            this.OnEvent("Mute/" + (_muteState ? "TRUE" : "FALSE"));
            return (true);
        }
        #endregion
        #region Properties
        #endregion
    }
}
