/*
 * Routes a set of mono inputs to a set of mono outputs through a grid of on/off crosspoints, where
 * each input and each output is its own BASSmix decoding mixer stream. The constructor creates the
 * streams, registers them as pins numbered from 1, and registers the commands and events. SetRoute
 * and DeleteRoute then plug an input stream into an output mixer or pull it out, keeping
 * _Connection in step. Save writes the active crosspoints to XML and Load replays them through
 * SetRoute. Route changes are reported to the GUI with 0-based indices, while GetRoute and Nack
 * replies go out as events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Un4seen.Bass;
using Un4seen.BassAsio;
using Un4seen.BassWasapi;
using Un4seen.Bass.AddOn.Mix;
using System.Xml;
using System.Resources;
using iSObjects.Net;

using dorvoVel.ASEventArgs;

namespace dorvoVel.Core
{
    class MatrixSwitcher : AudioUnitBase
    {
        private int[] _input;
        private int[] _output;
        /// <summary>
        /// Crosspoint grid indexed [input, output] with 0-based indices. SetRoute keeps at most one
        /// true cell per row and per column, so each input feeds at most one output and each output
        /// has at most one source.
        /// </summary>
        private bool[,] _Connection;
        private int _samplerate = 48000;
        /// <summary>
        /// Reply lists are rebuilt on each call as {Name, reply name, input, output} before being
        /// sent with OnGUIEvent.
        /// </summary>
        private List<string> ResSetRoute;
        private List<string> ResDeleteRoute;
        
        #region Functions

        internal MatrixSwitcher(string name, int samplerate, int numInChans, int numOutChans)
            : base(name)
        {
            this._samplerate = samplerate;
            CountOfInputs = numInChans;
            CountOfOutputs = numOutChans;
            Type = "MatrixSwitcher";
            _input = new int[CountOfInputs];
            _output = new int[CountOfOutputs];
            _Connection = new bool[CountOfInputs, CountOfOutputs];
            // Each input is a mono 32-bit float decoding mixer at the unit's sample rate, so other
            // streams can be plugged into it. Its pin number is the array index plus one.
            for (int ar = 0;ar<CountOfInputs;ar++)
            {
                _input[ar] = BassMix.BASS_Mixer_StreamCreate(
                    _samplerate,
                    1,
                    BASSFlag.BASS_MIXER_RESUME |
                    BASSFlag.BASS_SAMPLE_FLOAT |
                    BASSFlag.BASS_STREAM_DECODE);
                this.Streams.Add(new PinHandle(Name, ar+1, PinTyp.In, _input[ar]));
            }
            for (int br = 0; br < CountOfOutputs; br++)
            {
               _output[br] = BassMix.BASS_Mixer_StreamCreate(
                    _samplerate,
                    1,
                    BASSFlag.BASS_MIXER_RESUME |
                    BASSFlag.BASS_SAMPLE_FLOAT |
                    BASSFlag.BASS_STREAM_DECODE);
                // Output pins are numbered from 1 in the same way, and both kinds share the
                // Streams list, inputs first.
                this.Streams.Add(new PinHandle(Name, br + 1, PinTyp.Out, _output[br]));                
            }
            // Command argument lists follow the layout that Load builds: element 0 is the unit
            // name, 1 the command name, and 2 and 3 the input and output numbers.
            this.Commands.Add(new ASCommand(null, "Destroy", "", "Zerstört den Splitter", false, this.MatrixSwitcher_Destroy));
            this.Commands.Add(new ASCommand(null, "SetRoute", "/[INTEGER]/[INTEGER]", ResManager.GetCmdHelp("MatrixSwitcher_SetRoute"), true, this.SetRoute));
            this.Commands.Add(new ASCommand(null, "DeleteRoute", "/[INTEGER]/[INTEGER]", ResManager.GetCmdHelp("MatrixSwitcher_DeleteRoute"), true, this.DeleteRoute));            
            this.Commands.Add(new ASCommand(null, "GetRoute", "/[INTEGER]/[INTEGER]", ResManager.GetCmdHelp("MatrixSwitcher_GetRoute"), true, this.GetRoute));
            this.Commands.Add(new ASCommand(null, "GetConfig", "", "", false, this.GetConfig));
            this.Events.Add(new ASEvent(null, "Route", "/[INTEGER]/[INTEGER]", ResManager.GetEvtHelp("Gen_RouteResp")));
            this.Events.Add(new ASEvent(null, "Nack", "/[STRING]", ResManager.GetEvtHelp("Gen_NAckResp")));
        }

        internal override void Save(System.Xml.XmlElement Config)
        {
            base.Save(Config);
            for (int a = 0; a < CountOfInputs; a++)
            {
                for (int b = 0; b < CountOfOutputs; b++)
                {
                    /*Crosspoint (*)*/
                    {
                        XmlElement elem;
                        XmlAttribute attr;

                        elem = Config.OwnerDocument.CreateElement("Crosspoint");
                        // An element is created for every cell but appended only for connected
                        // ones, with 0-based In and Out values. For example, a route from input
                        // pin 2 to output pin 3 is saved as In=1 Out=2.
                        if (_Connection[a, b])
                        {
                            elem.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("In"));
                            attr.Value = XmlConvert.ToString(a);
                            elem.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Out"));
                            attr.Value = XmlConvert.ToString(b);
                            Config.AppendChild(elem);
                        }
                    }
                }
            }
        }
        internal override bool Load(System.Xml.XmlElement Config, List<string> LoadProtocol)
        {
            base.Load(Config, LoadProtocol);
            List<string> cmd;    
            foreach (XmlNode crosspoint in Config.SelectNodes("Crosspoint"))
            {
                // Each Crosspoint element needs both an In and an Out attribute, because their
                // values are read without a check.
                cmd = new List<string>() { this.Name, "SetRoute" };
                cmd.Add(crosspoint.Attributes["In"].Value);            
                cmd.Add(crosspoint.Attributes["Out"].Value);
                // bFromMaster is false, so the saved 0-based values are used as they are, without
                // the shift SetRoute applies to master commands.
                this.SetRoute(cmd, false);
            }
            // A crosspoint that SetRoute rejects is skipped, and the load still reports success.
            return (true);
        }
        private bool GetRoute(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 2)
            {
                return false;
            }
            // Unlike SetRoute, the numbers are always treated as 1-based, whatever bFromMaster
            // says. The event echoes them as received: for example, GetRoute/1/1 on an open
            // crosspoint sends Route/1/1/FALSE.
            int i = XmlConvert.ToInt32(param[2]);
            int o = XmlConvert.ToInt32(param[3]);
            int iIndex = i;
            int oIndex = o;
            iIndex -= 1;
            oIndex -= 1;
            // Out-of-range pins return false without sending any event.
            if ((iIndex < 0) || (oIndex < 0) || (iIndex >= CountOfInputs) || (oIndex >= CountOfOutputs))
            {
                return (false);
            }
            this.OnEvent("Route/" + XmlConvert.ToString(i) + "/" + XmlConvert.ToString(o) + "/" + (_Connection[iIndex,oIndex] ? "TRUE" : "FALSE"));
            return (true);
        }
        private bool MatrixSwitcher_Destroy(List<string> param, bool bFromMaster)
        {
            this.Dispose();
            return (true);
        }
        #endregion
        #region Overwrites

        protected override bool DestroyUnit()
        {
            // Streams holds both input and output pins, so every mixer stream is freed here and
            // its pin disposed. The counts are zeroed afterwards, while _input and _output keep
            // their old handle values.
            for (int a = 0; a < Streams.Count; a++)
            {
                if (Streams[a] != null)
                {
                    Bass.BASS_StreamFree(Streams[a].StreamID);
                    Streams[a].Dispose();
                }
            }
            Streams.Clear();
            CountOfInputs = 0;
            CountOfOutputs = 0;
            return (true);
        }

        protected override bool Stop()
        {
            return (true);
        }

        protected override void ClearParameter()
        {

            // Removes every input from its output mixer and resets every crosspoint flag. The GUI
            // is sent a delete response for each of the In×Out cells, with 0-based indices.
            _Connection = new bool[CountOfInputs, CountOfOutputs];
            for (int a = 0; a < CountOfInputs; a++)
            {
                BassMix.BASS_Mixer_ChannelRemove(_input[a]);
                for (int b = 0; b < CountOfOutputs; b++)
                {
                    ResDeleteRoute = new List<string>() { this.Name, "ResDeleteRoute" };
                    ResDeleteRoute.Add(XmlConvert.ToString(a));
                    ResDeleteRoute.Add(XmlConvert.ToString(b));
                    OnGUIEvent(ResDeleteRoute);
                }
            }
        }

        protected override void StartUpdate()
        {
        }

        protected override void StopUpdate()
        {
        }
        private bool SetRoute(List<string> param, bool bFromMaster)
        {
            ResSetRoute = new List<string>() { this.Name, "RespSetRoute" };
            if (param.Count <= 0)
            {
                return (false);
            }
            int i = XmlConvert.ToInt32(param[2]);
            int o = XmlConvert.ToInt32(param[3]);
            // Master commands number pins from 1, and internal calls such as Load number them from
            // 0. For example, master SetRoute/2/3 gives i=1, o=2.
            if (bFromMaster)
            {
                i -= 1;
                o -= 1;
            }
            // Out-of-range pins are rejected silently, with no Nack and no GUI reply.
            if ((i < 0)||(o < 0)||(i >= CountOfInputs)||(o >= CountOfOutputs))
            {
                return (false);
            }
           
            ResSetRoute.Add(XmlConvert.ToString(i));
            ResSetRoute.Add(XmlConvert.ToString(o));
          
            // Asking for a route that already exists is answered with a Nack and changes nothing.
            if (_Connection[i,o] == true)
            {
                string nack = "Eingang oder/und Ausgang ist schon vergeben";
                nack = Slash.QSlash(nack);
                OnEvent("Nack/" + nack);
                return (false);
            }
            // Delete connection on input and output
            for (int a = 0; a < CountOfInputs; a++)
            {
                // Any other input feeding output o is unplugged first, so the output ends up with
                // only the new source.
                if (_Connection[a,o] == true)
                {
                    BassMix.BASS_Mixer_ChannelRemove(_input[a]);
                    _Connection[a, o] = false;                    
                }
            }

            for (int b = 0; b < CountOfOutputs; b++)
            {
                // Input i is also unplugged from whatever output it fed. The removal takes the
                // input stream out of its mixer as a whole, not per output.
                if (_Connection[i, b] == true)
                {
                    BassMix.BASS_Mixer_ChannelRemove(_input[i]);
                    _Connection[i, b] = false;
                }
            }
            // Set connection
            BassMix.BASS_Mixer_StreamAddChannel(_output[o], _input[i], BASSFlag.BASS_DEFAULT);
            // The flag is set and the GUI notified only after the channel has been added, and the
            // reply carries the 0-based pair.
            _Connection[i,o] = true;
            OnGUIEvent(ResSetRoute);
            return (true);
        }

        /// <summary>
        /// Like SetRoute, commands from the master are 1-based and get shifted down by one. The
        /// response carries the 0-based pair.
        /// </summary>
        private bool DeleteRoute(List<string> param, bool bFromMaster)
        {
            ResDeleteRoute = new List<string>() { this.Name, "ResDeleteRoute" };
            if (param.Count <= 0)
            {
                return (false);
            }
            int i = XmlConvert.ToInt32(param[2]);
            int o = XmlConvert.ToInt32(param[3]);
            if (bFromMaster)
            {
                i -= 1;
                o -= 1;
            }
            ResDeleteRoute.Add(XmlConvert.ToString(i));
            ResDeleteRoute.Add(XmlConvert.ToString(o));
            // The reply pair is filled in before this check, but nothing is sent when the check
            // fails.
            if ((i < 0) || (o < 0) || (i >= CountOfInputs) || (o >= CountOfOutputs))
            {
                return (false);
            }
            if (_Connection[i, o] == false)
            {
                string nack = "keine Verbindung zum Löschen vorhanden";
                nack = Slash.QSlash(nack);
                OnEvent("Nack/" + nack);
                return (false);
            }
            // Removing the input from its mixer is enough, because SetRoute keeps each input in at
            // most one output.
            BassMix.BASS_Mixer_ChannelRemove(_input[i]);
            _Connection[i, o] = false;
            OnGUIEvent(ResDeleteRoute);
            return (true);
        }
        private bool GetConfig(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 0)
            {
                return false;
            }
            // Replays every active crosspoint to the GUI as a RespSetRoute with 0-based indices,
            // the same reply a successful SetRoute sends. Open crosspoints send nothing.
            for (int a = 0; a < CountOfInputs; a++)
            {
                for (int b = 0; b < CountOfOutputs; b++)
                {
                    if (_Connection[a, b] == true)
                    {
                        ResSetRoute = new List<string>() { this.Name, "RespSetRoute" };
                        ResSetRoute.Add(XmlConvert.ToString(a));
                        ResSetRoute.Add(XmlConvert.ToString(b));
                        OnGUIEvent(ResSetRoute);
                    }                        
                }
            }
            return (true);
        }
        #endregion

        #region Properties
        #endregion
    }
}
