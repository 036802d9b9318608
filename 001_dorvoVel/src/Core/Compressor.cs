/*
 * Builds a mono compressor stage from two BASS mixer decode streams: an input mixer that carries a
 * BASS_FX compressor effect, and an output mixer that pulls from it. Both are registered as pin
 * handles in Streams, the output first at index 0 and the input at index 1. Text commands
 * registered in the constructor are routed to handlers. Setters check the range, write the value
 * into the cached CPR struct and push the struct to the effect. Getters report values through
 * OnEvent, while setter replies and GetConfig go through OnGUIEvent. Load replays saved XML
 * attributes through the same setters, and bypass detaches and re-attaches the effect while CPR
 * keeps the settings in between.
 */
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Fx;
using System;
using System.Xml;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Linq.Expressions;
using iSObjects.Net;
using Un4seen.Bass.AddOn.Mix;
using System.Runtime.Remoting.Messaging;
using System.Globalization;

namespace dorvoVel.Core
{
        internal class Compressor : AudioUnitBase
        {
            /// <summary>
            /// Handle of the input mixer; the compressor effect is attached to this stream, and its
            /// pin is Streams[1].
            /// </summary>
            private int _input; //Input = _input bzw. streams(1)
            /// <summary>
            /// Handle of the output mixer, which has _input as its only source; its pin is
            /// Streams[0].
            /// </summary>
            private int _output;// Output = _output bzw. streams(0)
            /// <summary>
            /// Sample rate used for both mixers; 48000 unless the constructor receives a nonzero
            /// value.
            /// </summary>
            private int _samplerate;
            /// <summary>
            /// Handle of the compressor effect on _input; a new handle is assigned each time bypass
            /// is switched off.
            /// </summary>
            private int _fx;
            /// <summary>
            /// Cached compressor settings, used by Save, the getters and GetConfig, and pushed into
            /// every newly created effect so settings survive a bypass cycle.
            /// </summary>
            private Un4seen.Bass.AddOn.Fx.BASS_BFX_COMPRESSOR2 CPR;
            
           
            /// <summary>
            /// Backing field for isActive; true means the effect is attached, false means bypassed.
            /// </summary>
            bool ci;
            /// <summary>
            /// True while the effect is attached; Save, GetBypass and GetConfig report its negation
            /// as the bypass state.
            /// </summary>
            private bool isActive
            {
                get
                {
                    return ci;
                }

                set
                {
                    ci = value;
                }              
            }
          
           
            /// <summary>
            /// Reply list sent through OnGUIEvent; each handler replaces it with a new list before
            /// filling it.
            /// </summary>
            private List<string> Response;
            /***************************************
              *          Constructor                *
              *                                     *
              *                                     */
            internal Compressor(string name, int samplerate) : base(name)
            {
                // A samplerate of 0 falls back to 48000; any other value, including a negative
                // one, is passed on to BASS as given.
                _samplerate = 48000;
                if (samplerate!=0)
                {
                    _samplerate = samplerate;
                }
               
                // One input and one output pin; DestroyUnit uses these counts to find the input
                // pin at Streams[1].
                CountOfInputs = 1;
                CountOfOutputs = 1;
                this.Type = "Compressor";


                // Mono float decode mixer; the decode flag means its data is pulled by another
                // channel rather than played, and NONSTOP keeps it producing output even when its
                // sources have no data.
                _output = BassMix.BASS_Mixer_StreamCreate(_samplerate, 1, BASSFlag.BASS_MIXER_NONSTOP | BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE);
                // Added first so the output pin sits at Streams[0]; DestroyUnit depends on this
                // position.
                Streams.Add(new PinHandle(Name, 1, PinTyp.Out, _output));

                // Input mixer in the same format; upstream units feed their channels into it, and
                // the compressor effect is set on it below.
                _input = BassMix.BASS_Mixer_StreamCreate(_samplerate, 1, BASSFlag.BASS_MIXER_NONSTOP | BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE);

                //Setup Compressor
                CPR = new Un4seen.Bass.AddOn.Fx.BASS_BFX_COMPRESSOR2();
                // The returned version is discarded; the call loads the BASS_FX add-on before the
                // effect is created on the next lines.
                BassFx.BASS_FX_GetVersion();
                // The effect sits on _input, where SetBypass removes and attaches it; the unit
                // starts active.
                _fx = Bass.BASS_ChannelSetFX(_input, BASSFXType.BASS_FX_BFX_COMPRESSOR2, 1);
                // Pushes CPR's initial values to the new effect so the cache and the effect agree
                // from the start.
                Bass.BASS_FXSetParameters(_fx, CPR);
                isActive = true;
                // Plugs _input into _output, completing the path: input mixer, then compressor
                // effect, then output mixer.
                BassMix.BASS_Mixer_StreamAddChannel(_output, _input, BASSFlag.BASS_DEFAULT);
                // The input pin is added second and lands at Streams[1].
                Streams.Add(new PinHandle(Name, 1, PinTyp.In, _input));

                // Each setter reads its value from param[2], the entry after the unit name and the
                // command name, the same layout Load builds.
                Commands.Add(new ASCommand(null, "SetAttackTime", "/[FLOAT]", ResManager.GetCmdHelp("Compressor_SetAttackTime"), true, SetAttackTime));
                Commands.Add(new ASCommand(null, "SetReleaseTime", "/[FLOAT]", ResManager.GetCmdHelp("Compressor_SetReleaseTime"), true, SetReleaseTime));
                Commands.Add(new ASCommand(null, "SetThreshold", "/[FLOAT]", ResManager.GetCmdHelp("Compressor_SetThreshold"), true, SetThreshold));
                Commands.Add(new ASCommand(null, "SetRatio", "/[FLOAT]", ResManager.GetCmdHelp("Compressor_SetRatio"), true, SetRatio));
                Commands.Add(new ASCommand(null, "SetGain", "/[FLOAT]", ResManager.GetCmdHelp("Compressor_SetGain"), true, SetGain));
                // SetBypass is registered twice, once with a BOOL argument and once with none; the
                // same handler tells the two apart by the number of list entries.
                Commands.Add(new ASCommand(null, "SetBypass", "/[BOOL]", ResManager.GetCmdHelp("Gen_SetBypass"), true, SetBypass));
                Commands.Add(new ASCommand(null, "SetBypass", "", ResManager.GetCmdHelp("Gen_SetBypassTog"), true, SetBypass));
                
                // The getters take no argument and answer through OnEvent with the event names
                // declared below.
                Commands.Add(new ASCommand(null, "GetAttackTime", "", ResManager.GetCmdHelp("Compressor_GetAttackTime"), true, GetAttackTime));
                Commands.Add(new ASCommand(null, "GetReleaseTime", "", ResManager.GetCmdHelp("Compressor_GetReleaseTime"), true, GetReleaseTime));
                Commands.Add(new ASCommand(null, "GetThreshold", "", ResManager.GetCmdHelp("Compressor_GetThreshold"), true, GetThreshold));
                Commands.Add(new ASCommand(null, "GetRatio", "", ResManager.GetCmdHelp("Compressor_GetRatio"), true, GetRatio));
                Commands.Add(new ASCommand(null, "GetGain", "", ResManager.GetCmdHelp("Compressor_GetGain"), true, GetGain));
                Commands.Add(new ASCommand(null, "GetBypass", "", ResManager.GetCmdHelp("Gen_GetBypass"), true, GetBypass));
                // GetConfig and Destroy are registered with empty help texts and false instead of
                // true as the fifth argument.
                Commands.Add(new ASCommand(null, "GetConfig", "", "", false, GetConfig));
                // Destroy is routed to TimeDelay_Destroy, which calls Dispose.
                Commands.Add(new ASCommand(null, "Destroy", "", "", false, TimeDelay_Destroy));

                // These events describe the replies that the getters send through OnEvent as
                // "Name/value" strings.
                Events.Add(new dorvoVel.ASEventArgs.ASEvent(null, "GetAttackTime", "/[FLOAT]", ResManager.GetEvtHelp("Compressor_GetAttackTimeResp")));
                Events.Add(new dorvoVel.ASEventArgs.ASEvent(null, "GetReleaseTime", "/[FLOAT]", ResManager.GetEvtHelp("Compressor_GetReleaseTimeResp")));
                Events.Add(new dorvoVel.ASEventArgs.ASEvent(null, "GetThreshold", "/[FLOAT]", ResManager.GetEvtHelp("Compressor_GetThresholdResp")));
                Events.Add(new dorvoVel.ASEventArgs.ASEvent(null, "GetRatio", "/[INTEGER]", ResManager.GetEvtHelp("Compressor_GetRatioResp")));
                Events.Add(new dorvoVel.ASEventArgs.ASEvent(null, "GetGain", "/[FLOAT]", ResManager.GetEvtHelp("Compressor_GetGainResp")));
                Events.Add(new dorvoVel.ASEventArgs.ASEvent(null, "GetBypass", "/[BOOL]", ResManager.GetEvtHelp("Gen_BypassResp")));
                // Nack is the event every setter raises when a value is out of range or a BASS
                // call throws.
                Events.Add(new dorvoVel.ASEventArgs.ASEvent(null, "Nack", "/[STRING]", ResManager.GetEvtHelp("Gen_NAckResp")));
            
                
            }
            /***************************************
                    * Funktionsname: Save              *
                    *                                     *
                    * Parameter: XmlElement AuConfig      *
                    *                                     *
                    *                                     *
                    * Rückgabe: void                      *
                    *                                     *
                    * Funktion: Speichert die Konfigurations*
                    *           Datei.                    *
                    *
                    *                                     */
            internal override void Save(XmlElement Config)
            {
                // The base class writes its common attributes first; the compressor attributes are
                // appended after them.
                base.Save(Config);

                XmlAttribute Attribute;
              
                Config.Attributes.Append(Attribute = Config.OwnerDocument.CreateAttribute("Bypass"));
                // The attribute stores bypass, so an active unit is saved as "false".
                Attribute.Value = XmlConvert.ToString(!isActive);

                Config.Attributes.Append(Attribute = Config.OwnerDocument.CreateAttribute("AttackTime"));
                // Values come from the CPR cache, so a unit saved while bypassed still records its
                // last settings; XmlConvert writes culture-independent text that Load's
                // XmlConvert.ToSingle can read back.
                Attribute.Value = XmlConvert.ToString(CPR.fAttack);

                Config.Attributes.Append(Attribute = Config.OwnerDocument.CreateAttribute("ReleaseTime"));
                Attribute.Value = XmlConvert.ToString(CPR.fRelease);

                Config.Attributes.Append(Attribute = Config.OwnerDocument.CreateAttribute("Threshold"));
                Attribute.Value = XmlConvert.ToString(CPR.fThreshold);

                Config.Attributes.Append(Attribute = Config.OwnerDocument.CreateAttribute("Gain"));
                Attribute.Value = XmlConvert.ToString(CPR.fGain);

                Config.Attributes.Append(Attribute = Config.OwnerDocument.CreateAttribute("Ratio"));
                Attribute.Value = XmlConvert.ToString(CPR.fRatio);

               
            }
            /***************************************
                 * Funktionsname: Load              *
                 *                                     *
                 * Parameter: XmlElement AuConfig      *
                 *                                     *
                 *                                     *
                 * Rückgabe: bool                      *
                 *                                     *
                 * Funktion: Lädt die Konfigurations-  *
                 *           datei.                    *
                 *
                 *                                     */
            internal override bool Load(XmlElement Config, List<string> LoadProtocol)
            {
                // The base result is ignored; only the compressor setters decide what Load
                // returns.
                base.Load(Config, LoadProtocol);
                //Nach Type abfragen

                if (Config.Attributes["Bypass"] != null)
                {
                    // Bypass is applied first, so a saved bypass of true detaches the effect
                    // before the parameter setters run, and those setters still update CPR for
                    // later re-activation. Each setter gets bFromMaster false, so range checks
                    // apply but no GUI reply is sent.
                    List<string> param = new List<string>() { Name, "SetBypass" };
                    param.Add(Config.Attributes["Bypass"].Value);
                    // The first rejected value aborts Load with false; attributes applied before
                    // it stay in effect.
                    if (SetBypass(param, false) == false)
                    {
                        return false;
                    }
                }

                // A missing attribute is skipped, and the current value in CPR and the effect
                // stays.
                if (Config.Attributes["AttackTime"] != null)
                {

                    List<string> param = new List<string>() { Name, "SetAttackTime" };
                    param.Add(Config.Attributes["AttackTime"].Value);
                    if (SetAttackTime(param, false) == false)
                    {
                        return false;
                    }
                }

                if (Config.Attributes["ReleaseTime"] != null)
                {

                    List<string> param = new List<string>() { Name, "SetReleaseTime" };
                    param.Add(Config.Attributes["ReleaseTime"].Value);
                    if (SetReleaseTime(param, false) == false)
                    {
                        return false;
                    }
                }

                if (Config.Attributes["Threshold"] != null)
                {

                    List<string> param = new List<string>() { Name, "SetThreshold" };
                    param.Add(Config.Attributes["Threshold"].Value);
                    if (SetThreshold(param, false) == false)
                    {
                        return false;
                    }
                }

                if (Config.Attributes["Gain"] != null)
                {

                    List<string> param = new List<string>() { Name, "SetGain" };
                    param.Add(Config.Attributes["Gain"].Value);
                    if (SetGain(param, false) == false)
                    {
                        return false;
                    }
                }

                if (Config.Attributes["Ratio"] != null)
                {

                    List<string> param = new List<string>() { Name, "SetRatio" };
                    param.Add(Config.Attributes["Ratio"].Value);
                    if (SetRatio(param, false) == false)
                    {
                        return false;
                    }
                }
                // Reached only when every present attribute was accepted.
                return true;
            }


