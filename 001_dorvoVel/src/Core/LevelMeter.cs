namespace dorvoVel.Core
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Xml;
    using Un4seen.Bass;
    using Un4seen.Bass.Misc;
    using Un4seen.Bass.AddOn.Mix;

    /// <summary>
    /// Per-channel peak meter. Each channel is a mono decode mixer that is used as both the input
    /// and the output pin. Batched levels go to the GUI as "ResSetPeak" with one value per channel.
    /// </summary>
    internal class LevelMeter : AudioUnitBase
    {

        internal delegate void UpdatePeakMeterCallback();

        /// <summary>
        /// Holds -1 when the channel has no pending value since the last send. Otherwise it holds
        /// the last level read. A second reading on the same channel triggers a send.
        /// </summary>
        private int[] PeakData;                 // persistenter Cachespeicher zur Erfassung der MaxPegel, um die es in diesem 
                                                // Ticks überhaupt geht...
        private Timer ResetPeakDataTimer;       // Timerfunktion zum Zurücksetzen der "vorigen" Peakwertsequenz
        private int[] _output;
        private string[] _label;
        private List<string> ResSetPeak;
        private List<string> ResLabel;
        private int _samplerate = 48000;
        private int _chanCount;

        //Peaklevels pro Channel gesamt
        private DSP_PeakLevelMeter[] _plm;

        /// <summary>
        /// Erstellt eine Audioinstanz
        /// </summary>
        internal LevelMeter(string name, int samplerate, int numChans) : base(name)
        {

            //WICHTIG!!! MAXCHANNELS in Profile-Manager
            if (numChans > 0) CountOfInputs = CountOfOutputs = numChans;
            else CountOfInputs = CountOfOutputs = 1;
            _samplerate = samplerate;

            //sets the type:
            Type = "LevelMeter";

            // creating resources
            _plm = new DSP_PeakLevelMeter[CountOfOutputs];
            _label = new string[CountOfOutputs];
            // Layout: [0] unit name, [1] "ResSetPeak", then one entry per channel at index chan+2.
            // RenameTo keeps [0] current.
            ResSetPeak = new List<string> { Name, "ResSetPeak" };
            
            //Multichannel
            _output = new int[CountOfOutputs];
            PeakData = new int[CountOfOutputs];


            // Streamliste erstellen: je Kanal ein Stream für Ein- und Ausgang
            for (int i = 0; i < CountOfOutputs; i++)
            {
                // The same handle is registered as both the Out and the In pin, so the signal
                // passes through unchanged while the DSP meters it.
                _output[i] = BassMix.BASS_Mixer_StreamCreate(_samplerate, 1,
                    BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE); 
                Streams.Add(new PinHandle(Name, (i + 1), PinTyp.Out, _output[i]));
                Streams.Add(new PinHandle(Name, (i + 1), PinTyp.In, _output[i]));

                SetupPeakMeter(i);
                // Adds one placeholder per channel so that ResSetPeak[chan + 2] exists before the
                // first SendPeakData call.
                ResSetPeak.Add("0");
                
            }


            // Commands
            Commands.Add(new ASCommand(null, "Destroy", "", "Zerstört den LevelMeter", false, LevelMeter_Destroy));
            Commands.Add(new ASCommand(null, "GetConfig", "", "Kommando für die Gui", false, GetConfig));
            Commands.Add(new ASCommand(null, "SetLabel", "", "Setzt die Beschriftung eines Kanals", false, SetLabel));

            // zur Ueberbrückung für Darstellung.
            ResetPeakDataTimer = new Timer(OnResetPeakDataTimer);

        }



        internal override void RenameTo(string newName)
        {
            base.RenameTo(newName);

            ResSetPeak[0] = Name;
        }

        /// <summary>
        /// Persistiert die Parameter in Config
        /// </summary>
        internal override void Save(XmlElement Config)
        {
            base.Save(Config);

            // Label
            for (int chan = 0; chan < _label.Length; chan++)
            {
                XmlElement e = Config.OwnerDocument.CreateElement("Label");
                XmlAttribute a;
                e.Attributes.Append(a = Config.OwnerDocument.CreateAttribute("Channel"));
                a.Value = XmlConvert.ToString(chan);

                e.Attributes.Append(a = Config.OwnerDocument.CreateAttribute("Label"));
                a.Value = _label[chan];

                Config.AppendChild(e);
            }

        }

        /// <summary>
        /// Eigene Config-Items laden
        /// </summary>
        internal override bool Load(XmlElement Config, List<string> LoadProtocol)
        {

            base.Load(Config, LoadProtocol);

            // Labels
            XmlNodeList nl = Config.SelectNodes("Label");
            List<string> serializedCmd = new List<string>() { Name, "SetLabel" };
            foreach (XmlNode n in nl)
            {
                // Labels are taken in document order, not by the Channel attribute. A missing
                // Label attribute throws a NullReferenceException.
                serializedCmd.Add(n.Attributes["Label"].Value);
            }
            if (!SetLabel(serializedCmd, false))
            {
                return false;
            }

            return true;
        }



        /// <summary>
        /// Destroy Command: löscht diese Audiounit
        /// </summary>
        private bool LevelMeter_Destroy(List<string> param, bool bFromMaster)
        {
            Dispose();
            return true;
        }

        #region Audio-Specifics

        protected override bool DestroyUnit()
        {
            // Stream pins are disposed before the meters are detached and the mixers freed.
            for (int i = 0; i < Streams.Count; i++)
            {
                if (Streams[i] != null)
                {
                    Streams[i].Dispose();
                }
            }
            Streams.Clear();

            for (int i = 0; i < CountOfOutputs; i++) 
            { 
                // Unhooks the handler first, so no notification reaches a freed channel.
                _plm[i].Notification -= this.UpdatePeakMeter;

                Bass.BASS_StreamFree(this._output[i]);
                this._output[i] = 0;
            }
            //alles erfolgreich:
            return true;
        }


        /// <summary>
        /// Stop
        /// </summary>
        protected override bool Stop()
        {
            return true;
        }

        protected override void ClearParameter()
        {
            _label = new string[CountOfOutputs];
        }

        protected override void StartUpdate()
        {
            // Start peak level monitoring
            for (int i = 0; i < CountOfOutputs; i++) _plm[i].Start();
        }

        protected override void StopUpdate()
        {
            for (int i = 0; i < CountOfOutputs; i++) _plm[i].Stop();
        }

        /// <summary>
        /// prepares the meter
        /// </summary>
        private bool SetupPeakMeter(int chan)
        {
            _plm[chan] = new DSP_PeakLevelMeter(_output[chan], 1);


            _plm[chan].Notification += this.UpdatePeakMeter;
            _plm[chan].CalcRMS = true;
            // Sends an update every 30 ms, which is close to the 75 ms reset timeout in
            // UpdatePeakMeter.
            _plm[chan].UpdateTime = 0.03f;

            _plm[chan].Stop(); //Dieser Meter  l ä u f t  erst beim Start!
            return true;
        }

        /// <summary>
        /// Copies every channel's pending level into the message. It then marks each channel as
        /// sent with -1. A channel with no fresh reading is sent as -1.
        /// </summary>
        private void SendPeakData()
        {
            // Peakwert übergeben, wenn letzter Peakwert noch nicht weitergegeben ist: es ist
            // bereits der gesamte Peakvalue-Stack verfügbar...
            for (int chan = 0; chan < CountOfOutputs; chan++)
            {
                ResSetPeak[chan + 2] = XmlConvert.ToString(PeakData[chan]);
                PeakData[chan] = -1;
            }

            this.OnGUIDataEvent(ResSetPeak);

            _chanCount = 0;
        }


        /// <summary>
        /// Runs only when no notification arrived within 75 ms, for example when audio stops. It
        /// zeros the cache and sends zeros, so the GUI meters fall back to 0.
        /// </summary>
        private void OnResetPeakDataTimer(Object state)
        {
            //wenn es nichts gibt: Peakwerte auf 0 setzen und an GUI übergeben
            List<string> ResPeakDataNull = new List<string>() { Name, "ResSetPeak" };
            for (int i = 0; i < CountOfOutputs; i++) ResPeakDataNull.Add(XmlConvert.ToString(PeakData[i] = 0));
            this.OnGUIDataEvent(ResPeakDataNull);
        }

        /// <summary>
        /// Peak-Event-Handler
        /// </summary>
        private void UpdatePeakMeter(object sender, EventArgs e)
        {
            // Each notification re-arms a one-shot 75 ms timer, so the reset fires only after the
            // notifications go quiet.
            ResetPeakDataTimer.Change(75, Timeout.Infinite);
            // Wird nur erreicht, wenn das Notification-Ereignis gefeuert wird.
            // Fragt nach Peakvalues, sortiert nach Channels.

            DSP_PeakLevelMeter _dPLM = sender as DSP_PeakLevelMeter;
            // Maps the meter back to its channel through the handle it was created on. The handles
            // in _output are unique per channel.
            int PeakIndex = Array.FindIndex(_output, r => r == _dPLM.ChannelHandle);

            // zuerst senden wir die alten Peak-Werte...
            if (PeakData[PeakIndex] != -1) SendPeakData();

            // dann setzen wir die neuen Peakdaten ins Cache-Array
            PeakData[PeakIndex] = _dPLM.LevelL;
            _chanCount ++;
        }

        #endregion

        #region Kommandos

        private bool SetLabel(List<string> param, bool bFromMaster)
        {
            // Parameter i goes to channel i-2. More labels than channels throws
            // IndexOutOfRangeException. Fewer labels leave the remaining labels unchanged.
            for (int i = 2; i < param.Count; i++)
            {
                _label[i - 2] = param[i];
            }
            return true;
        }

        /// <summary>
        /// GetConfig
        /// </summary>
        private bool GetConfig(List<string> param, bool bFromMaster)
        {
            ResLabel = new List<string>() { Name, "ResLabel" };
            for (int i = 0; i < _label.Length; i++)
            {
                ResLabel.Add(_label[i]);
            }
            this.OnGUIEvent(ResLabel);
            // Returns false even though the labels were sent.
            return false;
        }

        #endregion
    }
}
