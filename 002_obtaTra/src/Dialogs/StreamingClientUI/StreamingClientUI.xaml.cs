/*
 * A dialog that serves as the front end for a streaming player that runs elsewhere, which the code
 * calls the Core. Incoming messages reach Execute as string lists: item 1 names the message and
 * later items carry its values. These messages update the playlist, volume, balance, mute,
 * transport state, current track and play position. In the other direction, button clicks, slider
 * drags and playlist edits become lists of the form {UnitName, command, arguments...}, which are
 * raised as CoreEvent through OnCoreEvent. Most controls only send requests and leave their
 * displayed state alone until the matching Res message comes back. Playlist is the DataContext, so
 * the bound list shows its adds and removes.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using obtaTra.GUIClasses;
using System.Windows.Input;
using GUILink.Events;
using System.Xml;

namespace obtaTra.Dialogs.StreamingClientUI
{
    /// <summary>
    /// Interaction logic for StreamingClientUI.xaml
    /// </summary>
    public partial class StreamingClientUI : DialogWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Transport Status
        /// </summary>
        public enum PlayState { Stop, Pause, Play };

        // Streaming entries shown in the List-Box
        public StreamingEntrys Playlist = new StreamingEntrys();

        /// <summary>
        /// InitializeComponent must run first so the named controls exist. Only then is Playlist
        /// set as the DataContext for the XAML bindings.
        /// </summary>
        public StreamingClientUI(string Name, int outs)
            : base(Name)
        {
            InitializeComponent();

            // bind Data to Playlist
            DataContext = Playlist;
        }

        private PlayState state;
        public PlayState State
        {
            get { return state; }
            set
            {
                state = value;
                // All three transport highlights are cleared, then only the one for the new state
                // is lit. Setting State sends nothing to the Core; it only changes the display.
                Btn_Play.Active = false;
                Btn__Stop.Active = false;
                Btn__Pause.Active = false;
                
                switch (state)
                {
                    case PlayState.Play:
                        Btn_Play.Active = true;
                        // This selects the row PlayingIdx last reported by ResTrack. If no
                        // ResTrack has arrived yet, PlayingIdx is -1 and the selection does not
                        // change.
                        SetPlay(PlayingIdx);
                        break;
                    case PlayState.Stop:
                        Btn__Stop.Active = true;
                        // SetPlay(-1) becomes -2 inside SetPlay and returns at once, so Stop and
                        // Pause leave the current selection where it is.
                        SetPlay(-1);
                        break;
                    case PlayState.Pause:
                        Btn__Pause.Active = true;
                        SetPlay(-1);
                        break;
                }
            }
        }

        /// <summary>
        /// Registered as a dependency property with a default of 0 so that XAML can bind to the
        /// play position in whole seconds.
        /// </summary>
        public static readonly DependencyProperty FilePosProperty = DependencyProperty.Register
            (
                "FilePos",
                typeof(int),
                typeof(StreamingClientUI),
                new UIPropertyMetadata(0)
            );

        /// <summary>
        /// Cleared while the mouse button is held on the position slider, so ResActTime updates do
        /// not move the thumb during a drag. Set again on release.
        /// </summary>
        bool setFilePositiontoTrackbar = true;
        public int FilePos
        {
            get { return (int)GetValue(FilePosProperty); }
            set { SetValue(FilePosProperty, value); }
        }

        public static readonly DependencyProperty FileLengthProperty = DependencyProperty.Register
            (
            "FileLength",
            typeof(int),
            typeof(StreamingClientUI),
            new UIPropertyMetadata(0)
            );

        public int FileLength
        {
            get { return (int)GetValue(FileLengthProperty); }
            set { SetValue(FileLengthProperty, value); }
        }

        /// <summary>
        /// Holds the 1-based track number from the latest ResTrack, or -1 before any has arrived.
        /// </summary>
        int PlayingIdx = -1;

        /// <summary>
        ///  Plays Playlist Track Nr
        /// </summary>
        /// <param name="index">Playlist Tracknr</param>
        public void SetPlay(int index)
        {
            // count from 0
            index--;

            // Index exist
            if (index >= Playlist.Count || index < 0)
                return;

            // Execution reaches this point only for a 1-based number that falls inside the list.
            // For example, SetPlay(3) decrements to row 2 and selects the third entry when Count
            // >= 3, while SetPlay(0) or SetPlay(-1) returns without effect.
            if (Playlist[index] != null)
            {
                // highlith playing track
                PlaylistData.SelectedIndex = index;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised for the plain CLR properties of this window (Volume, Balance, Mute, CurrentURL,
        /// CurrentAlias). The dependency properties notify through WPF instead.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        #region Receiving Events

        /// <summary>
        /// Remove Entries form Playlist
        /// </summary>
        /// <param name="data">Tags</param>
        private void ResClearPlaylist(List<string> data)
        {
            Playlist.Clear();
        }

        /// <summary>
        /// Remove Entries from Playlist
        /// </summary>
        /// <param name="data">Tags</param>
        private void ResRemoveFromPlaylist(List<string> data)
        {
            // data[2] is read as a 0-based row. Convert.ToInt32 throws on text that is not
            // numeric, and RemoveAt throws ArgumentOutOfRangeException for a row outside the list.
            int index = Convert.ToInt32(data[2]);
            Playlist.RemoveAt(index);
        }

        /// <summary>
        /// Add Entry to Playlist
        /// </summary>
        /// <param name="Commands"></param>
        private void ResAddToPlaylist(List<string> Commands)
        {
            // insert Entry at bottom of Playlist
            string url = Commands[2];
            // Item 2 is the address and item 3 the alias. Unlike AddEntry, this path does not
            // check AliasExist and does not notify the Core.
            string alias = Commands[3];
            var entry = new StreamingEntry(url, alias);
            Playlist.Add(entry);
        }

        /// <summary>
        /// Used only as the starting value of dB.
        /// </summary>
        private const float LEVEL_MAX_DB = -60.0f;

        /// <summary>
        /// These names are passed to NotifyPropertyChanged and must match the property names
        /// exactly, or bindings will not refresh.
        /// </summary>
        private const string VOLUME = "Volume";
        private const string BALANCE = "Balance";
        private const string PLAYLISTLENGTH = "Playlist-Length";

        private float volume;
        /// <summary>
        /// Every assignment sends SetVolume to the server; a ResVolume message sets the field instead.
        /// </summary>
        public float Volume
        {
            get { return volume; }
            set
            {
                // The order is: store the value, update the bindings, then send SetVolume to the
                // Core.
                volume = value;
                NotifyPropertyChanged(VOLUME);
                // send Volume value
                SetVolume(volume);
            }
        }

        private double db_value = LEVEL_MAX_DB;
        /// <summary>
        /// Has no change notification, so bindings read it once and do not see later assignments.
        /// </summary>
        public double dB
        {
            get { return db_value; }
            set { db_value = value; }
        }

        private float balance;
        /// <summary>
        /// Values that round to 0 at one decimal place snap to exactly 0, so 0.04 or -0.03 becomes
        /// 0 while 0.2 is kept. Every assignment sends SetBalance, including the ones made by
        /// ResBalance.
        /// </summary>
        public float Balance
        {
            get { return balance; }
            set
            {
                // force 0
                if (Math.Round(value, 1) == 0)
                    balance = 0;
                else
                    balance = value;

                NotifyPropertyChanged(BALANCE);
                SetBalance(balance);
            }
        }

        private bool mute;
        /// <summary>
        /// Only shows the state: it lights Btn_Mute but does not send anything. Btn_Mute_Click
        /// sends SetMute without a value, and the button follows the ResMuteState reply.
        /// </summary>
        public bool Mute
        {
            get { return mute; }
            set
            {
                mute = value;
                NotifyPropertyChanged("Mute");
                Btn_Mute.Active = value;
            }
        }

        private string currentURL = "";
        public string CurrentURL
        {
            get { return currentURL; }
            set
            {
                currentURL = value;
                NotifyPropertyChanged("CurrentURL");
            }
        }

        private string currentAlias = "";
        public string CurrentAlias
        {
            get { return currentAlias; }
            set
            {
                currentAlias = value;
                NotifyPropertyChanged("CurrentAlias");
            }
        }

        /// <summary>
        /// Commands[1] selects the handler; Commands[0] is not read here. The numbers in Res
        /// messages are parsed with XmlConvert, which expects culture-invariant text (a '.' decimal
        /// point) and throws FormatException on anything else.
        /// </summary>
        public override bool Execute(List<string> Commands)
        {
            string _field = Commands[1];
            switch (_field)
            {
                case "ResClearPlaylist":
                    {
                        // remove entrys from Playlist
                        ResClearPlaylist(Commands);
                        break;
                    }
                case "ResAddToPlaylist":
                    {
                        // add entry to Playlist
                        ResAddToPlaylist(Commands);
                        break;
                    }
                case "ResVolume":
                    {
                        // indicate New Volume value; set on the field so it is not sent back
                        volume = XmlConvert.ToSingle(Commands[2]);
                        NotifyPropertyChanged(VOLUME);
                        break;
                    }
                // This sets the property rather than the field. The value is therefore snapped
                // near 0 and also sent back to the Core with SetBalance.
                case "ResBalance":
                    {
                        // indicate New Balance value
                        Balance = XmlConvert.ToSingle(Commands[2]);
                        break;
                    }
                // Items are 3: 1-based track number, 4: URL, 5: alias, 6: length in seconds.
                // Commands[2] is not read. The length is truncated, so "215.7" gives FileLength
                // 215.
                case "ResTrack":
                    {
                        // highlith playing track
                        PlayingIdx = XmlConvert.ToInt32(Commands[3]);
                        CurrentURL = Commands[4];
                        CurrentAlias = Commands[5];
                        Double temp;
                        temp = XmlConvert.ToDouble(Commands[6]);
                        FileLength = (int)temp;
                        SetPlay(PlayingIdx);
                        break;
                    }
                case "ResMuteState":
                    {
                        // MUTE
                        Mute = XmlConvert.ToBoolean(Commands[2]);
                        break;
                    }
                // Only the texts "Play", "Stop" and "Pause" change State; any other text leaves it
                // as it was.
                case "ResState":
                    {
                        _field = Commands[2];
                        switch (_field)
                        {
                            case "Play": State = PlayState.Play;
                                break;
                            case "Stop": State = PlayState.Stop;
                                break;
                            case "Pause": State = PlayState.Pause;
                                break;
                            default:
                                break;
                        }
                        break;
                    }

                // Seconds are truncated, so 12.9 becomes FilePos 12. The update is skipped
                // entirely while the user is dragging the slider.
                case "ResActTime":
                    {
                        // received from mp3player
                        double Seconds = XmlConvert.ToDouble(Commands[2]);
                        {
                            if (setFilePositiontoTrackbar == true)
                            {
                                FilePos = (int)Seconds;
                            }
                        }
                        break;
                    }
            }
            // An unknown message name matches no case and still returns true.
            return true;
        }

        public override event EventHandler<GUIEventArgs> CoreEvent;

        /// <summary>
        /// With no subscribers the message is dropped silently.
        /// </summary>
        protected override void OnCoreEvent(List<string> param)
        {
            if (CoreEvent != null)
                CoreEvent(this, new GUIEventArgs(param));
        }
        #endregion

        /// <summary>
        /// Text Entry Adds a new Entery in the Playlist
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddEntry(object sender, RoutedEventArgs e)
        {
            string url = TB_NewURL.Text;
            string alias = TB_NewAlias.Text;
            // The alias check runs first, so a duplicate alias is reported even when the URL is
            // empty. An empty URL or an empty alias is otherwise ignored without any message.
            // Alias comparison is case-sensitive.
            if (Playlist.AliasExist(alias) == false)   // alias not exist already
            {
                if (!url.Equals(string.Empty))
                {
                    if (!alias.Equals(string.Empty))
                    {
                        // The entry is added locally before the Core is told. If AddToPlayList
                        // throws, the exception is shown in a message box, but the local entry
                        // stays in the list.
                        try
                        {
                            Playlist.Add(new StreamingEntry(url, alias));
                            AddToPlayList(url, alias);
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message + Environment.NewLine + "(http:// missing?)");
                        }
                    }
                }
            }
            else
            {
                MessageBox.Show("Alias already exist");
            }
        }

        private void DeleteRow(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Button bt = sender as System.Windows.Controls.Button;
            // Expects the sender to be a Button whose Tag holds the row's StreamingEntry. The
            // index is read before Remove because IndexOf returns -1 once the entry is gone. The
            // 0-based index is sent as is.
            StreamingEntry obj = bt.Tag as StreamingEntry;
            if (obj != null)
            {
                // Find position in Playlist
                int index = Playlist.IndexOf(obj);
                // Delete new Entry from Playlist
                Playlist.Remove(obj);
                // Remove Playlist entry from Core
                RemoveFromPlaylist(index);
            }
        }

        private void AddToPlayList(string address, string alias)
        {
            // Sends the address and alias exactly as typed, with no validation.
            OnCoreEvent(new List<string>() { UnitName, "AddToPlaylist", address, alias });
        }

        private void MovePlaylistFile(int oldindex, int newindex)
        {
            // Converts 0-based rows to 1-based numbers, so moving row 0 to row 2 sends "1" and
            // "3".
            OnCoreEvent(new List<string>() { UnitName, "MoveURLEntry", XmlConvert.ToString(oldindex + 1), XmlConvert.ToString(newindex + 1) });
        }
        private void RemoveFromPlaylist(int index)
        {
            // Unlike Play and MoveURLEntry, this sends the 0-based row without adding 1.
            OnCoreEvent(new List<string>() { UnitName, "RemoveFromPlaylist", XmlConvert.ToString(index) });
        }
        private void PlayPlaylistFile(int index)
        {
            OnCoreEvent(new List<string>() { UnitName, "Play", XmlConvert.ToString(index) });
        }

        private void SkipForward()
        {
            // The step is a fixed quoted string, the same for SkipForward and SkipBackward.
            OnCoreEvent(new List<string>() { UnitName, "SkipForward", "'00:00:05:00'" });
        }

        private void SkipBackward()
        {
            OnCoreEvent(new List<string>() { UnitName, "SkipBackward", "'00:00:05:00'" });
        }

        private void Pause()
        {
            OnCoreEvent(new List<string>() { UnitName, "Pause" });
        }

        private void Resume()
        {
            OnCoreEvent(new List<string>() { UnitName, "Resume" });
        }

        private void Stop()
        {
            OnCoreEvent(new List<string>() { UnitName, "Stop" });
        }
        private void Next()
        {
            OnCoreEvent(new List<string>() { UnitName, "NextUrl" });
        }
        private void LastTrack()
        {
            OnCoreEvent(new List<string>() { UnitName, "LastUrl" });
        }

        private void SetRandomFlag()
        {
            OnCoreEvent(new List<string>() { UnitName, "SetRandomFlag" });
        }
        
        private void SetContinueFlag()
        {
            OnCoreEvent(new List<string>() { UnitName, "SetContinueFlag" });
        }

        private void SetLoopFlag()
        {
            OnCoreEvent(new List<string>() { UnitName, "SetLoopFlag" });
        }

        private void SetMute()
        {
            // A toggle request with no value; the new state arrives later as ResMuteState.
            OnCoreEvent(new List<string>() { UnitName, "SetMute" });
        }
        private void SetNormalize()
        {
            OnCoreEvent(new List<string>() { UnitName, "SetNormalisation" });
        }

        private void SetVolume(float volume)
        {
            // XmlConvert formats the value culture-invariantly, which matches how the Res values
            // are parsed in Execute.
            OnCoreEvent(new List<string>() { UnitName, "SetVolume", XmlConvert.ToString(volume) });
        }
        private void SetBalance(float balanc)
        {
            OnCoreEvent(new List<string>() { UnitName, "SetBalance", XmlConvert.ToString(balanc) });
        }
        private void SetPosition(double pos)
        {
            OnCoreEvent(new List<string>() { UnitName, "SetPosition", XmlConvert.ToString(pos) });
        }

        /// <summary>
        /// Request track info of a Playlist entry
        /// </summary>
        /// <param name="index"></param>
        private void UpdateTrackInfo(int index)
        {
            OnCoreEvent(new List<string>() { UnitName, "UpdateTrackInfo", XmlConvert.ToString(index) });
        }

        #region User Events

        private void Btn_PlaylistDel_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// When nothing is selected and the list has entries, row 0 is selected first. The selected
        /// row is sent 1-based, so row 0 sends "1"; with an empty list, SelectedIndex stays -1 and
        /// "0" is sent.
        /// </summary>
        private void Btn_Play_Click(object sender, RoutedEventArgs e)
        {
            if (PlaylistData.SelectedIndex < 0 && Playlist.Count > 0)
                PlaylistData.SelectedIndex = 0;
            PlayPlaylistFile(PlaylistData.SelectedIndex + 1);
        }

        private void Btn_Pause_Click(object sender, RoutedEventArgs e)
        {
            // Toggles by the last reported state: Pause sends Resume and Play sends Pause. In Stop
            // the click is ignored. State itself changes only when ResState arrives.
            if (State == PlayState.Play || State == PlayState.Pause)
            {
                if (State == PlayState.Pause)
                    Resume();
                else
                    Pause();
            }
        }

        private void Btn_Stop_Click(object sender, RoutedEventArgs e)
        {
            // Stop, Next, Prior and the two skip buttons send their request only in the Play
            // state.
            if (State == PlayState.Play)
            {
                Stop();
            }
        }

        private void Btn_Next_Click(object sender, RoutedEventArgs e)
        {
            if (State == PlayState.Play)
            {
                Next();
            }
        }
        private void Btn_Prior_Click(object sender, RoutedEventArgs e)
        {
            if (State == PlayState.Play)
            {
                LastTrack();
            }
        }

        private void Btn_Random_Click(object sender, RoutedEventArgs e)
        {
            SetRandomFlag();
        }

        private void Btn_Continue_Click(object sender, RoutedEventArgs e)
        {
            SetContinueFlag();
        }

        private void Btn_Loop_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Btn_Mute_Click(object sender, RoutedEventArgs e)
        {
            SetMute();
        }
       
        private void Slider_FilePos_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // stop update of Trackbar
            setFilePositiontoTrackbar = false;
        }
        /// <summary>
        /// The release position is sent before updates are re-enabled. This stops an old ResActTime
        /// arriving in between from pulling the thumb back.
        /// </summary>
        private void Slider_FilePos_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // set new track position
            SetPosition(Slider_FilePos.Value);
            // start update of Trackbar
            setFilePositiontoTrackbar = true;
        }

        private void Btn_SkipFF_Click(object sender, RoutedEventArgs e)
        {
            if (State == PlayState.Play)
            {
                SkipForward();
            }
        }

        private void Btn_SkipBW_Click(object sender, RoutedEventArgs e)
        {
            if (State == PlayState.Play)
            {
                SkipBackward();
            }
        }

        private void TheListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Reuses the Play button logic, which plays the row the double-click just selected. It
            // ignores the event arguments, so passing null is harmless.
            Btn_Play_Click(sender, null);
        }
        #endregion

        private void dialogWindow_Closed(object sender, EventArgs e)
        {

        }
    }
}