            /***************************************
           *           Command-Handler            *
           *                                     *
           *                                     *
           *                                     */
            private bool TimeDelay_Destroy(List<string> strlst, bool bFromMaster)
            {
                // Returns true without regard to what Dispose does.
                Dispose();
                return true;
            }

            /***************************************
            * Funktionsname: DestroyUnit           *
            *                                     *
            * Parameter: none                     *
            *                                     *
            *                                     *
            * Rückgabe: bool (true)               *
            *                                     *
            * Funktion: Kompressor wird           *
            *           freigegeben.              *
            *                                     */
            protected override bool DestroyUnit()
            {
                // With CountOfInputs 1 this frees Streams[1], which by construction order is the
                // input pin, then frees _output and sets it to 0.
                for (int i = CountOfOutputs; i < CountOfOutputs + CountOfInputs; i++)
                {
                    // A pin already removed is skipped.
                    if (Streams[i] != null)
                    {

                        // Detaches the input stream from the mixer it is plugged into before
                        // freeing its handle.
                        BassMix.BASS_Mixer_ChannelRemove(Streams[i].StreamID);
                        Bass.BASS_StreamFree(Streams[i].StreamID);

                        //Stream i schließen
                        Streams[i].Dispose();
                    }


                    Bass.BASS_StreamFree(_output);
                    _output = 0;
                }

                // Clearing removes both pin handles, including the output pin that the loop does
                // not dispose.
                Streams.Clear(); //Loescht Input1 und Output0

                // Returns true; the stream handles are freed and the list is empty.
                return true;
            }



