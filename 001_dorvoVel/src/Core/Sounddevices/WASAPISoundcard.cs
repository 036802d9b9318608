using System;
using System.Collections.Generic;
using Un4seen.Bass;
using Un4seen.BassWasapi;
using System.Diagnostics;

namespace dorvoVel.Core.Sounddevices
{
    /// <summary>
    /// Wraps one WASAPI device. Each input channel gets its own handler and decode stream, handed
    /// out as a PinHandle numbered from 1.
    /// </summary>
    class WASAPISoundcard : Soundcard, IDisposable
    {
        #region Attributes

        bool inputstate = false;
        bool outputstate = false;

        BASS_WASAPI_INFO bwi = null;
        BASS_WASAPI_DEVICEINFO bdi = null;

        List<PinHandle> inputStreams = null;
        List<PinHandle> outputStreams = null;

        BassWasapiHandler[] wasapiInputHandlers = null;

        BassWasapiHandler[] wasapiOutputHandlers = null;

        float[] inputVolumePuffer = null;
        float[] outputVolumePuffer = null;

        bool[] inputMuteState = null;
        bool[] outputMuteState = null;

        #endregion

        #region Properties

        internal string InputName { get; set; }

        internal string OutputName { get; set; }

        #endregion

        #region constructors

        internal WASAPISoundcard(string cardname, int inputs, int outputs, int id, int samplerate)
            : base(cardname, inputs, outputs, id, samplerate)
        {

        }
        #endregion

        #region Shared Soundcard Methods
        /// <summary>
        /// Opens all input channels and starts the device. If the device cannot be selected, or its
        /// name or channel count differs from the configured values, bdi is rebuilt from the
        /// configured values so CardName keeps its configured name.
        /// </summary>
        internal override List<PinHandle> StartInput(string name)
        {
            this.InputName = name;

            if (!BassWasapi.BASS_WASAPI_SetDevice(CardID))
            {
                inputstate = false;
                bdi = new BASS_WASAPI_DEVICEINFO();
                bdi.name = this.CardName;
                bdi.mixchans = this.InputCount;
            }
            bwi = BassWasapi.BASS_WASAPI_GetInfo();
            bdi = BassWasapi.BASS_WASAPI_GetDeviceInfo(CardID);
            if (bwi == null || bdi == null || bdi.name != this.CardName || bdi.mixchans != this.InputCount)
            {
                inputstate = false;
                bdi = new BASS_WASAPI_DEVICEINFO();
                bdi.name = this.CardName;
                bdi.mixchans = this.InputCount;
            }

            // The configured input count wins. Only when it is 0 does the channel count reported
            // by the device decide; a device that cannot be read keeps the configured count.
            int ch = 0;
            if (this.InputCount > 0)
            {
                ch = this.InputCount;
            }
            else
            {
                ch = (bwi != null) ? bwi.chans : bdi.mixchans;
            }

            this.CardName = bdi.name;

            wasapiInputHandlers = new BassWasapiHandler[ch];
            inputVolumePuffer = new float[ch];
            inputMuteState = new bool[ch];

            inputStreams = new List<PinHandle>();
            for (int i = 0; i < ch; i++)
            {
                // One mono handler per channel, all on the same device at the configured sample
                // rate.
                wasapiInputHandlers[i] = new BassWasapiHandler(this.CardID, true, this.Samplerate, 1, 0f, 0f);

                // Because of the decode flag, OutputChannel is a stream the consumer must pull
                // data from. BASS does not play it itself.
                wasapiInputHandlers[i].SetFullDuplex(CardID,
                  BASSFlag.BASS_STREAM_DECODE, false);

                inputVolumePuffer[i] = 1;
                inputMuteState[i] = false;
                inputStreams.Add(new PinHandle(this.InputName, i + 1, PinTyp.Out, wasapiInputHandlers[i].OutputChannel));
            }

            // Bypass is cleared only after every handler exists, and before the device starts.
            for (int i = 0; i < ch; i++)
            {
                wasapiInputHandlers[i].BypassFullDuplex = false;
            }
            if (!BassWasapi.BASS_WASAPI_Start())
            {
                inputstate = false;
            }

            return inputStreams;
        }

