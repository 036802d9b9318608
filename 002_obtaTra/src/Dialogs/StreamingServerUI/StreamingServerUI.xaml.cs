/*
 * Lets the user control a streaming server by exchanging string command lists with a core. Button
 * clicks and the Bitrate, Port and ServerBuffer setters raise CoreEvent with a list of the form
 * [UnitName, command, args...]. Replies come back through Execute, which dispatches on element [1]
 * to update state, configuration or error text. The constructor requests the configuration before
 * filling the combo boxes. Properties raise PropertyChanged for WPF bindings, because the dialog
 * is its own DataContext.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Xml;
using GUILink.Events;

namespace obtaTra.Dialogs.StreamingServerUI
{
    public partial class StreamingServerUI : INotifyPropertyChanged
    {
        public enum PlayState { Stop, Pause, Play };

        /// <summary>
        /// Change this only through ServerState so the three transport buttons stay in step with
        /// it.
        /// </summary>
        private PlayState _serverState;
        private int _bitrate;
        private int _port;
        private string _serverIP;
        private bool _lameExist;
        private string _lamepath;
        private int _serverBuffer;
        public List<BitrateEntry> BitrateList;
        public List<BufferSizeEntry> BufferList;
        /// <summary>
        /// Set only while ConfigSettings applies values received from the server, so that those
        /// values are not sent back as Set commands.
        /// </summary>
        private bool _noUpdateNeed;

        public PlayState ServerState
        {
            get { return _serverState; }
            set
            {
                _serverState = value;
                // All buttons are cleared first, so after the switch exactly one button is active
                // for any defined PlayState.
                Btn_Play.Active = false;
                Btn__Stop.Active = false;
                Btn__Pause.Active = false;
                switch (_serverState)
                {
                    case PlayState.Play:
                        Btn_Play.Active = true;
                        break;
                    case PlayState.Stop:
                        Btn__Stop.Active = true;
                        break;
                    case PlayState.Pause:
                        Btn__Pause.Active = true;
                        break;

                }
            }
        }

        public int Bitrate
        {
            get { return _bitrate; }
            set
            {
                _bitrate = value;
                // Skipped during ConfigSettings so a value that came from the server is not echoed
                // back to it.
                if (!_noUpdateNeed)
                    OnCoreEvent(new List<string> { UnitName, "SetBitrate", XmlConvert.ToString(_bitrate), });
                NotifyPropertyChanged("Bitrate");
            }
        }

        public int Port
        {
            get { return _port; }
            set
            {
                _port = value;
                if (!_noUpdateNeed)
                    OnCoreEvent(new List<string> { UnitName, "SetPort", XmlConvert.ToString(_port), });
                NotifyPropertyChanged("Port");
            }
        }

        public string ServerIP
        {
            get { return _serverIP; }
            set
            {
                _serverIP = value;
                NotifyPropertyChanged("ServerIP");
            }
        }

        public bool LameExist
        {
            get { return _lameExist; }
            set
            {
                _lameExist = value;
                NotifyPropertyChanged("LameExist");
            }
        }

        public string Lamepath
        {
            get { return _lamepath; }
            set
            {
                // The property notifies only on a real change; assigning the same path raises no
                // PropertyChanged.
                if (value != _lamepath)
                {
                    _lamepath = value;
                    NotifyPropertyChanged("Lamepath");
                }
            }
        }

        public int ServerBuffer
        {
            get { return _serverBuffer; }
            set
            {
                _serverBuffer = value;
                // Unlike Bitrate and Port, this setter does not check _noUpdateNeed, so applying a
                // config reply also sends SetBuffer with the received value.
                OnCoreEvent(new List<string> { UnitName, "SetBuffer", XmlConvert.ToString(_serverBuffer), });
                NotifyPropertyChanged("ServerBuffer");
            }
        }


        public override event EventHandler<GUIEventArgs> CoreEvent;

        public StreamingServerUI(string Name, int ins, int outs)
            : base(Name)
        {

            InitializeComponent();
            DataContext = this;
            // The answer arrives later through Execute as "ResStreamConfig" and is applied by
            // ConfigSettings.
            OnCoreEvent(new List<string> { UnitName, "GetConfig" });
            SetupGUI();
        }

        private void SetupGUI()
        {
            // Each entry shows a label such as "128 kbps" and carries 128 as its value.
            BitrateList = new List<BitrateEntry> { new BitrateEntry(32), new BitrateEntry(64), new BitrateEntry(96), new BitrateEntry(128), new BitrateEntry(160), new BitrateEntry(192), new BitrateEntry(256), new BitrateEntry(320) };
            CB_Bitrate.ItemsSource = BitrateList;
            BufferList = new List<BufferSizeEntry>();
            // Buffer choices run from 1 to 20 seconds inclusive, giving 20 entries labelled "1
            // sec" to "20 sec".
            for (int i = 1; i <= 20; i++)
            {
                BufferList.Add(new BufferSizeEntry(i));
            }
            CB_Buffersize.ItemsSource = BufferList;
        }

        private void ConfigSettings(List<string> Commands)
        {
            var ParamCount = Commands.Count;
            // Expects exactly 8 elements: [2] port, [3] bitrate, [5] LAME flag, [6] buffer and [7]
            // LAME path. [4] is not read. A reply with any other count is ignored.
            if (ParamCount == 8)
            {
                _noUpdateNeed = true;
                Port = XmlConvert.ToInt32(Commands[2]);
                Bitrate = XmlConvert.ToInt32(Commands[3]);
                LameExist = XmlConvert.ToBoolean(Commands[5]);
                ServerBuffer = XmlConvert.ToInt32(Commands[6]);
                Lamepath = Commands[7];
                _noUpdateNeed = false;
            }
        }

        /// <summary>
        /// The error code is in [2]. Its message is shown through the ServerIP text, replacing the
        /// address line. An unrecognised code, or a count other than 3, leaves the text unchanged.
        /// </summary>
        private void ResSetError(List<string> Commands)
        {
            var ParamCount = Commands.Count;
            if (ParamCount == 3)
            {
                var err = Commands[2];
                switch (err)
                {
                    case "BASS_ERROR_BUSY":
                        ServerIP = "Port or Address in use";
                        break;
                    case "BASS_ERROR_HANDLE":
                        ServerIP = "Handle is not valid";
                        break;
                    case "BASS_ERROR_ALREADY":
                        ServerIP = "a server is already set on the encoder";
                        break;
                    case "BASS_ERROR_MEM":
                        ServerIP = "insufficient memory";
                        break;
                    case "BASS_ERROR_UNKNOWN":
                        ServerIP = "mystery problem";
                        break;

                }
            }

        }

        private void dialogWindow_Closed(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// From Stop this starts streaming with the current Port and Bitrate. From Pause it
        /// resumes. In Play it does nothing. The buttons change only when the server answers with
        /// ResStreamState.
        /// </summary>
        private void Btn_Play_Click(object sender, RoutedEventArgs e)
        {
            if (ServerState == PlayState.Stop)
            {
                OnCoreEvent(new List<string> { UnitName, "StartStreaming", XmlConvert.ToString(Port), XmlConvert.ToString(Bitrate) });
            }
            else if (ServerState == PlayState.Pause)
            {
                OnCoreEvent(new List<string> { UnitName, "ResumeStreaming" });
            }
        }

        private void Btn_Stop_Click(object sender, RoutedEventArgs e)
        {
            // Sent whatever the current state is. The dialog waits for the server's ResStreamState
            // reply before showing Stop.
            OnCoreEvent(new List<string> { UnitName, "StopStreaming" });
        }

        private void Btn_Pause_Click(object sender, RoutedEventArgs e)
        {
            // Pause works as a toggle: in Play it pauses, in Pause it resumes, and in Stop it
            // sends nothing.
            if (ServerState == PlayState.Play)
                OnCoreEvent(new List<string> { UnitName, "PauseStreaming" });
            else if (ServerState == PlayState.Pause)
                OnCoreEvent(new List<string> { UnitName, "ResumeStreaming" });
        }

        private void TB_Port_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            char c = e.Text.ToCharArray().First();
            // Marking the event handled rejects the keystroke, so only numeric and control
            // characters reach the port box.
            e.Handled = (!Char.IsNumber(c) && !Char.IsControl(c));
        }


        /// <summary>
        /// Commands[1] selects the reply kind. Unrecognised kinds are ignored, and the method
        /// returns true in every case.
        /// </summary>
        public override bool Execute(List<string> Commands)
        {
            var remoteCommand = Commands[1];
            switch (remoteCommand)
            {
                case "ResStreamError":
                    ResSetError(Commands);
                    break;
                case "ResStreamConfig":
                    ConfigSettings(Commands);
                    break;
                case "ResStreamState":
                    {
                        var state = Commands[2];
                        switch (state)
                        {
                            case "Play":
                                ServerState = PlayState.Play;
                                // For example, a host named "studio" with Port 8000 shows
                                // "ServerIP: studio:8000".
                                ServerIP = "ServerIP: " + HostInfo.Instance.Name + ":" + Port;
                                break;
                            case "Stop":
                                ServerState = PlayState.Stop;
                                // Clearing the text here also removes any error message left by
                                // ResSetError.
                                ServerIP = "";
                                break;
                            case "Pause":
                                // The text is not touched here, so the address shown during Play
                                // remains while paused.
                                ServerState = PlayState.Pause;
                                break;
                        }
                        break;
                    }
                case "ResStreamLameState":
                    {
                        // [2] is the server's bool.ToString() ("True"/"False"), [3] the message when LAME is missing.
                        if (Commands.Count > 3) Lamepath = Commands[3];
                        // bool.Parse matches "True"/"False" without regard to case and throws on
                        // any other text.
                        LameExist = bool.Parse(Commands[2]);
                        break;
                    }

            }
            return true;
        }

        protected override void OnCoreEvent(List<String> param)
        {
            // Raised only when something has subscribed. With no subscriber the command is dropped
            // silently.
            if (CoreEvent != null)
                CoreEvent(this, new GUIEventArgs(param));
        }


        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            // Nothing is raised for a null name or when no binding has subscribed.
            if (null != propertyName && PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


    }

    /// <summary>
    /// A combo-box item: Name is the label shown, such as "192 kbps", and Val is the number behind
    /// it (192).
    /// </summary>
    public class BitrateEntry
    {
        public string Name { get; set; }
        public int Val { get; set; }

        public BitrateEntry(int val)
        {
            Name = val.ToString() + " kbps";
            Val = val;
        }
    }

    /// <summary>
    /// Like BitrateEntry but counted in seconds; for example, 5 gives the label "5 sec" with Val 5.
    /// </summary>
    public class BufferSizeEntry
    {
        public string Name { get; set; }
        public int Val { get; set; }

        public BufferSizeEntry(int val)
        {
            Name = val.ToString() + " sec";
            Val = val;
        }
    }

}
