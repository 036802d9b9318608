/*
 * Wraps the BASS audio library as a player for network streams. A playlist of URL entries is
 * opened one entry at a time as decoding streams and fed into a mixer, whose output is split into
 * one pin per channel for the rest of the graph. Text commands registered in AddCommands arrive as
 * parameter lists, with index 0 the unit name, 1 the command and 2 onward the arguments, and they
 * drive playlist editing, transport, volume and fades. Results go back as slash-separated events
 * through OnEvent and as lists through OnGUIEvent. streamIt opens streams on a worker thread
 * guarded by _streamLock and a request counter, while BASS sync callbacks for track end, metadata
 * and fade end feed back into Nexttrack, Stop and the playlist entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using System.Xml;
using System.Globalization;
using Un4seen.Bass;
using Un4seen.Bass.Misc;
using Un4seen.Bass.AddOn.Mix;
using Un4seen.Bass.AddOn.Tags;
using Un4seen.Bass.AddOn.Fx;
using Un4seen.BassAsio;
using Un4seen.BassWasapi;

using iSObjects.Net;


namespace dorvoVel.Core
{
    /// <summary>
    /// Owns one mixer stream for its whole lifetime and at most one source stream at a time, held
    /// in _sourceStream and replaced by streamIt; the Continue, Loop and Random flags are folded by
    /// condition() into one number that Play, Nexttrack, Lasttrack and ExecEndSync switch on.
    /// </summary>
    class StreamingClient : BasePlayerUnit
    {
        #region property

        /// <summary>
        /// Units digit of condition(); when set, Play and Nexttrack take entries from the shuffled
        /// queue arl instead of stepping through the list.
        /// </summary>
        bool Randomflag { get; set; }
        /// <summary>
        /// Loop and Continue start out true here, but ClearParameter sets both to false.
        /// </summary>
        bool loopflag = true;
        bool Loopflag { get { return loopflag; } set { loopflag = value; } }
        bool continueflag = true;
        bool Continueflag { get { return continueflag; } set { continueflag = value; } }
        /// <summary>
        /// Set by Pause and cleared by Resume, Play and PlayURL; the Resume command only acts while
        /// it is set.
        /// </summary>
        bool Pauseflag { get; set; }

        /// <summary>
        /// Linear gain from 0 to 1 kept by the volume commands; it is applied to every newly opened
        /// stream and written back on unmute, while mute itself holds the channel at 0 without
        /// changing this value.
        /// </summary>
        float trackVolume = 1f;
        float TrackVolume { get { return trackVolume; } set { trackVolume = value; } }
        /// <summary>
        /// Pan value handed to BASS_ATTRIB_PAN, where BASS uses -1 for full left, 0 for centre and
        /// 1 for full right.
        /// </summary>
        float TrackBalance { get; set; }

        /// <summary>
        /// Fade-in length in milliseconds, the unit BASS_ChannelSlideAttribute takes; SetFadeInTime
        /// converts client timecodes into it.
        /// </summary>
        int FadeInTime { get; set; }
        bool FadeInFlag { get; set; }
        bool TrackUpdate { get; set; }
        bool Muteflag { get; set; }
        bool Normalizeflag { get; set; }

        /// <summary>
        /// Starting value only; the constructor replaces it with the sample rate passed in, and the
        /// mixer is created with that rate.
        /// </summary>
        int _samplerate = 48000;
        /// <summary>
        /// Decoding mixer that each source stream is added to; in mono it is the single output pin,
        /// in stereo it feeds the two split streams below.
        /// </summary>
        int _output;
        /// <summary>
        /// Split streams carrying mixer channel 0 and mixer channel 1 as separate pins; they stay 0
        /// in mono.
        /// </summary>
        int _outputL;
        int _outputR;
        /// <summary>
        /// Current decoding source opened from a URL, or 0 when nothing is loaded; the volume, pan,
        /// position, pause and effect calls below all act on this handle.
        /// </summary>
        int _sourceStream;
        /// <summary>
        /// Handles returned by BASS_PluginLoad for the format add-ons; a 0 means that add-on could
        /// not be loaded and its formats cannot be opened.
        /// </summary>
        int plugwma;
        int plugflac;
        int plugaac;
        int plugac3;
        int plugalac;
        int plugape;
        /// <summary>
        /// Text state sent to clients and the GUI: "Stop", "Play" or "Pause".
        /// </summary>
        string _state = "Stop";
        string State { get { return _state; } set { _state = value; } }

        /// <summary>
        /// The sync delegates are kept in fields so the garbage collector cannot reclaim them while
        /// BASS still holds the native callback; the int fields keep the sync handles needed to
        /// remove each sync again.
        /// </summary>
        SYNCPROC _endTrackProc;
        int _endTrackSync;
        SYNCPROC _endFadeOutProc;
        int _endFadeOutSync;

        /// <summary>
        /// Parameters for the BASS_FX damp effect that SetNormalize attaches to the source stream.
        /// </summary>
        BASS_BFX_DAMP _damp = new BASS_BFX_DAMP();
        BASS_DX8_COMPRESSOR _comp = new BASS_DX8_COMPRESSOR();
        BASS_BFX_VOLUME _vol = new BASS_BFX_VOLUME();

        /// <summary>
        /// Tag reader built for the current URL in streamIt and reused by MetaSync, which updates
        /// it from the stream's metadata.
        /// </summary>
        TAG_INFO tagInfo;
        /// <summary>
        /// Kept in a field for the same reason as the sync delegates above; streamIt creates a new
        /// one for every stream it opens.
        /// </summary>
        SYNCPROC mySync;

        /// <summary>
        /// Handle of the damp effect on the current source, needed to remove it again; 0 when no
        /// effect is attached.
        /// </summary>
        int _dampFX;

        // Trackliste
        int Trackindex = 0;
        string Audiopfad = "";
        /// <summary>
        /// The playlist; Trackindex, Trk and the indices in arl are positions in it, and an entry
        /// also receives its length and tag data once its stream has been opened.
        /// </summary>
        List<WebStreamEntry> Trklist = new List<WebStreamEntry>();
        /// <summary>
        /// Shuffle queue of playlist indices built by RandomPlayList; Play and Nexttrack take its
        /// head and remove it, so it holds only entries still to come.
        /// </summary>
        List<int> arl = new List<int>();
        /// <summary>
        /// Index chosen by Play, Nexttrack and Lasttrack; streamIt copies the index it is given
        /// into Trackindex, which the stream-related getters read.
        /// </summary>
        int Trk;
        /// <summary>
        /// Guards the playing flag, the request counter and the playlist changes that race with the
        /// stream-opening worker thread.
        /// </summary>
        object _streamLock = new object();
        /// <summary>
        /// Incremented by every streamIt call; a worker thread whose captured number no longer
        /// matches knows a newer request has replaced it.
        /// </summary>
        int _streamRequest;

        /// <summary>
        /// Scratch list for GUI events; most methods assign a fresh list before filling it instead
        /// of clearing the old one.
        /// </summary>
        List<string> gdEventInfo;

        #endregion

        #region inisialize

        /// <summary>
        /// Loads the format plugins, builds the mixer and the output pins, registers commands and
        /// events, and creates the sync delegates. A numChans of 1 gives one pin and any other
        /// value two. The fps value goes to the base unit and is later used for every timecode
        /// conversion.
        /// </summary>
        internal StreamingClient(string name, int samplerate, int numChans, int fps)
            : base(name, (uint)fps)
        {
            // load parameter
            _samplerate = samplerate;

            // load bass pluginteile:
            plugwma = Bass.BASS_PluginLoad("basswma.dll");
            plugflac = Bass.BASS_PluginLoad("bassflac.dll");
            plugaac = Bass.BASS_PluginLoad("bass_aac.dll");
            plugac3 = Bass.BASS_PluginLoad("bass_ac3.dll");
            plugalac = Bass.BASS_PluginLoad("bassalac.dll");
            plugape = Bass.BASS_PluginLoad("bass_ape.dll");

            // Preset for position events; GUIUpdate later builds its own list with the same tag.
            gdEventInfo = new List<string> { Name, "ResActTime" };
            gdEventInfo.Add("");

            // Anzahl der möglichen Eingänge des Playerobjektes ermitteln
            CountOfInputs = 0;

            // Anzahl der möglichen Ausgänge des Playerobjektes ermitteln 
            if (numChans == 1)
                CountOfOutputs = 1;  // falls Mono ==> nur ein Ausgang
            else
                CountOfOutputs = 2;  // falls Stereo ==> zwei Ausgänge

            // Typ des Player
            Type = "StreamingClient";

            // Mixer-Decoder starten
            _output = BassMix.BASS_Mixer_StreamCreate(_samplerate, CountOfOutputs, BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_MIXER_RESUME | BASSFlag.BASS_SAMPLE_FLOAT);

            // The mixer above is a decoding float stream with CountOfOutputs channels, so it
            // produces data only when pulled from downstream, and BASS_MIXER_RESUME lets it
            // continue at once when a new source is added after it has stalled.
            if (CountOfOutputs > 1)
            {
                // Splitt Input in L/R
                try
                {
                    // The channel map {0, -1} selects mixer channel 0 alone, the -1 ending the
                    // map; the next line does the same for channel 1, so each side becomes its own
                    // mono pin.
                    _outputL = BassMix.BASS_Split_StreamCreate(_output, BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_SAMPLE_FLOAT, new int[] { 0, -1 });
                    _outputR = BassMix.BASS_Split_StreamCreate(_output, BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_SAMPLE_FLOAT, new int[] { 1, -1 });
                }
                catch
                {
                    // Any exception from creating the splits is replaced by this generic one and
                    // the constructor fails.
                    throw new Exception("BassFehler im Player");
                }

                // Schnittstellen des Players bilden
                for (int i = 0; i < CountOfOutputs; i++)
                {
                    // Pin numbers are 1-based: pin 1 carries the left split and pin 2 the right
                    // split.
                    if (i == 0)
                        Streams.Add(new PinHandle(Name, (i + 1), PinTyp.Out, _outputL));

                    if (i == 1)
                        Streams.Add(new PinHandle(Name, (i + 1), PinTyp.Out, _outputR));
                }
            }

            else
            {
                // Mono case: the mixer itself is the only output pin.
                Streams.Add(new PinHandle(Name, 1, PinTyp.Out, _output));
            }

            // Registers the command handlers and the event descriptions this unit answers with.
            AddCommands();
            AddEvents();

            // ---
            FadeInFlag = false;
            TrackUpdate = false;

            // Sync-Prozeduren registrieren/bereitstellen
            _endTrackProc = new SYNCPROC(EndSync);
            // Both delegates are created once and reused: streamIt registers _endTrackProc as the
            // end sync of every new stream, and FadeOut registers _endFadeOutProc as the slide
            // sync.
            _endFadeOutProc = new SYNCPROC(FadeEndSync);
        }

        /// <summary>
        /// Each entry binds a command name and argument pattern to a handler. Some names appear
        /// twice with different patterns, such as Play and SetMute, and the handlers themselves
        /// tell the variants apart by param.Count.
        /// </summary>
        void AddCommands()
        {
            Commands.Add(new ASCommand(null, "Destroy", "", "Zerstört den Player", false, StreamingPlayer_Destroy));				// Word = 1

            // AddToPlaylist takes an address and an optional alias; Load reuses the same handler
            // to restore a saved playlist.
            Commands.Add(new ASCommand(null, "AddToPlaylist", "/[STRING]/[STRING]", ResManager.GetCmdHelp("StreamingClient_AddToPlaylist"), true, AddFile));
            Commands.Add(new ASCommand(null, "RemoveFromPlaylist", "/[INTEGER]", ResManager.GetCmdHelp("StreamingClient_RemoveFromPlaylist"), true, RemoveFromPlaylist));
            Commands.Add(new ASCommand(null, "ClearPlaylist", "", ResManager.GetCmdHelp("StreamingCLient_ClearPlaylist"), true, ClearPlaylist));

            Commands.Add(new ASCommand(null, "FadeOut", "/[TIMECODE]", ResManager.GetCmdHelp("StreamingClient_FadeOut"), true, FadeOut));
            Commands.Add(new ASCommand(null, "FadeTo", "/[TIMECODE]/[INTEGER]", ResManager.GetCmdHelp("StreamingClient_FadeTo"), true, FadeTo));
            Commands.Add(new ASCommand(null, "FadeToF", "/[TIMECODE]/[FLOAT]", ResManager.GetCmdHelp("StreamingClient_FadeToF"), true, FadeToFloat));

            // The Get commands answer through OnEvent with the event names declared in AddEvents,
            // not through a return value.
            Commands.Add(new ASCommand(null, "GetBalance", "", ResManager.GetCmdHelp("StreamingClient_GetBalance"), true, GetBalance));				// Word = 1
            Commands.Add(new ASCommand(null, "GetConfig", "", "", false, GetConfig));
            Commands.Add(new ASCommand(null, "GetCurrentURL", "", ResManager.GetCmdHelp("StreamingClient_GetCurrentURL"), true, GetCurrentURL));				// Word = 1
            Commands.Add(new ASCommand(null, "GetCurrentListIndex", "", ResManager.GetCmdHelp("StreamingClient_GetCurrentListIndex"), true, GetCurrentListIndex));		// Word =1
            Commands.Add(new ASCommand(null, "GetFadeInTime", "", ResManager.GetCmdHelp("StreamingClient_GetFadeInTime"), true, GetFadeInTime));				// Word = 1
            Commands.Add(new ASCommand(null, "GetFadeInFlag", "", ResManager.GetCmdHelp("StreamingClient_GetFadeInFlag"), true, GetFadeInFlag));				// Word = 1
            Commands.Add(new ASCommand(null, "GetMute", "", ResManager.GetCmdHelp("Gen_GetSingleMute"), true, GetMute));								// Word = 1
            Commands.Add(new ASCommand(null, "GetPlaylist", "", ResManager.GetCmdHelp("StreamingClient_GetAllTracks"), true, GetPlaylist));			// Word = 1
            Commands.Add(new ASCommand(null, "GetPos", "", ResManager.GetCmdHelp("StreamingClient_GetPos"), true, GetPos));								// Word = 1
            Commands.Add(new ASCommand(null, "GetState", "", ResManager.GetCmdHelp("Player_GetState"), true, GetState));								// Word = 1
            Commands.Add(new ASCommand(null, "GetVolume", "", ResManager.GetCmdHelp("Gen_GetSingleVolume"), true, GetVolume));							// Word = 1
            Commands.Add(new ASCommand(null, "GetVolumePercentage", "", ResManager.GetCmdHelp("Gen_GetSingleVolume"), true, GetVolumePercentage));			// Word = 1
            Commands.Add(new ASCommand(null, "GetVolumedB", "", ResManager.GetCmdHelp("Gen_GetSingleVolumedB"), true, GetVolumedB));						// Word = 1

            Commands.Add(new ASCommand(null, "LastUrl", "", ResManager.GetCmdHelp("StreamingClient_LastURL"), true, Lasttrack));													// Word = 1
            Commands.Add(new ASCommand(null, "MoveURLEntry", "/[INTEGER]/[INTEGER]", ResManager.GetCmdHelp("StreamingClient_MoveURL"), true, MovePlaylistFile));// Word = 1
            Commands.Add(new ASCommand(null, "NextUrl", "", ResManager.GetCmdHelp("StreamingClient_NextURL"), true, Nexttrack));
            Commands.Add(new ASCommand(null, "Pause", "", ResManager.GetCmdHelp("Player_Pause"), true, Pause));
            Commands.Add(new ASCommand(null, "Resume", "", ResManager.GetCmdHelp("Player_Resume"), true, Resume));
            Commands.Add(new ASCommand(null, "Stop", "", ResManager.GetCmdHelp("Player_Stop"), true, Stop));

            // Both Play patterns go to one handler, which separates them by param.Count; the
            // handler also accepts a fourth entry as a start position.
            Commands.Add(new ASCommand(null, "Play", "", ResManager.GetCmdHelp("Player_Play"), true, Play));
            Commands.Add(new ASCommand(null, "Play", "/[INTEGER]", ResManager.GetCmdHelp("Player_Play2"), true, Play));
            Commands.Add(new ASCommand(null, "PlayUrl", "/[STRING]", ResManager.GetCmdHelp("StreamingClient_PlayFile"), true, PlayURL));
            Commands.Add(new ASCommand(null, "PlayAlias", "/[STRING]", ResManager.GetCmdHelp("StreamingClient_PlayAlias"), true, PlayAlias));

            Commands.Add(new ASCommand(null, "SetBalance", "/[FLOAT]", ResManager.GetCmdHelp("Player_SetBalance"), true, SetBalance));
            Commands.Add(new ASCommand(null, "SetMute", "/[BOOL]", ResManager.GetCmdHelp("Gen_SetSingleMute"), true, SetMute));						// Word = 1
            Commands.Add(new ASCommand(null, "SetMute", "", ResManager.GetCmdHelp("Gen_SetSingleMuteTog"), true, SetMute));						// Word = 1
            Commands.Add(new ASCommand(null, "SetFadeInFlag", "/[BOOL]", ResManager.GetCmdHelp("Player_SetFadeInFlag"), true, SetFadeInFlag));			// Word = 1
            Commands.Add(new ASCommand(null, "SetFadeInTime", "/[TIMECODE]", ResManager.GetCmdHelp("Player_SetFadeInTime"), true, SetFadeInTime));		// Word = 1
            Commands.Add(new ASCommand(null, "SetVolume", "/[FLOAT]", ResManager.GetCmdHelp("Gen_SetSingleVolume"), true, SetVolume));					// Word = 1
            Commands.Add(new ASCommand(null, "SetVolumePercent", "/[INTEGER]", ResManager.GetCmdHelp("Gen_SetSingleVolume"), true, SetVolumePercentage));	// Word = 1
            Commands.Add(new ASCommand(null, "SetVolumedB", "/[FLOAT]", ResManager.GetCmdHelp("Gen_SetSingleVolumedB"), true, SetVolumedB));					// Word = 1
            // ToggleMute is mapped to SetMute, which toggles when no argument follows the command
            // name.
            Commands.Add(new ASCommand(null, "ToggleMute", "", ResManager.GetCmdHelp("Gen_SetSingleMuteTog"), true, SetMute));	 					// Word = 1
            Commands.Add(new ASCommand(null, "SetContinueFlag", "/[BOOL]", ResManager.GetCmdHelp("Player_SetContinueFlag"), true, ContinueFlag));
            Commands.Add(new ASCommand(null, "SetLoopFlag", "/[BOOL]", ResManager.GetCmdHelp("Player_SetLoopFlag"), true, LoopFlag));
            Commands.Add(new ASCommand(null, "SetNormalisation", "/[BOOL]", ResManager.GetCmdHelp("Player_SetNormalisation"), true, SetNormalize));
            Commands.Add(new ASCommand(null, "SetPosition", "/[TIMECODE]", ResManager.GetCmdHelp("Player_SetPosition"), true, SetPos));
            Commands.Add(new ASCommand(null, "SetRandomFlag", "/[BOOL]", ResManager.GetCmdHelp("Player_SetRandomFlag"), true, RandomFlag));
        }

        /// <summary>
        /// Declares the event names and argument patterns that appear at the start of the
        /// slash-separated strings passed to OnEvent.
        /// </summary>
        void AddEvents()
        {
            Events.Add(new ASEventArgs.ASEvent(null, "Balance", "/[FLOAT]", ResManager.GetEvtHelp("Player_BalanceResp")));
            Events.Add(new ASEventArgs.ASEvent(null, "CurrentListIndex", "/[INTEGER]", ResManager.GetEvtHelp("Player_CurrentListIndexResp")));
            Events.Add(new ASEventArgs.ASEvent(null, "CurrentURL", "/[STRING]/[STRING]", ResManager.GetEvtHelp("Player_CurrentTrackResp")));
            Events.Add(new ASEventArgs.ASEvent(null, "CurrentIDTrack", "/[STRING]", ResManager.GetEvtHelp("Player_CurrentIDTrackResp")));
            Events.Add(new ASEventArgs.ASEvent(null, "IDTrack", "/[STRING]/[STRING]", ResManager.GetEvtHelp("Player_PlayListIDEntryResp")));
            Events.Add(new ASEventArgs.ASEvent(null, "AllTracksEnd", "", ResManager.GetEvtHelp("Player_GetPlayListEndResp")));
            Events.Add(new ASEventArgs.ASEvent(null, "ListEntryCount", "/[INTEGER]", ResManager.GetEvtHelp("Player_ListEntryCountResp")));
            Events.Add(new ASEventArgs.ASEvent(null, "MuteState", "/[BOOL]", ResManager.GetEvtHelp("Gen_SingleMuteResp")));
            Events.Add(new ASEventArgs.ASEvent(null, "FadeInFlag", "/[BOOL]", ResManager.GetEvtHelp("Player_FadeInFlagResp")));
            Events.Add(new ASEventArgs.ASEvent(null, "FadeInTime", "/[TIMECODE]", ResManager.GetEvtHelp("Player_FadeInTimeResp")));
            Events.Add(new ASEventArgs.ASEvent(null, "TrackEnd", "", ResManager.GetEvtHelp("Player_TrackEndResp")));
            Events.Add(new ASEventArgs.ASEvent(null, "NewTrack", "/[INTEGER]/[STRING]", ResManager.GetEvtHelp("Player_NewTrackResp")));
            Events.Add(new ASEventArgs.ASEvent(null, "Pos", "/[TIMECODE]", ResManager.GetEvtHelp("Player_PosResp")));
            Events.Add(new ASEventArgs.ASEvent(null, "PlayListEnd", "", ResManager.GetEvtHelp("Player_PlayListEndResp")));
            Events.Add(new ASEventArgs.ASEvent(null, "PlayListEntry", "/[STRING]", ResManager.GetEvtHelp("Player_PlayListEntryResp")));
            Events.Add(new ASEventArgs.ASEvent(null, "PlayListEntryIndexed", "/[STRING]/[INTEGER]", ResManager.GetEvtHelp("Player_PlayListEntryResp")));
            Events.Add(new ASEventArgs.ASEvent(null, "State", "/[STRING]", ResManager.GetEvtHelp("Player_StateResp")));
            Events.Add(new ASEventArgs.ASEvent(null, "Volume", "/[FLOAT]", ResManager.GetEvtHelp("Gen_SingleVolumeResp")));
            Events.Add(new ASEventArgs.ASEvent(null, "VolumePercentage", "/[INTEGER]", ResManager.GetEvtHelp("Gen_SingleVolumeResp")));
            Events.Add(new ASEventArgs.ASEvent(null, "VolumedB", "/[FLOAT]", ResManager.GetEvtHelp("Gen_SingleVolumedBResp")));
            Events.Add(new ASEventArgs.ASEvent(null, "Nack", "/[STRING]", ResManager.GetEvtHelp("Gen_NAckResp")));
        }
        #endregion

        #region Save & Restore

        /// <summary>
        /// Writes volume, balance, mute and fade settings as attributes and the playlist as
        /// Playlist/Track elements, using the names Load reads back. XmlConvert keeps the numbers
        /// culture-invariant, so a volume of 0.5 is always written as "0.5". FadeInTime is stored
        /// in milliseconds, matching what Load passes to SetFadeInTime with bFromMaster false.
        /// </summary>
        internal override void Save(XmlElement Config)
        {
            //  --> Basisparameter laden
            base.Save(Config);

            // store specific parameter
            XmlAttribute attr;
            Config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Volume")); attr.Value = XmlConvert.ToString(TrackVolume);
            Config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Balance")); attr.Value = XmlConvert.ToString(TrackBalance);
            Config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Mute")); attr.Value = XmlConvert.ToString(Muteflag);
            Config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("FadeInFlag")); attr.Value = XmlConvert.ToString(FadeInFlag);
            Config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("FadeInTime")); attr.Value = XmlConvert.ToString(FadeInTime);

            // Only address and alias are saved per entry; length and tag data are filled in again
            // when the entry is played.
            XmlElement xPlaylist = Config.OwnerDocument.CreateElement("Playlist");
            Config.AppendChild(xPlaylist);
            foreach (WebStreamEntry Track in Trklist)
            {
                XmlElement xTrack = Config.OwnerDocument.CreateElement("Track");
                xPlaylist.AppendChild(xTrack);
                xTrack.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Address")); attr.Value = Track.Address.ToString();
                xTrack.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Alias")); attr.Value = Track.Alias;
            }
        }

        /// <summary>
        /// Restores settings through the same command handlers with bFromMaster false, so their
        /// range checks apply while SetVolume sends no Nack, and it stops at the first handler that
        /// returns false. The Volume, Balance and Mute attributes must be present, since indexing a
        /// missing attribute yields null and reading its Value then throws.
        /// </summary>
        internal override bool Load(XmlElement Config, List<string> LoadProtocol)
        {
            bool bRet = false;


            // restore basis parameter
            base.Load(Config, LoadProtocol);

            // restore specific parameter 
            // 1. Volume

            List<string> param = new List<string> { Name, "SetVolume" };
            param.Add(Config.Attributes["Volume"].Value);
            bRet = SetVolume(param, false);
            if (!bRet) return false;

            // Balance
            param.Clear(); param.Add(Name); param.Add("SetBalance"); param.Add(Config.Attributes["Balance"].Value);
            bRet = SetBalance(param, false);
            if (!bRet) return false;

            // Mute
            Muteflag = XmlConvert.ToBoolean(Config.Attributes["Mute"].Value);

            // FadeInFlag
            if (Config.HasAttribute("FadeInTime"))
                FadeInFlag = XmlConvert.ToBoolean(Config.Attributes["FadeInFlag"].Value);
            else
                FadeInFlag = false;

            //FadeInTime
            param.Clear(); param.Add(Name); param.Add("SetFadeInTime");
            // Without a FadeInTime attribute the fade time becomes 0 ms.
            if (Config.HasAttribute("FadeInTime"))
                param.Add(Config.Attributes["FadeInTime"].Value);
            else
                param.Add("0"); //no Fade time

            // With bFromMaster false SetFadeInTime reads the value as plain milliseconds rather
            // than as a timecode.
            bRet = SetFadeInTime(param, false);
            if (!bRet) return false;


            // Playlist
            XmlNode xPlaylist = Config.SelectSingleNode("Playlist");
            // Without a Playlist element the current list stays as it is; each Track goes through
            // AddFile, so an alias that is already in the list ends the load with false.
            if (xPlaylist != null)
            {
                XmlNodeList xTrackList = xPlaylist.SelectNodes("Track");
                foreach (XmlNode node in xTrackList)
                {
                    List<string> AddParams = new List<string>();
                    AddParams.Add(Name);
                    AddParams.Add("AddToPlaylist");
                    AddParams.Add(node.Attributes["Address"].Value);
                    // An empty alias is left out, so AddFile sees three entries and performs no
                    // alias check for that track.
                    if (node.Attributes["Alias"].Value.Length > 0)
                        AddParams.Add(node.Attributes["Alias"].Value);
                    bRet = AddFile(AddParams, false);
                    if (!bRet) return false;
                }
            }

            return true; //» Ok!
        }

        #endregion

        #region Plugin - Eigenschaften abfragen

        bool GetVolume(List<string> param, bool bFromMaster)
        {
            // Four decimals in invariant culture: a volume of 0.5 is reported as "Volume/0.5000".
            OnEvent("Volume/" + TrackVolume.ToString("0.0000", CultureInfo.InvariantCulture));
            return true;
        }

        bool GetVolumePercentage(List<string> param, bool bFromMaster)
        {
            // Convert.ToInt32 rounds halves to the even neighbour, so a volume of 0.125 gives 12.5
            // and is reported as 12.
            int volumePercentage = Convert.ToInt32(TrackVolume * 100);
            OnEvent("VolumePercentage/" + volumePercentage.ToString(CultureInfo.InvariantCulture));
            return true;
        }

        bool GetVolumedB(List<string> param, bool bFromMaster)
        {
            double dB;

            // 20 times log10 of the linear gain: 0.5 gives about -6.0206 dB and 1 gives 0 dB,
            // while a gain of 0 yields negative infinity, which the clamp below turns into -60.
            dB = 20 * (Math.Log10(TrackVolume / 1));
            if (dB < -60) dB = -60;

            OnEvent("VolumedB/" + dB.ToString("0.0000", CultureInfo.InvariantCulture));
            return true;
        }

        bool GetBalance(List<string> param, bool bFromMaster)
        {
            OnEvent("Balance/" + TrackBalance.ToString("0.0000", CultureInfo.InvariantCulture));
            return true;
        }

        bool GetMute(List<string> param, bool bFromMaster)
        {
            OnEvent("MuteState/" + (Muteflag ? "TRUE" : "FALSE"));
            return true;
        }

        bool GetNormalizationFlag(List<string> param, bool bFromMaster)
        {
            OnEvent("Normalisationflag/" + (Normalizeflag ? "TRUE" : "FALSE"));
            return true;
        }

        bool GetFadeInFlag(List<string> param, bool bFromMaster)
        {
            OnEvent("FadeInFlag/" + (FadeInFlag ? "TRUE" : "FALSE"));
            return true;
        }

        bool GetFadeInTime(List<string> param, bool bFromMaster)
        {
            OnEvent("FadeInTime/" + TC_Functions.Time2Timecode((int)fps, FadeInTime));
            return true;
        }

        bool GetPlaylistEntry(List<string> param, bool bFromMaster)
        {
            int entryNo = XmlConvert.ToInt32(param[2]);
            entryNo--;	// Playlist-Index beginnt zwar bei 0, im TCP/IP-API aber bei 1

            if (entryNo < 0 || Trklist.Count <= entryNo)
            {
                string strano = "Entry does not exist";
                strano = iSObjects.Net.Slash.QSlash(strano);
                OnEvent("Nack/" + strano);
                return false;
            }

            string qAddr = iSObjects.Net.Slash.QSlash(Trklist[entryNo].Address);
            string qAlias = iSObjects.Net.Slash.QSlash(Trklist[entryNo].Alias);
            OnEvent("PlayListEntry/" + qAddr + '/' + qAlias);
            return true;
        }

        bool GetPlaylist(List<string> param, bool bFromMaster)
        {
            for (int i = 0; i < Trklist.Count; i++)
            {
                string qAddr = iSObjects.Net.Slash.QSlash(Trklist[i].Address);
                string qAlias = iSObjects.Net.Slash.QSlash(Trklist[i].Alias);

                OnEvent("PlayListEntry/" + qAddr + '/' + qAlias);
            }

            OnEvent("AllTracksEnd");
            return true;
        }

        bool GetPlaylistIndexed(List<string> param, bool bFromMaster)
        {
            for (int i = 0; i < Trklist.Count; i++)
            {
                string qSlashAddress = Trklist[i].Address;
                qSlashAddress = iSObjects.Net.Slash.QSlash(qSlashAddress);

                OnEvent("PlayListEntryIndexed/" + qSlashAddress + '/' + (i + 1).ToString());
            }

            OnEvent("AllTracksEnd");
            return true;
        }

        bool GetPlaylistID(List<string> param, bool bFromMaster)
        {
            for (int i = 0; i < Trklist.Count; i++)
            {
                string qAddr = iSObjects.Net.Slash.QSlash(Trklist[i].Address);
                string qAlias = iSObjects.Net.Slash.QSlash(Trklist[i].Alias);

                OnEvent("IDTrack/" + qAddr + '/' + qAlias);
            }

            OnEvent("IDAllTracksEnd");
            return true;
        }

        bool GetListEntryCount(List<string> param, bool bFromMaster)
        {
            int listEntryCount = Trklist.Count;
            OnEvent("ListEntryCount/" + listEntryCount.ToString(CultureInfo.InvariantCulture));
            return true;
        }

        bool GetCurrentListIndex(List<string> param, bool bFromMaster)
        {
            int curtitle = Trackindex + 1;
            OnEvent("CurrentListIndex/" + curtitle.ToString(CultureInfo.InvariantCulture));
            return true;
        }

        /// <summary>
        /// Turns the current source position into a quoted timecode. The text after the dot is read
        /// as milliseconds and divided by 1000/fps to get frames, while the text before the dot is
        /// copied as is. At 25 fps a position of 65.48 s has 480 ms, and 480 / 40 gives frame 12.
        /// Because 1000 / fps uses integer division, each frame counts as 33 ms at 30 fps.
        /// </summary>
        bool GetPos(List<string> param, bool bFromMaster)
        {
            double tim = Bass.BASS_ChannelBytes2Seconds(_sourceStream, Bass.BASS_ChannelGetPosition(_sourceStream));
            // Negative results from a failed BASS query, for example while no stream is open, are
            // reported as position zero.
            if (tim < 0) tim = 0;

            string Timestring = Un4seen.Bass.Utils.FixTimespan(tim, "HHMMSSFFF");

            string[] explodedStrings = Timestring.Split('.');
            string t2 = explodedStrings[0];

            int Frames1000int = XmlConvert.ToInt32(explodedStrings[1]);

            Frames1000int = (Frames1000int / (1000 / (int)fps));

            string TC;
            TC = "'" + t2;
            // Frame numbers below 10 get a leading zero so the frame field always has two digits.
            if (Frames1000int <= 9)
                TC += ":0" + Frames1000int + '\'';
            else
                TC += ":" + Frames1000int + "'";

            OnEvent("Pos/" + TC);
            return true;
        }

        bool GetAudioPath(List<string> param, bool bFromMaster)
        {
            string audiopfad;
            audiopfad = Audiopfad;
            audiopfad = iSObjects.Net.Slash.QSlash(audiopfad);
            OnEvent("AudioPath/" + audiopfad);
            return true;
        }

        bool GetLoopFlag(List<string> param, bool bFromMaster)
        {
            bool bLoop;
            bLoop = Loopflag;
            OnEvent("LoopFlag/" + (bLoop ? "TRUE" : "FALSE"));
            return true;
        }

        bool GetRandomFlag(List<string> param, bool bFromMaster)
        {
            bool bRandom;
            bRandom = Randomflag;
            OnEvent("RandomFlag/" + (bRandom ? "TRUE" : "FALSE"));
            return true;
        }

        bool GetContinueFlag(List<string> param, bool bFromMaster)
        {
            bool bContinue;
            bContinue = Continueflag;
            OnEvent("ContinueFlag/" + (bContinue ? "TRUE" : "FALSE"));
            return true;
        }

        /// <summary>
        /// Reports the entry of the last stream request (Trackindex), not Trk, and sends a Nack
        /// when that index is not in the list.
        /// </summary>
        bool GetCurrentURL(List<string> param, bool bFromMaster)
        {
            // Trackindex can lie past the end after the list shrinks or after a request beyond the
            // end, hence the second check.
            if (Trklist.Count >= 1 && Trackindex < Trklist.Count)
            {
                string qAddr = iSObjects.Net.Slash.QSlash(Trklist[Trackindex].Address);
                string qAlias = iSObjects.Net.Slash.QSlash(Trklist[Trackindex].Alias);
                OnEvent("CurrentURL/" + qAddr + '/' + qAlias);
                return true;
            }
            else
            {
                string strano = "No entry exist";
                strano = iSObjects.Net.Slash.QSlash(strano);
                OnEvent("Nack/" + strano);
                return false;
            }
        }

        bool GetState(List<string> param, bool bFromMaster)
        {
            string state = State;
            state = iSObjects.Net.Slash.QSlash(state);
            OnEvent("State/" + state);
            return true;
        }

        bool GetLength(List<string> param, bool bFromMaster)
        {
            if (Trackindex >= Trklist.Count)
            {
                string strano = "Invalid current title";
                strano = iSObjects.Net.Slash.QSlash(strano);
                OnEvent("Nack/" + strano);
                return false;
            }

            double tlen = Trklist[Trackindex].Length;
            string tc = iSObjects.Net.TC_Functions.Time2Timecode((int)fps, tlen);
            OnEvent("Length/" + '\'' + tc + '\'');
            return true;
        }

        bool GetPlaylistLength(List<string> param, bool bFromMaster)
        {
            double plsum = 0;
            for (int i = 0; i < Trklist.Count; i++)
            {
                plsum += Trklist[i].Length;
            }
            string tc = iSObjects.Net.TC_Functions.Time2Timecode((int)fps, plsum);
            OnEvent("PlaylistLength/" + '\'' + tc + '\'');
            return true;
        }

        #endregion

        #region Todeskommandos

        bool StreamingPlayer_Destroy(List<string> param, bool bFromMaster)
        {
            this.Dispose();
            return true;
        }

        /// <summary>
        /// Stops the source first so it leaves the mixer, then disposes the pins and frees the
        /// split streams before the mixer they read from. The handles and the output count are
        /// zeroed afterwards, so later calls find an empty unit; in mono the split handles are
        /// already 0.
        /// </summary>
        protected override bool DestroyUnit()
        {
            Stop();

            for (int i = 0; i < CountOfOutputs; i++)
            {
                Streams[i].Dispose();
            }
            Streams.Clear();

            Bass.BASS_StreamFree(_outputL);
            Bass.BASS_StreamFree(_outputR);
            Bass.BASS_StreamFree(_output);

            _output = 0;
            _outputL = 0;
            _outputR = 0;
            CountOfOutputs = 0;

            base.DestroyUnit();
            return true;
        }

        /// <summary>
        /// Resets the flags, volume, balance, state and position to defaults and empties the
        /// playlist; unlike the field initialisers, Continue and Loop end up false here. It does
        /// not touch the source stream or the mixer.
        /// </summary>
        protected override void ClearParameter()
        {
            Randomflag = false;
            Continueflag = false;
            Loopflag = false;
            Pauseflag = false;
            TrackVolume = 1.0f;
            TrackBalance = 0.0f;
            Muteflag = false;
            Normalizeflag = false;
            FadeInFlag = false;

            _state = "Stop";
            Trackindex = 0;
            Audiopfad = "";

            Trklist.Clear();
        }

        #endregion

        #region Bass - Kommandos

        /// <summary>
        /// Stops whatever plays, then opens entry i on a background thread so the network connect
        /// does not block the command handler. An index at or past Count only stops playback.
        /// State, _sourceStream and playing change on that thread, so callers that read State right
        /// after this call still see the value from before the stream opened. A start position is
        /// applied through SetPos, with bFromMaster false, once the new stream has opened.
        /// </summary>
        void streamIt(int i, List<string> startPos = null)
        {
            int request;
            // Stopping and drawing a request number happen under the lock. A worker that is
            // installing its stream finishes first and is then stopped, or it comes later, sees
            // the new number and discards its own stream.
            lock (_streamLock)
            {
                if (playing)
                {
                    Stop();
                    playing = false;
                }
                request = ++_streamRequest;
            }

            // Trackindex is set even for an index past the end, so getters that compare it with
            // Count find nothing playable.
            Trackindex = i;

            if (Trackindex >= Trklist.Count)
                return;

            // The address is read now, so later playlist edits do not change which URL the worker
            // opens.
            string url = Trklist[i].Address;

            // The worker blocks in BASS_StreamCreateURL during the network connect, outside the
            // lock, so other commands keep running in the meantime.
            new Thread(delegate()
            {
                // DECODE because the mixer pulls the data, FLOAT to match the float mixer, and
                // PRESCAN asks BASS to scan the stream for an exact length and seek points.
                int stream = Bass.BASS_StreamCreateURL(url, 0, BASSFlag.BASS_STREAM_STATUS | BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_STREAM_PRESCAN | BASSFlag.BASS_SAMPLE_FLOAT, null, IntPtr.Zero);

                lock (_streamLock)
                {
                // Discards the opened stream when a newer streamIt has run since, or when the list
                // was cleared or shortened below the wanted index while the connect was in
                // progress.
                if (request != _streamRequest || Trackindex >= Trklist.Count)
                {
                    Bass.BASS_StreamFree(stream);
                    return;
                }
                _sourceStream = stream;

                // The open failed: GetBassError turns the BASS error code into a Nack, the GUI
                // receives the Stop state, and playing stays false.
                if (_sourceStream == 0)
                {
                    State = "Stop";
                    GetBassError();

                    gdEventInfo = new List<string> { Name, "ResState" };
                    gdEventInfo.Add(State); OnGUIEvent(gdEventInfo);
                    return;
                }

                // Volume and pan are set before the source joins the mixer, so the first mixed
                // samples already use them.
                Bass.BASS_ChannelSetAttribute(_sourceStream, BASSAttribute.BASS_ATTRIB_VOL, TrackVolume);
                Bass.BASS_ChannelSetAttribute(_sourceStream, BASSAttribute.BASS_ATTRIB_PAN, TrackBalance);



                // BASS_ChannelBytes2Seconds is linear, so converting 1000 times the byte length
                // gives the length in milliseconds; a three-minute file stores 180000, and SetPos
                // divides by 1000 to get seconds back.
                double len = Bass.BASS_ChannelBytes2Seconds(_sourceStream, Bass.BASS_ChannelGetLength(_sourceStream) * 1000);
                Trklist[Trackindex].Length = len;

                // Tags read from the opened stream fill the playlist entry; for internet radio the
                // META sync set up below keeps them current.
                tagInfo = new TAG_INFO(url);
                if (BassTags.BASS_TAG_GetFromURL(_sourceStream, tagInfo))
                {
                    Trklist[Trackindex].Album = tagInfo.album;
                    Trklist[Trackindex].Artist = tagInfo.artist;
                    Trklist[Trackindex].Title = tagInfo.title;
                    Trklist[Trackindex].Comment = tagInfo.comment;
                    Trklist[Trackindex].Genre = tagInfo.genre;
                    Trklist[Trackindex].Year = tagInfo.year;

                    if (tagInfo.PictureCount > 0)
                    {
                        // we just take the first picture here
                        tagInfo.PictureGet(0); //retrieve the indexed picture
                    }
                }

                // setup sync of META changes
                mySync = new SYNCPROC(MetaSync);
                // The entry index travels as the sync's user pointer, and MetaSync casts it back
                // to index Trklist.
                Bass.BASS_ChannelSetSync(_sourceStream, BASSSync.BASS_SYNC_META, 0, mySync, new IntPtr(Trackindex));

                // Fade-in: the channel starts silent and slides up to TrackVolume over FadeInTime
                // ms, for example 2000 for two seconds. No fade is started while muted, and the
                // next check then holds the volume at 0.
                if (FadeInFlag == true && Muteflag == false)
                {
                    Bass.BASS_ChannelSetAttribute(_sourceStream, BASSAttribute.BASS_ATTRIB_VOL, 0f); // Fade-in start at volume=0
                    Bass.BASS_ChannelSlideAttribute(_sourceStream, BASSAttribute.BASS_ATTRIB_VOL, TrackVolume, FadeInTime);
                }
                if (Muteflag == true)
                    Bass.BASS_ChannelSetAttribute(_sourceStream, BASSAttribute.BASS_ATTRIB_VOL, 0f);

                // and specify a sync we need
                _endTrackSync = Bass.BASS_ChannelSetSync(_sourceStream, BASSSync.BASS_SYNC_END, 0, _endTrackProc, new IntPtr(Trackindex));

                // ResTrack layout: a fixed "0", the 1-based entry number, address, alias, length
                // in ms, album, artist, comment and title, the same order GetConfig sends.
                gdEventInfo = new List<string> { Name, "ResTrack" };
                gdEventInfo.Add("0"); //TestCenter: Volume als Index
                gdEventInfo.Add(XmlConvert.ToString(i + 1));
                gdEventInfo.Add(Trklist[Trackindex].Address);
                gdEventInfo.Add(Trklist[Trackindex].Alias);
                gdEventInfo.Add(XmlConvert.ToString(Trklist[Trackindex].Length));
                gdEventInfo.Add(Trklist[Trackindex].Album);
                gdEventInfo.Add(Trklist[Trackindex].Artist);
                gdEventInfo.Add(Trklist[Trackindex].Comment);
                gdEventInfo.Add(Trklist[Trackindex].Title);

                OnGUIEvent(gdEventInfo);

                // The start position is applied with bFromMaster false, so SetPos seeks within
                // this stream instead of choosing a playlist entry.
                if (startPos != null) SetPos(startPos, false);

                State = "Play";
                // The source joins the mixer last, after volume, syncs and position are set; the
                // DOWNMIX flag lets BASS map the source's channel count onto the mixer's.
                BassMix.BASS_Mixer_StreamAddChannel(_output, _sourceStream, BASSFlag.BASS_MIXER_DOWNMIX);

                InternalReset();
                InternalStart();

                gdEventInfo = new List<string>() { Name, "ResState" };
                gdEventInfo.Add(State);
                OnGUIEvent(gdEventInfo);

                // playing becomes true inside the lock, so the next streamIt either sees it and
                // stops this stream or ran entirely before this block.
                playing = true;
                }

            }).Start();
        }

        void StreamDownload(IntPtr buffer, int length, IntPtr user)
        {
            if (buffer != IntPtr.Zero && length == 0)
            {
                string s = Utils.IntPtrAsStringAnsi(buffer);

                string sslash = Slash.QSlash(s);
                OnEvent("CurrentURL/" + sslash);
            }
        }

        /// <summary>
        /// Runs on a BASS thread whenever the stream sends new metadata. It updates the shared
        /// tagInfo from the META tag and copies the fields into the entry whose index came with the
        /// sync, then emits each native tag line as a Tag event.
        /// </summary>
        void MetaSync(int handle, int channel, int data, IntPtr user)
        {
            // convert the user data to an integer
            int i = (int)user;

            if (tagInfo.UpdateFromMETA(Bass.BASS_ChannelGetTags(channel, BASSTag.BASS_TAG_META), false, true))
            {
                // got Shoutcast/Icecast META info;
                Trklist[i].Album = tagInfo.album;
                Trklist[i].Artist = tagInfo.artist;
                Trklist[i].Title = tagInfo.title;
                Trklist[i].Comment = tagInfo.comment;
                Trklist[i].Genre = tagInfo.genre;
                Trklist[i].Year = tagInfo.year;
            }

            if (tagInfo.NativeTags.Length != 0)
            {
                foreach (string tag in tagInfo.NativeTags)
                {
                    OnEvent("Tag/" + iSObjects.Net.Slash.QSlash(tag));
                }
            }
        }

        /// <summary>
        /// Maps the last BASS error to a Nack and the Stop state; any code not listed gives no
        /// event and leaves State as it was. BASS keeps error codes per thread, so this must run on
        /// the thread of the failing call and before any other BASS call there.
        /// </summary>
        void GetBassError()
        {
            // get error code
            BASSError bserr = Bass.BASS_ErrorGetCode();

            // show error
            switch (bserr)
            {
                case BASSError.BASS_ERROR_FILEOPEN:
                    OnEvent("Nack/" + Slash.QSlash("The file could not be opened"));
                    State = "Stop";
                    break;
                case BASSError.BASS_ERROR_UNKNOWN:
                    OnEvent("Nack/" + Slash.QSlash("Unknown error"));
                    State = "Stop";
                    break;
                case BASSError.BASS_ERROR_NONET:
                    OnEvent("Nack/" + Slash.QSlash("No Internet connection"));
                    State = "Stop";
                    break;
                case BASSError.BASS_ERROR_FILEFORM:
                    OnEvent("Nack/" + Slash.QSlash("The file's format is not recognised/supported"));
                    State = "Stop";
                    break;
                case BASSError.BASS_ERROR_TIMEOUT:
                    OnEvent("Nack/" + Slash.QSlash("Network timeout. URL doesn't exist"));
                    State = "Stop";
                    break;
                case BASSError.BASS_ERROR_CODEC:
                    OnEvent("Nack/" + Slash.QSlash("Unsupported codec"));
                    State = "Stop";
                    break;
                case BASSError.BASS_ERROR_ILLPARAM:
                    OnEvent("Nack/" + Slash.QSlash("Not a valid URL "));
                    State = "Stop";
                    break;
                default:
                    break;
            }

        }
        #endregion

        #region Playlist - Editor

        /// <summary>
        /// Replaces the playlist with the single URL in param[2], plus an optional alias in
        /// param[3] passed straight to AddFile, and plays it. The clear runs under _streamLock, so
        /// it cannot interleave with a worker that is installing a stream for an old entry.
        /// </summary>
        bool PlayURL(List<string> param, bool bFromMaster)
        {
            // Pause aufheben
            Pauseflag = false;
            //Player leeren
            lock (_streamLock) Trklist.Clear();

            // Datei an Playlist hängen
            AddFile(param, false);

            // abspielen
            streamIt(0);

            // This ResState still carries the state from before the background open; the worker
            // sends its own ResState when it finishes.
            gdEventInfo = new List<string>() { Name, "ResState" };
            gdEventInfo.Add(State);
            OnGUIEvent(gdEventInfo);

            return true;
        }
        /// <summary>
        /// Plays the first entry whose alias equals the unquoted param[2]. An unknown alias starts
        /// nothing, but the state is still reported and the call returns true.
        /// </summary>
        bool PlayAlias(List<string> param, bool bFromMaster)
        {

            var match = Trklist
                    .Select((item, i) => new { Item = item, Index = i })
                    .FirstOrDefault(x => x.Item.Alias == Slash.QDeSlash(param[2]));
            int idx = (match != null) ? match.Index : -1;

            if (idx != -1)
            {
                streamIt(idx);
            }

            gdEventInfo = new List<string> { Name, "ResState" };
            gdEventInfo.Add(State);
            OnGUIEvent(gdEventInfo);

            return true;
        }
        /// <summary>
        /// Plays the entry at the 1-based index in param[2], or the first entry when no index is
        /// given, while a fourth entry is a start position handed to SetPos once the stream is
        /// open. With Random set it rebuilds the shuffle queue headed by the chosen entry and plays
        /// the head: with three entries, index 3 gives trno 2 and a queue such as [2, 0, 1].
        /// Without an index trno is 0, which RandomPlayList does not pin, so the head is random.
        /// </summary>
        bool Play(List<string> param, bool bFromMaster)
        {
            int trno = 0;
            Pauseflag = false;
            List<string> paramC = new List<string>();

            if (param.Count <= 2) trno = 0; // ohne parameter vom anfang abspielen
            
            else if (param.Count == 3)
            {
                // XmlConvert.ToInt32 throws on non-numeric text, and nothing here catches it.
                trno = XmlConvert.ToInt32(param[2]);

                // API index 1 becomes playlist index 0.
                if (trno >= 1) trno--;
                else
                {
                    string strano = "Unzulässiger Index, erster Track der Playlist = Index 1";
                    strano = iSObjects.Net.Slash.QSlash(strano);
                    OnEvent("Nack/" + strano);
                    return false;
                }
            }
            else if (param.Count == 4)
            {
                trno = XmlConvert.ToInt32(param[2]);

                if (trno >= 1) trno--;
                else
                {
                    string strano = "Unzulässiger Index, erster Track der Playlist = Index 1";
                    strano = iSObjects.Net.Slash.QSlash(strano);
                    OnEvent("Nack/" + strano);
                    return false;
                }
                // paramC has the shape of a SetPos command, with the position in slot 2.
                paramC.Add(Name); paramC.Add("SetPos");
                paramC.Add(param[3]);
            }

            // for Loop or Random when size=0 ==> size - 1 = -1
            if (trno > Trklist.Count || trno < 0 || Trklist.Count == 0)
            {
                string strano = "Titel nicht vorhanden";
                strano = iSObjects.Net.Slash.QSlash(strano);
                OnEvent("Nack/" + strano);
                return false;
            }

            // Ablaufsteuerung
            switch (condition())
            {
                // Codes 1, 11, 101 and 111 are exactly the ones with the Random digit set.
                case 1:
                case 11:
                case 101:
                case 111:
                    RandomPlayList(trno);
                    Trk = arl[0];
                    arl.RemoveAt(0);
                    break;
                case 10:
                case 100:
                case 110:
                default:
                    Trk = trno;
                    break;
            }
            // ein streaming nach process schicken
            streamIt(Trk, param.Count == 4 ? paramC : null);


            gdEventInfo = new List<string> { Name, "ResState" };
            gdEventInfo.Add(State);
            OnGUIEvent(gdEventInfo);

            return true;
        }

        /// <summary>
        /// Moves one entry between two 1-based positions by removing and reinserting it: with [A,
        /// B, C], moving 1 to 3 gives [B, C, A]. Both positions must already exist, otherwise a
        /// Nack is sent.
        /// </summary>
        bool MovePlaylistFile(List<string> param, bool bFromMaster)
        {
            int from = XmlConvert.ToInt32(param[2]) - 1;
            int to = XmlConvert.ToInt32(param[3]) - 1;

            if (from >= Trklist.Count || from < 0 || to >= Trklist.Count || to < 0)
            {
                string strano = "Index nicht zulässig";
                strano = iSObjects.Net.Slash.QSlash(strano);
                OnEvent("Nack/" + strano);
                return false;
            }

            WebStreamEntry e = Trklist.ElementAt(from);
            Trklist.RemoveAt(from);
            Trklist.Insert(to, e);

            return true;
        }
        #endregion

        #region Slider - Steuerung

        bool Stop(List<string> param, bool bFromMaster)
        {
            Stop();
            return true;
        }

        /// <summary>
        /// Removes the source from the mixer before freeing it, then stops the base unit. It runs
        /// whenever a source handle exists, even if playing is false; after a failed open both are
        /// clear, and then no ResState is sent.
        /// </summary>
        protected override bool Stop()
        {
            if (playing || _sourceStream != 0)
            {
                {
                    BassMix.BASS_Mixer_ChannelRemove(_sourceStream);
                    Bass.BASS_StreamFree(_sourceStream);
                    _sourceStream = 0;
                }
                InternalStop();
                playing = false;
                State = "Stop";

                gdEventInfo = new List<string> { Name, "ResState" };
                gdEventInfo.Add(State);
                OnGUIEvent(gdEventInfo);
            }
            return true;
        }

        /// <summary>
        /// Pauses only the source channel inside the mixer, so it keeps its position and Resume
        /// continues from there.
        /// </summary>
        bool Pause(List<string> param, bool bFromMaster)
        {
            InternalStop();
            State = "Pause";
            Pauseflag = true;

            BassMix.BASS_Mixer_ChannelPause(_sourceStream);

            gdEventInfo = new List<string> { Name, "ResState" };
            gdEventInfo.Add(State);
            OnGUIEvent(gdEventInfo);

            return true;
        }

        /// <summary>
        /// Reverse of Pause: restarts the source in the mixer, then resets and restarts the base
        /// unit and reports Play.
        /// </summary>
        bool Resume()
        {
            BassMix.BASS_Mixer_ChannelPlay(_sourceStream);
            InternalReset();
            InternalStart();
            State = "Play";
            Pauseflag = false;

            gdEventInfo = new List<string> { Name, "ResState" };
            gdEventInfo.Add(State);
            OnGUIEvent(gdEventInfo);

            return true;
        }

        /// <summary>
        /// Ignored unless a Pause is pending, so Resume on a stopped or playing unit changes
        /// nothing.
        /// </summary>
        bool Resume(List<string> param, bool bFromMaster)
        {
            if (Pauseflag == true) Resume();

            return true;
        }

        #endregion

        #region Titelsprung

        /// <summary>
        /// Moves on according to condition(). It reads no parameters, which lets ExecEndSync call
        /// it with null. Codes 0, 1 and 100 step forward without wrapping, 10 and 11 repeat the
        /// current entry, 101 takes the next index from the shuffle queue and stops once the queue
        /// is empty, 110 wraps to the start, and 111 reshuffles when the queue runs dry.
        /// </summary>
        bool Nexttrack(List<string> param, bool bFromMaster)
        {
            switch (condition())
            {
                // Leading zeros do not make C# literals octal, so 000, 001 and 010 are the decimal
                // values 0, 1 and 10 that condition() returns.
                case 000:
                case 001:
                case 100:
                    // nächstes Stück spielen, am Ende der Playliste nichts mehr starten
                    if (Trk < Trklist.Count) Trk++;
                    // With three entries and Trk at 2, Trk becomes 3, equal to Count, so nothing
                    // new starts.
                    if (Trk != Trklist.Count) streamIt(Trk);
                    break;
                case 010:
                case 011:
                    // Loop: der aktuelle Eintrag wird nochmals gespielt
                    streamIt(Trk);
                    break;
                case 101:
                    // Continue und Random: nächstes Stück aus der gemischten Liste
                    if (arl.Count > 0)
                    {
                        Trk = arl[0];
                        arl.RemoveAt(0);
                        streamIt(Trk);
                    }
                    break;
                case 110:
                    // Continue und Loop: nach dem letzten Stück wieder von vorne
                    if (Trk == (Trklist.Count - 1)) Trk = 0;
                    else if (Trk < Trklist.Count) Trk++;
                    streamIt(Trk);
                    break;
                case 111:
                    //Im Continue Modus, wird das nächste Stück bis zum ende gespielt, nachher neu gemischt, wenn Random an
                    if (arl.Count <= 0)
                    {
                        // An argument of -1 pins no entry, so the new queue is a random order of
                        // all indices.
                        RandomPlayList(-1);
                    }
                    Trk = arl[0];
                    arl.RemoveAt(0);
                    streamIt(Trk);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Steps back one entry when Random is off and stays on entry 0 at the start of the list.
        /// With Random on (codes 1, 11, 101 and 111) it replays the current entry, because the
        /// shuffle queue holds only upcoming indices.
        /// </summary>
        bool Lasttrack(List<string> param, bool bFromMaster)
        {
            int stat = condition();

            switch (stat)
            {
                case 000: if (Trk >= 1) streamIt(--Trk); else streamIt(Trk); break;
                case 001: streamIt(Trk); break;
                case 010: if (Trk >= 1) streamIt(--Trk); else streamIt(Trk); break;
                case 011: streamIt(Trk); break;
                case 100: if (Trk >= 1) streamIt(--Trk); else streamIt(Trk); break;
                case 101: streamIt(Trk); break;
                case 110: if (Trk >= 1) streamIt(--Trk); else streamIt(Trk); break;
                case 111: streamIt(Trk); break;
                default: break;
            }
            return true;
        }
        #endregion

        #region Eigenschaften

        /// <summary>
        /// Accepts a linear gain from 0 to 1 in param[2]; values outside that range are refused,
        /// with a Nack only for client commands. The value is stored before the mute check, so a
        /// volume set while muted takes effect on unmute, although the call then returns false.
        /// </summary>
        bool SetVolume(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 1) return false;

            float TVolume = XmlConvert.ToSingle(param[2]);

            if ((TVolume > 1.000000f) || (TVolume < 0.0f))  // Wertebereich 0 - 1.0F
            {
                if (bFromMaster)
                {
                    string strano = "Unzulässiger Lautstärkewert, Wertebereich 0 - 1.0F";
                    strano = iSObjects.Net.Slash.QSlash(strano);
                    OnEvent("Nack/" + strano);
                }
                return false;
            }

            TrackVolume = TVolume;

            if (_output != 0 && Muteflag == false)
            {
                Bass.BASS_ChannelSetAttribute(_sourceStream, BASSAttribute.BASS_ATTRIB_VOL, TVolume);

                gdEventInfo = new List<string> { Name, "ResVolume" };
                gdEventInfo.Add(XmlConvert.ToString(TVolume));
                // Only client-initiated changes are reported to the GUI; Load passes false.
                if (bFromMaster == true)
                    OnGUIEvent(gdEventInfo);

                return true;
            }
            else return false;
        }

        /// <summary>
        /// Same as SetVolume with param[2] in percent: 50 becomes 0.5, while 150 becomes 1.5 and is
        /// refused.
        /// </summary>
        bool SetVolumePercentage(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 1) return false;

            float TVolume = XmlConvert.ToSingle(param[2]) / 100.000000f;

            if ((TVolume > 1.000000f) || (TVolume < 0.0f))
            {
                if (bFromMaster)
                {
                    string strano = "Unzulässiger Lautstärkewert, Wertebereich 0 - 100 Prozent";
                    strano = iSObjects.Net.Slash.QSlash(strano);
                    OnEvent("Nack/" + strano);
                }
                return false;
            }

            TrackVolume = TVolume;

            if (_output != 0 && Muteflag == false)
            {
                Bass.BASS_ChannelSetAttribute(_sourceStream, BASSAttribute.BASS_ATTRIB_VOL, TVolume);

                gdEventInfo = new List<string> { Name, "ResVolume" };
                gdEventInfo.Add(XmlConvert.ToString(TVolume));
                if (bFromMaster == true)
                    OnGUIEvent(gdEventInfo);

                return true;
            }
            else return false;
        }

        /// <summary>
        /// Maps decibels to linear gain with clamping: anything below -60 gives 0, anything above 0
        /// gives 1, and values in between use 10^(dB/20), so -6 gives about 0.501 and -20 gives
        /// 0.1.
        /// </summary>
        bool SetVolumedB(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 1) return false;

            // The value must be returned to the user in the range -60 (silence) to 0 (Full)

            float TVolume = 1f;
            double tmpVol = XmlConvert.ToDouble(param[2]);

            if (tmpVol < -60) TVolume = 0.0f;
            else if (tmpVol > 0.0f) TVolume = 1f;
            else TVolume = (float)Utils.DBToLevel(tmpVol, 1.0);

            gdEventInfo = new List<string> { Name, "ResVolume" };
            gdEventInfo.Add(XmlConvert.ToString(TVolume));
            if (TVolume < 0.0f || TVolume > 1f)  // Wertebereich 0 - 1.0F
            {
                string strano = "Unzulässiger Lautstärkewert, Wertebereich 0 - 1.0F";
                strano = iSObjects.Net.Slash.QSlash(strano);
                OnEvent("Nack/" + strano);
                return false;
            }

            TrackVolume = TVolume;

            if (_output != 0)
            {
                Bass.BASS_ChannelSetAttribute(_sourceStream, BASSAttribute.BASS_ATTRIB_VOL, TVolume);

                if (bFromMaster == true)
                    OnGUIEvent(gdEventInfo);

                return true;
            }
            else return false;
        }

        /// <summary>
        /// With only the unit name and command it toggles; with a third entry it sets the given
        /// boolean. Muting writes 0 to the channel volume and unmuting writes TrackVolume back, so
        /// TrackVolume itself never changes here, and each change is reported as ResMuteState.
        /// </summary>
        bool SetMute(List<string> param, bool bFromMaster)
        {
            gdEventInfo = new List<string>();
            gdEventInfo.Add(Name);
            gdEventInfo.Add("ResMuteState");

            if (param.Count <= 1) return false;

            else if (param.Count <= 2)
            {
                if (Muteflag == false)
                {
                    Bass.BASS_ChannelSetAttribute(_sourceStream, BASSAttribute.BASS_ATTRIB_VOL, 0.0f);
                    Muteflag = true;

                    gdEventInfo.Add(XmlConvert.ToString(Muteflag));
                    OnGUIEvent(gdEventInfo);

                    return true;
                }
                else
                {
                    Bass.BASS_ChannelSetAttribute(_sourceStream, BASSAttribute.BASS_ATTRIB_VOL, TrackVolume);
                    Muteflag = false;

                    gdEventInfo.Add(XmlConvert.ToString(Muteflag));
                    OnGUIEvent(gdEventInfo);

                    return true;
                }
            }
            else if (2 < param.Count)
            {
                bool bMute = XmlConvert.ToBoolean(param[2]);

                if (bMute == true)
                {
                    Bass.BASS_ChannelSetAttribute(_sourceStream, BASSAttribute.BASS_ATTRIB_VOL, 0.0f);
                    Muteflag = true;

                    gdEventInfo.Add(XmlConvert.ToString(Muteflag));
                    OnGUIEvent(gdEventInfo);

                    return true;
                }
                else
                {
                    Bass.BASS_ChannelSetAttribute(_sourceStream, BASSAttribute.BASS_ATTRIB_VOL, TrackVolume);
                    Muteflag = false;

                    gdEventInfo.Add(XmlConvert.ToString(Muteflag));
                    OnGUIEvent(gdEventInfo);

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// From a client, param[2] is a timecode converted to whole seconds and then to
        /// milliseconds, so 2 s becomes 2000; from Load it is already in milliseconds. A -1 from
        /// the timecode parser marks bad input and is left unscaled so the check below catches it.
        /// </summary>
        bool SetFadeInTime(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 0) return false;

            int tc;
            if (bFromMaster)
            {
                tc = TC_Functions.Timecode2Time((int)fps, param[2]);
                if (tc != -1) tc *= 1000;
            }
            else
            {
                tc = XmlConvert.ToInt32(param[2]);
            }

            if (tc == -1)
            {
                string strano = "Unzulässige Zeiteingabe | Player, SetPosition";
                strano = iSObjects.Net.Slash.QSlash(strano);
                OnEvent("Nack/" + strano);
                return false;
            }
            FadeInTime = tc;

            return true;
        }

        /// <summary>
        /// Toggles when no argument follows the command name. ToLower is needed because
        /// XmlConvert.ToBoolean accepts only lowercase "true" and "false" or "1" and "0", so "TRUE"
        /// would throw.
        /// </summary>
        bool SetFadeInFlag(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 0) return false;

            if (param.Count <= 2)
                FadeInFlag = !FadeInFlag;
            else
                FadeInFlag = XmlConvert.ToBoolean(param[2].ToLower());

            return true;
        }

        bool SetTrackUpdate(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 0) return false;

            if (param.Count <= 2)
                TrackUpdate = !TrackUpdate;
            else
                TrackUpdate = XmlConvert.ToBoolean(param[2].ToLower());

            return true;
        }

        /// <summary>
        /// Stores and reports the pan value without a range check, then applies it to an open
        /// source; with no source it is only stored, and streamIt applies it to the next stream.
        /// </summary>
        bool SetBalance(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 0) return false;

            float fBalance = XmlConvert.ToSingle(param[2]);

            gdEventInfo = new List<string> { Name, "ResBalance" };
            gdEventInfo.Add(XmlConvert.ToString(fBalance));

            TrackBalance = fBalance;
            if (bFromMaster)
                OnGUIEvent(gdEventInfo);


            if (_sourceStream != 0)
            {
                if (Bass.BASS_ChannelSetAttribute(_sourceStream, BASSAttribute.BASS_ATTRIB_PAN, fBalance) == false)
                    return false;
                else return true;
            }
            return true;
        }

        /// <summary>
        /// Attaches or removes the BASS_FX damp effect on the current source, toggling with no
        /// argument and setting with one. BASS_FX_GetVersion is called first so the BASS_FX add-on
        /// is loaded before its effect type is used, and the hard preset aims at full level with
        /// fTarget 1. The effect belongs to the current source only, so a newly opened stream
        /// starts without it.
        /// </summary>
        bool SetNormalize(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 1) return false;

            else if (param.Count <= 2)
            {
                Normalizeflag = !Normalizeflag;
                if (Normalizeflag == true)
                {
                    BassFx.BASS_FX_GetVersion();
                    _damp.Preset_Hard();
                    _damp.fTarget = 1f;
                    _dampFX = Bass.BASS_ChannelSetFX(_sourceStream, BASSFXType.BASS_FX_BFX_DAMP, 0);
                    Bass.BASS_FXSetParameters(_dampFX, _damp);
                }

                if (Normalizeflag == false)
                {
                    Bass.BASS_ChannelRemoveFX(_sourceStream, _dampFX);
                    _dampFX = 0;
                }

                gdEventInfo = new List<string> { Name, "ResNormalisation" };
                gdEventInfo.Add(XmlConvert.ToString(Normalizeflag));
                OnGUIEvent(gdEventInfo);

                return true;
            }
            else if (2 < param.Count)
            {
                bool bNormalize = XmlConvert.ToBoolean(param[2]);
                Normalizeflag = bNormalize;
                if (Normalizeflag == true)
                {
                    BassFx.BASS_FX_GetVersion();
                    _damp.Preset_Hard();
                    _damp.fTarget = 1f;
                    _dampFX = Bass.BASS_ChannelSetFX(_sourceStream, BASSFXType.BASS_FX_BFX_DAMP, 3);
                    Bass.BASS_FXSetParameters(_dampFX, _damp);
                }

                if (Normalizeflag == false)
                {
                    Bass.BASS_ChannelRemoveFX(_sourceStream, _dampFX);
                    _dampFX = 0;
                }
                gdEventInfo = new List<string> { Name, "ResNormalisation" };
                gdEventInfo.Add(XmlConvert.ToString(Normalizeflag));
                OnGUIEvent(gdEventInfo);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts either a plain number of milliseconds or, when that fails to parse, a timecode
        /// in seconds. A client position counts across the whole playlist: with entries of 60 s and
        /// 40 s, 75 s selects the second entry and seeks 15 s into it. Called from streamIt, it is
        /// a position within the current stream.
        /// </summary>
        bool SetPos(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 0)
            {
                string strano = "Unzulässige Kommandostruktur";
                strano = iSObjects.Net.Slash.QSlash(strano);
                OnEvent("Nack/" + strano);
                return false;
            }

            double tim = 0;
            try
            {
                tim = XmlConvert.ToDouble(param[2]);
                // For example, "90000" becomes 90 s.
                tim = tim / 1000;
            }
            catch
            {
                tim = TC_Functions.Timecode2Time((int)fps, param[2]);
            }

            if (tim == -1)
            {
                string strano = "Unzulässige Zeiteingabe | Player, SetPosition";
                strano = iSObjects.Net.Slash.QSlash(strano);
                OnEvent("Nack/" + strano);
                return false;
            }

            double PlayListInSec = 0;
            for (int idx = 0; idx < Trklist.Count; idx++)
            {
                // Entry lengths are stored in milliseconds, hence the division by 1000.
                PlayListInSec = (PlayListInSec + (Trklist[idx].Length / 1000));
            }

            // support LOOP 
            if (tim > PlayListInSec)
            { // Loop or Continue and the wanted position is beyond the playlist
                // Positions past the total wrap around: with 100 s in all, 250 s becomes 250 - 100
                // * 2 = 50 s.
                tim = tim - (PlayListInSec * (int)(tim / PlayListInSec));
            }

            long StreamLength = 0;
            StreamLength = Bass.BASS_ChannelGetLength(_sourceStream);

            if (bFromMaster)
            {
                double TrackCumulativeInSec = 0;
                for (int idx = 0; idx <= (Trklist.Count); idx++)
                {
                    TrackCumulativeInSec = (TrackCumulativeInSec + (Trklist[idx].Length / 1000));
                    if (TrackCumulativeInSec >= tim)
                    {
                        streamIt(idx);

                        double BorderInSec = (TrackCumulativeInSec - (Trklist[idx].Length / 1000));
                        tim = tim - BorderInSec;
                        break;
                    }
                }
            }

            // The byte position is compared with the stream length, so a seek before the start or
            // past the end is refused with a Nack.
            long pos = Bass.BASS_ChannelSeconds2Bytes(_sourceStream, tim);

            if (pos < 0 || pos >= StreamLength)
            {
                string strano = "Unzulässige Zeit, kleiner null oder größer Tracklänge | Player, SetPosition";
                strano = iSObjects.Net.Slash.QSlash(strano);
                OnEvent("Nack/" + strano);
                return false;
            }

            Bass.BASS_ChannelSetPosition(_sourceStream, pos);
            InternalReset();

            return true;
        }

        #endregion

        #region Ablaufsteuerung

        #region FadeOut
        /// <summary>
        /// Slides the source volume down over the timecode in param[2], converted from seconds to
        /// the milliseconds BASS takes, and registers a slide sync that fires when the slide
        /// completes and runs FadeEndSync. The GUI is told volume 0 at once, before the fade has
        /// finished.
        /// </summary>
        bool FadeOut(List<string> param, bool bFromMaster)
        {
            // Support FadeOut on the fly on each stream
            _endFadeOutSync = Bass.BASS_ChannelSetSync(_sourceStream, BASSSync.BASS_SYNC_SLIDE, 0, _endFadeOutProc, IntPtr.Zero);

            int tc = TC_Functions.Timecode2Time((int)fps, param[2]);
            tc *= 1000;

            Bass.BASS_ChannelSlideAttribute(_sourceStream, BASSAttribute.BASS_ATTRIB_VOL, -2, tc);
            OnGUIEvent(new List<string>() { Name, "ResVolume", XmlConvert.ToString(0) });
            return true;
        }

        /// <summary>
        /// Runs on a BASS thread when a volume slide ends. A slide sync fires for any completed
        /// slide on the channel, so it removes itself first to act only once. It reports TrackEnd
        /// and Stop and rewinds the source to its start. It sets TrackVolume to 0, so unmute and
        /// the next stream also stay silent until a volume command.
        /// </summary>
        void FadeEndSync(int handle, int channel, int data, IntPtr user)
        {
            Bass.BASS_ChannelRemoveSync(_sourceStream, _endFadeOutSync);
            _endFadeOutSync = 0;
            OnEvent("TrackEnd");

            State = "Stop";

            gdEventInfo = new List<string> { Name, "ResState" };
            gdEventInfo.Add(State);
            OnGUIEvent(gdEventInfo);

            TrackVolume = 0.0f;
            Bass.BASS_ChannelSetPosition(_sourceStream, 0);
        }
        #endregion

        #region FadeTo
        /// <summary>
        /// param[2] is the fade time as a timecode and param[3] the target in percent, so 50 with a
        /// 3 s timecode slides to 0.5 over 3000 ms. TrackVolume takes the target at once, so an
        /// unmute or a new stream during the slide uses the final value.
        /// </summary>
        bool FadeTo(List<string> param, bool bFromMaster)
        {
            int tc = TC_Functions.Timecode2Time((int)fps, param[2]);

            float volint = XmlConvert.ToSingle(param[3]) / 100; // Volume in 0.0 - 1.0
            tc *= 1000;

            OnGUIEvent(new List<string>() { Name, "ResVolume", XmlConvert.ToString(volint) });

            Bass.BASS_ChannelSlideAttribute(_sourceStream, BASSAttribute.BASS_ATTRIB_VOL, volint, tc);
            TrackVolume = volint;
            return true;
        }
        #endregion

        #region FadeToFloat
        /// <summary>
        /// Same as FadeTo, with the target already given in the 0 to 1 range.
        /// </summary>
        bool FadeToFloat(List<string> param, bool bFromMaster)
        {

            int tc = TC_Functions.Timecode2Time((int)fps, param[2]);

            float volint = XmlConvert.ToSingle(param[3]);
            tc *= 1000;

            OnGUIEvent(new List<string>() { Name, "ResVolume", XmlConvert.ToString(volint) });

            Bass.BASS_ChannelSlideAttribute(_sourceStream, BASSAttribute.BASS_ATTRIB_VOL, volint, tc);
            TrackVolume = volint;
            return true;
        }
        #endregion
        #endregion

        #region API /Socketclientsteuerung

        #region Playlist - Editing

        /// <summary>
        /// Appends an entry from param[2] and, when four entries are given, an alias from param[3];
        /// each is unquoted with QDeSlash and used raw if that throws. An alias already in the list
        /// is refused with a Nack, while an entry without an alias is not checked. Length starts at
        /// 0 until streamIt opens the entry.
        /// </summary>
        bool AddFile(List<string> param, bool bFromMaster)
        {
            string alias = string.Empty;
            if (param.Count <= 0) return false;

            string url = "";
            try
            {
                url = Slash.QDeSlash(param[2]);
            }
            catch
            {
                url = param[2];
            }
            if (param.Count == 4)
            {
                try
                {
                    alias = Slash.QDeSlash(param[3]);
                }
                catch
                {
                    alias = param[3];
                }
                if (Trklist.FirstOrDefault(s => s.Alias.Equals(alias)) != null)
                {
                    OnEvent("Nack/" + Slash.QSlash("Alias already defined"));
                    return false;
                }
            }

            WebStreamEntry n = new WebStreamEntry(url, alias);
            n.Length = 0;

            Trklist.Add(n);

            gdEventInfo = new List<string>() { Name, "ResAddToPlaylist" };
            gdEventInfo.Add(url);
            gdEventInfo.Add(alias);
            OnGUIEvent(gdEventInfo);
            return true;
        }

        /// <summary>
        /// Stops first so no source refers into the list, then clears it under the lock so a
        /// pending worker sees Count 0 and discards its stream.
        /// </summary>
        bool ClearPlaylist(List<string> param, bool bFromMaster)
        {
            Stop();
            lock (_streamLock) Trklist.Clear();

            gdEventInfo = new List<string>() { Name, "ResClearPlaylist" };
            OnGUIEvent(gdEventInfo);

            return true;
        }

        /// <summary>
        /// param[2] is 1-based from a client and 0-based from internal callers; removing the entry
        /// at Trk stops playback first.
        /// </summary>
        bool RemoveFromPlaylist(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 1)
            {
                string strano = "Unzulässige Kommandostruktur";
                strano = iSObjects.Net.Slash.QSlash(strano);
                OnEvent("Nack/" + strano);
                return false;
            }

            int index = XmlConvert.ToInt32(param[2]);

            if (bFromMaster)
                index--;	// Playlist-Index beginnt zwar bei 0, im TCP/IP-API aber bei 1

            if (index < 0 || index >= Trklist.Count)
            {
                string strano = "Index nicht zulässig";
                strano = iSObjects.Net.Slash.QSlash(strano);
                OnEvent("Nack/" + strano);
                return false;
            }

            if (index == Trk) Stop();

            // Under the lock, so a worker's index check and its writes into Trklist happen
            // entirely before or entirely after the removal.
            lock (_streamLock) Trklist.RemoveAt(index);

            gdEventInfo = new List<string>() { Name, "ResRemoveFromPlaylist" };
            gdEventInfo.Add(XmlConvert.ToString(index));
            OnGUIEvent(gdEventInfo);

            return true;
        }

        /// <summary>
        /// Toggles with only name and command, sets from param[2] otherwise, and reports the new
        /// value; the flag is the tens digit of condition().
        /// </summary>
        bool LoopFlag(List<string> param, bool bFromMaster)
        {
            gdEventInfo = new List<string>();
            gdEventInfo.Add(Name);
            gdEventInfo.Add("ResLoopState");

            if (param.Count <= 1) return false;

            else if (param.Count <= 2)
            {
                Loopflag = !Loopflag;

                gdEventInfo.Add(XmlConvert.ToString(Loopflag));
                OnGUIEvent(gdEventInfo);

                return true;
            }
            else if (2 < param.Count)
            {
                bool loop = XmlConvert.ToBoolean(param[2]);

                Loopflag = loop;

                gdEventInfo.Add(XmlConvert.ToString(loop));
                OnGUIEvent(gdEventInfo);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Same pattern as LoopFlag; this flag is the hundreds digit of condition(), which decides
        /// whether a finished entry leads on to the next one.
        /// </summary>
        bool ContinueFlag(List<string> param, bool bFromMaster)
        {
            gdEventInfo = new List<string>();
            gdEventInfo.Add(Name);
            gdEventInfo.Add("ResContinueState");

            if (param.Count <= 1) return false;

            else if ((param.Count) <= 2)
            {
                Continueflag = !Continueflag;

                gdEventInfo.Add(XmlConvert.ToString(Continueflag));
                OnGUIEvent(gdEventInfo);

                return true;
            }
            else if (2 < param.Count)
            {
                bool cont = XmlConvert.ToBoolean(param[2]);

                Continueflag = cont;

                gdEventInfo.Add(XmlConvert.ToString(cont));
                OnGUIEvent(gdEventInfo);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Same pattern as LoopFlag; this flag is the units digit of condition() and takes effect
        /// when Play next builds the shuffle queue.
        /// </summary>
        bool RandomFlag(List<string> param, bool bFromMaster)
        {
            gdEventInfo = new List<string>();
            gdEventInfo.Add(Name);
            gdEventInfo.Add("ResRandomState");

            if (param.Count <= 1) return false;

            else if ((param.Count) <= 2)
            {
                Randomflag = !Randomflag;
                gdEventInfo.Add(XmlConvert.ToString(Randomflag));
                OnGUIEvent(gdEventInfo);

                return true;
            }
            else if (2 < param.Count)
            {
                bool rand = XmlConvert.ToBoolean(param[2]);

                Randomflag = rand;

                gdEventInfo.Add(XmlConvert.ToString(rand));
                OnGUIEvent(gdEventInfo);

                return true;
            }

            return false;
        }

        #endregion

        #endregion

        #region Sonstiges

        protected override double GetAbsPos()
        {
            long pos = Bass.BASS_ChannelGetPosition(_sourceStream);
            double Pos = Bass.BASS_ChannelBytes2Seconds(_sourceStream, pos);
            return Double.PositiveInfinity;
        }

        /// <summary>
        /// Rebuilds arl as a random order of playlist indices. A startno above 0 is placed first
        /// and counted, so with three entries and startno 2 the queue is 2 followed by 0 and 1 in
        /// random order, while 0 or -1 pins nothing. Each draw is retried until it hits an index
        /// not yet in the queue, so every index ends up in the queue once.
        /// </summary>
        bool RandomPlayList(int startno)
        {
            int rn = 0;
            int limit = 0;
            //Arraysize = Anzahl der Einträge in der Playliste,

            // Reset
            arl.Clear();

            // Ist ein Titel voreingestellt?
            limit = Trklist.Count;
            if (startno > 0)
            {
                arl.Add(startno); limit--;
            }
            var rnd = new Random();
            for (int i = 0; i < limit; i++)
            {
                rn = rnd.Next(0, Trklist.Count);

                // Arrayposition bereits belegt
                if (arl.Contains(rn) == true)
                {
                    i--;
                    continue;
                }
                else arl.Add(rn);
            }
            return true;
        }

        int RandomIt()
        {
            var rnd = new Random();
            int rn;
            rn = rnd.Next(0, Trklist.Count);
            return rn;
        }

        /// <summary>
        /// BASS calls this on its own thread when the source reaches its end. It removes the end
        /// sync and hands the follow-up to a delegate started with BeginInvoke, so Stop or
        /// streamIt, which free and replace the source, run outside this callback.
        /// </summary>
        void EndSync(int handle, int channel, int data, IntPtr user)
        {
            Bass.BASS_ChannelRemoveSync(_sourceStream, _endTrackSync);
            _endTrackSync = 0;

            ExecEndSyncCallback callback = new ExecEndSyncCallback(ExecEndSync);
            callback.BeginInvoke(EndAsyncEndSync, callback);
        }

        delegate void ExecEndSyncCallback();
        /// <summary>
        /// Reports TrackEnd, then stops when neither Continue nor Loop is set (codes 0 and 1);
        /// otherwise Nexttrack picks the next entry, which for Loop alone replays the same one.
        /// </summary>
        void ExecEndSync()
        {
            OnEvent("TrackEnd");

            switch (condition())
            {
                case 000: Stop(); break;
                case 001: Stop(); break;
                case 010: Nexttrack(null, false); break;
                case 011: Nexttrack(null, false); break;
                case 100: Nexttrack(null, false); break;
                case 101: Nexttrack(null, false); break;
                case 110: Nexttrack(null, false); break;
                case 111: Nexttrack(null, false); break;
                default: break;
            }
        }

        /// <summary>
        /// Completes the asynchronous call; EndInvoke rethrows any exception raised inside
        /// ExecEndSync.
        /// </summary>
        void EndAsyncEndSync(IAsyncResult ar)
        {
            ((ExecEndSyncCallback)ar.AsyncState).EndInvoke(ar);
        }


        #region Updatefunction

        /// <summary>
        /// Sends the source position in milliseconds to the GUI as ResActTime, so 1.5 s is sent as
        /// 1500. Nothing is sent while idle or once the source has stopped.
        /// </summary>
        protected override void GUIUpdate(object state)
        {
            //Power off? Nothing to do....
            if (!playing || _sourceStream == 0) return;

            if (Bass.BASS_ChannelIsActive(_sourceStream) == BASSActive.BASS_ACTIVE_STOPPED)
                return;

            // the position from the file needs to be continuous for a visible time code
            long pos = Bass.BASS_ChannelGetPosition(_sourceStream);

            gdEventInfo = new List<string> { Name, "ResActTime", "0.0" };

            double tim = Bass.BASS_ChannelBytes2Seconds(_sourceStream, pos) * 1000;

            gdEventInfo[2] = XmlConvert.ToString(tim);
            OnGUIDataEvent(gdEventInfo);
        }
        #endregion

        #region Assistenten

        /// <summary>
        /// Packs the three flags into one decimal number: Continue is the hundreds digit, Loop the
        /// tens and Random the units. Continue with Random but no Loop gives 101, and Loop alone
        /// gives 10.
        /// </summary>
        int condition()
        {
            int ret;

            if (Continueflag == true)
                if (Loopflag == true)
                    if (Randomflag == true)
                        ret = 111;
                    else
                        ret = 110;
                else
                    if (Randomflag == true)
                    ret = 101;
                else
                    ret = 100;
            else
                if (Loopflag == true)
                if (Randomflag == true)
                    ret = 011;
                else
                    ret = 010;
            else
                    if (Randomflag == true)
                ret = 001;
            else
                ret = 000;


            return ret;
        }

        /// <summary>
        /// Replays the configuration to the GUI: one ResAddToPlaylist per entry, then the entry at
        /// Trk as ResTrack in the same layout streamIt uses, then volume, balance, mute and state.
        /// </summary>
        bool GetConfig(List<string> param, bool bFromMaster)
        {
            for (int j = 0; j < (Trklist.Count); j++)
            {
                gdEventInfo = new List<string>() { Name, "ResAddToPlaylist" };
                gdEventInfo.Add(Trklist[j].Address);
                gdEventInfo.Add(Trklist[j].Alias);
                OnGUIEvent(gdEventInfo);
            }
            if (Trklist.Count > 0 && Trk < Trklist.Count && Trk >= 0)
            {
                gdEventInfo = new List<string>() { Name, "ResTrack" };

                gdEventInfo.Add("0"); //TestCenter: Volume als Index
                gdEventInfo.Add(XmlConvert.ToString(Trk + 1));
                gdEventInfo.Add(Trklist[Trk].Address);
                gdEventInfo.Add(Trklist[Trk].Alias);
                gdEventInfo.Add(XmlConvert.ToString(Trklist[Trk].Length));
                gdEventInfo.Add(Trklist[Trk].Album);
                gdEventInfo.Add(Trklist[Trk].Artist);
                gdEventInfo.Add(Trklist[Trk].Comment);
                gdEventInfo.Add(Trklist[Trk].Title);

                OnGUIEvent(gdEventInfo);
            }

            gdEventInfo = new List<string>() { Name, "ResVolume" };
            gdEventInfo.Add(XmlConvert.ToString(TrackVolume));
            OnGUIEvent(gdEventInfo);

            gdEventInfo = new List<string>() { Name, "ResBalance" };
            gdEventInfo.Add(XmlConvert.ToString(TrackBalance));
            OnGUIEvent(gdEventInfo);

            gdEventInfo = new List<string>() { Name, "ResMuteState" };
            gdEventInfo.Add(XmlConvert.ToString(Muteflag));
            OnGUIEvent(gdEventInfo);

            gdEventInfo = new List<string>() { Name, "ResState" };
            gdEventInfo.Add(State);
            OnGUIEvent(gdEventInfo);


            return true;
        }
        #endregion

        #endregion
    }
}
