/*
 * Runs a sound card's capture as a unit with no inputs and one output per captured stream, with a
 * peak meter on each stream and per-channel volume, dB volume, mute and pin gain controls. The
 * constructor records the card, asks that card's device entry to start capture, and builds one
 * meter per stream; the meters stay stopped until StartUpdate runs. Commands reach the handlers as
 * string lists of unit name, command name and arguments; a call with bFromMaster set counts
 * channels from 1, while Load's internal calls count from 0. Save writes one element per channel,
 * and Load replays those elements through the same setters. GUI replies name channels from 1.
 */
using Un4seen.Bass;
using Un4seen.Bass.Misc;
using System;
using System.Collections.Generic;
using System.Xml;
using dorvoVel.ASEventArgs;


namespace dorvoVel.Core
{
    class Input : AudioUnitBase
    {
        /// <summary>
        /// Index into Controller.Instance.AllSounddevices; every volume and mute call on this unit
        /// goes through that entry.
        /// </summary>
        private int _soundcard;
        private Int32 _samplerate;
        private Int32 _samplebuffer;

        // One meter per capture channel, started and stopped with the GUI's updates.
        DSP_PeakLevelMeter[] _plm;

        //Konstruktor
        internal Input(string name, int soundcard, int samplerate, int numChans, string device, int samplebuffer)
            : base(name)
        {
            _soundcard = soundcard;
            _samplerate = samplerate;
            _samplebuffer = samplebuffer;

            CountOfInputs = 0;
            CountOfOutputs = numChans;
            Type = "Input";
            Device = device;
            FreeParam = XmlConvert.ToString(soundcard);
            Controller.Instance.CurrentCardID = soundcard;
            base.Streams.AddRange(Controller.Instance.AllSounddevices[soundcard].StartInput(name));
            // The meter array is sized from Streams after capture has started, so meter i belongs
            // to stream i and to channel i.
            _plm = new DSP_PeakLevelMeter[Streams.Count];
            for (int i = 0; i < Streams.Count; i++)
            {
                // The second argument is the DSP priority; the meter reads samples passing through
                // the stream's handle.
                _plm[i] = new DSP_PeakLevelMeter(Streams[i].StreamID, 1);
                _plm[i].Notification += this.UpdatePeakMeter;
                _plm[i].CalcRMS = true;
                // In seconds, so a running meter reports about every 30 ms.
                _plm[i].UpdateTime = 0.03f;
                // Meters are created stopped so that no level data reaches the GUI before
                // StartUpdate.
                _plm[i].Stop();
            }
            // Commands and events are registered only after the streams and meters exist.
            AddCommands();
            AddEvents();
        }

        //Methoden
        private void AddCommands()
        {
            Commands.Add(new ASCommand(null, "Destroy", "", "Zerstört den Input", false, new MLCommandHandler(Input_Destroy)));
            // With bFromMaster set, the channel argument counts from 1.
            Commands.Add(new ASCommand(null, "SetVolume", "/[INTEGER]/[FLOAT]", "Setzt die Lautstärke des Eingangs, Wertebereich von 0.000 bis 4.000 (0-400%), Standard 1.0", true, new MLCommandHandler(SetVolume)));
            Commands.Add(new ASCommand(null, "SetVolumedB", "/[INTEGER]/[FLOAT]", "Setzt die Lautstärke des Eingangs, Wertebereich von -60.0 dB bis 12.0dB, Standard ist 0.0dB", true, new MLCommandHandler(SetVolumedB)));
            // Both SetMute signatures share one handler, which picks toggle or set from the
            // argument count.
            Commands.Add(new ASCommand(null, "SetMute", "/[INTEGER]", "mutet den jeweiligen Ausgang, toggelt parameterlos", true, new MLCommandHandler(SetMute)));
            Commands.Add(new ASCommand(null, "SetMute", "/[INTEGER]/[BOOL]", "mutet den jeweiligen Ausgang", true, new MLCommandHandler(SetMute)));
            Commands.Add(new ASCommand(null, "GetVolume", "/[INTEGER]", "Abfrage der Lautstärke eines Eingangs, Wertebereich von 0.000 bis 8.000", true, new MLCommandHandler(GetVolume)));
            Commands.Add(new ASCommand(null, "GetVolume", "/[INTEGER]/[STRING]", "Abfrage der Lautstärke eines Eingangs, Wertebereich von 0.000 bis 8.000, letzter String ist freier Parameter", true, new MLCommandHandler(GetVolume)));
            Commands.Add(new ASCommand(null, "GetVolumedB", "/[INTEGER]", "Abfrage der Lautstärke eines Eingangs, Wertebereich von 0.0 dB bis 12.0dB", true, new MLCommandHandler(GetVolumedB)));
            Commands.Add(new ASCommand(null, "GetVolumedB", "/[INTEGER]/[STRING]", "Abfrage der Lautstärke eines Eingangs, Wertebereich von 0.0 dB bis 12.0dB, letzter String ist freier Parameter", true, new MLCommandHandler(GetVolumedB)));
            Commands.Add(new ASCommand(null, "GetMute", "/[INTEGER]", "mutet den jeweiligen Ausgang", true, new MLCommandHandler(GetMute)));
            // The first argument is a pin name such as "Out1", not a channel number.
            Commands.Add(new ASCommand(null, "SetInputGaindB", "/[STRING]/[FLOAT]", "Setzt die Verstärkung eines Eingangs (Pin OutN) in dB, zusätzlich zur Lautstärke", false, new MLCommandHandler(SetInputGaindB)));
            Commands.Add(new ASCommand(null, "GetConfig", "", "Kommando für die Gui", false, new MLCommandHandler(GetConfig)));
        }

