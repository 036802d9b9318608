/*
 * Plays one audio file through a set of mono output mixers, one per channel of the file, and
 * exposes control through text commands and events. Commands registered in AddCommands dispatch to
 * handler methods that receive a parameter list whose third entry carries the argument. Results go
 * out as "Name/value" strings through OnEvent and as lists through OnGUIEvent. Play builds the
 * chain in streamIt: a decoding source stream is split into one split stream per file channel, and
 * each split stream is added to the output mixer of the same index; Stop tears the chain down.
 * Lock_splitStreams guards the split-stream list, and the BASS sync callbacks for track end and
 * fade-out hand their work to a thread-pool thread.
 */
using iSObjects.Net;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Un4seen.Bass;
using Un4seen.Bass.AddOn.Fx;
using Un4seen.Bass.AddOn.Mix;

namespace dorvoVel.Core
{
  internal class MultiChPlayer : BasePlayerUnit
  {
    /// <summary>
    /// Sample rate of each output mixer; the constructor replaces this default with its samplerate
    /// argument.
    /// </summary>
    private int _samplerate = 48000;
    /// <summary>
    /// One mono decoding mixer per output, in pin order; streamIt feeds file channel n into element
    /// n.
    /// </summary>
    private int[] _outputSolo;
    /// <summary>
    /// Decoding stream of the current file. Stop sets it to 0, and streamIt, Stop and GUIUpdate
    /// test it.
    /// </summary>
    private int _sourceStream;
    /// <summary>
    /// Split streams of the running chain, one per file channel, in channel order; guarded by
    /// Lock_splitStreams and emptied by Stop.
    /// </summary>
    private List<int> splitStreams;
    private object Lock_splitStreams = new object();
    /// <summary>
    /// Track length in milliseconds, measured by AddFileFast and GetLength and reported by
    /// GetConfig.
    /// </summary>
    private double prefilel = 0.0;
    /// <summary>
    /// True by default: when the track ends, ExecEndSync rebuilds the chain and plays the track
    /// again.
    /// </summary>
    private bool loopflag = true;
    /// <summary>
    /// The sync delegates are held in fields so they stay referenced for as long as BASS may call
    /// them.
    /// </summary>
    private SYNCPROC _endTrackProc;
    private int _endTrackSync;
    private SYNCPROC _endFadeOutProc;
    private int _endFadeOutSync;
    private BASS_BFX_VOLUME _vol = new BASS_BFX_VOLUME();
    private bool pauseflag = false;
    /// <summary>
    /// Linear volume from 0 to 1, applied to every split stream when not muted; kept while muted so
    /// that unmuting can restore it.
    /// </summary>
    private float trackVolume = 1f;
    private string track = string.Empty;
    private string path = string.Empty;
    /// <summary>
    /// One of "Stop", "Play" or "Pause"; reported by GetState and in every ResState list sent to
    /// the GUI.
    /// </summary>
    private string _state = "Stop";
    /// <summary>
    /// Fade-in length in milliseconds; SetFadeInTime explains the two input forms.
    /// </summary>
    private int fadeInTime;
    private bool gy;
    private bool gz;
    /// <summary>
    /// Lists sent through OnGUIEvent hold the unit name, a response tag, then the values. Each is
    /// rebuilt before it is sent, except GDUActTime, which is built once in the constructor.
    /// </summary>
    private List<string> GDUVolume;
    private List<string> GDUState;
    private List<string> GDUMuteState;
    private List<string> GDUActTime;
    private List<string> GDUTrack;
    private List<string> GDULoopState;

    private bool Loopflag
    {
      get
      {
        return this.loopflag;
      }
      set
      {
        this.loopflag = value;
      }
    }

    private bool Pauseflag
    {
      get
      {
        return this.pauseflag;
      }
      set
      {
        this.pauseflag = value;
      }
    }

    private float TrackVolume
    {
      get
      {
        return this.trackVolume;
      }
      set
      {
        this.trackVolume = value;
      }
    }

    private string Track
    {
      get
      {
        return this.track;
      }
      set
      {
        this.track = value;
      }
    }

    private string Path
    {
      get
      {
        return this.path;
      }
      set
      {
        this.path = value;
      }
    }

    private int FadeInTime
    {
      get
      {
        return this.fadeInTime;
      }
      set
      {
        this.fadeInTime = value;
      }
    }

    private bool FadeInFlag
    {
      get
      {
        return this.gy;
      }
      set
      {
        this.gy = value;
      }
    }

    private bool Muteflag
    {
      get
      {
        return this.gz;
      }
      set
      {
        this.gz = value;
      }
    }

    private string State
    {
      get
      {
        return this._state;
      }
      set
      {
        this._state = value;
      }
    }

    private bool GetVolume(List<string> param, bool bFromMaster)
    {
      // Invariant culture and four decimals mean 0.5 is sent as "Volume/0.5000" whatever the
      // system locale.
      this.OnEvent("Volume/" + this.TrackVolume.ToString("0.0000", (IFormatProvider) CultureInfo.InvariantCulture));
      return true;
    }

    private bool GetVolumedB(List<string> param, bool bFromMaster)
    {
      // Converts the linear volume to decibels: 0.5 gives about -6.0206 and 1.0 gives 0. A volume
      // of 0 gives negative infinity, which the clamp below turns into -60.
      double val = 20.0 * Math.Log10((double) this.TrackVolume / 1.0);
      if (val < -60.0)
        val = -60.0;
      this.OnEvent("VolumedB/" + val.ToString("0.0000", (IFormatProvider) CultureInfo.InvariantCulture));
      return true;
    }

    private bool GetMute(List<string> param, bool bFromMaster)
    {
      this.OnEvent("MuteState/" + (this.Muteflag ? "TRUE" : "FALSE"));
      return true;
    }

    private bool GetPos(List<string> param, bool bFromMaster)
    {
      // When no stream is built, the position query fails and the conversion gives a negative
      // value, which is reported as zero.
      double time = Bass.BASS_ChannelBytes2Seconds(this._sourceStream, Bass.BASS_ChannelGetPosition(this._sourceStream));
      if (time < 0.0)
        time = 0.0;
      char[] chArray = new char[1]{ '.' };
      string[] strArray = Utils.FixTimespan(time, "HHMMSSFFF").Split(chArray);
      string str = strArray[0];
      int num1 = XmlConvert.ToInt32(strArray[1]);
      // The part after the dot is parsed as an integer and divided by the whole-number frame
      // length 1000/fps. At 25 fps that length is 40, so 520 gives frame 13; at 30 fps it is 33.
      int num2 = num1 / (1000 / (int) this.fps);
      string data = "'" + str;
      // Frames below 10 get a leading zero, so frame 2 is written ":02".
      if (num2 <= 9)
        data = data + ":0" + (object) num2 + "'";
      else
        data = data + ":" + (object) num2 + "'";
      this.OnEvent("Pos/" + data);
      return true;
    }

    private bool GetState(List<string> param, bool bFromMaster)
    {
      string str = this.State;
      string QSlash = Slash.QSlash(str);
      this.OnEvent("State/" + QSlash);
      return true;
    }

    private bool GetLoopFlag(List<string> param, bool bFromMaster)
    {
      bool loopflag = this.Loopflag;
      this.OnEvent("LoopFlag/" + (loopflag ? "TRUE" : "FALSE"));
      return true;
    }