            /***************************************
             * Funktionsname: Stop                 *
             *                                     *
             * Parameter: none                     *
             *                                     *
             *                                     *
             * Rückgabe: bool (true)               *
             *                                     */
            protected override bool Stop()
            {
                // The unit has no playback of its own to stop, so this only reports success.
                return true;
            }

            /***************************************
            * Funktionsname: ClearParameter        *
            *                                     *
            * Parameter: none                     *
            *                                     *
            * Rückgabe: void                      *
            *                                     *
            * Funktion: Parameter löschen         *
            *                                     */
            protected override void ClearParameter()
            {
            }
            /***************************************
               *            StartUpdate              *
               *                                     *
               *                                     *
               *                                     */
            protected override void StartUpdate()
            {

            }
            /***************************************
              *            StopUpdate               *
              *                                     *
              *                                     *
              *                                     */
            protected override void StopUpdate()
            {

            }

            /// <summary>
            /// Expects param as [name, command, value]; with fewer than three entries it returns
            /// false without a Nack. The accepted range is 0.01 to 500 inclusive: 0.005 is rejected
            /// with a Nack, while 20 is stored and, for a master call, answered as "20.0000".
            /// </summary>
            private bool SetAttackTime(List<string> param, bool bFromMaster)
            {

                /*          INIT     */
                if (param.Count <= 2) return false;
                // The value is parsed before the try block, so text that is not a number raises a
                // FormatException to the caller instead of a Nack.
                float time = XmlConvert.ToSingle(param[2]);

                // Any exception from the BASS calls or the event raising below is turned into a
                // failure Nack and false.
                try
                {
                    /*          Acceptance Test      */
                    if (!(time >= 0.01 && time <= 500))
                    {
                        // The message is passed through Slash.QSlash before being joined behind
                        // "Nack/" as the event argument.
                        String Status = "AttackTime, Zulässiger Wertebereich 0.01 - 500.0ms";
                        Status = Slash.QSlash(Status);
                        OnEvent("Nack/" + Status);
                        return false;
                    }

                    /*          Implementation      */
                    Bass.BASS_FXGetParameters(_fx, CPR);
                    // The effect values are read into CPR first, and only the attack field is then
                    // changed. The return values of the BASS calls are not checked, so the new
                    // value is stored in CPR even while the effect is bypassed.
                    CPR.fAttack = time;
                    Bass.BASS_FXSetParameters(_fx, CPR);

                    /*          Response-Evt      */
                    if (bFromMaster == true)
                    {
                        Response = new List<string>() { Name, "RespAttackTime" };
                        // Invariant culture keeps a decimal point in the reply whatever the system
                        // locale.
                        Response.Add(CPR.fAttack.ToString("0.0000", CultureInfo.InvariantCulture));
                        OnGUIEvent(Response);
                        return true;
                    }

                    else
                    {
                        // Calls from Load or from a non-master source change the value silently.
                        return true;
                    }
                }

                /*      Wenn Implementation fehlschlägt, wird eine Fehlermeldung ausgegeben.  */
                catch
                {
                    String Status = "Setzen der AttackTime fehlgeschlagen";
                    Status = Slash.QSlash(Status);
                    OnEvent("Nack/" + Status);
                    return false;
                }
            }
           