        /// <summary>
        /// The events describe the replies that the Get and Set handlers send through OnEvent, such
        /// as "Volume/1/0.5000" or "Nack/...".
        /// </summary>
        private void AddEvents()
        {
            Events.Add(new ASEvent(null, "Volume", "/[INTEGER]/[FLOAT]", "aktuelle Lautstärke des gefragten Eingang als Floatwert"));
            Events.Add(new ASEvent(null, "Volume", "/[INTEGER]/[FLOAT]/[STRING]", "aktuelle Lautstärke des gefragten Eingang als Floatwert, letzter String ist freier Parameter"));
            Events.Add(new ASEvent(null, "VolumedB", "/[INTEGER]/[FLOAT]", "aktuelle Lautstärke des gefragten Eingang als dB Wert (0.0dB bis 12.0dB)"));
            Events.Add(new ASEvent(null, "VolumedB", "/[INTEGER]/[FLOAT]/[STRING]", "aktuelle Lautstärke des gefragten Eingang als dB Wert (0.0dB bis 12.0dB), String ist freier Parameter"));
            Events.Add(new ASEvent(null, "Mute", "/[INTEGER]/[BOOL]", "Mute Status des gefragten Eingang"));
            Events.Add(new ASEvent(null, "Nack", "/[STRING]", "signalisiert einen Fehler"));
        }

        /// <summary>
        /// Each channel becomes an Output element whose Out attribute counts from 0, matching
        /// Load's calls with bFromMaster false. Volume and mute are read from the card, and gain is
        /// read from the channel's pin. Base settings are appended after the channel elements.
        /// </summary>
        internal override void Save(XmlElement Config)
        {
            for (int i = 0; i < CountOfOutputs; i++)
            {
                XmlElement config = Config.OwnerDocument.CreateElement("Output");
                XmlAttribute attr = null;

                config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Out"));
                attr.Value = XmlConvert.ToString(i);

                config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Volume"));
                // The card's current linear volume is saved, not a value cached in this unit.
                attr.Value = XmlConvert.ToString(Controller.Instance.AllSounddevices[_soundcard].GetInputVolume(i));

                config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Mute"));
                attr.Value = XmlConvert.ToString(Controller.Instance.AllSounddevices[_soundcard].GetInputMute(i));

                config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Gain"));
                attr.Value = XmlConvert.ToString(GetGaindB(i));

                Config.AppendChild(config);
            }
            base.Save(Config);
        }