    private bool GetLength(List<string> param, bool bFromMaster)
    {
      // Opens the file in a separate prescanned decoding stream only to measure it, so the length
      // is known without building or disturbing the playback chain.
      int stream = Bass.BASS_StreamCreateFile(this.Track, 0L, 0L, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_STREAM_PRESCAN);
      this.prefilel = Bass.BASS_ChannelBytes2Seconds(stream, Bass.BASS_ChannelGetLength(stream) * 1000L);
      Bass.BASS_StreamFree(stream);
      // If the file could not be opened, the conversion yields -1 and a zero length is reported.
      if (this.prefilel == -1.0)
      {
        this.OnEvent("Length/'00:00:00:00'");
        return true;
      }
      char[] chArray = new char[1]{ '.' };
      // prefilel is in milliseconds, so it is divided back to seconds before formatting; the frame
      // field is then derived as in GetPos.
      string[] strArray = Utils.FixTimespan(this.prefilel / 1000.0, "HHMMSSFFF").Split(chArray);
      string str = strArray[0];
      int num1 = XmlConvert.ToInt32(strArray[1]);
      int num2 = num1 / (1000 / (int) this.fps);
      string data = "'" + str;
      if (num2 <= 9)
        data = data + ":0" + (object) num2 + "'";
      else
        data = data + ":" + (object) num2 + "'";
      this.OnEvent("Length/" + data);
      return true;
    }

    private bool GetFadeInFlag(List<string> param, bool bFromMaster)
    {
      this.OnEvent("FadeInFlag/" + (this.FadeInFlag ? "TRUE" : "FALSE"));
      return true;
    }

    private bool GetFadeInTime(List<string> param, bool bFromMaster)
    {
      // FadeInTime is passed in milliseconds together with the frame rate.
      this.OnEvent("FadeInTime/" + TC_Functions.Time2Timecode((int) this.fps, (double) this.FadeInTime));
      return true;
    }

    /// <summary>
    /// Builds one output mixer and one output pin per channel. A numChans of zero or less keeps the
    /// CountOfOutputs set by the base class. The unit takes no inputs.
    /// </summary>
    internal MultiChPlayer(string name, int samplerate, int numChans, int fps)
      : base(name, (uint) fps)
    {
      this._samplerate = samplerate;
      // Holds the name, the tag and an empty slot. GUIUpdate overwrites slot 2 with the position,
      // and RenameTo keeps slot 0 current.
      this.GDUActTime = new List<string>() { this.Name, "ResActTime" };
      this.GDUActTime.Add("");
      this.CountOfInputs = 0;
      if (numChans > 0)
        this.CountOfOutputs = numChans;
      this.Type = "MultiChPlayer";
      this.splitStreams = new List<int>();
      this._outputSolo = new int[this.CountOfOutputs];
      try
      {
        for (int index = 0; index < this.CountOfOutputs; ++index)
        {
          // Each output is a mono float decoding mixer at the unit's sample rate. Pins are
          // numbered from 1, while array slots start at 0.
          this._outputSolo[index] = BassMix.BASS_Mixer_StreamCreate(this._samplerate, 1, BASSFlag.BASS_MUSIC_DECODE | BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_MIXER_RESUME);
          this.Streams.Add(new PinHandle(this.Name, index + 1, PinTyp.Out, this._outputSolo[index]));
        }
      }
      catch
      {
        throw new Exception("Problem beim Erstellen der Streams : MultiChPlayer/Konst");
      }
      this.AddCommands();
      this.AddEvents();
      // The sync procedures are created after commands and events are registered; streamIt and
      // FadeOut attach them to BASS channels.
      this._endTrackProc = new SYNCPROC(this.EndSync);
      this._endFadeOutProc = new SYNCPROC(this.FadeOutSync);
    }

    internal override void RenameTo(string newName)
    {
      base.RenameTo(newName);
      // GDUActTime is built once, so its name slot must follow the rename or GUI position updates
      // would carry the old name.
      this.GDUActTime[0] = this.Name;
    }

    private void AddCommands()
    {
      // Each command is registered with its argument pattern, help text and handler. ToggleMute
      // and SetMute share one handler, which tells them apart by the number of entries in the
      // parameter list.
      this.Commands.Add(new ASCommand((string) null, "Destroy", "", "", false, new MLCommandHandler(this.MultiChPlayer_Destroy)));
      this.Commands.Add(new ASCommand((string) null, "LoadFile", "/[STRING]", ResManager.GetCmdHelp("MultiChPlayer_LoadFile"), true, new MLCommandHandler(this.AddFileFast)));
      this.Commands.Add(new ASCommand((string) null, "RemoveFromPlaylist", "", ResManager.GetCmdHelp("Player_RemoveFromPlaylist"), true, new MLCommandHandler(this.RemoveFromPlaylist)));
      this.Commands.Add(new ASCommand((string) null, "SetMute", "/[BOOL]", ResManager.GetCmdHelp("Gen_SetSingleMute"), true, new MLCommandHandler(this.SetMute)));
      this.Commands.Add(new ASCommand((string) null, "GetMute", "", ResManager.GetCmdHelp("Gen_GetSingleMute"), true, new MLCommandHandler(this.GetMute)));
      this.Commands.Add(new ASCommand((string) null, "ToggleMute", "", ResManager.GetCmdHelp("Gen_SetSingleMuteTog"), true, new MLCommandHandler(this.SetMute)));
      this.Commands.Add(new ASCommand((string) null, "SetLoopFlag", "/[BOOL]", ResManager.GetCmdHelp("Player_SetLoopFlag"), true, new MLCommandHandler(this.SetLoopFlag)));
      this.Commands.Add(new ASCommand((string) null, "GetLoopFlag", "", ResManager.GetCmdHelp("Player_GetLoopFlag"), true, new MLCommandHandler(this.GetLoopFlag)));
      this.Commands.Add(new ASCommand((string) null, "GetState", "", ResManager.GetCmdHelp("Player_GetState"), true, new MLCommandHandler(this.GetState)));
      this.Commands.Add(new ASCommand((string) null, "SetVolume", "/[FLOAT]", ResManager.GetCmdHelp("Gen_SetSingleVolume"), true, new MLCommandHandler(this.SetVolume)));
      this.Commands.Add(new ASCommand((string) null, "SetVolumedB", "/[FLOAT]", ResManager.GetCmdHelp("Gen_SetSingleVolumedB"), true, new MLCommandHandler(this.SetVolumedB)));
      this.Commands.Add(new ASCommand((string) null, "GetVolume", "", ResManager.GetCmdHelp("Gen_GetSingleVolume"), true, new MLCommandHandler(this.GetVolume)));
      this.Commands.Add(new ASCommand((string) null, "GetVolumedB", "", ResManager.GetCmdHelp("Gen_GetSingleVolumedB"), true, new MLCommandHandler(this.GetVolumedB)));
      this.Commands.Add(new ASCommand((string) null, "Pause", "", ResManager.GetCmdHelp("Player_Pause"), true, new MLCommandHandler(this.Pause)));
      this.Commands.Add(new ASCommand((string) null, "Play", "", ResManager.GetCmdHelp("Player_Play"), true, new MLCommandHandler(this.Play)));
      this.Commands.Add(new ASCommand((string) null, "Resume", "", ResManager.GetCmdHelp("Player_Resume"), true, new MLCommandHandler(this.Resume)));
      this.Commands.Add(new ASCommand((string) null, "Stop", "", ResManager.GetCmdHelp("Player_Stop"), true, new MLCommandHandler(this.Stop)));
      this.Commands.Add(new ASCommand((string) null, "SetPosition", "/[TIMECODE]", ResManager.GetCmdHelp("Player_SetPosition"), true, new MLCommandHandler(this.SetPos)));
      this.Commands.Add(new ASCommand((string) null, "GetPosition", "", ResManager.GetCmdHelp("Player_GetPos"), true, new MLCommandHandler(this.GetPos)));
      this.Commands.Add(new ASCommand((string) null, "SetConfig", "", "", false, new MLCommandHandler(this.SetConfig)));
      this.Commands.Add(new ASCommand((string) null, "GetConfig", "", "", false, new MLCommandHandler(this.GetConfig)));
      this.Commands.Add(new ASCommand((string) null, "SkipBackward", "/[TIMECODE]", ResManager.GetCmdHelp("Player_SkipBackward"), true, new MLCommandHandler(this.SkipBackward)));
      this.Commands.Add(new ASCommand((string) null, "SkipForward", "/[TIMECODE]", ResManager.GetCmdHelp("Player_SkipForward"), true, new MLCommandHandler(this.SkipForward)));
      this.Commands.Add(new ASCommand((string) null, "FadeOut", "/[TIMECODE]", ResManager.GetCmdHelp("Player_FadeOut"), true, new MLCommandHandler(this.FadeOut)));
      this.Commands.Add(new ASCommand((string) null, "FadeTo", "/[TIMECODE]/[INTEGER]", ResManager.GetCmdHelp("Player_FadeTo"), true, new MLCommandHandler(this.FadeTo)));
      this.Commands.Add(new ASCommand((string) null, "FadeToF", "/[TIMECODE]/[FLOAT]", ResManager.GetCmdHelp("Player_FadeToF"), true, new MLCommandHandler(this.FadeToFloat)));
      this.Commands.Add(new ASCommand((string) null, "SetFadeInFlag", "/[BOOL]", ResManager.GetCmdHelp("Player_SetFadeInFlag"), true, new MLCommandHandler(this.SetFadeInFlag)));
      this.Commands.Add(new ASCommand((string) null, "SetFadeInTime", "/[TIMECODE]", ResManager.GetCmdHelp("Player_SetFadeInTime"), true, new MLCommandHandler(this.SetFadeInTime)));
      this.Commands.Add(new ASCommand((string) null, "GetLength", "", ResManager.GetCmdHelp("Player_GetLength"), true, new MLCommandHandler(this.GetLength)));
    }

