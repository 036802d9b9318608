using System;
using System.Threading;
using System.Collections.Generic;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Mix;
using Un4seen.Bass.Misc;
using dorvoVel.ASEventArgs;
using iSObjects.Net;
using System.Xml;
using System.Globalization;

namespace dorvoVel.Core
{
    /// <summary>
    /// MasterVolume
    /// </summary>
    //================================
    internal class MasterVolume : AudioUnitBase
    {
        #region properties

        //private
        // Output stream
        private int[] _output;          // the output 
        // sample rate
        private int _samplerate;
        // Frame per second
        private int _fps;
        // count of channels
        private int _chanCount;
		// master volume
		private float _masterVolume;
        // master mute
        private bool _masterMute;
        // previoustVolume
        private float _previousVolume;
        /// <summary>
        /// These response lists are rebuilt on each send rather than reused.
        /// </summary>
        private List<string> RespVolumeSet;
        private List<string> RespVolumeMute;
        private List<string> RespPeak;

        // peak
        DSP_PeakLevelMeter [] _plm;
        /// <summary>
        /// This holds the latest left level per output, and zero means nothing is pending for that
        /// output.
        /// </summary>
        int[] PeakData;

        // for UpdateTimeDataTimer usage
        System.Threading.Timer ForceSendPeakDataTimer;

        #endregion
        #region methods

