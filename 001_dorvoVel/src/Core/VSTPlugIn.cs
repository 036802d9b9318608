/*
 * Wraps a VST effect as an audio unit with numbered input and output pins. The constructor builds
 * a decoding mixer that sums the mono input streams, attaches the plug-in as a DSP on it, and
 * splits its channels into one mono output stream per output pin. Text commands registered in the
 * constructor reach the private handlers, which check indices and values, talk to the plug-in
 * through BassVst, and answer with Nack, GetParameter or GetAllParams events or with list-shaped
 * GUI events. Save writes parameter values as Parameter elements, and Load replays them through
 * the same SetParameter handler a remote command uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows.Forms;

using Un4seen.Bass;
using Un4seen.Bass.AddOn.Mix;
using Un4seen.Bass.AddOn.Vst;

using iSObjects.Net;

namespace dorvoVel.Core
{
    /// <summary>
    /// Its state is split between BASS handles and cached plug-in metadata; the parameter count and
    /// _vstParams are filled once, in the constructor, and stay empty when the plug-in fails to
    /// load.
    /// </summary>
    class VSTPlugIn : AudioUnitBase
    {
        #region Definitions
        /// <summary>
        /// One mono decoding mixer per input pin, each added to _vstDummyHandle with matrix mixing.
        /// </summary>
        private int[] _inputs;  // Inputs-Handles
        /// <summary>
        /// One split stream per output pin, each carrying a single channel of _vstDummyHandle.
        /// </summary>
        private int[] _outputs; // Outputs-Handles
        /// <summary>
        /// Assigned only when the DSP was attached, so it stays null for a plug-in that failed to
        /// load.
        /// </summary>
        Un4seen.Bass.AddOn.Vst.BASS_VST_INFO BVI;
        /// <summary>
        /// Stays 0 when the plug-in failed to load, which makes SetParameter reject every index and
        /// Save write no parameters.
        /// </summary>
        private int _numOfVstParams; // Anzahl der Parameter in diesem PlugIn
        private int _numOfVstPrograms; // Anzahl der Programme in diesem PlugIn
        private List<String> _programNames; // Namen der Programmeinstellungen des Plugins (falls Programmeinstellungen vorhanden sind)
        private List<VSTParameters> _vstParams;
        private string _currentProgram; // Aktuell eingestelltes Programm (muss nicht)
        private int _samplerate = 48000;  // Samplerat
        /// <summary>
        /// Mixer with CountOfOutputs channels that gathers the inputs and carries the VST DSP; as a
        /// decoding stream it is read only through the split streams in _outputs.
        /// </summary>
        private int _vstDummyHandle;
        /// <summary>
        /// DSP handle returned by BASS_VST_ChannelSetDSP; 0 means the plug-in could not be
        /// attached, and GetConfig then reports it as not found.
        /// </summary>
        private int _vstHandle;
        private List<string> RespSetPlugin;
        private List<string> RespGetConfig;
        private List<string> RespSetParameter;
        #endregion

        #region Constructor
        internal VSTPlugIn(String name, int samplerate, string pluginfile, int numInChans, int numOutChans, string freeParam)
            : base(name)
        {
            _samplerate = samplerate;

            FreeParam = freeParam;
            CountOfInputs = numInChans;
            CountOfOutputs = numOutChans;
            Type = "VSTPlugIn";

            _inputs = new int[CountOfInputs];
            _outputs = new int[CountOfOutputs];
            _vstParams = new List<VSTParameters>();
            _programNames = new List<string>();

            // The mixer needs CountOfOutputs channels so each output split can take one of them;
            // BASS_MIXER_NONSTOP keeps it producing data even while its inputs have none.
            _vstDummyHandle = BassMix.BASS_Mixer_StreamCreate(_samplerate, CountOfOutputs, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_MIXER_NONSTOP);

            // The last argument is the DSP priority; on failure the handle is 0, and everything
            // below still runs.
            _vstHandle = BassVst.BASS_VST_ChannelSetDSP(_vstDummyHandle, pluginfile, BASSVSTDsp.BASS_VST_DEFAULT, 1);
            
            // Metadata is read only on success, so a plug-in that failed to load still gets its
            // pins and commands but no parameters.
            if (_vstHandle != 0)
            {
                BVI = BassVst.BASS_VST_GetInfo(_vstHandle);
                CheckVSTPlugin();
            }

                                                // Outputstreams erstellen
            for (int i = 0; i < CountOfOutputs; i++)
            {
                // The mapping { i, -1 } builds a mono split stream from source channel i alone,
                // with -1 ending the list; for i = 1 the pin Out 2 carries the mixer's second
                // channel.
                _outputs[i] = BassMix.BASS_Split_StreamCreate(_vstDummyHandle, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE, new int[] { i, -1 });
                Streams.Add(new PinHandle(this.Name, i + 1, PinTyp.Out, _outputs[i]));
            }

                                                // Inputstreams erstellen
            for (int i = 0; i < CountOfInputs; i++)
            {
                // Each input pin is its own one-channel decoding mixer, registered as pin In i+1.
                _inputs[i] = BassMix.BASS_Mixer_StreamCreate(_samplerate, 1, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_MIXER_NONSTOP);              
                Streams.Add(new PinHandle(this.Name, i + 1, PinTyp.In, _inputs[i]));
                // BASS_MIXER_MATRIX enables the per-channel matrix set just below, which can only
                // be applied once the channel is in the mixer.
                BassMix.BASS_Mixer_StreamAddChannel(_vstDummyHandle, _inputs[i], BASSFlag.BASS_MIXER_MATRIX);

                if (i == 0)
                {
                    // Matrix rows are mixer channels and columns are source channels: input 0 goes
                    // only to mixer channel 0, and input 1 below only to channel 1. Inputs past
                    // the second get no matrix from this loop.
                    BassMix.BASS_Mixer_ChannelSetMatrix(_inputs[i],
                        new float[,] {
                                               { 1f}, // Input-Channel 0
                                               { 0f}  // Input-Channel 1
                                               });
                }

                if (i == 1)
                {
                    BassMix.BASS_Mixer_ChannelSetMatrix(_inputs[i],
                        new float[,] {
                                               { 0f}, // Input-Channel 0
                                               { 1f}  // Input-Channel 1
                                               });
                }
            }

            // Each command name maps to a handler taking (list, fromMaster); handlers read their
            // arguments from position 2 on, after the unit name and command name.
            Commands.Add(new ASCommand(null, "Destroy", "", "Zerstört den Mixer", false, new MLCommandHandler(VSTPlugInDestroy)));
            Commands.Add(new ASCommand(null, "SetParameter", "/[INTEGER]/[FLOAT]", ResManager.GetCmdHelp("VSTPlugin_SetParameter"), true, new MLCommandHandler(SetParameter)));
            Commands.Add(new ASCommand(null, "GetParameter", "/[INTEGER]", ResManager.GetCmdHelp("VSTPlugin_GetParameter"), true, new MLCommandHandler(GetParameter)));
            Commands.Add(new ASCommand(null, "GetAllParams", "", ResManager.GetCmdHelp("VSTPlugin_GetAllParams"), true, new MLCommandHandler(GetParamList)));
            Commands.Add(new ASCommand(null, "GetConfig", "", "", false, new MLCommandHandler(GetConfig)));

            Commands.Add(new ASCommand(null, "OpenEditor", "", ResManager.GetCmdHelp("VSTPlugin_OpenEditor"), true, new MLCommandHandler(OpenEmbeddedDialog)));

            // These events describe the replies the handlers send through OnEvent.
            Events.Add(new dorvoVel.ASEventArgs.ASEvent(null, "GetAllParams", "/[STRING]", ResManager.GetEvtHelp("VSTPlugin_AllParamsResp")));
            Events.Add(new dorvoVel.ASEventArgs.ASEvent(null, "GetParameter", "/[INTEGER]/[FLOAT]", ResManager.GetEvtHelp("VSTPlugin_ParamValueResp")));
            Events.Add(new dorvoVel.ASEventArgs.ASEvent(null, "Nack", "/[STRING]", ResManager.GetEvtHelp("Gen_NAckResp")));
        }

        #endregion
        #region Interface-Functions
        /// <summary>
        /// Sichert die Parameter in einer XML-Ausgabe
        /// </summary>
        /// <param name="Config">XmlElement wohinein die Daten serialisiert werden</param>
        internal override void Save(XmlElement Config)
        {
            // Base data is written first; the Parameter children follow in index order from 0.
            base.Save(Config);

            for (int i = 0; i < _numOfVstParams; i++)
            {
                BASS_VST_PARAM_INFO BVPI = BassVst.BASS_VST_GetParamInfo(_vstHandle, i);

                XmlElement Parameter = Config.OwnerDocument.CreateElement("Parameter");
                Config.AppendChild(Parameter);

                XmlAttribute attr;
                Parameter.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Index"));
                attr.Value = XmlConvert.ToString(i);
                Parameter.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Value"));
                // The live value is read from the plug-in, not from _vstParams, so the saved value
                // is whatever the plug-in holds at save time.
                attr.Value = XmlConvert.ToString(BassVst.BASS_VST_GetParam(_vstHandle, i));
            }
        }

        /// <summary>
        /// Lädt die XML-Datensätze aus der Konfigurationsdatei
        /// </summary>
        /// <param name="Config">XmlElement in der die Werte sind</param>
        /// <returns>false, wenn Konfiguration nicht stimmt</returns>
        internal override bool Load(XmlElement Config, List<String> LoadProtocol)
        {
            base.Load(Config, LoadProtocol);

            // Each element becomes the list [Name, "SetParameter", Index, Value], the same shape a
            // remote command has, so range checks and the GUI reply happen as for live input. A
            // missing Index or Value attribute throws here.
            foreach (XmlNode X in Config.SelectNodes("Parameter"))
            {
                List<String> strlst = new List<string>() { this.Name };
                strlst.Add("SetParameter");

                strlst.Add(X.Attributes["Index"].Value);
                strlst.Add(X.Attributes["Value"].Value);

                SetParameter(strlst, false);
            }
            // Rejected entries only raise Nack events; Load still reports success.
            return true;
        }
        #endregion
        #region Private-Functions

        /// <summary>
        /// Prüft diverse Eigenschaften des VST-Plugins
        /// </summary>
        private bool CheckVSTPlugin()
        {
            // Metadata is taken once, so the display strings cached below are the texts at load
            // time and are not refreshed later.
            _numOfVstParams = BassVst.BASS_VST_GetParamCount(_vstHandle);

            for (int i = 0; i < _numOfVstParams; i++)
            {
                BASS_VST_PARAM_INFO BVPI = BassVst.BASS_VST_GetParamInfo(_vstHandle, i);
                _vstParams.Add(new VSTParameters(i, BVPI.name, BVPI.defaultValue, BVPI.display, BVPI.unit));
            }

            if (_numOfVstPrograms > 0)
            {
                _programNames.AddRange(BassVst.BASS_VST_GetProgramNames(_vstHandle));
            }

            return true;
        }
        #endregion
        #region Private-Commands

        private bool SetParameter(List<string> param, bool bFromMaster)
        {
            // XmlConvert parses invariant text, so "0.5" works under any locale; malformed text
            // throws FormatException instead of producing a Nack, and a list shorter than four
            // entries throws as well.
            int iIndex = XmlConvert.ToInt32(param[2]); // Param-Index
            float fValue = XmlConvert.ToSingle(param[3]); //Param-Value

            if (iIndex < 0 || iIndex >= _numOfVstParams)
            {
                string strNack = "Dieser Parameter existiert nicht";
                strNack = iSObjects.Net.Slash.QSlash(strNack);
                this.OnEvent("Nack/" + strNack);
                return false;
            }

            // Values are normalized to 0..1; for example 1.2 or -0.1 gets a Nack and the plug-in
            // is not touched.
            if (fValue > 1f || fValue < 0f)
            {
                string strNack = "Ungültiger Wertebereich";
                strNack = iSObjects.Net.Slash.QSlash(strNack);
                this.OnEvent("Nack/" + strNack);
                return false;
            }

            BASS_VST_PARAM_INFO BVPI = new BASS_VST_PARAM_INFO();
            // The info is read after setting, so the display text in the reply reflects the new
            // value.
            BassVst.BASS_VST_SetParam(_vstHandle, iIndex, fValue);
            BassVst.BASS_VST_GetParamInfo(_vstHandle, iIndex, BVPI);
            // The GUI reply is [Name, "RespSetParameter", index, display, value]; for index 3 and
            // 0.5 the last two items are the plug-in's text for the new value and "0.5".
            RespSetParameter = new List<string>() { this.Name, "RespSetParameter" };
            RespSetParameter.Add(XmlConvert.ToString(iIndex));
            RespSetParameter.Add(BVPI.display);
            RespSetParameter.Add(XmlConvert.ToString(fValue));
            this.OnGUIEvent(RespSetParameter);

            return true;
        }

        private bool GetParameter(List<string> param, bool bFromMaster)
        {
            int iIndex = XmlConvert.ToInt32(param[2]); // Param-Index

            // The cached list has _numOfVstParams entries, so this range matches the one
            // SetParameter checks.
            if (iIndex < 0 || iIndex >= _vstParams.Count)
            {
                string strNack = "Dieser Parameter existiert nicht";
                strNack = iSObjects.Net.Slash.QSlash(strNack);
                this.OnEvent("Nack/" + strNack);
                return false;
            }

            float value = BassVst.BASS_VST_GetParam(_vstHandle, iIndex);
            // The reply carries the parameter name and the value with four decimals in invariant
            // format, so 0.25 becomes "GetParameter/<name>/0.2500".
            this.OnEvent("GetParameter/" + _vstParams[iIndex].sName + "/" + value.ToString("0.0000", System.Globalization.CultureInfo.InvariantCulture));

            return true;
        }

        /// <summary>
        /// Gibt alle Parameter aus
        /// </summary>
        /// <param name="param"></param>
        /// <param name="bFromMaster"></param>
        /// <returns></returns>
        private bool GetParamList(List<string> param, bool bFromMaster)
        {
            string strResp = string.Empty;

            // With two parameters named A and B the reply is "GetAllParams/0: A| 1: B| "; with
            // none it is just "GetAllParams/".
            for (int i = 0; i < (int)_vstParams.Count(); i++)
            {
                strResp += i.ToString() + ": ";
                strResp += _vstParams[i].sName + "| ";
            }

            this.OnEvent("GetAllParams/" + strResp);

            return true;
        }

        /// <summary>
        /// Gibt die aktuelle Konfiguration des PlugIns heraus
        /// </summary>
        /// <param name="param">The param.</param>
        /// <param name="bFromMaster">if set to <c>true</c> [b from master].</param>
        /// <returns></returns>
		private bool GetConfig(List<string> param, bool bFromMaster)
        {
            // A handle of 0 is a plug-in that failed to load; FreeParam is echoed so the GUI can
            // identify it.
            if (_vstHandle == 0)
            {
                RespGetConfig = new List<string>() { Name, "RespPluginNotFound" };
                RespGetConfig.Add(FreeParam);
                this.OnGUIEvent(RespGetConfig);
            }
            else
            {
                // One GUI event per parameter, each in a fresh list: index, name, cached display
                // text and unit, then the live value.
                for (int i = 0; i < _vstParams.Count(); i++)
                {
                    RespGetConfig = new List<string>() { Name, "RespGetConfig" };
                    float value = BassVst.BASS_VST_GetParam(_vstHandle, i);
                    RespGetConfig.Add(XmlConvert.ToString(_vstParams[i].iIndex));
                    RespGetConfig.Add(_vstParams[i].sName);
                    RespGetConfig.Add(_vstParams[i].sDisplay);
                    RespGetConfig.Add(_vstParams[i].sUnit);
                    RespGetConfig.Add(XmlConvert.ToString(value));
                    this.OnGUIEvent(RespGetConfig);
                }
            }


            return false;
        }

        /// <summary>
        /// Stays set for one editor session and is reset only when Application.Run returns.
        /// </summary>
        bool IsOpened = false;
        private bool OpenEmbeddedDialog(List<String> param, bool bFromMaster)
        {

            // IsOpened prevents a second editor window for the same plug-in while one is running.
            // A plug-in that failed to load has no BVI and no editor.
            if (BVI != null && BVI.hasEditor && !IsOpened)
            {
                IsOpened = true;
                Form F = new Form();
                // The form is sized from the editor's dimensions plus a fixed margin of 4 and 34
                // pixels.
                F.Width = BVI.editorWidth + 4;
                F.Height = BVI.editorHeight + 34;
                F.Text = (string)BVI.effectName;
                F.MaximizeBox = false;
                F.MinimizeBox = false;
                F.TopMost = true;
                F.TopLevel = true;


                BassVst.BASS_VST_SetScope(_vstHandle, 123);
                // Reading F.Handle creates the window, so the editor can be embedded before the
                // form is shown.
                BassVst.BASS_VST_EmbedEditor(_vstHandle, F.Handle);
                // Application.Run blocks this handler in a message loop until the form is closed,
                // so the command does not return before then.
                Application.Run(F);
                // Embedding into IntPtr.Zero detaches the editor from the closed window before
                // IsOpened is cleared.
                BassVst.BASS_VST_EmbedEditor(_vstHandle, IntPtr.Zero);

                IsOpened = false;
            }
            return true;
        }
        #endregion
        #region  Private-Commands
        private bool VSTPlugInDestroy(List<String> strlst, bool bFromMaster)
        {
            Dispose();
            return true;
        }
        #endregion
        #region AudioUnitBase implementations

        protected override bool DestroyUnit()
        {
            // Walks every entry of Streams, the output pins first, as the constructor added them,
            // then the input pins.
            for (int i = 0; i < Streams.Count; i++)
            {
                if (Streams[i] != null)
                {
                    BassVst.BASS_VST_ChannelRemoveDSP(_vstDummyHandle, _vstHandle);
                    // Each pin stream is taken out of whatever mixer holds it and then freed; the
                    // pin object is disposed only after its handle is released.
                    BassMix.BASS_Mixer_ChannelRemove(Streams[i].StreamID);
                    Bass.BASS_StreamFree(Streams[i].StreamID);
                    Streams[i].Dispose();
                }
            }
            // Clearing the list leaves no stale pin handles after teardown.
            Streams.Clear();
            return true;
        }
        /// <summary>
        /// Nothing is stopped here; the unit holds only decode streams.
        /// </summary>
        protected override bool Stop()
        {
            return true;
        }

        /// <summary>
        /// Nothing is reset for this unit, so plug-in parameter values stay as they were last set.
        /// </summary>
        protected override void ClearParameter()
        {
        }

        protected override void StartUpdate()
        {
        }

        protected override void StopUpdate()
        {
        }
        #endregion
    }

    /// <summary>
    /// Metadata of one plug-in parameter taken in CheckVSTPlugin; iIndex equals its position in
    /// _vstParams.
    /// </summary>
    class VSTParameters
    {
        internal int iIndex;
        internal string sName;
        internal float fDefault;
        /// <summary>
        /// Display text at load time; GetConfig sends this cached text rather than the plug-in's
        /// current one.
        /// </summary>
        internal string sDisplay;
        internal string sUnit;

        internal VSTParameters(int Index, string Name, float Default, string Display, string Unit)
        {
            iIndex = Index;
            sName = Name;
            fDefault = Default;
            sDisplay = Display;
            sUnit = Unit;
        }

        internal VSTParameters() { }
    }
}
