/*
 * Recording dialog that sends a file name, start and end times and record commands to the core. It
 * turns the core's status replies into button states, a blinking storyboard and timecode texts. In
 * manual mode, button clicks start recording. In timecode mode, the start and end times go to the
 * core and its record timer is started. Editing the start, end or file name boxes shows a small OK
 * button, which hides again when clicked or when Enter is pressed.
 */
using GUILink.Events;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml;

namespace obtaTra.Dialogs.Recorder24UI
{
    /// <summary>
    /// Interaktionslogik für Recorder24UI.xaml
    /// </summary>
    public partial class Recorder24UI : DialogWindow
    {
        public Recorder24UI(string Name, int outs) : base(Name)
        {
            InitializeComponent();
        }

        public override bool Execute(List<string> Commands)
        {
            // Commands[1] selects the reply; any value, known or not, returns true.
            switch (Commands[1])
            {
                case "ResRecStarted":
                    // The same stb_Recording storyboard is started here and stopped by the stopped
                    // and halted replies and by the stop button.
                    Storyboard stbStart = (Storyboard)FindResource("stb_Recording");
                    if (stbStart != null)
                        stbStart.Begin();
                    B_RecTC.ButtonType = UserControls.PlayerButton.Buttontype.Record;
                    // The record button stays disabled while recording; the stopped and halted
                    // replies enable it again.
                    B_RecTC.IsEnabled = false;
                    if (B_RecTC.record_red.Visibility != System.Windows.Visibility.Visible)
                        B_RecTC.record_red.Visibility = System.Windows.Visibility.Visible;
                    break;
                case "ResRecStopped":
                    B_RecTC.Active = false;
                    B_RecTC.IsEnabled = true;
                    B_RecTC.ButtonType = UserControls.PlayerButton.Buttontype.Record;
                    Storyboard stbStop = (Storyboard)FindResource("stb_Recording");
                    if (stbStop != null)
                        stbStop.Stop();
                    if (B_RecTC.record_red.Visibility == System.Windows.Visibility.Visible)
                        B_RecTC.record_red.Visibility = System.Windows.Visibility.Hidden;
                    break;
                case "ResRecHalted":
                    Storyboard stbHalt = (Storyboard)FindResource("stb_Recording");
                    if (stbHalt != null)
                        stbHalt.Stop();
                    // A halt shows the button as Pause with its red pause mark, so the next manual
                    // click follows the Pause branch of B_RecTC_Click.
                    B_RecTC.ButtonType = UserControls.PlayerButton.Buttontype.Pause;
                    B_RecTC.IsEnabled = true;
                    B_RecTC.pause_red.Visibility = System.Windows.Visibility.Visible;
                    break;
                case "ResRecConfig":
                    // Elements 2 to 7 carry the start time, end time, active flag, file name, old
                    // file name and overwrite flag, in that order; the times are XML duration text
                    // such as PT2.5S.
                    TimeSpan tsStart = XmlConvert.ToTimeSpan(Commands[2]);
                    // A start of one second or less is shown as zero time, with the milliseconds
                    // divided by 40. For example, 0.5 s gives "00:00:00:12". Longer times also
                    // divide by 40, so 1.48 s gives "00:00:01:12".
                    if (tsStart.TotalSeconds <= 1)
                    {
                        TimeSpan stemp = tsStart;
                        tsStart = new TimeSpan();
                        MTB_StartTC.Text = tsStart.ToString() + ":" + (stemp.Milliseconds / 40).ToString("00"); //for reasons easier to hack this way
                    }
                    else
                        MTB_StartTC.Text = new TimeSpan(tsStart.Ticks - tsStart.Ticks % TimeSpan.TicksPerSecond).ToString() + ":" + (tsStart.Milliseconds / 40).ToString("00");
                    TimeSpan tsEnd = XmlConvert.ToTimeSpan(Commands[3]);
                    // The end time drops its fraction of a second before the suffix is added, so
                    // 2.5 s shows as 00:00:02:12; it has no one-second special case.
                    MTB_StopTC.Text = new TimeSpan(tsEnd.Ticks - tsEnd.Ticks % TimeSpan.TicksPerSecond).ToString() + ":" + (tsEnd.Milliseconds / 40).ToString("00");

                    B_RecTC.Active = XmlConvert.ToBoolean(Commands[4]);
                    
                    // An empty name leaves the current text in place instead of clearing it.
                    if (Commands[5] != "")
                        TB_Filename.Text = Commands[5];
                    if (Commands[6] != "")
                        TB_OldFileName.Text = Commands[6];
                    CB_Override.IsChecked = XmlConvert.ToBoolean(Commands[7]);

                    // Setting the texts above raises their TextChanged handlers, which show the OK
                    // buttons; hiding them here stops a config load from looking like unconfirmed
                    // edits.
                    B_StartOK.Visibility = Visibility.Hidden;
                    B_StopOK.Visibility = Visibility.Hidden;
                    B_FilenameOK.Visibility = Visibility.Hidden;
                    break;
                case "ResActTime":
                    // The value is cut to an integer and multiplied by 40 ms, so 100.7 becomes
                    // 4000 ms and shows as 00:00:04:00; the last field is always 00.
                    TimeSpan now=TimeSpan.FromMilliseconds(((int)XmlConvert.ToDouble(Commands[2]))*40);
                    L_CurrentTC.Content = now.Hours.ToString("00")+":"+now.Minutes.ToString("00")+":"+now.Seconds.ToString("00")+":00";
                    break;
            }
            return true;
        }

