using GUILink.Events;
using iSObjects.Net;
using obtaTra.GUIClasses;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Xml;

namespace obtaTra.Dialogs.PlayerUI
{
    /// <summary>
    /// Dialog of the Player unit: playlist, transport, volume, mute and loop.
    /// </summary>
    public partial class PlayerUI : DialogWindow
    {
        AudioFiles LstAudioFiles = new AudioFiles();

        public PlayerUI(string Name, int outs) : base(Name)
        {
            InitializeComponent();
            LV_Playlist.ItemsSource = LstAudioFiles;
        }

        /// <summary>
        /// Commands[1] names the reply of the Player unit; unknown replies are ignored.
        /// </summary>
        public override bool Execute(List<string> Commands)
        {
            switch (Commands[1])
            {
                case "ResClearPlaylist":
                    LstAudioFiles.Clear();
                    break;
                case "ResAddToPlaylist":
                    // [3] path, [4] file name, [5] length in ms, [6..11] tags, [12] exists.
                    LstAudioFiles.AddFile(new AudioFile(Commands[4], Commands[6] != "" ? Commands[6] : Commands[4], Commands[7],
                        TC_Functions.Time2Timecode(25, XmlConvert.ToDouble(Commands[5])), Commands[8], Commands[3],
                        Commands[10], Commands[11], Commands.Count < 13 || XmlConvert.ToBoolean(Commands[12])));
                    break;
                case "ResTrack":
                    // [3] is the one-based index of the track now playing.
                    int idx = XmlConvert.ToInt32(Commands[3]) - 1;
                    for (int i = 0; i < LstAudioFiles.Count; i++)
                        LstAudioFiles[i].isPlaying = i == idx;
                    break;
                case "ResState":
                    Title = UnitName + " - " + Commands[2];
                    break;
                case "ResVolume":
                    Slider_Volume.Value = XmlConvert.ToSingle(Commands[2]) * 100;
                    break;
                case "ResMuteState":
                    Btn_Mute.IsChecked = XmlConvert.ToBoolean(Commands[2]);
                    break;
                case "ResLoopState":
                    Btn_Loop.IsChecked = XmlConvert.ToBoolean(Commands[2]);
                    break;
                case "ResActTime":
                    TB_Time.Text = TC_Functions.Time2Timecode(25, XmlConvert.ToDouble(Commands[2]));
                    break;
            }
            return true;
        }

        public override event EventHandler<GUIEventArgs> CoreEvent;

        protected override void OnCoreEvent(List<string> param)
        {
            CoreEvent?.Invoke(this, new GUIEventArgs(param));
        }

        private void Btn_Play_Click(object sender, RoutedEventArgs e)
        {
            // Play takes the one-based playlist index; without a selection the player starts at
            // the first track.
            OnCoreEvent(new List<string> { UnitName, "Play", XmlConvert.ToString(LV_Playlist.SelectedIndex + 1) });
        }

        private void LV_Playlist_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (LV_Playlist.SelectedIndex >= 0)
                Btn_Play_Click(sender, e);
        }

        private void Btn_Pause_Click(object sender, RoutedEventArgs e)
        {
            OnCoreEvent(new List<string> { UnitName, "Pause" });
        }

        private void Btn_Stop_Click(object sender, RoutedEventArgs e)
        {
            OnCoreEvent(new List<string> { UnitName, "Stop" });
        }

        private void Btn_Next_Click(object sender, RoutedEventArgs e)
        {
            OnCoreEvent(new List<string> { UnitName, "NextTrack" });
        }

        private void Btn_Prior_Click(object sender, RoutedEventArgs e)
        {
            OnCoreEvent(new List<string> { UnitName, "LastTrack" });
        }

        private void Btn_Mute_Click(object sender, RoutedEventArgs e)
        {
            OnCoreEvent(new List<string> { UnitName, "SetMute", XmlConvert.ToString(Btn_Mute.IsChecked == true) });
        }

        private void Btn_Loop_Click(object sender, RoutedEventArgs e)
        {
            OnCoreEvent(new List<string> { UnitName, "SetLoopFlag", XmlConvert.ToString(Btn_Loop.IsChecked == true) });
        }

        private void Slider_Volume_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Sent on release only, so replies setting the slider do not echo back to the server.
            OnCoreEvent(new List<string> { UnitName, "SetVolume", XmlConvert.ToString((float)(Slider_Volume.Value / 100)) });
        }

        private void Btn_Add_Click(object sender, RoutedEventArgs e)
        {
            if (TB_File.Text.Trim() != "")
                OnCoreEvent(new List<string> { UnitName, "AddToPlaylist", TB_File.Text.Trim() });
        }

        private void Btn_Remove_Click(object sender, RoutedEventArgs e)
        {
            // RemoveFromPlaylist takes the zero-based index when it comes from the GUI.
            // The server sends no reply to a removal, so the entry is removed here as well.
            int idx = LV_Playlist.SelectedIndex;
            if (idx < 0) return;
            OnCoreEvent(new List<string> { UnitName, "RemoveFromPlaylist", XmlConvert.ToString(idx) });
            LstAudioFiles.RemoveAt(idx);
            LstAudioFiles.UpdateIndex();
        }
    }
}
