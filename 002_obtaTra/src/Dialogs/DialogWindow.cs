/*
 * Base window for per-unit configuration dialogs that talk to the audio core only through lists of
 * strings. Outgoing requests are raised on CoreEvent with the unit name first and a verb second.
 * Replies come back through Execute, which subclasses override to update their controls. Loading
 * the window asks for the configuration and then starts updates, and closing it stops them. A
 * static factory maps a unit type string to the matching dialog subclass.
 */
using GUILink.Events;
using GUILink.Interfaces;
using obtaTra.Dialogs.CompressorUI;
using obtaTra.Dialogs.DelayUI;
using obtaTra.Dialogs.DynamicPanningUI;
using obtaTra.Dialogs.EqualizerUI;
using obtaTra.Dialogs.InputUI;
using obtaTra.Dialogs.MasterVolumeUI;
using obtaTra.Dialogs.MatrixSwitcherUI;
using obtaTra.Dialogs.MixerUI;
using obtaTra.Dialogs.PeakMeterUI;
using obtaTra.Dialogs.Player24UI;
using obtaTra.Dialogs.PlayerUI;
using obtaTra.Dialogs.Recorder24UI;
using obtaTra.Dialogs.StreamingClientUI;
using obtaTra.Dialogs.StreamingServerUI;
using obtaTra.Dialogs.VSTPluginUI;
using System;
using System.Collections.Generic;
using System.Windows;

namespace obtaTra.Dialogs
{
    public class DialogWindow : Window, ICmdEvt
    {
        /// <summary>
        /// Sent as the first element of every command list; the name constructor sets it.
        /// </summary>
        public string UnitName { get; set; }

        public DialogWindow()
        {
            ShowInTaskbar = false;
            WindowStyle = System.Windows.WindowStyle.ToolWindow;
            // Loaded and Closed bracket the window's life: config and update start run once it is
            // shown, and update stop runs once it has closed.
            Loaded += DialogWindow_Loaded;
            Closed += DialogWindow_Closed;
        }

        public DialogWindow(string name) : this()
        {
            Name = name;
            UnitName = name;
        }

        void DialogWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Config is requested before updates start, so GetConfig is the first message raised
            // on CoreEvent.
            CoreGetConfig();
            CoreStartUpdate();
        }

        void DialogWindow_Closed(object sender, EventArgs e)
        {
            CoreStopUpdate();
        }

        protected void CoreGetConfig() => OnCoreEvent(new List<string> { UnitName, "GetConfig" });

        protected void CoreStartUpdate() => OnCoreEvent(new List<string> { UnitName, "StartUpdate" });

        protected void CoreStopUpdate() => OnCoreEvent(new List<string> { UnitName, "StopUpdate" });

        /// <summary>
        /// The base version handles nothing and reports false; subclasses return their own result.
        /// </summary>
        public virtual bool Execute(List<string> Commands)
        {
            return false;
        }

        public virtual event EventHandler<GUIEventArgs> CoreEvent;

        /// <summary>
        /// Virtual, like the event, so a subclass can override both; the GetConfig, StartUpdate and
        /// StopUpdate helpers call through here and so reach whichever event the subclass raises.
        /// </summary>
        protected virtual void OnCoreEvent(List<string> param)
        {
            // With no subscriber the command is silently dropped.
            if (CoreEvent != null)
                CoreEvent(this, new GUIEventArgs(param));
        }

        /// <summary>
        /// Each case passes only the port counts its dialog's constructor takes; an unknown type
        /// throws ArgumentException before any window is created.
        /// </summary>
        internal static DialogWindow CreateUnitConfigWindow(string type, string name, int ins, int outs)
        {
            DialogWindow dW;
            switch (type)
            {
                case "Player":
                    dW = new PlayerUI.PlayerUI(name, outs);
                    break;
                case "Input":
                    dW = new InputUI.InputUI(name, outs);
                    break;
                case "OctaveEQ":
                    dW = new EqualizerUI.EqualizerUI(name);
                    break;
                case "MatrixMixer":
                    dW = new AudioMatrix(name, ins, outs);
                    break;
                case "LevelMeter":
                    dW = new PeakMeterUI.PeakMeterUI(name, ins);
                    break;
                case "DynPanning":
                    // The unchecked casts keep only the low 16 bits, so 70000 becomes 4464 and -1
                    // becomes 65535.
                    dW = new DynamicPanningUI.DynamicPanningUI(name, (ushort)ins, (ushort)outs);
                    break;
                case "TimeDelay":
                    dW = new DelayUI.DelayUI(name, ins);
                    break;
                case "MultiChPlayer":
                    dW = new Player24UI.Player24UI(name, outs);
                    break;
                case "MultiChRecorder":
                    dW = new Recorder24UI.Recorder24UI(name, ins);
                    break;
                case "MatrixSwitcher":
                    dW = new MatrixSwitcherUI.MatrixSwitcherUI(name, ins, outs);
                    break;
                case "MasterVolume":
                    dW = new MasterVolumeUI.MasterVolumeUI(name, ins);
                    break;
                case "VSTPlugIn":
                    dW = new VSTPluginUI.VSTPluginUI(name, ins, outs);
                    break;
                case "Compressor":
                    dW = new CompressorUI.CompressorUI(name, ins);
                    break;
                case "StreamingServer":
                    dW = new StreamingServerUI.StreamingServerUI(name, ins, outs);
                    break;
                case "StreamingClient":
                    dW = new StreamingClientUI.StreamingClientUI(name, outs);
                    break;
                default:
                    throw new ArgumentException("Unknown dialog type " + type + " in CreateUnitConfigWindow");
            }
            // Title and Name both take the unit name, so the window caption shows it.
            dW.Title = name;
            dW.Name = name;
            return dW;
        }
    }
}