        public override event EventHandler<GUIEventArgs> CoreEvent;

        protected override void OnCoreEvent(List<string> param)
        {
            if (CoreEvent != null)
                CoreEvent(this, new GUIEventArgs(param));
        }

        private void CB_Manual_Checked(object sender, RoutedEventArgs e)
        {
            // A Checked handler can run while the XAML is still loading, before BDR_TC is
            // assigned, hence the null guard.
            if (BDR_TC == null)
                return;    
        
            BDR_TC.Visibility = Visibility.Hidden;
        }

        private void CB_Timecode_Checked(object sender, RoutedEventArgs e)
        {
            if (BDR_TC == null)
                return;

            BDR_TC.Visibility = Visibility.Visible;
        }

        private void B_RecTC_Click(object sender, RoutedEventArgs e)
        {
            B_RecTC.Active = true;
            // A null IsChecked counts as unchecked and takes the timecode branch.
            if (CB_Manual.IsChecked.HasValue && CB_Manual.IsChecked.Value)
            {
                // In manual mode the first click, with the button still Record, sends the file
                // name and InitRecording and switches to Pause; later clicks send StartRecording.
                if (B_RecTC.ButtonType == UserControls.PlayerButton.Buttontype.Record)
                {
                    B_RecTC.ButtonType = UserControls.PlayerButton.Buttontype.Pause;
                    OnCoreEvent(new List<string> { UnitName, "SetFileName", TB_Filename.Text });
                    OnCoreEvent(new List<string> { UnitName, "StartRecording", "InitRecording" });
                }

                else
                    OnCoreEvent(new List<string> { UnitName, "StartRecording", "StartRecording" });
            }
            else
            {
                if (B_RecTC.ButtonType == UserControls.PlayerButton.Buttontype.Record)
                    B_RecTC.ButtonType = UserControls.PlayerButton.Buttontype.Pause;

                // Timecode mode sends the file name and the start and end texts as typed, then
                // starts the core's timer; the button stays disabled until a stopped or halted
                // reply.
                OnCoreEvent(new List<string> { UnitName, "SetFileName", TB_Filename.Text });
                OnCoreEvent(new List<string> { UnitName, "SetStartTime", MTB_StartTC.Text });
                OnCoreEvent(new List<string> { UnitName, "SetEndTime", MTB_StopTC.Text });
                OnCoreEvent(new List<string> { UnitName, "StartRecordTimer" });

                B_RecTC.IsEnabled = false;
            }
        }

        private void B_StopTC_Click(object sender, RoutedEventArgs e)
        {
            // The stop request goes out first; the UI then resets to an enabled Record button
            // without waiting for ResRecStopped, which repeats the same reset.
            OnCoreEvent(new List<string> { UnitName, "StopRecording" });
            Storyboard stb = (Storyboard)FindResource("stb_Recording");
            if (stb != null)
                stb.Stop();
            B_RecTC.Active = false;
            B_RecTC.IsEnabled = true;
            B_RecTC.ButtonType = UserControls.PlayerButton.Buttontype.Record;
        }

        private void MTB_StartTC_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Same load-time guard as for BDR_TC above.
            if (B_StartOK == null)
                return;
            B_StartOK.Visibility = Visibility.Visible;
        }

        private void MTB_StopTC_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (B_StopOK == null)
                return;
            B_StopOK.Visibility = Visibility.Visible;
        }

        private void B_StartOK_Click(object sender, RoutedEventArgs e)
        {
            // The OK buttons only hide themselves; the values reach the core when recording
            // starts.
            B_StartOK.Visibility = Visibility.Hidden;
        }

        private void B_StopOK_Click(object sender, RoutedEventArgs e)
        {
            B_StopOK.Visibility = Visibility.Hidden;
        }

        private void TB_Filename_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (B_FilenameOK != null)
                B_FilenameOK.Visibility = Visibility.Visible;
        }

        private void B_FilenameOK_Click(object sender, RoutedEventArgs e)
        {
            B_FilenameOK.Visibility = Visibility.Hidden;
        }

        private void TB_Filename_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                B_FilenameOK_Click(sender, null);
        }

        private void MTB_StartTC_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // PreviewKeyDown tunnels, so Enter is seen before the box's own KeyDown handling.
            if (e.Key == Key.Enter)
                B_StartOK_Click(sender, null);
        }

        private void MTB_StopTC_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                B_StopOK_Click(sender, null);
        }
    }
}
