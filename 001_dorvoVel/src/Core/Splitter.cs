/*
 * Fans one mono float input out to a configurable number of BASS split streams, each with its own
 * volume and mute, and exposes them as text commands, events and XML settings. The constructor
 * creates the input mixer stream and one split stream per output. It registers them as pins in
 * Streams, input first and then outputs numbered from 1, and then registers the commands and
 * events. The set and get handlers share _volumePuffer and _muteState: muting forces the channel
 * volume to 0, and unmuting restores the buffered level. Save writes one element per output, and
 * Load replays those values through SetVolume and SetMute.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Runtime.CompilerServices;

namespace dorvoVel.Core
{
    internal class Splitter : AudioUnitBase
    {
        // Begin of variable declarations.
        private int _input;
        /// <summary>
        /// One split stream handle per output, indexed 0 to CountOfOutputs-1; index c belongs to
        /// the output pin numbered c+1.
        /// </summary>
        private int[] _output;
        /// <summary>
        /// Last accepted linear volume per output, 0 to 1, starting at 1. Muting leaves it
        /// unchanged, so unmuting can restore it and Save stores the level set before the mute.
        /// </summary>
        private float[] _volumePuffer;
        /// <summary>
        /// Mute flag per output; SetMute toggles it when no value is given, and GetMute reports it.
        /// </summary>
        private bool[] _muteState;
        /// <summary>
        /// Reply lists handed to OnGUIEvent after a successful change. They hold the unit name, the
        /// reply name and the new value.
        /// </summary>
        private List<string> ResVolume;
        private List<string> ResVolumedB;
        private List<string> ResMute;
        private int _samplerate;
        // End of variable declarations.
        // Begin of constructors.
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal Splitter(string name, int samplerate, int numChans)
            : base(name)
        {
            // This default is overwritten by the constructor argument on the next statement.
            _samplerate = 48000;
            // Begin of method body.
            _samplerate = samplerate;
            CountOfInputs = 1;
            // A numChans of zero or below still yields one output, so the arrays below are never
            // empty.
            if (numChans > 0)
                CountOfOutputs = numChans;
            else
                CountOfOutputs = 1;
            Type = "Splitter";
            // Mono, 32-bit float, decode-only mixer stream; the split streams created below read
            // from it.
            _input = Un4seen.Bass.AddOn.Mix.BassMix.BASS_Mixer_StreamCreate(_samplerate, 1, Un4seen.Bass.BASSFlag.BASS_STREAM_DECODE | Un4seen.Bass.BASSFlag.BASS_SAMPLE_FLOAT | Un4seen.Bass.BASSFlag.BASS_MIXER_RESUME);
            // The input pin takes Streams[0], and the output pins are appended after it.
            Streams.Add(new PinHandle(Name, 1, PinTyp.In, _input));
            _output = new int[CountOfOutputs];
            _volumePuffer = new float[CountOfOutputs];
            _muteState = new bool[CountOfOutputs];
            // The input stays locked until every split stream has been attached, so it is not
            // processed while only some outputs exist.
            Un4seen.Bass.Bass.BASS_ChannelLock(_input, true);
            for (int c = 0; c < CountOfOutputs; c++)
            {
                // A null channel map gives each split the source's channels unchanged.
                _output[c] = Un4seen.Bass.AddOn.Mix.BassMix.BASS_Split_StreamCreate(_input, Un4seen.Bass.BASSFlag.BASS_STREAM_DECODE | Un4seen.Bass.BASSFlag.BASS_SAMPLE_FLOAT, (int[])null);
                _volumePuffer[c] = 1;
                _muteState[c] = false;
                // Output pins are numbered from 1, while the arrays use c from 0.
                Streams.Add(new PinHandle(Name, c + 1, PinTyp.Out, _output[c]));
            }
            Un4seen.Bass.Bass.BASS_ChannelLock(_input, false);
            Commands.Add(new ASCommand(null, "Destroy", "", "Zerstört den Splitter", false, new MLCommandHandler(Splitter_Destroy)));
            // Parameters follow the pattern /output/value; output numbers from outside count from
            // 1 and are shifted down in the handler.
            Commands.Add(new ASCommand(null, "SetVolume", "/[INTEGER]/[FLOAT]", ResManager.GetCmdHelp("Gen_SetVolume"), true, new MLCommandHandler(SetVolume)));
            Commands.Add(new ASCommand(null, "SetVolumedB", "/[INTEGER]/[FLOAT]", ResManager.GetCmdHelp("Gen_SetVolumedB"), true, new MLCommandHandler(SetVolumedB)));
            Commands.Add(new ASCommand(null, "SetMute", "/[INTEGER]/[BOOL]", ResManager.GetCmdHelp("Gen_SetMute"), true, new MLCommandHandler(SetMute)));
            // Same handler as the line before: with no bool argument, SetMute toggles instead of
            // setting.
            Commands.Add(new ASCommand(null, "SetMute", "/[INTEGER]", ResManager.GetCmdHelp("Gen_SetMuteTog"), true, new MLCommandHandler(SetMute)));
            Commands.Add(new ASCommand(null, "GetVolume", "/[INTEGER]", ResManager.GetCmdHelp("Gen_GetVolume"), true, new MLCommandHandler(GetVolume)));
            Commands.Add(new ASCommand(null, "GetVolumedB", "/[INTEGER]", ResManager.GetCmdHelp("Gen_GetVolumedB"), true, new MLCommandHandler(GetVolumedB)));
            Commands.Add(new ASCommand(null, "GetMute", "/[INTEGER]", ResManager.GetCmdHelp("Gen_GetMute"), true, new MLCommandHandler(GetMute)));
            Commands.Add(new ASCommand(null, "Reset", "", "Setzt den Splitter zurück (sync)", false, new MLCommandHandler(Splitter_Reset)));
            // Events raised by the get handlers and by rejected input; their output numbers count
            // from 1.
            Events.Add(new dorvoVel.ASEventArgs.ASEvent(null, "Volume", "/[INTEGER]/[FLOAT]", ResManager.GetEvtHelp("Gen_VolumeResp")));
            Events.Add(new dorvoVel.ASEventArgs.ASEvent(null, "VolumedB", "/[INTEGER]/[FLOAT]", ResManager.GetEvtHelp("Gen_VolumedBResp")));
            Events.Add(new dorvoVel.ASEventArgs.ASEvent(null, "Mute", "/[INTEGER]/[BOOL]", ResManager.GetEvtHelp("Gen_MuteResp")));
            Events.Add(new dorvoVel.ASEventArgs.ASEvent(null, "Nack", "/[STRING]", ResManager.GetEvtHelp("Gen_NAckResp")));
            // End of method body.
        }
        // End of constructors.
        // Begin of methods to gather all class functions.
        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override void Save(XmlElement Config)
        {
            // Begin of method body.
            base.Save(Config);
            {
                XmlAttribute attr;
                // One Output element per output. Out is stored counting from 0, and XmlConvert
                // writes numbers and bools culture-independently ("0.5", "true").
                for (int c = 0; c < CountOfOutputs; c++)
                {
                    XmlElement element = Config.OwnerDocument.CreateElement("Output");
                    element.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Out"));
                    attr.Value = XmlConvert.ToString(c);
                    element.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Volume"));
                    attr.Value = XmlConvert.ToString((float)_volumePuffer[c]);
                    element.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Mute"));
                    attr.Value = XmlConvert.ToString(_muteState[c]);
                    Config.AppendChild(element);
                }
            }
            // End of method body.
        }
        #endregion
        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal override bool Load(XmlElement Config, List<string> LoadProtocol)
        {
            // Begin of method body.
            base.Load(Config, LoadProtocol);
            {
                // Each Output element is turned into an argument list shaped like a command: name,
                // command, output, value. Passing false for bFromMaster keeps Out as the 0-based
                // index that Save wrote. The first setting that fails stops the load with false,
                // and outputs already processed keep their new values.
                foreach (XmlNode node in Config.SelectNodes("Output"))
                {
                    List<string> args = new List<string>() { Name, "SetVolume" };
                    args.Add(node.Attributes["Out"].Value);
                    args.Add(node.Attributes["Volume"].Value);
                    if (!SetVolume(args, false))
                        return false;
                    List<string> args2 = new List<string>() { Name, "SetMute" };
                    args2.Add(node.Attributes["Out"].Value);
                    // XmlConvert.ToBoolean accepts only lowercase "true" and "false" (or 1/0), so
                    // the stored value is lowercased first.
                    args2.Add(node.Attributes["Mute"].Value.ToLower());
                    if (!SetMute(args2, false))
                        return false;
                }
            }
            return true;
            // End of method body.
        }
        #endregion
        // End of methods to gather all class functions.
        // Begin of private methods to gather all class functions.
        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool Splitter_Destroy(List<string> strlst, bool bFromMaster)
        {
            // Begin of method body.
            Dispose();
            return true;
            // End of method body.
        }
        #endregion
        // End of private methods to gather all class functions.
        // Begin of protected methods to gather all class functions.
        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool DestroyUnit()
        {
            // Begin of method body.
            for (int i = 0; i < CountOfOutputs; i++)
            {
                if (Streams[i] != null)
                {
                    Un4seen.Bass.Bass.BASS_StreamFree(Streams[i].StreamID);
                    Streams[i].Dispose();
                }
            }
            Streams.Clear();
            // The input stream is freed after the pin list is cleared, and its handle is zeroed.
            Un4seen.Bass.Bass.BASS_StreamFree(_input);
            _input = 0;
            return true;
            // End of method body.
        }
        #endregion
        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool Stop()
        {
            // Begin of method body.
            return true;
            // End of method body.
        }
        #endregion
        #region Methods
        /// <summary>
        /// Resets only the buffered volume to 1 and the mute flag to false; no BASS attribute is
        /// changed here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void ClearParameter()
        {
            // Begin of method body.
            for (int i = 0; i < CountOfOutputs; i++)
            {
                _muteState[i] = false;
                _volumePuffer[i] = 1;
            }
            // End of method body.
        }
        #endregion
        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void StartUpdate()
        {
        }
        #endregion
        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void StopUpdate()
        {
        }
        #endregion
        #region Methods
        /// <summary>
        /// BASS_Split_StreamReset is given the source handle _input, not a single split.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool Splitter_Reset(List<string> strlst, bool bFromMaster)
        {
            // Begin of method body.
            Un4seen.Bass.AddOn.Mix.BassMix.BASS_Split_StreamReset(_input);
            return true;
            // End of method body.
        }
        #endregion
        #region Methods
        /// <summary>
        /// The argument list holds the name in param[0], the command in param[1], the output in
        /// param[2] and the linear volume in param[3]. Example from outside: "/2/0.5" becomes
        /// channel 1, and _output[1] is set to 0.5.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SetVolume(List<string> param, bool bFromMaster)
        {
            // Begin of method body.
            if (param.Count <= 1)
                return false;
            int channel = XmlConvert.ToInt32(param[2]);
            // Outside callers count outputs from 1; internal calls such as Load already pass the
            // 0-based index.
            if (bFromMaster)
                channel--;
            // XmlConvert parses with '.' as the decimal separator whatever the thread culture is.
            float vol = XmlConvert.ToSingle(param[3]);
            // The reply is built before validation but sent only when the volume is applied.
            ResVolume = new List<string>() { Name, "ResVolume" };
            ResVolume.Add(XmlConvert.ToString(vol));
            {
                string text;
                if (channel < CountOfOutputs && channel >= 0)
                {
                    // Both limits are inclusive; a value outside 0 to 1 leaves the attribute and
                    // the buffer unchanged and sends Nack.
                    if (vol <= 1 && vol >= 0)
                    {
                        Un4seen.Bass.Bass.BASS_ChannelSetAttribute(_output[channel], Un4seen.Bass.BASSAttribute.BASS_ATTRIB_VOL, vol);
                        _volumePuffer[channel] = vol;
                        OnGUIEvent(ResVolume);
                        return true;
                    }
                    else
                    {
                        text = "ungültiger Lautstärkewert, Wertebereich 0.0 - 1.0";
                        text = iSObjects.Net.Slash.QSlash(text);
                        OnEvent("Nack/" + text);
                        return false;
                    }
                }
                else
                {
                    text = "nicht vorhandener Ausgang, Wertebereich 1 - ";
                    text = iSObjects.Net.Slash.QSlash(text);
                    OnEvent("Nack/" + text);
                    return false;
                }
            }
            // End of method body.
        }
        #endregion
        #region Methods
        /// <summary>
        /// Same argument layout as SetVolume, but param[3] is a gain in dB that is converted to a
        /// linear level before it is applied and buffered.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SetVolumedB(List<string> param, bool bFromMaster)
        {
            // Begin of method body.
            if (param.Count <= 1)
                return false;
            int channel = XmlConvert.ToInt32(param[2]);
            if (bFromMaster)
                channel--;
            float vol = 1;
            double volDB = XmlConvert.ToDouble(param[3]);
            // The value is clamped to a level: below -60 dB gives 0, and above 0 dB gives 1. In
            // between, DBToLevel computes 10^(dB/20), so -6 dB gives about 0.501.
            if (volDB < -60)
                vol = 0;
            else if (volDB > 0)
                vol = 1;
            else
                vol = (float)Un4seen.Bass.Utils.DBToLevel(volDB, 1.0);
            ResVolumedB = new List<string>() { Name, "ResVolumedB" };
            ResVolumedB.Add(XmlConvert.ToString(vol));
            {
                string text;
                if (channel < CountOfOutputs && channel >= 0)
                {
                    if (vol <= 1 && vol >= 0)
                    {
                        Un4seen.Bass.Bass.BASS_ChannelSetAttribute(_output[channel], Un4seen.Bass.BASSAttribute.BASS_ATTRIB_VOL, vol);
                        _volumePuffer[channel] = vol;
                        OnGUIEvent(ResVolumedB);
                        return true;
                    }
                    else
                    {
                        text = "ungültiger Lautstärkewert, Wertebereich 0.0 - 4.0";
                        text = iSObjects.Net.Slash.QSlash(text);
                        OnEvent("Nack/" + text);
                        return false;
                    }
                }
                else
                {
                    text = "nicht vorhandener Ausgang, Wertebereich 1 - ";
                    text = iSObjects.Net.Slash.QSlash(text);
                    OnEvent("Nack/" + text);
                    return false;
                }
            }
            // End of method body.
        }
        #endregion
        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool SetMute(List<string> param, bool bFromMaster)
        {
            // Begin of method body.
            if (param.Count <= 1)
                return false;
            // The mute reply gets the new state appended in whichever branch runs.
            ResMute = new List<string>() { Name, "ResMute" };
            int channel = XmlConvert.ToInt32(param[2]);
            if (bFromMaster)
                channel--;
            // The output range is checked before the two-argument form is inspected, so both forms
            // reject the same outputs.
            if (channel >= CountOfOutputs || channel < 0)
            {
                string text = "nicht vorhandener Ausgang, Wertebereich 1 - ";
                text = iSObjects.Net.Slash.QSlash(text);
                OnEvent("Nack/" + text);
                return false;
            }
            // With only name, command and output present, the mute state is toggled.
            if (param.Count <= 3)
            {
                if (!_muteState[channel])
                {
                    // Muting writes 0 to the channel volume but keeps _volumePuffer, so the level
                    // before the mute can be restored.
                    Un4seen.Bass.Bass.BASS_ChannelSetAttribute(_output[channel], Un4seen.Bass.BASSAttribute.BASS_ATTRIB_VOL, 0);
                    _muteState[channel] = true;
                    ResMute.Add(XmlConvert.ToString(_muteState[channel]));
                    OnGUIEvent(ResMute);
                    return true;
                }
                else
                {
                    // Unmuting applies the buffered level, which is the last volume accepted by
                    // SetVolume or SetVolumedB.
                    Un4seen.Bass.Bass.BASS_ChannelSetAttribute(_output[channel], Un4seen.Bass.BASSAttribute.BASS_ATTRIB_VOL, _volumePuffer[channel]);
                    _muteState[channel] = false;
                    ResMute.Add(XmlConvert.ToString(_muteState[channel]));
                    OnGUIEvent(ResMute);
                    return true;
                }
            }
            // With an explicit bool, the state is set directly, even if it already has that value.
            if (XmlConvert.ToBoolean(param[3]))
            {
                Un4seen.Bass.Bass.BASS_ChannelSetAttribute(_output[channel], Un4seen.Bass.BASSAttribute.BASS_ATTRIB_VOL, 0);
                _muteState[channel] = true;
                ResMute.Add(XmlConvert.ToString(_muteState[channel]));
                OnGUIEvent(ResMute);
                return true;
            }
            else
            {
                Un4seen.Bass.Bass.BASS_ChannelSetAttribute(_output[channel], Un4seen.Bass.BASSAttribute.BASS_ATTRIB_VOL, _volumePuffer[channel]);
                _muteState[channel] = false;
                ResMute.Add(XmlConvert.ToString(_muteState[channel]));
                OnGUIEvent(ResMute);
                return true;
            }
            // End of method body.
        }
        #endregion
        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool GetVolume(List<string> param, bool bFromMaster)
        {
            // Begin of method body.
            if (param.Count <= 1)
                return false;
            int channel = XmlConvert.ToInt32(param[2]);
            if (bFromMaster)
                channel--;
            {
                string text;
                if (channel < CountOfOutputs && channel >= 0)
                {
                    // Reports the buffered level, not the muted attribute, shifted back to 1-based
                    // and printed with four decimals. Example: "Volume/2/0.5000".
                    OnEvent("Volume/" + XmlConvert.ToString(channel + 1) + "/" + _volumePuffer[channel].ToString("0.0000", CultureInfo.InvariantCulture));
                    return true;
                }
                else
                {
                    text = "nicht vorhandener Ausgang, Wertebereich 1 - ";
                    text = iSObjects.Net.Slash.QSlash(text);
                    OnEvent("Nack/" + text);
                    return false;
                }
            }
            // End of method body.
        }
        #endregion
        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool GetVolumedB(List<string> param, bool bFromMaster)
        {
            // Begin of method body.
            if (param.Count <= 1)
                return false;
            int channel = XmlConvert.ToInt32(param[2]);
            if (bFromMaster)
                channel--;
            {
                double volDB;
                string text;
                if (channel < CountOfOutputs && channel >= 0)
                {
                    // Converts the buffered level to dB: 0.5 gives 20*log10(0.5) = -6.0206.
                    volDB = 20 * Math.Log10((double)_volumePuffer[channel] / 1);
                    // A level of 0 gives negative infinity, so results are floored at -60, the
                    // same lower limit SetVolumedB uses.
                    if (volDB < -60)
                        volDB = -60;
                    OnEvent("VolumedB/" + XmlConvert.ToString(channel + 1) + "/" + volDB.ToString("0.0000", CultureInfo.InvariantCulture));
                    return true;
                }
                else
                {
                    text = "nicht vorhandener Ausgang, Wertebereich 1 - ";
                    text = iSObjects.Net.Slash.QSlash(text);
                    OnEvent("Nack/" + text);
                    return false;
                }
            }
            // End of method body.
        }
        #endregion
        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool GetMute(List<string> param, bool bFromMaster)
        {
            // Begin of method body.
            if (param.Count <= 1)
                return false;
            int channel = XmlConvert.ToInt32(param[2]);
            if (bFromMaster)
                channel--;
            {
                string text;
                if (channel < CountOfOutputs && channel >= 0)
                {
                    // Uppercase TRUE and FALSE are sent here, while the GUI reply and Save use
                    // lowercase XmlConvert text.
                    OnEvent("Mute/" + XmlConvert.ToString(channel + 1) + "/" + (_muteState[channel] ? "TRUE" : "FALSE"));
                    return true;
                }
                else
                {
                    text = "nicht vorhandener Ausgang, Wertebereich 1 - ";
                    text = iSObjects.Net.Slash.QSlash(text);
                    OnEvent("Nack/" + text);
                    return false;
                }
            }
            // End of method body.
        }
        #endregion
        // End of protected methods to gather all class functions.
    }
}
