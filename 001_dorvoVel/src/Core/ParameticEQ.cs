/*
 * Wraps a BASS peaking-EQ effect as a one-in, one-out audio unit whose band count comes from free
 * text. The constructor builds two mono float decoding mixers with the input mixer feeding the
 * output mixer, puts the effect on the output, and lays out default bands through Create_EQ.
 * SetEQBand writes one band to the live effect and keeps a copy in _eqPuffer. SetBypass removes or
 * re-creates the effect, replaying that copy when it comes back. ReadBand, GetEQBand and GetConfig
 * report the bands, and Save and Load persist them by replaying the same two command handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Runtime.InteropServices;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Fx;
using Un4seen.Bass.AddOn.Mix;
using System.Globalization;

namespace dorvoVel.Core
{
    class ParameticEQ : AudioUnitBase
    {
        /// <summary>
        /// Mono mixer that receives the unit's input; it is plugged into _output as a channel.
        /// </summary>
        private int _input;
        /// <summary>
        /// Mono mixer carrying the EQ effect; it is the stream the out pin exposes.
        /// </summary>
        private int _output;
        /// <summary>
        /// Stays 0 when the band text is not a number, so Create_EQ lays out no bands and GetConfig
        /// reports none.
        /// </summary>
        private int countOfBaender;
        private Dictionary<int, BASS_BFX_PEAKEQ> _eqPuffer; // last settings of each band, by band index
        private int _samplerate=48000;
        /// <summary>
        /// Effect handle on _output; a new handle replaces it each time the bypass is switched off.
        /// </summary>
        private int _fxEQ;
        /// <summary>
        /// Scratch struct shared by Create_EQ and GetConfig; it holds no state between calls.
        /// </summary>
        private BASS_BFX_PEAKEQ eq;
        private bool _isActive = true;
        private List<string> RespEQSet;
        private List<string> RespEQBypass;
        private List<string> RespEQDesign;
        private List<string> newBand;
        /// <summary>
        /// Default centre frequencies in Hz for the 16-, 10-, 7-, 5- and 3-band layouts; each holds
        /// floats that Create_EQ casts back on read.
        /// </summary>
        private Array SechszehnBand = (Array) new float[]{ 25, 40, 63, 100, 160, 250, 400, 630, 1000, 1600, 2500, 4000, 6300, 8000, 10000, 16000 };
        private Array ZehnBand = (Array) new float[]{32, 63, 125, 250, 500, 1000, 2000, 4000, 8000, 16000};
        private Array SiebenBand = (Array) new float[]{ 40, 90, 214, 500, 1190, 2830, 6674 };
        private Array FuenfBand = (Array) new float[]{ 50, 160, 500, 1600, 5000 };
        private Array DreiBand = (Array) new float[]{ 125, 1000, 8000 };


        internal ParameticEQ(string name, int samplerate, string baender, int numChans):base(name)
        {
            _samplerate = samplerate;
            this.CountOfInputs = 1;
            this.CountOfOutputs = 1;
            this.Type = "ParameticEQ";

            _eqPuffer = new Dictionary<int, BASS_BFX_PEAKEQ>();

            // The output pin is added to Streams first, so it sits at index 0 and the input pin at
            // index 1.
            _output = BassMix.BASS_Mixer_StreamCreate(_samplerate, 1, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_MIXER_RESUME | BASSFlag.BASS_STREAM_DECODE);

            Streams.Add(new PinHandle(this.Name, 1, PinTyp.Out, _output));

            // The output mixer is locked while the input mixer is plugged into it and released
            // right after.
            Bass.BASS_ChannelLock(_output, true);

            // create and alloc Streams verktett (mixer)
            _input = BassMix.BASS_Mixer_StreamCreate(_samplerate, 1, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_MIXER_RESUME | BASSFlag.BASS_STREAM_DECODE);
            BassMix.BASS_Mixer_StreamAddChannel(_output, _input, BASSFlag.BASS_DEFAULT);

            Streams.Add(new PinHandle(this.Name, 1, PinTyp.In, _input));

            Bass.BASS_ChannelLock(_output, false);

            // The band count comes as free text, as with OctaveEQ; the peaking EQ sits on the output.
            this.FreeParam = baender;
            int.TryParse(baender, out countOfBaender);
            // Touches the BASS_FX add-on before its peaking-EQ effect type is requested for the
            // output stream.
            BassFx.BASS_FX_GetVersion();
            _fxEQ = Bass.BASS_ChannelSetFX(_output, BASSFXType.BASS_FX_BFX_PEAKEQ, 0);
            // Runs after _fxEQ exists, because Create_EQ writes each band to that effect.
            Create_EQ(countOfBaender);

            // AudioUnitBaseCommands 
            Commands.Add(new ASCommand(null, "Destroy", "", "Zerstört den EQ", false, new MLCommandHandler(ParameticEQ_Destroy)));
            Commands.Add(new ASCommand(null, "SetEQBand", "/[INTEGER]/[FLOAT]/[FLOAT]/[FLOAT]", "Setzt ein EQ-Band /Band/Mitte/Gain/Güte, Gain-Wert von -15dB bis 15dB", true, new MLCommandHandler(SetEQBand)));
            Commands.Add(new ASCommand(null, "SetBypass", "/[BOOL]", "Setzt EQ bypass", true, new MLCommandHandler(SetBypass)));
            Commands.Add(new ASCommand(null, "SetBypass", "", "Toggelt EQ bypass", true, new MLCommandHandler(SetBypass)));
            Commands.Add(new ASCommand(null, "GetEQBand", "/[INTEGER]", "Abfrage der Mittenfrequenz, Gain und Güte des übermittelten Bandes", true, new MLCommandHandler(GetEQBand)));
            Commands.Add(new ASCommand(null, "GetConfig", "", "Kommando für die Gui", false, new MLCommandHandler(GetConfig)));

            Events.Add(new ASEventArgs.ASEvent(null, "GetEQBand", "/[INTEGER]/[FLOAT]/[FLOAT]", "Mittenfrequenz und Gain des geforderten Bandes"));
        }

        internal override void Save(XmlElement Config)
	    {
		    // Example: a three-band EQ that is on writes Bypass="false" and three EQBand children
		    // with Band 0, 1 and 2.
		    base.Save(Config); 
            // Stored as Bypass, the inverse of the active flag, as OctaveEQ does; Load replays it
            // through SetBypass.
            Config.SetAttribute("Bypass", XmlConvert.ToString(!_IsActive));
            // One EQBand element per band with its zero-based index; Load replays them through
            // SetEQBand.
            foreach (BASS_BFX_PEAKEQ band in _eqPuffer.Values)
            {
                XmlElement BandElement = Config.OwnerDocument.CreateElement("EQBand");
                BandElement.SetAttribute("Band", XmlConvert.ToString(band.lBand));
                BandElement.SetAttribute("Center", XmlConvert.ToString(band.fCenter));
                BandElement.SetAttribute("Gain", XmlConvert.ToString(band.fGain));
                BandElement.SetAttribute("Q", XmlConvert.ToString(band.fQ));
                Config.AppendChild(BandElement);
            }
	    }

	
	    internal override bool Load(XmlElement Config, List<string> LoadProtocol)
	    {
		    base.Load(Config, LoadProtocol);
            // Bands are replayed before the bypass, so they reach the live effect while it still
            // exists; with Bypass true they then survive only in _eqPuffer. Passing false keeps
            // the stored zero-based index unshifted.
            foreach (XmlElement BandNode in Config.SelectNodes("EQBand"))
                SetEQBand(new List<string> { Name, "SetEQBand", BandNode.GetAttribute("Band"), BandNode.GetAttribute("Center"), BandNode.GetAttribute("Gain"), BandNode.GetAttribute("Q") }, false);
            if (Config.HasAttribute("Bypass"))
                SetBypass(new List<string> { Name, "SetBypass", Config.GetAttribute("Bypass") }, false);
	     	return true;
	    }

        private bool _IsActive
        {
            get { return _isActive; }
            set { _isActive = value; }
        }

        private bool ParameticEQ_Destroy(List<string> param, bool bFromMaster)
        {
            Dispose();
            return true;
        }

        //interne Funktionen 
        protected override bool DestroyUnit()
        {

            // With one input, this touches only Streams[0], which is the output pin added first in
            // the constructor.
            for (int i = 0; i < this.CountOfInputs; i++)
            {

                // Alle StreamQuellen aus den StreamHandles entfernen. 
                // -> Die Kette der unit wird aufgebrochen. 

                if (Streams[i] != null)
                {
                    BassMix.BASS_Mixer_ChannelRemove(Streams[i].StreamID);
                    // int BASSStreamHandle für den Mixer freigeben
                    Bass.BASS_StreamFree(Streams[i].StreamID);
                    Streams[i].Dispose();
                }
            }
            Streams.Clear();

            Bass.BASS_StreamFree(_output);
            _output = 0;

            return true;
        }

       

        /// <summary>
        /// Stop reports success with nothing to halt; the three hooks that follow have no work in
        /// this unit.
        /// </summary>
        protected override bool Stop()
        {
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
        /// Expects six entries: unit name, command, band, centre, gain and Q. A band from the
        /// master counts from one, so "/3/1000/6/0.5" sets band 2. Any value out of range returns
        /// false with no event and no change. Unparsable text makes XmlConvert throw.
        /// </summary>
        private bool SetEQBand(List<string> param, bool bFromMaster)
        {
            
             int band = XmlConvert.ToInt32(param[2]);
             if (bFromMaster) band -= 1;

            float Mitte = XmlConvert.ToSingle(param[3]);
            float Ganz = XmlConvert.ToSingle(param[4]);
            float Q = XmlConvert.ToSingle(param[5]);

            if (Ganz < -15 || Ganz > 15)
                return false;

            if (Q < 0 || Q > 1)
                return false;

            if (Mitte < 0 || Mitte > 20000)
                return false;

             BASS_BFX_PEAKEQ eq1 = new BASS_BFX_PEAKEQ();
             eq1.lBand = band;
             // Current values are read first, so fields not set below, such as lChannel, keep what
             // the effect holds.
             Bass.BASS_FXGetParameters(_fxEQ, eq1);
             eq1.fGain = Ganz;
             eq1.fCenter = Mitte;
             eq1.fQ = Q;

             Bass.BASS_FXSetParameters(_fxEQ, eq1);
             // Overwrites any earlier entry for the same band, so _eqPuffer holds one entry per
             // band index.
             _eqPuffer[band] = eq1;

             // The GUI answer carries only the band and its gain, not the centre or Q.
             RespEQSet = new List<string> { this.Name, "RespEQSet" };
             RespEQSet.Add(XmlConvert.ToString(band));
             RespEQSet.Add(XmlConvert.ToString(Ganz));
             OnGUIEvent(RespEQSet);
            

            return true;
        }
        
        /// <summary>
        /// A parameter list with no value toggles the bypass; a longer one reads param[2] as a
        /// boolean, where true switches the EQ off and false switches it on.
        /// </summary>
        private bool SetBypass(List<string> param, bool bFromMaster)
        {
            
           
            RespEQBypass = new List<string> { this.Name, "RespEQBypass"};

            // Any list with one or two entries, even one without the unit name and command, takes
            // the toggle path.
            if (param.Count <= 0)
            {
                return false;
            }


            if (param.Count <= 2) // einfacher Befehl
            {


                if (_IsActive == false) // An
                {
                    // Switching on creates a new effect handle on the output stream and restores
                    // the settings kept for every band.
                    _fxEQ = Bass.BASS_ChannelSetFX(_output, BASSFXType.BASS_FX_BFX_PEAKEQ, 0);
                    foreach (BASS_BFX_PEAKEQ b in _eqPuffer.Values) Bass.BASS_FXSetParameters(_fxEQ, b);
                    _IsActive = true;

                    // The GUI answer carries the active flag, the inverse of bypass: true means
                    // the EQ is on.
                    RespEQBypass.Add(XmlConvert.ToString(_IsActive));
                    OnGUIEvent(RespEQBypass);
                    return true;
                }

                else // Aus
                {
                    // Removing the effect drops its parameters; _eqPuffer keeps every band.
                    Bass.BASS_ChannelRemoveFX(_output, _fxEQ);
                    _IsActive = false;

                    RespEQBypass.Add(XmlConvert.ToString(_IsActive));
                    OnGUIEvent(RespEQBypass);
                    return true;
                }
            }



            // Positionsbefehl
            
            if (XmlConvert.ToBoolean(param[2]) == true) // Aus
                {
                    // Switching off follows the same rule as in the toggle branch; an EQ that is
                    // already off has no effect to remove.
                    if (_IsActive) Bass.BASS_ChannelRemoveFX(_output, _fxEQ);
                    // An unparsable param[2] makes XmlConvert throw before any change is made.
                    _IsActive = false;

                    RespEQBypass.Add(XmlConvert.ToString(_IsActive));
                    OnGUIEvent(RespEQBypass);
                    return true;
                }

                else  // An
                {
                    // An active EQ keeps the effect it has.
                    if (!_IsActive)
                    {
                        _fxEQ = Bass.BASS_ChannelSetFX(_output, BASSFXType.BASS_FX_BFX_PEAKEQ, 0);
                        foreach (BASS_BFX_PEAKEQ b in _eqPuffer.Values) Bass.BASS_FXSetParameters(_fxEQ, b);
                    }
                    _IsActive = true;

                    RespEQBypass.Add(XmlConvert.ToString(_IsActive));
                    OnGUIEvent(RespEQBypass);
                    return true;
                }
           

        }

        /// <summary>
        /// param[2] is echoed back unchanged in the event; as in SetEQBand, the master counts
        /// bands from one.
        /// </summary>
        private bool GetEQBand(List<string> param, bool bFromMaster)
        {
            // Example: param[2] "3" from the master reads band 2, and the event still says "3".
            int band = XmlConvert.ToInt32(param[2]);
            if (bFromMaster) band -= 1;
            
            BASS_BFX_PEAKEQ eq1 = ReadBand(band);

            // Each value has four decimals in invariant culture, so a 1000 Hz centre is sent as
            // "1000.0000".
            OnEvent("GetEQBand/" + param[2] + "/" + eq1.fCenter.ToString("0.0000", CultureInfo.InvariantCulture) + "/" + eq1.fGain.ToString("0.0000", CultureInfo.InvariantCulture) + "/" + eq1.fQ.ToString("0.0000", CultureInfo.InvariantCulture));

            return true;
        }

        /// <summary>
        /// The band as the live effect has it; while the EQ is bypassed the effect is off the
        /// stream, so the kept settings of a set band are read.
        /// </summary>
        private BASS_BFX_PEAKEQ ReadBand(int band)
        {
            BASS_BFX_PEAKEQ kept;
            if (!_IsActive && _eqPuffer.TryGetValue(band, out kept))
                return kept;
            BASS_BFX_PEAKEQ live = new BASS_BFX_PEAKEQ();
            // lBand has to be set before the read, because it tells the effect which band to fill
            // in.
            live.lBand = band;
            Bass.BASS_FXGetParameters(_fxEQ, live);
            return live;
        }

        private bool GetConfig(List<string> param, bool bFromMaster)
        {
                      

            // Order of GUI answers: band count, active flag, then one RespEQSet per band with
            // index, centre, gain and Q.
            RespEQDesign = new List<string> { this.Name, "RespEQDesign"};
            RespEQDesign.Add(XmlConvert.ToString(countOfBaender));
            OnGUIEvent(RespEQDesign);


            RespEQBypass = new List<string> { this.Name, "RespEQBypass" };
            RespEQBypass.Add(XmlConvert.ToString(_IsActive));
            OnGUIEvent(RespEQBypass);

        
                // Every band is read back as ReadBand gives it.
                for (int i = 0; i < countOfBaender; i++)
                {
                    eq = ReadBand(i);

                    RespEQSet = new List<string> { this.Name, "RespEQSet" };
                    RespEQSet.Add(XmlConvert.ToString(eq.lBand));
                    RespEQSet.Add(XmlConvert.ToString(eq.fCenter));
                    RespEQSet.Add(XmlConvert.ToString(eq.fGain));
                    RespEQSet.Add(XmlConvert.ToString(eq.fQ));
                    OnGUIEvent(RespEQSet);
                }
            

            // The answers go out as events; the handler itself reports false.
            return false;

        }

        /// <summary>
        /// Only counts 3, 5, 7, 10 and 16 get bands; 4, 6 and every other count leave the effect
        /// with none. Each band starts with gain 0 and Q 0.1 at the table's centre.
        /// </summary>
        private void Create_EQ(int baender)
        {
            switch (baender)
            {
                case 3:
                    eq = new BASS_BFX_PEAKEQ();
                    eq.fQ = 0.1f;
                    eq.lChannel = BASSFXChan.BASS_BFX_CHANALL;

                    for (int i = 0; i < DreiBand.Length; i++)
                    {
                        eq.lBand = i;
                        eq.fCenter = (float)DreiBand.GetValue(i);
                        // The band is written straight to the effect, then again through
                        // SetEQBand. The second write stores it in _eqPuffer and tells the GUI.
                        Bass.BASS_FXSetParameters(this._fxEQ, eq);

                        newBand = new List<string> { this.Name, "SetEQ" };
                        newBand.Add(XmlConvert.ToString(i));
                        newBand.Add(XmlConvert.ToString((float)DreiBand.GetValue(i)));
                        newBand.Add("0");
                        newBand.Add("0.1");
                        // false keeps the zero-based index i as it is; 0 dB and Q 0.1 pass every
                        // range check.
                        SetEQBand(newBand, false);

                    }
                break;

                case 4:
                break;
                case 5:
                    eq = new BASS_BFX_PEAKEQ();
                    eq.fQ = 0.1f;
                    eq.lChannel = BASSFXChan.BASS_BFX_CHANALL;

                    for (int i = 0; i < FuenfBand.Length; i++)
                    {
                        eq.lBand = i;
                        eq.fCenter = (float)FuenfBand.GetValue(i);
                        Bass.BASS_FXSetParameters(this._fxEQ, eq);

                        newBand = new List<string> { this.Name, "SetEQ" };
                        newBand.Add(XmlConvert.ToString(i));
                        newBand.Add(XmlConvert.ToString((float)FuenfBand.GetValue(i)));
                        newBand.Add("0");
                        newBand.Add("0.1");
                        SetEQBand(newBand, false);

                    }
                break;
                case 6:
                break;
                case 7:
                    eq = new BASS_BFX_PEAKEQ();
                    eq.fQ = 0.1f;
                    eq.lChannel = BASSFXChan.BASS_BFX_CHANALL;

                    for (int i = 0; i < SiebenBand.Length; i++)
                    {
                        eq.lBand = i;
                        eq.fCenter = (float)SiebenBand.GetValue(i);
                        Bass.BASS_FXSetParameters(this._fxEQ, eq);

                        newBand = new List<string> { this.Name, "SetEQ" };
                        newBand.Add(XmlConvert.ToString(i));
                        newBand.Add(XmlConvert.ToString((float)SiebenBand.GetValue(i)));
                        newBand.Add("0");
                        newBand.Add("0.1");
                        SetEQBand(newBand, false);

                    }
                break;
                case 10:
                    eq = new BASS_BFX_PEAKEQ();
                    eq.fQ = 0.1f;
                    eq.lChannel = BASSFXChan.BASS_BFX_CHANALL;
                    
                    for (int i = 0; i < ZehnBand.Length; i++)
                    {
                        eq.lBand = i;
                        eq.fCenter = (float)ZehnBand.GetValue(i);
                        Bass.BASS_FXSetParameters(this._fxEQ, eq);

                        newBand = new List<string> { this.Name, "SetEQ" };
                        newBand.Add(XmlConvert.ToString(i));
                        newBand.Add(XmlConvert.ToString((float)ZehnBand.GetValue(i)));
                        newBand.Add("0");
                        newBand.Add("0.1");
                        SetEQBand(newBand, false);

                    }
                    break;
                case 16:
                    eq = new BASS_BFX_PEAKEQ();
                    eq.fQ = 0.1f;
                    eq.lChannel = BASSFXChan.BASS_BFX_CHANALL;
               
                    for (int i = 0; i < SechszehnBand.Length; i++)
                    {
                        eq.lBand = i;
                        eq.fCenter = (float)SechszehnBand.GetValue(i);
                        Bass.BASS_FXSetParameters(this._fxEQ, eq);
                        
                        newBand = new List<string> { this.Name, "SetEQ" };
                        newBand.Add(XmlConvert.ToString(i));
                        newBand.Add(XmlConvert.ToString((float)SechszehnBand.GetValue(i)));
                        newBand.Add("0");
                        newBand.Add("0.1");
                        SetEQBand(newBand, false);
                    }

                break;

                default: break;

            }
        
        }
    }
}