            /*          Methode: SetReleaseTime     */

            private bool SetReleaseTime(List<string> param, bool bFromMaster)
            {

                /*          INIT     */
                if (param.Count <= 2) return false;
                // Same layout as SetAttackTime. The accepted range is 50 to 300 inclusive: 40 is
                // rejected with a Nack, and 300 is stored and answered as "300.0000".
                float time = XmlConvert.ToSingle(param[2]);

                // Exceptions from BASS or the event raising become a failure Nack and false.
                try
                {
                    /*          Acceptance Test      */
                    if (!(time >= 50 && time <= 300))
                    {
                        // The message is quoted through Slash.QSlash and sent as the Nack
                        // argument.
                        String Status = "ReleaseTime, Zulässiger Wertebereich 50.0 - 300.0ms";
                        Status = Slash.QSlash(Status);
                        OnEvent("Nack/" + Status);
                        return false;
                    }

                    /*          Implementation      */
                    Bass.BASS_FXGetParameters(_fx, CPR);
                    CPR.fRelease = time;
                    Bass.BASS_FXSetParameters(_fx, CPR);

                    /*          Response-Evt      */
                    if (bFromMaster == true)
                    {
                        Response = new List<string>() { Name, "RespReleaseTime" };
                        // Four decimals in invariant culture, e.g. 120 becomes "120.0000".
                        Response.Add(CPR.fRelease.ToString("0.0000", CultureInfo.InvariantCulture));
                        OnGUIEvent(Response);
                        return true;
                    }

                    else
                    {
                        // No reply for calls from Load or from non-master sources.
                        return true;
                    }
                }

                /*      Wenn Implementation fehlschlägt, wird eine Fehlermeldung ausgegeben.  */
                catch
                {
                    String Status = "Setzen der ReleaseTime fehlgeschlagen";
                    Status = Slash.QSlash(Status);
                    OnEvent("Nack/" + Status);
                    return false;
                }
            }
           