        internal override bool Load(XmlElement Config, List<string> LoadProtocol)
        {
            // Base settings are restored first; the per-channel loop then stops at the first
            // channel whose volume, mute or gain cannot be applied, leaving later channels unchanged.
            base.Load(Config, LoadProtocol);
            foreach (XmlNode node in Config.SelectNodes("Output"))
            {
                // The list takes the same shape a received command has, so the public handlers can
                // be reused. Index 2 is the channel and index 3 is the value.
                List<string> cmd = new List<string> { Name, "SetVolume" };
                cmd.Add(node.Attributes["Out"].Value);
                cmd.Add(node.Attributes["Volume"].Value);
                if (SetVolume(cmd,false) == false)
                    return false;

                List<string> cmd2 = new List<string> { Name, "SetMute" };
                cmd2.Add(node.Attributes["Out"].Value);
                // XmlConvert.ToBoolean accepts only lowercase "true" and "false" (or "1" and "0"),
                // so capitalised values in a file must be lowered first.
                cmd2.Add(node.Attributes["Mute"].Value.ToLower());
                if (SetMute(cmd2, false) == false)
                    return false;

                // The gain names the channel by its pin, which counts from 1.
                if (node.Attributes["Gain"] != null && SetInputGaindB(new List<string> { Name, "SetInputGaindB", "Out" + XmlConvert.ToString(XmlConvert.ToInt32(node.Attributes["Out"].Value) + 1), node.Attributes["Gain"].Value }, false) == false)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// The handler returns true whatever Dispose does; the teardown itself runs in DestroyUnit.
        /// </summary>
        private System.Boolean Input_Destroy(List<string> param, bool bFromMaster)
        {
            Dispose();
            return true;
        }

        /// <summary>
        /// Streams are disposed first, then the meters are detached from UpdatePeakMeter, then the
        /// card's capture is ended. Streams is cleared last, so it is empty after destruction.
        /// </summary>
        protected override bool DestroyUnit()
        {
            for (int i = 0; i < Streams.Count; i++)
            {
                // Null entries are skipped so that a partly filled list can still be torn down.
                if (Streams[i]!= null)
                    Streams[i].Dispose();
            }
            for (int i = 0; i < _plm.Length; i++)
                _plm[i].Notification -= this.UpdatePeakMeter;
            Controller.Instance.AllSounddevices[_soundcard].DestroyInput();
            Streams.Clear();

            return true;
        }

        /// <summary>
        /// Returns true without acting on the capture streams.
        /// </summary>
        protected override bool Stop()
        {
            return true;
        }

        protected override void ClearParameter()
        {
            return;
        }

        /// <summary>
        /// StartUpdate and StopUpdate switch every channel's meter together.
        /// </summary>
        protected override void StartUpdate()
        {
            for (int i = 0; i < _plm.Length; i++) _plm[i].Start();
        }

        protected override void StopUpdate()
        {
            for (int i = 0; i < _plm.Length; i++) _plm[i].Stop();
        }

        /// <summary>
        /// Sends the meter's level as data for its channel, counted from 1 as the dialog's buttons
        /// count it, on the dialog's scale of 0 to 100.
        /// </summary>
        private void UpdatePeakMeter(object sender, EventArgs e)
        {
            // The channel comes from the meter's position in _plm; a sender not found in _plm
            // would give -1 and be reported as channel 0.
            DSP_PeakLevelMeter plm = sender as DSP_PeakLevelMeter;
            int chan = Array.IndexOf(_plm, plm);
            // LevelL is scaled from the 16-bit range to 0–100. For example, 16384 gives 16384 *
            // 100 / 32768 = 50.
            OnGUIDataEvent(new List<string> { Name, "ResSetOutputPeak", XmlConvert.ToString(chan + 1), XmlConvert.ToString(plm.LevelL * 100 / 32768) });
        }

        /// <summary>
        /// The GUI's replies name the channel from 1 and carry what the sound card holds.
        /// </summary>
        private void SendVolume(int chan)
        {
            OnGUIEvent(new List<string> { Name, "ResSetOutputVolume", XmlConvert.ToString(chan + 1), XmlConvert.ToString(Controller.Instance.AllSounddevices[_soundcard].GetInputVolume(chan)) });
        }

        /// <summary>
        /// Mute state is sent as the command name, ResSetOutputMute or ResSetOutputUnMute, rather
        /// than as a value.
        /// </summary>
        private void SendMute(int chan)
        {
            OnGUIEvent(new List<string> { Name, Controller.Instance.AllSounddevices[_soundcard].GetInputMute(chan) ? "ResSetOutputMute" : "ResSetOutputUnMute", XmlConvert.ToString(chan + 1) });
        }

        /// <summary>
        /// The gain is the volume of the channel's pin, on top of the channel's volume on the card.
        /// </summary>
        private float GetGaindB(int chan)
        {
            // Starts at 1 so that the result is 0 dB if the lookup leaves the value unchanged.
            float gain = 1;
            GetVolume("Out" + XmlConvert.ToString(chan + 1), ref gain);
            // Utils.LevelToDB gives 20·log10(gain/1). For example, 0.5 gives about -6.02 dB.
            return (float)Utils.LevelToDB(gain, 1);
        }

        /// <summary>
        /// For each channel, GetConfig sends volume, mute and gain in that order, so the GUI can
        /// rebuild its whole view from one request.
        /// </summary>
        private bool GetConfig(List<string> param, bool bFromMaster)
        {
            for (int chan = 0; chan < CountOfOutputs; chan++)
            {
                SendVolume(chan);
                SendMute(chan);
                OnGUIEvent(new List<string> { Name, "ResSetInputGaindB", XmlConvert.ToString(chan + 1), XmlConvert.ToString(GetGaindB(chan)) });
            }
            return true;
        }

        /// <summary>
        /// The channel is named by its pin, "Out1" for the first; a pin the unit doesn't have is
        /// refused.
        /// </summary>
        private bool SetInputGaindB(List<string> param, bool bFromMaster)
        {
            // The list needs the unit name, the command, the pin and the dB value.
            if (param.Count <= 3)
                return false;

            // Utils.DBToLevel turns dB into a linear level, for example 6 dB into about 1.995. The
            // two-argument SetVolume applies that level to the named pin, not to the card.
            if (SetVolume(param[2], (float)Utils.DBToLevel(XmlConvert.ToDouble(param[3]), 1)) == false)
                return false;

            // The reply carries the text after the last "Out", so "Out2" is reported as channel
            // "2", together with the dB string as received.
            OnGUIEvent(new List<string> { Name, "ResSetInputGaindB", param[2].Substring(param[2].LastIndexOf("Out") + 3), param[3] });
            return true;
        }

        private bool SetVolume(List<string> param, bool bFromMaster)
        {
            
            // Four entries are needed: name, command, channel and linear volume.
            if (param.Count <= 3)
                return false;

            int chan = XmlConvert.ToInt32(Convert.ToString(param[2]));
            // A master sends channels counted from 1, so "/2/0.5" from a master sets channel index
            // 1. Load passes indexes counted from 0 unchanged.
            if(bFromMaster)
                chan--;
            // An out-of-range channel returns false without sending a Nack.
            if (chan < 0 || chan >= CountOfOutputs)
                return false;

            float volume = XmlConvert.ToSingle(param[3]);

            // The device decides which volumes are valid; when it refuses one, a Nack goes out and
            // no volume reply is sent.
            if (Controller.Instance.AllSounddevices[_soundcard].SetInputVolume(chan, volume) == false)
            {
                string str = "ungültiger Lautstärkewert, Wertebereich 0.0 - 4.0";
                str = iSObjects.Net.Slash.QSlash(str);
                OnEvent("Nack/" + str);
                return false;
            }

            // The GUI is told the volume read back from the card, not the number that was
            // requested.
            SendVolume(chan);
            return true;
        }

        private bool SetVolumedB(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 3)
                return false;

            // Same channel handling as SetVolume: the number is decremented only for a master,
            // then checked against CountOfOutputs.
            int chan = XmlConvert.ToInt32(Convert.ToString(param[2]));
            if (bFromMaster)
                chan--;
            if (chan < 0 || chan >= CountOfOutputs)
                return false;

            double dVolume = XmlConvert.ToDouble(param[3]);

            // The dB number goes to the device, which turns it into a linear level.
            if (Controller.Instance.AllSounddevices[_soundcard].SetInputVolumedB(chan, (float)dVolume) == false)
            {
                string str = "ungültiger Lautstärkewert, Wertebereich 0.0 - 4.0";
                str = iSObjects.Net.Slash.QSlash(str);
                OnEvent("Nack/" + str);
                return false;
            }

            // The reply is the card's linear volume, not the dB value that was sent.
            SendVolume(chan);
            return true;
        }

        private bool SetMute(List<string> param, bool bFromMaster)
        {
            // Three entries toggle the mute, four set it explicitly, and any other count returns
            // false after the channel check.
            if (param.Count <= 2)
                return false;

            int chan = XmlConvert.ToInt32(Convert.ToString(param[2]));
            if (bFromMaster)
                chan--;
            if (chan < 0 || chan >= CountOfOutputs)
                return false;

            if (param.Count == 3)
            {
                // The toggle reads the card's current mute and writes back the opposite.
                if (Controller.Instance.AllSounddevices[_soundcard].SetInputMute(chan, !Controller.Instance.AllSounddevices[_soundcard].GetInputMute(chan)) == false)
                {
                    string str = "ungültiger Wertebereich";
                    str = iSObjects.Net.Slash.QSlash(str);
                    OnEvent("Nack/" + str);
                    return false;
                }

                SendMute(chan);
                return true;
            }
            if (param.Count == 4)
            {

                // The fourth entry is parsed with XmlConvert.ToBoolean, so it must be "true",
                // "false", "1" or "0".
                if (Controller.Instance.AllSounddevices[_soundcard].SetInputMute(chan, XmlConvert.ToBoolean(Convert.ToString(param[3]))) == false)
                {
                    string str = "ungültiger Wertebereich";
                    str = iSObjects.Net.Slash.QSlash(str);
                    OnEvent("Nack/" + str);
                    return false;
                }

                SendMute(chan);
                return true;
            }
            return false;
        }

        private bool GetVolume(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 2)
                return false;

            int chan = XmlConvert.ToInt32(Convert.ToString(param[2]));
            // The reply uses the channel number as received, taken before any decrement, so the
            // caller sees its own numbering.
            string str = XmlConvert.ToString(chan);
            if (bFromMaster)
                chan--;
            if (chan < 0 || chan >= CountOfOutputs)
                return false;

            // Negative infinity from the device is treated as an unreadable volume and answered
            // with a Nack.
            if (Single.IsNegativeInfinity(Controller.Instance.AllSounddevices[_soundcard].GetInputVolume(chan)))
            {
                string str2 = "ungültiger Wertebereich";
                str2 = iSObjects.Net.Slash.QSlash(str2);
                OnEvent("Nack/" + str2);
                return false;
            }

            // Invariant culture with four decimals keeps the decimal point a dot, as in
            // "Volume/1/0.5000".
            OnEvent("Volume/" + str + "/" + Controller.Instance.AllSounddevices[_soundcard].GetInputVolume(chan).ToString("0.0000", System.Globalization.CultureInfo.InvariantCulture));

            return true;
        }

