/*
 * Shows two file lists side by side, the folders of a chosen local drive and a remote listing
 * fetched through FileManager, and copies files between them with buttons or drag and drop. Each
 * upload or download is tracked as a MovedFile in MovedFiles and passed to the client as the
 * call's state. The client's completed and failed events hand that state back, and the handler
 * posts its UI work to the window's Dispatcher, removes the entry and reloads the affected list.
 * Remote navigation works by changing ContentManagementClient.SubDir and then calling
 * RefreshRemote_Executed. Closing the window only hides it; the public Close first closes the
 * connection and then lets the window really close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using GUILink;
using GUILink.Client;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;
using iSContentControl.UserControls;


namespace iSContentControl
{
	using System.IO;

	/// <summary>
	/// Interaction logic for FileManagerWindow
	/// </summary>
	public partial class FileManagerWindow : Window
	{
		/// <summary>
		/// Routed commands handled by this window through the CommandBindings added at the end of
		/// the constructor; every CanExecute handler here always reports true.
		/// </summary>
		public static RoutedCommand RefreshLocal = new RoutedCommand();
		public static RoutedCommand RefreshRemote = new RoutedCommand();
		public static RoutedCommand DeleteRemote = new RoutedCommand();
		public static RoutedCommand RenameRemote = new RoutedCommand();
		public static RoutedCommand CreateDirectoryRemote = new RoutedCommand();

		/// <summary>
		/// RemoteFiles holds copies of what FM.GetRemoteData returns, LocalFiles is rebuilt by
		/// GetLocalFiles, and MovedFiles holds transfers in progress, each removed when its
		/// completed or failed event arrives.
		/// </summary>
		ObservableCollection<FileSystemEntry> RemoteFiles = new ObservableCollection<FileSystemEntry>();
		ObservableCollection<FileSystemEntry> LocalFiles = new ObservableCollection<FileSystemEntry>();
		ObservableCollection<MovedFile> MovedFiles = new ObservableCollection<MovedFile>();
		ListViewDragDropManager<FileSystemEntry> DragDropManagerLocal;
		ListViewDragDropManager<FileSystemEntry> DragDropManagerRemote;

		/// <summary>
		/// Created in the constructor and set to null by Close after the connection is closed.
		/// </summary>
		FileManager FM;
		/// <summary>
		/// The current local folder: the target folder for downloads and the folder reloaded after
		/// a download. Set when a drive is chosen or a local directory is double-clicked.
		/// </summary>
		string SelectedLocalPath;
		/// <summary>
		/// Set to "*" in the constructor and passed unchanged to GetRemoteData; moving between
		/// remote folders changes SubDir on the client instead.
		/// </summary>
		string SelectedRemotePath;
		/// <summary>
		/// While true, the Closing handler cancels the close; only Close clears it.
		/// </summary>
		bool HideWindowOnClose = true;

		public FileManagerWindow(string hostname)
		{
			InitializeComponent();
			this.FM = new FileManager(hostname);

			// Handlers are attached before any transfer, delete, rename or create call can be
			// made, so no completion event is missed.
			this.FM.ContentManagementClient.ProgressChanged += ContentManagementClient_ProgressChanged;

			this.FM.ContentManagementClient.UploadStarted += ContentManagementClient_UploadStarted;
			this.FM.ContentManagementClient.UploadCompleted += ContentManagementClient_UploadCompleted;
			this.FM.ContentManagementClient.UploadFailed += ContentManagementClient_UploadFailed;

			this.FM.ContentManagementClient.DownloadStarted += ContentManagementClient_DownloadStarted;
			this.FM.ContentManagementClient.DownloadCompleted += ContentManagementClient_DownloadCompleted;
			this.FM.ContentManagementClient.DownloadFailed += ContentManagementClient_DownloadFailed;

			this.FM.ContentManagementClient.DeleteCompleted += ContentManagementClient_DeleteCompleted;
			this.FM.ContentManagementClient.DeleteFailed += ContentManagementClient_DeleteFailed;

			this.FM.ContentManagementClient.RenameCompleted += ContentManagementClient_RenameCompleted;
			this.FM.ContentManagementClient.RenameFailed += ContentManagementClient_RenameFailed;

			this.FM.ContentManagementClient.CreateDirectoryCompleted += ContentManagementClient_CreateDirectoryCompleted;
			this.FM.ContentManagementClient.CreateDirectoryFailed += ContentManagementClient_CreateDirectoryFailed;
			
			// One drag and drop manager per list, each with its own ProcessDrop handler that
			// uploads or downloads entries dropped from the other side.
			this.DragDropManagerRemote = new ListViewDragDropManager<FileSystemEntry>(this.RemoteData);
			this.DragDropManagerRemote.ProcessDrop += this.DragDropManagerRemote_ProcessDrop;
			this.DragDropManagerLocal = new ListViewDragDropManager<FileSystemEntry>(this.LocalData);
			this.DragDropManagerLocal.ProcessDrop += this.DragDropManagerLocal_ProcessDrop;

			// When no drive is found the combo box keeps no selection and no local folder is
			// loaded.
			if (GetLocalDrives())
			{
				//default first drive
				this.cbDrives.SelectedIndex = 0;
			}
			this.SelectedRemotePath = @"*";
			
			this.DataContext = this;
			this.RemoteData.DataContext = this.RemoteFiles;
			this.LocalData.DataContext = this.LocalFiles;
			this.LVMovedFiles.DataContext = this.MovedFiles;
			// Filter items are added before the handler is attached, and the handler is attached
			// before SelectedIndex is set to 1. That assignment therefore runs
			// cbFilter_SelectionChanged once, which picks the audio pattern and the user directory
			// and loads the first remote listing; FM must already exist at this point.
			SetFiletypeFilter();
			this.cbFilter.SelectionChanged += this.cbFilter_SelectionChanged;
			this.cbFilter.SelectedIndex = 1;

			this.Closing += ContentManager_Closing;

			this.CommandBindings.Add(new CommandBinding(RefreshLocal, RefreshLocal_Executed, RefreshLocal_Enabled));
			this.CommandBindings.Add(new CommandBinding(RefreshRemote, RefreshRemote_Executed, RefreshRemote_Enabled));
			this.CommandBindings.Add(new CommandBinding(DeleteRemote, DeleteRemote_Executed, DeleteRemote_Enabled));
			this.CommandBindings.Add(new CommandBinding(RenameRemote, RenameItem_Executed, RenameItem_Enabled));
			this.CommandBindings.Add(new CommandBinding(CreateDirectoryRemote, CreateDirectoryRemote_Executed, CreateDirectoryRemote_Enabled));
		}
		#region handle transfer
		
		/// <summary>
		/// Only events whose state is a MovedFile are handled. The percentage is set on the UI
		/// thread, e.g. 512 of 2048 bytes read gives 100.0 * 512 / 2048 = 25.0.
		/// </summary>
		void ContentManagementClient_ProgressChanged(object sender, GUILink.Events.TransferProgressEventArgs e)
		{
			MovedFile mf = e.State as MovedFile;
			if (mf != null)
			{
				this.Dispatcher.BeginInvoke(new Action(() =>
				{
					mf.Progress = 100.0 * e.BytesRead / e.Length;
				}));
			}
		}

		void ContentManagementClient_UploadStarted(object sender, GUILink.Events.TransferEventArgs e)
		{
			
		}

		/// <summary>
		/// The finished upload leaves the transfer list, and the remote listing is reloaded so the
		/// new file appears.
		/// </summary>
		void ContentManagementClient_UploadCompleted(object sender, GUILink.Events.TransferEventArgs e)
		{
			MovedFile mf = e.State as MovedFile;
			if (mf != null)
			{
				this.Dispatcher.BeginInvoke(new Action(() =>
				{
					this.MovedFiles.Remove(mf);
					RefreshRemote_Executed(null, null);
				}));
			}
		}

		/// <summary>
		/// On failure the entry is dropped and the label shows the first item of e.FileNames.
		/// </summary>
		void ContentManagementClient_UploadFailed(object sender, GUILink.Events.TransferEventArgs e)
		{
			MovedFile mf = e.State as MovedFile;
			if (mf != null)
			{
				this.Dispatcher.BeginInvoke(new Action(() =>
				{
					this.MovedFiles.Remove(mf);
					this.lbl_Info.Content = e.FileNames[0];
				}));
			}
		}

		void ContentManagementClient_DownloadStarted(object sender, GUILink.Events.TransferEventArgs e)
		{

		}

		/// <summary>
		/// After a download the local folder it went to is reloaded so the file shows up there.
		/// </summary>
		void ContentManagementClient_DownloadCompleted(object sender, GUILink.Events.TransferEventArgs e)
		{
			MovedFile mf = e.State as MovedFile;
			if (mf != null)
			{
				this.Dispatcher.BeginInvoke(new Action(() =>
				{
					this.MovedFiles.Remove(mf);
					this.lbl_Info.Content = @"Download of " + e.FileNames[0] + " complete ";
					GetLocalFiles(SelectedLocalPath);
				}));
			}
		}

		void ContentManagementClient_DownloadFailed(object sender, GUILink.Events.TransferEventArgs e)
		{
			MovedFile mf = e.State as MovedFile;
			if (mf != null)
			{
				this.Dispatcher.BeginInvoke(new Action(() =>
				{
					this.MovedFiles.Remove(mf);
					this.lbl_Info.Content = e.FileNames[0];
				}));
			}
		}

		/// <summary>
		/// The state is the name list that DeleteRemote_Executed passes to Delete; events carrying
		/// any other state are ignored. Both outcomes reload the remote listing.
		/// </summary>
		void ContentManagementClient_DeleteCompleted(object sender, GUILink.Events.TransferEventArgs e)
		{
			if (e.State is List<string>)
			{
				this.Dispatcher.BeginInvoke(new Action(() =>
				{
					this.lbl_Info.Content = "File(s) deleted";
					RefreshRemote_Executed(null, null);
				}));
			}
		}

		void ContentManagementClient_DeleteFailed(object sender, GUILink.Events.TransferEventArgs e)
		{
			if (e.State is List<string>)
			{
				this.Dispatcher.BeginInvoke(new Action(() =>
				{
					this.lbl_Info.Content = e.FileNames[0];
					RefreshRemote_Executed(null, null);
				}));
			}
		}

		/// <summary>
		/// Rename and create-directory events are handled only when their state is the
		/// FileSystemEntry passed by RenameBox_LostFocus or CreateDirRemote.
		/// </summary>
		void ContentManagementClient_RenameCompleted(object sender, GUILink.Events.TransferEventArgs e)
		{
			if (e.State is FileSystemEntry)
			{
				this.Dispatcher.BeginInvoke(new Action(() =>
				{
					this.lbl_Info.Content = e.FileNames[0] + " renamed";
					RefreshRemote_Executed(null, null);
				}));
			}
		}

		void ContentManagementClient_RenameFailed(object sender, GUILink.Events.TransferEventArgs e)
		{
			if (e.State is FileSystemEntry)
			{
				this.Dispatcher.BeginInvoke(new Action(() =>
				{
					this.lbl_Info.Content = e.FileNames[0];
					RefreshRemote_Executed(null, null);
				}));
			}
		}

		void ContentManagementClient_CreateDirectoryCompleted(object sender, GUILink.Events.TransferEventArgs e)
		{
			if (e.State is FileSystemEntry)
			{
				this.Dispatcher.BeginInvoke(new Action(() =>
				{
					this.lbl_Info.Content = e.FileNames[0] + " created";
					RefreshRemote_Executed(null, null);
				}));
			}
		}

		void ContentManagementClient_CreateDirectoryFailed(object sender, GUILink.Events.TransferEventArgs e)
		{
			if (e.State is FileSystemEntry)
			{
				this.Dispatcher.BeginInvoke(new Action(() =>
				{
					this.lbl_Info.Content = e.FileNames[0];
					RefreshRemote_Executed(null, null);
				}));
			}
		}
		
		#endregion
		#region Manage Views
		
		/// <summary>
		/// Replaces the drive combo box's data with the current drive list and returns whether at
		/// least one drive exists.
		/// </summary>
		bool GetLocalDrives()
		{
			List<DriveInfo> Drives = new List<DriveInfo>();
			foreach (DriveInfo DriveName in DriveInfo.GetDrives())
			{
				Drives.Add(DriveName);
			}
			this.cbDrives.DataContext = Drives;
			return (Drives.Count > 0) ? true : false;
		}
		/// <summary>
		/// The order of these four entries matches the indices 0 to 3 in cbFilter_SelectionChanged.
		/// </summary>
		void SetFiletypeFilter()
		{
			cbFilter.Items.Add(@"All Files");
			cbFilter.Items.Add(@"Audio Files");
			cbFilter.Items.Add(@"Project Files");
			cbFilter.Items.Add(@"VST Files");
		}

		/// <summary>
		/// Both listings are read before LocalFiles is cleared. If the folder can't be read, for
		/// example a drive that isn't ready, the exception is swallowed and the previous listing
		/// stays on screen.
		/// </summary>
		void GetLocalFiles(string FilePath)
		{
			try
			{
				string[] DirStr = Directory.GetDirectories(FilePath);
				string[] FileStr = Directory.GetFiles(FilePath);
				LocalFiles.Clear();
				
                // A ".." entry is added except at a drive root. For "C:\Music" the root "C:\"
                // differs, so ".." is added with FullName "C:\"; for "C:\" itself the two are
                // equal and no entry is added.
                if (Directory.GetDirectoryRoot(FilePath) != FilePath)
                {
                    var DirIn = new DirectoryInfo(Directory.GetParent(FilePath).FullName);
                    var f = new FileSystemEntry();
                    f.Name = "..";
                    f.FullName = DirIn.FullName;
                    f.Length = 0;
                    f.LastWriteTime = DirIn.LastWriteTime;
                    f.Typ = FileSystemEntry.FileSystemEntryType.Directory;
                    f.IsLocal = true;
                    this.LocalFiles.Add(f);
                }

				// Directories are listed before files, both with the order that Directory returns.
				foreach (string s in DirStr)
				{
					var DirIn = new DirectoryInfo(s);
					var f = new FileSystemEntry();
					f.Name = DirIn.Name;
					f.FullName = s;
					f.Length = 0;
					f.LastWriteTime = DirIn.LastWriteTime;
					f.Typ = FileSystemEntry.FileSystemEntryType.Directory;
					f.IsLocal = true;
					LocalFiles.Add(f);
				}

				foreach (string s in FileStr)
				{
					var FileIn = new FileInfo(s);
					var f = new FileSystemEntry();
					f.Name = FileIn.Name;
					f.FullName = s;
					f.Length = FileIn.Length;
					f.LastWriteTime = FileIn.LastWriteTime;
					f.IsLocal = true;
					f.Typ = FileSystemEntry.FileSystemEntryType.File;
					LocalFiles.Add(f);
				}
				// The first row, usually "..", is selected after each load.
				if(this.LocalData.Items.Count > 0)
				{
					this.LocalData.SelectedIndex = 0;
				}
            }
            catch (Exception)
            {

            }
		}

		/// <summary>
		/// Re-reads the drive list as well as the current local folder.
		/// </summary>
		public void RefreshLocal_Executed(object sender, RoutedEventArgs e)
		{
            GetLocalDrives();
			GetLocalFiles(SelectedLocalPath);
		}

		public void RefreshLocal_Enabled(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		/// <summary>
		/// Builds fresh entries marked IsLocal false and IsEditActive false, so a pending rename
		/// edit is dropped. The drag and drop handlers use IsLocal to tell which side an entry came
		/// from. The transfer and command handlers call this method with null arguments.
		/// </summary>
		public void RefreshRemote_Executed(object sender, RoutedEventArgs e)
		{
			this.RemoteFiles.Clear();
			foreach (FileSystemEntry fse in this.FM.GetRemoteData(this.SelectedRemotePath))
            {
                FileSystemEntry fsec = new FileSystemEntry();
                fsec.Name = fse.Name;
                fsec.FullName = fse.FullName;
                fsec.Parent = fse.Parent;
                fsec.Length = fse.Length;
                fsec.LastWriteTime = fse.LastWriteTime;
                fsec.IsLocal = false;
                fsec.IsEditActive = false;
                fsec.Typ = fse.Typ;
                this.RemoteFiles.Add(fsec);
            }
		}

		public void RefreshRemote_Enabled(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		/// <summary>
		/// Nothing is sent when nothing is selected or the prompt is cancelled. Only the Name of
		/// each entry is sent, and the same list is passed as the state that DeleteCompleted and
		/// DeleteFailed test for.
		/// </summary>
		public void DeleteRemote_Executed(object sender, RoutedEventArgs e)
		{
			var os = this.RemoteData.SelectedItems;
			if (os.Count > 0)
			{
				if (MessageBox.Show("Delete selected File(s)?", "Remove File", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation) == MessageBoxResult.OK)
				{
					List<string> fileNames = os.OfType<FileSystemEntry>()
						.Select(fse => fse.Name).ToList();
					if (fileNames.Count > 0)
					{
						this.FM.ContentManagementClient.Delete(fileNames, fileNames);
					}
				}
			}
		}

		public void DeleteRemote_Enabled(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		public void CreateDirectoryRemote_Executed(object sender, RoutedEventArgs e)
		{
			CreateDirRemote();
		}

		public void CreateDirectoryRemote_Enabled(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		/// <summary>
		/// Creates "New Folder" (or "New Folder (2)", ... when taken) in the current remote folder;
		/// the entry is the state that CreateDirectoryCompleted/Failed test for.
		/// </summary>
		void CreateDirRemote()
		{
			string name = "New Folder";
			// Checks only the entries currently loaded. With "New Folder" and "New Folder (2)"
			// present, the loop tries "(2)" and then settles on "New Folder (3)".
			for (int i = 2; this.RemoteFiles.Any(f => f.Name == name); i++)
			{
				name = "New Folder (" + i + ")";
			}
			var fse = new FileSystemEntry();
			fse.Name = name;
			fse.Typ = FileSystemEntry.FileSystemEntryType.Directory;
			fse.IsLocal = false;
			this.FM.ContentManagementClient.CreateDirectory(name, fse);
		}

		public void RenameItem_Executed(object sender, RoutedEventArgs e)
		{
			RenameItem();
		}

		public void RenameItem_Enabled(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		void RenameItem()
		{
			// Only the single SelectedItem enters edit mode; the rename request itself is sent
			// later by RenameBox_LostFocus.
			var fse = this.RemoteData.SelectedItem as FileSystemEntry;
			if (fse != null)
			{
				fse.IsEditActive = true;
			}
		}

		/// <summary>
		/// Ends the edit started by RenameItem: Enter or leaving the box sends the new name, Escape
		/// drops it. The entry keeps its old Name until the list is refreshed.
		/// </summary>
		void RenameBox_KeyDown(object sender, KeyEventArgs e)
		{
			var tb = (TextBox)sender;
			if (e.Key == Key.Return)
			{
				// Return goes through LostFocus, which clears IsEditActive first. The real focus
				// loss that follows then returns early, so the rename is sent only once.
				RenameBox_LostFocus(sender, e);
			}
			else if (e.Key == Key.Escape)
			{
				// Escape restores the old text and ends the edit, so a later LostFocus sends
				// nothing.
				tb.Text = ((FileSystemEntry)tb.DataContext).Name;
				((FileSystemEntry)tb.DataContext).IsEditActive = false;
			}
		}

		/// <summary>
		/// When the box becomes visible it takes focus with all text selected, so typing replaces
		/// the old name.
		/// </summary>
		void RenameBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue)
			{
				((TextBox)sender).Focus();
				((TextBox)sender).SelectAll();
			}
		}

		void RenameBox_LostFocus(object sender, RoutedEventArgs e)
		{
			var tb = (TextBox)sender;
			var fse = tb.DataContext as FileSystemEntry;
			// The guard lets each edit send at most one rename.
			if (fse == null || !fse.IsEditActive)
				return;
			fse.IsEditActive = false;
			// An empty or unchanged name ends the edit without a request; the old name sent is the
			// entry's current Name.
			if (!string.IsNullOrEmpty(tb.Text) && tb.Text != fse.Name)
			{
				this.FM.ContentManagementClient.Rename(fse.Name, tb.Text, fse);
			}
		}
		
		/// <summary>
		/// While HideWindowOnClose is true the close is cancelled and the window is only hidden.
		/// </summary>
		void ContentManager_Closing(object sender, CancelEventArgs e)
		{
			e.Cancel = HideWindowOnClose;
			this.Hide();
		}

		/// <summary>
		/// This hides Window.Close, so only calls made through a FileManagerWindow reference reach
		/// it. The connection is closed and the flag cleared before base.Close, so the Closing
		/// handler lets this close through.
		/// </summary>
		public new void Close()
		{
			if (this.FM != null)
			{
				this.FM.CloseConnection();
				this.FM = null;
			}
			this.HideWindowOnClose = false;
			base.Close();
		}

		#endregion

		#region Events
		
		/// <summary>
		/// Hides the window instead of closing it, so FM and its connection stay open.
		/// </summary>
		private void ExitApp_Click(object sender, RoutedEventArgs e)
		{
			this.Hide();
		}

		/// <summary>
		/// Loads the root of the chosen drive and makes it the current local folder.
		/// </summary>
		private void cbDrives_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			var Item = (DriveInfo)cbDrives.SelectedItem;
			if (Item != null)
			{
				GetLocalFiles(Item.RootDirectory.Name);
                this.SelectedLocalPath = Item.RootDirectory.Name;
                if (this.LocalData.Items.Count > 0)
                {
                    this.LocalData.SelectedIndex = 0;
                }
			}
		}

		private void cbFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Sets the remote file pattern and directory for the chosen filter, then reloads the
			// remote list. Index -1 (no selection) falls to the default, which is the same as "All
			// Files".
			switch (cbFilter.SelectedIndex)
			{
				case 0:
					this.FM.SupportedFiles = @"*.*";
					this.FM.DirectoryID = FileServiceDirectoryID.User;
					break;
				case 1:
					// Several patterns are passed as one comma-separated string.
					this.FM.SupportedFiles = @"*.mp3,*.wav,*.cda,*.wma,*.aac,*.m4a,*.m4b,*.flac";
					this.FM.DirectoryID = FileServiceDirectoryID.User;
					break;
				case 2:
					this.FM.SupportedFiles = @"*.asz";
					this.FM.DirectoryID = FileServiceDirectoryID.Projects;
					break;
				case 3:
					this.FM.SupportedFiles = @"*.*";
					this.FM.DirectoryID = FileServiceDirectoryID.VST;
					break;

				default:
					this.FM.SupportedFiles = @"*.*";
					this.FM.DirectoryID = FileServiceDirectoryID.User;
					break;
			}
			RefreshRemote_Executed(null, null);
		}

		/// <summary>
		/// Each selected local entry is handled on its own; directories only produce the message in
		/// Copy2Server.
		/// </summary>
		private void Btn_Copy2Server_Click(object sender, RoutedEventArgs e)
		{
			foreach (FileSystemEntry fse in this.LocalData.SelectedItems)
			{
				Copy2Server(fse);
			}
		}

		/// <summary>
		/// Uploads one local file unless the remote list already holds the same name, in which case
		/// it returns silently without replacing the remote file. The MovedFile goes to Upload as
		/// state and into MovedFiles so its progress can be shown.
		/// </summary>
		void Copy2Server(FileSystemEntry fse)
		{
			if (fse.Typ == FileSystemEntry.FileSystemEntryType.File)
			{
				var mf = new MovedFile();
				mf.Name = fse.Name;
				mf.FullName = fse.FullName;
				mf.Length = fse.Length;
				mf.LastWriteTime = fse.LastWriteTime;
				mf.Parent = fse.Parent;
				mf.Progress = 0.0;
				mf.Direction = "Upload";
				mf.Typ = FileSystemEntry.FileSystemEntryType.File;
				if (this.RemoteFiles.Any(r => r.Name == fse.Name))
				{
					return;
				}
				this.FM.ContentManagementClient.Upload(fse.FullName, mf);
				this.MovedFiles.Add(mf);
				this.LVMovedFiles.DataContext = this.MovedFiles;
			}
			else
			{
				this.lbl_Info.Content = "Unable to upload a directory, only files are supported";
			}
		}
		private void Btn_Copy2Local_Click(object sender, RoutedEventArgs e)
		{
			foreach (FileSystemEntry fse in this.RemoteData.SelectedItems)
			{
				Copy2Client(fse);
			}
		}

		/// <summary>
		/// Downloads one remote file by Name into SelectedLocalPath, skipping it silently when the
		/// local list already holds that name.
		/// </summary>
		void Copy2Client(FileSystemEntry fse)
		{
			if (fse.Typ == FileSystemEntry.FileSystemEntryType.File)
			{
				var mf = new MovedFile();
				mf.Name = fse.Name;
				mf.FullName = fse.FullName;
				mf.Length = fse.Length;
				mf.LastWriteTime = fse.LastWriteTime;
				mf.Parent = fse.Parent;
				mf.Progress = 0.0;
				mf.Direction = "Download";
                mf.Typ = FileSystemEntry.FileSystemEntryType.File;
				mf.IsEditActive = false;

				if (this.LocalFiles.Any(l => l.Name == fse.Name))
				{
					return;
				}

				this.FM.ContentManagementClient.Download(fse.Name, this.SelectedLocalPath, mf);
				this.MovedFiles.Add(mf);
				this.LVMovedFiles.ItemsSource = this.MovedFiles;
			}
			else
			{
				this.lbl_Info.Content = "Unable to download a directory, only files are supported";
			}
		}

		/// <summary>
		/// The sender's Name decides which list was clicked. The code walks up from the element
		/// under the mouse to its ListViewItem, and only directory rows start navigation.
		/// </summary>
		private void item_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			string DataGrid = (sender as FrameworkElement).Name;

			if (DataGrid == null) { return; }
			var item = (ListViewItem)GetParentDependencyObjectFromVisualTree((DependencyObject)e.MouseDevice.DirectlyOver, typeof(ListViewItem));
			if (item != null)
			{
				var fse = item.Content as FileSystemEntry;
				if (fse == null)
					return;
				if (fse.Typ == FileSystemEntry.FileSystemEntryType.File)
					return;
				switch (DataGrid)
				{
					case "LocalData":
						// For ".." FullName is the parent folder, so the same call moves up a
						// level.
						GetLocalFiles(fse.FullName);
						this.SelectedLocalPath = fse.FullName;
						break;
					case "RemoteData":
						this.RemoteFiles.Clear();
						if (fse.Name == @"..")
						{
							// SubDir is rebuilt from the current value: ".." strips its last part,
							// an empty SubDir takes the plain name, and otherwise the name is
							// appended, e.g. "Music" plus "Rock" gives "Music\Rock" on Windows.
							this.FM.ContentManagementClient.SubDir = GetParentDir(this.FM.ContentManagementClient.SubDir);
						}
						else 
						if (string.IsNullOrEmpty(this.FM.ContentManagementClient.SubDir))
						{
							this.FM.ContentManagementClient.SubDir = fse.Name;
						}
						else
						{
							this.FM.ContentManagementClient.SubDir = Path.Combine(this.FM.ContentManagementClient.SubDir, fse.Name);
						}
						RefreshRemote_Executed(null, null);
						break;
					default:
						break;
                }
			}
		}

		/// <summary>
		/// Returns the text before the last separator when that separator is at index 2 or later,
		/// otherwise an empty string. For example, "Music\Rock" gives "Music" and "Music" gives "".
		/// Null or empty input comes back unchanged.
		/// </summary>
		private string GetParentDir(string path)
		{
			if (!string.IsNullOrEmpty(path))
			{
				int idx = path.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
				if (idx > 1)
				{
					string temp = path.Substring(0, idx);
					return temp;
				}
				else
				{
					return string.Empty;
				}
			}
			return path;
		}
		
		#endregion

		#region Drag & Drop Events
		
		public void ListBox_Drop(object sender, DragEventArgs e)
		{
			if (e.Effects == DragDropEffects.None)
				return;

			// Paths dropped from outside the window (FileDrop) are uploaded one by one through
			// Copy2Server.
			if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
			{
				string[] fileNames = e.Data.GetData(DataFormats.FileDrop, true) as string[];
				foreach (string item in fileNames)
				{
					FileSystemEntry fse = new FileSystemEntry();
					fse.FullName = item;
					fse.Length = 0;
					fse.LastWriteTime = DateTime.Now;
					// File.Exists is false for folders and for paths that no longer exist, so both
					// are typed as directories and Copy2Server turns them down with its message.
					fse.Typ = File.Exists(item) ? FileSystemEntry.FileSystemEntryType.File : FileSystemEntry.FileSystemEntryType.Directory;
					Copy2Server(fse);
					fse = null;
				}
			}
            else if (sender == this.RemoteData)
			{
				var isDragInProgress = this.DragDropManagerRemote.IsDragInProgress;
            }
			else if(sender == this.LocalData)
			{
				var isDragInProgress = this.DragDropManagerLocal.IsDragInProgress;
			}
		}
        
		/// <summary>
		/// A drop with OldIndex above -1 only moves the item within the list's own collection.
		/// Otherwise each dropped entry that came from the local list is uploaded. Move is reported
		/// as the effect in both cases.
		/// </summary>
		private void DragDropManagerRemote_ProcessDrop(object sender, ProcessDropEventArgs<FileSystemEntry> e)
		{
			if (e.OldIndex > -1)
			{
				e.ItemsSource.Move(e.OldIndex, e.NewIndex);
			}
			else
			{
				for (int i = 0; i < e.DataItems.Count; i++)
				{
					var fse = e.DataItems[i];
					if (fse != null)
					{
						if (fse.IsLocal)
						{
							Copy2Server(fse);
						}
					}
				}
			}
			e.Effects = DragDropEffects.Move;
		}
		
		/// <summary>
		/// The mirror of the remote handler: entries that came from the remote list are downloaded
		/// into the current local folder.
		/// </summary>
		private void DragDropManagerLocal_ProcessDrop(object sender, ProcessDropEventArgs<FileSystemEntry> e)
		{
			if (e.OldIndex > -1)
			{
				e.ItemsSource.Move(e.OldIndex, e.NewIndex);
			}
			else
			{
				for (int i = 0; i < e.DataItems.Count; i++)
				{
					var fse = e.DataItems[i];
					if (fse != null)
					{
						if (!fse.IsLocal)
						{
							Copy2Client(fse);
						}
					}
				}
			}
			e.Effects = DragDropEffects.Move;
		}
		
		#endregion

		#region Helpers
		
		/// <summary>
		/// Returns the nearest visual parent of type T, or null at the top of the tree. The element
		/// itself is never returned, and the loop body returns on its first pass, so the search
		/// continues by recursion.
		/// </summary>
		public static T FindParent<T>(FrameworkElement element) where T : FrameworkElement
		{
			var parent = VisualTreeHelper.GetParent(element) as FrameworkElement;
			while (parent != null)
			{
				T correctlyTyped = parent as T;
				if (correctlyTyped != null)
					return correctlyTyped;
				return FindParent<T>(parent);
			}

			return null;
		}
		
		/// <summary>
		/// Unlike FindParent, this returns startObject itself when it already has the type. It
		/// returns null when no ancestor matches, which item_MouseDoubleClick checks after its
		/// cast.
		/// </summary>
		DependencyObject GetParentDependencyObjectFromVisualTree(DependencyObject startObject, Type type)
		{
			DependencyObject parent = startObject;

			while (parent != null)
			{
				if (type.IsInstanceOfType(parent))
					break;

				parent = VisualTreeHelper.GetParent(parent);
			}

			return parent;
		}
		
		#endregion

	}
}