            // Threshold: 0 bis -60 dB
            private bool SetThreshold(List<string> param, bool bFromMaster)
            {

                // With fewer than three entries, false is returned without a Nack.
                if (param.Count <= 2) return false;
                // Parsed before the try, so malformed text throws to the caller.
                float tr = XmlConvert.ToSingle(param[2]);

                try
                {
                    // Inclusive bounds: -60 and 0 pass, -61 or 0.5 produce a Nack.
                    if (!(tr >= -60 && tr <= 0))
                    {
                        String Status = "Threshold, Zulässiger Wertebereich -60.0 - 0.0dB";
                        Status = Slash.QSlash(Status);
                        OnEvent("Nack/" + Status);
                        return false;
                    }
                    else
                    {
                        // Only the threshold field of the refreshed CPR changes before the struct
                        // is written back to the effect.
                        Bass.BASS_FXGetParameters(_fx, CPR);
                        CPR.fThreshold = tr;
                        Bass.BASS_FXSetParameters(_fx, CPR);
                        if (bFromMaster == true)
                        {
                            Response = new List<string>() { Name, "RespThreshold" };
                            // One decimal in invariant culture, e.g. -12.5 becomes "-12.5".
                            Response.Add(CPR.fThreshold.ToString("0.0", CultureInfo.InvariantCulture));
                            OnGUIEvent(Response);
                        }
                    }
                    // An accepted value returns true whether or not a reply was sent.
                    return true;
                }
                catch
                {
                    // Exceptions from BASS or the event raising become a failure Nack.
                    String Status = "Setzen des Threshold fehlgeschlagen";
                    Status = Slash.QSlash(Status);
                    OnEvent("Nack/" + Status);
                    return false;
                }
            }
           