    private void AddEvents()
    {
      // Declares the events this unit emits through OnEvent; "Nack" carries every error text
      // produced by the handlers.
      this.Events.Add(new dorvoVel.ASEventArgs.ASEvent((string) null, "AudioPath", "/[STRING]", ResManager.GetEvtHelp("Player_AudioPathResp")));
      this.Events.Add(new dorvoVel.ASEventArgs.ASEvent((string) null, "MuteState", "/[BOOL]", ResManager.GetEvtHelp("Gen_SingleMuteResp")));
      this.Events.Add(new dorvoVel.ASEventArgs.ASEvent((string) null, "TrackEnd", "", ResManager.GetEvtHelp("Player_TrackEndResp")));
      this.Events.Add(new dorvoVel.ASEventArgs.ASEvent((string) null, "Pos", "/[TIMECODE]", ResManager.GetEvtHelp("Player_PosResp")));
      this.Events.Add(new dorvoVel.ASEventArgs.ASEvent((string) null, "State", "/[STRING]", ResManager.GetEvtHelp("Player_StateResp")));
      this.Events.Add(new dorvoVel.ASEventArgs.ASEvent((string) null, "Volume", "/[FLOAT]", ResManager.GetEvtHelp("Gen_SingleVolumeResp")));
      this.Events.Add(new dorvoVel.ASEventArgs.ASEvent((string) null, "VolumedB", "/[FLOAT]", ResManager.GetEvtHelp("Gen_SingleVolumedBResp")));
      this.Events.Add(new dorvoVel.ASEventArgs.ASEvent((string) null, "Nack", "/[STRING]", ResManager.GetEvtHelp("Gen_NAckResp")));
      this.Events.Add(new dorvoVel.ASEventArgs.ASEvent((string) null, "FadeInFlag", "/[BOOL]", ResManager.GetEvtHelp("Player_FadeInFlagResp")));
      this.Events.Add(new dorvoVel.ASEventArgs.ASEvent((string) null, "FadeInTime", "/[TIMECODE]", ResManager.GetEvtHelp("Player_FadeInTimeResp")));
      this.Events.Add(new dorvoVel.ASEventArgs.ASEvent((string) null, "Length", "/[TIMECODE]", ResManager.GetEvtHelp("Player_FileLengthResp")));
    }

    internal override void Save(XmlElement Config)
    {
      // Writes the player settings as attributes next to the ones the base class saves; Load reads
      // the same names back. FadeInTime is written as the raw millisecond integer.
      base.Save(Config);
      XmlAttribute node;
      Config.Attributes.Append(node = Config.OwnerDocument.CreateAttribute("Track"));
      node.Value = this.Track;
      Config.Attributes.Append(node = Config.OwnerDocument.CreateAttribute("Volume"));
      node.Value = XmlConvert.ToString(this.TrackVolume);
      Config.Attributes.Append(node = Config.OwnerDocument.CreateAttribute("Mute"));
      node.Value = XmlConvert.ToString(this.Muteflag);
      Config.Attributes.Append(node = Config.OwnerDocument.CreateAttribute("FadeInFlag"));
      node.Value = XmlConvert.ToString(this.FadeInFlag);
      Config.Attributes.Append(node = Config.OwnerDocument.CreateAttribute("FadeInTime"));
      node.Value = XmlConvert.ToString(this.FadeInTime);
      Config.Attributes.Append(node = Config.OwnerDocument.CreateAttribute("Loopflag"));
      node.Value = XmlConvert.ToString(this.Loopflag);
    }

    internal override bool Load(XmlElement Config, List<string> LoadProtocol)
    {
      // Replays the saved values through the command handlers with bFromMaster false. Loading
      // stops with false when SetVolume rejects the value (outside 0 to 1) or SetFadeInTime gets
      // -1.
      base.Load(Config, LoadProtocol);
      List<string> param1 = new List<string>() { this.Name, "SetVolume" };
      param1.Add(Config.Attributes["Volume"].Value);
      if (!this.SetVolume(param1, false))
        return false;
      // Mute is written straight to the flag, so no split stream volume changes here.
      this.Muteflag = XmlConvert.ToBoolean(Config.Attributes["Mute"].Value.ToLower());
      List<string> param2 = new List<string>() { this.Name, "AddFileFast" };
      param2.Add(Config.Attributes["Track"].Value);
      // AddFileFast stops any playback and measures the file. A missing file still returns true,
      // so loading continues.
      this.AddFileFast(param2, false);
      this.FadeInFlag = XmlConvert.ToBoolean(Config.Attributes["FadeInFlag"].Value);
      List<string> param3 = new List<string>() { this.Name, "SetFadeInTime" };
      // With bFromMaster false, SetFadeInTime parses the value as plain milliseconds, matching
      // what Save wrote.
      param3.Add(Config.Attributes["FadeInTime"].Value);
      if (!this.SetFadeInTime(param3, false))
        return false;
      // A config without a Loopflag attribute leaves the current loop setting unchanged.
      if (Config.Attributes["Loopflag"] != null)
        this.Loopflag = XmlConvert.ToBoolean(Config.Attributes["Loopflag"].Value);
      return true;
    }

