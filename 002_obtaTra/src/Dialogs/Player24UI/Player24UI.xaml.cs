/*
 * Turns user actions in a player dialog into command lists (unit name, command name, optional
 * argument) raised through CoreEvent, and applies incoming command lists passed to Execute to the
 * transport, loop and mute buttons, volume, position and playlist view. The local playlist
 * LstAudioFiles shows what the ResAddToPlaylist and ResTrack commands report. A FileManager lists
 * remote files that can be browsed by double-click and dragged into the playlist to request
 * loading. The flags setvolume and setFilePositiontoTrackbar keep the volume and position sliders
 * from fighting with values coming in through Execute. FM is created in the constructor and
 * disposed when the window closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using obtaTra.GUIClasses;
using System.Collections.ObjectModel;
using System.Xml;
using iSContentControl;
using iSContentControl.UserControls;
using GUILink.Client;
using System.Windows.Threading;
using iSObjects.Net;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using GUILink.Events;
using System.Reflection;

namespace obtaTra.Dialogs.Player24UI
{
	/// <summary>
	/// Interaction logic for Player24UI.xaml
	/// </summary>
	public partial class Player24UI : DialogWindow, INotifyPropertyChanged
	{
		/// <summary>
		/// Playlist entries as reported through Execute; bound to LV_Playlist in the constructor
		/// and reordered by DragDropManager.
		/// </summary>
		AudioFiles LstAudioFiles = new AudioFiles();

		/// <summary>
		/// One-based playlist index handed to SetPlay when State becomes Play; a value of 0 marks
		/// no entry.
		/// </summary>
		private int PlayingIdx = 0;
		ListViewDragDropManager<AudioFile> DragDropManager;
		ListViewDragDropManager<FileSystemEntry> DragDropManagerRemote;
		ObservableCollection<FileSystemEntry> RemoteFiles = new ObservableCollection<FileSystemEntry>();
		FileManager FM = null;

		public enum PlayState
		{
			Stop,
			Pause,
			Play
		};

		/// <summary>
		/// Cleared while the left button is held on Slider_FilePos, so ResActTime does not move the
		/// slider under the user's drag; set again on release.
		/// </summary>
		private bool setFilePositiontoTrackbar = true;

		private string SelectedRemotePath = "*";

		/// <summary>
		/// Comma-separated wildcard list: passed to FileManager as its filter and, in
		/// TheListBox_Drop, searched as plain text for a dropped file's lowercase extension.
		/// </summary>
		private string allowedExtension = "*.mp3,*.wav,*.cda,*.wma,*.aac,*.m4a,*.m4b,*.flac";

		/// <summary>
		/// Lowest dB value ShowVolume reports; quieter volumes, including 0 whose logarithm is
		/// negative infinity, are clamped to it.
		/// </summary>
		const float LEVEL_MAX_DB = -60f;
		const string VOLUME = "Volume";
		const string BALANCE = "Balance";
		const string PLAYLISTLENGTH = "Playlist-Length";

		string playlisttime = "00:00:00.00";
		string filetimecode = "00:00:00 / 00:00:00";
		int filetimefps = 25;
		string filenamecurrent = "";
		string filepathcurrent = "";
		/// <summary>
		/// True only while ShowVolume writes to Slider_Volume, so Slider_Volume_ValueChanged
		/// ignores that change instead of sending it back as SetVolume.
		/// </summary>
		bool setvolume = false;

		private float volume = 1.0f;

		private PlayState state;
		private bool loop;
		private double db_value = LEVEL_MAX_DB;
		private bool mute;
		private long filetimemsec;
		private int playlistpos;
		private int channels;

		/// <summary>
		/// Whole-number position and length: ResActTime truncates the reported time into FilePos,
		/// ResAddToPlaylist truncates the reported length into FileLength.
		/// </summary>
		public static readonly DependencyProperty FilePosProperty = DependencyProperty.Register("FilePos", typeof(int), typeof(Player24UI), new UIPropertyMetadata(0));
		public static readonly DependencyProperty FileLengthProperty = DependencyProperty.Register("FileLength", typeof(int), typeof(Player24UI), new UIPropertyMetadata(0));

		List<FileSystemEntry> selectedItems = new List<FileSystemEntry>();

		/// <summary>
		/// InitializeComponent must run first because the following lines use named controls. The
		/// remote list starts with "*" under the user directory, filtered by allowedExtension.
		/// Channels is outs divided by two with integer division, so 5 outs give 2.
		/// </summary>
		public Player24UI(string Name, int outs)
			: base(Name)
		{

			InitializeComponent();
			UnitName = Name;
			FM = new FileManager(HostInfo.Instance.Name);
			FM.SupportedFiles = allowedExtension;
			FM.DirectoryID = FileServiceDirectoryID.User;
			RemoteData.DataContext = FM.GetRemoteData(SelectedRemotePath);

			// Passing true for handledEventsToo makes these handlers run even when the slider has
			// already marked the mouse events handled; otherwise the drag guard could fail to
			// toggle.
			Slider_FilePos.AddHandler(Slider.MouseLeftButtonDownEvent, new MouseButtonEventHandler(Slider_FilePos_MouseLeftButtonDown), true);
			Slider_FilePos.AddHandler(Slider.MouseLeftButtonUpEvent, new MouseButtonEventHandler(Slider_FilePos_MouseLeftButtonUp), true);

			this.RemoteData.Drop += new DragEventHandler(RemoteData_Drop);

			LV_Playlist.ItemsSource = LstAudioFiles;
			DragDropManager = new ListViewDragDropManager<AudioFile>(LV_Playlist);
			DragDropManager.ProcessDrop += new EventHandler<ProcessDropEventArgs<AudioFile>>(DragDropManager_ProcessDrop);
			DragDropManagerRemote = new ListViewDragDropManager<FileSystemEntry>(RemoteData);

			Channels = outs / 2;
		}

		/// <summary>
		/// Commands[1] names the command and Commands[2] onward carry its values in XML invariant
		/// format; unknown names are ignored and every call returns true. A list with too few
		/// entries throws from the list indexer.
		/// </summary>
		public override bool Execute(List<string> Commands)
		{
			string cmdfb = Commands[1];
			switch (cmdfb)
			{
				case "ResClearPlaylist":
					ResClearPlaylist(Commands);
					break;

				case "ResAddToPlaylist":
					ResAddToPlaylist(Commands);
					break;

				case "ResVolume":
					// The Volume setter shows the reported volume on the slider and the dB text.
					Volume = XmlConvert.ToSingle(Commands[2]);
					break;

				case "ResTrack":
					string filepath = Commands[4];
					string filename = Commands[5];
					// Marks the first playlist entry as playing; ResAddToPlaylist keeps a single
					// entry, so this marks that one.
					SetPlay(1);
					break;

				case "ResMuteState":
					Mute = XmlConvert.ToBoolean(Commands[2]);
					break;

				case "ResLoopState":
					Loop = XmlConvert.ToBoolean(Commands[2]);
					break;

				case "ResState":
					// Any other state text leaves State unchanged.
					switch (Commands[2])
					{
						case "Play":
							State = PlayState.Play;
							break;

						case "Stop":
							State = PlayState.Stop;
							break;

						case "Pause":
							State = PlayState.Pause;
							break;
					}
					break;				

				case "ResActTime":
					double actTime = XmlConvert.ToDouble(Commands[2]);

					// Skipped while the user drags the position slider.
					if(setFilePositiontoTrackbar) FilePos = (int)actTime;

					break;
			}

			return true;
		}

		public override event EventHandler<GUIEventArgs> CoreEvent;
		protected override void OnCoreEvent(List<string> param)
		{
			// With no subscriber on CoreEvent the command list goes nowhere.
			CoreEvent?.Invoke(this, new GUIEventArgs(param));
		}

		private void AddToPlayList(string filename)
		{
			// Each sender below builds the unit name, the command name and an optional argument,
			// and raises it through OnCoreEvent.
			List<string> Params = new List<string> { UnitName, "LoadFile", filename};
			OnCoreEvent(Params);
		}

		private void RemoveFromPlaylist(int index)
		{
			List<string> Params = new List<string> { UnitName, "RemoveFromPlaylist", XmlConvert.ToString(index) };
			OnCoreEvent(Params);
		}

		private void PlayPlaylistFile(int index)
		{
			List<string> Params = new List<string> { UnitName, "Play"};
			OnCoreEvent(Params);
		}

		private void GetConfig()
		{
			List<string> Params = new List<string> { UnitName, "GetConfig" };
			OnCoreEvent(Params);
		}

		private void SkipForward()
		{
			// The step is a fixed quoted timecode string, 00:00:05:00.
			List<string> Params = new List<string> { UnitName, "SkipForward", "'00:00:05:00'" };
			OnCoreEvent(Params);
		}

		private void SkipBackward()
		{
			List<string> Params = new List<string> { UnitName, "SkipBackward", "'00:00:05:00'" };
			OnCoreEvent(Params);
		}

		private void Pause()
		{
			List<string> Params = new List<string> { UnitName, "Pause" };
			OnCoreEvent(Params);
		}

		private void Stop()
		{
			List<string> Params = new List<string> { UnitName, "Stop" };
			OnCoreEvent(Params);
		}

		private void SetMute()
		{
			List<string> Params = new List<string> { UnitName, "SetMute" };
			OnCoreEvent(Params);
		}

		private void SetVolume(float volume)
		{
			// Volume goes out as invariant-culture text, e.g. 0.5 as "0.5", the same format
			// ResVolume parses with XmlConvert.
			List<string> Params = new List<string> { UnitName, "SetVolume", XmlConvert.ToString(volume) };
			OnCoreEvent(Params);
		}

		private void SetPosition(double pos)
		{
			List<string> Params = new List<string> { UnitName, "SetPosition", XmlConvert.ToString(pos) };
			OnCoreEvent(Params);
		}

		private void SetLoopFlag()
		{
			List<string> Params = new List<string> { UnitName, "SetLoopFlag"};
			OnCoreEvent(Params);
		}

		private void Next()
		{
			List<string> Params = new List<string> { UnitName, "NextTrack" };
			OnCoreEvent(Params);
		}

		private void LastTrack()
		{
			List<string> Params = new List<string> { UnitName, "LastTrack" };
			OnCoreEvent(Params);
		}

		private void UpdateTrackInfo(int index)
		{
			List<string> Params = new List<string> { UnitName, "UpdateTrackInfo", XmlConvert.ToString(index)};
			OnCoreEvent(Params);
		}

		private void ResClearPlaylist(List<string> data)
		{
			LstAudioFiles.Clear();
		}

		private void ResAddToPlaylist(List<string> data)
		{
			// Clearing first means the list holds exactly one entry afterwards. data[2] serves as
			// file name, title and path; data[3] is the length, and a value of -1 or below yields
			// a zero timecode and leaves FileLength as it was, while -0.5 truncates to 0.
			LstAudioFiles.Clear();
			string sFName = data[2];
			string sTitle = data[2];

			AudioFile PlayingAudioFile;

			double fileLength = XmlConvert.ToDouble(data[3]);
			if (fileLength > -1)
			{
				FileLength = (int)fileLength;
				PlayingAudioFile = new AudioFile(sFName, sTitle, TC_Functions.Time2Timecode(25, FileLength), true);
				PlayingAudioFile.Path = sFName;
			}
			else
			{
				PlayingAudioFile = new AudioFile(sFName, sTitle, TC_Functions.Time2Timecode(25, 0), true);
				PlayingAudioFile.Path = sFName;
			}
			LstAudioFiles.Add(PlayingAudioFile);
		}

		public PlayState State
		{
			get
			{
				return state;
			}
			set
			{
				// The three transport buttons are reset and the one matching the new state is
				// activated. Play marks PlayingIdx through SetPlay; Stop and Pause pass -1, which
				// clears every playing marker. Setting this only changes the view and sends no
				// command.
				state = value;
				Btn_Play.Active = false;
				Btn__Stop.Active = false;
				Btn__Pause.Active = false;
				switch (state)
				{
					case PlayState.Play:
						Btn_Play.Active = true;
						SetPlay(PlayingIdx);
						break;

					case PlayState.Stop:
						Btn__Stop.Active = true;
						SetPlay(-1);
						break;

					case PlayState.Pause:
						Btn__Pause.Active = true;
						SetPlay(-1);
						break;
				}
			}
		}

		public bool Loop
		{
			get
			{
				return loop;
			}
			set
			{
				// Loop and Mute only mirror the reported state onto their buttons; changes are
				// requested by SetLoopFlag and SetMute, and Execute then sets these.
				loop = value;
				Btn_Loop.Active = value;
			}
		}

		public bool Mute
		{
			get
			{
				return mute;
			}
			set
			{
				mute = value;
				Btn_Mute.Active = value;
			}
		}

		/// <summary>
		/// Actual position of the playing file.
		/// </summary>
		public int FilePos
		{
			get
			{
				return (int)GetValue(FilePosProperty);
			}
			set
			{
				SetValue(FilePosProperty, value);
			}
		}

		/// <summary>
		/// Length of the file.
		/// </summary>
		public int FileLength
		{
			get
			{
				return (int)GetValue(FileLengthProperty);
			}
			set
			{
				SetValue(FileLengthProperty, value);
			}
		}		

		/// <summary>
		/// Playlist attribute. Length of the playlist. Format is 00:00:00.00
		/// </summary>
		public string Playlisttime
		{
			get
			{
				return playlisttime;
			}
			set
			{
				playlisttime = value;
				TextBlockPlaylisttime.Text = playlisttime;
			}
		}

		/// <summary>
		/// File time code attribute. Contains the time its actual position and its total length. Format is 00:00:00 / 00:00:00
		/// Writing to it refreshes the GUI dialog.
		/// </summary>
		public string FileTimecode
		{
			get
			{
				return filetimecode;
			}
			set
			{
				filetimecode = value;
				TextBlockTimeCode.Text = filetimecode;
			}
		}

		/// <summary>
		/// File time attribute. Absolute time of the actual position of the playing file in milli seconds.
		/// Writing to it refreshes the GUI dialog too.
		/// </summary>
		public long FileTimeMSec
		{
			get
			{
				return filetimemsec;
			}
			set
			{
				// Example: 3723000 ms gives "01:02:03". TimeSpan.Hours stays below 24, so longer
				// times lose their days. This writes the same TextBlockTimeCode as FileTimecode,
				// so whichever is set last is shown.
				filetimemsec = value;
				TimeSpan time = TimeSpan.FromMilliseconds(filetimemsec);
				TextBlockTimeCode.Text = time.Hours.ToString("00") + ":" + time.Minutes.ToString("00") + ":" + time.Seconds.ToString("00");
			}
		}

		/// <summary>
		/// User attribute for the Frame per second. Needed to calculate the time code (00:00:00:00) out from the ms times.
		/// </summary>
		public int FileTimeFPS
		{
			get
			{
				return filetimefps;
			}
			set
			{
				filetimefps = value;
			}
		}

		/// <summary>
		/// Not needed anymore. It was the userdefinied current file name property, playing right now.
		/// </summary>
		public string FileNameCurrent
		{
			get
			{
				return filenamecurrent;
			}
			set
			{
				filenamecurrent = value;
			}
		}

		/// <summary>
		/// Not needed anymore. It was the userdefinied current file path name property, playing right now.
		/// </summary>
		public string FilePathCurrent
		{
			get
			{
				return filepathcurrent;
			}
			set
			{
				filepathcurrent = value;
			}
		}

		/// <summary>
		/// Not needed anymore. It was the actual position in the playlist.
		/// </summary>
		public int PlaylistPos
		{
			get
			{
				return playlistpos;
			}
			set
			{
				playlistpos = value;
			}
		}

		/// <summary>
		/// Use this function to mark the actual playing file on the playlist.
		/// The index is one based; an index out of range clears the marker.
		/// </summary>
		public void SetPlay(int index)
		{
			// Every marker is cleared before the range check, so an out-of-range index leaves none
			// marked. Example: SetPlay(1) marks LstAudioFiles[0]; SetPlay(-1) becomes -2 and only
			// clears.
			index = index - 1;

			foreach (AudioFile fileInform in LstAudioFiles)
			{
				fileInform.isPlaying = false;
			}

			if (index >= LstAudioFiles.Count) return;
			if (index < 0) return;

			AudioFile fileInformItem = LstAudioFiles[index];
			if (fileInformItem != null) fileInformItem.isPlaying = true;
		}

		/// <summary>
		/// Volume attribute.
		/// </summary>
		public float Volume
		{
			get
			{
				return volume;
			}
			set
			{
				volume = value;
				// Raises PropertyChanged with the VOLUME name, then refreshes slider and text; no
				// command is sent from here.
				NotifyPropertyChanged(VOLUME);
				ShowVolume(volume);
			}
		}

		/// <summary>
		/// Show the attribute Volume to the volume slider. Write the dB into the ReadOnly-TextBox
		/// </summary>
		/// <param name="volume"></param>
		private void ShowVolume(float volume)
		{
			setvolume = true;
			// Amplitude-to-dB conversion: 0.5 gives about -6.0 dB, 1.0 gives 0 dB, and 0 gives
			// negative infinity, which the next check clamps to -60. The slider then takes volume
			// times 100, e.g. 50 for 0.5, and the text reads "Volume 50 % / -6.0 dB".
			this.dB = 20 * Math.Log10(volume / 1.0f);
			if (this.dB < LEVEL_MAX_DB)
			{ // fix min. dB value
				this.dB = LEVEL_MAX_DB;
			}
			if (this.Slider_Volume != null)
			{
				this.Slider_Volume.Value = volume * 100;
			}
			if (this.TextBlockVolume != null)
			{
				this.TextBlockVolume.Text = "Volume " + (volume * 100).ToString("0", CultureInfo.InvariantCulture) + " % / " + db_value.ToString("0.0", CultureInfo.InvariantCulture) + " dB";
			}
			setvolume = false;
		}

		/// <summary>
		/// dB attribute
		/// </summary>
		public double dB
		{
			get
			{
				return db_value;
			}
			set
			{
				db_value = value;
			}
		}

		/// <summary>
		/// Channels attribute. Set on creation from the number of linked output channels.
		/// </summary>
		public int Channels
		{
			get
			{
				return channels;
			}
			set
			{
				channels = value;
			}
		}

        private void Btn_PlaylistDel_Click(object sender, RoutedEventArgs e)
        {
            this.FilesDelete();
        }

        private void Btn_Play_Click(object sender, RoutedEventArgs e)
        {
            // In Stop or Play a Play command is sent; SelectedIndex is -1 with nothing selected,
            // so the one-based value passed is then 0. In Pause the Pause command is sent instead.
            if (State == PlayState.Stop || State == PlayState.Play)
            {
				PlayPlaylistFile(LV_Playlist.SelectedIndex + 1);
            }
            else if (State == PlayState.Pause)
            {
                Pause();
            }
        }

        private void Btn_Pause_Click(object sender, RoutedEventArgs e)
        {
            Pause();
        }

        private void Btn_Stop_Click(object sender, RoutedEventArgs e)
        {
            Stop();
        }

        private void Btn_Mute_Click(object sender, RoutedEventArgs e)
        {
            this.SetMute();
        }

        private void Btn_Next_Click(object sender, RoutedEventArgs e)
        {
            // Next and previous are only requested while State is Play, that is after a ResState
            // Play command.
            if (this.state == PlayState.Play)
            {
                this.Next();
            }
        }

        private void Btn_Prior_Click(object sender, RoutedEventArgs e)
        {
            if (this.state == PlayState.Play)
            {
                this.LastTrack();
            }
        }

        private void Btn_PlaylistUpd_Click(object sender, RoutedEventArgs e)
        {
            this.FilesUpdate();
        }

        private void Slider_Volume_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Changes written by ShowVolume are skipped. For a user move, Volume refreshes the
            // text and SetVolume sends the value, e.g. slider 75 sends 0.75.
            if (setvolume) return;

            this.Volume = (float)(this.Slider_Volume.Value / 100d);
            this.SetVolume(this.volume);
        }

        private void Slider_FilePos_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            setFilePositiontoTrackbar = false;
        }

        private void Slider_FilePos_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The slider's value at release is sent as the new position before ResActTime may move
            // the slider again.
            SetPosition(Slider_FilePos.Value);
            setFilePositiontoTrackbar = true;
        }

        private void Btn_SkipFF_Click(object sender, RoutedEventArgs e)
        {
            this.SkipForward();
        }

        private void Btn_SkipBW_Click(object sender, RoutedEventArgs e)
        {
            this.SkipBackward();
        }

        private void Btn_Loop_Click(object sender, RoutedEventArgs e)
        {
            this.SetLoopFlag();
        }

        private void FileSystemExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            this.SizeToContent = SizeToContent.Width;
        }

        private void FileSystemExpander_Expanded(object sender, RoutedEventArgs e)
        {
            // MaxWidth is lifted so the window can widen to fit the expanded file panel.
            this.MaxWidth = double.PositiveInfinity;
            this.SizeToContent = SizeToContent.Width;
        }

        private void Btn_PlaylistMax_Click(object sender, RoutedEventArgs e)
        {
            foreach (AudioFile fileInform in LstAudioFiles)
            {
                fileInform.isBigView = true;
            }
        }

        private void Btn_PlaylistMin_Click(object sender, RoutedEventArgs e)
        {
            foreach (AudioFile fileInform in LstAudioFiles)
            {
                fileInform.isBigView = false;
            }
        }

        /// <summary>
        /// Delete all files from the playlist on the server and clear the local GUIClasses.AudioFiles list.
        /// </summary>
        public void FilesDelete()
        {
			// Sends RemoveFromPlaylist with index 0 and clears the local list at once, without
			// waiting for a ResClearPlaylist.
			RemoveFromPlaylist(0);
            LstAudioFiles.Clear();
        }

        /// <summary>
        /// Request the server to load each of the given files into its playlist.
        /// </summary>
        /// <param name="fileNames">Paths of the files to add</param>
        public void AddFilesToList(string[] fileNames)
        {
            FileInfo fi;
            String sFName;

            foreach (String s in fileNames)
            {
                // FileInfo makes each path absolute, resolving relative ones against the current
                // directory; a malformed path makes the constructor throw and ends the loop.
                fi = new FileInfo(s);
                sFName = fi.FullName;

                AddToPlayList(sFName);
            }
        }

        /// <summary>
        /// Request updated track information for every selected playlist entry.
        /// </summary>
        public void FilesUpdate()
        {			
			foreach (AudioFile playerFile in LV_Playlist.SelectedItems)
			{
				// Sends each selected entry's TheIndex minus one.
				UpdateTrackInfo(playerFile.TheIndex - 1);
			}
		}

		private void ListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// Copies the ListView selection into each entry's isSelected flag: all are cleared,
			// then the selected ones set.
			foreach (AudioFile item in LstAudioFiles)
			{
				item.isSelected = false;
			}
			foreach (var item in LV_Playlist.SelectedItems)
			{
				((AudioFile)item).isSelected = true;
			}
		}

		private void ListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Btn_Play_Click does not read its event arguments, so null is passed.
			Btn_Play_Click(sender, null);
		}

		void RemoteData_Drop(object sender, DragEventArgs e)
		{
			// Marking the drop handled stops it from routing further up the tree.
			e.Handled = true;
		}

		private void item_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// The sender's Name selects the list, and only RemoteData navigates. The ListViewItem
			// is found by walking up from the element directly under the mouse. Files are ignored;
			// a directory changes SubDir: ".." goes to the parent, an empty SubDir becomes the
			// entry name, otherwise the name is appended, e.g. "music" and "rock" give
			// "music\rock" on Windows. The listing is then reloaded and becomes the new
			// RemoteFiles.
			string tname = (sender as FrameworkElement).Name;
			if (tname == null) return;

			ListViewItem myListViewItem = (ListViewItem)GetParentDependencyObjectFromVisualTree((DependencyObject)e.MouseDevice.DirectlyOver, typeof(ListViewItem));
			if (myListViewItem != null)
			{
				FileSystemEntry entry = myListViewItem.Content as FileSystemEntry;						
				if (entry == null) return;
				if (entry.Typ == FileSystemEntry.FileSystemEntryType.File) return;

				if (tname == "RemoteData")
				{
					RemoteFiles.Clear();
					if (entry.Name == "..")
					{
						FM.ContentManagementClient.SubDir = GetParentDir(FM.ContentManagementClient.SubDir);
					}
					else if (String.IsNullOrEmpty(FM.ContentManagementClient.SubDir))
					{
						FM.ContentManagementClient.SubDir = entry.Name;
					}
					else
					{
						FM.ContentManagementClient.SubDir = System.IO.Path.Combine(FM.ContentManagementClient.SubDir, entry.Name);																	
					}
					RemoteData.DataContext = RemoteFiles = FM.GetRemoteData("*");						
				};
			}
		}

		private string GetParentDir(string path)
		{
			// Cuts at the last directory separator: "music\rock" gives "music"; a path with no
			// separator, or with its last separator at position 0 or 1, gives an empty string;
			// null or empty is returned unchanged.
			if (String.IsNullOrEmpty(path))
				return path;
			else
			{
				var index = path.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
				if (index > 1)
					return path.Substring(0, index);
				else
					return String.Empty;
			}
		}
        
		private void TheListBox_Drop(object sender, DragEventArgs e)
		{
			// Nothing is done when the drag offers no effect.
			if (e.Effects == DragDropEffects.None) return;

			if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
			{					
				var rtary = e.Data.GetData(DataFormats.FileDrop, true);
				return;
			}


			// Dragged FileSystemEntry items arrive as one list. Only files whose lowercase
			// extension occurs in allowedExtension pass, e.g. "Song.MP3" yields ".mp3", which is
			// found; directories are skipped, and only entries not marked IsLocal are requested
			// through AddToPlayList.
			if (e.Data.GetDataPresent(typeof(List<FileSystemEntry>)))
			{
				List<FileSystemEntry> ItemList = (List<FileSystemEntry>)e.Data.GetData(typeof(List<FileSystemEntry>));
				if (ItemList == null) return;
                foreach (FileSystemEntry item in ItemList)
                {
                    if (item == null) continue;

                    string extension = System.IO.Path.GetExtension(item.FullName);
                    if ((item.Typ != FileSystemEntry.FileSystemEntryType.File) || (!this.allowedExtension.Contains(extension.ToLower()))) continue;

                    if (!item.IsLocal)
                    {
                        AddToPlayList(item.FullName);
                    }
                }

				return;
			}
		}

		private void TheListBox_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Delete)
			{
				this.FilesDelete();
			}
		}

		private void DragDropManager_ProcessDrop(object sender, ProcessDropEventArgs<AudioFile> e)
		{
            // A non-negative OldIndex means a reorder within the playlist, done locally with Move
            // and no command. Otherwise each dropped entry is copied into the list at NewIndex and
            // requested by its Path; since all go to the same index, A then B dropped at 2 end as
            // B at 2 and A at 3. The value from UpdateIndex is then formatted with FileTimeFPS
            // into Playlisttime.
            if (e.OldIndex > -1)
            {
                e.ItemsSource.Move(e.OldIndex, e.NewIndex);
            }
            else
            {
                for (int i = 0; i < e.DataItems.Count; ++i)
                {
                    AudioFile avItem = e.DataItems[i];
                    if (avItem == null) continue;

                    e.ItemsSource.Insert(e.NewIndex, new AudioFile(avItem.FileName, avItem.Title, avItem.Artist, avItem.TimeStr, avItem.Album, avItem.Path, avItem.Genre, avItem.Year, avItem.isExisting));

                    AddToPlayList(avItem.Path);
                }
            }
            e.Effects = DragDropEffects.Move;

            this.Playlisttime = TC_Functions.Time2Timecode(this.FileTimeFPS, LstAudioFiles.UpdateIndex());
        }

		private void dialogWindow_Closed(object sender, EventArgs e)
		{
			// FM is disposed once and nulled, so a second Closed call does nothing.
			if (FM != null)
			{
				FM.Dispose();
				FM = null;
			}
		}

		public static T FindParent<T>(FrameworkElement element) where T : FrameworkElement
		{
			// Returns the nearest visual ancestor of type T, or null past the root; each pass of
			// the loop returns, so the climb happens through recursion.
			FrameworkElement parent = VisualTreeHelper.GetParent(element) as FrameworkElement;
			while (parent != null)
			{
				T correctlyTyped = parent as T;
				if (correctlyTyped != null)
				{
					return correctlyTyped;
				}

				return FindParent<T>(parent);
			}

			return null;
		}

		private DependencyObject GetParentDependencyObjectFromVisualTree(DependencyObject startObject, Type type)
		{
			// Unlike FindParent, the start object itself counts and is returned when it already
			// matches type; null means no match up to the root.
			DependencyObject parent = startObject;

			while (parent != null)
			{
				if (type.IsInstanceOfType(parent))
				{
					break;
				}
				else
				{
					parent = VisualTreeHelper.GetParent(parent);
				}
			}

			return parent;
		}

        #region Implementing INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(String info)
		{
			// Within this class only the Volume setter calls this, passing the VOLUME name.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}
        #endregion
    }
}
