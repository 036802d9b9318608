using GUILink.Client;
using GUILink.Events;
using obtaTra.Dialogs;
using obtaTra.Dialogs.LoadSave;
using obtaTra.GUIClasses;
using obtaTra.UserControls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;

namespace obtaTra
{
    /// <summary>
    /// Main window: toolbar, toolbox of unit templates and the project designer, joined to the
    /// audio server through the GUILink client at HostInfo.Name. Requests of the designer and of
    /// every dialog go to the server; its replies go to the dialog of the unit named in [0], or for
    /// "GUI" to the open settings, presets or load/save dialog, all on the UI thread.
    /// </summary>
    public partial class Window1 : Window
    {
        public static readonly RoutedCommand Server = new RoutedCommand();
        public static readonly RoutedCommand FileManager = new RoutedCommand();
        public static readonly RoutedCommand ShowConnections = new RoutedCommand();
        public static readonly RoutedCommand HideConnections = new RoutedCommand();

        /// <summary>
        /// Unit templates of the toolbox. Ins/Outs: most channels (0 = fixed), STIn/STOut: channels
        /// to start with, -2: outputs follow the inputs.
        /// </summary>
        const string UnitTemplates = @"<Units>
  <Unit name='Input' Ins='0' Outs='64' STIn='0' STOut='2' displayName='Input' hasGUI='true'/>
  <Unit name='Output' Ins='64' Outs='0' STIn='2' STOut='0' displayName='Output' hasGUI='false'/>
  <Unit name='Player' Ins='0' Outs='2' STIn='0' STOut='2' displayName='Player' hasGUI='true'/>
  <Unit name='MultiChPlayer' Ins='0' Outs='32' STIn='0' STOut='8' displayName='Multichannel Player' hasGUI='true'/>
  <Unit name='MultiChRecorder' Ins='32' Outs='0' STIn='8' STOut='0' displayName='Multichannel Recorder' hasGUI='true'/>
  <Unit name='StreamingClient' Ins='0' Outs='2' STIn='0' STOut='2' displayName='Web Radio' hasGUI='true'/>
  <Unit name='StreamingServer' Ins='2' Outs='0' STIn='2' STOut='0' displayName='Stream Server' hasGUI='true'/>
  <Unit name='Splitter' Ins='0' Outs='32' STIn='1' STOut='2' displayName='Splitter' hasGUI='false'/>
  <Unit name='Mixer' Ins='32' Outs='0' STIn='2' STOut='1' displayName='Mixer' hasGUI='false'/>
  <Unit name='MatrixMixer' Ins='32' Outs='32' STIn='4' STOut='4' displayName='Matrix Mixer' hasGUI='true'/>
  <Unit name='MatrixSwitcher' Ins='32' Outs='32' STIn='4' STOut='4' displayName='Matrix Switcher' hasGUI='true'/>
  <Unit name='MasterVolume' Ins='32' Outs='-2' STIn='2' STOut='-2' displayName='Master Volume' hasGUI='true'/>
  <Unit name='LevelMeter' Ins='32' Outs='-2' STIn='2' STOut='-2' displayName='Level Meter' hasGUI='true'/>
  <Unit name='OctaveEQ' Ins='0' Outs='-2' STIn='1' STOut='-2' displayName='Equalizer' hasGUI='true'/>
  <Unit name='ParameticEQ' Ins='32' Outs='-2' STIn='2' STOut='-2' displayName='Parametric EQ' hasGUI='false'/>
  <Unit name='LowPassFilter' Ins='32' Outs='-2' STIn='2' STOut='-2' displayName='Low Pass' hasGUI='false'/>
  <Unit name='HighPassFilter' Ins='32' Outs='-2' STIn='2' STOut='-2' displayName='High Pass' hasGUI='false'/>
  <Unit name='BandPassFilter' Ins='32' Outs='-2' STIn='2' STOut='-2' displayName='Band Pass' hasGUI='false'/>
  <Unit name='AllPassFilter' Ins='32' Outs='-2' STIn='2' STOut='-2' displayName='All Pass' hasGUI='false'/>
  <Unit name='NotchFilter' Ins='32' Outs='-2' STIn='2' STOut='-2' displayName='Notch' hasGUI='false'/>
  <Unit name='LowShelfFilter' Ins='32' Outs='-2' STIn='2' STOut='-2' displayName='Low Shelf' hasGUI='false'/>
  <Unit name='HighShelfFilter' Ins='32' Outs='-2' STIn='2' STOut='-2' displayName='High Shelf' hasGUI='false'/>
  <Unit name='Compressor' Ins='0' Outs='0' STIn='2' STOut='2' displayName='Compressor' hasGUI='true'/>
  <Unit name='TimeDelay' Ins='0' Outs='0' STIn='2' STOut='2' displayName='Delay' hasGUI='true'/>
  <Unit name='Pitch' Ins='0' Outs='-2' STIn='1' STOut='-2' displayName='Pitch' hasGUI='false'/>
  <Unit name='Scope' Ins='0' Outs='0' STIn='2' STOut='2' displayName='Scope' hasGUI='false'/>
  <Unit name='DynPanning' Ins='32' Outs='32' STIn='2' STOut='4' displayName='Dynamic Panning' hasGUI='true'/>
  <Unit name='DynPanning2' Ins='32' Outs='32' STIn='2' STOut='4' displayName='Dynamic Panning 2' hasGUI='false'/>
  <Unit name='VSTPlugIn' Ins='32' Outs='32' STIn='2' STOut='2' displayName='VST Plug-in' hasGUI='true'/>
  <Unit name='IpodUnit' Ins='0' Outs='0' STIn='0' STOut='2' displayName='iPod' hasGUI='false'/>
</Units>";