    private bool MultiChPlayer_Destroy(List<string> param, bool bFromMaster)
    {
      this.Dispose();
      return true;
    }

    protected override bool DestroyUnit()
    {
      // Stops playback under the split-stream lock, then frees each output mixer and disposes its
      // pin. Streams[index] pairs with _outputSolo[index] because the constructor added the pins
      // in output order.
      lock (this.Lock_splitStreams)
        this.Stop();
      for (int index = 0; index < this.CountOfOutputs; ++index)
      {
        Bass.BASS_StreamFree(this._outputSolo[index]);
        this.Streams[index].Dispose();
      }
      this.Streams.Clear();
      base.DestroyUnit();
      // CountOfOutputs is zeroed only after the loop above has used it.
      this.CountOfOutputs = 0;
      return true;
    }

    protected override void ClearParameter()
    {
      // Resets volume, mute, track and pause; loop and fade-in settings are left as they are.
      this.TrackVolume = 1f;
      this.Muteflag = false;
      this.Track = string.Empty;
      this.Pauseflag = false;
    }

    private void streamIt()
    {
      // Builds and starts the chain for Track. A file with fewer channels than outputs leaves the
      // higher outputs without a source; a file with more is rejected. The whole build runs under
      // Lock_splitStreams, so volume and mute changes elsewhere wait until it is complete.
      lock (this.Lock_splitStreams)
      {
        // A running chain, or one left by a failed build, is torn down first, since the old split
        // streams would otherwise stay attached to the output mixers next to the new ones.
        if (this.playing || this._sourceStream != 0)
        {
          this.Stop();
          this.playing = false;
        }
        // With no track, the old chain is already gone and nothing starts; State is left as it
        // was.
        if (string.IsNullOrEmpty(this.Track))
          return;
        this._sourceStream = Bass.BASS_StreamCreateFile(this.Track, 0L, 0L, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE);
        BASS_CHANNELINFO basschannelinfo = Bass.BASS_ChannelGetInfo(this._sourceStream);
        // BASS_SYNC_MIXTIME makes EndSync run as soon as decoding reaches the end of the file.
        this._endTrackSync = Bass.BASS_ChannelSetSync(this._sourceStream, BASSSync.BASS_SYNC_END | BASSSync.BASS_SYNC_MIXTIME, 0L, this._endTrackProc, IntPtr.Zero);
        // For example, a 6-channel file on a 2-output player is rejected. The error goes to the
        // GUI and out as a Nack, State becomes "Stop", and the source stream is freed.
        if (basschannelinfo.chans > this.CountOfOutputs)
        {
          string Msg = "File has more channels than Player, Channels:(" + (object) basschannelinfo.chans + (object) ")";
          this.GDUTrack = new List<string>() { this.Name, "ShowErrorMessage" };
          this.GDUTrack.Add(this.Name);
          this.GDUTrack.Add(Msg);
          this.OnGUIEvent(this.GDUTrack);
          string QSlash = Slash.QSlash(Msg);
          this.OnEvent("Nack/" + QSlash);
          this.State = "Stop";
          this.GDUState = new List<string>()
          {
            this.Name,
            "ResState"
          };
          this.GDUState.Add(this.State);
          this.OnGUIEvent(this.GDUState);
          Bass.BASS_StreamFree(this._sourceStream);
        }
        else
        {
          bool flag = false;
          // chans holds the source channel to copy, followed by -1, which ends the channel list
          // for BASS_Split_StreamCreate. Only element 0 changes on each pass, so split stream n
          // carries file channel n as mono.
          int[] chans = new int[2]{ 1, -1 };
          for (int channel1 = 0; channel1 < basschannelinfo.chans; ++channel1)
          {
            chans[0] = channel1;
            BASSFlag source = BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE;
            this.splitStreams.Add(BassMix.BASS_Split_StreamCreate(this._sourceStream, source, chans));
            // If starting or attaching output n fails, the source is freed and the build ends with
            // State "Stop"; split streams already created remain in splitStreams.
            if (!BassMix.BASS_Mixer_ChannelPlay(this._outputSolo[channel1]))
            {
              Bass.BASS_StreamFree(this._sourceStream);
              this.State = "Stop";
              this.playing = false;
              return;
            }
            // Each output mixer is rewound to the start before its new split stream joins it.
            BassMix.BASS_Mixer_ChannelSetPosition(this._outputSolo[channel1], 0L, BASSMode.BASS_POS_BYTE);
            Bass.BASS_ErrorGetCode();
            if (!BassMix.BASS_Mixer_StreamAddChannel(this._outputSolo[channel1], this.splitStreams[channel1], BASSFlag.BASS_SAMPLE_FLOAT))
            {
              Bass.BASS_StreamFree(this._sourceStream);
              this.State = "Stop";
              this.playing = false;
              return;
            }
            // Mute takes precedence over fade-in: a muted chain starts silent, and unmuting later
            // jumps straight to TrackVolume.
            if (this.Muteflag)
            {
              Bass.BASS_ChannelSetAttribute(this.splitStreams[channel1], BASSAttribute.BASS_ATTRIB_VOL, 0.0f);
            }
            else if (this.FadeInFlag)
            {
              long bytes = Bass.BASS_ChannelGetLength(this._sourceStream);
              double num3 = Bass.BASS_ChannelBytes2Seconds(this._sourceStream, bytes);
              // The fade-in runs only when it is shorter than the whole track. FadeInTime is in
              // milliseconds and num3 is in seconds, so a 300 s track allows fade-in times below
              // 300000 ms. Otherwise every channel starts at TrackVolume, and flag sends the skip
              // Nack once.
              if ((double) this.FadeInTime < num3 * 1000.0)
              {
                Bass.BASS_ChannelSetAttribute(this.splitStreams[channel1], BASSAttribute.BASS_ATTRIB_VOL, 0.0f);
                // Each channel starts at 0 and slides to TrackVolume over FadeInTime milliseconds;
                // the result of the slide call is not used.
                int num5 = Bass.BASS_ChannelSlideAttribute(this.splitStreams[channel1], BASSAttribute.BASS_ATTRIB_VOL, this.TrackVolume, this.FadeInTime) ? 1 : 0;
              }
              else
              {
                Bass.BASS_ChannelSetAttribute(this.splitStreams[channel1], BASSAttribute.BASS_ATTRIB_VOL, this.TrackVolume);
                if (!flag)
                {
                  flag = true;
                  string Message = "Skipped FadeInFlag | FadeInTime Max: " + TC_Functions.Time2Timecode((int) this.fps, num3 * 1000.0);
                  string QSlash = Slash.QSlash(Message);
                  this.OnEvent("Nack/" + QSlash);
                }
              }
            }
            else
            {
              Bass.BASS_ChannelSetAttribute(this.splitStreams[channel1], BASSAttribute.BASS_ATTRIB_VOL, this.TrackVolume);
            }
          }
          // Reached only when every file channel was attached to its output.
          this.State = "Play";
          this.playing = true;
          this.GDUState = new List<string>()
          {
            this.Name,
            "ResState"
          };
          this.GDUState.Add(this.State);
          this.OnGUIEvent(this.GDUState);
          this.InternalReset();
          this.InternalStart();
        }
      }
    }