        /// <summary>
        /// Putting zero bytes adds nothing and returns the amount already queued. Above 40960
        /// bytes, the consumer is probably not pulling fast enough.
        /// </summary>
        private void BufCheck(object State)
        {
            for (int i = 0; i < this.InputCount; i++)
            {
                //Wenn Input noch nicht gestartet
                if (wasapiInputHandlers.Length <= i || wasapiInputHandlers[i] == null)
                {
                    // Channels are created in order, so the first missing handler means none after
                    // it exist either.
                    break;
                }
                int buffer = Bass.BASS_StreamPutData(wasapiInputHandlers[i].OutputChannel, IntPtr.Zero, 0);
                if (buffer > 40960)
                {
                    Trace.WriteLine("Input " + i + " has probably too much data (" + buffer + ")");
                }
            }
        }

        /// <summary>
        /// Disposes each handler and drops the array, so a new start is needed before outputs can
        /// be used again.
        /// </summary>
        internal override bool DestroyOutput()
        {
            for (int i = 0; i < OutputCount; i++)
            {
                if (wasapiOutputHandlers[i] != null)
                {
                    wasapiOutputHandlers[i].Dispose();
                    wasapiOutputHandlers[i] = null;
                }
            }
            wasapiOutputHandlers = null;
            return true;
        }

        /// <summary>
        /// Disposes each handler and drops the array, so StartInput must run again before any input
        /// call.
        /// </summary>
        internal override bool DestroyInput()
        {
            for (int i = 0; i < wasapiInputHandlers.Length; i++)
            {
                if (wasapiInputHandlers[i] != null)
                {
                    wasapiInputHandlers[i].Dispose();
                    wasapiInputHandlers[i] = null;
                }
            }
            wasapiInputHandlers = null;
            return true;
        }


        #endregion

        #region IO Input Control Methods 