        private bool GetVolumedB(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 2)
                return false;

            int chan = XmlConvert.ToInt32(Convert.ToString(param[2]));
            string str = XmlConvert.ToString(chan);
            if (bFromMaster)
                chan--;
            if (chan < 0 || chan >= CountOfOutputs)
                return false;

            // The device's dB getter is read once for the check and again for the reply.
            if (Single.IsNegativeInfinity(Controller.Instance.AllSounddevices[_soundcard].GetInputVolumedB(chan)))
            {
                string str2 = "ungültiger Wertebereich";
                str2 = iSObjects.Net.Slash.QSlash(str2);
                OnEvent("Nack/" + str2);
                return false;
            }

            OnEvent("VolumedB/" + str + "/" + Controller.Instance.AllSounddevices[_soundcard].GetInputVolumedB(chan).ToString("0.0000",System.Globalization.CultureInfo.InvariantCulture));

            return true;
        }

        private bool GetMute(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 2)
                return false;

            int chan = XmlConvert.ToInt32(Convert.ToString(param[2]));
            string str = XmlConvert.ToString(chan);
            if (bFromMaster)
                chan--;
            if (chan < 0 || chan >= CountOfOutputs)
                return false;

            // Mute is reported in uppercase TRUE or FALSE under the number the caller sent.
            OnEvent("Mute/" + str + "/" + (Controller.Instance.AllSounddevices[_soundcard].GetInputMute(chan) == true ? "TRUE" : "FALSE"));
            return true;
        }
    }
}
