/*
 * Runs a settings dialog that trades string-list messages with a controller. Each message's first
 * element names the target and the second the command. When the window loads, it raises CoreEvent
 * requests, and the replies come back through Execute, which dispatches on the command name to
 * fill radio buttons, Buffersize, MIDI assignments, path boxes and an info panel. MidiInDevices
 * holds one MidiInDevice per reported unit and is shown in LB_MidiIn. The OK button turns the
 * current choices into a SetAudioProperty message plus one SetMidiDevtoUnit message per assigned
 * device name, then closes. BSConverter formats values for bindings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using obtaTra.GUIClasses;
using obtaTra.GUIClasses.MetroLib;
using System.Windows.Data;
using System.Windows.Media;
using GUILink.Events;
using System.Xml;
using obtaTra.Dialogs;

namespace obtaTra.Dialogs.Settings
{
    /// <summary>
    /// Interaktionslogik für Settings.xaml
    /// </summary>
    public partial class Settings : DialogWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// One entry per unit from the GetUnitsWithMTCSupport reply; it is the ItemsSource of
        /// LB_MidiIn, so adding entries updates the list box.
        /// </summary>
        MidiInDevices MidiInDeviceList;

        #region buffersize Property

        private int buffersize;

        /// <summary>
        /// Raises PropertyChanged so bindings against this dialog refresh; SetAudioProperties
        /// writes it from the reply and Btn_OK_Click sends it back.
        /// </summary>
        public int Buffersize
        {
            get { return buffersize; }
            set 
            { 
                buffersize = value;
                NotifyPropertyChanged("Buffersize");
            }
        }

        #endregion buffersize Property

        List<string> AllMidiDeviceList;
        
        
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when a handler is attached, so setting the property with no
        /// bindings does nothing extra.
        /// </summary>
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public Settings() 
        {
            this.InitializeComponent();

            this.Loaded += new RoutedEventHandler(Settings_Loaded);

            MidiInDeviceList = new MidiInDevices();

            LB_MidiIn.ItemsSource = MidiInDeviceList;

            // Bindings in the XAML resolve against this dialog itself, which is how Buffersize
            // reaches the view.
            this.DataContext = this;

        }

        /// <summary>
        /// Unknown command names fall through and are ignored, and the result is true in every
        /// case; a list with fewer than two elements makes Commands[1] throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public override bool Execute(List<string> Commands)
        {

            switch (Commands[1])
            {
                case "GetAudioPropertyResp":

                    SetAudioProperties(Commands);

                    break;
                case "GetAllMidiDevicesResp":

                    SetAllMidiDevices(Commands);

                    break;
                case "GetUnitsWithMTCSupportResp":

                    SetAllUnitsWithMTCSupport(Commands);

                    break;
                case "GetAllMidiConnectionsResp":

                    SetMidiConnection(Commands);

                    break;

                case "GetPathPropertyResp":

                    SetPathProperties(Commands);

                    break;
                case "GetAudioDeviceInfos":

                    SetInfos(Commands);

                    break;
            }

            return true;
        }

        /// <summary>
        /// Reads name/detail pairs from index 2 on, e.g.
        /// ["Controller","GetAudioDeviceInfos","A","B"] adds a white 12pt "A" above a silver 9pt
        /// "B"; rows are appended to StP_Info without clearing it, so a repeated reply adds them
        /// again.
        /// </summary>
        private void SetInfos(List<string> Commands)
        {
            if (Commands.Count < 2)
                return;

            for (int i = 2; i < Commands.Count; i += 2)
            {
                TextBlock Item = new TextBlock();
                Item.Margin = new Thickness(0, 4, 0, 0);
                Item.Foreground = Brushes.White;
                Item.FontSize = 12;
                Item.Text = Commands[i];

                TextBlock Item2 = new TextBlock();
                Item2.Foreground = Brushes.Silver;
                Item2.FontSize = 9;
                Item2.Text = Commands[i + 1];

                StP_Info.Children.Add(Item);
                StP_Info.Children.Add(Item2);
            }
        }

                // registrated delegates from parent window instance.
        public override event EventHandler<GUIEventArgs> CoreEvent;
        
                // queues data to parent instance.
        protected override void OnCoreEvent(List<string> param)
        {
            // Wraps the list in GUIEventArgs for the parent window; with no subscriber the request
            // is dropped silently.
            if (CoreEvent != null)
            { CoreEvent(this, new GUIEventArgs(param)); }
        }

        /// <summary>
        /// The unit list is requested first because SetAllMidiDevices and SetMidiConnection only
        /// update entries already in MidiInDeviceList, which exist only after the
        /// GetUnitsWithMTCSupport reply has been handled.
        /// </summary>
        void Settings_Loaded(object sender, RoutedEventArgs e)
        {
            OnCoreEvent(new List<string>() { "Controller", "GetUnitsWithMTCSupport" });

            OnCoreEvent(new List<string>() { "Controller", "GetAudioProperty" });
            OnCoreEvent(new List<string>() { "Controller", "GetAllMidiDevices" });
            OnCoreEvent(new List<string>() { "Controller", "GetAllMidiConnections" });
        }

        private void Btn_AsioCtrl_Click(object sender, RoutedEventArgs e)
        {
            OnCoreEvent(new List<string>() { "Controller", "OpenASIOControl" });
        }

        private void Btn_OK_Click(object sender, RoutedEventArgs e)
        {
            // Field order has to match what SetAudioProperties reads and the server takes: sample
            // rate, bitrate, fps, connection design, buffer size.
            List<string> Core = new List<string>() { "Controller", "SetAudioProperty" };

            // Each child of the panel is cast to RadioButton; the value is the checked button's
            // name minus its prefix, e.g. RBtn_Sampler_48000 gives "48000". If no button is
            // checked, no field is added and the later fields shift one place.
            foreach (RadioButton item in StP_Samplerate.Children)
                if(item.IsChecked==true)
                {
                    string Text = item.Name.ToString();
                    Text = Text.Replace("RBtn_Sampler_","");
                    Core.Add(Text);
                    break;
                }

            foreach (RadioButton item in StP_Bitrate.Children)
                if (item.IsChecked == true)
                {
                    string Text = item.Name.ToString();
                    Text = Text.Replace("RBtn_Bitr_", "");
                    Core.Add(Text);
                    break;
                }

            // PAL maps to 25 and anything else to 30, matching the fps == 25 test in
            // SetAudioProperties.
            if (RBtn_fps_pal.IsChecked == true)
                Core.Add("25");
            else
                Core.Add("30");

            // The server keeps this field as ConnectionDesignRect: Polyline sends "true" and
            // Bezier sends "false", which is the mapping SetAudioProperties reads back.
            if (RBtn_connDes_PL.IsChecked == true)
            {
                // The static flag changes connection drawing in this client at once, besides being
                // sent to the server.
                GUIClasses.Connection.ConnectorDesignRect = true;
                Core.Add("true");
            }
            else
            {
                GUIClasses.Connection.ConnectorDesignRect = false;
                Core.Add("false");
            }

            Core.Add(Buffersize.ToString());
            OnCoreEvent(Core);

            // Every entry receives the same names from SetAllMidiDevices, so the first entry's
            // list stands for all; with no units no SetMidiDevtoUnit message is sent.
            List<string> MidiConnect = new List<string>();

            if (MidiInDeviceList.Count > 0)
                MidiConnect.AddRange(MidiInDeviceList[0].MidiDevList);

            foreach (string item in MidiConnect)
            {
                Core = new List<string>() { "Controller", "SetMidiDevtoUnit" };
                // Collects every unit assigned to this device name. For example, units A and B on
                // "In1" at index 0 give ["Controller","SetMidiDevtoUnit","0","In1","A","B"]; names
                // no unit uses send nothing.
                var result = from mid in MidiInDeviceList
                             where item
                             == mid.MidiDev
                             select mid;

                if (result.Count() > 0)
                {
                    Core.Add(XmlConvert.ToString(result.First().MidiIndex));
                    Core.Add(result.First().MidiDev);
                    Core.AddRange((result.Select(x => x.UnitName)));

                    OnCoreEvent(Core);
                }
            }
            this.Close();
        }

        private void Btn_Abort_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Field 3 is the device name and fields from 4 on are unit names, each of which gets that
        /// device. Setting MidiDev also recomputes MidiIndex.
        /// </summary>
        void SetMidiConnection(List<string> commands)
        {
            for (int i = 4; i < commands.Count; i++)
            {
                foreach (MidiInDevice item in MidiInDeviceList)
                {
                    if(commands[i] == item.UnitName)
                    {
                        item.MidiDev = commands[3];
                    }
                }
            }
        }

        /// <summary>
        /// Skips the target and command fields and adds one entry per unit name with an empty
        /// device; a repeated reply appends duplicates.
        /// </summary>
        void SetAllUnitsWithMTCSupport(List<string> commands)
        {
            List<string> Commands = new List<string>();
            Commands.AddRange(commands);

            Commands.RemoveRange(0, 2);

            foreach (string item in Commands)
            {
                MidiInDeviceList.AddPresetDevice(item,"");
            }
        }

        /// <summary>
        /// The copy keeps the incoming message unchanged. Because the MidiDevList setter appends, a
        /// second reply adds the names again instead of replacing them.
        /// </summary>
        void SetAllMidiDevices(List<string> commands)
        {
            List<string> Commands = new List<string>();
            Commands.AddRange(commands);

            Commands.RemoveRange(0, 2);

            foreach (MidiInDevice item in MidiInDeviceList)
            {
                item.MidiDevList = Commands;
            }
        }

        /// <summary>
        /// Needs at least four fields; a shorter reply throws ArgumentOutOfRangeException.
        /// </summary>
        void SetPathProperties(List<string> commands)
        {
            // Field 2 is the VST plug-in folder and field 3 the audio recording folder.
            TB_VSTPath.Text = commands[2];
            TB_Recordings.Text = commands[3];
        }

        /// <summary>
        /// XmlConvert parses culture-invariantly and throws FormatException on malformed text. A
        /// sample rate or bitrate not listed leaves its radio buttons as they were, while any fps
        /// other than 25 selects NTSC.
        /// </summary>
        void SetAudioProperties(List<string> commands)
        {
            int samplerate = XmlConvert.ToInt32(commands[2]);
            int bitrate = XmlConvert.ToInt32(commands[3]);
            int fps = XmlConvert.ToInt32(commands[4]);
            bool connectionDesign = XmlConvert.ToBoolean(commands[5]);
            Buffersize = XmlConvert.ToInt32(commands[6]);

            switch (samplerate)
            {
                case 44100:
                    RBtn_Sampler_44100.IsChecked = true;
                    break;
                case 48000:
                    RBtn_Sampler_48000.IsChecked = true;
                    break;
                case 88200:
                    RBtn_Sampler_88200.IsChecked = true;
                    break;
                case 96000:
                    RBtn_Sampler_96000.IsChecked = true;
                    break;
                default:
                    break;
            }

            switch (bitrate)
            {
                case 64:
                    RBtn_Bitr_64.IsChecked = true;
                    break;
                case 128:
                    RBtn_Bitr_128.IsChecked = true;
                    break;
                case 256:
                    RBtn_Bitr_256.IsChecked = true;
                    break;
                case 512:
                    RBtn_Bitr_512.IsChecked = true;
                    break;
                case 1024:
                    RBtn_Bitr_1024.IsChecked = true;
                    break;
                case 2048:
                    RBtn_Bitr_2048.IsChecked = true;
                    break;
                default:
                    break;
            }

            if (fps == 25)
                RBtn_fps_pal.IsChecked = true;
            else
                RBtn_fps_ntsc.IsChecked = true;

            if (connectionDesign)            
                RBtn_connDes_PL.IsChecked = true;
            else
                RBtn_connDes_BZ.IsChecked = true;
        }

    }


    /// <summary>
    /// The AMidiDevList field initializer runs before the constructor body, so assigning MidiDev in
    /// the constructor searches an empty list and sets MidiIndex to -1.
    /// </summary>
    public class MidiInDevice : DependencyObject
    {
        public MidiInDevice(string Name,string IP)
        {
            UnitName = Name;
            MidiDev = IP;
        }

        public string UnitName
        {
            get;
            set;
        }

        private string _MidiDev;

        public string MidiDev
        {
            get { return _MidiDev; }
            set 
            {
                _MidiDev = value;

                // Finds the position of the new name in the known device list, or -1 if it is
                // absent.
                MidiIndex = AMidiDevList.FindIndex(FindMidi);
            }
        }

        public int MidiIndex
        {
            get;
            set;
        }
        public bool MidiExist
        {
            get;
            set;
        }

        private List<string> AMidiDevList = new List<string>();

        public List<string> MidiDevList
        {
            get { return AMidiDevList; }
            set 
            {
                // Appends to the existing list rather than replacing it, and the getter hands out
                // that same live list.
                AMidiDevList.AddRange(value);

                MidiIndex = AMidiDevList.FindIndex(FindMidi);    
            }
        }

        /// <summary>
        /// Ordinal string equality against the current MidiDev, used as the FindIndex predicate.
        /// </summary>
        private bool FindMidi(string s)
        {
            if (s == this.MidiDev)
                return true;
            else
                return false;
        }
    }

    /// <summary>
    /// Being an ObservableCollection, each Add raises CollectionChanged so bound controls show new
    /// entries.
    /// </summary>
    public class MidiInDevices : ObservableCollection<MidiInDevice> 
    {
        public void AddPresetDevice(string sDevName,string sMidi)
        {
            MidiInDevice Item = new MidiInDevice(sDevName,sMidi);
            this.Add(Item);
        }
    }

    /// <summary>
    /// Convert and ConvertBack handle different units: Convert turns an int into millisecond text,
    /// and ConvertBack turns a float decibel value into a linear factor.
    /// </summary>
    public class BSConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // For example, 256 becomes "256 ms"; any non-int value yields the float 0.
            if (value is int)
                return value.ToString() + " ms";
            else
                return 0F;
        }

        // This is a convert back method
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Computes 10^(value/20), so 20 gives 10 and 0 gives 1; any value that is not a float
            // yields 0.
            if (value is float)
                return (float)Math.Pow(10, (((float)value) / 20));
            else
                return 0F;
        }
    }
}
