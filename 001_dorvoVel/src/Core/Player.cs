/*
 * Runs a playlist audio player unit: it decodes one file or CD track at a time through BASS and
 * feeds it into a float mixer, whose output is exposed either as one mono pin or as separate left
 * and right split pins. Commands arrive as parameter lists (unit name, command, then arguments)
 * and go to private handlers, which answer through OnEvent strings and GUI lists. Playback moves
 * through streamIt, which opens a stream and adds it to the mixer, while Stop frees it. An
 * end-of-track sync chains into Nexttrack, whose choice depends on the continue, loop and random
 * flags. TrklistLock guards the track list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using dorvoVel.ASEventArgs;

using Un4seen.Bass;
using Un4seen.Bass.AddOn.Cd;
using Un4seen.Bass.AddOn.Fx;
using Un4seen.Bass.AddOn.Mix;
using Un4seen.Bass.AddOn.Tags;
using System.Xml;
using System.IO;
using System.Threading;
using iSObjects.Net;
using System.Globalization;

namespace dorvoVel.Core
{
	class Player:BasePlayerUnit,IMTCReader
	{
		/// <summary>
		/// Mixer sample rate in Hz; the constructor overwrites this default with its samplerate
		/// argument before the mixer is created.
		/// </summary>
		int _samplerate=48000;//sample rate
		/// <summary>
		/// _output is the mixer handle; _outputL and _outputR are split streams taken from it when
		/// the unit has two outputs, and they stay 0 in mono mode.
		/// </summary>
		int _output;
		int _outputL;
		int _outputR;
		/// <summary>
		/// Decoding stream of the track now loaded, 0 when none is. Stop removes it from the mixer
		/// and frees it, and most Bass calls in the command handlers act on this handle.
		/// </summary>
		int _sourceStream;

		/// <summary>
		/// The SYNCPROC delegates are held in fields so they stay reachable while BASS may still
		/// call them; a delegate passed only as a temporary could be garbage-collected while native
		/// code holds its pointer.
		/// </summary>
		SYNCPROC _endTrackProc;
		/// <summary>
		/// Handle of the end-of-track sync that streamIt registers; EndSync removes it and resets
		/// it to 0.
		/// </summary>
		int _endTrackSync;
		SYNCPROC _endFadeOutProc;
		int _endFadeOutSync;
        /// <summary>
        /// Parameter block for the damp effect used for normalisation; streamIt and SetNormalize
        /// reuse it, loading the hard preset and a target of 1 each time before applying it.
        /// </summary>
        BASS_BFX_DAMP _damp = new BASS_BFX_DAMP();

		BASS_DX8_COMPRESSOR _comp = new BASS_DX8_COMPRESSOR();

        BASS_BFX_VOLUME _vol = new BASS_BFX_VOLUME();

		/// <summary>
		/// Index of the track streamIt last tried to open, 0-based. It is set before streamIt's
		/// range check, so it can point past the list, which is why GetCurrentTrack, GetLength and
		/// SetCurrentTrackPosition compare it with Trklist.Count before indexing.
		/// </summary>
		int Trackindex;                //Trackindex
		string Audiopfad = "";           // Audiopath

		//Playlist

		object TrklistLock = new object(); //Lock für Zugriffe auf die Trackliste
		/// <summary>
		/// Playlist entries in play order; reads and writes of this list are wrapped in lock
		/// (TrklistLock).
		/// </summary>
		List<TrkInfo> Trklist = new List<TrkInfo>();
		/// <summary>
		/// Shuffled play order built by RandomPlayList. The random modes take and remove its first
		/// element for each track, so an empty list marks the end of a shuffled pass.
		/// </summary>
		List<int> arl = new List<int>();
		/// <summary>
		/// Playlist cursor (0-based) that Play, Nexttrack, Lasttrack and RemoveFromPlaylist move to
		/// choose the index handed to streamIt.
		/// </summary>
		int Trk;
		string[] pl;
		string fileloc;
		//Random
		Random rnd = new Random(System.DateTime.Now.GetHashCode());

		//Flags
		private bool randomflag = false;
		/// <summary>
		/// Defaults at construction are loop and continue on, random and pause off; ClearParameter
		/// later resets all of these to false instead.
		/// </summary>
		private bool loopflag = true;
		private bool continueflag = true;
		private bool pauseflag = false;

        //Lautstärke
        private float trackVolume = 1.0f;
        //Balance/Windows Stereo-Mixer Balance (-1..0..1)
        private float trackBalance;
        //fadeInTime
        private int fadeInTime;
        //fadInFlag
        private bool fadeInFlag = false;

        /// <summary>
        /// When true, streamIt raises a NewTrack event with the 1-based index and file name each
        /// time a track starts.
        /// </summary>
        private bool trackUpdate = false;

		//Muteflag
		private bool muteflag = false;
		//Normalizeflag
		private bool normalizeflag = false;

		//State
		string _state = "Stop";

		//Result-Listen
		List<string> GDUVolume;
        List<string> GDUBalance;
		List<string> GDUState;
		List<string> GDULoopState;
		List<string> GDUContinueState;
		List<string> GDURandomState;
		List<string> GDUMuteState;
		List<string> GDUAudiopath;
		List<string> GDUTrack;
		List<string> GDUActTime;
		List<string> GDUNormalize;
		List<string> ResAddToPlaylist;


        private bool Randomflag
		{
            get { return randomflag; }
            set { randomflag = value; }
		}
        private bool Loopflag
		{
            get { return loopflag; }
            set { loopflag = value; }
		}
        private bool Continueflag
		{
            get { return continueflag; }
            set { continueflag = value; }
		}
        private bool Pauseflag
		{
            get { return pauseflag; }
            set { pauseflag = value; }
		}

        private float TrackVolume
        {
            get { return trackVolume; }
            set { trackVolume = value; }
        }


        private float TrackBalance
        {
            get { return trackBalance; }
            set { trackBalance = value; }
        }

        private int FadeInTime
        {
            get { return fadeInTime; }
            set { fadeInTime = value; }
        }

        private bool FadeInFlag
        {
            get { return fadeInFlag; }
            set { fadeInFlag = value; }
        }
        private bool TrackUpdate
        {
            get { return trackUpdate; }
            set { trackUpdate = value; }
        }

        private bool Muteflag
        {
            get { return muteflag; }
            set { muteflag = value; }
        }
        private bool Normalizeflag
        {
            get { return normalizeflag; }
            set { normalizeflag = value; }
        }

        private string State
        {
            get { return _state; }
            set { _state = value; }
        }

        /// <summary>
        /// Handle of the damp effect attached to the current source; SetNormalize removes the
        /// effect through this handle and zeroes it when normalisation is switched off.
        /// </summary>
        int _dampFX;
		#region "Constructor"
        /// <summary>
        /// Builds the mixer and its output pins, then registers commands and events, and creates
        /// the sync callbacks once. No track stream exists until streamIt runs.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal Player(string name, int samplerate, int numChans, int fps)
			: base(name,(uint)fps)
		{
			_samplerate = samplerate;
			// GDUActTime is a reusable GUI data list. Slot 0 holds the unit name, which RenameTo
			// keeps current, and slot 1 holds the result key. Slot 2 is added empty here and is
			// overwritten with the playback position on each GUIUpdate.
			GDUActTime = new List<string>()
					{
						Name,
						"ResActTime"
					};
			GDUActTime.Add("");
			// The player only produces audio, so it has no input pins; numChans of 1 gives one
			// output and any other value gives two.
			CountOfInputs = 0;
			if (numChans == 1)
				CountOfOutputs = 1;
			else
				CountOfOutputs = 2;
			Type = "Player";

			// The mixer is a decoding float stream, so it is only read by the pins and never
			// played directly. BASS_MIXER_RESUME lets a stalled mixer resume when a new source is
			// added after the previous one ended.
			_output = BassMix.BASS_Mixer_StreamCreate(_samplerate, CountOfOutputs, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_MIXER_RESUME | BASSFlag.BASS_STREAM_DECODE);
			Bass.BASS_ErrorGetCode();

			if (CountOfOutputs > 1)
			{
				try
				{
					// Each split stream takes one mixer channel through its channel map, with -1
					// ending the map: {0,-1} gives the left channel and {1,-1} the right, each as
					// a separate mono output.
					_outputL = BassMix.BASS_Split_StreamCreate(_output, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE, new int[] { 0, -1 });
					_outputR = BassMix.BASS_Split_StreamCreate(_output, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE, new int[] { 1, -1 });

				}
				catch
				{
					throw new Exception("BassFehler im Player");
				}
                // Pins are numbered from 1, so output 1 carries the left split and output 2 the
                // right.
                for (var c = 0; c < CountOfOutputs; c++)
				{
					if (c == 0)
					{
						Streams.Add(new PinHandle(Name,c + 1, PinTyp.Out,_outputL));
					}
					if (c == 1)
					{
						Streams.Add(new PinHandle(Name,c + 1, PinTyp.Out,_outputR));
					}
				}
			}
			else
			{
				// In mono mode the mixer itself is the single output pin, with no split stream.
				Streams.Add(new PinHandle(Name,1, PinTyp.Out,_output));
			}
			AddCommands();
			AddEvents();
			FadeInFlag = false;
			TrackUpdate = false;

			_endTrackProc = new SYNCPROC(EndSync);
			_endFadeOutProc = new SYNCPROC(FadeEndSync);
		}
		#endregion
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal override void RenameTo(string newName)
		{
			base.RenameTo(newName);
			// Only slot 0 of the cached position list carries the name, so it must be refreshed
			// after a rename, or position updates would keep going out under the old name.
			GDUActTime[0] = Name;
		}

        /// <summary>
        /// Registers each command name with its argument pattern, help text and handler. Names such
        /// as AddToPlaylist, Play and SetMute appear more than once with different patterns but
        /// share one handler, which tells the variants apart by param.Count.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		#region "Befehlsanknüpfung"
		private  void AddCommands()
		{
			// Destroy-Kommando
			Commands.Add(new ASCommand(null,"Destroy", "", "Zerstört den Player", false, new MLCommandHandler(Player_Destroy)));

			Commands.Add(new ASCommand(null,"AddToPlaylist", "/[STRING]",ResManager.GetCmdHelp("Player_AddToPlaylist"),true,new MLCommandHandler(AddFile)));
			Commands.Add(new ASCommand(null,"AddToPlaylist", "/[STRING]/[STRING]",ResManager.GetCmdHelp("Player_AddToPlaylist2"),true,new MLCommandHandler(AddFile)));

			Commands.Add(new ASCommand(null,"AddToPlaylistFast", "/[STRING]", ResManager.GetCmdHelp("Player_AddToPlaylistFast"), true, new MLCommandHandler(AddFileFast)));
			Commands.Add(new ASCommand(null, "AddToPlaylistFast", "/[STRING]/[STRING]", ResManager.GetCmdHelp("Player_AddToPlaylistFast2"), true, new MLCommandHandler(AddFileFast)));

			Commands.Add(new ASCommand(null, "ClearPlaylist", "", ResManager.GetCmdHelp("Player_ClearPlaylist"), true, new MLCommandHandler(ClearPlaylist)));

			Commands.Add(new ASCommand(null, "FadeOut", "/[TIMECODE]", ResManager.GetCmdHelp("Player_FadeOut"), true, new MLCommandHandler(FadeOut)));

			Commands.Add(new ASCommand(null, "FadeTo", "/[TIMECODE]/[INTEGER]", ResManager.GetCmdHelp("Player_FadeTo"), true, new MLCommandHandler(FadeTo)));
			Commands.Add(new ASCommand(null, "FadeToF", "/[TIMECODE]/[FLOAT]", ResManager.GetCmdHelp("Player_FadeToF"), true, new MLCommandHandler(FadeToFloat)));

			Commands.Add(new ASCommand(null, "GetAudiopath", "", ResManager.GetCmdHelp("Player_GetAudiopath"), true, new MLCommandHandler(GetAudioPath)));
			Commands.Add(new ASCommand(null,"GetBalance", "", ResManager.GetCmdHelp("Player_GetBalance"), true, new MLCommandHandler(GetBalance)));
			Commands.Add(new ASCommand(null, "GetConfig", "", "", false, new MLCommandHandler(GetConfig)));
			Commands.Add(new ASCommand(null, "GetContinueFlag", "", ResManager.GetCmdHelp("Player_GetContinueFlag"), true, new MLCommandHandler(GetContinueFlag)));
			Commands.Add(new ASCommand(null,"GetCurrentTrackname", "", ResManager.GetCmdHelp("Player_GetCurrentTrackname"), true, new MLCommandHandler(GetCurrentTrack)));
			Commands.Add(new ASCommand(null, "GetIDCurrentTrack", "", ResManager.GetCmdHelp("Player_GetCurrentIDTrack"), true, new MLCommandHandler(GetIDCurrentTrack)));
			Commands.Add(new ASCommand(null, "GetCurrentListIndex", "", ResManager.GetCmdHelp("Player_GetCurrentListIndex"), true, new MLCommandHandler(GetCurrentListIndex)));
			Commands.Add(new ASCommand(null, "GetFileLength", "/[STRING]", ResManager.GetCmdHelp("Player_GetFileLength"), true, new MLCommandHandler(GetFileLength)));
			Commands.Add(new ASCommand(null, "GetFadeInTime", "", ResManager.GetCmdHelp("Player_GetFadeInTime"), true, new MLCommandHandler(GetFadeInTime)));
			Commands.Add(new ASCommand(null, "GetFadeInFlag", "", ResManager.GetCmdHelp("Player_GetFadeInFlag"), true, new MLCommandHandler(GetFadeInFlag)));
			Commands.Add(new ASCommand(null, "GetLength", "", ResManager.GetCmdHelp("Player_GetLength"), true, new MLCommandHandler(GetLength)));
			Commands.Add(new ASCommand(null, "GetLoopFlag", "", ResManager.GetCmdHelp("Player_GetLoopFlag"), true, new MLCommandHandler(GetLoopFlag)));
			Commands.Add(new ASCommand(null, "GetMute", "", ResManager.GetCmdHelp("Gen_GetSingleMute"), true, new MLCommandHandler(GetMute)));
			Commands.Add(new ASCommand(null,"GetNormalizationFlag", "", ResManager.GetCmdHelp("Player_GetNormalizationFlag"), true, new MLCommandHandler(GetNormalizationFlag)));
			Commands.Add(new ASCommand(null,"GetAllTracks","",ResManager.GetCmdHelp("Player_GetAllTracks"),true,new MLCommandHandler(GetPlaylist)));
            Commands.Add(new ASCommand(null, "GetAllTracksWithIndex", "", ResManager.GetCmdHelp("Player_GetAllTracks"), true, new MLCommandHandler(GetPlaylistIndexed)));
			Commands.Add(new ASCommand(null, "GetIDAllTracks", "", ResManager.GetCmdHelp("Player_GetIDAllTracks"), true, new MLCommandHandler(GetPlaylistID)));
			Commands.Add(new ASCommand(null, "GetPlaylistEntry", "/[INTEGER]", ResManager.GetCmdHelp("Player_GetPlaylistEntry"), true, new MLCommandHandler(GetPlaylistEntry)));
			Commands.Add(new ASCommand(null, "GetPlaylistLength", "", ResManager.GetCmdHelp("Player_GetPlaylistLength"), true, new MLCommandHandler(GetPlaylistLength)));
			Commands.Add(new ASCommand(null, "GetPos", "", ResManager.GetCmdHelp("Player_GetPos"), true, new MLCommandHandler(GetPos)));
			Commands.Add(new ASCommand(null, "GetCurrentTrackPosition", "", ResManager.GetCmdHelp("Player_GetPos"), true, new MLCommandHandler(GetCurrentTrackPosition)));
			Commands.Add(new ASCommand(null, "GetPlaylistPosition", "", ResManager.GetCmdHelp("Player_GetPos"), true, new MLCommandHandler(GetPlaylistPosition)));
			Commands.Add(new ASCommand(null,"GetRandomFlag", "", ResManager.GetCmdHelp("Player_GetRandomFlag"), true, new MLCommandHandler(GetRandomFlag)));
			Commands.Add(new ASCommand(null, "GetState", "", ResManager.GetCmdHelp("Player_GetState"), true, new MLCommandHandler(GetState)));
			Commands.Add(new ASCommand(null, "GetVolume", "", ResManager.GetCmdHelp("Gen_GetSingleVolume"), true, new MLCommandHandler(GetVolume)));
			Commands.Add(new ASCommand(null, "GetVolumePercentage", "", ResManager.GetCmdHelp("Gen_GetSingleVolume"), true, new MLCommandHandler(GetVolumePercentage)));
			Commands.Add(new ASCommand(null, "GetVolumedB", "", ResManager.GetCmdHelp("Gen_GetSingleVolumedB"), true, new MLCommandHandler(GetVolumedB)));

			Commands.Add(new ASCommand(null,"InsertIntoPlaylist", "/[STRING]/[INTEGER]",ResManager.GetCmdHelp("Player_InsertIntoPlaylist"),true, new MLCommandHandler(InsertFile)));
			Commands.Add(new ASCommand(null, "InsertIntoPlaylist", "/[STRING]/[INTEGER]/[STRING]", ResManager.GetCmdHelp("Player_InsertIntoPlaylist2"), true, new MLCommandHandler(InsertFile)));

			Commands.Add(new ASCommand(null,"InsertIntoPlaylistFast", "/[STRING]/[INTEGER]",ResManager.GetCmdHelp("Player_InsertIntoPlaylistFast"),true,new MLCommandHandler(InsertFileFast)));
			Commands.Add(new ASCommand(null, "InsertIntoPlaylistFast", "/[STRING]/[INTEGER]/[STRING]", ResManager.GetCmdHelp("Player_InsertIntoPlaylistFast2"), true, new MLCommandHandler(InsertFileFast)));

			Commands.Add(new ASCommand(null, "LastTrack", "", ResManager.GetCmdHelp("Player_LastTrack"), true, new MLCommandHandler(Lasttrack)));
			Commands.Add(new ASCommand(null,"MovePlaylistFile", "/[INTEGER]/[INTEGER]",ResManager.GetCmdHelp("Player_MovePlaylistFile"),true,new MLCommandHandler(MovePlaylistFile)));
			Commands.Add(new ASCommand(null, "NextTrack", "", ResManager.GetCmdHelp("Player_NextTrack"), true, new MLCommandHandler(Nexttrack)));
			Commands.Add(new ASCommand(null, "Pause", "", ResManager.GetCmdHelp("Player_Pause"), true, new MLCommandHandler(Pause)));
			Commands.Add(new ASCommand(null, "Play", "", ResManager.GetCmdHelp("Player_Play"), true, new MLCommandHandler(Play)));
 			Commands.Add(new ASCommand(null, "Play", "/[INTEGER]", ResManager.GetCmdHelp("Player_Play2"), true, new MLCommandHandler(Play)));
			Commands.Add(new ASCommand(null, "Play", "/[INTEGER]/[TIMECODE]", ResManager.GetCmdHelp("Player_Play3"), true, new MLCommandHandler(Play)));
			Commands.Add(new ASCommand(null, "PlayFile", "/[STRING]", ResManager.GetCmdHelp("Player_PlayFile"), true, new MLCommandHandler(PlayFile)));
			Commands.Add(new ASCommand(null, "RemoveFromPlaylist", "/[INTEGER]", ResManager.GetCmdHelp("Player_RemoveFromPlaylist"), true, new MLCommandHandler(RemoveFromPlaylist)));
			Commands.Add(new ASCommand(null, "Resume", "", ResManager.GetCmdHelp("Player_Resume"), true, new MLCommandHandler(Resume)));
			Commands.Add(new ASCommand(null, "Stop", "", ResManager.GetCmdHelp("Player_Stop"), true, new MLCommandHandler(Stop)));
			Commands.Add(new ASCommand(null, "SetAudiopath", "/[STRING]", ResManager.GetCmdHelp("Player_SetAudiopath"), true, new MLCommandHandler(SetAudioPath)));
			Commands.Add(new ASCommand(null, "SetBalance", "/[FLOAT]", ResManager.GetCmdHelp("Player_SetBalance"), true, new MLCommandHandler(SetBalance)));
			Commands.Add(new ASCommand(null, "SetContinueFlag", "/[BOOL]", ResManager.GetCmdHelp("Player_SetContinueFlag"), true, new MLCommandHandler(ContinueFlag)));
			Commands.Add(new ASCommand(null, "SetLoopFlag", "/[BOOL]", ResManager.GetCmdHelp("Player_SetLoopFlag"), true, new MLCommandHandler(LoopFlag)));
			Commands.Add(new ASCommand(null, "SetMute", "/[BOOL]", ResManager.GetCmdHelp("Gen_SetSingleMute"), true, new MLCommandHandler(SetMute)));
			// SetMute with no argument and ToggleMute both reach SetMute with only two parameters,
			// which toggles the mute instead of setting it.
			Commands.Add(new ASCommand(null, "SetMute", "", ResManager.GetCmdHelp("Gen_SetSingleMuteTog"), true, new MLCommandHandler(SetMute)));
			Commands.Add(new ASCommand(null, "SetNormalisation", "/[BOOL]", ResManager.GetCmdHelp("Player_SetNormalisation"), true, new MLCommandHandler(SetNormalize)));
			Commands.Add(new ASCommand(null, "SetFadeInFlag", "/[BOOL]", ResManager.GetCmdHelp("Player_SetFadeInFlag"), true, new MLCommandHandler(SetFadeInFlag)));
			Commands.Add(new ASCommand(null, "SetFadeInTime", "/[TIMECODE]", ResManager.GetCmdHelp("Player_SetFadeInTime"), true, new MLCommandHandler(SetFadeInTime)));
			Commands.Add(new ASCommand(null, "SetTrackUpdate", "/[BOOL]", ResManager.GetCmdHelp("Player_SetFadeInTime"), true, new MLCommandHandler(SetTrackUpdate)));
			Commands.Add(new ASCommand(null, "SetPosition", "/[TIMECODE]", ResManager.GetCmdHelp("Player_SetPosition"), true, new MLCommandHandler(SetPos)));
			Commands.Add(new ASCommand(null, "SetCurrentTrackPosition", "/[TIMECODE]", ResManager.GetCmdHelp("Player_SetPosition"), true, new MLCommandHandler(SetCurrentTrackPosition)));
			Commands.Add(new ASCommand(null, "SetPlaylistPosition", "/[TIMECODE]", ResManager.GetCmdHelp("Player_SetPosition"), true, new MLCommandHandler(SetPlaylistPosition)));
			Commands.Add(new ASCommand(null, "SetRandomFlag", "/[BOOL]", ResManager.GetCmdHelp("Player_SetRandomFlag"), true, new MLCommandHandler(RandomFlag)));
			Commands.Add(new ASCommand(null, "SetVolume", "/[FLOAT]", ResManager.GetCmdHelp("Gen_SetSingleVolume"), true, new MLCommandHandler(SetVolume)));
			Commands.Add(new ASCommand(null, "SetVolumePercent", "/[INTEGER]", ResManager.GetCmdHelp("Gen_SetSingleVolume"), true, new MLCommandHandler(SetVolumePercentage)));
			Commands.Add(new ASCommand(null, "SetVolumedB", "/[FLOAT]", ResManager.GetCmdHelp("Gen_SetSingleVolumedB"), true, new MLCommandHandler(SetVolumedB)));
			Commands.Add(new ASCommand(null, "SkipBackward", "/[TIMECODE]", ResManager.GetCmdHelp("Player_SkipBackward"), true, new MLCommandHandler(SkipBackward)));
			Commands.Add(new ASCommand(null,"SkipForward", "/[TIMECODE]",ResManager.GetCmdHelp("Player_SkipForward"),true,new MLCommandHandler(SkipForward)));

			Commands.Add(new ASCommand(null, "ToggleContinueFlag", "", ResManager.GetCmdHelp("Player_ToggleContinueFlag"), true, new MLCommandHandler(ContinueFlag)));
			Commands.Add(new ASCommand(null, "ToggleLoopFlag", "", ResManager.GetCmdHelp("Player_ToggleLoopFlag"), true, new MLCommandHandler(LoopFlag)));
			Commands.Add(new ASCommand(null, "ToggleMute", "", ResManager.GetCmdHelp("Gen_SetSingleMuteTog"), true, new MLCommandHandler(SetMute)));
			Commands.Add(new ASCommand(null, "ToggleNormalisation", "", ResManager.GetCmdHelp("Player_ToggleNormalisation"), true, new MLCommandHandler(SetNormalize)));
			Commands.Add(new ASCommand(null, "ToggleRandomFlag", "", ResManager.GetCmdHelp("Player_ToggleRandomFlag"), true, new MLCommandHandler(RandomFlag)));
			Commands.Add(new ASCommand(null, "UpdateTrackInfo", "/[INTEGER]", "", false, new MLCommandHandler(UpdateTrackInfo)));
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  void AddEvents()
		{
			Events.Add(new ASEvent(null,"AudioPath", "/[STRING]",ResManager.GetEvtHelp("Player_AudioPathResp")));
			Events.Add(new ASEvent(null,"Balance", "/[FLOAT]",ResManager.GetEvtHelp("Player_BalanceResp")));
			Events.Add(new ASEvent(null,"ContinueFlag", "/[BOOL]",ResManager.GetEvtHelp("Player_ContinueFlagResp")));
			Events.Add(new ASEvent(null,"CurrentListIndex","/[INTEGER]",ResManager.GetEvtHelp("Player_CurrentListIndexResp")));
			Events.Add(new ASEvent(null,"CurrentTrack","/[STRING]/[STRING]",ResManager.GetEvtHelp("Player_CurrentTrackResp")));
			Events.Add(new ASEvent(null,"CurrentIDTrack","/[STRING]",ResManager.GetEvtHelp("Player_CurrentIDTrackResp")));
			Events.Add(new ASEvent(null,"FileLength", "/[TIMECODE]",ResManager.GetEvtHelp("Player_FileLengthResp")));
			Events.Add(new ASEvent(null,"IDAllTracksEnd", "",ResManager.GetEvtHelp("Player_GetPlayListIDEndResp")));
			Events.Add(new ASEvent(null,"IDTrack","/[STRING]/[STRING]",ResManager.GetEvtHelp("Player_PlayListIDEntryResp")));
			Events.Add(new ASEvent(null,"AllTracksEnd","",ResManager.GetEvtHelp("Player_GetPlayListEndResp")));
			Events.Add(new ASEvent(null,"Length", "/[TIMECODE]",ResManager.GetEvtHelp("Player_LengthResp")));
			Events.Add(new ASEvent(null,"ListEntryCount", "/[INTEGER]",ResManager.GetEvtHelp("Player_ListEntryCountResp")));
			Events.Add(new ASEvent(null,"LoopFlag", "/[BOOL]",ResManager.GetEvtHelp("Player_LoopFlagResp")));

			Events.Add(new ASEvent(null,"MuteState", "/[BOOL]",ResManager.GetEvtHelp("Gen_SingleMuteResp")));
			Events.Add(new ASEvent(null,"Normalisationflag", "/[BOOL]",ResManager.GetEvtHelp("Player_NormalizeResp")));
            Events.Add(new ASEvent(null, "FadeInFlag", "/[BOOL]", ResManager.GetEvtHelp("Player_FadeInFlagResp")));
            Events.Add(new ASEvent(null, "FadeInTime", "/[TIMECODE]", ResManager.GetEvtHelp("Player_FadeInTimeResp")));

			Events.Add(new ASEvent(null,"TrackEnd", "", ResManager.GetEvtHelp("Player_TrackEndResp")));
			Events.Add(new ASEvent(null,"NewTrack", "/[INTEGER]/[STRING]",ResManager.GetEvtHelp("Player_NewTrackResp")));
			Events.Add(new ASEvent(null,"Pos", "/[TIMECODE]",ResManager.GetEvtHelp("Player_PosResp")));
			Events.Add(new ASEvent(null,"PlayListEnd", "",ResManager.GetEvtHelp("Player_PlayListEndResp")));
			Events.Add(new ASEvent(null,"PlayListEntry", "/[STRING]",ResManager.GetEvtHelp("Player_PlayListEntryResp")));
			Events.Add(new ASEvent(null, "PlayListEntryIndexed", "/[STRING]/[INTEGER]", ResManager.GetEvtHelp("Player_PlayListEntryResp")));
			Events.Add(new ASEvent(null,"RandomFlag", "/[BOOL]",ResManager.GetEvtHelp("Player_RandomFlagResp")));
			Events.Add(new ASEvent(null,"State", "/[STRING]",ResManager.GetEvtHelp("Player_StateResp")));
			Events.Add(new ASEvent(null,"Volume", "/[FLOAT]",ResManager.GetEvtHelp("Gen_SingleVolumeResp")));
			Events.Add(new ASEvent(null,"VolumePercentage", "/[INTEGER]",ResManager.GetEvtHelp("Gen_SingleVolumeResp")));
			Events.Add(new ASEvent(null,"VolumedB", "/[FLOAT]",ResManager.GetEvtHelp("Gen_SingleVolumedBResp")));
			Events.Add(new ASEvent(null,"Nack", "/[STRING]",ResManager.GetEvtHelp("Gen_NAckResp")));
			Events.Add(new ASEvent(null, "NoSuchTrack", "/[STRING]", ""));

		}
		#endregion
		#region "Save & Load"
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal override void Save(XmlElement Config)
		{
			// Writes the base attributes first, then the player settings as XML attributes, then a
			// Playlist child carrying the mode flags and one Track element per entry. Load reads
			// the same names back, so renaming an attribute here has to be matched there.
			base.Save(Config);

			XmlAttribute attr;

			Config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Volume"));
			attr.Value = XmlConvert.ToString(TrackVolume);

			Config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Balance"));
			attr.Value = XmlConvert.ToString(TrackBalance);

			Config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Mute"));
			attr.Value = XmlConvert.ToString(Muteflag);

			Config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Normalization"));
			attr.Value = XmlConvert.ToString(Normalizeflag);

			Config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("FadeInFlag"));
			attr.Value = XmlConvert.ToString(FadeInFlag);

			Config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("FadeInTime"));
			attr.Value = XmlConvert.ToString(FadeInTime);

			Config.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Audiopath"));
			attr.Value = Audiopfad;

			XmlElement conf = Config.OwnerDocument.CreateElement("Playlist");
			Config.AppendChild(conf);

			conf.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Loop"));
			attr.Value = XmlConvert.ToString(Loopflag);

			conf.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Continue"));
			attr.Value = XmlConvert.ToString(Continueflag);

			conf.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Random"));
			attr.Value = XmlConvert.ToString(Randomflag);

			// The list is locked while it is walked, so playlist commands cannot change it during
			// the save. FileDate uses local-time serialisation, the same mode LoadOldPlaylistFile
			// parses it with.
			lock (TrklistLock)
				foreach (TrkInfo pEntry in Trklist)
				{
					XmlElement pl = Config.OwnerDocument.CreateElement("Track");
					conf.AppendChild(pl);

					pl.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("FileDest"));
					attr.Value = pEntry.FileDest;

					pl.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("FileName"));
					attr.Value = pEntry.FileName;

					pl.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("FileSize"));
					attr.Value = XmlConvert.ToString(pEntry.FileSize);

					pl.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("FileDate"));
					attr.Value = XmlConvert.ToString(pEntry.FileDate,XmlDateTimeSerializationMode.Local);

					pl.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("Length"));
					attr.Value = XmlConvert.ToString(pEntry.Length);

					pl.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("FreeParam"));
					attr.Value = pEntry.FreeParam;

					pl.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("TagTitle"));
					attr.Value = pEntry.TagTitle;

					pl.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("TagArtist"));
					attr.Value = pEntry.TagArtist;

					pl.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("TagAlbumTitle"));
					attr.Value = pEntry.TagAlbumTitle;

					pl.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("TagAlbumArtist"));
					attr.Value = pEntry.TagAlbumArtist;

					pl.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("TagGenre"));
					attr.Value = pEntry.TagGenre;

					pl.Attributes.Append(attr = Config.OwnerDocument.CreateAttribute("TagYear"));
					attr.Value = pEntry.TagYear;
				}
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal override bool Load(XmlElement Config, List<string> LoadProtocol)
		{
			base.Load(Config,LoadProtocol);

			// Settings are applied by building the same list a command would carry (name, command,
			// value) and calling the handler with bFromMaster false. This way the handler's
			// validation runs, and a rejected value aborts the load with false.
			List<string> plist = new List<string>()
					{
						Name,
						"SetVolume"
					};
			plist.Add(Config.Attributes["Volume"].Value);
			if (!SetVolume(plist, false))
				return false;

            List<string> flist = new List<string>()
					{
						Name,
						"SetBalance"
					};
            flist.Add(Config.Attributes["Balance"].Value);
            if (!SetBalance(flist, false))
                return false;

			Muteflag = XmlConvert.ToBoolean(Config.Attributes["Mute"].Value);
			Normalizeflag = XmlConvert.ToBoolean(Config.Attributes["Normalization"].Value);

            // FadeInFlag is read only when a FadeInTime attribute exists. Configurations saved
            // without fade settings fall back to the flag off and a fade time of 0.
            if (Config.HasAttribute("FadeInTime"))
                FadeInFlag = XmlConvert.ToBoolean(Config.Attributes["FadeInFlag"].Value);
            else
                FadeInFlag = false;

            flist = new List<string>()
					{
						Name,
						"SetFadeInTime"
					};
            // The stored fade time is already in milliseconds; passing bFromMaster false makes
            // SetFadeInTime parse it as a plain integer instead of converting a timecode.
            if (Config.HasAttribute("FadeInTime"))
                flist.Add(Config.Attributes["FadeInTime"].Value);
            else
                flist.Add("0");

            if (!SetFadeInTime(flist, false))
                return false;

			Audiopfad = Config.Attributes["Audiopath"].Value;

			XmlNode conf = Config.SelectSingleNode("Playlist");
			if (conf != null)
			{
				Loopflag = XmlConvert.ToBoolean(conf.Attributes["Loop"].Value);
				Continueflag = XmlConvert.ToBoolean(conf.Attributes["Continue"].Value);
				Randomflag = XmlConvert.ToBoolean(conf.Attributes["Random"].Value);

				foreach (XmlNode pl in conf.SelectNodes("Track"))
				{
					// Each Track element becomes a list of name, command, FileDest, FileName,
					// FileSize, FileDate, Length, FreeParam and the six tag fields. This is the
					// index layout LoadOldPlaylistFile reads from param[2] onward.
					List<string> ref_plist = new List<string>()
					{
						Name
					};

					ref_plist.Add("LoadOldPlaylistFile");

					ref_plist.Add(pl.Attributes["FileDest"].Value);
					ref_plist.Add(pl.Attributes["FileName"].Value);
					ref_plist.Add(pl.Attributes["FileSize"].Value);
					ref_plist.Add(pl.Attributes["FileDate"].Value);
					ref_plist.Add(pl.Attributes["Length"].Value);
					ref_plist.Add(pl.Attributes["FreeParam"].Value);
					ref_plist.Add(pl.Attributes["TagTitle"].Value);
					ref_plist.Add(pl.Attributes["TagArtist"].Value);
					ref_plist.Add(pl.Attributes["TagAlbumTitle"].Value);
					ref_plist.Add(pl.Attributes["TagAlbumArtist"].Value);
					ref_plist.Add(pl.Attributes["TagGenre"].Value);
					ref_plist.Add(pl.Attributes["TagYear"].Value);

					if (!LoadOldPlaylistFile(ref_plist, false))
						return false;
				}
			}
			return true;
		}
		#endregion
		#region "Unit-Commands"
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private  bool GetVolume(List<string> param, bool bFromMaster)
		{

			// Four decimals with the invariant culture keep a dot as the separator whatever the
			// host locale, so 0.5 goes out as Volume/0.5000.
			OnEvent("Volume/" + TrackVolume.ToString("0.0000", CultureInfo.InvariantCulture));
			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool GetVolumePercentage(List<string> param, bool bFromMaster)
		{
            // Convert.ToInt32 rounds instead of truncating, so a level of 0.257 gives 25.7 and is
            // reported as 26.
            int trkVolPercent = Convert.ToInt32(TrackVolume * 100);
			OnEvent("VolumePercentage/" + trkVolPercent.ToString(CultureInfo.InvariantCulture));
			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool GetVolumedB(List<string> param, bool bFromMaster)
		{
			double dB;

			// Converts amplitude to decibels relative to full scale 1: a level of 0.5 gives
			// 20·log10(0.5) ≈ -6.0206 and a level of 1 gives 0. Silence gives negative infinity,
			// which the clamp below turns into -60.
			dB = 20 * Math.Log10(TrackVolume / 1);

			if (dB < -60)
				dB = -60.0;

			OnEvent("VolumedB/" + dB.ToString("0.0000", CultureInfo.InvariantCulture));
			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool GetBalance(List<string> param, bool bFromMaster)
        {
            OnEvent("Balance/" + TrackBalance.ToString("0.0000", CultureInfo.InvariantCulture));
            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool GetMute(List<string> param, bool bFromMaster)
		{
			OnEvent("MuteState/" + (Muteflag ? "TRUE" : "FALSE"));
			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool GetNormalizationFlag(List<string> param, bool bFromMaster)
		{
			OnEvent("Normalisationflag/" + (Normalizeflag ? "TRUE" : "FALSE"));
			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool GetFadeInFlag(List<string> param, bool bFromMaster)
        {
            OnEvent("FadeInFlag/" + (FadeInFlag?"TRUE":"FALSE"));
            return true;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool GetFadeInTime(List<string> param, bool bFromMaster)
        {
            OnEvent("FadeInTime/" + TC_Functions.Time2Timecode((int)fps, (double)FadeInTime));
            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private bool GetPlaylistEntry(List<string> param, bool bFromMaster)
		{
			// The argument is 1-based and is shifted to 0-based before the range check, so 1
			// addresses the first entry, while 0 or anything above Count is refused with a Nack.
			int trk = XmlConvert.ToInt32(param[2]);
			trk--;
			lock (TrklistLock)
			{
				if (trk < 0 || Trklist.Count <= trk)
				{
					string emsg = "Track nicht in Playlist vorhanden";
					emsg = Slash.QSlash(emsg);
					OnEvent("Nack/" + emsg);
					return false;
				}

				string fdest = Trklist[trk].FileDest;
				fdest = Slash.QSlash(fdest);
				OnEvent("PlayListEntry/" + fdest);
			}
			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool GetPlaylist(List<string> param, bool bFromMaster)
		{
			// Sends one PlayListEntry per track in list order while holding the lock, then
			// AllTracksEnd after releasing it. That terminator is sent even for an empty list, so
			// a listener can always wait for it.
			lock (TrklistLock)
			{
				for (int i=0;i<Trklist.Count;i++)
				{
					string fdest = Trklist[i].FileDest;
					fdest = Slash.QSlash(fdest);
					OnEvent("PlayListEntry/" + fdest);
				}

			}
			OnEvent("AllTracksEnd");
			return true;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool GetPlaylistIndexed(List<string> param, bool bFromMaster)
        {
            lock (TrklistLock)
            {
                for (int i = 0; i < Trklist.Count; i++)
                {
                    // Unlike GetPlaylist, this variant sends the bare file name instead of the
                    // full path, paired with its 1-based position.
                    string fdest = Trklist[i].FileName;
                    fdest = Slash.QSlash(fdest);
                    OnEvent("PlayListEntryIndexed/" + fdest + "/" + (i + 1).ToString());
                }

            }
            OnEvent("AllTracksEnd");
            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool GetPlaylistID(List<string> param, bool bFromMaster)
		{
			lock (TrklistLock)
			{
				for (int i = 0; i < Trklist.Count; i++)
				{
					// Each IDTrack pairs the free parameter given when the track was added with
					// its file name.
					string fparam = Trklist[i].FreeParam;
					string fpath = Trklist[i].FileName;
					fparam = Slash.QSlash(fparam);
					fpath = Slash.QSlash(fpath);
					OnEvent("IDTrack/" + fparam + "/" + fpath);
				}
			}
			OnEvent("IDAllTracksEnd");
			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool GetListEntryCount(List<string> param, bool bFromMaster)
		{
			lock (TrklistLock)
			{
				int count = Trklist.Count;
				OnEvent("ListEntryCount/" + count.ToString(CultureInfo.InvariantCulture));
			}
			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool GetCurrentListIndex(List<string> param, bool bFromMaster)
		{
			lock (TrklistLock)
			{
				// The reply is 1-based, so internal index 0 is reported as 1.
				int index = Trackindex + 1;
				OnEvent("CurrentListIndex/" + index.ToString(CultureInfo.InvariantCulture));
			}
			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private bool GetPos(List<string> param, bool bFromMaster)
		{
			// Always refuses with a Nack that names GetCurrentTrackPosition and
			// GetPlaylistPosition; param[1] is the command name as received.
			string emsg = param[1] + " is an obsolete command - please use GetCurrentTrackPosition or GetPlaylistPosition instead";
			emsg = Slash.QSlash(emsg);
			OnEvent("Nack/" + emsg);
			return false;
		}

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private bool GetCurrentTrackPosition(List<string> param, bool bFromMaster)
		{
			long bytepos;

			// Reads the source stream's decode position and converts it to seconds; a negative
			// result is forced to 0 before formatting.
			bytepos = Bass.BASS_ChannelGetPosition(_sourceStream);

            double timepos = Bass.BASS_ChannelBytes2Seconds(_sourceStream, bytepos);

            if (timepos < 0.0d)
                timepos = 0.0d;

            string hms = Utils.FixTimespan(timepos, "HHMMSSFFF");
            // FixTimespan puts hours, minutes and seconds before a dot and milliseconds after it.
            // The milliseconds become a frame number by dividing by the frame length: at 25 fps
            // that is 1000/25 = 40, so 520 ms is frame 13 and the reply ends in :13.
            string[] hmslimit = hms.Split('.');
            string hoursmins = hmslimit[0];
            int ms = XmlConvert.ToInt32(hmslimit[1]);
            ms = ms / (1000 / (int)fps);

            string timecode = "'" + hoursmins;
            // Frames below 10 get a leading zero so the frame field always has two digits; frame 7
            // is written as :07.
            if (ms <= 9)
                timecode += ":0" + ms + "'";
            else
                timecode += ":" + ms + "'";

            OnEvent("Pos/" + timecode);
		    return true;
		}

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool GetPlaylistPosition(List<string> param, bool bFromMaster)
		{
		   
            string emsg = "Sorry - this command has not been implemented yet";
            emsg = Slash.QSlash(emsg);
            OnEvent("Nack/" + emsg);
            return false;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool GetAudioPath(List<string> param, bool bFromMaster)
		{
			string path = Audiopfad;
			path = Slash.QSlash(path);
			OnEvent("AudioPath/" + path);
			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private  bool GetLoopFlag(List<string> param, bool bFromMaster)
		{
			bool flag = Loopflag;
			OnEvent("LoopFlag/" + (flag ? "TRUE" : "FALSE"));
			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool GetRandomFlag(List<string> param, bool bFromMaster)
		{
			bool flag = Randomflag;
			OnEvent("RandomFlag/" + (flag ? "TRUE" : "FALSE"));
			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool GetContinueFlag(List<string> param, bool bFromMaster)
		{
			bool flag = Continueflag;
			OnEvent("ContinueFlag/" + (flag ? "TRUE" : "FALSE"));
			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool GetCurrentTrack(List<string> param, bool bFromMaster)
		{
			lock (TrklistLock)
			{
				// Trackindex can point past the list after a removal or a failed streamIt, so it
				// is bounds-checked before the lookup. The reply carries both the full path and
				// the file name.
				if (Trklist.Count >= 1 && Trackindex < Trklist.Count)
				{
					string trkdest = Trklist[Trackindex].FileDest;
					trkdest = Slash.QSlash(trkdest);
					string trkname = Trklist[Trackindex].FileName;
					trkname = Slash.QSlash(trkname);
					OnEvent("CurrentTrack/" + trkdest + "/" + trkname);
					return true;
				}
				else
				{
					string error = "CurrentTrack ist nicht vorhanden. Spielt der Player?";
					error = Slash.QSlash(error);
					OnEvent("Nack/" + error);
					return false;
				} 
			}
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool GetIDCurrentTrack(List<string> param, bool bFromMaster)
		{
			lock (TrklistLock)
			{
				if (Trklist.Count >= 1 && Trackindex < Trklist.Count)
				{
					string trkparam = Trklist[Trackindex].FreeParam;
					trkparam = Slash.QSlash(trkparam);
					OnEvent("CurrentIDTrack/" + trkparam);
					return true;
				}
				else
				{
					string error = "CurrentTrackID ist nicht vorhanden. Spielt der Player?";
					error = Slash.QSlash(error);
					OnEvent("Nack/" + error);
					return false;
				} 
			}
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool GetState(List<string> param, bool bFromMaster)
		{
			string state = State;
			state = Slash.QSlash(state);
			OnEvent("State/" + state);
			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool GetLength(List<string> param, bool bFromMaster)
		{
			lock (TrklistLock)
			{
				if (Trackindex >= Trklist.Count)
				{
					string error = "Invalid current title";
					error = Slash.QSlash(error);
					OnEvent("Nack/" + error);
					return false;
				}
				double length = Trklist[Trackindex].Length;

				string lengthHMSF = TC_Functions.Time2Timecode((int)fps, length);
				OnEvent("Length/'" + lengthHMSF + "'");
			}
			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool GetPlaylistLength(List<string> param, bool bFromMaster)
		{
			// Adds up the stored Length of every entry, so tracks added through the fast commands,
			// which store 0, contribute nothing to the total.
			double length = 0;
			lock (TrklistLock)
			{
				for (int i = 0; i < Trklist.Count; i++)
				{
					length = length + Trklist[i].Length;
				}
			}
			string lengthHMSF = TC_Functions.Time2Timecode((int)fps, length);
			OnEvent("PlaylistLength/'" + lengthHMSF + "'");
			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool GetFileLength(List<string> param, bool bFromMaster)
		{
			// Measures a file without adding it: a temporary prescanned decode stream is opened,
			// its length read in seconds, and the stream freed again.
			string path = param[2];
			path = Slash.QDeSlash(path);
			if (path != null)
			{
				double length;

				// CD track files are opened through BassCd. When the current playlist track is
				// itself a CD track, the request is declined with false and no event.
				if (path.EndsWith("cda"))
				{
					lock (TrklistLock)
					{
						if (Trackindex < Trklist.Count && Trklist[Trackindex].FileDest.EndsWith("cda"))
							return false;
					}
					int stream = BassCd.BASS_CD_StreamCreateFile(path, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_STREAM_PRESCAN);
					length = Bass.BASS_ChannelBytes2Seconds(stream, Bass.BASS_ChannelGetLength(stream));
					Bass.BASS_StreamFree(stream);
					// A length of -1 means the stream could not be measured; the reply is then a
					// zero timecode, not a Nack.
					if (length == -1)
					{
						OnEvent("FileLength/'00:00:00:00'");
						return true;
					}
				}
				else
				{
					int stream = Bass.BASS_StreamCreateFile(path, 0, 0,
															BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_STREAM_PRESCAN);
					length = Bass.BASS_ChannelBytes2Seconds(stream, Bass.BASS_ChannelGetLength(stream));
					Bass.BASS_StreamFree(stream);
					if (length == -1)
					{
						OnEvent("FileLength/'00:00:00:00'");
						return true;
					}
				}
				// Uses the same conversion as GetCurrentTrackPosition: the milliseconds after the
				// dot are divided by 1000/fps, so 1 second and 960 ms at 25 fps gives frame 24.
				string hms = Utils.FixTimespan(length, "HHMMSSFFF");
				string[] hmslimit = hms.Split('.');
				string hoursmins = hmslimit[0];
				int ms = XmlConvert.ToInt32(hmslimit[1]);
				ms = ms / (1000 / (int)fps);

				string timecode = "'" + hoursmins;
				if (ms <= 9)
					timecode += ":0" + ms + "'";
				else
					timecode += ":" + ms + "'";
				OnEvent("FileLength/" + timecode);
			}
			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool Player_Destroy(List<string> param, bool bFromMaster)
		{
			Dispose();
			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override bool DestroyUnit()
		{
			// Stopping first detaches and frees the source stream. Only then are the pins disposed
			// and the split streams freed, ahead of the mixer they read from.
			Stop();
			for (int i = 0; i < CountOfOutputs; i++)
			{
				Streams[i].Dispose();
			}
			Streams.Clear();

			Bass.BASS_StreamFree(_outputL);
			Bass.BASS_StreamFree(_outputR);
			Bass.BASS_StreamFree(_output);
			// Handles and the output count are zeroed so later calls see no live mixer; SetVolume,
			// for one, tests _output against 0.
			_output = 0;
			_outputL = 0;
			_outputR = 0;
			CountOfOutputs = 0;

			base.DestroyUnit();
			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override void ClearParameter()
		{
			// Returns every setting to neutral. Loop and continue become false here, unlike the
			// field initialisers, and the playlist and Trackindex are cleared under the lock.
			Randomflag = false;
			Continueflag = false;
			Loopflag = false;
			Pauseflag = false;
			TrackVolume = 1;
		    TrackBalance = 0;	
			Muteflag = false;
			Normalizeflag = false;
			FadeInFlag = false;
			State = "Stop";
			Audiopfad = "";
            
			//File-Fields löschen
			lock(TrklistLock)
			{
				Trackindex = 0;
				Trklist.Clear();
			}
		}
		#endregion
		#region Public Methods

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool streamIt(int i)
		{
			// Any current stream is stopped first, so the old source is removed from the mixer and
			// freed before a new one opens. Trackindex is updated before the range test, so an
			// out-of-range i still moves it.
			if (playing)
				Stop();
			Trackindex = i;
            if (Trackindex >= Trklist.Count)
                return false;

			string sourceFile = Trklist[i].FileDest;
			// Files ending in cda are CD tracks and need BassCd; everything else goes through the
			// general file decoder. Both are decode-only float streams that only the mixer reads.
			if (sourceFile.EndsWith("cda"))
			{
				_sourceStream = BassCd.BASS_CD_StreamCreateFile(sourceFile, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE);// konvertiert auf WAV
			}
			else
			{
				_sourceStream = Bass.BASS_StreamCreateFile(sourceFile, 0, 0, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE);// konvertiert auf WAV
			}

			// A handle of 0 means BASS could not open the file. The caller gets false plus a
			// NoSuchTrack event, and Play and Nexttrack use that false to try another entry.
			if (_sourceStream == 0)
			{
                string nsmsg = Slash.QSlash(sourceFile);
                OnEvent("NoSuchTrack/" + nsmsg);
				return false;
            }

            // Volume and pan are applied from the stored settings, so each new track starts at the
            // player's current level and balance.
            Bass.BASS_ChannelSetAttribute(_sourceStream, BASSAttribute.BASS_ATTRIB_VOL, TrackVolume);
            Bass.BASS_ChannelSetAttribute(_sourceStream, BASSAttribute.BASS_ATTRIB_PAN, TrackBalance);

			// Normalisation attaches the damp effect with priority 3 and the hard preset aiming at
			// full level. The handle is kept in _dampFX so SetNormalize can remove it later.
			if (Normalizeflag)
			{
				BassFx.BASS_FX_GetVersion();
				_damp.Preset_Hard();
				_damp.fTarget = 1f;
				_dampFX = Bass.BASS_ChannelSetFX(_sourceStream, BASSFXType.BASS_FX_BFX_DAMP, 3);
				Bass.BASS_FXSetParameters(_dampFX, _damp);
			}

            // With fade-in on, the level drops to 0 and BASS slides it back to TrackVolume over
            // FadeInTime milliseconds, so 2000 gives a two-second ramp. The fade is skipped while
            // muted, and the mute test below then holds the level at 0.
            if (FadeInFlag && !Muteflag)
            {
                Bass.BASS_ChannelSetAttribute(_sourceStream, BASSAttribute.BASS_ATTRIB_VOL, 0); //set to fadeInVol
                Bass.BASS_ChannelSlideAttribute(_sourceStream, BASSAttribute.BASS_ATTRIB_VOL, TrackVolume, FadeInTime);
            }

			if (muteflag)
			{
				Bass.BASS_ChannelSetAttribute(_sourceStream, BASSAttribute.BASS_ATTRIB_VOL, 0);
			}

            if (TrackUpdate)
            {
                OnEvent("NewTrack/" + (Trackindex + 1) + "/" + Slash.QSlash(Trklist[i].FileName));
            }
            
			// This end sync fires once the decoder runs out and starts EndSync, which leads to the
			// automatic advance.
			_endTrackSync = Bass.BASS_ChannelSetSync(_sourceStream, BASSSync.BASS_SYNC_END, 0, _endTrackProc, IntPtr.Zero);

			// ResTrack gives the GUI the 1-based position, file name, path and stored length.
			GDUTrack = new List<string>()
			{
				Name,
				"ResTrack",
				"0",
				System.Xml.XmlConvert.ToString(i + 1),
				Trklist[i].FileName,
				Trklist[i].FileDest,
				System.Xml.XmlConvert.ToString(Trklist[i].Length)
			};
			OnGUIEvent(GDUTrack);
			State = "Play";
			GDUState = new List<string>()
												{
													Name,
													"ResState",
													State
												};
			OnGUIEvent(GDUState);

			// Adding the stream to the mixer is what makes it reach the output pins.
			// BASS_MIXER_DOWNMIX lets a source with more channels than the mixer be mixed down to
			// its one or two outputs.
			BassMix.BASS_Mixer_StreamAddChannel(_output, _sourceStream, BASSFlag.BASS_MIXER_DOWNMIX); //add stream to mixer

			// The base-class reset and start run last, after the new source is in the mixer, and
			// playing is set only once every step above has succeeded.
			InternalReset();
			InternalStart();

			playing = true;
			return true;
		}

		// open Files und direkt spielen
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool PlayFile(List<string> param, bool bFromMaster)
		{
			// Replaces the whole playlist with the one given file and starts it at once. AddFile
			// and streamIt run under one hold of the lock, so no other command sees the list
			// between the clear and the start. C# locks are re-entrant, so AddFile's own lock on
			// the same object does not block.
			pauseflag = false;

			lock (TrklistLock)
			{
				Trklist.Clear();
				AddFile(param, bFromMaster);
				streamIt(0);
			}

			GDUState = new List<string>()
												{
													Name,
													"ResState",
													State
												};
			OnGUIEvent(GDUState);
			return true;
		}

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool Play(List<string> param, bool bFromMaster)
		{
			// param holds name and command followed by the arguments. Count 2 means Play with no
			// argument and starts at the first entry; Count 3 adds a track number; Count 4 adds a
			// track number and a start timecode.
			int trk = 0;
			pauseflag = false;
			List<string> ref_param = new List<string>();

			if (param.Count <= 2)
				trk = 0;
			else if (param.Count == 3)
			{
				trk = XmlConvert.ToInt32(param[2]);
				// Calls that do not come from the master treat 0 or less as no particular track: a
				// random entry when random mode is on, else the first. Positive values are
				// 1-based. From the master, a value below 1 is refused.
				if (!bFromMaster)
				{
					if (trk <= 0)
					{
						if (Randomflag)
						{
							trk = rnd.Next(Trklist.Count);
						}
						else
							trk = 0;
					}
					else
						trk--;
				}
				else if (trk >= 1)
					trk--;
				else
				{
					string error = "Unzulässiger Index, erster Track der Playlist = Index 1";
					error = Slash.QSlash(error);
					OnEvent("Nack/" + error);
					return false;
				}
			}
			else if (param.Count == 4)
			{
				trk = XmlConvert.ToInt32(param[2]);
                if (trk >= 1)
                    trk--;
                else
                {
                    string error = "Unzulässiger Index, erster Track der Playlist = Index 1";
                    error = Slash.QSlash(error);
                    OnEvent("Nack/" + error);
                    return false;
                }
				// The timecode is packed into a list shaped like a command, so
				// SetCurrentTrackPosition can seek once the track has been opened below.
				ref_param.Add(Name);
				ref_param.Add("SetPos");
				ref_param.Add(param[3]);
			}

			lock (TrklistLock)
			{
                // Checks the 0-based index against the list; an empty list is always refused with
                // a Nack.
                if (trk > Trklist.Count || trk < 0 || Trklist.Count == 0)
				{
					string error = "Titel nicht vorhanden";
					error = Slash.QSlash(error);
					OnEvent("Nack/" + error);
					return false;
				}

                // condition() packs the flags as continue·100 + loop·10 + random·1. Every value
                // with the random digit set builds a fresh shuffle with the requested track first
                // and consumes that head, for example 101 for continue plus random. All other
                // values play trk directly.
                switch (condition())
                {
                    case 101:
                    case 1:
                    case 11:
                    case 111:
                        RandomPlayList(trk);
                        Trk = arl[0];
                        arl.RemoveAt(0);
                        break;
                    case 0:
                    case 10:
                    case 100:
                    case 110:
                        Trk = trk;
                        break;
                }

				// If the chosen file cannot be opened, Nexttrack moves on according to the current
				// flags.
				if (!streamIt(Trk))
				{
					Nexttrack(param, bFromMaster);
				}
			}
			// The seek runs after the track has started, because SetCurrentTrackPosition works on
			// the newly opened _sourceStream.
			if (param.Count == 4)
				SetCurrentTrackPosition(ref_param, false);

			GDUState = new List<string>()
												{
													Name,
													"ResState",
													State
												};
			OnGUIEvent(GDUState);
			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool MovePlaylistFile(List<string> param, bool bFromMaster)
		{
            // Both positions are 1-based. The entry is removed first and reinserted at the target
            // index of the shortened list, so A B C D with 1→3 becomes B C A D.
            int trk1 = XmlConvert.ToInt32(param[2]);
			trk1 = trk1 - 1;
			int trk2 = XmlConvert.ToInt32(param[3]);
			trk2 = trk2 - 1;
			lock (TrklistLock)
			{
				if (trk1 >= Trklist.Count || trk1 < 0 || trk2 >= Trklist.Count || trk2 < 0)
				{
					string error = "Index nicht zulässig";
					error = Slash.QSlash(error);
					OnEvent("Nack/" + error);
					return false;
				}
				TrkInfo nInfo = Trklist[trk1];
				Trklist.RemoveAt(trk1);
				Trklist.Insert(trk2, nInfo);
			}
			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool Stop(List<string> param, bool bFromMaster)
		{
			Stop();
			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		protected override bool Stop()
		{
			// Acts if anything is loaded. The source is detached from the mixer before it is
			// freed, the handle is zeroed so later calls see no stream, and a Stop state goes to
			// the GUI. A second call does nothing.
			if (playing || _sourceStream != 0)
			{
				BassMix.BASS_Mixer_ChannelRemove(_sourceStream);
				Bass.BASS_StreamFree(_sourceStream);
				_sourceStream = 0;
				InternalStop();
				playing = false;
				State = "Stop";
				GDUState = new List<string>()
												{
													Name,
													"ResState",
													State
												};
				OnGUIEvent(GDUState);
			}
			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private bool Pause(List<string> param, bool bFromMaster)
		{
			// Pausing the source's mixer channel freezes its position without freeing it, so
			// Resume continues from the same spot; pauseflag records that a Resume may follow.
			InternalStop();
			State = "Pause";
			pauseflag = true;
			BassMix.BASS_Mixer_ChannelPause(_sourceStream);
			GDUState = new List<string>()
												{
													Name,
													"ResState",
													State
												};
			OnGUIEvent(GDUState);
			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool Resume()
        {
            // Mirrors Pause: the channel is unpaused in the mixer, the base timing is reset and
            // restarted, and State returns to Play.
            BassMix.BASS_Mixer_ChannelPlay(_sourceStream);
            InternalReset();
            InternalStart();
            State = "Play";
            pauseflag = false;
            GDUState = new List<string>()
												{
													Name,
													"ResState",
													State
												};
            OnGUIEvent(GDUState);
            return true;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool Resume(List<string> param, bool bFromMaster)
		{
			// Resume acts only while pauseflag is set by Pause; Play and PlayFile clear it.
			if (pauseflag)
			{
				Resume();
			}
			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool Nexttrack(List<string> param, bool bFromMaster)
		{
			lock (TrklistLock)
			{
				// num limits the retries. Each pass picks a candidate by mode and streamIt tries
				// it, and the loop ends when a track opens or as many candidates as there are
				// entries have been tried. A list of unreadable files therefore cannot make it
				// loop forever.
				int num = Trklist.Count;
				do
				{
					num--;
					switch (condition())
					{
						// Continue, loop and random: when the shuffle is used up, PlayListEnd is
						// reported and a new shuffle with no fixed first track starts another
						// pass.
						case 111:
							if (arl.Count == 0)
							{
								OnEvent("PlayListEnd");
								RandomPlayList(-1);
							}
							Trk = arl[0];
							arl.RemoveAt(0);
							goto case 10;
						// Continue and loop: after the last entry the cursor wraps to the first,
						// announced with PlayListEnd. With 5 entries, Trk 4 becomes 0.
						case 110:
							if (Trk == Trklist.Count - 1)
							{
								OnEvent("PlayListEnd");
								Trk = 0;
							}
							else
								Trk++;
							goto case 10;
						// Continue and random without loop: an empty shuffle ends playback with
						// PlayListEnd and Stop.
						case 101:
							if (arl.Count == 0)
							{
								OnEvent("PlayListEnd");
								Stop();
								return true;
							}
							Trk = arl[0];
							arl.RemoveAt(0);
							goto case 10;
						// Continue without loop: playback stops after the last entry, with
						// PlayListEnd.
						case 100:
							if (Trk == Trklist.Count - 1)
							{
								OnEvent("PlayListEnd");
								Stop();
								return true;
							}
							Trk++;
							goto case 10;
						// Continue off (0 or 1): no next track starts. PlayListEnd is reported
						// only when this was the end of the list or of the shuffle, and the player
						// stops.
						case 0:
						case 1:
						default:
							if ((Randomflag && arl.Count == 0) || (!Randomflag && Trk == Trklist.Count - 1))
							{
								OnEvent("PlayListEnd");
							}
							Stop();
							return true;
						// Loop without continue (10 or 11) keeps Trk, so the same track is
						// streamed again. The other cases jump here after choosing their index.
						case 11:
						case 10:
							break;
					}
				} while (streamIt(Trk) == false && num > 0);
			}
		    return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool Lasttrack(List<string> param, bool bFromMaster)
		{
			lock (TrklistLock)
			{
				// In the random modes the cursor stays put and the current track restarts.
				// Otherwise it steps back one, staying on the first entry when it is already
				// there.
				switch (condition())
				{
					case 111:
					case 101:
					case 1:
					case 11:
						break;
					case 0:
					case 10:
					case 100:
					case 110:
					default:
						if (Trk >= 1) Trk--;
						break;
				}

				streamIt(Trk);
			}
			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool SetVolume(List<string> param, bool bFromMaster)
		{
			// The value comes from param[2] and must lie between 0 and 1. A Nack is sent only for
			// master requests, so a rejected value during Load fails silently.
			if (param.Count <= 1)
				return false;

			GDUVolume = new List<string>()
					{
						Name,
						"ResVolume"
					};

			float constVolume = XmlConvert.ToSingle(param[2]);

            if (constVolume < 0.0F || constVolume > 1.0F)
            {
                if (bFromMaster)
                {
                    string error = "Unzulässiger Lautstärkewert, Wertebereich 0 - 1.0F";
                    error = Slash.QSlash(error);
                    OnEvent("Nack/" + error);
                }
                return false;
            }

			// TrackVolume is stored before the mute check. A change made while muted is therefore
			// kept and applied by a later unmute or by the next streamIt, even though this call
			// returns false.
			TrackVolume = constVolume;

			GDUVolume.Add(XmlConvert.ToString(constVolume));
			if (_output != 0 && !Muteflag)
			{
				Bass.BASS_ChannelSetAttribute(_sourceStream, BASSAttribute.BASS_ATTRIB_VOL, constVolume);
				if(bFromMaster)
				OnGUIEvent(GDUVolume);
				return true;
			}
			return false;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool SetVolumePercentage(List<string> param, bool bFromMaster)
		{
			if (param.Count <= 1)
				return false;

			GDUVolume = new List<string>()
					{
						Name,
						"ResVolume"
					};
			// The percentage is scaled to the 0–1 range, so 75 becomes 0.75; values outside 0–100
			// fail the range test.
			float constVolume = XmlConvert.ToSingle(param[2]) / 100;

			if (constVolume < 0.0F || constVolume > 1.0F)
			{
			    if (bFromMaster)
			    {
                    string error = "Unzulässiger Lautstärkewert, Wertebereich 0 - 100 Prozent";
			        error = Slash.QSlash(error);
			        OnEvent("Nack/" + error);
			    }
			    return false;
			}

			TrackVolume = constVolume;

			GDUVolume.Add(XmlConvert.ToString(constVolume));
			if (_output != 0 && !Muteflag)
			{
			    Bass.BASS_ChannelSetAttribute(_sourceStream, BASSAttribute.BASS_ATTRIB_VOL, constVolume);
                if (bFromMaster)
				    OnGUIEvent(GDUVolume);
				return true;
			}
			return false;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool SetVolumedB(List<string> param, bool bFromMaster)
		{
			if (param.Count <= 1)
				return false;
			float value = 1.0f;

			double dB;
			dB = XmlConvert.ToDouble(param[2]);
			// Maps decibels to a linear level: below -60 dB gives silence, above 0 dB is clamped
			// to full level, and the rest go through Utils.DBToLevel with 1.0 as full scale.
			if (dB < -60)
				value = 0.0f;
			else if (dB > 0)
				value = 1.0f;
			else
			{
				value = (float)Utils.DBToLevel(dB, 1.0);
			}
			GDUVolume = new List<string>()
					{
						Name,
						"ResVolume"
					};
			GDUVolume.Add(XmlConvert.ToString(value));
			if (value < 0.0F || value > 1.0F)
			{
				string error = "Unzulässiger Lautstärkewert, Wertebereich 0 - 1.0F";
				error = Slash.QSlash(error);
				OnEvent("Nack/" + error);
				return false;
			}
            TrackVolume = value;
			if (_output != 0 && !Muteflag)
			{
				Bass.BASS_ChannelSetAttribute(_sourceStream, BASSAttribute.BASS_ATTRIB_VOL, value);
				if(bFromMaster)
				OnGUIEvent(GDUVolume);
				return true;
			}
			return false;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool SetMute(List<string> param, bool bFromMaster)
		{

			GDUMuteState = new List<string>()
					{
						Name,
						"ResMuteState"
					};

			// Count 2 (no argument) toggles the mute, and Count 3 sets it from the boolean. Muting
			// writes 0 to the channel volume and unmuting writes TrackVolume back, which is why
			// the volume setters keep TrackVolume while muted.
			if (param.Count <= 1)
				return false;
			if (param.Count <= 2)
			{
				if (!Muteflag)
				{
					Bass.BASS_ChannelSetAttribute(_sourceStream, BASSAttribute.BASS_ATTRIB_VOL, 0.0f);
					Muteflag = true;
					GDUMuteState.Add(XmlConvert.ToString(Muteflag));
					OnGUIEvent(GDUMuteState);
					return true;
				}
				Bass.BASS_ChannelSetAttribute(_sourceStream, BASSAttribute.BASS_ATTRIB_VOL, TrackVolume);
				Muteflag = false;
				GDUMuteState.Add(XmlConvert.ToString(Muteflag));
                OnGUIEvent(GDUMuteState);
                return true;
			}
			if (2 < param.Count)
			{
				if (XmlConvert.ToBoolean(param[2]))
				{

					Bass.BASS_ChannelSetAttribute(_sourceStream, BASSAttribute.BASS_ATTRIB_VOL, 0.0f);
					Muteflag = true;
					GDUMuteState.Add(XmlConvert.ToString(Muteflag));
                    OnGUIEvent(GDUMuteState);
                    return true;
				}
                Bass.BASS_ChannelSetAttribute(_sourceStream, BASSAttribute.BASS_ATTRIB_VOL, TrackVolume);
				Muteflag = false;
                GDUMuteState.Add(XmlConvert.ToString(Muteflag));
                OnGUIEvent(GDUMuteState);
                return true;
			}
			return false;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool SetFadeInTime(List<string> param, bool bFromMaster)
		{
			if (param.Count <= 0)
				return false;

            int fadeInTime;

            // From the master, the argument is a timecode that Timecode2Time turns into an int of
            // seconds, scaled here to milliseconds, so 2 becomes 2000. From Load it is already
            // milliseconds. -1 marks a bad timecode and is kept through the scaling so the check
            // below still catches it.
            if (bFromMaster)
            {
            fadeInTime = TC_Functions.Timecode2Time((int)fps, param[2]);
            if (fadeInTime != -1) fadeInTime *= 1000;
            }
            else
            fadeInTime = XmlConvert.ToInt32(param[2]);
           

			if (fadeInTime == -1)
			{
				string error = "Unzulässige Zeiteingabe | Player, SetPosition";
				error = Slash.QSlash(error);
				OnEvent("Nack/" + error);
				return false;
			}
            FadeInTime = fadeInTime;

			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool SetFadeInFlag(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 0)
                return false;

            // Without an argument the flag toggles. With one, the text is lowercased before
            // parsing, because XmlConvert.ToBoolean accepts only lowercase true and false or 1 and
            // 0.
            if (param.Count <= 2)
            {
                FadeInFlag = !FadeInFlag;
            }
            else
                FadeInFlag  = XmlConvert.ToBoolean(param[2].ToLower());

            return true;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool SetTrackUpdate(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 0)
                return false;

            if (param.Count <= 2)
            {
                TrackUpdate = !TrackUpdate;
            }
            else
                TrackUpdate = XmlConvert.ToBoolean(param[2].ToLower());

            return true;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool SetBalance(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 0)
                return false;

            // The balance runs from -1 through 0 to 1. It is stored and reported even when no
            // stream exists, and written to the pan attribute only when a source is loaded;
            // otherwise the next streamIt applies it.
            float constBalance = XmlConvert.ToSingle(param[2]);

            GDUBalance = new List<string>()
					{
						Name,
						"ResBalance"
					};

            GDUBalance.Add(XmlConvert.ToString(constBalance));

            TrackBalance = constBalance;

            if (bFromMaster)
                OnGUIEvent(GDUBalance);

            //Wechsel von 0
            if (_sourceStream != 0)
            {
                if ( !Bass.BASS_ChannelSetAttribute(_sourceStream, BASSAttribute.BASS_ATTRIB_PAN, constBalance) )
                    return false;
                return true;
            }
            else
                return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool SetNormalize(List<string> param, bool bFromMaster)
		{
			if (param.Count <= 1)
				return false;

			// Count 2 toggles and Count 3 sets. Switching on attaches the damp effect to the
			// current source, and switching off removes it by _dampFX. The GUI is told the new
			// state either way.
			if (param.Count <= 2)
			{
				Normalizeflag = !Normalizeflag;

				if (Normalizeflag)
				{
						BassFx.BASS_FX_GetVersion();
						_damp.Preset_Hard();
						_damp.fTarget = 1f;
						_dampFX = Bass.BASS_ChannelSetFX(_sourceStream, 
							BASSFXType.BASS_FX_BFX_DAMP,0);
						Bass.BASS_FXSetParameters(_dampFX, _damp);
				}
				if (!Normalizeflag)
				{
					Bass.BASS_ChannelRemoveFX(_sourceStream, _dampFX);
					_dampFX = 0;
				}

				GDUNormalize = new List<string>()
					{
						Name,
						"ResNormalisation"
					};

				GDUNormalize.Add(XmlConvert.ToString(Normalizeflag));
				OnGUIEvent(GDUNormalize);
				return true;
			}
			if (2 < param.Count)
			{
				var normalise = XmlConvert.ToBoolean(param[2]);
				Normalizeflag = normalise;

				if (Normalizeflag)
				{
						BassFx.BASS_FX_GetVersion();
						_damp.Preset_Hard();
						_damp.fTarget = 1f;
						_dampFX = Bass.BASS_ChannelSetFX(_sourceStream, 
							BASSFXType.BASS_FX_BFX_DAMP,3);
						Bass.BASS_FXSetParameters(_dampFX, _damp);
				}
				if (!Normalizeflag)
				{
					Bass.BASS_ChannelRemoveFX(_sourceStream, _dampFX);
					_dampFX = 0;
				}

				GDUNormalize = new List<string>()
					{
						Name,
						"ResNormalisation"
					};

				GDUNormalize.Add(XmlConvert.ToString(Normalizeflag));
				OnGUIEvent(GDUNormalize);
				return true;
			}
			return false;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private bool SetPos(List<string> param, bool bFromMaster)
		{
			// Always refuses with a Nack that names SetCurrentTrackPosition and
			// SetPlaylistPosition.
			string emsg = param[1] + " is an obsolete command - please use SetCurrentTrackPosition or SetPlaylistPosition instead";
			emsg = Slash.QSlash(emsg);
			OnEvent("Nack/" + emsg);
			return false;
		}

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private bool SetCurrentTrackPosition(List<string> param, bool bFromMaster)
		{
			// change stream position
			if (param.Count <= 0)
			{
				string error = "Unzulässige Kommandostruktur";
				error = Slash.QSlash(error);
				OnEvent("Nack/" + error);
				return false;
			}

			lock (TrklistLock)
			{
				// The current index is checked under the lock, but the seek itself acts on
				// _sourceStream after the lock is released.
				if (Trackindex >= Trklist.Count)
				{
					string error = "Invalid current title";
					error = Slash.QSlash(error);
					OnEvent("Nack/" + error);
					return false;
				}
			}

			double newPos = 0;
			// A plain number is read as milliseconds, so 1500 seeks to 1.5 s. Anything XmlConvert
			// cannot parse, such as a quoted timecode, is read as a timecode in seconds, where -1
			// marks an invalid value.
			try
			{
				newPos = XmlConvert.ToDouble(param[2]);
				newPos = newPos / 1000;
			}
			catch
			{
				newPos = TC_Functions.Timecode2Time((int)fps, param[2]);
			}

			if (newPos == -1)
			{
				string error = "Unzulässige Zeiteingabe | Player, SetPosition";
				error = Slash.QSlash(error);
				OnEvent("Nack/" + error);
				return false;
			}

			// The target is converted to bytes and must lie inside the decoded length; seeking to
			// exactly the end counts as out of range.
			long len = Bass.BASS_ChannelGetLength(_sourceStream);

			long newBytePos = Bass.BASS_ChannelSeconds2Bytes(_sourceStream, newPos);
			if (newBytePos < 0 || newBytePos >= len)
			{
				string error = "Unzulässige Zeit, kleiner null oder größer Tracklänge | Player, SetPosition";
				error = Slash.QSlash(error);
				OnEvent("Nack/" + error);
				return false;
			}
			Bass.BASS_ChannelSetPosition(_sourceStream, newBytePos);

			// The base reset runs after the jump, as it does after a start in streamIt and Resume.
			InternalReset();
			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private bool SetPlaylistPosition(List<string> param, bool bFromMaster)
		{
			// change stream position
			if (param.Count <= 0)
			{
				string error = "Unzulässige Kommandostruktur";
				error = Slash.QSlash(error);
				OnEvent("Nack/" + error);
				return false;
			}

			double newPos = 0;
			try
			{
				newPos = XmlConvert.ToDouble(param[2]);
				newPos = newPos / 1000;
			}
			catch
			{
				newPos = TC_Functions.Timecode2Time((int)fps, param[2]);
			}

			if (newPos == -1)
			{
				string error = "Unzulässige Zeiteingabe | Player, SetPosition";
				error = Slash.QSlash(error);
				OnEvent("Nack/" + error);
				return false;
			}

			double totallength = 0;
			lock (TrklistLock)
			{
				for (int ctr = 0; ctr < Trklist.Count; ctr++)
				{
					// Track lengths are stored in milliseconds, so each is divided by 1000 to
					// total the list in seconds.
					totallength = totallength + (Trklist[ctr].Length / 1000);
				}

				//modulo
				if (newPos > totallength)
				{
					newPos = newPos - (totallength * (int)(newPos / totallength));
				}

				// Only master requests choose the track. The first entry whose running end reaches
				// the target is streamed, and the target becomes an offset inside it: lengths of
				// 200, 300 and 100 s with a target of 350 s open the second track at 150 s. Other
				// callers seek inside the current track.
				if (bFromMaster)
				{
					double templength = 0;
					for (int i = 0; i < Trklist.Count; i++)
					{
						templength = templength + (Trklist[i].Length / 1000);
						if (templength >= newPos)
						{
							streamIt(i);
							double templength2 = templength - (Trklist[i].Length / 1000);
							newPos -= templength2;
							break;
						}
					}
				}
				long len;
				len = Bass.BASS_ChannelGetLength(_sourceStream);
				long newBytePos = Bass.BASS_ChannelSeconds2Bytes(_sourceStream, newPos);
				if (newBytePos < 0 || newBytePos >= len)
				{
					string error = "Unzulässige Zeit, kleiner null oder größer Tracklänge | Player, SetPosition";
					error = Slash.QSlash(error);
					OnEvent("Nack/" + error);
					return false;
				}
				Bass.BASS_ChannelSetPosition(_sourceStream, newBytePos);
			}
			InternalReset();
			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool SetAudioPath(List<string> param, bool bFromMaster)
		{
			if (param.Count <= 0)
				return false;
			string path;
			// QDeSlash is tried first, and the raw argument is used if it throws. A non-empty path
			// becomes the prefix that AddFile and the insert commands combine with file names; an
			// empty one clears the prefix and returns false.
			try
			{
				path = Slash.QDeSlash(param[2]);
			}
			catch
			{
				path = param[2];
			}
			if (path != "")
			{
				Audiopfad = path;
				GDUAudiopath = new List<string>()
					{
						Name,
						"ResAudiopath"
					};

				GDUAudiopath.Add(path);
                OnGUIEvent(GDUAudiopath);
                return true;
			}
			Audiopfad = "";
			return false;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private bool SkipForward(List<string> param, bool bFromMaster)
		{
			if (param.Count <= 0)
				return false;

			// The offset is a timecode in whole seconds added to the current position. A target
			// past the end is dropped with false and no Nack, unlike a malformed timecode.
			double addOffset = TC_Functions.Timecode2Time((int)fps, param[2]);
			if (addOffset == -1)
			{
				string error = "Unzulässige Zeiteingabe | Player, SetPosition";
				error = Slash.QSlash(error);
				OnEvent("Nack/" + error);
				return false;
			}

			double newPos;
			long len, newBytePos;

			newPos = Bass.BASS_ChannelBytes2Seconds(_sourceStream, Bass.BASS_ChannelGetPosition(_sourceStream)) + addOffset;
			len = Bass.BASS_ChannelGetLength(_sourceStream);
			newBytePos = Bass.BASS_ChannelSeconds2Bytes(_sourceStream, newPos);
			if (newBytePos < 0 || newBytePos >= len)
			{
				return false;
			}
			Bass.BASS_ChannelSetPosition(_sourceStream, newBytePos);
			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private bool SkipBackward(List<string> param, bool bFromMaster)
		{
			if (param.Count <= 0)
				return false;

			double addOffset = TC_Functions.Timecode2Time((int)fps, param[2]);
			if (addOffset == -1)
			{
				string error = "Unzulässige Zeiteingabe | Player, SetPosition";
				error = Slash.QSlash(error);
				OnEvent("Nack/" + error);
				return false;
			}

			double newPos;
			long len, newBytePos;

			// Stepping back past the start fails with false instead of clamping to 0: 5 s back
			// from 3 s leaves the position unchanged.
			newPos = Bass.BASS_ChannelBytes2Seconds(_sourceStream, Bass.BASS_ChannelGetPosition(_sourceStream)) - addOffset;
			if (newPos < 0)
			{
				return false;
			}
			len = Bass.BASS_ChannelGetLength(_sourceStream);
			newBytePos = Bass.BASS_ChannelSeconds2Bytes(_sourceStream, newPos);
			if (newBytePos < 0 || newBytePos >= len)
			{
				return false;
			}
			Bass.BASS_ChannelSetPosition(_sourceStream, newBytePos);
			return true;
		}

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private bool FadeOut(List<string> param, bool bFromMaster)
		{
			// The slide sync is registered before the slide starts, so FadeEndSync sees it finish.
			// The timecode in seconds becomes milliseconds, and the GUI is told the level is 0 at
			// once, not when the slide ends.
			_endFadeOutSync = Bass.BASS_ChannelSetSync(_sourceStream, BASSSync.BASS_SYNC_SLIDE, 0, _endFadeOutProc, IntPtr.Zero);

			int fadeOutTime = TC_Functions.Timecode2Time((int)fps, param[2]);
			fadeOutTime *= 1000;
			Bass.BASS_ChannelSlideAttribute(_sourceStream, BASSAttribute.BASS_ATTRIB_VOL, -2.0f, fadeOutTime);
            OnGUIEvent(new List<string>(){Name, "ResVolume", XmlConvert.ToString(0.0f)});
			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void FadeEndSync(int handle, int channel, int data, IntPtr user)
		{
			// done fading audio out
			Bass.BASS_ChannelRemoveSync(_sourceStream, _endFadeOutSync);
			_endFadeOutSync = 0;
			//GUI-Flags
			OnEvent("TrackEnd");
			State = "Stop";
			GDUState = new List<string>()
												{
													Name,
													"ResState",
													State
												};

			OnGUIEvent(GDUState);
		    TrackVolume = 0.0f;
		    Bass.BASS_ChannelSetPosition(_sourceStream, 0);
		}

		/// <summary>
		/// Fadt den Wert der Lautstärke in der angegeben Zeit auf den gegebenen Wert
		/// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool FadeTo(List<string> param, bool bFromMaster)
        {
            int fadeOutTime = TC_Functions.Timecode2Time((int)fps, param[2]);
            //Volume kommt in Prozent und wird in Floatwerte umgesetzt
            float targetVol_in_Percent = XmlConvert.ToSingle(param[3]);
            // The target is a percentage, so 40 becomes 0.4. TrackVolume takes it at once, so
            // GetVolume reports the target while the slide is still running.
            float targetVol_in_Float = targetVol_in_Percent/100;
            fadeOutTime *= 1000;
            OnGUIEvent(new List<string>() { Name, "ResVolume", XmlConvert.ToString(targetVol_in_Float) });
            Bass.BASS_ChannelSlideAttribute(_sourceStream, BASSAttribute.BASS_ATTRIB_VOL, targetVol_in_Float, fadeOutTime);
            TrackVolume = targetVol_in_Float;
            return true;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool FadeToFloat(List<string> param, bool bFromMaster)
        {
            int fadeOutTime = TC_Functions.Timecode2Time((int)fps, param[2]);
            // Works like FadeTo, except that the target is already a 0–1 level.
            float targetVol_in_Float = XmlConvert.ToSingle(param[3]);
            fadeOutTime *= 1000;
            OnGUIEvent(new List<string>() { Name, "ResVolume", XmlConvert.ToString(targetVol_in_Float)});
            Bass.BASS_ChannelSlideAttribute(_sourceStream, BASSAttribute.BASS_ATTRIB_VOL, targetVol_in_Float, fadeOutTime);
            TrackVolume = targetVol_in_Float;
            return true;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool OpenPLSPlaylist(List<string> param, bool bFromMaster)
		{
			string plspath;
			try
			{
				plspath = Slash.QDeSlash(param[2]);
			}
			catch
			{
				plspath = param[2];
			}

			if (plspath != "" && Path.GetExtension(plspath) == ".pls")
			{
				pl = File.ReadAllLines(plspath, System.Text.Encoding.Default);

				lock (TrklistLock)
				{
					Trklist.Clear();
					for (int i = 0; i < pl.Length; i++)
					{

						if (pl[i].StartsWith("File"))
						{
							fileloc = pl[i];
							fileloc = fileloc.Remove(0, 4);


							double length = 0;
							string[] len = fileloc.Split(new char[] { '=' }, 2);

							len[1] = "c:" + len[1];

							FileInfo fi = new FileInfo(len[1]);
							if (fi.Exists)
							{
								int stream = Bass.BASS_StreamCreateFile(len[1], 0, 0, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_STREAM_PRESCAN);
								length = Bass.BASS_ChannelBytes2Seconds(stream, Bass.BASS_ChannelGetLength(stream));

								//ID3 Tag-Werte
								TAG_INFO ti = BassTags.BASS_TAG_GetFromFile(len[1], false, true) ?? new TAG_INFO();
								string filename = fi.Name;
								long filesize = fi.Length;
								DateTime filedate = fi.LastWriteTime;

								string songtitle = (ti.title == null) ? string.Empty : ti.title;
								string songartist = (ti.artist == null) ? string.Empty : ti.artist;
								string songalbum = (ti.album == null) ? string.Empty : ti.album;
								string songalbumartist = (ti.albumartist == null) ? string.Empty : ti.albumartist;
								string songgenre = (ti.genre == null) ? string.Empty : ti.genre;
								string songyear = (ti.year == null) ? string.Empty : ti.year;

								Bass.BASS_StreamFree(stream);

								TrkInfo nInfo = new TrkInfo(len[1],
												filename,
												filesize,
												filedate,
												length,
												"",
												songtitle,
												songartist,
												songalbum,
												songalbumartist,
												songgenre,
												songyear,
												false);
								Trklist.Add(nInfo);
							}
						}
					}

				}

				return true;
			}
			return false;
		}

		/// <summary>
		/// Fügt einen  Track der Playlist  chB2 hinzu.
		/// </summary>
		/// <param name="param">Command - Struktur</param>
		/// <param name="bFromMaster">Entscheided, ob die Kommandostruct. von CN - Master is.</param>
		/// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool AddFile(List<string> param, bool bFromMaster)
		{
			if (param.Count <= 0)
				return false;

			int stream;
			double length;
			string freeParam = string.Empty;

			string user_string = "";
			// param[2] is the file name. It is unescaped with QDeSlash only for master requests,
			// since internal callers such as LoadOldPlaylistFile pass a raw path.
			user_string = param[2];
			if (bFromMaster)
				user_string = Slash.QDeSlash(user_string);

			// A fourth element carries the free parameter, which GetPlaylistID and
			// GetIDCurrentTrack later echo back.
			if (param.Count == 4)
			{
				freeParam = param[3];
				if (bFromMaster)
					freeParam = Slash.QDeSlash(freeParam);
			}

			// A non-empty audio path is put in front of the name. Path.Combine returns the second
			// argument unchanged when it is rooted, so absolute paths pass through as given.
			if (Audiopfad != string.Empty)
				user_string = Path.Combine(Audiopfad, user_string);

			FileInfo fi;
			try
			{
				fi = new FileInfo(user_string);
			}
			catch(IOException ex)
			{
				OnGUIEvent(new List<string>(){"GUI", "ShowErrorMessage", ex.Message});
			    fi = null;
			}
			// A missing file is answered with a Nack for the master and with a GUI error-dialog
			// request otherwise; nothing is added to the list.
			if (fi == null || !fi.Exists)
			{
                if (bFromMaster)
                    OnEvent("Nack/" + Slash.QSlash("File: " + user_string + " doesn't exist on Hostsystem"));
                else
                    OnGUIEvent(new List<string>() { "GUI", "ShowErrorMessage", "File not found", "File: " + user_string + " doesn't exist on Hostsystem" });
				return false;
			}

			string songtitle = "";
			string songartist = "";
			string songalbum = "";
			string songalbumartist = "";
			string songgenre = "";
			string songyear = "";
			if (user_string.EndsWith("cda"))
			{
				// BASS_CD_StreamGetTrack packs the drive into the high word and the track into the
				// low word; on -1 the raw -1 is passed on with drive 0. The CD length is converted
				// from seconds to milliseconds.
				stream = BassCd.BASS_CD_StreamCreateFile(user_string, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_STREAM_PRESCAN);// konvertiert auf WAV
				int track = BassCd.BASS_CD_StreamGetTrack(stream);
				int drive = 0;
				if (track != -1)
				{
					drive = Utils.HighWord32(track);
					track = Utils.LowWord32(track);
				}
				length = BassCd.BASS_CD_GetTrackLengthSeconds(drive, track) * 1000;
			}
			else
			{
				stream = Bass.BASS_StreamCreateFile(user_string, 0, 0, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_STREAM_PRESCAN);// konvertiert auf WAV
				// Multiplying the byte length by 1000 before the conversion yields milliseconds
				// directly. For a 48 kHz stereo float stream (384,000 bytes per second), 3,840,000
				// bytes give 3,840,000,000 / 384,000 = 10,000 ms.
				length = Bass.BASS_ChannelBytes2Seconds(stream, Bass.BASS_ChannelGetLength(stream) * 1000);

				//Tag-Werte
				TAG_INFO ti = BassTags.BASS_TAG_GetFromFile(user_string, false, true);
				// A file with no tags and a tag block with missing fields both leave empty
				// strings.
				if (ti != null)
				{
					songtitle = (ti.title == null) ? string.Empty : ti.title;
					songartist = (ti.artist == null) ? string.Empty : ti.artist;
					songalbum = (ti.album == null) ? string.Empty : ti.album;
					songalbumartist = (ti.albumartist == null) ? string.Empty : ti.albumartist;
					songgenre = (ti.genre == null) ? string.Empty : ti.genre;
					songyear = (ti.year == null) ? string.Empty : ti.year;
				}
			}
			string filename = fi.Name;
			long filesize = fi.Length;
			DateTime filedate = fi.LastWriteTime;

			lock (TrklistLock)
			{
				// The GUI row index is Count before the append, which is the new entry's 0-based
				// position; the final true marks the file as present.
				GDUTrack = new List<string>()
										   {
											   Name,
											   "ResAddToPlaylist",
											   XmlConvert.ToString(Trklist.Count)
										   };
				GDUTrack.Add(user_string);
				GDUTrack.Add(filename);
				GDUTrack.Add(XmlConvert.ToString(length));
				GDUTrack.Add(songtitle);
				GDUTrack.Add(songartist);
				GDUTrack.Add(songalbum);
				GDUTrack.Add(songalbumartist);
				GDUTrack.Add(songgenre);
				GDUTrack.Add(songyear);
				GDUTrack.Add("true");
				OnGUIEvent(GDUTrack);

				// The measuring stream is freed before the entry is stored; only file metadata,
				// length and tags are kept.
				Bass.BASS_StreamFree(stream);
				TrkInfo nInfo = new TrkInfo(user_string,
								filename,
								filesize,
								filedate,
								length,
								freeParam,
								songtitle,
								songartist,
								songalbum,
								songalbumartist,
								songgenre,
								songyear,
								true);
				Trklist.Add(nInfo);
			}
			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private bool AddFileFast(List<string> param, bool bFromMaster)
		{
			// Begrenzung der Dateilaenge wird hier nicht beruecksichtigt
			if (param.Count <= 0)
				return false;
			// Skips decoding and tag reading: length 0 and N/A tags are stored. GetPlaylistLength
			// and SetPlaylistPosition therefore treat such entries as zero length until
			// UpdateTrackInfo rereads them.
			string path;
			try
			{
				path = Slash.QDeSlash(param[2]);
			}
			catch
			{
				path = param[2];
			}

			// Existence is checked on the name as given and again after the audio path has been
			// combined with it; both checks must pass.
			FileInfo fi = new FileInfo(path);
			if (!fi.Exists)
			{
                OnEvent("Nack/" + Slash.QSlash("File: " + path + " doesn't exist on Hostsystem"));
				return false;
			}

			string freeParam = string.Empty;
			if (param.Count == 4)
			{
				try
				{
					freeParam = Slash.QDeSlash(param[3]);
				}
				catch
				{
					freeParam = param[3];
				}
			}

			if (Audiopfad != null)
				path = Path.Combine(Audiopfad, path);

			if (!string.IsNullOrEmpty(path))
			{
				try
				{
					fi = new FileInfo(path);
					if (!fi.Exists)
					{
                        OnGUIEvent(GDUTrack);
                        string emsg = "File: " + path + " doesn't exist on Hostsystem";
						emsg = Slash.QSlash(emsg);
						OnEvent("Nack/" + emsg);
						return false;
					}

					string filename = fi.Name;
					long filesize = fi.Length;
					DateTime filedate = fi.LastWriteTime;

					lock (TrklistLock)
					{
						GDUTrack = new List<string>()
					{
						Name,
						"ResAddToPlaylist",
						XmlConvert.ToString(Trklist.Count)
					};
						GDUTrack.Add(path);
						GDUTrack.Add(filename);
						GDUTrack.Add("0.0");
						GDUTrack.Add("N/A");
						GDUTrack.Add("N/A");
						GDUTrack.Add("N/A");
						GDUTrack.Add("N/A");
						GDUTrack.Add("N/A");
						GDUTrack.Add("N/A");
						GDUTrack.Add("true");
						OnGUIEvent(GDUTrack);

						TrkInfo nInfo = new TrkInfo(path,
										filename,
										filesize,
										filedate,
										0,
										freeParam,
										"N/A",
										"N/A",
										"N/A",
										"N/A",
										"N/A",
										"N/A",
										true);
						Trklist.Add(nInfo);
					}
					return true;
				}
				catch
				{
					string emsg = "Fehler in der Datenstruktur";
					emsg = Slash.QSlash(emsg);
					OnEvent("Nack/" + emsg);
					return false;
				}
			}
			return false;
		}
		/// <summary>
		/// Fügt einen Track an der im index angegebenen Stelle von chB2 ein.
		/// </summary>
		/// <param name="param">Command - Struktur</param>
		/// <param name="bFromMaster">Entscheided, ob die Kommandostruct. von CN - Master is.</param>
		/// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool InsertFile(List<string> param, bool bFromMaster)
		{
			if (param.Count <= 0)
				return false;
			string path;
			try
			{
				path = Slash.QDeSlash(param[2]);
			}
			catch
			{
				path = param[2];
			}
			// The position is 1-based and is converted to 0-based. An index at or past the end
			// appends, and one below 0 gets a Nack.
			int index = XmlConvert.ToInt32(param[3]);
			index--;

			string freeParam = string.Empty;
			if (param.Count == 5)
			{
				try
				{
					freeParam = Slash.QDeSlash(param[4]);
				}
				catch
				{
					freeParam = param[4];
				}
			}

			if (Audiopfad != null)
				path = Path.Combine(Audiopfad, path);

			if (path != null)
			{
				// The file is decoded and its tags read before the existence test. A null tag
				// result falls back to an empty TAG_INFO, so every tag field then reads as empty.
				int stream = Bass.BASS_StreamCreateFile(path, 0, 0,
														BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_STREAM_PRESCAN);// konvertiert auf WAV
				double len = Bass.BASS_ChannelBytes2Seconds(stream, Bass.BASS_ChannelGetLength(stream) * 1000);

				TAG_INFO ti = BassTags.BASS_TAG_GetFromFile(path, false, true) ?? new TAG_INFO();
				string songtitel = (ti.title == null) ? string.Empty : ti.title;
				string songartist = (ti.artist == null) ? string.Empty : ti.artist;
				string songalbum = (ti.album == null) ? string.Empty : ti.album;
				string songalbumartist = (ti.albumartist == null) ? string.Empty : ti.albumartist;
				string songgenre = (ti.genre == null) ? string.Empty : ti.genre;
				string songyear = (ti.year == null) ? string.Empty : ti.year;

				FileInfo fi = new FileInfo(path);
				// A missing file is still inserted, marked as absent, so the list keeps its slot;
				// the caller then gets a Nack and false.
				if (!fi.Exists)
				{
					lock (TrklistLock)
					{
						GDUTrack = new List<string>()
					{
						Name,
						"ResAddToPlaylist",
						XmlConvert.ToString(Trklist.Count)
					};
						GDUTrack.Add(path);
						GDUTrack.Add("");
						GDUTrack.Add("0.0");
						GDUTrack.Add("N/A");
						GDUTrack.Add("N/A");
						GDUTrack.Add("N/A");
						GDUTrack.Add("N/A");
						GDUTrack.Add("N/A");
						GDUTrack.Add("N/A");
						GDUTrack.Add("false");
						OnGUIEvent(GDUTrack);

						Bass.BASS_StreamFree(stream);

						TrkInfo missingInfo = new TrkInfo(path,
										"",
										0,
										new DateTime(1666, 6, 6, 0, 0, 0, 0),
										len,
										freeParam,
										songtitel,
										songartist,
										songalbum,
										songalbumartist,
										songgenre,
										songyear,
										false);
						if (index >= Trklist.Count)
						{
							Trklist.Add(missingInfo);
							return true;
						}
						else if (index < 0)
						{
							string error = "Index kleiner 1 nicht zulässig";
							error = Slash.QSlash(error);
							OnEvent("Nack/" + error);
							return false;
						}
						else
							Trklist.Insert(index, missingInfo);
					}
					string emsg = "Angegebene Datei ist nicht vorhanden";
					emsg = Slash.QSlash(emsg);
					OnEvent("Nack/" + emsg);
					return false;
				}

				string filename = fi.Name;
				long filesize = fi.Length;
				DateTime filedate = fi.LastWriteTime;

				GDUTrack = new List<string>()
				{
					Name,
					"ResInsertIntoPlaylist",
					XmlConvert.ToString(index + 1)
				};
				GDUTrack.Add(path);
				GDUTrack.Add(filename);
				GDUTrack.Add(XmlConvert.ToString(len));
				GDUTrack.Add(songtitel);
				GDUTrack.Add(songartist);
				GDUTrack.Add(songalbum);
				GDUTrack.Add(songalbumartist);
				GDUTrack.Add(songgenre);
				GDUTrack.Add(songyear);
				GDUTrack.Add("true");
				OnGUIEvent(GDUTrack);

				Bass.BASS_StreamFree(stream);
				TrkInfo nInfo = new TrkInfo(path,
								filename,
								filesize,
								filedate,
								len,
								freeParam,
								songtitel,
								songartist,
								songalbum,
								songalbumartist,
								songgenre,
								songyear,
								true);
				lock (TrklistLock)
				{
					if (index >= Trklist.Count)
						Trklist.Add(nInfo);
					else if (index < 0)
					{
						string error = "Index kleiner 1 nicht zulässig";
						error = Slash.QSlash(error);
						OnEvent("Nack/" + error);
						return true;
					}
					else
						Trklist.Insert(index, nInfo);
				}
				return true;
			}
			return false;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private bool InsertFileFast(List<string> param, bool bFromMaster)
		{
			if (param.Count <= 0)
				return false;

			string path;
			try
			{
				path = Slash.QDeSlash(param[2]);
			}
			catch
			{
				path = param[2];
			}
			int index = XmlConvert.ToInt32(param[3]);
			index--;

			string freeParam = string.Empty;
			if (param.Count == 5)
			{
				try
				{
					freeParam = Slash.QDeSlash(param[4]);
				}
				catch
				{
					freeParam = param[4];
				}
			}

			if (Audiopfad != null)
				path = Path.Combine(Audiopfad, path);

			if (path != null)
			{
				// Works like InsertFile without decoding: length 0 and N/A tags are stored. A
				// missing file is still inserted, with an absence marker in the GUI row, before
				// the Nack.
				FileInfo fi = new FileInfo(path);
				if (!fi.Exists)
				{
					GDUTrack = new List<string>()
					{
						Name,
						"ResInsertIntoPlaylist",
						XmlConvert.ToString(index + 1)
					};
					GDUTrack.Add(path);
					GDUTrack.Add("");
					GDUTrack.Add("0");
					GDUTrack.Add("N/A");
					GDUTrack.Add("N/A");
					GDUTrack.Add("N/A");
					GDUTrack.Add("N/A");
					GDUTrack.Add("N/A");
					GDUTrack.Add("N/A");
					GDUTrack.Add("false");
					OnGUIEvent(GDUTrack);

					TrkInfo missingInfo = new TrkInfo(path,
									"",
									0,
									new DateTime(1666, 6, 6, 0, 0, 0, 0),
									0,
									freeParam,
									"N/A",
									"N/A",
									"N/A",
									"N/A",
									"N/A",
									"N/A",
									true);
					lock (TrklistLock)
					{
						if (index >= Trklist.Count)
						{
							Trklist.Add(missingInfo);
							return true;
						}
						else if (index < 0)
						{
							string error = "Index kleiner 1 nicht zulässig";
							error = Slash.QSlash(error);
							OnEvent("Nack/" + error);
							return false;
						}
						else
							Trklist.Insert(index, missingInfo);
					}

					string emsg = "Angegebene Datei ist nicht vorhanden";
					emsg = Slash.QSlash(emsg);
					OnEvent("Nack/" + emsg);
					return false;
				}

				string filename = fi.Name;
				long filesize = fi.Length;
				DateTime filedate = fi.LastWriteTime;

				GDUTrack = new List<string>()
					{
						Name,
						"ResInsertIntoPlaylist",
						XmlConvert.ToString(index + 1)
					};
				GDUTrack.Add(path);
				GDUTrack.Add(filename);
				GDUTrack.Add("0");
				GDUTrack.Add("N/A");
				GDUTrack.Add("N/A");
				GDUTrack.Add("N/A");
				GDUTrack.Add("N/A");
				GDUTrack.Add("N/A");
				GDUTrack.Add("N/A");
				GDUTrack.Add("true");
				OnGUIEvent(GDUTrack);

				TrkInfo nInfo = new TrkInfo(path,
								filename,
								filesize,
								filedate,
								0,
								freeParam,
								"N/A",
								"N/A",
								"N/A",
								"N/A",
								"N/A",
								"N/A",
								true);
				lock (TrklistLock)
				{
					if (index >= Trklist.Count)
						Trklist.Add(nInfo);
					else if (index < 0)
					{
						string error = "Index kleiner 1 nicht zulässig";
						error = Slash.QSlash(error);
						OnEvent("Nack/" + error);
						return true;
					}
					else
						Trklist.Insert(index, nInfo);
				}
				return true;
			}
			return false;
		}

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool ClearPlaylist(List<string> param, bool bFromMaster)
		{
			// Stop runs first so the source stream is released before the entries are cleared.
			Stop();
			lock (TrklistLock)
			{
				Trklist.Clear();
			}
			GDUTrack = new List<string>()
					{
						Name,
						"ResClearPlaylist"
					};
			OnGUIEvent(GDUTrack);
			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private bool UpdateTrackInfo(List<string> param, bool bFromMaster)
		{
			if (param.Count <= 0)
				return false;
			// Unlike the user-facing commands, this index is 0-based and is not shifted. The
			// entry's length and tags are reread from its file, the GUI row is sent again, and the
			// entry is stored back in place.
			int index = XmlConvert.ToInt32(param[2]);

			lock (TrklistLock)
			{
				if (index >= 0 && index < Trklist.Count)
				{
					TrkInfo nInfo = Trklist[index];
					int stream = Bass.BASS_StreamCreateFile(nInfo.FileDest, 0, 0, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE | BASSFlag.BASS_STREAM_PRESCAN);// konvertiert auf WAV
					// Byte length times 1000 gives milliseconds, as in AddFile.
					double len = Bass.BASS_ChannelBytes2Seconds(stream, Bass.BASS_ChannelGetLength(stream) * 1000);
					nInfo.Length = len;

					TAG_INFO ti = BassTags.BASS_TAG_GetFromFile(nInfo.FileDest, false, true) ?? new TAG_INFO();
					nInfo.TagTitle = (ti.title == null) ? string.Empty : ti.title;
					nInfo.TagArtist = (ti.artist == null) ? string.Empty : ti.artist;
					nInfo.TagAlbumTitle = (ti.album == null) ? string.Empty : ti.album;
					nInfo.TagAlbumArtist = (ti.albumartist == null) ? string.Empty : ti.albumartist;
					nInfo.TagGenre = (ti.genre == null) ? string.Empty : ti.genre;
					nInfo.TagYear = (ti.year == null) ? string.Empty : ti.year;

					GDUTrack = new List<string>()
					{
						Name,
						"ResAddToPlaylist",
						param[2]
					};
					GDUTrack.Add(nInfo.FileDest);
					GDUTrack.Add(nInfo.FileName);
					GDUTrack.Add(XmlConvert.ToString(len));
					GDUTrack.Add(nInfo.TagTitle);
					GDUTrack.Add(nInfo.TagArtist);
					GDUTrack.Add(nInfo.TagAlbumTitle);
					GDUTrack.Add(nInfo.TagAlbumArtist);
					GDUTrack.Add(nInfo.TagGenre);
					GDUTrack.Add(nInfo.TagYear);

					GDUTrack.Add("true");
					OnGUIEvent(GDUTrack);

					Bass.BASS_StreamFree(stream);
					Trklist[index] = nInfo;
					return true;
				}

					string error = "Probleme beim aktualisieren der Trackinformationen";
					error = Slash.QSlash(error);
					OnEvent("Nack/" + error);
					return false;
			}
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool LoadOldPlaylistFile(List<string> param, bool bFromMaster)
		{
			if (param.Count <= 0)
				return false;

			// param follows the layout Load builds: FileDest at index 2, FileName 3, FileSize 4,
			// FileDate 5, Length 6, FreeParam 7 and tags 8 to 13.
			DateTime filedate = XmlConvert.ToDateTime(param[5], XmlDateTimeSerializationMode.Local);
			long filesize = XmlConvert.ToInt64(param[4]);

			if (param[2] != null)
			{
				FileInfo fi = new FileInfo(param[2]);

				//Falls die Datei gelöscht wurde, den Eintrag als nicht vorhanden übernehmen
				if (!fi.Exists)
				{
					lock (TrklistLock)
					{
                        GDUTrack = new List<string>()
					{
						Name,
						"ResAddToPlaylist",
						XmlConvert.ToString(Trklist.Count + 1)
					};
						GDUTrack.Add(param[2]);
						GDUTrack.Add(param[3]);
						GDUTrack.Add(param[6]);
						GDUTrack.Add(param[8]);
						GDUTrack.Add(param[9]);
						GDUTrack.Add(param[10]);
						GDUTrack.Add(param[11]);
						GDUTrack.Add(param[12]);
						GDUTrack.Add(param[13]);
						GDUTrack.Add("false");
						OnGUIEvent(GDUTrack);

						TrkInfo nInfo = new TrkInfo(param[2],
										param[3],
										filesize,
										filedate,
										XmlConvert.ToDouble(param[6]),
										param[7],
										param[8],
										param[9],
										param[10],
										param[11],
										param[12],
										param[13],
										false);
						Trklist.Add(nInfo);
					}

					return true;
				}

				//Falls die Datei unverändert ist, die gespeicherten Werte übernehmen, sonst neu einlesen
				if (fi.Length == filesize && fi.LastWriteTime == filedate)
				{
					try
					{
						lock (TrklistLock)
						{
							GDUTrack = new List<string>()
					{
						Name,
						"ResAddToPlaylist",
						XmlConvert.ToString(Trklist.Count + 1)
					};
							GDUTrack.Add(param[2]);
							GDUTrack.Add(param[3]);
							GDUTrack.Add(param[6]);
							GDUTrack.Add(param[8]);
							GDUTrack.Add(param[9]);
							GDUTrack.Add(param[10]);
							GDUTrack.Add(param[11]);
							GDUTrack.Add(param[12]);
							GDUTrack.Add(param[13]);
							GDUTrack.Add("true");
							OnGUIEvent(GDUTrack);

							TrkInfo nInfo = new TrkInfo(param[2],
											param[3],
											filesize,
											filedate,
											XmlConvert.ToDouble(param[6]),
											param[7],
											param[8],
											param[9],
											param[10],
											param[11],
											param[12],
											param[13],
											true);
							Trklist.Add(nInfo);
						}
						return true;
					}
					catch (FileNotFoundException)
					{
						string error = "Angegebene Datei ist bei LoadOldPlaylistFile nicht vorhanden";
						error = Slash.QSlash(error);
						OnEvent("Nack/" + error);
						return false;
					}
					catch
					{
						string error = "Genereller Fehler bei LoadOldPlaylistFile";
						error = Slash.QSlash(error);
						OnEvent("Nack/" + error);
						return false;
					}
				}
				// A changed file is re-added through AddFile with its stored path and free
				// parameter, which decodes it again for a fresh length and fresh tags.
				List<string> ref_param = new List<string>()
					{
						Name,
						"AddFile"
					};
				ref_param.Add(param[2]);
				ref_param.Add(param[7]);

				AddFile(ref_param, false);

				return true;
			}
			{
				string error = "Probleme beim Hinzufügen der alten Playlistdateien";
				error = Slash.QSlash(error);
				OnEvent("Nack/" + error);
				return false;
			}
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool RemoveFromPlaylist(List<string> param, bool bFromMaster)
		{
            string error;
            if (param.Count <= 1)
            {
                error = "Unzulässige Kommandostruktur";
                error = Slash.QSlash(error);
                OnEvent("Nack/" + error);
                return false;
            }
            // Master requests are 1-based and are shifted here; internal ones are already 0-based.
            int index = XmlConvert.ToInt32(param[2]);
			if(bFromMaster)index--;
			lock (TrklistLock)
			{
				if (index < 0 || index >= Trklist.Count)
				{
					error = "Index nicht zulässig";
					error = Slash.QSlash(error);
					OnEvent("Nack/" + error);
					return false;
				}
				// Removing the entry under the cursor stops playback first, so no stream keeps
				// playing for an entry that is gone.
				if (index == Trk)
				{
					Stop();
				}
				Trklist.RemoveAt(index);
				// Cursors past the removed entry move down by one so they keep naming the same
				// track: with Trk at 4, removing entry 2 leaves Trk at 3.
				if (index < Trk) Trk--;
				if (index < Trackindex) Trackindex--;
			}
			GDUTrack = new List<string>()
						{
							Name,
							"ResRemoveFromPlaylist"
						};

			// The GUI gets the 0-based index that was removed.
			GDUTrack.Add(XmlConvert.ToString(index));
			OnGUIEvent(GDUTrack);
			return true;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool LoopFlag(List<string> param, bool bFromMaster)
		{

			GDULoopState = new List<string>()
					{
						Name,
						"ResLoopState"
					};

		    // Count 2 toggles the flag and Count 3 sets it from the boolean; the result goes to
		    // the GUI either way. ContinueFlag and RandomFlag follow the same pattern.
		    if (param.Count <= 1)
		        return false;

		    if (param.Count <= 2)
			{
				Loopflag = !Loopflag;

				GDULoopState.Add(XmlConvert.ToString(Loopflag));
				OnGUIEvent(GDULoopState);
				return true;
			}
			if (2 < param.Count)
			{
				var dummy = XmlConvert.ToBoolean(param[2]);
				Loopflag = dummy;
				GDULoopState.Add(XmlConvert.ToString(dummy));
				OnGUIEvent(GDULoopState);
				return true;
			}
			return false;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool ContinueFlag(List<string> param, bool bFromMaster)
		{

			GDUContinueState = new List<string>()
					{
						Name,
						"ResContinueState"
					};

		    if (param.Count <= 1)
		        return false;

		    if (param.Count <= 2)
			{
				Continueflag = !Continueflag;

				GDUContinueState.Add(XmlConvert.ToString(Continueflag));
				OnGUIEvent(GDUContinueState);
				return true;
			}
			if (2 < param.Count)
			{
				var dummy = XmlConvert.ToBoolean(param[2]);
				Continueflag = dummy;
				GDUContinueState.Add(XmlConvert.ToString(dummy));
                OnGUIEvent(GDUContinueState);
                return true;
			}
			return false;
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool RandomFlag(List<string> param, bool bFromMaster)
		{

			GDURandomState = new List<string>()
					{
						Name,
						"ResRandomState"
					};

		    if (param.Count <= 1)
		        return false;

		    if (param.Count <= 2)
			{
				Randomflag = !Randomflag;

				GDURandomState.Add(XmlConvert.ToString(Randomflag));
				OnGUIEvent(GDURandomState);
				return true;
			}
			if (2 < param.Count)
			{
				var dummy = XmlConvert.ToBoolean(param[2]);
				Randomflag = dummy;
				GDURandomState.Add(XmlConvert.ToString(dummy));
                OnGUIEvent(GDURandomState);
                return true;
			}
			return false;
		}
		#endregion
		#region Player Events
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override double GetAbsPos()
        {
            // Returns the absolute playlist time in milliseconds: the current decode position plus
            // the stored lengths of all entries before Trackindex. Entries of 180,000 and 200,000
            // ms, with 5 s played of the third, give 385,000.
            long pos = Bass.BASS_ChannelGetPosition(_sourceStream);
            double BASSTime;
            double totallength = 0;

            BASSTime = Bass.BASS_ChannelBytes2Seconds(_sourceStream, pos) * 1000;
            lock (TrklistLock)
            {
                for (int i = 0; i < Trackindex; i++)
                {
                    totallength += Trklist[i].Length;
                }
            }
            return BASSTime + totallength;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private   bool RandomPlayList(int startno)
		{
			// Erstellt eine "randomisierte" Liste aller Tracks
			lock (TrklistLock)
			{
			    // Builds the list 0..Count-1 and shuffles it: each position i swaps with a random
			    // k from 0 to i, which gives every order the same chance. A requested start index
			    // is then moved to the head, so [2,0,1] with startno 0 becomes [0,2,1]; -1 leaves
			    // the shuffle as it is.
			    arl = Enumerable.Range(0, Trklist.Count).ToList();
                for (int i = 1; i < arl.Count; i++)
                {
                    int k = rnd.Next(i + 1);
                    int value = arl[k];
                    arl[k] = arl[i];
                    arl[i] = value;
                } 

				//falls explizit ein Track verlangt ist, an den Anfang der Abspielliste rücken
				if (startno >= 0)
				{
					arl.Remove(startno);
					arl.Insert(0, startno);
				}
			}
			return true;
		}

		private delegate void ExecEndSyncCallback();
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void EndSync(int handle, int channel, int data, IntPtr user) // called when the music ends
		{
			// The sync is removed, and ExecEndSync is started on a thread-pool thread through
			// BeginInvoke. The callback therefore returns at once instead of running Nexttrack,
			// which stops and frees this same stream, inside it.
			Bass.BASS_ChannelRemoveSync(_sourceStream, _endTrackSync);
			_endTrackSync = 0;
			var cb = new ExecEndSyncCallback(ExecEndSync);
			cb.BeginInvoke(EndAsyncEndSync, cb);
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void ExecEndSync()
		{
			// TrackEnd is reported before the advance, so listeners see it ahead of any NewTrack
			// or PlayListEnd. Passing null is allowed because Nexttrack never reads its
			// parameters.
			OnEvent("TrackEnd");
			Nexttrack(null, false);
		}
        /// <summary>
        /// EndInvoke completes the asynchronous call and rethrows here any exception that
        /// ExecEndSync raised.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void EndAsyncEndSync(IAsyncResult ar)
		{
			((ExecEndSyncCallback) ar.AsyncState).EndInvoke(ar);
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void GUIUpdate(object state)
		{
			// Sends the playback position to the GUI. It returns early when nothing is playing or
			// the source has stopped; otherwise it writes the position in milliseconds into slot 2
			// of the shared GDUActTime list and sends that list.
			if (!playing || _sourceStream == 0)
				return;

			//falls der Kanal gestoppt ist, dann return
			if (Bass.BASS_ChannelIsActive(_sourceStream) == BASSActive.BASS_ACTIVE_STOPPED)
				return;


			//BASS-Time-Berechnung
			long pos = Bass.BASS_ChannelGetPosition(_sourceStream);
			double BASSTime;

            BASSTime = Bass.BASS_ChannelBytes2Seconds(_sourceStream, pos) * 1000;

			GDUActTime[2] = XmlConvert.ToString(BASSTime);
            OnGUIDataEvent(GDUActTime);
		}

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private int condition()
		{
			// Encodes the three flags as decimal digits so the switch statements can list every
			// combination: continue on, loop off and random on gives 101.
			return ((Continueflag ? 100 : 0) + (Loopflag ? 10 : 0) + (Randomflag ? 1 : 0));
		}
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private  bool GetConfig(List<string> param, bool bFromMaster)
		{
			// Replays the whole state to the GUI. First comes one ResAddToPlaylist per entry, with
			// its 0-based index and a presence flag checked against the file system. Then comes
			// the cursor track (1-based) if Trk is valid, and finally each setting in turn.
			lock (TrklistLock)
			{
				for (int i = 0; i < Trklist.Count; i++)
				{
					ResAddToPlaylist = new List<string>()
					{
                        Name,
						"ResAddToPlaylist",
						XmlConvert.ToString(i)
					};
					ResAddToPlaylist.Add(Trklist[i].FileDest);
					ResAddToPlaylist.Add(Trklist[i].FileName);
					ResAddToPlaylist.Add(XmlConvert.ToString(Trklist[i].Length));
					ResAddToPlaylist.Add(Trklist[i].TagTitle);
					ResAddToPlaylist.Add(Trklist[i].TagArtist);
					ResAddToPlaylist.Add(Trklist[i].TagAlbumTitle);
					ResAddToPlaylist.Add(Trklist[i].TagAlbumArtist);
					ResAddToPlaylist.Add(Trklist[i].TagGenre);
					ResAddToPlaylist.Add(Trklist[i].TagYear);

					FileInfo fi = new FileInfo(Trklist[i].FileDest);
					if (fi.Exists)
						ResAddToPlaylist.Add("true");
					else
						ResAddToPlaylist.Add("false");

					OnGUIEvent(ResAddToPlaylist);
				}

				if (Trklist.Count > 0 && Trk < Trklist.Count && Trk >= 0)
				{
					GDUTrack = new List<string>()
					{
						Name,
						"ResTrack",
						"0",
						XmlConvert.ToString(Trk + 1),
						Trklist[Trk].FileName,
						Trklist[Trk].FileDest,
						XmlConvert.ToString(Trklist[Trk].Length)
					};
					OnGUIEvent(GDUTrack);
				}
			}
			GDUVolume = new List<string>()
					{
						Name,
						"ResVolume"
					};

			GDUVolume.Add(XmlConvert.ToString(TrackVolume));
			OnGUIEvent(GDUVolume);

		    GDUBalance = new List<string>()
		    {
                Name,
                "ResBalance"
		    };

		    GDUBalance.Add(XmlConvert.ToString(TrackBalance));
            OnGUIEvent(GDUBalance);

			GDULoopState = new List<string>()
					{
						Name,
						"ResLoopState"
					};
			GDULoopState.Add(XmlConvert.ToString(Loopflag));
			OnGUIEvent(GDULoopState);

			GDUContinueState = new List<string>()
					{
						Name,
						"ResContinueState"
					};

			GDUContinueState.Add(XmlConvert.ToString(Continueflag));
			OnGUIEvent(GDUContinueState);

			GDURandomState = new List<string>()
					{
						Name,
						"ResRandomState"
					};

			GDURandomState.Add(XmlConvert.ToString(Randomflag));
			OnGUIEvent(GDURandomState);

			GDUMuteState = new List<string>()
					{
						Name,
						"ResMuteState"
					};

			GDUMuteState.Add(XmlConvert.ToString(Muteflag));
			OnGUIEvent(GDUMuteState);

			GDUState = new List<string>()
					{
						Name,
						"ResState"
					};

			GDUState.Add(State);
			OnGUIEvent(GDUState);

			GDUAudiopath = new List<string>()
					{
						Name,
						"ResAudiopath"
					};

			GDUAudiopath.Add(Audiopfad);
			OnGUIEvent(GDUAudiopath);

			GDUNormalize = new List<string>()
					{
						Name,
						"ResNormalisation"
					};

			GDUNormalize.Add(XmlConvert.ToString(Normalizeflag));
			OnGUIEvent(GDUNormalize);

			return true;
		}
		#endregion
		#region IMTCReader-Member

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void UpdateMTC(int Frame)
		{
		}

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void SetMTC(int Frame)
		{
		}

		#endregion
	}
}