    protected override void GUIUpdate(object state)
    {
      // Periodic GUI refresh. Only while a chain is playing, it sends the source position in
      // milliseconds in slot 2 of GDUActTime; for example, 90 s is sent as "90000".
      if (!this.playing || this._sourceStream == 0 || Bass.BASS_ChannelIsActive(this._sourceStream) == BASSActive.BASS_ACTIVE_STOPPED)
        return;
      long d = Bass.BASS_ChannelGetPosition(this._sourceStream);
      this.GDUActTime[2] = XmlConvert.ToString(Bass.BASS_ChannelBytes2Seconds(this._sourceStream, d) * 1000.0);
      this.OnGUIDataEvent(this.GDUActTime);
    }

    private bool AddFileFast(List<string> param, bool bFromMaster)
    {
      // Handler for the LoadFile command: it selects param[2] as the track without starting it.
      // The path is unescaped with QDeSlash, with the raw text used if that throws, and the file
      // and its length are reported to the GUI.
      if (param.Count <= 0)
        return false;
      string info = "";
      try
      {
        info = Slash.QDeSlash(param[2]);
      }
      catch
      {
        info = param[2];
      }
      if (!string.IsNullOrEmpty(info))
      {
        try
        {
          FileInfo fileInfo = new FileInfo(info);
          // A missing file gets a Nack, and for non-master calls the GUI gets a playlist entry
          // with length -1. The result is still true and Track is left unchanged.
          if (!fileInfo.Exists)
          {
            string QSlash = Slash.QSlash("File: " + info + " not found");
            this.OnEvent("Nack/" + QSlash);
            if (!bFromMaster)
            {
              this.GDUTrack = new List<string>() { this.Name, "ResAddToPlaylist" };
              this.GDUTrack.Add(info);
              this.GDUTrack.Add(XmlConvert.ToString(-1));
              this.GDUTrack.Add(fileInfo.Name);
              this.OnGUIEvent(this.GDUTrack);
            }
            return true;
          }
          // Path keeps only the file name, while Track keeps the path as given. Stop then frees
          // the previous track's chain, so the next Play opens the new file.
          this.Path = fileInfo.Name;
          this.Track = info;
          lock (this.Lock_splitStreams)
            this.Stop();
          int stream = Bass.BASS_StreamCreateFile(info, 0L, 0L, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_STREAM_PRESCAN);
          // This multiplies the byte length by 1000 before converting, so the duration is stored
          // in milliseconds, as GetLength stores it too.
          this.prefilel = Bass.BASS_ChannelBytes2Seconds(stream, Bass.BASS_ChannelGetLength(stream) * 1000L);
          this.GDUTrack = new List<string>() { this.Name, "ResAddToPlaylist" };
          this.GDUTrack.Add(fileInfo.FullName);
          this.GDUTrack.Add(XmlConvert.ToString(this.prefilel));
          this.GDUTrack.Add(fileInfo.Name);
          this.OnGUIEvent(this.GDUTrack);
          Bass.BASS_StreamFree(stream);
          return true;
        }
        catch (Exception ex)
        {
          // Any exception while opening or measuring the file becomes a Nack and a false result.
          string QSlash = Slash.QSlash("Error: " + (object) ex.Data);
          this.OnEvent("Nack/" + QSlash);
          return false;
        }
      }
      else
        return false;
    }

    private bool RemoveFromPlaylist(List<string> param, bool bFromMaster)
    {
      // Clears the track so that Play refuses to start; a chain that is already playing keeps
      // running until it is stopped.
      if (param.Count <= 1)
      {
        string QSlash = Slash.QSlash("Illegal command");
        this.OnEvent("Nack/" + QSlash);
        return false;
      }
      this.Track = string.Empty;
      this.GDUTrack = new List<string>() { this.Name, "ResClearPlaylist" };
      this.OnGUIEvent(this.GDUTrack);
      return true;
    }

    private bool LoopFlag(List<string> param, bool bFromMaster)
    {
      // Forwards to SetLoopFlag unchanged.
      return this.SetLoopFlag(param, bFromMaster);
    }

    private bool Play(List<string> param, bool bFromMaster)
    {
      // Clearing pauseflag here means a Pause after Play pauses instead of resuming.
      this.pauseflag = false;
      if (string.IsNullOrEmpty(this.track))
        return false;
      // Only lists of up to two entries start playback; streamIt first tears down any running
      // chain and then starts from the beginning. With an argument, the call only reports the
      // current state.
      if (param.Count <= 2)
      {
        if (new FileInfo(this.track).Exists)
        {
          this.streamIt();
        }
        else
        {
          string QSlash = Slash.QSlash("Datei " + this.track + " ist nicht vorhanden");
          this.OnEvent("Nack/" + QSlash);
          return false;
        }
      }
      this.GDUState = new List<string>()
      {
        this.Name,
        "ResState"
      };
      this.GDUState.Add(this.State);
      this.OnGUIEvent(this.GDUState);
      return true;
    }

    private bool Stop(List<string> param, bool bFromMaster)
    {
      // Command form of Stop: it tears down the chain under the lock and always reports "Stop",
      // even when nothing was playing.
      lock (this.Lock_splitStreams)
        this.Stop();
      this.State = "Stop";
      this.GDUState = new List<string>()
      {
        this.Name,
        "ResState"
      };
      this.GDUState.Add(this.State);
      this.OnGUIEvent(this.GDUState);
      return true;
    }

    protected override bool Stop()
    {
      // Frees the whole chain. Every caller in this class holds Lock_splitStreams, because this
      // walks and clears splitStreams. It also runs when a source handle is still set after a
      // failed build.
      if (this.playing || this._sourceStream != 0)
      {
        foreach (int num in this.splitStreams)
        {
          // A running fade is ended by sliding to TrackVolume in zero time, and the loop then
          // waits until BASS no longer reports the slide, so no slide is left on a stream about to
          // be freed.
          if (Bass.BASS_ChannelIsSliding(num, BASSAttribute.BASS_ATTRIB_VOL))
          {
            int num1 = 0;
            int num2 = Bass.BASS_ChannelSlideAttribute(num, BASSAttribute.BASS_ATTRIB_VOL, this.TrackVolume, 0) ? 1 : 0;
            do
              ++num1;
            while (Bass.BASS_ChannelIsSliding(num, BASSAttribute.BASS_ATTRIB_VOL));
          }
          // Each split stream is reset, detached from its mixer and freed before the source it
          // reads from.
          int num3 = BassMix.BASS_Split_StreamReset(num) ? 1 : 0;
          int num4 = BassMix.BASS_Mixer_ChannelRemove(num) ? 1 : 0;
          Bass.BASS_StreamFree(num);
        }
        this.splitStreams.Clear();
        int num6 = BassMix.BASS_Split_StreamReset(this._sourceStream) ? 1 : 0;
        Bass.BASS_StreamFree(this._sourceStream);
        // Zero marks that no chain exists, which streamIt, GUIUpdate and the next Stop test.
        this._sourceStream = 0;
        this.InternalStop();
        this.playing = false;
      }
      return true;
    }

    private bool Pause(List<string> param, bool bFromMaster)
    {
      // Pause toggles: a second Pause resumes. Otherwise it stops the base timing, pauses every
      // output mixer and leaves the chain in place.
      if (this.pauseflag)
      {
        this.Resume(param, bFromMaster);
        return true;
      }
      this.InternalStop();
      this.State = "Pause";
      this.pauseflag = true;
      foreach (int outputSolo in this._outputSolo)
      {
        int num = BassMix.BASS_Mixer_ChannelPause(outputSolo) ? 1 : 0;
      }
      this.GDUState = new List<string>()
      {
        this.Name,
        "ResState"
      };
      this.GDUState.Add(this.State);
      this.OnGUIEvent(this.GDUState);
      return true;
    }