            /// <summary>
            /// Output gain in dB, accepted from -60 to 60 inclusive. With fewer than three entries
            /// it returns false, and the value is parsed outside the try.
            /// </summary>
            private bool SetGain(List<string> param, bool bFromMaster)
            {
                if (param.Count <= 2) return false;
                float gain = XmlConvert.ToSingle(param[2]);

                try
                {
                    // 60 passes, 60.1 is rejected with a Nack.
                    if (!(gain >= -60 && gain <= 60))
                    {
                        String Status = "Gain, Zulässiger Wertebereich -60.0 - 60.0dB";
                        Status = Slash.QSlash(Status);
                        OnEvent("Nack/" + Status);
                        return false;
                    }
                    else
                    {
                        // Reads the effect into CPR, replaces only the gain and writes the struct
                        // back.
                        Bass.BASS_FXGetParameters(_fx, CPR);
                        CPR.fGain = gain;
                        Bass.BASS_FXSetParameters(_fx, CPR);
                        if (bFromMaster == true)
                        {
                            Response = new List<string>() { Name, "RespGain" };
                            // One decimal in invariant culture, e.g. 6 becomes "6.0".
                            Response.Add(CPR.fGain.ToString("0.0", CultureInfo.InvariantCulture));
                            OnGUIEvent(Response);
                        }
                    }

                    // An accepted value returns true whether or not a reply was sent.
                    return true;
                }
                catch
                {
                    // Exceptions from BASS or the event raising become a failure Nack.
                    String Status = "Setzen des Gain fehlgeschlagen";
                    Status = Slash.QSlash(Status);
                    OnEvent("Nack/" + Status);
                    return false;
                }
            }
           