        GUILinkClient Link;
        readonly Dictionary<string, DialogWindow> UnitDialogs = new Dictionary<string, DialogWindow>();
        DialogWindow GuiDialog;
        CreateItem ActiveCreateItem;
        XmlElement Clipboard;
        iSContentControl.FileManagerWindow FileManagerWin;
        Dialogs.Presets.Presets PresetsWin;

        public Window1()
        {
            InitializeComponent();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(UnitTemplates);
            Designer.Templates = doc.DocumentElement;
            LB_Toolbox.ItemsSource = doc.DocumentElement.ChildNodes;
            Designer.CoreEvent += Send;
            Designer.OpenDialogRequest += Designer_OpenDialogRequest;
            Designer.CreateItemActive += (s, e) => ActiveCreateItem = e.Item;
            TB_Host.Text = Properties.Settings.Default.Host;
        }

        #region link to the server
        void Server_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CloseLink();
            HostInfo.Instance.Name = TB_Host.Text.Trim();
            try
            {
                Link = new GUILinkClient(HostInfo.Instance.Name);
                Link.CoreEvent += (s, a) => Dispatcher.BeginInvoke(new Action(() => Route(a.RecommitEventParams)));
                Link.CoreDataEvent += (s, a) => Dispatcher.BeginInvoke(new Action(() => Route(a.RecommitEventParams)));
                Link.CoreConfigChanged += (s, a) => Dispatcher.BeginInvoke(new Action(() => ConfigChanged(a.GUIConfig)));
                Link.Connect();
            }
            catch (Exception ex)
            {
                CloseLink();
                MessageBox.Show(ex.Message, "Connect to " + HostInfo.Instance.Name, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            Properties.Settings.Default.Host = HostInfo.Instance.Name;
            Properties.Settings.Default.Save();
            TB_Status.Text = HostInfo.Instance.Name;
            Send(this, new List<string> { "Controller", "QuerySystemInformation" });
            Send(this, new List<string> { "Controller", "ProjectGetView" });
            CommandManager.InvalidateRequerySuggested();
        }

        void CloseLink()
        {
            foreach (DialogWindow dw in UnitDialogs.Values.ToList()) dw.Close();
            if (Link != null) Link.Dispose();
            Link = null;
            Designer.BuildView(null);
        }

        void Connected_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = Link != null;
        }

        /// <summary>
        /// Sends a request of the designer or of a dialog to the server. Dialogs not bound to a
        /// unit send GetConfig/StartUpdate/StopUpdate with no target; those are not sent.
        /// </summary>
        void Send(object sender, GUIEventArgs e)
        {
            Send(sender, e.RecommitEventParams);
        }