    private bool Resume(List<string> param, bool bFromMaster)
    {
      // Restarts every output mixer and the base timing and sets State to "Play"; pauseflag is not
      // tested first.
      foreach (int outputSolo in this._outputSolo)
      {
        int num = BassMix.BASS_Mixer_ChannelPlay(outputSolo) ? 1 : 0;
      }
      this.InternalReset();
      this.InternalStart();
      this.State = "Play";
      this.pauseflag = false;
      this.GDUState = new List<string>()
      {
        this.Name,
        "ResState"
      };
      this.GDUState.Add(this.State);
      this.OnGUIEvent(this.GDUState);
      return true;
    }

    private bool SetVolume(List<string> param, bool bFromMaster)
    {
      // Accepts a linear value from 0 to 1 inclusive in param[2], for example "0.25". Out-of-range
      // values return false, with a Nack only for master calls, so Load fails without a Nack on a
      // bad saved volume.
      if (param.Count <= 1)
        return false;
      this.GDUVolume = new List<string>()
      {
        this.Name,
        "ResVolume"
      };
      float single = XmlConvert.ToSingle(param[2]);
      if ((double) single < 0.0 || (double) single > 1.0)
      {
        if (bFromMaster)
        {
          string QSlash = Slash.QSlash("Unzulässiger Lautstärkewert, Wertebereich 0 - 1.0F");
          this.OnEvent("Nack/" + QSlash);
        }
        return false;
      }
      // Stored even while muted. Muted channels stay at 0, and the early return also skips the GUI
      // update; SetMute applies this value on unmute.
      this.TrackVolume = single;
      this.GDUVolume.Add(XmlConvert.ToString(single));
      if (this.Muteflag)
        return true;
      lock (this.Lock_splitStreams)
      {
        foreach (int splitStream in this.splitStreams)
        {
          Bass.BASS_ChannelSetAttribute(splitStream, BASSAttribute.BASS_ATTRIB_VOL, single);
        }
      }
      // The GUI hears about the change only for master calls.
      if (bFromMaster)
        this.OnGUIEvent(this.GDUVolume);
      return true;
    }

    private bool SetVolumedB(List<string> param, bool bFromMaster)
    {
      if (param.Count <= 1)
        return false;
      // Maps decibels to linear: below -60 gives 0, above 0 gives 1, and values in between go
      // through Utils.DBToLevel with reference 1.0. For example, "-80" sets 0 and "3" sets 1.
      float f = 1f;
      double num = XmlConvert.ToDouble(param[2]);
      if (num < -60.0)
        f = 0.0f;
      else if (num > 0.0)
        f = 1f;
      else
        f = (float) Utils.DBToLevel(num, 1.0);
      this.GDUVolume = new List<string>()
      {
        this.Name,
        "ResVolume"
      };
      this.GDUVolume.Add(XmlConvert.ToString(f));
      if ((double) f < 0.0 || (double) f > 1.0)
      {
        string QSlash = Slash.QSlash("Unzulässiger Lautstärkewert, Wertebereich 0 - 1.0F");
        this.OnEvent("Nack/" + QSlash);
        return false;
      }
      this.TrackVolume = f;
      // While muted, the level is stored and false is returned without touching the streams or the
      // GUI.
      if (this.Muteflag)
        return false;
      lock (this.Lock_splitStreams)
      {
        foreach (int splitStream in this.splitStreams)
        {
          Bass.BASS_ChannelSetAttribute(splitStream, BASSAttribute.BASS_ATTRIB_VOL, f);
        }
      }
      this.OnGUIEvent(this.GDUVolume);
      return true;
    }

    private bool SetMute(List<string> param, bool bFromMaster)
    {
      this.GDUMuteState = new List<string>()
      {
        this.Name,
        "ResMuteState"
      };
      // A list of exactly two entries toggles mute; a third entry sets mute to that boolean.
      // Muting sets every split stream to 0, unmuting restores TrackVolume, and the new state goes
      // to the GUI in both cases.
      if (param.Count <= 1)
        return false;
      if (param.Count <= 2)
      {
        if (!this.Muteflag)
        {
          lock (this.Lock_splitStreams)
          {
            foreach (int splitStream in this.splitStreams)
            {
              Bass.BASS_ChannelSetAttribute(splitStream, BASSAttribute.BASS_ATTRIB_VOL, 0.0f);
            }
          }
          this.Muteflag = true;
          this.GDUMuteState.Add(XmlConvert.ToString(this.Muteflag));
          this.OnGUIEvent(this.GDUMuteState);
          return true;
        }
        lock (this.Lock_splitStreams)
        {
          foreach (int splitStream in this.splitStreams)
          {
            Bass.BASS_ChannelSetAttribute(splitStream, BASSAttribute.BASS_ATTRIB_VOL, this.TrackVolume);
          }
        }
        this.Muteflag = false;
        this.GDUMuteState.Add(XmlConvert.ToString(this.Muteflag));
        this.OnGUIEvent(this.GDUMuteState);
        return true;
      }
      if (2 < param.Count)
      {
        if (XmlConvert.ToBoolean(param[2]))
        {
          lock (this.Lock_splitStreams)
          {
            foreach (int splitStream in this.splitStreams)
            {
              Bass.BASS_ChannelSetAttribute(splitStream, BASSAttribute.BASS_ATTRIB_VOL, 0.0f);
            }
          }
          this.Muteflag = true;
          this.GDUMuteState.Add(XmlConvert.ToString(this.Muteflag));
          this.OnGUIEvent(this.GDUMuteState);
          return true;
        }
        lock (this.Lock_splitStreams)
        {
          foreach (int splitStream in this.splitStreams)
          {
            Bass.BASS_ChannelSetAttribute(splitStream, BASSAttribute.BASS_ATTRIB_VOL, this.TrackVolume);
          }
        }
        this.Muteflag = false;
        this.GDUMuteState.Add(XmlConvert.ToString(this.Muteflag));
        this.OnGUIEvent(this.GDUMuteState);
        return true;
      }
      return false;
    }

    private bool SetPos(List<string> param, bool bFromMaster)
    {
      if (param.Count <= 0)
      {
        string QSlash = Slash.QSlash("Illegal command");
        this.OnEvent("Nack/" + QSlash);
        return false;
      }
      // param[2] is read first as a number of milliseconds, so "1500" seeks to 1.5 s. Text that
      // does not parse as a number is read as a timecode in seconds instead.
      string str = param[2];
      double d;
      try
      {
        d = XmlConvert.ToDouble(str);
        d /= 1000.0;
      }
      catch
      {
        d = TC_Functions.Timecode2Time((int) this.fps, param[2]);
      }
      long bytes1 = Bass.BASS_ChannelGetLength(this._sourceStream);
      double time = Bass.BASS_ChannelBytes2Seconds(this._sourceStream, bytes1);
      long bytes2 = Bass.BASS_ChannelSeconds2Bytes(this._sourceStream, d);
      // Positions below zero, or at or past the end, are refused with a Nack giving the track
      // length as a timecode.
      if (bytes2 < 0L || bytes2 >= bytes1)
      {
        string Message = "Illegal Time Value specified | SetPos Max: " + TC_Functions.Time2Timecode((int) this.fps, time * 1000.0);
        string QSlash = Slash.QSlash(Message);
        this.OnEvent("Nack/" + QSlash);
        return false;
      }
      Bass.BASS_ChannelSetPosition(this._sourceStream, bytes2);
      // InternalReset follows the jump, as it does in Play and Resume.
      this.InternalReset();
      return true;
    }