            /// <summary>
            /// Ratio accepted from 1 to 100 inclusive: 0.5 is rejected, and 4 is stored and
            /// answered as "4.0000". The value is parsed outside the try.
            /// </summary>
            private bool SetRatio(List<string> param, bool bFromMaster)
            {
                if (param.Count <= 2) return false;
                float ratio = XmlConvert.ToSingle(param[2]);

                try
                {
                    // The check admits 1 as the lowest value.
                    if (!(ratio >= 1 && ratio <= 100))
                    {
                        String Status = "Ratio, Zulässiger Wertebereich 0.0 - 100.0";
                        Status = Slash.QSlash(Status);
                        OnEvent("Nack/" + Status);
                        return false;
                    }
                    else
                    {
                        // Only the ratio field of the refreshed CPR is changed before the
                        // write-back.
                        Bass.BASS_FXGetParameters(_fx, CPR);
                        CPR.fRatio = ratio;
                        Bass.BASS_FXSetParameters(_fx, CPR);
                        if (bFromMaster == true)
                        {
                            Response = new List<string>() { Name, "RespRatio" };
                            // Four decimals in invariant culture.
                            Response.Add(CPR.fRatio.ToString("0.0000", CultureInfo.InvariantCulture));
                            OnGUIEvent(Response);
                        }
                    }

                    // An accepted value returns true whether or not a reply was sent.
                    return true;
                }
                catch
                {
                    // Exceptions from BASS or the event raising become a failure Nack.
                    String Status = "Setzen des Ratio fehlgeschlagen";
                    Status = Slash.QSlash(Status);
                    OnEvent("Nack/" + Status);
                    return false;
                }
            }

            //Überschreibung von SetBypass, da der BASS-EFX nochmal verschoben werden muss, sprich __fx
            //wenn isActive - dann mit "_output" in den mixer
            //wenn not isActive - dann mit "_input" in den mixer
            private bool SetBypass(List<string> param, bool bFromMaster)
            {
                // The reply is prepared under the name "RespDelayBypass" and sent only when
                // bFromMaster is true.
                Response = new List<string>() { Name, "RespDelayBypass" };
                // An empty list is refused without a Nack.
                if (param.Count <= 0)
                {
                    return false;
                }
                //SetBypass/Toggle, daher BOOL-Param im PAR-Feld starr mit far und TRUE
                if (param.Count <= 2)
                {
                    // With no value given the command toggles: when the effect is off it is
                    // attached to _input with the cached CPR settings, otherwise it is removed.
                    if (isActive == false)
                    {
                        // A new effect handle replaces _fx, and the cached CPR values are pushed
                        // right away.
                        _fx = Bass.BASS_ChannelSetFX(_input, BASSFXType.BASS_FX_BFX_COMPRESSOR2, 1);
                        Bass.BASS_FXSetParameters(_fx, CPR);
                        isActive = true;
                        if (bFromMaster == true)
                        {
                            Response.Add(XmlConvert.ToString(isActive));
                            OnGUIEvent(Response);
                        }
                        // The toggle reports the new active state, which is the opposite of
                        // bypass, e.g. "true" after switching on.
                        return true;
                    }
                    else
                    {
                        // Detaches the effect from _input; CPR keeps the settings for the next
                        // attach.
                        Bass.BASS_ChannelRemoveFX(_input, _fx);
                        Bass.BASS_StreamFree(_fx);
                        // The unit is now bypassed, and the toggle reply carries "false".
                        isActive = false;
                        if (bFromMaster == true)
                        {
                            Response.Add(XmlConvert.ToString(isActive));
                            OnGUIEvent(Response);
                        }
                        return true;
                    }
                }
                //Else // SetBypass/True|False == > Par2
                if (XmlConvert.ToBoolean(param[2]))
                {//BASS_FX auf aus setzen

                    // True means bypass, so the effect is removed from _input whatever isActive
                    // held before.
                    Bass.BASS_ChannelRemoveFX(_input, _fx);
                    Bass.BASS_StreamFree(_fx);

                    // The reply carries the active state, so bypass true is answered with "false".
                    isActive = false;
                    if (bFromMaster == true)
                    {
                        Response.Add(XmlConvert.ToString(isActive));
                        OnGUIEvent(Response);
                    }
                    return true;
                }
                else // param[2] == false
                {
                    // A fresh effect handle starts with library defaults, so the cached CPR values
                    // are pushed right after creation to keep earlier settings; an active unit
                    // keeps the effect it has.
                    if (isActive == false)
                    {
                        _fx = Bass.BASS_ChannelSetFX(_input, BASSFXType.BASS_FX_BFX_COMPRESSOR2, 1);
                        Bass.BASS_FXSetParameters(_fx, CPR);
                    }
                    // Set in both cases, so a repeated "false" leaves an active unit unchanged.
                    isActive = true;
                    if (bFromMaster == true)
                    {
                        // The reply carries "true", the active state after bypass is switched off.
                        Response.Add(XmlConvert.ToString(isActive));
                        OnGUIEvent(Response);
                    }
                    return true;
                }

            }

