/*
 * Builds an N-by-M audio matrix out of BASS mixer streams. Each input is a decoding mono mixer
 * stream that is split into one split stream per output. Each output is a decoding mixer stream
 * that sums the split streams of its column. A crosspoint's gain is the volume attribute of its
 * split stream, and an output's gain is the volume attribute of its output mixer. Gains are also
 * remembered in float buffers, so muting can write 0 and unmuting can restore the remembered
 * value. Command handlers get a list of the form unit name, command name, then arguments, and
 * convert 1-based channel numbers to 0-based indexes. Save writes the buffers to XML, Load replays
 * them through the same setters, and GetConfig replays them to the GUI.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace dorvoVel.Core
{
    /// <summary>
    /// Keeps three parallel views of each crosspoint: the BASS split handle, the remembered linear
    /// gain and the mute flag. Every setter keeps these consistent by touching the BASS attribute
    /// only when the crosspoint or output is not muted.
    /// </summary>
    internal class MatrixMixer : AudioUnitBase
    {
        // Array zum speichern der Eingangs-Mixerkanäle
        private int[] _input;
        // Array zum speichern der Ausgangs-Mixerkanäle
        private int[] _output;
        /// <summary>
        /// ZwischenArray von Output für OutputMute
        /// </summary>
        private bool[] _muteStateOutput;
        /// <summary>
        /// Last accepted linear gain (0 to 1) per output, indexed 0-based. It is kept while the
        /// output is muted and written back to the output mixer on unmute.
        /// </summary>
        private float[] _outputVolumePuffer;
        //Array zum speichern der Splits
        int[,] _tempStreams;
        /// <summary>
        /// True means the split's volume attribute is held at 0. Every crosspoint starts muted, so
        /// a new matrix passes no signal until crosspoints are unmuted.
        /// </summary>
        bool[,] _muteState;
        // "Puffer" für die gesetzten Lautstärken
        float[,] _volumePuffer;
        /// <summary>
        /// Only a default; the constructor overwrites it with the sample rate passed in, which is
        /// used for every input and output mixer.
        /// </summary>
        int _samplerate = 48000;
        /// <summary>
        /// Each Res* list is rebuilt on every call that uses it and handed to OnGUIEvent. The field
        /// only holds the last message sent.
        /// </summary>
        List<String> ResSetVolumeCrosspoint;
        List<String> ResSetMuteCrosspoint;
        List<String> ResSetUnMuteCrosspoint;
        List<string> ResSetVolumeCrosspointdB;
        List<string> ResSetOutputMute;
        List<string> ResSetOutputUnMute; 
        /// <summary>
        /// Also reused by GetConfig, which sends it under the different command name
        /// "ResSetOutputVolume".
        /// </summary>
        List<string> ResSetVolumeOutputMixer;
        List<string> ResSetVolumeOutputMixerdB; 
       /// <summary>
       /// The creation order matters. Input mixers are created first, then their splits, then the
       /// output mixers, because each output mixer needs the split handles of its column before it
       /// can add them as sources. Commands and events are registered last.
       /// </summary>
       internal MatrixMixer(string name, int samplerate, int numInChans, int numOutChans)
            : base(name)
        {
            _samplerate = samplerate;
            this.CountOfInputs = numInChans;
            this.CountOfOutputs = numOutChans;
            Type = "MatrixMixer";
            // The arrays are sized once here. DestroyUnit later sets the counts to zero, but it
            // does not shrink these arrays.
            _input = new int[CountOfInputs];
            _output = new int[CountOfOutputs];
            _tempStreams = new int[CountOfInputs, CountOfOutputs];
            _muteState = new bool[CountOfInputs, CountOfOutputs];
            _volumePuffer = new float[CountOfInputs, CountOfOutputs];
            _outputVolumePuffer = new float[CountOfOutputs];
            _muteStateOutput = new bool[CountOfOutputs];
            // BASS-MixerEingangsKanäle anlegen
            for (int i = 0; i < CountOfInputs; i++)
            {
                // Mono, float, decode-only mixer. Its PinHandle gets the 1-based number i + 1, so
                // Streams holds all input pins first, followed by all output pins.
                _input[i] = Un4seen.Bass.AddOn.Mix.BassMix.BASS_Mixer_StreamCreate(_samplerate, 1, Un4seen.Bass.BASSFlag.BASS_SAMPLE_FLOAT | Un4seen.Bass.BASSFlag.BASS_MIXER_RESUME | Un4seen.Bass.BASSFlag.BASS_STREAM_DECODE);
                // PinHandle mit der Streamnummer erzeugen
                Streams.Add(new PinHandle(Name, (i + 1), PinTyp.In, _input[i]));
                // The input channel is locked while its splits are created and unlocked after the
                // inner loop, so the splits are not created while the channel is being processed.
                Un4seen.Bass.Bass.BASS_ChannelLock(_input[i], true);

                for (int j = 0; j < CountOfOutputs; j++)
                {
                    //Beim Anlegen der Splits sollte auch dafür gesorgt werden, das beim auftreten von Fehlern eine entsprechende
                    //Fehlermeldung ausgegeben wird.
                    try
                    {
                        // Each split is a separate reader of the same input mixer. The catch
                        // replaces any exception with one fixed message.
                        _tempStreams[i, j] = Un4seen.Bass.AddOn.Mix.BassMix.BASS_Split_StreamCreate(_input[i], Un4seen.Bass.BASSFlag.BASS_SAMPLE_FLOAT | Un4seen.Bass.BASSFlag.BASS_STREAM_DECODE, null);
                    }
                    catch
                    {
                        throw new Exception("MatrixFehler Split StreamCreate");
                    }
                    // A new crosspoint is silent (volume 0, mute flag true) but remembers gain 1.
                    // For example, unmuting crosspoint 1/1 on a fresh matrix writes 1.0 to its
                    // split.
                    Un4seen.Bass.Bass.BASS_ChannelSetAttribute(_tempStreams[i, j], Un4seen.Bass.BASSAttribute.BASS_ATTRIB_VOL, 0f);
                    _volumePuffer[i, j] = 1f;
                    _muteState[i, j] = true;
                }
                Un4seen.Bass.Bass.BASS_ChannelLock(_input[i], false);
            }

            // BASS-MixerAusgangsKanäle anlegen
            for (int l = 0; l < CountOfOutputs; l++)
            {
                _output[l] = Un4seen.Bass.AddOn.Mix.BassMix.BASS_Mixer_StreamCreate(_samplerate, 1, Un4seen.Bass.BASSFlag.BASS_SAMPLE_FLOAT | Un4seen.Bass.BASSFlag.BASS_MIXER_RESUME | Un4seen.Bass.BASSFlag.BASS_STREAM_DECODE);
                // Outputs start unmuted with remembered gain 1. The output stream's volume
                // attribute is not set here, so it keeps BASS's default of full volume.
                _outputVolumePuffer[l] = 1f;
                _muteStateOutput[l] = false;
                // PinHandle mit der Streamnummer erzeugen
               Streams.Add(new PinHandle(Name, (l + 1), PinTyp.Out, _output[l]));
                // The output mixer is locked while its sources are added, in the same way the
                // inputs are locked around split creation.
                Un4seen.Bass.Bass.BASS_ChannelLock(_output[l], true);

                for (int n = 0; n < CountOfInputs; n++)
                {
                    // Adds split [n, l] from every input n, which makes output l the sum of column
                    // l. For example, with 2 inputs and 3 outputs, output 2 mixes
                    // _tempStreams[0,1] and _tempStreams[1,1].
                    Un4seen.Bass.AddOn.Mix.BassMix.BASS_Mixer_StreamAddChannel(_output[l], _tempStreams[n, l], Un4seen.Bass.BASSFlag.BASS_DEFAULT);
                }
                Un4seen.Bass.Bass.BASS_ChannelLock(_output[l], false);

            }
            
            // Each entry gives the command name, its argument pattern, its help text, a flag and
            // its handler. The two SetMute entries share one handler, which tells them apart by
            // argument count: explicit state versus toggle.
            Commands.Add(new ASCommand(null, "Destroy", "", "Zerstört den Splitter", false, MatrixMixer_Destroy));
            Commands.Add(new ASCommand(null, "Reset", "", ResManager.GetCmdHelp("MatrixMixer_Reset"), true, MatrixMixer_Reset));
            Commands.Add(new ASCommand(null, "SetVolumeCrosspoint", "/[INTEGER]/[INTEGER]/[FLOAT]", ResManager.GetCmdHelp("MatrixMixer_SetVolumeCrosspoint"), true, SetVolumeCrosspoint));
            Commands.Add(new ASCommand(null, "SetVolumeCrosspointdB", "/[INTEGER]/[INTEGER]/[FLOAT]", ResManager.GetCmdHelp("MatrixMixer_SetVolumeCrosspointdB"), true, SetVolumeCrosspointdB));
            Commands.Add(new ASCommand(null, "SetVolume", "/[INTEGER]/[FLOAT]", ResManager.GetCmdHelp("Gen_SetVolume"), true, SetVolume));
            Commands.Add(new ASCommand(null, "SetVolumedB", "/[INTEGER]/[FLOAT]", ResManager.GetCmdHelp("Gen_SetVolumedB"), true, SetVolumedB));
            Commands.Add(new ASCommand(null, "SetMuteCrosspoint", "/[INTEGER]/[INTEGER]", ResManager.GetCmdHelp("MatrixMixer_SetMuteCrosspoint"), true, SetMuteCrosspoint));
            Commands.Add(new ASCommand(null, "SetUnMuteCrosspoint", "/[INTEGER]/[INTEGER]", ResManager.GetCmdHelp("MatrixMixer_SetUnMuteCrosspoint"), true, SetUnMuteCrosspoint));
            Commands.Add(new ASCommand(null, "SetMute", "/[INTEGER]/[BOOL]", ResManager.GetCmdHelp("Gen_SetMute"), true, SetMute));
            Commands.Add(new ASCommand(null, "SetMute", "/[INTEGER]", ResManager.GetCmdHelp("Gen_SetMuteTog"), true, SetMute));
            Commands.Add(new ASCommand(null, "GetVolumeCrosspoint", "/[INTEGER]/[INTEGER]", ResManager.GetCmdHelp("MatrixMixer_GetVolumeCrosspoint"), true, GetVolumeCrosspoint));
            Commands.Add(new ASCommand(null, "GetVolumeCrosspointdB", "/[INTEGER]/[INTEGER]", ResManager.GetCmdHelp("MatrixMixer_GetVolumeCrosspoint"), true, GetVolumeCrosspointdB));
            Commands.Add(new ASCommand(null, "GetMuteCrosspoint", "/[INTEGER]/[INTEGER]", ResManager.GetCmdHelp("MatrixMixer_GetMuteCrosspoint"), true, GetMuteCrosspoint));
            Commands.Add(new ASCommand(null, "GetVolume", "/[INTEGER]", ResManager.GetCmdHelp("Gen_GetVolume"), true, GetVolume));
            Commands.Add(new ASCommand(null, "GetVolumedB", "/[INTEGER]", ResManager.GetCmdHelp("Gen_GetVolumedB"), true, GetVolumedB));
            Commands.Add(new ASCommand(null, "GetMute", "/[INTEGER]", ResManager.GetCmdHelp("Gen_GetMute"), true, GetMute));
            Commands.Add(new ASCommand(null, "GetConfig", "", "Kommando für die Gui", false, GetConfig));
            // These event names are the prefixes of the strings the Get handlers pass to OnEvent.
            // Nack carries the error texts built by every handler when the call came from the
            // master.
            Events.Add(new ASEventArgs.ASEvent(null, "VolumeCrosspoint", "/[INTEGER]/[INTEGER]/[FLOAT]", ResManager.GetEvtHelp("MatrixMixer_CrosspointVolumeResp")));
            Events.Add(new ASEventArgs.ASEvent(null, "VolumeCrosspointdB", "/[INTEGER]/[INTEGER]/[FLOAT]", ResManager.GetEvtHelp("MatrixMixer_CrosspointVolumedBResp")));
            Events.Add(new ASEventArgs.ASEvent(null, "Volume", "/[INTEGER]/[FLOAT]", ResManager.GetEvtHelp("Gen_VolumeResp")));
            Events.Add(new ASEventArgs.ASEvent(null, "VolumedB", "/[INTEGER]/[FLOAT]", ResManager.GetEvtHelp("Gen_VolumedBResp")));
            Events.Add(new ASEventArgs.ASEvent(null, "MuteCrosspoint", "/[INTEGER]/[INTEGER]/[BOOL]", ResManager.GetEvtHelp("MatrixMixer_CrosspointMuteResp")));
            Events.Add(new ASEventArgs.ASEvent(null, "Mute", "/[INTEGER]/[BOOL]", ResManager.GetEvtHelp("Gen_MuteResp")));
            Events.Add(new ASEventArgs.ASEvent(null, "Nack", "/[STRING]", ResManager.GetEvtHelp("Gen_NAckResp")));
        }
        /// <summary>
        /// After the base data, writes one Crosspoint element per pair in input-major order with
        /// 1-based In and Out numbers, then one OutputMixer element per output. For example, a 2x2
        /// matrix writes 1/1, 1/2, 2/1, 2/2. Volumes are linear gains from the buffers, so a muted
        /// crosspoint still saves its remembered gain. XmlConvert writes numbers
        /// culture-invariantly and booleans as lowercase true/false.
        /// </summary>
        internal override void Save(XmlElement Config)
        {
           base.Save(Config);

           XmlAttribute attr; 
           for (int i = 1; i <= CountOfInputs; i++)
           {
               for (int j = 1; j <= CountOfOutputs; j++)
               {
                   XmlElement ele = Config.OwnerDocument.CreateElement("Crosspoint");
                   ele.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("In")); attr.Value = XmlConvert.ToString(i);
                   ele.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Out")); attr.Value = XmlConvert.ToString(j);
                   ele.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Volume")); attr.Value = XmlConvert.ToString(_volumePuffer[i - 1, j - 1]);
                   ele.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Mute")); attr.Value = XmlConvert.ToString(_muteState[i - 1, j - 1]);
                   Config.AppendChild(ele);
               }
           }

           for (int k = 1; k <= CountOfOutputs; k++)
           {
               XmlElement ele = Config.OwnerDocument.CreateElement("OutputMixer");
               ele.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Out")); attr.Value= XmlConvert.ToString(k);
               ele.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Volume")); attr.Value = XmlConvert.ToString(_outputVolumePuffer[k-1]);
               ele.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Mute")); attr.Value = XmlConvert.ToString(_muteStateOutput[k-1]);
               Config.AppendChild(ele);
           }
        }
        /// <summary>
        /// Replays saved elements through the ordinary setters with bFromMaster false, so invalid
        /// values fail silently without a Nack. The first failure aborts loading, and elements
        /// applied before it remain applied. The return value of base.Load is not used.
        /// </summary>
        internal override bool Load(XmlElement Config, List<string> LoadProtocol)
        {
            base.Load(Config, LoadProtocol);

            foreach (XmlNode ele in Config.SelectNodes("OutputMixer"))
            {
                // Volume is restored before mute. If the output is currently muted, SetVolume only
                // updates the buffer, and the following SetMute false writes that buffered gain to
                // the stream.
                List<string> parms = new List<string>(){Name, "SetVolume"};
                parms.Add( ele.Attributes["Out"].Value);
                parms.Add(ele.Attributes["Volume"].Value);
                if (!SetVolume(parms,false))
                    return false;

                List<string> parms2 = new List<string>() { Name, "SetMute" };
                parms2.Add( ele.Attributes["Out"].Value);
                // XmlConvert.ToBoolean only accepts lowercase true/false (or 1/0), so the text is
                // lowercased first. Passing four entries makes SetMute apply this explicit state
                // instead of toggling.
                parms2.Add(ele.Attributes["Mute"].Value.ToLower());
                if (!SetMute(parms2,false))
                    return false;

            }

            foreach (XmlNode ele in Config.SelectNodes("Crosspoint"))
            {
                // The gain is set before the mute state for the same reason as for outputs. On a
                // muted crosspoint it is only buffered, and SetUnMuteCrosspoint then writes the
                // buffered gain to the split.
                List<string> parms = new List<string>() { Name, "SetVolumeCrosspoint" };
                parms.Add(ele.Attributes["In"].Value);
                parms.Add(ele.Attributes["Out"].Value);
                parms.Add(ele.Attributes["Volume"].Value);
                if (!SetVolumeCrosspoint(parms,false))
                    return false;

                // Chooses between the mute and unmute commands, because crosspoints have no single
                // command that takes a boolean.
                if (XmlConvert.ToBoolean(ele.Attributes["Mute"].Value.ToLower()))
                {
                    List<string> parms2 = new List<string>() { Name, "SetMuteCrosspoint" };
                    parms2.Add(ele.Attributes["In"].Value);
                    parms2.Add(ele.Attributes["Out"].Value);

                    if (!SetMuteCrosspoint(parms2,false))
                        return false;
                }
                else
                {
                    List<string> parms2 = new List<string>() { Name, "SetUnMuteCrosspoint" };
                    parms2.Add(ele.Attributes["In"].Value);
                    parms2.Add(ele.Attributes["Out"].Value);
                    if (!SetUnMuteCrosspoint(parms2,false))
                        return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Fordert die Lautstärke eines Crosspoints zurück
        /// 
        /// </summary>
        /// <param name="In">Eingang</param>
        /// <param name="Out">Ausgang</param>
        /// <example>"GET /Mix1/GetVolumeCrosspoint/1/1"</example>
        /// <returns>"VolumeCrosspoint/1/1/0.5" bzw<BR/>
        /// "Nack/Unzulässiger Ein-Ausgang, Wertebereich 1-4"</returns>
        /// <remarks>
        /// Der Wert liegt zwischen 0 und 1
        /// </remarks>
        private bool GetVolumeCrosspoint(List<string> param, bool bFromMaster)
        {
            // Lists with at most two entries carry no arguments and are rejected without a Nack.
            if (param.Count <= 2)
                return false;
            int In = XmlConvert.ToInt32(param[2]);
            int Out = XmlConvert.ToInt32(param[3]);
            // Converts the 1-based numbers from the command to array indexes. For example, "/1/1"
            // becomes [0,0], and "/0/1" fails the range check below.
            int AbsPinIn = In;
            int AbsPinOut = Out;
            AbsPinIn--;
            AbsPinOut--;
            if (AbsPinIn < 0 || AbsPinOut < 0 || AbsPinIn >= CountOfInputs || AbsPinOut >= CountOfOutputs)
            {
                if (bFromMaster)
                {
                    // The Nack text states the input and output counts. It goes through QSlash
                    // before being appended after "Nack/".
                    string s = "Unzulässiger Ein-Ausgang, Wertebereich " + CountOfInputs + " - " + CountOfOutputs;
                    s = iSObjects.Net.Slash.QSlash(s);
                    OnEvent("Nack/" + s);
                }
                return false;
            }
            // Reports the remembered gain even while the crosspoint is muted. The value is
            // formatted with four decimals and an invariant culture, so the separator is always a
            // point, for example "VolumeCrosspoint/1/1/0.5000".
            OnEvent("VolumeCrosspoint/" + XmlConvert.ToString(In) + "/" + XmlConvert.ToString(Out) + "/" + _volumePuffer[AbsPinIn, AbsPinOut].ToString("0.0000", CultureInfo.InvariantCulture));
            return true;
        }
        private bool GetVolumeCrosspointdB(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 2)
                return false;
            int In = XmlConvert.ToInt32(param[2]);
            int Out = XmlConvert.ToInt32(param[3]);
            int AbsPinIn = In;
            int AbsPinOut = Out;
            AbsPinIn--;
            AbsPinOut--;
            if (AbsPinIn < 0 || AbsPinOut < 0 || AbsPinIn >= CountOfInputs || AbsPinOut >= CountOfOutputs)
            {
                if (bFromMaster)
                {
                    string s = "Unzulässiger Ein-Ausgang, Wertebereich " + CountOfInputs + " - " + CountOfOutputs;
                    s = iSObjects.Net.Slash.QSlash(s);
                    OnEvent("Nack/" + s);
                }
                return false;
            }
            // Converts the linear gain to dB relative to 1, so 1 gives 0 and 0.5 gives about
            // -6.02. Results below -60, including those from very small or zero gains, are
            // reported as -60.
            float result = (float)(Un4seen.Bass.Utils.LevelToDB(_volumePuffer[AbsPinIn, AbsPinOut],1)) ;
            if (result<-60) result = -60;
            OnEvent("VolumeCrosspointdB/" + XmlConvert.ToString(In) + "/" + XmlConvert.ToString(Out) + "/" + result.ToString("0.0000", CultureInfo.InvariantCulture));
            return true;
        }

        /// <summary>
        /// ermittelt die Mixlautstärke 
        /// </summary>
        /// <param name="Out">Ausgang, Wertebereich 1 - 6</param>
        /// <example>"GET /Matrix/Mix1/GetVolume/1"</example>
        /// <returns>Volume/[INTEGER]/[FLOAT]</returns>
        /// <remarks>
        /// Gibt die Lautstärke zurück. Die Angabe liegt zwischen 0 und 1.
        /// </remarks>
        private bool GetVolume(List<string> param, bool bFromMaster)
        {
            // Only an empty or single-entry list is rejected here; the output number is read from
            // the third entry.
            if (param.Count <=1)
                return false;
            int Out = XmlConvert.ToInt32(param[2]);
         
            int AbsPinOut = Out;
            AbsPinOut--;
            if (AbsPinOut < 0 || AbsPinOut >= CountOfOutputs)
            {
                if (bFromMaster)
                {
                    string s = "Unzulässiger Ausgang, Wertebereich 1 - " + CountOfOutputs;
                    s = iSObjects.Net.Slash.QSlash(s);
                    OnEvent("Nack/" + s);
                }
                return false;
            }
            // Reports the buffered output gain, which stays unchanged while the output is muted.
            OnEvent("Volume/" + XmlConvert.ToString(Out) + "/" + _outputVolumePuffer[AbsPinOut].ToString("0.0000", CultureInfo.InvariantCulture));
            return true;
        }
        /// <summary>
        /// ermittelt die Mixlautstärke in dB
        /// </summary>
        /// <param name="Out">Ausgang, Wertebereich 1 - 6</param>
        /// <example>"GET /Matrix/Mix1/GetVolumedB/1"</example>
        /// <returns>VolumedB/[INTEGER]/[FLOAT]</returns>
        /// <remarks>
        /// Gibt die Lautstärke in dB zurück. Die Angabe liegt zwischen -60 und 0.
        /// </remarks>
        private bool GetVolumedB(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 1)
                return false;
            int Out = XmlConvert.ToInt32(param[2]);

            int AbsPinOut = Out;
            AbsPinOut--;
            if (AbsPinOut < 0 || AbsPinOut >= CountOfOutputs)
            {
                if (bFromMaster)
                {
                    string s = "Unzulässiger Ausgang, Wertebereich 1 - " + CountOfOutputs;
                    s = iSObjects.Net.Slash.QSlash(s);
                    OnEvent("Nack/" + s);
                }
                return false;
            }
            // Same conversion as for crosspoints. For example, a gain of 0.25 gives about -12.04
            // dB, and anything under -60 is reported as -60.
            float result = (float)(Un4seen.Bass.Utils.LevelToDB(_outputVolumePuffer[AbsPinOut],1));
            if (result < -60) result = -60;
            OnEvent("VolumedB/" + XmlConvert.ToString(Out) + "/" + (result).ToString("0.0000", CultureInfo.InvariantCulture));
            return true;
        }
        /// <summary>
        /// ermittelt den Mutestate eines Mixer-Crosspoints 
        /// </summary>
        /// <param name="In">Eingang, Wertebereich 1 - 6</param>
        /// <param name="Out">Ausgang, Wertebereich 1 - 6</param>
        /// <example>"GET /Matrix/Mix1/GetMuteCrosspoint/1/1"</example>
        /// <returns>"MuteCrosspoint/1/1/TRUE" bzw<BR/>
        /// "Nack/Unzulässiger Ein-Ausgang, Wertebereich 1-4"</returns>
        /// <remarks>
        /// Gibt den Mutestate zurück.
        /// </remarks>
        private bool GetMuteCrosspoint(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 2)
                return false;
            int In = XmlConvert.ToInt32(param[2]);
            int Out = XmlConvert.ToInt32(param[3]);
            int AbsPinIn = In;
            int AbsPinOut = Out;
            AbsPinIn--;
            AbsPinOut--;
            if (AbsPinIn < 0 || AbsPinOut < 0 || AbsPinIn >= CountOfInputs || AbsPinOut >= CountOfOutputs)
            {
                if (bFromMaster)
                {
                    string s = "Unzulässiger Ein-Ausgang, Wertebereich " + CountOfInputs + " - " + CountOfOutputs;
                    s = iSObjects.Net.Slash.QSlash(s);
                    OnEvent("Nack/" + s);
                }
                return false;
            }
            // Uses uppercase TRUE/FALSE, unlike the lowercase values that XmlConvert produces in
            // GUI messages and saved files.
            OnEvent("MuteCrosspoint/" + XmlConvert.ToString(In) + "/" + XmlConvert.ToString(Out) + "/" + ((_muteState[AbsPinIn, AbsPinOut]) ? "TRUE" : "FALSE"));
            return true;
        }
        /// <summary>
        /// ermittelt den Mutestate eines Mixer-Ausgangs 
        /// </summary>
        /// <param name="Out">Ausgang, Wertebereich 1 - 6</param>
        /// <example>"/Matrix/Mix1/GetMute/1"</example>
        /// <returns>Mute/[INTEGER]/[BOOL]</returns>
        /// <remarks>
        /// Gibt den Mute zurück.
        /// </remarks>
        private bool GetMute(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 1)
                return false;
            int Out = XmlConvert.ToInt32(param[2]);

            int AbsPinOut = Out;
            AbsPinOut--;
            if (AbsPinOut < 0 || AbsPinOut >= CountOfOutputs)
            {
                if (bFromMaster)
                {
                    string s = "Unzulässiger Ausgang, Wertebereich 1 - " + CountOfOutputs;
                    s = iSObjects.Net.Slash.QSlash(s);
                    OnEvent("Nack/" + s);
                }
                return false;
            }
            // Reports the output mute flag. Muting never changes the buffered gain, so GetVolume
            // still shows the pre-mute value.
            OnEvent("Mute/" + XmlConvert.ToString(Out) + "/" + ((_muteStateOutput[AbsPinOut]) ? "TRUE" : "FALSE"));
            return true; ;
        }


        /// <summary>
        /// Zerstört den Mixer
        /// </summary>
        /// <example>/Mix1/Destroy</example>
        private bool MatrixMixer_Destroy(List<string> param, bool bFromMaster)
        {
            // Leaves teardown to the inherited Dispose and returns true regardless.
            Dispose();
            return true;
        }

        /// <summary>
        /// gibt den Erzeugten MatrixMixer wieder frei
        /// </summary>
        protected override bool DestroyUnit()
        {
            // Frees every input and output mixer handle recorded as a pin in Streams and disposes
            // the pins. The splits are not in Streams, so they are freed separately in the loop
            // below.
            for (int i = 0; i < Streams.Count; i++)
            {
                if (Streams[i] != null)
                {
                    Un4seen.Bass.Bass.BASS_StreamFree(Streams[i].StreamID);
                    Streams[i].Dispose();
                }
            }
            Streams.Clear();
            for (int i = 0; i < CountOfInputs; i++)
            {
                for (int j = 0; j < CountOfOutputs; j++)
                {
                    Un4seen.Bass.Bass.BASS_StreamFree(_tempStreams[i, j]);
                    // Zeroed handles make the non-zero checks in the volume setters fail for these
                    // crosspoints.
                    _tempStreams[i, j] = 0;
                }
            }
            // With both counts at zero, the range checks in every command that checks them reject
            // any channel number afterwards.
            CountOfInputs = 0;
            CountOfOutputs = 0;

            return true;
        }
        /// <summary>
        /// Planeinheit stoppen
        /// </summary>
        /// <returns>Erfolg</returns>
        protected override bool Stop()
        {
            // Returns true without touching any stream.
            return true;
        }
   
        /// <summary>
        /// Löscht alle Zwischenparameter bevor geladen wird.
        /// </summary>
        protected override void ClearParameter()
        {
           
        }
        protected override void StartUpdate()
        {
         
        }
        /// <summary>
        /// immer dann wenn der update-Timer gestandet wird...
        /// </summary>
        protected override void StopUpdate()
        {
         
        }

        /// <summary>
        /// Reset des Matrix-Mixers setzt den Routing zurück
        /// </summary>
        /// <returns>True wenn Erfolgreich</returns>
        private bool MatrixMixer_Reset(List<string> param, bool bFromMaster)
        {
            for (int i = 0; i < CountOfInputs; i++)
            {
                // Calls the split reset once per input mixer handle. Remembered gains, mute flags
                // and routing stay as they are.
                Un4seen.Bass.AddOn.Mix.BassMix.BASS_Split_StreamReset(_input[i]);
            }
            return true;
        }
        /// <summary>
        /// Stummschalten eines Mixer-Crosspoints 
        /// </summary>
        /// <param name="param">In, </param>
        /// <returns>True wenn Erfolgreich</returns>
        private bool SetMuteCrosspoint(List<string> param, bool bFromMaster)
        {
            // The response list is built before validation. Only a completely empty list counts as
            // a malformed command here.
            ResSetMuteCrosspoint = new List<string>() { Name, "ResSetMuteCrosspoint"};
            if (param.Count <= 0)
            {
                if (bFromMaster)
                {
                    string s = "Befehlsform nicht korrekt";
                    s = iSObjects.Net.Slash.QSlash(s);
                    OnEvent("Nack/" + s);
                }
                return false;
            }
            int In = XmlConvert.ToInt32(param[2]);
            int Out = XmlConvert.ToInt32(param[3]);
            // The response carries the numbers as re-serialized integers, so an argument such as
            // "01" is echoed as "1".
            ResSetMuteCrosspoint.Add(XmlConvert.ToString(In));
            ResSetMuteCrosspoint.Add(XmlConvert.ToString(Out));
            In--;
            Out--;
            if (In < 0 || Out < 0 || In >= CountOfInputs || Out >= CountOfOutputs)
            {
                if (bFromMaster)
                {
                    string s = "Unzulässiger Ein-Ausgang, Wertebereich " + CountOfInputs + " - " + CountOfOutputs;
                    s = iSObjects.Net.Slash.QSlash(s);
                    OnEvent("Nack/" + s);
                }
                return false;
            }
            // Writes volume 0 to the split but keeps _volumePuffer, so a later unmute restores the
            // gain. If BASS refuses, the method returns false without a Nack and the mute flag is
            // unchanged. Muting an already muted crosspoint just writes 0 again.
            if (!Un4seen.Bass.Bass.BASS_ChannelSetAttribute(_tempStreams[In, Out], Un4seen.Bass.BASSAttribute.BASS_ATTRIB_VOL, 0))
            { return false; }
            _muteState[In, Out] = true;
            OnGUIEvent(ResSetMuteCrosspoint);
            return true;
        }
        /// <summary>
        /// UnStummschalten eines Mixer-Crosspoints 
        /// </summary>
        /// <param name="param">In,</param>
        /// <returns>True wenn Erfolgreich</returns>
        private bool SetUnMuteCrosspoint(List<string> param, bool bFromMaster)
        {
            ResSetUnMuteCrosspoint = new List<string>() { Name, "ResSetUnMuteCrosspoint" };
            if (param.Count <= 0)
            {
                if (bFromMaster)
                {
                    string s = "Befehlsform nicht korrekt";
                    s = iSObjects.Net.Slash.QSlash(s);
                    OnEvent("Nack/" + s);
                }
                return false;
            }
            int In = XmlConvert.ToInt32(param[2]);
            int Out = XmlConvert.ToInt32(param[3]);
            ResSetUnMuteCrosspoint.Add(XmlConvert.ToString(In));
            ResSetUnMuteCrosspoint.Add(XmlConvert.ToString(Out));
            In--;
            Out--;
            if (In < 0 || Out < 0 || In >= CountOfInputs || Out >= CountOfOutputs)
            {
                if (bFromMaster)
                {
                    string s = "Unzulässiger Ein-Ausgang, Wertebereich Eingang:" + CountOfInputs + ", Ausgang: " + CountOfOutputs;
                    s = iSObjects.Net.Slash.QSlash(s);
                    OnEvent("Nack/" + s);
                }
                return false;
            }
            // Restores the remembered gain. For example, if a gain of 0.5 was set while muted,
            // unmuting writes 0.5 to the split.
            if (!Un4seen.Bass.Bass.BASS_ChannelSetAttribute(_tempStreams[In, Out], Un4seen.Bass.BASSAttribute.BASS_ATTRIB_VOL, _volumePuffer[In,Out]))
            { return false; }
            _muteState[In, Out] = false;
            OnGUIEvent(ResSetUnMuteCrosspoint);
            return true;
        }
        /// <summary>
        /// Setzt die Lautstärke eines Mixer-Crosspoints 
        /// </summary>
        /// <param name="param">In, Out, Volume</param>
        /// <returns>True wenn Erfolgreich</returns>
        private bool SetVolumeCrosspoint(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 1)
            {
                if (bFromMaster)
                {
                    string s = "Befehlsform nicht korrekt";
                    s = iSObjects.Net.Slash.QSlash(s);
                    OnEvent("Nack/" + s);
                }
                return false;
            }
            // Unlike the mute responses, this response echoes the raw argument strings. The volume
            // text is added only after it passes the range check.
            ResSetVolumeCrosspoint = new List<string>() { Name, "ResSetVolumeCrosspoint" };
            int In = XmlConvert.ToInt32(param[2]);
            ResSetVolumeCrosspoint.Add(param[2]);
            In--;
            int Out = XmlConvert.ToInt32(param[3]);
            ResSetVolumeCrosspoint.Add(param[3]);
            Out--;
            if (In < 0 || Out < 0 || In >= CountOfInputs || Out >= CountOfOutputs)
            {
                if (bFromMaster)
                {
                    string s = "Unzulässiger Ein-Ausgang, Wertebereich Eingänge:" + CountOfInputs + ", Ausgänge: " + CountOfOutputs;
                    s = iSObjects.Net.Slash.QSlash(s);
                    OnEvent("Nack/" + s);
                }
                return false;
            }
            float volume = XmlConvert.ToSingle(param[4]);
            // The accepted range is 0 to 1 inclusive; values outside it are refused rather than
            // clamped.
            if (volume < 0f || volume > 1f)
            {
                if (bFromMaster)
                {
                    string s = "Unzulässiger Lautstärkewert, Wertebereich 0-1.0";
                    s = iSObjects.Net.Slash.QSlash(s);
                    OnEvent("Nack/" + s);
                }
                return false;
            }
            ResSetVolumeCrosspoint.Add(param[4]);

            // A zero handle only occurs after DestroyUnit.
            if (_tempStreams[In, Out] != 0)
            {
                // On a muted crosspoint the attribute stays at 0, and only the buffer and the GUI
                // change, so the new gain takes effect on unmute.
                if (!_muteState[In, Out])
                {
                    if (!Un4seen.Bass.Bass.BASS_ChannelSetAttribute(_tempStreams[In, Out], Un4seen.Bass.BASSAttribute.BASS_ATTRIB_VOL, volume))
                        return false;
                }
                _volumePuffer[In, Out] = volume;
                OnGUIEvent(ResSetVolumeCrosspoint);
                return true;
            }
            return false;
        }
        /// <summary>
        ///  Setzt die Lautstärke eines Mixer-Crosspoints in dB
        /// </summary>
        /// <param name="In">Eingang</param>
        /// <param name="Out">Ausgang</param>
        /// <param name="Volume">Gewünschte Lautstärke in dB</param>
        /// <example>/Mix1/SetVolumeCrosspointdB/1/1/-6"</example>
        /// <returns>"ResSetVolumeCrosspointdB/1/1/-6/"    bzw<BR/>
        /// "Nack/Unzulässiger Ein-Ausgang, Wertebereich 1-4" bzw<BR/> 
        /// "Nack/Befehlsform nicht korrekt"
        /// </returns>
        /// <remarks>
        /// Über die Parameter "In" wird der Mix-Eingangskanal angegeben, der laufen soll. Über die 
        /// Parameter "Out" wird der Ausgang des Mixers angegeben. "Volume" gibt die Lautstärke in dB an.
        /// Werte unter -60 dB schalten den Kanal stumm, Werte über 0 dB werden auf 0 dB begrenzt.</remarks>
        private bool SetVolumeCrosspointdB(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 1)
            {
                if (bFromMaster)
                {
                    string s = "Befehlsform nicht korrekt";
                    s = iSObjects.Net.Slash.QSlash(s);
                    OnEvent("Nack/" + s);
                }
                return false;
            }
            ResSetVolumeCrosspointdB = new List<string>() { Name, "ResSetVolumeCrosspointdB" };
            int In = XmlConvert.ToInt32(param[2]);
            ResSetVolumeCrosspointdB.Add(param[2]);
            In--;
            int Out = XmlConvert.ToInt32(param[3]);
            ResSetVolumeCrosspointdB.Add(param[3]);
            Out--;
            if (In < 0 || Out < 0 || In >= CountOfInputs || Out >= CountOfOutputs)
            {
                if (bFromMaster)
                {
                    string s = "Unzulässiger Ein-Ausgang, Wertebereich Eingänge:" + CountOfInputs + ", Ausgänge: " + CountOfOutputs;
                    s = iSObjects.Net.Slash.QSlash(s);
                    OnEvent("Nack/" + s);
                }
                return false;
            }
            // Maps dB to a linear gain. Below -60 gives 0, above 0 gives 1, and anything in
            // between gives 10^(dB/20). For example, -6 gives about 0.501, -60 gives 0.001 and -61
            // gives 0. Unlike the linear setter, out-of-range values are clamped, not refused.
            float volume=1;
            
            double dbvolume =  XmlConvert.ToDouble(param[4]);

            if (dbvolume<-60)
               {
                   volume = 0;
               }
            else if (dbvolume > 0)
            {
                volume = 1;
            }
            else
            {
                volume = (float)(Un4seen.Bass.Utils.DBToLevel(dbvolume,1));
            }
   
            // The response echoes the dB text as given, so "3" is reported even though the gain
            // was clamped to 1.
            ResSetVolumeCrosspointdB.Add(param[4]);

            // When unmuted, the split's attribute and the buffer are both updated.
            if (_tempStreams[In, Out] != 0 && !_muteState[In,Out])
            {
                {
                    Un4seen.Bass.Bass.BASS_ChannelSetAttribute(_tempStreams[In, Out], Un4seen.Bass.BASSAttribute.BASS_ATTRIB_VOL, volume); 
                }
                _volumePuffer[In, Out] = volume;
                OnGUIEvent(ResSetVolumeCrosspointdB);
                return true;
            }
            // When muted, only the buffer changes, in the same way as the linear setter.
            if (_tempStreams[In, Out] != 0 && _muteState[In, Out])
            {
                _volumePuffer[In, Out] = volume;
                OnGUIEvent(ResSetVolumeCrosspointdB);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Verstärkt oder Dämpft die Lautstärke des gesammten Ausgangsmixers
        /// </summary>
        /// <param name="Out">AusgangZifferWertebereich 1 - 6</param>
        /// <param name="Volume">Gewünschte Lautstärke 0-1.0</param>
        /// <example>"/Matrix/Mix1/SetVolume/1/0.5"</example>
        /// <returns>"ResSetVolumeOutputMixer/1/0.5/"    bzw<BR/>
        /// "Nack/Unzulässiger Lautstärkewert, Wertebereich 0-1.0" bzw<BR/>
        /// "Nack/Unzulässiger Ein-Ausgang, Wertebereich 1-4" bzw<BR/> >
        /// "Nack/Befehlsform nicht korrekt"
        /// </returns>
        /// <remarks>
        /// Über die Parameter "Out" wird der Ausgang des Mixers angegeben. "Volume" gibt die Lautstärke an.
        /// Wird als Volume-Parameter <BR/>
        /// 0.5 angegeben schwächt der Mixer um 6 dB ab<BR/>
        /// 1.0 schwächt der Mixer die Lautstärke nicht ab<BR/>
        /// 0.0 schaltet ein Automute beim Kanal ein</remarks>
        private bool SetVolume(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 1)
            {
                if (bFromMaster)
                {
                    string s = "Befehlsform nicht korrekt";
                    s = iSObjects.Net.Slash.QSlash(s);
                    OnEvent("Nack/" + s);
                }
                return false;
            }
            // The output number is echoed before the range check passes, and the volume text
            // before its own range check. A refused call never sends this list, though.
            ResSetVolumeOutputMixer = new List<string>() { Name, "ResSetVolumeOutputMixer" };
            int Out = XmlConvert.ToInt32(param[2]);
            ResSetVolumeOutputMixer.Add(param[2]);
            Out--;
            if ( Out < 0 || Out >= CountOfOutputs)
            {
                if (bFromMaster)
                {
                    string s = "Unzulässiger Ausgang, Wertebereich Ausgänge: " + CountOfOutputs;
                    s = iSObjects.Net.Slash.QSlash(s);
                    OnEvent("Nack/" + s);
                }
                return false;
            }
            float volume = XmlConvert.ToSingle(param[3]);
            ResSetVolumeOutputMixer.Add(param[3]);
            if (volume < 0f || volume > 1f)
            {
                if (bFromMaster)
                {
                    string s = "Unzulässiger Lautstärkewert, Wertebereich 0-1.0";
                    s = iSObjects.Net.Slash.QSlash(s);
                    OnEvent("Nack/" + s);
                }
                return false;
            }
           
            // An output that is not muted gets the new volume immediately. A muted one keeps
            // volume 0 and only the buffer changes.
            if (_output[Out] != 0)
            {
                if (!_muteStateOutput[Out])
                {
                    if (!Un4seen.Bass.Bass.BASS_ChannelSetAttribute(_output[Out], Un4seen.Bass.BASSAttribute.BASS_ATTRIB_VOL, volume))
                        return false;
                }
                _outputVolumePuffer[Out] = volume;
                OnGUIEvent(ResSetVolumeOutputMixer);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Verstärkt oder Dämpft die Lautstärke des gesammten Ausgangsmixers in dB
        /// </summary>
        /// <param name="Out">AusgangZifferWertebereich 1 - 6</param>
        /// <param name="Volume">Gewünschte Lautstärke in dB</param>
        /// <example>"/Matrix/Mix1/SetVolumedB/1/-6"</example>
        /// <returns>"ResSetVolumeOutputMixerdB/-6/"    bzw<BR/>
        /// "Nack/Unzulässiger Ein-Ausgang, Wertebereich 1-4" bzw<BR/> >
        /// "Nack/Befehlsform nicht korrekt"
        /// </returns>
        /// <remarks>
        /// Über die Parameter "Out" wird der Ausgang des Mixers angegeben. "Volume" gibt die Lautstärke in dB an.
        /// Werte unter -60 dB schalten den Ausgang stumm, Werte über 0 dB werden auf 0 dB begrenzt.</remarks>
        private bool SetVolumedB(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 1)
            {
                if (bFromMaster)
                {
                    string s = "Befehlsform nicht korrekt";
                    s = iSObjects.Net.Slash.QSlash(s);
                    OnEvent("Nack/" + s);
                }
                return false;
            }
            int Out = XmlConvert.ToInt32(param[2]);
         
            Out--;
            if (Out < 0 || Out >= CountOfOutputs)
            {
                if (bFromMaster)
                {
                    string s = "Unzulässiger Ausgang, Wertebereich Ausgänge: " + CountOfOutputs;
                    s = iSObjects.Net.Slash.QSlash(s);
                    OnEvent("Nack/" + s);
                }
                return false;
            }
            // Uses the same dB-to-gain mapping as the crosspoint dB setter. For example, -20 dB
            // gives 0.1.
            float volume = 1;
            double dbvolume = XmlConvert.ToDouble(param[3]);
            if (dbvolume < -60)
            {
                volume = 0;
            }
            else if (dbvolume > 0)
            {
                volume = 1;
            }
            else
            {
                volume = (float)(Un4seen.Bass.Utils.DBToLevel(dbvolume,1));
            }
            // This response carries only the dB text and no output number, so a GUI cannot tell
            // from it which output changed.
            ResSetVolumeOutputMixerdB = new List<string>() { Name, "ResSetVolumeOutputMixerdB" };
            ResSetVolumeOutputMixerdB.Add(param[3]);

            // An unmuted output gets the gain at once. A muted output only stores it for the next
            // unmute.
            if (_output[Out] != 0 && !_muteStateOutput[Out])
            {
                {
                    Un4seen.Bass.Bass.BASS_ChannelSetAttribute(_output[Out], Un4seen.Bass.BASSAttribute.BASS_ATTRIB_VOL, volume);
                }
                _outputVolumePuffer[Out] = volume;
                OnGUIEvent(ResSetVolumeOutputMixerdB);
                return true;
            }
            if (_output[Out] != 0 && _muteStateOutput[Out])
            {
                _outputVolumePuffer[Out] = volume;
                OnGUIEvent(ResSetVolumeOutputMixerdB);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Mute-Controll der Summe des Ausgangsmixers (im gemuteten Zustand
        /// bleiben alle anderen Einstellungen weiter erhalten
        /// </summary>
        /// <param name="Out">AusgangZifferWertebereich 1 - 6</param>
        /// <example>/Matrix/Mix1/SetMute/1/(FALSE/TRUE optional)"</example>
        /// <returns>"ResSetOutputMute/1/false/"    bzw<BR/>
        /// "Nack/Unzulässiger Ein-Ausgang, Wertebereich 1-4" bzw<BR/> >
        /// "Nack/Befehlsform nicht korrekt"
        /// </returns>
        /// <remarks>
        /// Dämpft den Ausgang des Mixers ohne interne Register zu ändern</remarks>
        private bool SetMute(List<string> param, bool bFromMaster)
        {
            // The argument count chooses the mode. Three entries toggle the output's mute, four
            // set it explicitly, and any other count returns false without a Nack.
            ResSetOutputMute = new List<string>() { Name, "ResSetOutputMute" };
            if (param.Count <= 0)
            {
                if (bFromMaster)
                {
                    string s = "Befehlsform nicht korrekt";
                    s = iSObjects.Net.Slash.QSlash(s);
                    OnEvent("Nack/" + s);
                }
                return false;
            }
            // The response echoes the raw output number, followed by the resulting state as
            // lowercase true or false.
            int Out = XmlConvert.ToInt32(param[2]);
            ResSetOutputMute.Add( param[2]);
            Out--;  
            if ( Out < 0 || Out >= CountOfOutputs)
            {
                if (bFromMaster)
                {
                    string s = "Unzulässiger Ausgang, Wertebereich Ausgänge: " + CountOfOutputs;
                    s = iSObjects.Net.Slash.QSlash(s);
                    OnEvent("Nack/" + s);
                }
                return false;
            }
            if (param.Count == 3)
            {
                // Toggle mode. For example, {Name, "SetMute", "2"} flips output 2. Muting writes
                // 0, and unmuting writes the buffered gain back.
                if (!_muteStateOutput[Out])
                {
                    if (!Un4seen.Bass.Bass.BASS_ChannelSetAttribute(_output[Out], Un4seen.Bass.BASSAttribute.BASS_ATTRIB_VOL, 0))
                        return false;
                    _muteStateOutput[Out] = true;
                    ResSetOutputMute.Add(XmlConvert.ToString(_muteStateOutput[Out]));
                    OnGUIEvent(ResSetOutputMute);
                    return true;
                }
                else
                {
                    if (!Un4seen.Bass.Bass.BASS_ChannelSetAttribute(_output[Out], Un4seen.Bass.BASSAttribute.BASS_ATTRIB_VOL, _outputVolumePuffer[Out]))
                        return false;
                    _muteStateOutput[Out] = false;
                    ResSetOutputMute.Add(XmlConvert.ToString(_muteStateOutput[Out]));
                    OnGUIEvent(ResSetOutputMute);
                    return true;
                }

            }
            else if (param.Count == 4)
            {
                // Explicit mode. XmlConvert.ToBoolean needs lowercase true/false or 1/0. Setting
                // an unmuted output to false just rewrites its buffered gain.
                if (XmlConvert.ToBoolean(param[3]))
                {
                    if (!Un4seen.Bass.Bass.BASS_ChannelSetAttribute(_output[Out], Un4seen.Bass.BASSAttribute.BASS_ATTRIB_VOL, 0))
                        return false;
                    _muteStateOutput[Out] = true;
                    ResSetOutputMute.Add(XmlConvert.ToString(_muteStateOutput[Out]));
                    OnGUIEvent(ResSetOutputMute);
                    return true;
                }
                else
                {
                    if (!Un4seen.Bass.Bass.BASS_ChannelSetAttribute(_output[Out], Un4seen.Bass.BASSAttribute.BASS_ATTRIB_VOL, _outputVolumePuffer[Out]))
                        return false;
                    _muteStateOutput[Out] = false;
                    ResSetOutputMute.Add(XmlConvert.ToString(_muteStateOutput[Out]));
                    OnGUIEvent(ResSetOutputMute);
                }
                return true;
            }
            return false;

        }

        /// <summary>
        /// Sends the whole state to the GUI through OnGUIEvent, not OnEvent. Crosspoints go in
        /// input-major order, each as a volume message followed by a mute or unmute message. Each
        /// output then gets a volume message and a mute or unmute message.
        /// </summary>
        private bool GetConfig(List<string> param, bool bFromMaster)
        {
            for (int i = 0; i < CountOfInputs; i++)
            {
                for (int j = 0; j < CountOfOutputs; j++)
                {
                    int In = i;
                    In++;
                    int Out = j;
                    Out++;

                    ResSetVolumeCrosspoint = new List<string>() { Name, "ResSetVolumeCrosspoint" };
                    ResSetVolumeCrosspoint.Add(XmlConvert.ToString(In));
                    ResSetVolumeCrosspoint.Add(XmlConvert.ToString(Out));
                    // Sends the remembered gain even for muted crosspoints. XmlConvert formats it
                    // culture-invariantly.
                    ResSetVolumeCrosspoint.Add(XmlConvert.ToString(_volumePuffer[i, j]));
                    OnGUIEvent(ResSetVolumeCrosspoint);
                    if (_muteState[i, j])
                    {
                        ResSetMuteCrosspoint = new List<string>() { Name, "ResSetMuteCrosspoint" };
                        ResSetMuteCrosspoint.Add(XmlConvert.ToString(In));
                        ResSetMuteCrosspoint.Add(XmlConvert.ToString(Out));
                        OnGUIEvent(ResSetMuteCrosspoint);
                    }
                    else
                    {
                        ResSetUnMuteCrosspoint = new List<string>() { Name, "ResSetUnMuteCrosspoint" };
                        ResSetUnMuteCrosspoint.Add(XmlConvert.ToString(In));
                        ResSetUnMuteCrosspoint.Add(XmlConvert.ToString(Out));
                        OnGUIEvent(ResSetUnMuteCrosspoint);
                    }
                }
            }

            // Iterates over the output handle array, and uses "ResSetOutputVolume" rather than the
            // "ResSetVolumeOutputMixer" name that SetVolume sends.
            for (int i = 0; i < _output.Length; i++)
            {
                ResSetVolumeOutputMixer = new List<string>() { Name, "ResSetOutputVolume" };
                ResSetVolumeOutputMixer.Add(XmlConvert.ToString(i + 1));
                ResSetVolumeOutputMixer.Add(XmlConvert.ToString(_outputVolumePuffer[i]));
                OnGUIEvent(ResSetVolumeOutputMixer);
                if (_muteStateOutput[i])
                {
                    ResSetOutputMute = new List<string>() { Name, "ResSetOutputMute" };
                    ResSetOutputMute.Add(XmlConvert.ToString(i + 1));
                    ResSetOutputMute.Add(XmlConvert.ToString(_muteStateOutput[i]));
                    OnGUIEvent(ResSetOutputMute);
                }
                else
                {
                    // Only place an output unmute message is produced. It carries the output
                    // number and "false".
                    ResSetOutputUnMute = new List<string>() { Name, "ResSetOutputUnMute" };
                    ResSetOutputUnMute.Add(XmlConvert.ToString(i + 1));
                    ResSetOutputUnMute.Add(XmlConvert.ToString(_muteStateOutput[i]));
                    OnGUIEvent(ResSetOutputUnMute);
                }
          
            }

            return true;

        }

    }
}