    private bool SkipForward(List<string> param, bool bFromMaster)
    {
      if (param.Count <= 0)
        return false;
      // Adds a timecode to the current position, so skipping 5 s at 10 s seeks to 15 s. A jump
      // that would land at or past the end returns false without a Nack.
      double Seconds = TC_Functions.Timecode2Time((int) this.fps, param[2]);
      if (Seconds == -1.0)
      {
        string QSlash = Slash.QSlash("Illegal Time Value specified | Player, SetPosition");
        this.OnEvent("Nack/" + QSlash);
        return false;
      }
      double time = Bass.BASS_ChannelBytes2Seconds(this._sourceStream, Bass.BASS_ChannelGetPosition(this._sourceStream)) + Seconds;
      long bytes1 = Bass.BASS_ChannelGetLength(this._sourceStream);
      long bytes2 = Bass.BASS_ChannelSeconds2Bytes(this._sourceStream, time);
      if (bytes2 < 0L || bytes2 >= bytes1)
        return false;
      Bass.BASS_ChannelSetPosition(this._sourceStream, bytes2);
      return true;
    }

    private bool SkipBackward(List<string> param, bool bFromMaster)
    {
      if (param.Count <= 0)
        return false;
      double Seconds = TC_Functions.Timecode2Time((int) this.fps, param[2]);
      if (Seconds == -1.0)
      {
        string QSlash = Slash.QSlash("Illegal Time Value specified | Player, SetPosition");
        this.OnEvent("Nack/" + QSlash);
        return false;
      }
      // Going back past the start returns false without moving, so skipping 5 s at 3 s leaves the
      // position at 3 s.
      double time = Bass.BASS_ChannelBytes2Seconds(this._sourceStream, Bass.BASS_ChannelGetPosition(this._sourceStream)) - Seconds;
      if (time < 0.0)
        return false;
      long bytes1 = Bass.BASS_ChannelGetLength(this._sourceStream);
      long bytes2 = Bass.BASS_ChannelSeconds2Bytes(this._sourceStream, time);
      if (bytes2 < 0L || bytes2 >= bytes1)
        return false;
      Bass.BASS_ChannelSetPosition(this._sourceStream, bytes2);
      return true;
    }

    private bool LoadFile(List<string> param, bool bFromMaster)
    {
      // Sets Track from param[2] after unescaping it. Master calls require the file to exist and
      // send a Nack otherwise. No stream is opened here and nothing is reported to the GUI.
      if (param.Count <= 0)
        return false;
      string info;
      try
      {
        info = Slash.QDeSlash(param[2]);
      }
      catch
      {
        info = param[2];
      }
      if (info != null)
      {
        try
        {
          if (bFromMaster)
          {
            if (new FileInfo(info).Exists)
            {
              this.Track = info;
            }
            else
            {
              string QSlash = Slash.QSlash("File read error: " + info);
              this.OnEvent("Nack/" + QSlash);
              return false;
            }
          }
          else
            this.Track = info;
        }
        catch
        {
          string QSlash = Slash.QSlash("File read error: " + info);
          this.OnEvent("Nack/" + QSlash);
          return false;
        }
      }
      return false;
    }

    private bool SetFadeInTime(List<string> param, bool bFromMaster)
    {
      if (param.Count <= 0)
        return false;
      int num;
      // Master calls pass a timecode, converted to whole seconds and then multiplied by 1000, so 2
      // s becomes 2000 ms. Other callers, such as Load, pass the millisecond integer directly.
      if (bFromMaster)
      {
        num = TC_Functions.Timecode2Time((int) this.fps, param[2]);
        // The multiplication is skipped for -1, so the check below still sees the error value.
        if (num != -1) num *= 1000;
      }
      else
        num = XmlConvert.ToInt32(param[2]);
      if (num == -1)
      {
        string QSlash = Slash.QSlash("Illegal Time Value specified | | Player, SetFadeInTime");
        this.OnEvent("Nack/" + QSlash);
        return false;
      }
      this.FadeInTime = num;
      return true;
    }

    private bool SetFadeInFlag(List<string> param, bool bFromMaster)
    {
      if (param.Count <= 0)
        return false;
      // Two entries or fewer toggle the flag; otherwise param[2] is lowercased so that "TRUE"
      // parses as true.
      if (param.Count <= 2)
        this.FadeInFlag = !this.FadeInFlag;
      else
        this.FadeInFlag = XmlConvert.ToBoolean(param[2].ToLower());
      return true;
    }

    private bool FadeOut(List<string> param, bool bFromMaster)
    {
      // Fading out is allowed only while State is "Play"; the timecode is converted to seconds,
      // then to milliseconds.
      if (this.State != "Play")
      {
        string QSlash = Slash.QSlash("Track dosen't play");
        this.OnEvent("Nack/" + QSlash);
        return false;
      }
      int time = TC_Functions.Timecode2Time((int) this.fps, param[2]);
      int ms = time * 1000;
      lock (this.Lock_splitStreams)
      {
        bool flag = false;
        foreach (int splitStream in this.splitStreams)
        {
          // A target of -2 is below zero, which BASS treats as a fade to silence after which the
          // channel stops.
          Bass.BASS_ChannelSlideAttribute(splitStream, BASSAttribute.BASS_ATTRIB_VOL, -2f, ms);
          // A single sync on the first split stream is enough because every stream slides for the
          // same time; FadeOutSync removes it from splitStreams[0].
          if (!flag)
          {
            flag = true;
            this._endFadeOutSync = Bass.BASS_ChannelSetSync(splitStream, BASSSync.BASS_SYNC_SLIDE, 0L, this._endFadeOutProc, IntPtr.Zero);
          }
        }
      }
      return true;
    }

    private bool FadeTo(List<string> param, bool bFromMaster)
    {
      int seconds = TC_Functions.Timecode2Time((int) this.fps, param[2]);
      // The level is given as a percentage: "50" becomes 0.5.
      float level = XmlConvert.ToSingle(param[3]) / 100f;
      long bytes = Bass.BASS_ChannelGetLength(this._sourceStream);
      double time = Bass.BASS_ChannelBytes2Seconds(this._sourceStream, bytes);
      // The fade length is checked only against the whole track length, not against the time left
      // to play.
      if (time < (double) seconds)
      {
        string QSlash = Slash.QSlash("Illegal Time Value specified | FadeTo Max: " + TC_Functions.Time2Timecode((int) this.fps, time * 1000.0));
        this.OnEvent("Nack/" + QSlash);
        return false;
      }
      this.OnGUIEvent(new List<string>()
      {
        this.Name,
        "ResVolume",
        XmlConvert.ToString(level)
      });
      lock (this.Lock_splitStreams)
      {
        foreach (int splitStream in this.splitStreams)
        {
          int num1 = Bass.BASS_ChannelSlideAttribute(splitStream, BASSAttribute.BASS_ATTRIB_VOL, level, seconds * 1000) ? 1 : 0;
        }
      }
      // TrackVolume takes the target at once, so later unmuting and Stop use the target level.
      this.TrackVolume = level;
      return true;
    }

