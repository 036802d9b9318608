/*
 * Creates a playback sink that takes numChans inputs and has no outputs. Its streams come from the
 * chosen sound device's StartOutput. Construction disables passive data pull and records the card
 * as current. DestroyUnit frees the streams, stops the device output, resets the card ID to -1 and
 * re-enables passive pull, so the two must stay paired.
 */
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Mix;

using System;
using System.Collections.Generic;
using System.Xml;

namespace dorvoVel.Core
{
    internal class Output : AudioUnitBase
    {
        #region Private Members
        private int _soundcard;
        private int _samplerate;
        private int _samplebuffer;
        #endregion
        #region Internal Members
        internal Output(string name, int soundcard, int samplerate, int numChans, string device, int samplebuffer)
            : base(name)
        {
            _soundcard = soundcard;
            _samplerate = samplerate;
            _samplebuffer = samplebuffer;
            this.CountOfInputs = numChans;
            this.CountOfOutputs = 0;
            this.Type = "Output";
            this.Device = device;
            // The card index is kept as the free parameter so a saved configuration records which
            // device this output used.
            FreeParam = XmlConvert.ToString(soundcard);
            
            
            Controller.Instance.DisablePassiveDataPull();
            
            //Setzen welche Soundkarte benutzt wird
            Controller.Instance.CurrentCardID = soundcard;

            // Uses the soundcard argument as a direct index into AllSounddevices, so an
            // out-of-range value throws before any command is registered.
            Streams.AddRange(Controller.Instance.AllSounddevices[soundcard].StartOutput(name));

            Commands.Add(new ASCommand(null, "Destroy", "", "Zerstört den Output", false, new MLCommandHandler(Output_Destroy)));
          
        }

        internal override void Save(System.Xml.XmlElement Config)
        {
            //Basisinfo speichern
            base.Save(Config);
        }

        internal override bool Load(System.Xml.XmlElement Config, List<string> LoadProtocol)
        {
            //zuerst die Basis laden
            base.Load(Config, LoadProtocol);
            
            return true;   
        }
        #endregion

        #region Private properties und Funktionen        

        private bool Output_Destroy(List<string> param, bool bFromMaster)
        {            
            Dispose();
            return true;
        }

        /// <summary>
        /// Unlike the EQ, this loops over every stream and skips null entries. Then it lets the
        /// device tear down its output before clearing the current card ID and restoring passive
        /// data pull.
        /// </summary>
        protected override bool DestroyUnit()
        {
            for (int i = 0; i < this.Streams.Count; i++)
            {
                if (Streams[i] != null)
                {
                    Bass.BASS_StreamFree(Streams[i].StreamID);
                    Streams[i].Dispose();
                }
            }
            Controller.Instance.AllSounddevices[_soundcard].DestroyOutput();
            
            //Setzen welche Soundkarte benutzt wird
            Controller.Instance.CurrentCardID = -1;
            
            Controller.Instance.EnablePassiveDataPull();

            Streams.Clear();

            return true;
        }

        protected override bool Stop()
        {            
            return true;
        }

        protected override void ClearParameter()
        {            
        }
        #region Start and Stop Update
        protected override void StartUpdate()
        {

        }

        protected override void StopUpdate()
        {

        }
        #endregion
        #endregion
     }
}