        void Send(object sender, List<string> msg)
        {
            if (Link == null || msg.Count < 2 || msg[0] == null) return;
            try
            {
                Link.Execute(msg);
            }
            catch (Exception ex)
            {
                Protocol("Error: " + ex.Message);
            }
        }

        void Route(List<string> c)
        {
            if (c.Count < 2) return;
            if (c[0] == "GUI")
            {
                RouteGui(c);
                return;
            }
            UserItem item = Designer.FindItem(c[0]);
            switch (c[1])
            {
                case "RespNewUnitName":
                    DialogWindow dlg;
                    if (UnitDialogs.TryGetValue(c[0], out dlg))
                    {
                        UnitDialogs.Remove(c[0]);
                        dlg.Close();
                    }
                    item?.Rename(c[2]);
                    return;
                case "RespMLConnectState":
                    if (item != null) item.MLConnected = XmlConvert.ToBoolean(c[2]);
                    return;
                case "RespGUISetPos":
                    if (item != null)
                    {
                        Canvas.SetLeft(item, double.Parse(c[3], CultureInfo.InvariantCulture));
                        Canvas.SetTop(item, double.Parse(c[4], CultureInfo.InvariantCulture));
                    }
                    return;
            }
            DialogWindow dw;
            if (UnitDialogs.TryGetValue(c[0], out dw))
                dw.Execute(c);
        }

        void RouteGui(List<string> c)
        {
            switch (c[1])
            {
                case "SysInfo":
                    CPUMeter.Percent = (int)double.Parse(c[2], CultureInfo.InvariantCulture);
                    return;
                case "Error":
                    Protocol("Error: " + c[2]);
                    MessageBox.Show(this, c[2], "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case "ShowErrorMessage":
                case "ShowInfoMessage":
                    // [2] caption and [3] message; some units send only the message.
                    string text = c.Count > 3 ? c[3] : c[2];
                    Protocol(c[2] + ": " + text);
                    MessageBox.Show(this, text, c.Count > 3 ? c[2] : Title, MessageBoxButton.OK,
                        c[1] == "ShowErrorMessage" ? MessageBoxImage.Error : MessageBoxImage.Information);
                    return;
                case "ProjectSaved":
                    Title = "dorvoVel Remote - " + c[2];
                    Protocol("Project saved: " + c[2]);
                    return;
                case "ProjectIsModified":
                    Title = Title.TrimEnd('*', ' ') + (c[2] == "True" ? " *" : "");
                    return;
                case "RespSystemInformation":
                    TB_Status.Text = HostInfo.Instance.Name + " - " + c[2];
                    return;
            }
            ActiveCreateItem?.Execute(c);
            GuiDialog?.Execute(c);
        }

        void ConfigChanged(XmlElement gui)
        {
            Designer.BuildView(gui);
            if (gui == null) return;
            Title = "dorvoVel Remote - " + gui.GetAttribute("ProjectName");
            Send(this, new List<string> { "Controller", "ProjectIsModified" });
            foreach (XmlElement line in gui.SelectNodes("Protocol/ProtLine"))
                Protocol(line.GetAttribute("Data"));
            // Dialogs of units that are gone are closed.
            foreach (string name in UnitDialogs.Keys.Where(n => Designer.FindItem(n) == null).ToList())
                UnitDialogs[name].Close();
        }

        void Protocol(string line)
        {
            LB_Protocol.Items.Add(line);
            LB_Protocol.ScrollIntoView(line);
        }
        #endregion

        #region dialogs
        void Designer_OpenDialogRequest(object sender, UserItemEventArgs e)
        {
            DialogWindow dw;
            if (UnitDialogs.TryGetValue(e.Item.Name, out dw))
            {
                dw.Activate();
                return;
            }
            try
            {
                dw = DialogWindow.CreateUnitConfigWindow(e.Item.Typ, e.Item.Name, e.Item.Ins, e.Item.Outs);
            }
            catch (ArgumentException ex)
            {
                MessageBox.Show(this, ex.Message, Title);
                return;
            }
            string name = e.Item.Name;
            dw.Owner = this;
            dw.CoreEvent += Send;
            dw.Closed += (s, a) => { if (UnitDialogs.ContainsKey(name) && UnitDialogs[name] == s) UnitDialogs.Remove(name); };
            UnitDialogs[name] = dw;
            dw.Show();
        }

        /// <summary>Shows a dialog of the controller modally; "GUI" replies go to it meanwhile.</summary>
        bool? ShowGuiDialog(DialogWindow dw)
        {
            dw.Owner = this;
            dw.CoreEvent += Send;
            GuiDialog = dw;
            try
            {
                return dw.ShowDialog();
            }
            finally
            {
                GuiDialog = null;
                dw.CoreEvent -= Send;
            }
        }

        void Open_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ShowGuiDialog(new ProjectLoadSave(ProjectLoadSave.DialogType.ProjectOpen));
        }