            private bool GetAttackTime(List<string> param, bool bFromMaster)
            {
                // String concatenation formats the float with the current culture, unlike the
                // invariant Resp replies; in a German locale 12.5 appears as "12,5".
                float attack = Convert.ToSingle(CPR.fAttack);
                OnEvent("GetAttackTime/" + attack);

                return true;
            }
            
            private bool GetReleaseTime(List<string> param, bool bFromMaster)
            {
                // Reports the cached CPR value, which stays available while the effect is
                // bypassed.
                OnEvent("GetReleaseTime/" + CPR.fRelease);

                return true;
            }
            
            private bool GetThreshold(List<string> param, bool bFromMaster)
            {
                // Cached threshold, formatted in the current culture.
                OnEvent("GetThreshold/" + CPR.fThreshold);

                return true;
            }
           
            private bool GetRatio(List<string> param, bool bFromMaster)
            {
                // The ratio is sent in float format, e.g. "4" or "2.5".
                OnEvent("GetRatio/" + CPR.fRatio);

                return true;
            }
           
            private bool GetGain(List<string> param, bool bFromMaster)
            {
                // Cached gain, formatted in the current culture.
                OnEvent("GetGain/" + CPR.fGain);

                return true;
            }
           
            private bool GetBypass(List<string> param, bool bFromMaster)
            {
                // The reply reports bypass, the negation of isActive: an active unit answers
                // "FALSE".
                OnEvent("GetBypass/" + (isActive == true ? "FALSE" : "TRUE"));

                return true;
            }
            
            /***************************************
            * Funktionsname: GetConfig             *
            *                                     *
            * Parameter: List<Strings> strlst      *
            *   [0] := _Instanzname               *
            *   [1] := Get                        *
            *   [2] := Config                     *
            *                                     *
            * Rückgabe: bool                      *
            *                                     *
            * Funktion: aktuelle Konfiguration    *
            *           abfragen                  *
            *                                     *
            *                                     */
            private bool GetConfig(List<string> strlst, bool bFromMaster)
            {

                // Sends six replies in the order bypass, attack, release, threshold, gain and
                // ratio, whatever the value of bFromMaster. The bypass reply is named
                // "RespBypass", while SetBypass replies under "RespDelayBypass".
                Response = new List<string>() { Name, "RespBypass" };
                Response.Add(XmlConvert.ToString(!isActive));
                OnGUIEvent(Response);


                Response = new List<string>() { Name, "RespAttackTime" };
                // XmlConvert gives culture-independent text without the fixed decimal places the
                // setters use, e.g. 20 becomes "20".
                Response.Add(XmlConvert.ToString(CPR.fAttack));
                OnGUIEvent(Response);
                Response = new List<string>() { Name, "RespReleaseTime" };
                Response.Add(XmlConvert.ToString(CPR.fRelease));
                OnGUIEvent(Response);
                Response = new List<string>() { Name, "RespThreshold" };
                Response.Add(XmlConvert.ToString(CPR.fThreshold));
                OnGUIEvent(Response);
                Response = new List<string>() { Name, "RespGain" };
                Response.Add(XmlConvert.ToString(CPR.fGain));
                OnGUIEvent(Response);
                Response = new List<string>() { Name, "RespRatio" };
                Response.Add(XmlConvert.ToString(CPR.fRatio));
                OnGUIEvent(Response);

                // The method returns false after all six replies have been sent.
                return false;
            }

        }
    }
