/*
 * Wraps a BASS tempo stream as a pitch-shift audio unit with one input and one output. The
 * constructor creates a decoding mixer stream as the input pin and a tempo stream over it as the
 * output pin, then registers the unit's commands and events with the base class. SetPitch and
 * SetBypass share `_pitch` and `_isActive`. Bypass forces the BASS_ATTRIB_TEMPO_PITCH attribute to
 * 0, and turning bypass off applies the stored pitch again. Save writes Bypass and Pitch as XML
 * attributes, and Load replays them through the same command handlers, pitch first and then
 * bypass.
 */
using System;
using System.Xml;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Mix;
using Un4seen.Bass.AddOn.Tags;
using Un4seen.Bass.AddOn.Fx;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Globalization;
using iSObjects.Net;

namespace dorvoVel
{
  namespace Core
  {

    class Pitch : AudioUnitBase
    {
      /// <summary>
      /// Handle of the mixer stream exposed as the input pin. It stays 0 until the constructor
      /// runs.
      /// </summary>
      private int _input = 0;
      /// <summary>
      /// Handle of the tempo stream exposed as the output pin. DestroyUnit frees it and sets it
      /// back to 0.
      /// </summary>
      private int _outputFX = 0;
      private int _samplerate = 48000;
      /// <summary>
      /// Last accepted pitch in semitones, within -60 to 60. It is kept while bypassed so it can be
      /// applied again later.
      /// </summary>
      private float _pitch = 0;
      /// <summary>
      /// True means the effect is applied. Save and GetBypass report its negation as "Bypass".
      /// </summary>
      private bool _isActive = true;
      /// <summary>
      /// Each SetPitch or GetConfig call replaces this list with a new response before handing it
      /// to OnGUIEvent.
      /// </summary>
      private List<string> RespSetFilter;
      private List<string> RespBypassFilter;
      [MethodImpl(MethodImplOptions.NoInlining)]
      internal Pitch(string name, int samplerate, int numChans) : base(name)
      {
        _samplerate = samplerate;
                    
        CountOfInputs = 1;								// Anzahl der Eingänge der Unit
        CountOfOutputs = 1; 							// Anzahl der Ausgänge der Unit
        Type = "Pitch";						// Type der Unit

        // A one-channel decoding mixer, so the tempo stream pulls data from it instead of it being
        // played directly.
        _input = BassMix.BASS_Mixer_StreamCreate(_samplerate, 1, BASSFlag.BASS_MIXER_RESUME | BASSFlag.BASS_STREAM_DECODE);

        // The tempo stream decodes from the mixer, and its pitch attribute is what the commands
        // change.
        _outputFX = BassFx.BASS_FX_TempoCreate(_input, BASSFlag.BASS_STREAM_DECODE);
        BassMix.BASS_Mixer_StreamAddChannel(_outputFX, _input, BASSFlag.BASS_DEFAULT);

        // Order matters here: DestroyUnit treats the first CountOfInputs entries of Streams as the
        // input pins.
        Streams.Add(new PinHandle(Name, 1, PinTyp.In, _input));
        Streams.Add(new PinHandle(Name, 1, PinTyp.Out, _outputFX));
        // Commands konfigurieren
        Commands.Add(new ASCommand(null, "Destroy", "", "Zerstört den Filter", false, Pitch_Destroy));
        Commands.Add(new ASCommand(null, "SetPitch", "/[FLOAT]", "Setzt Bandpass Center, Frequenz-Wert von 1Hz bis 20000Hz", true, SetPitch));
        Commands.Add(new ASCommand(null, "SetBypass","/[BOOL]", "Setzt Bandpass bypass", true, SetBypass));
        // A second SetBypass entry with no argument. A call in this form reaches the toggle branch
        // of SetBypass.
        Commands.Add(new ASCommand(null, "SetBypass","", "Toggelt Bandpass bypass", true, SetBypass));
        Commands.Add(new ASCommand(null, "GetPitch", "", "Abfrage Center des Bandpass ", true, GetPitch));
        Commands.Add(new ASCommand(null, "GetBypass", "", "Abfrage des Bypass ", true, GetBypass));
        Commands.Add(new ASCommand(null, "GetConfig", "", "Kommando für die Gui",false,GetConfig));
        // Events konfigurieren
        Events.Add(new ASEventArgs.ASEvent(null, "GetBypass", "/[BOOL]", "/Bypass"));
        Events.Add(new ASEventArgs.ASEvent(null, "GetPitch", "/[FLOAT]", "/Pitch in semitones"));
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      internal override void Save(XmlElement Config)
      {
        base.Save(Config);
        // Weitere Daten bereitstellen

        XmlAttribute item;
        Config.Attributes.Append(item  = Config.OwnerDocument.CreateAttribute("Bypass"));
        // Stored as the negation of `_IsActive`, so an active unit saves Bypass="false".
        item.Value = XmlConvert.ToString (!_IsActive);
        Config.Attributes.Append(item  = Config.OwnerDocument.CreateAttribute("Pitch"));
        item.Value = XmlConvert.ToString (_pitch);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      internal override bool Load(XmlElement Config, List<string> LoadProtocol)
      {
        base.Load(Config, LoadProtocol);
        List<string> param;
        if (Config.Attributes["Pitch"] != null)
        {
          // SetPitch reads the value at index 2, so the unit name and command name are placed in
          // front of it.
          param = new List<string> { Name, "SetPitch" };
          param.Add(Config.Attributes["Pitch"].Value);
          // Passing false for bFromMaster marks the call as local. A malformed attribute makes
          // XmlConvert.ToSingle throw a FormatException, and Load does not catch it.
          SetPitch(param, false);
        }
        if (Config.Attributes["Bypass"] != null)
        {
          param = new List<string> { Name, "SetBypass" };
          // Lowercased because XmlConvert.ToBoolean accepts only "true", "false", "1" or "0". For
          // example, "True" would throw.
          param.Add(Config.Attributes["Bypass"].Value.ToLower());
          SetBypass(param, false);
        }
        return true;
      }
      private bool _IsActive
      {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get { return _isActive; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        set { _isActive = value; }
      }
      #region commands
      [MethodImpl(MethodImplOptions.NoInlining)]
      private bool Pitch_Destroy(List<string> param, bool bFromMaster)
      {
        Dispose();
        return true;
      }
      #endregion
      #region Setup and Parameter

      [MethodImpl(MethodImplOptions.NoInlining)]
      protected override bool DestroyUnit()
      {
        // Walks only the input pins. With CountOfInputs at 1 this frees `_input`, and the output
        // stream is freed separately below.
        for (int i = 0; i < CountOfInputs; i++)
        {
          if (Streams[i] != null)
          {
            BassMix.BASS_Mixer_ChannelRemove(Streams[i].StreamID);
            Bass.BASS_StreamFree(Streams[i].StreamID);
            Streams[i].Dispose();
          }
        }

        // Drops the output pin entry as well, even though the loop only disposed the inputs.
        Streams.Clear();

        Bass.BASS_StreamFree(_outputFX);
        _outputFX = 0;
        return true;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      protected override bool Stop()
      {	
        return true;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      protected override void ClearParameter()
      {
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      protected override void StartUpdate()
      {
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      protected override void StopUpdate()
      {
      }

      #endregion
      #region network commands
      [MethodImpl(MethodImplOptions.NoInlining)]
      private bool SetPitch(List<string> param, bool bFromMaster)
      {				
        // Parsed with invariant culture, so "-3.5" works and "-3,5" throws. A list with fewer than
        // three entries throws instead of sending a Nack.
        float result = XmlConvert.ToSingle (param [2]);
        // A value such as 61 is rejected with a Nack, and `_pitch` keeps its previous value.
        if (result < -60 || result > 60)
        {
          string Error = "Unzulässiger Wert für die Semitöne des Pitch Effektes, Wertebereich -60.0 bis 60.0";
          Error = Error.QSlash();
          OnEvent("Nack/" + Error);
          return false;
        }
        // While bypassed the pitch is only stored; SetBypass applies _pitch when re-enabled.
        if (_IsActive)
          Bass.BASS_ChannelSetAttribute(_outputFX, BASSAttribute.BASS_ATTRIB_TEMPO_PITCH, result);
        // Stored even while bypassed, so a later SetBypass false applies this value.
        _pitch = result;
        RespSetFilter = new List<string>() { Name, "RespSetPitch"};
        // The GUI response echoes the accepted value as an invariant-culture string.
        RespSetFilter.Add(XmlConvert.ToString(result));
        OnGUIEvent(RespSetFilter);
        return true;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      private bool SetBypass(List<string> param, bool bFromMaster)
      {						
        RespBypassFilter = new List<string>() { Name, "RespBypassFilter"};
        // More than two entries means an explicit true/false. One or two entries toggle the state.
        // An empty list gets a Nack.
        if (param.Count > 0)
        {
          if (param.Count > 2)
          {
            if (XmlConvert.ToBoolean(param[2]))
            {
                // A pitch of 0 semitones leaves the audio unshifted, while `_pitch` still holds
                // the user's value.
                Bass.BASS_ChannelSetAttribute(_outputFX, BASSAttribute.BASS_ATTRIB_TEMPO_PITCH, 0);
                // Filter ausklinken
                _IsActive = false;
                // The reply carries `_IsActive`, so it reads false when bypass is on. That is the
                // opposite sense of the GetBypass event.
                RespBypassFilter.Add(XmlConvert.ToString(_IsActive));
                OnGUIEvent(RespBypassFilter);
            }
            else
            {
                Bass.BASS_ChannelSetAttribute(_outputFX, BASSAttribute.BASS_ATTRIB_TEMPO_PITCH, _pitch);
                _IsActive = true;
                RespBypassFilter.Add(XmlConvert.ToString(_IsActive));
                OnGUIEvent(RespBypassFilter);
            }
          }
          else // nur Pitch Name pitch toggle
          {
            // Toggle form: the current state decides which of the two branches below runs.
            if (_IsActive)
            {
              Bass.BASS_ChannelSetAttribute(_outputFX, BASSAttribute.BASS_ATTRIB_TEMPO_PITCH, 0);
              _IsActive = false;
              RespBypassFilter.Add(XmlConvert.ToString(_IsActive));
              OnGUIEvent(RespBypassFilter);
            }
            else
            {
              Bass.BASS_ChannelSetAttribute(_outputFX, BASSAttribute.BASS_ATTRIB_TEMPO_PITCH, _pitch);
              _IsActive = true;
              RespBypassFilter.Add(XmlConvert.ToString(_IsActive));
              OnGUIEvent(RespBypassFilter);
            }
          }
          return true;
        }

        string Error = "Befehl hat das falsche Format";
        Error = Error.QSlash();
        OnEvent("Nack/" + Error);
        return false;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      private bool GetPitch(List<string> param, bool bFromMaster)
      {
        // Formatted with four decimals in invariant culture. For example, 2.5 is sent as
        // "GetPitch/2.5000".
        OnEvent("GetPitch/" +_pitch.ToString("0.0000", CultureInfo.InvariantCulture));
        return true;
      }
      [MethodImpl(MethodImplOptions.NoInlining)]
      private bool GetBypass(List<string> param, bool bFromMaster)
      {
        // bool.ToString gives "True" or "False", which is uppercased, so a bypassed unit sends
        // "GetBypass/TRUE".
        OnEvent("GetBypass/" + (!_isActive).ToString().ToUpper());
        return true;
      }
      ///<summary>
      /// fordert die aktuelle Filter-Konfiguration an um die Gui upzudaten. </summary>
      ///<param name="param">Parameter wird ignoriert</param>
      ///<param name="bFromMaster">Wurde der Befehl durch einen Master gesendet?</param>
      ///<returns>normalerweise false</returns>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private bool GetConfig(List<string> param, bool bFromMaster)
      {
        // Sends both states to the GUI, bypass first and then pitch. The bypass reply carries
        // `_IsActive` in the same sense as SetBypass.
        RespBypassFilter = new List<string>() { Name, "RespBypassFilter"};
        RespBypassFilter.Add(XmlConvert.ToString(_IsActive));
        OnGUIEvent(RespBypassFilter);
				
        RespSetFilter = new List<string>() {Name, "RespSetFilter"};
        // The pitch goes out through XmlConvert, so it uses invariant formatting like the SetPitch
        // reply.
        RespSetFilter.Add(XmlConvert.ToString(_pitch));
        OnGUIEvent(RespSetFilter);
        return false;
      }      
      #endregion
    }
  }
}
