/*
 * Drives one ASIO device through the BASS ASIO library and exposes its channels to the rest of the
 * program as PinHandle lists. StartInput and StartOutput each initialise the device by CardID and
 * work out how many channels to use. They then build one handler per channel and start the device.
 * Input pins carry decoding streams that other code reads from. Output pins carry mixer streams
 * that a driver callback drains after first asking Controller to pull data on channel 0. The
 * per-channel volume and mute methods keep a remembered volume so that unmuting restores it, and
 * Dispose tears everything down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Mix;
using Un4seen.BassAsio;
using Un4seen.BassWasapi;

namespace dorvoVel.Core.Sounddevices
{
    /// <summary>
    /// Registers itself in DirectX.AsioCards when constructed; input and output are set up
    /// separately and share one ASIO device selected by CardID.
    /// </summary>
    class ASIOSoundcard : Soundcard, IDisposable
    {
        internal string InputName { get; set; }

        internal string OutputName { get; set; }

        internal override int Samplerate
        {
            // Selects CardID before asking for the rate, because BASS ASIO calls act on the device
            // selected for the calling thread. A result of -1 means no rate could be read, and the
            // configured default is used instead.
            get
            {
                BassAsio.BASS_ASIO_SetDevice(CardID);
                var rate = (int)BassAsio.BASS_ASIO_GetRate();
                if (rate == -1)
                {
                    return Properties.Settings.Default.SampleRate;
                }
                return rate;
            }
            set
            {
                BassAsio.BASS_ASIO_SetDevice(CardID);
                BassAsio.BASS_ASIO_SetRate(value);
            }
        }

        internal ASIOSoundcard(string cardname, int inputs, int outputs, int id, int samplerate)
            : base(cardname, inputs, outputs, id, samplerate)
        {
            DirectX.AsioCards.Add(this);
        }

        bool inputstate;
        bool outputstate;

        List<PinHandle> inputStreams;
        List<PinHandle> outputStreams;

        BassAsioHandler[] asioInputHandlers;
        BassAsioHandler[] asioOutputHandlers;

        /// <summary>
        /// Holds the last volume set for each channel, updated even while the channel is muted, so
        /// SetInputMute(false) can put it back.
        /// </summary>
        float[] inputVolumePuffer;
        float[] outputVolumePuffer;
        bool[] inputMuteState;
        bool[] outputMuteState;

        /// <summary>
        /// Uses the device's reported info when CardID can be selected and the driver's name
        /// matches CardName. When InputCount is nonzero, the reported input count must also equal
        /// it. Otherwise it falls back to a placeholder info built from the stored name and count.
        /// </summary>
        internal override List<PinHandle> StartInput(string name)
        {
            InputName = name;
            BassAsio.BASS_ASIO_Init(CardID, BASSASIOInit.BASS_ASIO_THREAD);
            BASS_ASIO_INFO info;
            if (BassAsio.BASS_ASIO_SetDevice(CardID) == false)
            {
                inputstate = false;
                info = new BASS_ASIO_INFO();
                info.name = CardName;
                info.inputs = InputCount;
            }
            else
            {
                info = BassAsio.BASS_ASIO_GetInfo();
                if (info == null || info.name != this.CardName || (this.InputCount > 0 && info.inputs != this.InputCount))
                {
                    inputstate = false;
                    info = new BASS_ASIO_INFO();
                    info.name = CardName;
                    info.inputs = InputCount;
                }
            }

            // A configured count wins when above zero. For example, InputCount 0 with a driver
            // reporting 8 inputs gives 8 handlers, but on the placeholder path a count of 0 gives
            // no handlers at all.
            var inputs = InputCount > 0 ? InputCount : info.inputs;
            CardName = info.name;


            asioInputHandlers = new BassAsioHandler[inputs];
            inputVolumePuffer = new float[inputs];
            inputMuteState = new bool[inputs];
            inputStreams = new List<PinHandle>();

            for (int inputnum = 0; inputnum < inputs; inputnum++)
            {
                // Creates one single-channel float handler per input, starting at that input's
                // index. It reads Samplerate, which queries the device again on each pass.
                asioInputHandlers[inputnum] = new BassAsioHandler(true, CardID, inputnum, 1, BASSASIOFormat.BASS_ASIO_FORMAT_FLOAT, Samplerate);
                asioInputHandlers[inputnum].UseInput = false;
                // Full duplex into a decoding stream makes the handler's OutputChannel a stream
                // that other code pulls from, rather than one BASS plays by itself.
                asioInputHandlers[inputnum].SetFullDuplex(0, BASSFlag.BASS_STREAM_DECODE, false);
                asioInputHandlers[inputnum].BypassFullDuplex = false;
                asioInputHandlers[inputnum].Volume = 1.0f;
                inputVolumePuffer[inputnum] = 1.0f;
                inputMuteState[inputnum] = false;
                // Pins are numbered from 1 and marked Out, because audio leaves the card here and
                // enters the program.
                inputStreams.Add(new PinHandle(InputName, inputnum + 1, PinTyp.Out, asioInputHandlers[inputnum].OutputChannel));
            }

            // A buffer length of 0 asks BASS ASIO for the driver's preferred buffer size.
            if (!BassAsio.BASS_ASIO_Start(0))
            {
                inputstate = false;
            }
            BassAsio.BASS_ASIO_ErrorGetCode();

            return inputStreams;
        }

        /// <summary>
        /// Disposes every input handler and drops the array. Dispose checks for a null array before
        /// calling this, because the loop reads its Length.
        /// </summary>
        internal override bool DestroyInput()
        {
            for (int i = 0; i < asioInputHandlers.Length; i++)
            {
                if (asioInputHandlers[i] != null)
                {
                    asioInputHandlers[i].Dispose();
                    asioInputHandlers[i] = null;
                }
            }
            asioInputHandlers = null;
            return true;
        }

        /// <summary>
        /// Matches a timer callback signature. Putting zero bytes from a null buffer only queries
        /// how much data is queued on each input stream, and anything above 40960 is traced.
        /// </summary>
        private void BufCheck(object State)
        {
            for (int i = 0; i < asioInputHandlers.Length; i++)
            {
                if (asioInputHandlers[i] != null)
                {
                    var pos = Bass.BASS_StreamPutData(asioInputHandlers[i].OutputChannel, IntPtr.Zero, 0);
                    if (pos > 40960)
                    {
                        Trace.WriteLine("Input " + i + " has probably too much data (" + pos + ")");
                    }
                }
            }
        }

        /// <summary>
        /// Accepts linear volumes from 0 to 4. While a channel is muted, only the stored value
        /// changes: setting 0.5 on a muted input leaves the handler at 0, and unmuting later
        /// applies 0.5.
        /// </summary>
        internal override bool SetInputVolume(int inputnum, float volume)
        {
            if (inputnum < this.InputCount && inputnum >= 0 && volume <= 4.0 && volume >= 0)
            {
                if (inputMuteState[inputnum] == false)
                {
                    asioInputHandlers[inputnum].Volume = volume;
                }
                inputVolumePuffer[inputnum] = volume;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Converts decibels to a linear level. Anything below -60 dB becomes 0, which
        /// GetInputVolumedB reports back as its -60 dB floor. Levels above 4.0 are clamped to 4.0
        /// so that the same range check as SetInputVolume passes.
        /// </summary>
        internal override bool SetInputVolumedB(int inputnum, float volume)
        {
            var vol = 1.0f;
            if (volume < -60.0f)
            {
                vol = 0.0f;
            }
            else if (Utils.DBToLevel(volume, 1.0) > 4.0)
            {
                vol = 4.0f;
            }
            else
            {
                vol = (float)Utils.DBToLevel(volume, 1.0);
            }
            if (inputnum < this.InputCount && inputnum >= 0 && vol <= 4.0 && vol >= 0)
            {
                if (inputMuteState[inputnum] == false)
                {
                    asioInputHandlers[inputnum].Volume = vol;
                }
                inputVolumePuffer[inputnum] = vol;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Muting zeroes only the handler volume and leaves the stored volume alone, so repeated
        /// mute or unmute calls are harmless.
        /// </summary>
        internal override bool SetInputMute(int inputnum, bool mute)
        {
            if (inputnum < this.InputCount && inputnum >= 0)
            {
                if (mute)
                {
                    asioInputHandlers[inputnum].Volume = 0.0f;
                }
                else
                {
                    asioInputHandlers[inputnum].Volume = inputVolumePuffer[inputnum];
                }
                inputMuteState[inputnum] = mute;
                return true;
            }
            return false;
        }

        /// <summary>
        /// An out-of-range index returns negative infinity instead of throwing.
        /// </summary>
        internal override float GetInputVolume(int inputnum)
        {
            if (inputnum < this.InputCount && inputnum >= 0)
            {
                return inputVolumePuffer[inputnum];
            }
            return float.NegativeInfinity;
        }

        internal override float GetInputVolumedB(int inputnum)
        {
            if (inputnum < this.InputCount && inputnum >= 0)
            {
                // For example, a stored 0.5 gives 20·log10(0.5) ≈ -6.02 dB. A stored 0 gives
                // negative infinity, which the next check raises to -60.
                double db = (20 * Math.Log10(inputVolumePuffer[inputnum] / 1.0));
                if (db < -60.0)
                {
                    db = -60.0;
                }
                return (float)db;
            }
            return float.NegativeInfinity;
        }

        /// <summary>
        /// An out-of-range index reports muted.
        /// </summary>
        internal override bool GetInputMute(int inputnum)
        {
            if (inputnum < this.InputCount && inputnum >= 0)
            {
                return inputMuteState[inputnum];
            }
            return true;
        }

        /// <summary>
        /// Mirrors the input into an output's mixer stream, so StartOutput must already have
        /// created asioOutputHandlers.
        /// </summary>
        internal bool SetInputMirror(int inputnum, int outputnum)
        {
            if (inputnum < this.InputCount && inputnum >= 0 && outputnum < this.OutputCount && outputnum >= 0)
            {
                asioInputHandlers[inputnum].SetMirror(asioOutputHandlers[outputnum].OutputChannel);
                return true;
            }
            return false;
        }

        /// <summary>
        /// outputnum is only range-checked. The handler holds one mirror, and that mirror is
        /// removed whichever output is named.
        /// </summary>
        internal bool RemoveInputMirror(int inputnum, int outputnum)
        {
            if (inputnum < this.InputCount && inputnum >= 0 && outputnum < this.OutputCount && outputnum >= 0)
            {
                asioInputHandlers[inputnum].RemoveMirror();
                return true;
            }
            return false;
        }


        /// <summary>
        /// Keeps the delegate in a field so the garbage collector does not reclaim it while the
        /// native driver still holds the callback pointer.
        /// </summary>
        ASIOPROC asAsioOutputProc;

        /// <summary>
        /// Chooses the device info and output count the same way StartInput does, then builds one
        /// mixer stream and one enabled ASIO output channel per output.
        /// </summary>
        internal override List<PinHandle> StartOutput(string name)
        {
            OutputName = name;
            BassAsio.BASS_ASIO_Init(CardID, BASSASIOInit.BASS_ASIO_THREAD);
            BASS_ASIO_INFO info;
            if (BassAsio.BASS_ASIO_SetDevice(CardID) == false)
            {
                outputstate = false;
                info = new BASS_ASIO_INFO();
                info.name = CardName;
                info.outputs = OutputCount;
            }
            else
            {
                info = BassAsio.BASS_ASIO_GetInfo();
                if (info == null || info.name != this.CardName || (this.OutputCount > 0 && info.outputs != this.OutputCount))
                {
                    outputstate = false;
                    info = new BASS_ASIO_INFO();
                    info.name = CardName;
                    info.outputs = OutputCount;
                }
            }

            var outputs = OutputCount > 0 ? OutputCount : info.outputs;
            CardName = info.name;

            asioOutputHandlers = new BassAsioHandler[outputs];
            outputVolumePuffer = new float[outputs];
            outputMuteState = new bool[outputs];
            outputStreams = new List<PinHandle>();

            // Channels can only be enabled on a stopped device; Start below runs it again.
            BassAsio.BASS_ASIO_Stop();
            // Samplerate reads the device rate, or the settings default when none can be read. The
            // result is written back so the device and the mixer streams below agree.
            BassAsio.BASS_ASIO_SetRate(Samplerate);

            asAsioOutputProc = AsioOutputCallback;

            for (int outputnum = 0; outputnum < outputs; outputnum++)
            {
                // Each output gets a mono float decoding mixer. The non-stop flag keeps it
                // producing silence when nothing is plugged in, so the driver callback always has
                // data.
                int outputstream = BassMix.BASS_Mixer_StreamCreate(Samplerate, 1, BASSFlag.BASS_MIXER_NONSTOP | BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_SAMPLE_FLOAT);
                // When the mixer cannot be created, no handler is made and the channel is not
                // enabled. A pin carrying handle 0 is still added, so pin numbering stays aligned
                // with channel numbers.
                if (outputstream != 0)
                {
                    asioOutputHandlers[outputnum] = new BassAsioHandler()
                    {
                        OutputChannel = outputstream
                    };
                    // The mixer handle is passed as the user pointer, and every channel routes
                    // through AsioOutputCallback.
                    BassAsio.BASS_ASIO_ChannelEnable(false, outputnum, asAsioOutputProc, (IntPtr)(outputstream));
                    BassAsio.BASS_ASIO_ChannelSetFormat(false, outputnum, BASSASIOFormat.BASS_ASIO_FORMAT_FLOAT);
                    BassAsio.BASS_ASIO_ChannelSetRate(false, outputnum, Samplerate);
                }
                Bass.BASS_ErrorGetCode();
                outputVolumePuffer[outputnum] = 1.0f;
                outputMuteState[outputnum] = false;

                // Output pins are marked In, because the program feeds data into them for the
                // card.
                outputStreams.Add(new PinHandle(OutputName, outputnum + 1, PinTyp.In, outputstream));
            }

            if (!BassAsio.BASS_ASIO_Start(0))
            {
                outputstate = false;
            }
            BassAsio.BASS_ASIO_ErrorGetCode();
            return outputStreams;
        }

        /// <summary>
        /// Pulls passive pin data only when channel 0 is called, so the pull happens once per
        /// driver buffer rather than once per output channel. length is the number of bytes the
        /// driver wants.
        /// </summary>
        private int AsioOutputCallback(bool input, int channel, IntPtr buffer, int length, IntPtr user)
        {
            if (channel == 0)
            {
                Controller.Instance.PerformPassivePinDataPull(length);
            }
            // Channel maps directly to the handler index. DestroyOutput may clear the array on
            // another thread, so it is read once here, and a channel without a handler gives no data.
            var handlers = asioOutputHandlers;
            if (handlers == null || handlers[channel] == null)
            {
                return 0;
            }
            return handlers[channel].AsioOutputCallback(input, channel, buffer, length, user);
        }

        /// <summary>
        /// Callers must not call this again once the array is null; Dispose checks first.
        /// </summary>
        internal override bool DestroyOutput()
        {
            // Cleared before the handlers are disposed, so the driver callback stops using them.
            var handlers = asioOutputHandlers;
            asioOutputHandlers = null;
            for (int i = 0; i < handlers.Length; i++)
            {
                if (handlers[i] != null)
                {
                    handlers[i].Dispose();
                    handlers[i] = null;
                }
            }
            return true;
        }

        /// <summary>
        /// Works like SetInputVolume, but on output handlers and their stored volumes.
        /// </summary>
        internal override bool SetOutputVolume(int outputnum, float volume)
        {
            if (outputnum < this.OutputCount && outputnum >= 0 && volume <= 4.0 && volume >= 0)
            {
                if (outputMuteState[outputnum] == false)
                {
                    asioOutputHandlers[outputnum].Volume = volume;
                }
                outputVolumePuffer[outputnum] = volume;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Converts decibels to a linear level in the same way as SetInputVolumedB: -60 dB and
        /// below become silence, and levels above 4.0 are clamped.
        /// </summary>
        internal override bool SetOutputVolumedB(int outputnum, float volume)
        {
            var vol = 1.0f;
            if (volume < -60.0f)
            {
                vol = 0.0f;
            }
            else if (Utils.DBToLevel(volume, 1.0) > 4.0)
            {
                vol = 4.0f;
            }
            else
            {
                vol = (float)Utils.DBToLevel(volume, 1.0);
            }
            if (outputnum < this.OutputCount && outputnum >= 0 && vol <= 4.0 && vol >= 0)
            {
                if (outputMuteState[outputnum] == false)
                {
                    asioOutputHandlers[outputnum].Volume = vol;
                }
                outputVolumePuffer[outputnum] = vol;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Zeroes or restores only the handler volume; the stored output volume is left unchanged.
        /// </summary>
        internal override bool SetOutputMute(int outputnum, bool mute)
        {
            if (outputnum < this.OutputCount && outputnum >= 0)
            {
                if (mute)
                {
                    asioOutputHandlers[outputnum].Volume = 0.0f;
                }
                else
                {
                    asioOutputHandlers[outputnum].Volume = outputVolumePuffer[outputnum];
                }
                outputMuteState[outputnum] = mute;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns negative infinity for an index outside 0 to OutputCount - 1.
        /// </summary>
        internal override float GetOutputVolume(int outputnum)
        {
            if (outputnum < this.OutputCount && outputnum >= 0)
            {
                return outputVolumePuffer[outputnum];
            }
            return float.NegativeInfinity;
        }

        /// <summary>
        /// Same conversion as GetInputVolumedB, with a -60 dB floor so that a stored 0 does not
        /// return negative infinity.
        /// </summary>
        internal override float GetOutputVolumedB(int outputnum)
        {
            if (outputnum < this.OutputCount && outputnum >= 0)
            {
                double db = (20 * Math.Log10(outputVolumePuffer[outputnum] / 1.0));
                if (db < -60.0)
                {
                    db = -60.0;
                }
                return (float)db;
            }
            return float.NegativeInfinity;
        }

        /// <summary>
        /// An out-of-range output index reports muted.
        /// </summary>
        internal override bool GetOutputMute(int outputnum)
        {
            if (outputnum < this.OutputCount && outputnum >= 0)
            {
                return outputMuteState[outputnum];
            }
            return true;
        }

        /// <summary>
        /// Builds a fixed set of display keys, so Add cannot hit a duplicate key. Device info is
        /// read after selecting CardID, and missing info simply leaves those keys out.
        /// </summary>
        internal override Dictionary<string, string> GetDeviceInfos()
        {
            var dictionary = new Dictionary<string, string>();
            BassAsio.BASS_ASIO_SetDevice(CardID);
            var ai = BassAsio.BASS_ASIO_GetInfo();
            if (ai != null)
            {
                dictionary.Add("ASIO Name", ai.name);
                dictionary.Add("Version", ai.version.ToString());
                dictionary.Add("Inputs", ai.inputs.ToString());
                dictionary.Add("Outputs", ai.outputs.ToString());
                dictionary.Add("BufferPrefered", ai.bufpref.ToString());
                dictionary.Add("BufferMinimum", ai.bufmin.ToString());
                dictionary.Add("BufferMaximum", ai.bufmax.ToString());
                dictionary.Add("BufferGranularity", ai.bufgran.ToString());
            }
            var di = BassAsio.BASS_ASIO_GetDeviceInfo(CardID);
            if (di != null)
            {
                dictionary.Add("Driver", di.driver);
                dictionary.Add("DeviceName", di.name);
            }
            // Latencies come back in samples and are turned into milliseconds. For example, 256
            // samples at 48000 Hz give 256·1000/48000 = 5.33.
            dictionary.Add("InputLatency", (BassAsio.BASS_ASIO_GetLatency(true) * 1000.0 / this.Samplerate).ToString("N2", CultureInfo.InvariantCulture));
            dictionary.Add("OutputLatency", (BassAsio.BASS_ASIO_GetLatency(false) * 1000.0 / this.Samplerate).ToString("N2", CultureInfo.InvariantCulture));
            dictionary.Add("Samplerate", Samplerate.ToString());
            return dictionary;
        }

        /// <summary>
        /// Runs on its own thread, which therefore has to select CardID again, since the device
        /// selection is held per thread.
        /// </summary>
        internal override void OpenControlPanel()
        {
            new Thread(() =>
            {
                BassAsio.BASS_ASIO_SetDevice(CardID);
                BassAsio.BASS_ASIO_ControlPanel();
            }).Start();
        }

        /// <summary>
        /// Destroys handlers only when they exist. It then stops and frees every ASIO device the
        /// library reports, not only CardID, so disposing one card also stops any others in use.
        /// </summary>
        public void Dispose()
        {
            if (asioInputHandlers != null)
            {
                DestroyInput();
            }
            if (asioOutputHandlers != null)
            {
                DestroyOutput();
            }
            int cards = BassAsio.BASS_ASIO_GetDeviceCount();
            for (int cc = 0; cc < cards; cc++)
            {
                BassAsio.BASS_ASIO_SetDevice(cc);
                BassAsio.BASS_ASIO_Stop();
                BassAsio.BASS_ASIO_Free();
            }
        }
    }
}
