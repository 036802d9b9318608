/*
 * Feeds audio from input pins into an MP3 encoder run by the external LAME executable and serves
 * the result on a network port, using BASS mixers and the BASS encoder add-on. The constructor
 * creates one mono decode mixer per input pin and adds each one to a multichannel encoder mixer
 * through a mix matrix. It then splits that mixer back into one stream per output pin. Text
 * commands registered in AddCommand set the LAME path, port, bitrate and buffer. StartStreaming
 * launches the encoder and server through StartEncoding, and StopStreaming, Stop and DestroyUnit
 * shut them down. Results go to the master through OnEvent and to the GUI through OnGUIEvent lists
 * that begin with the unit name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using dorvoVel.ASEventArgs;
using Un4seen.Bass.AddOn.Enc;
using Un4seen.Bass;
using System.Windows.Forms;
using Un4seen.Bass.AddOn.Mix;

namespace dorvoVel.Core
{
    class StreamingServer : AudioUnitBase
    {
        #region Variable
        /// <summary>
        /// One decode-mixer handle per input pin and one split-stream handle per output pin; both
        /// are also registered in Streams.
        /// </summary>
        private int[] input, output;
        /// <summary>
        /// Reused for every input: only element [0,i] is 1 while input i's matrix is applied, and
        /// it is reset to 0 afterwards.
        /// </summary>
        private float[,] matrix;

        /// <summary>
        /// Handle returned by BASS_Encode_Start; zero means no encoder is running, and
        /// StartEncoding and StopStreaming test for that.
        /// </summary>
        private int encHandle;
        private int port;
        private int bitrate;
        private int samplerate;
        private int priority;
        private string LamePath;
        private string fullLamePath;
        /// <summary>
        /// Handle of the multichannel mixer that the inputs feed and that both the encoder and the
        /// output splits read from.
        /// </summary>
        private int encoder;
        /// <summary>
        /// State text sent to the GUI: Stop, Play or Pause.
        /// </summary>
        private string state;
        private bool autoreconnect;
        private bool lameExist;
        /// <summary>
        /// Buffer length in seconds; the ServerBuffer getter turns it into bytes at the current
        /// bitrate.
        /// </summary>
        private int serverBuffer;
        /// <summary>
        /// Reused GUI event list: unit name, event key, then the values.
        /// </summary>
        private List<string> gdEventInfo;

        /// <summary>
        /// Callback delegates are kept in fields so they stay reachable while native BASS code
        /// holds them.
        /// </summary>
        private ENCODENOTIFYPROC encoderNotify;
        private ENCODECLIENTPROC encoderClientProc;

        /// <summary>
        /// Last BASS error from StartEncoding, reported by StartStreaming and GetConfig.
        /// </summary>
        private BASSError gp = BASSError.BASS_OK;

        #endregion

        #region Property

        internal int Bitrate
        {
            get
            {
                return bitrate;
            }

            set
            {
                bitrate = value;
            }
        }

        /// <summary>
        /// Reading checks whether the file at LamePath exists right now; writing only stores
        /// lameExist, which the getter never reads.
        /// </summary>
        internal bool LameExist
        {
            get
            {
                return File.Exists(LamePath);
            }

            set
            {
                lameExist = value;
            }

        }

        /// <summary>
        /// Seconds to bytes: bitrate in kbit/s divided by 8 gives kbyte/s, which is multiplied by
        /// 1000 and by the seconds. For example, 128 kbps and 4 s gives 128/8*1000*4 = 64000 bytes.
        /// Integer division truncates, so 100 kbps counts as 12000 bytes per second.
        /// </summary>
        private int ServerBuffer
        {
            get
            {
                return Bitrate / 8 * 1000 * serverBuffer;
            }

            // Stores seconds, so reading the property back gives bytes, not the value that was
            // written.
            set
            {
                serverBuffer = value;
            }
        }

        private BASSError BassState
        {
            get
            {
                return gp;
            }

            set
            {
                gp = value;
            }
        }

        #endregion

        #region Instanz
        /// <summary>
        /// rate is the sample rate of every mixer; numInChans and numOutChans fix how many input
        /// and output pins exist.
        /// </summary>
        internal StreamingServer(string name, int rate, int numInChans, int numOutChans)
            : base(name)
        {
            CountOfInputs = numInChans;
            CountOfOutputs = numOutChans;
            Type = "StreamingServer";
            samplerate = rate;

            // Defaults that stay in effect until Load or a command changes them.
            port = 8008;
            priority = -1000;
            LamePath = "";
            fullLamePath = "";
            state = "Stop";
            bitrate = 128;
            serverBuffer = 4;

            // Replaces the empty LamePath with Lame.exe inside the configured folder under the
            // application's startup directory.
            LamePath = Path.Combine(Application.StartupPath, Properties.Settings.Default.LamePath, "Lame.exe");

            input = new int[CountOfInputs];
            output = new int[CountOfOutputs];
            matrix = new float[1, CountOfInputs];

            gdEventInfo = new List<string> { Name, "ResActTime", "" };

            // Float decode-only mixer with one channel per input; it produces data only when the
            // encoder or a split pulls it.
            encoder = BassMix.BASS_Mixer_StreamCreate(samplerate, CountOfInputs, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE);
            for (int i = 0; i < CountOfInputs; i++)
            {
                matrix[0, i] = 1;
                // Each input pin is its own mono float decode mixer, added to the encoder mixer
                // under matrix control.
                input[i] = BassMix.BASS_Mixer_StreamCreate(samplerate, 1, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE);
                BassMix.BASS_Mixer_StreamAddChannel(encoder, input[i], BASSFlag.BASS_MIXER_MATRIX);
                BassMix.BASS_Mixer_ChannelSetMatrix(input[i], matrix);
                // Resets the entry so the next input's matrix holds a 1 only at its own index.
                matrix[0, i] = 0;
                // Pin numbers start at 1, while array indices start at 0.
                Streams.Add(new PinHandle(Name, i + 1, PinTyp.In, input[i]));
            }
            // Channel map for each split: the first entry is overwritten with the output index and
            // -1 ends the list, so output i carries encoder-mixer channel i.
            int[] chans = new int[] { 1, -1 };
            for (int i = 0; i < CountOfOutputs; i++)
            {
                chans[0] = i;
                output[i] = BassMix.BASS_Split_StreamCreate(encoder, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE, chans);
                Streams.Add(new PinHandle(Name, i + 1, PinTyp.Out, output[i]));
            }

            AddCommand();
            AddEvents();

        }

        private void AddCommand()
        {
            Commands.Add(new ASCommand(null, "Destroy", "", "Zerstört den Splitter", false, new MLCommandHandler(StreamingServer_Destroy)));
            Commands.Add(new ASCommand(null, "SetLamePath", "/[STRING]", ResManager.GetCmdHelp("Streaming_SetLamePath"), true, new MLCommandHandler(SetLamePath)));
            Commands.Add(new ASCommand(null, "GetLamePath", "", ResManager.GetCmdHelp("Streaming_GetLamePath"), true, new MLCommandHandler(GetLamePath)));
            // StartStreaming takes two integers, the port and the bitrate, which it reads from
            // param[2] and param[3].
            Commands.Add(new ASCommand(null, "StartStreaming", "/[INTEGER]/[INTEGER]", ResManager.GetCmdHelp("Streaming_Start"), true, new MLCommandHandler(StartStreaming)));
            Commands.Add(new ASCommand(null, "StopStreaming", "", ResManager.GetCmdHelp("Streaming_Stop"), true, new MLCommandHandler(StopStreaming)));
            Commands.Add(new ASCommand(null, "PauseStreaming", "", ResManager.GetCmdHelp("Streaming_Stop"), true, new MLCommandHandler(PauseStream)));
            Commands.Add(new ASCommand(null, "ResumeStreaming", "", ResManager.GetCmdHelp("Streaming_Stop"), true, new MLCommandHandler(ResumeStream)));
            Commands.Add(new ASCommand(null, "SetBuffer", "/[INTEGER]", ResManager.GetCmdHelp("Streaming_SetBuffer"), true, new MLCommandHandler(SetBufferTime)));

            Commands.Add(new ASCommand(null, "SetPort", "", "", false, new MLCommandHandler(SetPort)));            
            Commands.Add(new ASCommand(null, "SetBuffer", "", "", false, new MLCommandHandler(SetBufferTime)));
            Commands.Add(new ASCommand(null, "SetBitrate", "", "", false, new MLCommandHandler(SetBitrate)));

            Commands.Add(new ASCommand(null, "GetConfig", "", "", false, new MLCommandHandler(GetConfig)));
        }

        private void AddEvents()
        {
            Events.Add(new ASEvent(null, "Info", "/[STRING]", ResManager.GetEvtHelp("Streaming_Info")));
            Events.Add(new ASEvent(null, "Error", "/[STRING]", ResManager.GetEvtHelp("Streaming_Error")));
        }
        #endregion

        #region Speichern/Laden

        /// <summary>
        /// Writes the LamePath, Port, Bitrate and Priority attributes after the base attributes,
        /// with numbers converted by XmlConvert so the text does not depend on culture. The buffer
        /// length is not among them.
        /// </summary>
        internal override void Save(XmlElement Config)
        {
            XmlAttribute Attribute;

            base.Save(Config);

            Config.Attributes.Append(Attribute = Config.OwnerDocument.CreateAttribute("LamePath"));
            Attribute.Value = LamePath;
            Config.Attributes.Append(Attribute = Config.OwnerDocument.CreateAttribute("Port"));
            Attribute.Value = XmlConvert.ToString(port);
            Config.Attributes.Append(Attribute = Config.OwnerDocument.CreateAttribute("Bitrate"));
            Attribute.Value = XmlConvert.ToString(Bitrate);
            Config.Attributes.Append(Attribute = Config.OwnerDocument.CreateAttribute("Priority"));
            Attribute.Value = XmlConvert.ToString(priority);
        }

        /// <summary>
        /// Reads back the attributes that Save writes. If an attribute is missing, the indexer
        /// gives null and reading Value throws. Otherwise the method returns true.
        /// </summary>
        internal override bool Load(XmlElement Config, List<string> LoadProtocol)
        {
            base.Load(Config, LoadProtocol);
            // Stored as a full path to Lame.exe, so LameExist checks that file directly.
            LamePath = Config.Attributes["LamePath"].Value;
            port = XmlConvert.ToInt32(Config.Attributes["Port"].Value);
            Bitrate = XmlConvert.ToInt32(Config.Attributes["Bitrate"].Value);
            priority = XmlConvert.ToInt32(Config.Attributes["Priority"].Value);

            return true;
        }
        #endregion

        #region AudioUnitBase Mitglieder
        /// <summary>
        /// Destroy handler; it disposes the unit through the base class.
        /// </summary>
        private bool StreamingServer_Destroy(List<string> param, bool bFromMaster)
        {
            Dispose();
            return true;
        }

        /// <summary>
        /// Stops any running encoder without telling the master; EncoderNotify also calls it.
        /// </summary>
        protected override bool Stop()
        {
            StopStreaming(new List<string>(), false);

            return true;
        }

        protected override void ClearParameter()
        {
        }

        protected override void StartUpdate()
        {
        }

        protected override void StopUpdate()
        {
        }

        /// <summary>
        /// Stops encoding before freeing the encoder mixer, then frees every pin stream, disposes
        /// its handle and clears the list, leaving the unit with no pins.
        /// </summary>
        protected override bool DestroyUnit()
        {
            StopStreaming(new List<string>(), false);
            Bass.BASS_StreamFree(encoder);
            for (int i = 0; i < Streams.Count; i++)
            {
                if (Streams[i] != null)
                {
                    Bass.BASS_StreamFree(Streams[i].StreamID);
                    Streams[i].Dispose();
                }
            }
            Streams.Clear();

            CountOfInputs = 0;

            return true;
        }
        #endregion

        #region Streaming Mitglieder
        /// <summary>
        /// param[2] holds a folder. QDeSlash is tried first, and if it throws the raw text is used;
        /// Lame.exe is then appended.
        /// </summary>
        private bool SetLamePath(List<string> param, bool bFromMaster)
        {
            try
            {
                LamePath = iSObjects.Net.Slash.QDeSlash(param[2]);
            }
            catch
            {
                LamePath = param[2];
            }

            LamePath = Path.Combine(LamePath, "Lame.exe");
            // A missing file sends a GUI event in every case, but sends an Error event to the
            // master only when bFromMaster is set.
            if (!File.Exists(LamePath))
            {
                if (bFromMaster)
                {
                    String evtArg = "Lame.exe not found!";

                    evtArg = iSObjects.Net.Slash.QSlash(evtArg);
                    OnEvent("Error/" + evtArg);
                }
                // LameExist re-checks the path that just failed, so this event always carries
                // "False".
                gdEventInfo = new List<string> { Name, "ResStreamLameState", LameExist.ToString(), "LAME.exe not found (" + LamePath + ")" };
                OnGUIEvent(gdEventInfo);
                LameExist = false;
                return false;
            }

            if (bFromMaster)
            {
                String evtArg = "Lame.exe set to new location";

                evtArg = iSObjects.Net.Slash.QSlash(evtArg);
                // The success event carries the message and the quoted full path to Lame.exe.
                OnEvent("LamePath" + "/" + evtArg + "/" + iSObjects.Net.Slash.QSlash(LamePath));
            }

            LameExist = true;

            return true;
        }

        /// <summary>
        /// Replies only when the master asked; a GUI caller gets no reply.
        /// </summary>
        private bool GetLamePath(List<string> param, bool bFromMaster)
        {
            if (bFromMaster)
            {
                String evtArg = iSObjects.Net.Slash.QSlash(LamePath);

                OnEvent("LamePath" + "/" + evtArg);
            }

            return true;
        }

        /// <summary>
        /// An empty argument resets the port to 8008, and non-numeric text makes XmlConvert throw.
        /// StartStreaming overwrites this value from its own arguments, so it matters mainly for
        /// restarts from EncoderNotify.
        /// </summary>
        private bool SetPort(List<string> param, bool bFromMaster)
        {
            port = !string.IsNullOrEmpty(param[2]) ? XmlConvert.ToInt32(param[2]) : 8008;

            return true;
        }

        /// <summary>
        /// The value is in seconds, and an empty argument gives 1. StartEncoding uses it, in bytes,
        /// as both the server buffer and the burst size.
        /// </summary>
        private bool SetBufferTime(List<string> param, bool bFromMaster)
        {
            ServerBuffer = !string.IsNullOrEmpty(param[2]) ? XmlConvert.ToInt32(param[2]) : 1;

            return true;
        }

        /// <summary>
        /// An empty argument resets the bitrate to 128; StartStreaming also overwrites this value.
        /// </summary>
        private bool SetBitrate(List<string> param, bool bFromMaster)
        {
            Bitrate = !string.IsNullOrEmpty(param[2]) ? XmlConvert.ToInt32(param[2]) : 128;

            return true;
        }

        /// <summary>
        /// Needs Lame.exe on disk and exactly four params, with the port at index 2 and the bitrate
        /// at index 3. Without them it reports Stop and returns false without touching a running
        /// encoder.
        /// </summary>
        private bool StartStreaming(List<string> param, bool bFromMaster)
        {

            if (!LameExist)
            {
                if (bFromMaster)
                {
                    string evtArg = "Lame.exe missing";

                    evtArg = iSObjects.Net.Slash.QSlash(evtArg);
                    OnEvent("Error/" + evtArg);
                }
                gdEventInfo = new List<string> { Name, "ResStreamLameState", LameExist.ToString() };
                OnGUIEvent(gdEventInfo);
                return false;
            }

            fullLamePath = LamePath;
            int argCount = param.Count;

            if (argCount == 4)
            {
                port = !string.IsNullOrEmpty(param[2]) ? XmlConvert.ToInt32(param[2]) : 8008;
                Bitrate = !string.IsNullOrEmpty(param[3]) ? XmlConvert.ToInt32(param[3]) : 128;
                // The LAME command reads raw samples from stdin (the final dash) at the unit's
                // sample rate and bitrate. For example, 44100 Hz and 128 end the command with "-s
                // 44100 -b 128 -".
                fullLamePath = "\"" + LamePath + "\" --quiet --flush -r  -s " + samplerate + " -b " + Bitrate + " -";
            }
            else
            {
                state = "Stop";
                gdEventInfo = new List<string> { Name, "ResStreamState", state };
                OnGUIEvent(gdEventInfo);
                return false;
            }

            // The result picks the branch. BASS_OK sets Play. BUSY reports the state and the error
            // and returns false. Any other error sets Stop and continues to the common report
            // below.
            BassState = StartEncoding(fullLamePath, port);

            if (BassState != BASSError.BASS_OK)
            {
                if (bFromMaster)
                {
                    string evtArg;
                    evtArg = "Streaming Error: " + BassState;

                    evtArg = iSObjects.Net.Slash.QSlash(evtArg);
                    OnEvent("Error/" + evtArg);
                }
                state = "Stop";

                // Only BUSY returns false here; other errors still reach the shared state event
                // and return true.
                if (BassState == BASSError.BASS_ERROR_BUSY)
                {
                    gdEventInfo = new List<string> { Name, "ResStreamState", state };
                    OnGUIEvent(gdEventInfo);
                    gdEventInfo = new List<string> { Name, "ResStreamError", BassState.ToString() };
                    OnGUIEvent(gdEventInfo);
                    return false;
                }
            }
            else
            {
                state = "Play";
                if (bFromMaster)
                {
                    String evtArg = "Streaming started";

                    evtArg = iSObjects.Net.Slash.QSlash(evtArg);
                    OnEvent("Info" + '/' + evtArg);
                }

            }
            gdEventInfo = new List<string> { Name, "ResStreamState", state };
            OnGUIEvent(gdEventInfo);

            return true;
        }

        /// <summary>
        /// Stops any earlier encoder first. It then starts LAME on the encoder mixer, sending
        /// 16-bit samples with no WAV header to match LAME's raw -r mode. Last, it opens the server
        /// on port with ServerBuffer bytes as both buffer and burst.
        /// </summary>
        private BASSError StartEncoding(string path, int port)
        {
            encoderClientProc = EncoderClientProc;
            if (encHandle != 0)
            {
                BassEnc.BASS_Encode_SetNotify(encHandle, null, System.IntPtr.Zero);
                BassEnc.BASS_Encode_Stop(encHandle);
            }
            encHandle = BassEnc.BASS_Encode_Start(encoder, path, BASSEncode.BASS_ENCODE_NOHEAD | BASSEncode.BASS_ENCODE_FP_16BIT, null, System.IntPtr.Zero);

            int srvResult = BassEnc.BASS_Encode_ServerInit(encHandle, port.ToString(), ServerBuffer, ServerBuffer, 0, null, System.IntPtr.Zero);

            // Read right after ServerInit, so the caller sees the error code left by that call.
            BASSError er = Bass.BASS_ErrorGetCode();

            // A nonzero result means the server started, and only then is the notify callback
            // attached.
            if (srvResult != 0)
            {
                encoderNotify = EncoderNotify;
                BassEnc.BASS_Encode_SetNotify(encHandle, encoderNotify, new System.IntPtr());
            }

            return er;
        }

        /// <summary>
        /// BASS calls this when the encoder's state changes. It stops streaming, and if
        /// autoreconnect is set it waits one second and restarts with the last command line and
        /// port.
        /// </summary>
        private void EncoderNotify(int handle, BASSEncodeNotify status, IntPtr user)
        {
            Stop();

            if (autoreconnect)
            {
                System.Threading.Thread.Sleep(1000);
                StartEncoding(fullLamePath, port);
            }
        }

        private bool EncoderClientProc(int handle, bool connect, string client, IntPtr headers, IntPtr user)
        {
            return false;
        }

        private bool PauseStream(List<string> param, bool bFromMaster)
        {
            // The state text and the GUI event below are set whatever this call returns.
            BassEnc.BASS_Encode_SetPaused(encoder, true);
            state = "Pause";
            gdEventInfo = new List<string> { Name, "ResStreamState", state };
            OnGUIEvent(gdEventInfo);

            return true;
        }

        private bool ResumeStream(List<string> param, bool bFromMaster)
        {
            BassEnc.BASS_Encode_SetPaused(encoder, false);
            state = "Play";
            gdEventInfo = new List<string> { Name, "ResStreamState", state };
            OnGUIEvent(gdEventInfo);

            return true;
        }

        /// <summary>
        /// Detaches the notify callback before stopping the encoder, then zeroes the handle so a
        /// later start or stop sees no encoder. Returns false when nothing was running.
        /// </summary>
        private bool StopStreaming(List<string> param, bool bFromMaster)
        {

            if (encHandle != 0)
            {
                BassEnc.BASS_Encode_SetNotify(encHandle, null, System.IntPtr.Zero);
                BassEnc.BASS_Encode_Stop(encHandle);
                encHandle = 0;
                state = "Stop";

                if (bFromMaster)
                {
                    String evtArg = "Streaming Stopped";

                    evtArg = iSObjects.Net.Slash.QSlash(evtArg);
                    OnEvent("Info/" + evtArg);
                }
                gdEventInfo = new List<string> { Name, "ResStreamState", state };
                OnGUIEvent(gdEventInfo);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Sends three GUI events. The first is the config: port, bitrate, priority, LameExist, the
        /// buffer in seconds (not bytes) and LamePath. The others are the current state and the
        /// last BASS error.
        /// </summary>
        private bool GetConfig(List<string> param, bool bFromMaster)
        {
            gdEventInfo = new List<string> { Name, "ResStreamConfig", XmlConvert.ToString(port), XmlConvert.ToString(Bitrate), XmlConvert.ToString(priority), XmlConvert.ToString(LameExist), XmlConvert.ToString(serverBuffer), LamePath };
            OnGUIEvent(gdEventInfo);
            gdEventInfo = new List<string> { Name, "ResStreamState", state };
            OnGUIEvent(gdEventInfo);
            gdEventInfo = new List<string> { Name, "ResStreamError", BassState.ToString() };
            OnGUIEvent(gdEventInfo);

            return true;
        }
        #endregion
    }
}