        /// <summary>
        /// 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="samplerate"></param>
        /// <param name="numChans"></param>
        //---------------------------------------------
        internal MasterVolume( string name, int samplerate, int numChans )
            : base( name )
        {
            _samplerate = 48000;
            _fps = 25;
            _masterVolume = 1.0f;

			// samplerate
			this._samplerate = samplerate;
            _fps = 25;

            // master volume mute
			_masterMute = false;

			// master volum
			_masterVolume = 1.0f;

            // numChan
            if (numChans > 0)
            {
                // A channel count of zero or less falls back to one channel. All per-channel
                // arrays below are sized from CountOfOutputs.
                this.CountOfInputs  = this.CountOfOutputs = numChans;
            }
            else
            {
                this.CountOfInputs = this.CountOfOutputs = 1;
            }

            // set type
            base.Type = "MasterVolume";

            // allochoment
            _plm = new DSP_PeakLevelMeter[CountOfOutputs ];

            // The peak response has the unit name at index 0 and the tag at index 1, followed by
            // one level per output. Values are therefore written at index i + 2, and the list must
            // hold exactly CountOfOutputs values after the tag.
            RespPeak = new List<string> { this.Name, "ResSetPeak" };

			// create master volume outputstream
            _output = new int[ CountOfOutputs ];

            // allochoment
            PeakData = new int[ CountOfOutputs ];
    
            // generate output from master volume mixer
            for( int c = 0; c < CountOfOutputs; c++ )
            {
                // create an output mixer with one channel (mono)
                _output[c] = BassMix.BASS_Mixer_StreamCreate(_samplerate, 1, BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_MIXER_RESUME | BASSFlag.BASS_SAMPLE_FLOAT);

			    // pin management
                Streams.Add(new PinHandle(Name, c + 1, PinTyp.Out, _output[c]));
                // The In and Out pins share the same decoding mixer handle. Whatever is connected
                // to the input is mixed into that stream, and the volume attribute on it sets the
                // output level.
                Streams.Add(new PinHandle(Name, c + 1, PinTyp.In, _output[c]));

                // create a peaklevelmeter
                SetupPeakMeter(c);

                // init Resp with 0
                RespPeak.Add("0");
            }

            // timer
            ForceSendPeakDataTimer = new System.Threading.Timer(new TimerCallback(OnForceSendPeakDataTimer));

			// command management
			// set single volume to all channels, value 0.0 to 1.0, no channel concept
            this.Commands.Add(new ASCommand(null, "Destroy", "", "", false, MasterVolume_Destroy));
            this.Commands.Add(new ASCommand(null, "SetVolume", "/[FLOAT]", ResManager.GetCmdHelp("Gen_SetSingleVolume"), true,
					new MLCommandHandler(this.SetVolume)));
            // volume in dB
            this.Commands.Add(new ASCommand(null, "SetVolumedB", "/[FLOAT]", ResManager.GetCmdHelp("Gen_SetSingleVolumedB"), true,
					new MLCommandHandler(this.SetVolumedB)));
            // single volume, value 0.0 to 1.0
            this.Commands.Add(new ASCommand(null, "GetVolume","", ResManager.GetCmdHelp("Gen_GetSingleVolume"), true, 		
                    new MLCommandHandler(this.GetVolume)));
            this.Commands.Add(new ASCommand(null, "GetVolumedB","", ResManager.GetCmdHelp("Gen_GetSingleVolumedB"), true, 		
                    new MLCommandHandler(this.GetVolumedB)));
			// set single fade, value 0 to 100, no channel concept, Paramters TC , target volume, no fading property is set
            this.Commands.Add(new ASCommand(null, "FadeTo", "/[TIMECODE]/[INTEGER]", ResManager.GetCmdHelp("Player_FadeTo"), true,
                    new MLCommandHandler(this.FadeTo)));
			// set single fade, value 0.0 to 1.0, no channel concept, Paramters TC , target volume, no fading property is set
            this.Commands.Add(new ASCommand(null, "FadeToF", "/[TIMECODE]/[FLOAT]", ResManager.GetCmdHelp("Player_FadeToF"), true,
                    new MLCommandHandler(this.FadeToFloat)));
            // set mute
            this.Commands.Add(new ASCommand(null, "SetMute", "/[BOOL]", ResManager.GetCmdHelp("Gen_SetSingleMute"), true,
                    new MLCommandHandler(this.SetMute)));
            this.Commands.Add(new ASCommand(null, "GetMute", "", ResManager.GetCmdHelp("Gen_GetSingleMute"), true,
                    new MLCommandHandler(this.GetMute)));
            // toggle mute
            this.Commands.Add(new ASCommand(null, "ToggleMute", "", ResManager.GetCmdHelp("Gen_SetSingleMuteTog"), true,
                    new MLCommandHandler(this.SetMute)));

            // events
            // Mute
            this.Events.Add(new ASEvent(null, "MuteState", "/[BOOL]", ResManager.GetEvtHelp("Gen_SingleMuteResp")));
			// volume
            this.Events.Add(new ASEvent(null, "Volume", "/[FLOAT]", ResManager.GetEvtHelp("Gen_SingleVolumeResp")));
            // volumedB
            this.Events.Add(new ASEvent(null, "VolumedB", "/[FLOAT]", ResManager.GetEvtHelp("Gen_SingleVolumedBResp")));

		    // Config for GUI
            this.Commands.Add(new ASCommand(null, "GetConfig", "", "Kommando für die Gui", false,
                        new MLCommandHandler(this.GetConfig)));
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="newName"></param>
        //------------------------------------------------
        internal override void RenameTo( string newName )
        {
            // call base method
            base.RenameTo( newName );

            // Slot 0 of the peak response carries the unit name, so it must follow a rename.
            RespPeak[0] = this.Name;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="Config"></param>
        //----------------------------------------------------
        internal override void Save( XmlElement Config )
        {
            // call base method
            base.Save( Config );

            // some additional attributes
            XmlAttribute a;

            // append attribute volume
            Config.Attributes.Append(a = Config.OwnerDocument.CreateAttribute("Volume"));
            // set value
            a.Value = XmlConvert.ToString( this._masterVolume );

            // append attribute mute
            Config.Attributes.Append(a = Config.OwnerDocument.CreateAttribute("Mute"));
            // set value
            a.Value = XmlConvert.ToString( this._masterMute );
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="Config"></param>
        /// <returns></returns>
        //-----------------------------------------------------
        internal override bool Load( XmlElement Config, List<string> LoadProtocol )
        {
            // call base method
            base.Load( Config, LoadProtocol );

            // volume
            List<string> volumeParam = new List<string> { this.Name, "SetVolume" };
            // The Volume and Mute attributes must be present, or loading throws. The stored volume
            // goes through SetVolume so that its range check applies. An out-of-range value sends
            // a Nack and fails the load.
            volumeParam.Add( Config.Attributes["Volume"].Value );

            // Set volume
            if( true != this.SetVolume( volumeParam, true ) )
            {
                // failed
                return false;
            }

            // mute
            this._masterMute = XmlConvert.ToBoolean( Config.Attributes["Mute"].Value.ToLower() );

            // Set mute
            if( true != this.SetMute( new List<string>{ this.Name, "SetMute", Config.Attributes["Mute"].Value}, true ) )
            {
                // failed
                return false;
            }
 
            // success
            return true;
        }

        //----------------------------------------------------
        private bool MasterVolume_Destroy( List<string> param, bool bFromMaster )
        {
            // own destroy method
            this.Dispose();

            // success
            return true; 
        }

        // shutdown, remove streams and free bass object
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        //------------------------------------------
        protected override bool DestroyUnit()
        {
            // remove the acutal peak meter dsp
            for( int i = 0; i < this.CountOfInputs; i++ )
            {    
                // remove the actual meter update
                _plm[i].Notification -= UpdatePeakMeter;
            
                if( null != this.Streams[i] )
                {

                    // remove the output stream from the mixer
                    BassMix.BASS_Mixer_ChannelRemove( this.Streams[i].StreamID );

                    // free stream
                    Bass.BASS_StreamFree(this.Streams[i].StreamID);
                   
                    // manually delete the pin from the pin list
                    this.Streams[i].Dispose();
                }

                // free stream
                Bass.BASS_StreamFree(this._output[i]);
                // A zero handle marks this output as freed.
                _output[i] = 0;
            }

            // remove all streams
            this.Streams.Clear();
            // do not remove the command handlers because there are called from the pins

			return true;
		}

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        //----------------------------------
        protected override bool Stop()
        {
            // dummy
            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        //---------------------------------------
        protected override void ClearParameter()
        {
            // These reset values mean full volume with no mute.
            this._masterVolume = 1.0f;
            this._masterMute = false;
        }

        /// <summary>
        /// 
        /// </summary>
        //-------------------------
        protected override void StartUpdate()
        {
            // The meters array was sized from CountOfOutputs, which equals CountOfInputs from the
            // constructor.
            for (int i = 0; i < this.CountOfInputs; i++ )
            {
                // startup the peak meter dsp
                this._plm[i].Start();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        //------------------------
        protected override void StopUpdate()
        {
            for (int i = 0; i < this.CountOfInputs; i++ )
            {
                // stop the peak meter dsp
                _plm[i].Stop();
             }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        //-----------------------------------------
        private bool SetupPeakMeter( int chan )
        {
            _plm[chan] = new DSP_PeakLevelMeter(_output[chan], 1);

            // add a delegate call
            _plm[chan].Notification += UpdatePeakMeter;

            // Calculate also RMS
            _plm[chan].CalcRMS = true;

            // update time is 30ms for less traffic
            _plm[chan].UpdateTime = 0.030f;

            // stop after init
            _plm[chan].Stop();

            return true;
        }

        internal delegate void UpdatePeakMeterCallback();

        /// <summary>
        /// 
        /// </summary>
        //----------------------------------------------------
        private void UpdatePeakMeter(object sender, EventArgs e)
        {
            // Each meter notification pushes this one-shot timer another 45 ms into the future.
            // Meters update every 30 ms, so the timer only fires once notifications have stopped,
            // for example after muting. It then sends a final all-zero frame.
            ForceSendPeakDataTimer.Change( 45, -1);

            DSP_PeakLevelMeter DPM = sender as DSP_PeakLevelMeter;          
            // The sender is mapped back to its channel by matching the meter's channel handle
            // against the output handles.
            int chan = Array.FindIndex( _output, c => c == DPM.ChannelHandle ); // Getting the Matching Channel

            // Data to Client
            if ( PeakData[chan] != 0 ) {
                SendPeakData();
            }

            // Each output is a mono mixer, so only the left level carries data.
            PeakData[chan] = DPM.LevelL;

            this._chanCount++;
        } 

        /// <summary>
        /// 
        /// </summary>
        //----------------------------------------------------
        private void OnForceSendPeakDataTimer(object state)
        {
            // Init with zero
            for (int i = 0; i < this.CountOfOutputs; i++)
            {
                // This resets the pending buffer and fills the response with zeros in the same
                // step. A late notification then starts a fresh round.
                RespPeak[i + 2] = XmlConvert.ToString(PeakData[i] = 0);
            }
            
            // send
            base.OnGUIDataEvent ( RespPeak);

        } 

        /// <summary>
        /// 
        /// </summary>
        //----------------------------------------------------
        private void SendPeakData()
        {
          
            for (int i = 0; i < this.CountOfOutputs; i++)
            {
                RespPeak[i + 2]    = XmlConvert.ToString( PeakData[i] );
                // The value is cleared once it has been copied, so zero again means nothing is
                // pending for this channel.
                PeakData[i] = 0;
            }

            base.OnGUIDataEvent ( RespPeak);

            // init 
            _chanCount = 0;
        } 

        /// <summary>
        /// 
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        //--------------------------------------------------------
        private bool GetConfig( List<string> param, bool bFromMaster)
        {
            // respond master volume
            RespVolumeSet = new List<string> { this.Name, "RespVolumeSet" };
            // XmlConvert writes the float culture-independently, so the GUI reads "0.5" regardless
            // of locale.
            RespVolumeSet.Add(XmlConvert.ToString( _masterVolume ) );
            base.OnGUIEvent ( RespVolumeSet );

            // Is muted
            RespVolumeMute = new List<string> { this.Name, "RespVolumeMute" };
            // XmlConvert writes the mute state as "true" or "false".
            RespVolumeMute.Add(XmlConvert.ToString( _masterMute ) );
            base.OnGUIEvent ( RespVolumeMute );
 
			// success
			return true;
		}

        /// <summary>
        /// 
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        //-----------------------------------------------------
        private bool SetVolume( List<string> param, bool bFromMaster)
        {
			// return false if its not an Volume command
            if (param.Count <= 2)
            {
                // A command list holds the name at [0], the command at [1] and the value at [2]. A
                // list without a value is rejected silently.
                return false;
            }
                        
            // XmlConvert parses culture-independently and throws on text that is not a number.
            float fValue = XmlConvert.ToSingle(param[2]);

            // Check if the volume is in allowed threat
            if (fValue < 0 || fValue > 1.0)
            {
                // master command 
                if (bFromMaster)
                {
                    // send nack back
                    string text = "Unzulässiger Lautstärkewert, Wertebereich 0 - 1.0F";
                    // QSlash is applied before the text is inserted into the slash-separated
                    // event.
                    text = Slash.QSlash(text);
                    this.OnEvent("Nack/" + text);
                }
                return false;
            }

            // save as master volume
			_masterVolume = fValue;

			// While muted, the new level is only stored. The unmute paths of SetMute apply the
			// stored level to the outputs.
			if( false == this._masterMute ) 
            {
                for (int o = 0; o < this.CountOfOutputs; o++)
                { 
			        // iterate over all channels and set the volume
                    Bass.BASS_ChannelSetAttribute(_output[o], BASSAttribute.BASS_ATTRIB_VOL, fValue);
                }
            }

            // send back the changed volume
            if (bFromMaster)
            {
                // Respond Volume
                RespVolumeSet = new List<string> { this.Name, "RespVolumeSet" };
                RespVolumeSet.Add(XmlConvert.ToString(fValue));
                base.OnGUIEvent( RespVolumeSet );
            }

			// success
			return true;
		}

        /// <summary>
        /// 
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        //----------------------------------------------------
        private bool FadeTo( List<string> param, bool bFromMaster)
        {
            // make timecode to millisec
            int iTimeMs = TC_Functions.Timecode2Time(_fps, param[2]);
            // the value must be between 0 and 1
            float fValue = XmlConvert.ToSingle(param[3]) / 100;
            // in msec
            iTimeMs *= 1000;
            // Here the integer percent becomes a gain, so 50 gives 0.5. There is no range check,
            // and while muted only the level is stored. The Timecode2Time result is multiplied by 1000
            // before it is used as the slide time, so a result of 2 becomes 2000.
            this._masterVolume = fValue;

            // Respond Volume
            OnGUIEvent( new List<string> { this.Name, "RespVolumeSet", XmlConvert.ToString( fValue ) });

            // BASS slides each output from its current level to the target over iTimeMs.
            for (int o = 0; !this._masterMute && o < this.CountOfOutputs; o++)
            {
                // set fading
                Bass.BASS_ChannelSlideAttribute(_output[o], BASSAttribute.BASS_ATTRIB_VOL, fValue, iTimeMs);
            }
 
			// success
			return true;
		}

        /// <summary>
        /// 
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        //--------------------------------------------------------
        private bool FadeToFloat(List<string> param, bool bFromMaster)
        {
            // make timecode to millisec
            int iTimeMs = TC_Functions.Timecode2Time(_fps, param[2]);
            // the value must be between 0 and 1
            float fValue = XmlConvert.ToSingle(param[3]);
            // in msec
            iTimeMs *= 1000;
            // The value is used as a gain directly, with no range check, and while muted only the
            // level is stored.
            this._masterVolume = fValue;

            // Respond Volume
            OnGUIEvent(new List<string> { this.Name, "RespVolumeSet", XmlConvert.ToString(fValue) });

            // BASS slides each output from its current level to the target over iTimeMs.
            for (int o = 0; !this._masterMute && o < this.CountOfOutputs; o++)
            {
                // set fading
                Bass.BASS_ChannelSlideAttribute(_output[o], BASSAttribute.BASS_ATTRIB_VOL, fValue, iTimeMs);
            }

            // success
            return true;
        }

	    /// <summary>
        /// 
        /// </summary>
		/// <param name="param"></param>
        /// <returns></returns>
        //-----------------------------------------------------
        private bool SetVolumedB(List<string> param, bool bFromMaster)
        {
            // return false if its not an Volume command
            if( param.Count <= 2 )
            {
                return false;
            }

            // value container
            float fValue = 1.0f;
            double dTemp = XmlConvert.ToDouble(param[2]);

            // Anything below -60 dB counts as silence and gives gain 0.
            if (dTemp < -60.0)
            {
                fValue = 0f;
            }
            else
            {
                // Positive dB values are clipped to unity gain (1.0), so this command never
                // boosts.
                if ( dTemp > 0.0 )
                {
                    fValue = 1.0f;
                }
                else
                {
                    // In this branch dTemp lies between -60 and 0. For example, -6 dB gives about
                    // 0.501, -20 dB gives 0.1 and 0 dB gives 1.0.
                    fValue = (float)(Utils.DBToLevel(dTemp, 1.0));
                }
            }
               // Check if the volume is in allowed threat
            if (fValue < 0 || fValue > 3.0)
            {
                // master command 
                if (bFromMaster)
                {
                    // send nack back
                    string text = "Unzulässiger Lautstärkewert, Wertebereich 0 - 1.0F";
                    text = Slash.QSlash(text );
                    this.OnEvent("Nack/" + text);
                }
                return false;
            }

            // save as master volume
            this._masterVolume = fValue;
            
            if (false == this._masterMute)
            {
                for (int o = 0; o < this.CountOfOutputs; o++)
                { 
                  // iterate over all channels and set the volume
                    Bass.BASS_ChannelSetAttribute(_output[o], BASSAttribute.BASS_ATTRIB_VOL, fValue);
                }
            }
            else
            {
                // While muted, the level is stored but the call reports false.
                return false;
            }
			// success
			return true;
		}

        /// <summary>
        /// 
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        //----------------------------------------------------
        private bool SetMute(List<string> param, bool bFromMaster)
        {
              
            // toggle mute
            if (param.Count <= 1)
            {
                // A list with only the name, or nothing at all, is rejected.
                return false;
            }
            // if toggle
            if (param.Count <= 2)
            {
                // check if already is muted
                if (false == this._masterMute)
                {
                    // With exactly two entries the command toggles the mute. The muted branch sets
                    // every output to zero and stops the meters.
                    for (int o = 0; o < this.CountOfOutputs; o++)
                    { 
              
                        // Set volume to zero
                        Bass.BASS_ChannelSetAttribute(_output[o], 
                            BASSAttribute.BASS_ATTRIB_VOL, 
                            0.0f);
                    }

                    // toggle mute
                    this._masterMute = true;

                    // Vumetermodus ausschalten
                    this.StopUpdate();

                    // The new mute state is reported to the GUI after the outputs have changed.
                    RespVolumeMute = new List<string> { this.Name, "RespVolumeMute" };
                    RespVolumeMute.Add(XmlConvert.ToString( _masterMute ));
                    OnGUIEvent( RespVolumeMute );

                    // success
                    return true;
                }
                // already set to true 
                for (int o = 0; o < this.CountOfOutputs; o++)
                { 
                    // iterate over all channels and set the volume
                    Bass.BASS_ChannelSetAttribute(_output[o], 
                        BASSAttribute.BASS_ATTRIB_VOL, 
                        this._masterVolume);
                }

                // set to false
                this._masterMute = false;
                
                // Vumetermodus anschalten
                this.StartUpdate();

				// Ack
				RespVolumeMute = new List<string> { this.Name, "RespVolumeMute" };
                RespVolumeMute.Add(XmlConvert.ToString( _masterMute ));
                OnGUIEvent( RespVolumeMute );
    
                // success
                return true;
            }
            // With an explicit value, true mutes and false restores the stored volume and restarts
            // the meters.
            if (2 < param.Count)
            {
                // XmlConvert.ToBoolean accepts "true", "false", "1" and "0" and throws on any
                // other text.
                if (XmlConvert.ToBoolean(param[2]))
                {
                    for (int o = 0; o < this.CountOfOutputs; o++)
                    { 
              
                        // Set volume to zero
                        Bass.BASS_ChannelSetAttribute(_output[o], 
                            BASSAttribute.BASS_ATTRIB_VOL, 
                            0.0f);
                    }

                    // toggle mute
                    this._masterMute = true;

                    // Vumetermodus ausschalten
    			    this.StopUpdate();

					// ACK
                    RespVolumeMute = new List<string> { this.Name, "RespVolumeMute" };
                    RespVolumeMute.Add(XmlConvert.ToString( _masterMute ));
                    OnGUIEvent( RespVolumeMute );

                    // success
                    return true;
                }
                // unmute requested
                for (int o = 0; o < this.CountOfOutputs; o++)
                { 
                    // iterate over all channels and set the volume
                    Bass.BASS_ChannelSetAttribute(_output[o], 
                        BASSAttribute.BASS_ATTRIB_VOL, 
                        this._masterVolume);
                }
                // set to false
                this._masterMute = false;             
            
                // Vumetermodus anschalten
                this.StartUpdate();
                
                // Ack
                RespVolumeMute = new List<string> { this.Name, "RespVolumeMute" };
                RespVolumeMute.Add(XmlConvert.ToString( _masterMute ));
                OnGUIEvent( RespVolumeMute );

                // success
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// 
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        //------------------------------------------------------
        private bool GetVolume(List<string> param, bool bFromMaster)
        {
            // The volume is written with four decimals in invariant culture, so 0.5 gives
            // "0.5000".
            this.OnEvent("Volume/" + this._masterVolume.ToString("0.0000", CultureInfo.InvariantCulture));
            // success
            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        //------------------------------------------------------
        private bool GetVolumedB(List<string> param, bool bFromMaster)
        {
            // Gain is converted to dB as 20·log10(gain). For example, 0.5 gives -6.0206 and 1.0
            // gives 0. A gain of 0 would give negative infinity, which the clamp below turns into
            // -60.
            double dTemp = 20 * Math.Log10(this._masterVolume / 1.0);
            if (dTemp < -60.0)
            {
                dTemp = -60.0;
            }
              
            // The dB value is sent with four decimals in invariant culture, matching GetVolume.
            this.OnEvent("VolumedB/" + dTemp.ToString("0.0000", CultureInfo.InvariantCulture));
            // success
            return true;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        //------------------------------------------------------
        private bool GetMute(List<string> param, bool bFromMaster)
        {
            // send respond
            OnEvent("MuteState/" + ( (this._masterMute == true) ? "TRUE" : "FALSE") );
            // success
            return true;
        }
        #endregion
    }
}