    private bool FadeToFloat(List<string> param, bool bFromMaster)
    {
      int seconds = TC_Functions.Timecode2Time((int) this.fps, param[2]);
      // Same as FadeTo, except that param[3] is already a linear level such as "0.5".
      float level = XmlConvert.ToSingle(param[3]);
      long bytes = Bass.BASS_ChannelGetLength(this._sourceStream);
      double time = Bass.BASS_ChannelBytes2Seconds(this._sourceStream, bytes);
      if (time < (double) seconds)
      {
        string QSlash = Slash.QSlash("Illegal Time Value specified | FadeToF Max: " + TC_Functions.Time2Timecode((int) this.fps, time * 1000.0));
        this.OnEvent("Nack/" + QSlash);
        return false;
      }
      this.OnGUIEvent(new List<string>()
      {
        this.Name,
        "ResVolume",
        XmlConvert.ToString(level)
      });
      lock (this.Lock_splitStreams)
      {
        foreach (int splitStream in this.splitStreams)
        {
          int num1 = Bass.BASS_ChannelSlideAttribute(splitStream, BASSAttribute.BASS_ATTRIB_VOL, level, seconds * 1000) ? 1 : 0;
        }
      }
      this.TrackVolume = level;
      return true;
    }

    private bool SetLoopFlag(List<string> param, bool bFromMaster)
    {
      this.GDULoopState = new List<string>()
      {
        this.Name,
        "ResLoopState"
      };
      // Two entries toggle the loop flag; a third entry sets it to that boolean. The new value
      // goes to the GUI in both cases.
      if (param.Count <= 1)
        return false;
      if (param.Count <= 2)
      {
        this.Loopflag = !this.Loopflag;
        this.GDULoopState.Add(XmlConvert.ToString(this.Loopflag));
        this.OnGUIEvent(this.GDULoopState);
        return true;
      }
      if (2 >= param.Count)
        return false;
      bool flag = XmlConvert.ToBoolean(param[2]);
      this.Loopflag = flag;
      this.GDULoopState.Add(XmlConvert.ToString(flag));
      this.OnGUIEvent(this.GDULoopState);
      return true;
    }

    private bool SetConfig(List<string> param, bool bFromMaster)
    {
      // Passes param[2] to the GUI unchanged under the tag "SetConfig"; lists of two entries or
      // fewer are refused.
      if (param.Count <= 2)
        return false;
      this.OnGUIEvent(new List<string>()
      {
        this.Name,
        "SetConfig",
        param[2]
      });
      return true;
    }

    private bool GetConfig(List<string> param, bool bFromMaster)
    {
      // Sends the GUI a full snapshot: track and length (only when a track is set), then state,
      // volume, mute and loop. Unlike the list from AddFileFast, this track entry has no separate
      // file name.
      this.GDUTrack = new List<string>() { this.Name, "ResAddToPlaylist" };
      this.GDUTrack.Add(this.Track);
      this.GDUTrack.Add(XmlConvert.ToString(this.prefilel));
      if (!string.IsNullOrEmpty(this.Track))
        this.OnGUIEvent(this.GDUTrack);
      this.GDUState = new List<string>()
      {
        this.Name,
        "ResState"
      };
      this.GDUState.Add(this.State);
      this.OnGUIEvent(this.GDUState);
      this.GDUVolume = new List<string>()
      {
        this.Name,
        "ResVolume"
      };
      this.GDUVolume.Add(XmlConvert.ToString(this.TrackVolume));
      this.OnGUIEvent(this.GDUVolume);
      this.GDUMuteState = new List<string>()
      {
        this.Name,
        "ResMuteState"
      };
      this.GDUMuteState.Add(XmlConvert.ToString(this.Muteflag));
      this.OnGUIEvent(this.GDUMuteState);
      this.GDULoopState = new List<string>()
      {
        this.Name,
        "ResLoopState"
      };
      this.GDULoopState.Add(XmlConvert.ToString(this.Loopflag));
      this.OnGUIEvent(this.GDULoopState);
      return true;
    }

    protected override double GetAbsPos()
    {
      // Position in milliseconds for the base class; when the position query fails, 0 is returned.
      long bytes = Bass.BASS_ChannelGetPosition(this._sourceStream);
      if (bytes < 0L)
        return 0.0;
      return Bass.BASS_ChannelBytes2Seconds(this._sourceStream, bytes) * 1000.0;
    }

    private void EndSync(int handle, int channel, int data, IntPtr user)
    {
      // Called by BASS when decoding reaches the end. It removes its own sync so it fires once per
      // built chain.
      int num = Bass.BASS_ChannelRemoveSync(this._sourceStream, this._endTrackSync) ? 1 : 0;
      this._endTrackSync = 0;
      MultiChPlayer.ExecEndSyncCallback endSyncCallback = new MultiChPlayer.ExecEndSyncCallback(this.ExecEndSync);
      // ExecEndSync runs through BeginInvoke, so the state change and any restart in streamIt
      // happen on another thread, outside the BASS callback.
      endSyncCallback.BeginInvoke(new AsyncCallback(this.EndAsyncEndSync), (object) endSyncCallback);
    }

    private void ExecEndSync()
    {
      // Reports TrackEnd and State "Stop". With Loopflag set, streamIt tears down the finished
      // chain and starts the track again from the beginning.
      this.OnEvent("TrackEnd");
      this.State = "Stop";
      this.GDUState = new List<string>() { this.Name, "ResState" };
      this.GDUState.Add(this.State);
      this.OnGUIEvent(this.GDUState);
      if (!this.Loopflag)
        return;
      this.streamIt();
    }

    /// <summary>
    /// EndInvoke completes each BeginInvoke and rethrows any exception raised in the deferred call.
    /// </summary>
    private void EndAsyncEndSync(IAsyncResult ar)
    {
      ((MultiChPlayer.ExecEndSyncCallback) ar.AsyncState).EndInvoke(ar);
    }

    private void FadeOutSync(int handle, int channel, int data, IntPtr user)
    {
      // Called when the fade-out slide on the first split stream ends. It removes that sync and,
      // like EndSync, defers the reporting to another thread.
      int num = Bass.BASS_ChannelRemoveSync(this.splitStreams[0], this._endFadeOutSync) ? 1 : 0;
      this._endFadeOutSync = 0;
      MultiChPlayer.ExecFadeOutSyncCallback outSyncCallback = new MultiChPlayer.ExecFadeOutSyncCallback(this.ExecFadeOutSync);
      outSyncCallback.BeginInvoke(new AsyncCallback(this.EndAsyncFadeOutSync), (object) outSyncCallback);
    }

    private void ExecFadeOutSync()
    {
      // Reports TrackEnd and "Stop" without freeing the chain; unlike ExecEndSync, it never
      // restarts the track.
      this.OnEvent("TrackEnd");
      this.State = "Stop";
      this.GDUState = new List<string>() { this.Name, "ResState" };
      this.GDUState.Add(this.State);
      this.OnGUIEvent(this.GDUState);
    }

    private void EndAsyncFadeOutSync(IAsyncResult ar)
    {
      ((MultiChPlayer.ExecFadeOutSyncCallback) ar.AsyncState).EndInvoke(ar);
    }

    /// <summary>
    /// Parameterless delegates used only for BeginInvoke and EndInvoke in the two sync callbacks.
    /// </summary>
    private delegate void ExecEndSyncCallback();

    private delegate void ExecFadeOutSyncCallback();
  }
}