        void Save_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ShowGuiDialog(new ProjectLoadSave(ProjectLoadSave.DialogType.ProjectSave));
        }

        void New_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (MessageBox.Show(this, "Start a new project?", Title, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                Send(this, new List<string> { "Controller", "ProjectNew", "New" });
        }

        void Btn_Settings_Click(object sender, RoutedEventArgs e)
        {
            if (Link != null)
                ShowGuiDialog(new Dialogs.Settings.Settings());
        }

        void Btn_Presets_Click(object sender, RoutedEventArgs e)
        {
            if (Link == null) return;
            PresetsWin = new Dialogs.Presets.Presets();
            PresetsWin.CurrentSelection = Designer.SelectedItems;
            PresetsWin.SelectEvent += Presets_SelectEvent;
            ShowGuiDialog(PresetsWin);
            PresetsWin = null;
        }

        /// <summary>
        /// A preset was picked: its units ([1..] after the reply name) become the selection shown
        /// in the dialog.
        /// </summary>
        void Presets_SelectEvent(object sender, GUIEventArgs e)
        {
            List<string> units = e.RecommitEventParams.Skip(1).ToList();
            foreach (UserItem item in Designer.Items)
                item.IsSelected = units.Contains(item.Name);
            PresetsWin.CurrentSelection = Designer.SelectedItems;
            PresetsWin.SelectionChanged();
        }

        void FileManager_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (FileManagerWin == null)
                FileManagerWin = new iSContentControl.FileManagerWindow(HostInfo.Instance.Name);
            FileManagerWin.Show();
            FileManagerWin.Activate();
        }
        #endregion

        #region units
        void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (UserItem item in Designer.Items.Where(x => x.IsSelected).ToList())
            {
                Send(this, new List<string> { "Controller", "DeleteUnit", item.Name });
                DialogWindow dw;
                if (UnitDialogs.TryGetValue(item.Name, out dw)) dw.Close();
                Designer.RemoveItem(item);
            }
        }

        void Copy_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            UserItem item = Designer.Items.FirstOrDefault(x => x.IsSelected);
            if (item != null)
                Clipboard = Designer.CopyItem(item);
        }

        void Cut_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Copy_Executed(sender, e);
            Delete_Executed(sender, e);
        }

        void Paste_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (Clipboard != null)
                Designer.PasteItem(Clipboard);
        }

        void ShowConnections_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (Connection c in Designer.Children.OfType<Connection>()) c.Visibility = Visibility.Visible;
        }

        void HideConnections_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (Connection c in Designer.Children.OfType<Connection>()) c.Visibility = Visibility.Hidden;
        }

        void LB_Toolbox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // A template dragged onto the designer creates a unit there (ProjectDesigner.OnDrop).
            XmlElement template = LB_Toolbox.SelectedItem as XmlElement;
            if (e.LeftButton == MouseButtonState.Pressed && template != null && Link != null)
                DragDrop.DoDragDrop(LB_Toolbox, new DataObject(typeof(XmlElement), template), DragDropEffects.Copy);
        }
        #endregion

        void Window_Closed(object sender, EventArgs e)
        {
            if (FileManagerWin != null) FileManagerWin.Close();
            CloseLink();
            Application.Current.Shutdown();
        }
    }
}
