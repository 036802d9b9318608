/*
 * Mounts a connected iPod through SharePodLib, reports its tracks and playlists as events, and
 * plays a chosen track into a BASS mixer whose two channels are split into left and right output
 * pins. Commands arrive as string lists. Most handlers first check param.Count and, except Stop,
 * Pause and Resume, require that GetConnectedIPod has set _iPod; problems are reported as "Nack/"
 * events with QSlash-escaped text. Play finds a track by Id in the device's full track list, opens
 * the file under the drive letter, and adds it to the mixer after Stop has freed the previous
 * source. LoadPlaylist fills the playlist list that GetPlaylist reports, while Pause, Resume and
 * Stop act on _sourceStream.
 */
namespace dorvoVel.Core
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using SharePodLib;
    using SharePodLib.Exceptions;
    using SharePodLib.Parsers.iTunesDB;
    using Un4seen.Bass;
    using Un4seen.Bass.AddOn.Mix;
    using iSObjects.Net;

    /// <summary>
    /// Audio unit with no input pins and two output pins, fed only by the file stream that Play
    /// attaches to the internal mixer.
    /// </summary>
    internal class IpodUnit : AudioUnitBase
    {
        /// <summary>
        /// Decode-only float stereo mixer at _samplerate; Play adds each source channel here, and
        /// the two split streams pull their data from it.
        /// </summary>
        private int _output;
        /// <summary>
        /// Split stream carrying only mixer channel 0; in the channel map { 0, -1 } the -1 ends the
        /// list, so the split is mono.
        /// </summary>
        private int _outputL;
        private int _outputR;
        /// <summary>
        /// Null until GetConnectedIPod succeeds; ReleaseIPod saves and unlocks the device but
        /// leaves this reference set.
        /// </summary>
        private SharePodLib.IPod _iPod;
        /// <summary>
        /// Tracks of the playlist last matched by LoadPlaylist, in the playlist's order;
        /// GetPlaylist reports them.
        /// </summary>
        private List<Track> playlist;
        /// <summary>
        /// Default only; the constructor always overwrites it with the samplerate argument.
        /// </summary>
        private int _samplerate = 48000;
        /// <summary>
        /// BASS handle of the playing file, or 0 when nothing is loaded; Stop frees it and resets
        /// it to 0.
        /// </summary>
        private int _sourceStream;
        /// <summary>
        /// True while the source channel is paused in the mixer; Pause toggles it and Resume clears
        /// it.
        /// </summary>
        private bool pauseflag;
        /// <summary>
        /// Full path of the track chosen by Play, from which Play creates the source stream.
        /// </summary>
        private string currfile;

        #region Konstruktor / Methods

        /// <summary>
        /// Erstellt eine Audioinstanz
        /// </summary>
        internal IpodUnit(string name, int samplerate)
            : base(name)
        {
            // The two output pins are the left and right splits created below, so CountOfInputs
            // stays 0.
            playlist = new List<Track>();
            currfile = "";
            _samplerate = samplerate;
            CountOfInputs = 0;
            CountOfOutputs = 2;

            //sets the type:
            Type = "IpodUnit";

            // Static SharePodLib device events; both handlers only forward a notice as a Nack
            // event.
            SharePodLib.Device.IPodDisconnected += new SharePodLib.Device.IPodDisconnectedHandler(Device_IPodDisconnect);
            SharePodLib.Device.IPodConnected += new SharePodLib.Device.IPodConnectedHandler(Device_IPodConnected);

            //Stream für die Verteilung erstellen: 
            this._output = BassMix.BASS_Mixer_StreamCreate(_samplerate, 2,
                BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE);

            // If a split cannot be created, a Nack is raised and _outputL or _outputR keeps its
            // default 0, which the pins below are then built with.
            try
            {
                _outputL = BassMix.BASS_Split_StreamCreate(_output, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE, new int[] { 0, -1 });
                _outputR = BassMix.BASS_Split_StreamCreate(_output, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE, new int[] { 1, -1 });
            }
            catch
            {
                string s = "Fehler in der Bass Bibliothek beim Stream des Ipod";
                s = s.QSlash();
                OnEvent("Nack/" + s);
            }
            
            // Pin numbers are 1-based: i == 0 gives pin 1 with the left split, i == 1 gives pin 2
            // with the right split.
            for (int i = 0; i < CountOfOutputs; i++)
            {
                if (i == 0) Streams.Add(new PinHandle(Name, i + 1, PinTyp.Out, _outputL));
                if (i == 1) Streams.Add(new PinHandle(Name, i + 1, PinTyp.Out, _outputR));
            }

            // Each entry binds a command name and parameter pattern to a handler. Handlers receive
            // the whole list, where entries 0 and 1 hold unit and command name, so the first
            // argument is param[2].
            Commands.Add(new ASCommand(null, "GetConnectedIPod", "", "Angeschlossenen IPod mounten ", true, GetConnectedIPod));
            Commands.Add(new ASCommand(null, "ReleaseIPod", "", "angeschlossenen Ipod auswerfen", true, ReleaseIPod));
            Commands.Add(new ASCommand(null, "GetAllTracks", "", "gibt jeden Track zurück, der auf dem Ipod vorhanden ist", true, GetAllTracks));
            Commands.Add(new ASCommand(null, "GetAllPlaylists", "", "überbrückt das Delay, keine Signalbeeinflussung", true, GetAllPlaylists));
            Commands.Add(new ASCommand(null, "LoadPlaylist", "/[STRING]", "lädt die übergebene Playlist", true, LoadPlaylist));
            Commands.Add(new ASCommand(null, "GetPlaylist", "", "gibt jeden Track zurück, der auf dem Ipod vorhanden ist", true, GetPlaylist));
            Commands.Add(new ASCommand(null, "Play", "/[INTEGER]", "spielt den über ID gewählten Track ab", true, Play));
            Commands.Add(new ASCommand(null, "Stop", "", "lädt die übergebene Playlist", true, Stop));
            Commands.Add(new ASCommand(null, "Pause", "", "lädt die übergebene Playlist", true, Pause));
            Commands.Add(new ASCommand(null, "Resume", "", "lädt die übergebene Playlist", true, Resume));
            Commands.Add(new ASCommand(null, "GetConfig", "", "Kommando für die Gui", false, GetConfig));
            Commands.Add(new ASCommand(null, "Destroy", "", "Zerstört den EQ", false, IpodUnit_Destroy));

            // TrackEntry and TrackListEnd are raised by both GetAllTracks and GetPlaylist;
            // PlaylistEntry and PlaylistsEnd by GetAllPlaylists.
            Events.Add(new dorvoVel.ASEventArgs.ASEvent(null, "TrackEntry", "/[STRING]/[STRING]", "einzelner auf dem Ipod vorhandener Track"));
            Events.Add(new dorvoVel.ASEventArgs.ASEvent(null, "TrackListEnd", "/[STRING]/[STRING]", "einzelner auf dem Ipod vorhandener Track"));
            Events.Add(new dorvoVel.ASEventArgs.ASEvent(null, "PlaylistEntry", "/[STRING]/[STRING]", "einzelner auf dem Ipod vorhandener Track"));
            Events.Add(new dorvoVel.ASEventArgs.ASEvent(null, "PlaylistsEnd", "/[STRING]/[STRING]", "einzelner auf dem Ipod vorhandener Track"));
            Events.Add(new dorvoVel.ASEventArgs.ASEvent(null, "Nack", "/[STRING]", "signalisiert einen Fehler"));
        }

        /// <summary>
        /// Persistiert die Parameter in Config
        /// </summary>
        internal override void Save(XmlElement Config)
        {
            // Only base state is persisted; no iPod or playback state is written to Config.
            base.Save(Config);
        }

        /// <summary>
        /// Eigene Config-Items laden
        /// </summary>
        internal override bool Load(XmlElement Config, List<string> LoadProtocol)
        {
            base.Load(Config, LoadProtocol);
            return true;
        }

        private void Device_IPodDisconnect(string driveLetter)
        {
            string s = "IPod wurde entfernt";
            s = s.QSlash();
            OnEvent("Nack/"+s);
        }
        private void Device_IPodConnected(IPod iPod)
        {
            string s = "IPod wurde angeschlossen";
            s = s.QSlash();
            OnEvent("Nack/"+s);
        }

        /// <summary>
        /// Destroy Command: löscht diese Audiounit
        /// </summary>
        private bool IpodUnit_Destroy(List<string> param, bool bFromMaster)
        {
            Dispose();
            return true;
        }

        #endregion

        #region Audio-Specifics

        /// <summary>
        /// Saves pending changes and releases the device lock before the pins and streams are torn
        /// down.
        /// </summary>
        protected override bool DestroyUnit()
        {
            if (_iPod != null)
            {
                _iPod.SaveChanges();
                _iPod.ReleaseLock();
            }
            for (int i = 0; i < CountOfInputs; i++)
            {
                if (Streams[i] != null)
                {
                    BassMix.BASS_Mixer_ChannelRemove(Streams[i].StreamID);
                    Bass.BASS_StreamFree(Streams[i].StreamID);
                    Streams[i].Dispose();
                }
                Bass.BASS_StreamFree(_output);
                _output = 0;
            }
            // Drops all pin handles, including the two output pins registered in the constructor.
            Streams.Clear();

            //alles erfolgreich:
            return true;
        }

        /// <summary>
        /// Stop
        /// </summary>
        protected override bool Stop()
        {
            // Override required by the base class; playback is stopped by the command overload
            // Stop(param, bFromMaster) instead.
            return true;
        }

        protected override void ClearParameter()
        {
        }

        protected override void StartUpdate()
        {
            //do nothing here...
        }

        protected override void StopUpdate()
        {
            //do nothing here...
        }

        #endregion

        #region Kommandos

        //GetConnectedIPod
        private bool GetConnectedIPod(List<string> param, bool bFromMaster)
        {
            // Any non-empty list passes, which every dispatched command satisfies because it
            // carries unit and command name.
            if (param.Count <= 0)
            {
                string s = "Fehler in der Kommandostruktur";
                s = s.QSlash();
                OnEvent("Nack/" + s);
                return false;
            }

            try
            {
            // Connect to iPod
            _iPod = IPod.GetConnectedIPod();
            
            // The device family is sent as a Nack event, so even a successful connect produces a
            // Nack message.
            string refe = _iPod.DeviceInfo.Family.ToString();
            refe = refe.QSlash();
            OnEvent("Nack/"+refe);
            // Claim the lock (read-write) if not already aquired, won't do anything for already writable devices
            try
            {
                // If the writability check fails, the handler returns false before AcquireLock,
                // but _iPod is already set, so later commands still pass their null check.
                _iPod.AssertIsWritable(); // optional, check if the device and its host can write to the content
            }
            catch (UnsupportedITunesVersionException a)
            {
                string s = a.Message;
                s = s.QSlash();
                OnEvent("Nack/" + s);
                return false;
            }
            catch (Exception e)
            {
                
                string s = e.Message;
                s = s.QSlash();
                OnEvent("Nack/" + s);
                return false;
            }
                // The lock is claimed only after the writability check succeeded.
                _iPod.AcquireLock();

                //all OK
                return true;
            }
            catch (Exception e)
            {
                // Reached when IPod.GetConnectedIPod or the family lookup throws, for example when
                // no device is attached.
                string s = "Keinen Ipod gefunden:"+e.Message;
                s = s.QSlash();
                OnEvent("Nack/" + s);
                return false;
            }   
        }

        //ReleaseIPod
        private bool ReleaseIPod(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 0)
            {
                string s = "Fehler in der Kommandostruktur";
                s = s.QSlash();
                OnEvent("Nack/" + s);
                return false;
            }
            // SaveChanges runs before ReleaseLock so that pending changes are written while the
            // lock is still held.
            if (_iPod != null)
            {
                // perform actions
                _iPod.SaveChanges();
                // release the lock
                _iPod.ReleaseLock();
                return true;
            }
            else
            {
                string s = "Keinen Ipod gefunden";
                s = s.QSlash();
                OnEvent("Nack/" + s);
                return false;
            }
        }

        //ListenforIPod
        private bool ListenforIPod(List<string> param, bool bFromMaster)
        {
            // Needs at least three entries; param[2] is parsed with XmlConvert.ToBoolean, so
            // "true"/"1" start listening and "false"/"0" stop it.
            if (param.Count <= 2)
            {
                string s = "Fehler in der Kommandostruktur";
                s = s.QSlash();
                OnEvent("Nack/" + s);
                return false;
            }

            if (XmlConvert.ToBoolean(param[2]))
            {
                SharePodLib.Device.ListenForDeviceChanges(IntPtr.Zero);
            }
            else
            {
                SharePodLib.Device.StopListeningForDeviceChanges();
            }

            return true;
        }

        //GetAllTracks
        private bool GetAllTracks(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 0)
            {
                string s = "Fehler in der Kommandostruktur";
                s = s.QSlash();
                OnEvent("Nack/" + s);
                return false;
            }
            if (_iPod != null)
            {
            // For each track one event "TrackEntry/<path>/<title>/<id>" is raised, each field
            // escaped separately. For example, Id 42 ends the message with "/42". TrackListEnd
            // follows once the loop is finished.
            foreach (Track track in _iPod.Tracks)
            {
                string s = track.FilePath;
                s = s.QSlash();
                string fs = track.Title;
                fs = fs.QSlash();
                // XmlConvert gives culture-independent digits, which Play parses back with
                // XmlConvert.ToInt32.
                string a = XmlConvert.ToString(track.Id);
                a = a.QSlash();
                OnEvent("TrackEntry/" + s + "/" + fs + "/" + a);
            }
                
            OnEvent("TrackListEnd");
            return true;
            }
            else
            {
                string s = "Keinen Ipod gefunden";
                s = s.QSlash();
                OnEvent("Nack/" + s);
                return false;
            }
        }

        //GetAllPlaylists
        private bool GetAllPlaylists(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 0)
            {
                string s = "Fehler in der Kommandostruktur";
                s = s.QSlash();
                OnEvent("Nack/" + s);
                return false;
            }

            if (_iPod != null)
            {

            // Only playlist names are sent; LoadPlaylist later matches these names after
            // un-escaping.
            foreach (Playlist pl in _iPod.Playlists)
            {
                string s = pl.Name;
                s = s.QSlash();
                OnEvent("PlaylistEntry/" + s);
            }

            OnEvent("PlaylistsEnd");
            return true;
            }
            else
            {
                string s = "Keinen Ipod gefunden";
                s = s.QSlash();
                OnEvent("Nack/" + s);
                return false;
            }
        }

        //LoadPlaylist
        private bool LoadPlaylist(List<string> param, bool bFromMaster)
        {

            // The playlist name is the first argument, so at least three entries are required.
            if (param.Count <= 2)
            {
                string s = "Fehler in der Kommandostruktur";
                s = s.QSlash();
                OnEvent("Nack/" + s);
                return false;
            }
            if (_iPod != null)
            {
                    // Cleared before the search, so an unknown name leaves the list empty and
                    // returns false without raising a Nack.
                    playlist.Clear();
                // QDeSlash reverses the escaping applied when names were sent, so the text can be
                // compared with the raw Playlist.Name.
                string ss = param[2].QDeSlash();
                for (int i = 0; i < _iPod.Playlists.Count; i++)
                    {
                        // Exact, case-sensitive comparison; the first playlist with a matching
                        // name is loaded and the search stops.
                        if (ss == _iPod.Playlists[i].Name)
                        {
                        foreach (Track track in _iPod.Playlists[i].BindingTrackList)
                        {
                            playlist.Add(track);
                        }
                            return true;
                        }
                       
                    }
                

                return false;
            }
            else
            {
                string s = "Keinen Ipod gefunden";
                s = s.QSlash();
                OnEvent("Nack/" + s);
                return false;
            }
        }

        //GetPlaylist
        private bool GetPlaylist(List<string> param, bool bFromMaster)
        {
            if (param.Count <= 0)
            {
                string s = "Fehler in der Kommandostruktur";
                s = s.QSlash();
                OnEvent("Nack/" + s);
                return false;
            }
            if (_iPod != null)
            {
                // Same event shape as GetAllTracks, but the first field holds the artist instead
                // of the file path.
                foreach (Track track in playlist)
                {
                    string s = track.Artist;
                    s = s.QSlash();
                    string fs = track.Title;
                    fs = fs.QSlash();
                    string a = XmlConvert.ToString(track.Id);
                    a = a.QSlash();
                    OnEvent("TrackEntry/" + s + "/" + fs + "/" + a);
                }

                OnEvent("TrackListEnd");
                return true;
            }
            else
            {
                string s = "Keinen Ipod gefunden";
                s = s.QSlash();
                OnEvent("Nack/" + s);
                return false;
            }
        }

        private bool Stop(List<string> param, bool bFromMaster)
        {
            // The channel is removed from the mixer before its handle is freed, and resetting to 0
            // lets later calls test for "no source".
            if (_sourceStream != 0)
            {
                BassMix.BASS_Mixer_ChannelRemove(_sourceStream);
                Bass.BASS_StreamFree(_sourceStream);
                _sourceStream = 0;
            }
            return true;
        }

        private bool Pause(List<string> param, bool bFromMaster)
        {
            // Pause acts as a toggle: a second Pause resumes the channel.
            if (!pauseflag)
            {
                BassMix.BASS_Mixer_ChannelPause(this._sourceStream);
                pauseflag = true;
            }
            else
            {
                BassMix.BASS_Mixer_ChannelPlay(this._sourceStream);
                pauseflag = false;
            }
            
            return true;
        }

        private bool Resume(List<string> param, bool bFromMaster)
        {
            // Resume acts only after Pause; otherwise it does nothing and still returns true.
            if (pauseflag)
            {
                BassMix.BASS_Mixer_ChannelPlay(this._sourceStream);
                pauseflag = false;
            }
            return true;
        }

        //Play
        private bool Play(List<string> param, bool bFromMaster)
        {


            // The track Id is the first argument, so at least three entries are required.
            if (param.Count <= 2)
            {
                string s = "Fehler in der Kommandostruktur";
                s = s.QSlash();
                OnEvent("Nack/" + s);
                return false;
            }
            if (_iPod != null)
            {
            // The number is compared with Track.Id, not used as an index into the track list or
            // the loaded playlist.
            int id = XmlConvert.ToInt32(param[2]);
            for (int i = 0; i < _iPod.Tracks.Count; i++)
                {
                    if (_iPod.Tracks[i].Id == id)
                    {
                        // The track's FilePath is combined with the drive letter to form a full
                        // path that BASS can open.
                        var path = Path.Combine(_iPod.DriveLetter, _iPod.Tracks[i].FilePath);
                        //Datensatz gefunden
                        currfile = path;
                        // Frees any previous source and sets _sourceStream to 0 before the new
                        // handle replaces it, so the old channel never stays in the mixer.
                        Stop(param, bFromMaster);
                        // The decode flag is needed because the mixer pulls the data; the stream
                        // itself is never played directly.
                        _sourceStream = Bass.BASS_StreamCreateFile(currfile, 0L, 0L, BASSFlag.BASS_SAMPLE_FLOAT | BASSFlag.BASS_STREAM_DECODE);
                        // BASS_MIXER_DOWNMIX makes the mixer convert the source to its two
                        // channels, so mono or multichannel files still reach both split outputs.
                        BassMix.BASS_Mixer_StreamAddChannel(_output, _sourceStream, BASSFlag.BASS_MIXER_DOWNMIX);

                        return true;
                    }

                }

                // Reached only when no track on the device has the requested Id.
                string s = "Datei auf dem Ipod nicht gefunden";
                s = s.QSlash();
                OnEvent("Nack/" + s);
                return false;
            }  
            else
            {
                string s = "Keinen Ipod gefunden";
                s = s.QSlash();
                OnEvent("Nack/" + s);
                return false;
            }
        }

        /// <summary>
        /// GetConfig
        /// </summary>
        private bool GetConfig(List<string> param, bool bFromMaster)
        {
            // Sends nothing to the GUI and returns false.
            return false;
        }

        #endregion
    }
}