        /// <summary>
        /// Linear gain from 0 to 4, where 4 is about +12 dB. While muted, only the stored value
        /// changes, so unmuting restores it.
        /// </summary>
        internal override bool SetInputVolume(int inputnum, float volume)
        {
            if (inputnum < InputCount && inputnum >= 0)
            {
                if (volume <= 4 && volume >= 0)
                {
                    if (!inputMuteState[inputnum])
                    {
                        wasapiInputHandlers[inputnum].Volume = volume;
                    }
                    inputVolumePuffer[inputnum] = volume;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Below -60 dB the input becomes silent (0). Otherwise the dB value is converted to linear
        /// gain, e.g. -6 dB gives about 0.501.
        /// </summary>
        internal override bool SetInputVolumedB(int inputnum, float volume)
        {
            float vol = 1;
            if (volume < -60)
            {
                vol = 0;
            }
            else if (Utils.DBToLevel(volume, 1.0) > 4.0)
            {
                vol = 4;
            }
            else
            {
                vol = (float)Utils.DBToLevel(volume, 1.0);
            }
            if (inputnum < InputCount && inputnum >= 0)
            {
                if (vol <= 4 && vol >= 0)
                {
                    if (!inputMuteState[inputnum])
                    {
                        wasapiInputHandlers[inputnum].Volume = vol;
                    }
                    inputVolumePuffer[inputnum] = vol;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Each call toggles the state and does not read the mute argument. Unmuting restores the
        /// stored volume. Returns the new state.
        /// </summary>
        internal override bool SetInputMute(int inputnum, bool mute)
        {
            if (inputnum < InputCount && inputnum >= 0)
            {
                if (!inputMuteState[inputnum])
                {
                    wasapiInputHandlers[inputnum].Volume = 0;
                    inputMuteState[inputnum] = true;
                }
                else
                {
                    wasapiInputHandlers[inputnum].Volume = inputVolumePuffer[inputnum];
                    inputMuteState[inputnum] = false;
                }
            }
            return inputMuteState[inputnum];
        }

        /// <summary>
        /// An out-of-range index returns NegativeInfinity rather than throwing.
        /// </summary>
        internal override float GetInputVolume(int inputnum)
        {
            if (inputnum < InputCount && inputnum >= 0)
            {
                return inputVolumePuffer[inputnum];
            }
            else
            {
                return Single.NegativeInfinity;
            }
        }

        /// <summary>
        /// The stored gain is converted back to dB, e.g. 0.5 gives about -6.02 dB. A gain of 0
        /// gives minus infinity, which is clamped to -60.
        /// </summary>
        internal override float GetInputVolumedB(int inputnum)
        {
            if (inputnum < InputCount && inputnum >= 0)
            {
                double db = 20 * Math.Log10(inputVolumePuffer[inputnum]);
                if (db < -60)
                {
                    db = -60;
                }
                return (float)db;
            }
            else
            {
                return Single.NegativeInfinity;
            }
        }

        /// <summary>
        /// An out-of-range index reports the channel as muted.
        /// </summary>
        internal override bool GetInputMute(int inputnum)
        {
            if (inputnum < InputCount && inputnum >= 0)
            {
                return inputMuteState[inputnum];
            }
            else
            {
                return true;
            }
        }

        #endregion

        #region IO Output Control Methods

        /// <summary>
        /// Only stores the name. No output streams are created, and the caller gets null.
        /// </summary>
        internal override List<PinHandle> StartOutput(string name)
        {
            this.OutputName = name;
            return null;
        }

        internal override bool SetOutputVolume(int outputnum, float volume)
        {
            if (outputnum < OutputCount && outputnum >= 0)
            {
                if (volume <= 4 && volume >= 0)
                {
                    if (!outputMuteState[outputnum])
                    {
                        wasapiOutputHandlers[outputnum].Volume = volume;
                    }
                    outputVolumePuffer[outputnum] = volume;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        internal override bool SetOutputVolumedB(int outputnum, float volume)
        {
            float vol = 1;
            if (volume < -60)
            {
                vol = 0;
            }
            else if (Utils.DBToLevel(volume, 1.0) > 4.0)
            {
                vol = 4;
            }
            else
            {
                vol = (float)Utils.DBToLevel(volume, 1.0);
            }
            if (outputnum < OutputCount && outputnum >= 0)
            {
                if (vol <= 4 && vol >= 0)
                {
                    if (!outputMuteState[outputnum])
                    {
                        wasapiOutputHandlers[outputnum].Volume = vol;
                    }
                    outputVolumePuffer[outputnum] = vol;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Each call toggles the state and does not read the mute argument. Returns the new state.
        /// </summary>
        internal override bool SetOutputMute(int outputnum, bool mute)
        {
            if (outputnum < OutputCount && outputnum >= 0)
            {
                if (!outputMuteState[outputnum])
                {
                    wasapiOutputHandlers[outputnum].Volume = 0;
                    outputMuteState[outputnum] = true;
                }
                else
                {
                    wasapiOutputHandlers[outputnum].Volume = outputVolumePuffer[outputnum];
                    outputMuteState[outputnum] = false;
                }
            }
            return outputMuteState[outputnum];
        }

        internal override float GetOutputVolume(int outputnum)
        {
            if (outputnum < OutputCount && outputnum >= 0)
            {
                return outputVolumePuffer[outputnum];
            }
            else
            {
                return Single.NegativeInfinity;
            }
        }

        internal override float GetOutputVolumedB(int outputnum)
        {
            if (outputnum < OutputCount && outputnum >= 0)
            {
                // Same conversion as the input side; silence is reported as -60 dB.
                double db = 20 * Math.Log10(outputVolumePuffer[outputnum]);
                if (db < -60)
                {
                    db = -60;
                }
                return (float)db;
            }
            else
            {
                return Single.NegativeInfinity;
            }
        }

        internal override bool GetOutputMute(int outputnum)
        {
            if (outputnum < OutputCount && outputnum >= 0)
            {
                return outputMuteState[outputnum];
            }
            else
            {
                return true;
            }
        }


        #endregion

        #region IDisposable Members

        /// <summary>
        /// Inputs are released before outputs.
        /// </summary>
        public void Dispose()
        {
            if (wasapiInputHandlers != null)
            {
                DestroyInput();
            }
            if (wasapiOutputHandlers != null)
            {
                DestroyOutput();
            }
        }

        #endregion
    }
}
