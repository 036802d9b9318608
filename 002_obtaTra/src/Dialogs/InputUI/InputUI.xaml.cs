using obtaTra.Dialogs;
using GUILink;
using GUILink.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;

namespace obtaTra.Dialogs.InputUI
{
    /// <summary>
    /// Interaction logic for InputUI.xaml
    /// </summary>
    /// 
    public partial class InputUI : DialogWindow
    {
        /// <summary>
        /// Every outgoing command in this class is a list whose entry 0 is UnitName and entry 1 the
        /// command name, followed by channel and value.
        /// </summary>
        public override event EventHandler<GUIEventArgs> CoreEvent;
        /// <summary>
        /// With no subscriber attached the command list is simply dropped, without any error.
        /// </summary>
        protected override void OnCoreEvent(List<string> param)
        {
            if (CoreEvent != null)
            {
                CoreEvent(this, new GUIEventArgs(param));
            }
        }

        /// <summary>
        /// Header cell shown above each input button in the top grid.
        /// </summary>
        public class ChannelTitle : TitleUserControl
        {
            int channel;
            string channeltitle = "";
            public string ChannelText
            {
                get { return channeltitle; }
                // The title text is built from Channel at this moment, so Channel must be set
                // before ChannelText; changing Channel afterwards does not refresh the header.
                set
                {
                    channeltitle = value;
                    TxTBlockTitle.Text = "IN " + Channel;
                    TxTBlockCaption.Text = channeltitle;
                }
                

            }
            public  int Channel
            {
                get { return channel; }
                set { channel = value; }
            }

        }

        /// <summary>
        /// Volume range in dB: a volume fraction of 0 reads as -60 dB and 1 reads as 0 dB.
        /// </summary>
        public const float LEVEL_MAX_DB = 60.0f;
        /// <summary>
        /// Upper end of the input gain range; a gain slider at 100 maps to 18 dB.
        /// </summary>
        public const float GAIN_MAX_DB = 18.0f;


        /// <summary>
        /// Picks which speaker icon a ChannelButton shows: OutRed shows the mute icon, OutGreen the
        /// unmute icon, and OutDisabled hides both.
        /// </summary>
        public enum ButtonState
        {
            OutDisabled = 0,
            OutRed,
            OutGreen
        }

        /// <summary>
        /// Chooses how a channel button opens the edit popup: ButtonClick opens it on left click,
        /// RightMouseButton on right click, and MouseEnter opens it on neither.
        /// </summary>
        public enum MenuType
        {
            ButtonClick = 0,
            RightMouseButton,
            MouseEnter
        }

        /// <summary>
        /// One input strip: holds mute, volume, gain and peak for an input and mirrors each value
        /// onto its own progress bars, text blocks and tooltip as it is set.
        /// </summary>
        public class ChannelButton : BtnVolumeUserControl1
        {
            ButtonType buttontype;
            /// <summary>
            /// Only the two icon visibilities change; the mute value itself is not touched here.
            /// </summary>
            public void SetButtonState(ButtonState state)
            {
                switch (state)
                {
                    case ButtonState.OutDisabled:
                        SpeakerMute.Visibility = System.Windows.Visibility.Hidden;
                        SpeakerUnMute.Visibility = System.Windows.Visibility.Hidden;
                        break;

                    case ButtonState.OutGreen:
                        SpeakerMute.Visibility = System.Windows.Visibility.Hidden;
                        SpeakerUnMute.Visibility = System.Windows.Visibility.Visible;
                        break;

                    case ButtonState.OutRed:
                        SpeakerMute.Visibility = System.Windows.Visibility.Visible;
                        SpeakerUnMute.Visibility = System.Windows.Visibility.Hidden;
                        break;
                }
            }

            public ButtonType ButtonType
            {
                get { return buttontype; }
                set { buttontype = value; }
            }

            string title = "";
            public string Title
            {
                get
                {
                    return title;
                }
                set
                {
                    title = value;
                }
            }

            bool issignal;
            public bool IsSignal
            {
                get { return issignal; }
                set { issignal = value; }
            }


            int peak;
            public int Peak
            {
                get
                {
                    return peak;
                }
                // Once any positive peak is seen IsSignal becomes true and nothing in this class
                // sets it back to false.
                set
                {

                    peak = value;
                    if (!IsSignal && peak > 0)
                    {
                        IsSignal = true;
                    }
                    // A muted button stores and displays 0, so reading Peak afterwards returns 0
                    // rather than the value passed in.
                    peak = Mute ? 0 : peak;
                    // The bar runs 0..PEAK_MAX (100), so peak values are expected on that scale;
                    // larger values are left to the ProgressBar to handle.
                    ProgressbarLeft.Maximum = PEAK_MAX;
                    ProgressbarLeft.Value =(double)peak;
                }
            }

            int input;
            public int Input
            {
                get { return input; }
                set { input = value; }
            }

            float gain_dB;
            public float Gain_dB
            {
                get
                {
                    return gain_dB;
                }
                // Takes gain in dB and redraws the gain bar, the text with a leading "+", and the
                // tooltip.
                set
                {
                    gain_dB = value;
                    // The factor is about 100 / GAIN_MAX_DB, giving a 0..100 bar: 9 dB draws at
                    // about 50 and 18 dB at about 100.
                    ProgressbarRightGain.Value = (5.55555513f * gain_dB);
                    TextBlockGain.Text = "+" + gain_dB.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
                    SetToolTip();
                }
            }

            float volume;
            public float Volume
            {
                get
                {
                    return volume;
                }
                // Setting Volume also redraws the volume bar, the dB text and the tooltip.
                set
                {
                    volume = value;
                    // Assigning through the dB setter clamps the result to -60..0 and writes
                    // volume back, so an out-of-range fraction is corrected: 1.2 gives 12 dB,
                    // clamped to 0, so volume becomes 1; 0.5 gives -30 dB and stays 0.5.
                    dB = (-LEVEL_MAX_DB + LEVEL_MAX_DB * volume);
                    // Uses the volume already corrected by the dB setter above, so the bar stays
                    // within 0..100.
                    ProgressbarRight.Value = 100f*volume;
                    TextBlockVolume.Text = dB.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
                    SetToolTip();
                }
            }
            //set the dB value
            float db = LEVEL_MAX_DB;
            /// <summary>
            /// Volume expressed in dB; volume is the stored value and db is recomputed from it on
            /// every read, so the field's starting value of 60 is never returned.
            /// </summary>
            public float dB
            {
                get
                {
                    db = (-LEVEL_MAX_DB + LEVEL_MAX_DB * volume);
                    return db;
                }
                set
                {
                    db = value;

                    // Clamps to the -60..0 range before converting back to a fraction.
                    if (db > 0)
                    {
                        db = 0;
                    }
                    if (db < -60f)
                    {
                        db = -60;
                    }
                    
                    // Linear mapping back to the fraction: -15 dB gives 1 - 15/60 = 0.75, and -60
                    // gives 0.
                    volume = (float)(1f - Math.Abs(db) / LEVEL_MAX_DB);
                }
            }

            bool mute;
            public bool Mute
            {
                get
                {
                    return mute;
                }
                // Keeps the icon and tooltip in step with the flag; it does not send any command
                // by itself.
                set
                {
                    mute = value;
                    SetButtonState(mute ? ButtonState.OutRed : ButtonState.OutGreen);
                    SetToolTip();
                }
            }

            bool oldmutestate;
            bool muteall;
            /// <summary>
            /// Setting true remembers the current mute in oldmutestate and forces mute on; setting
            /// false restores the remembered value, which is taken again at each true assignment.
            /// </summary>
            public bool MuteAll
            {
                get { return muteall; }
                set
                {
                    muteall = value;
                    if (muteall)
                    {
                        oldmutestate = Mute;
                        Mute = muteall;
                    }
                    else
                    {
                        Mute = oldmutestate;
                    }
                }
            }

            /// <summary>
            /// Builds a four-line tooltip from the current values, for example input 3, gain 6,
            /// volume 0.75 gives "Input 3", "Gain +6.0 dB", "Volume  -15.0 dB", "Unmute".
            /// </summary>
            public void SetToolTip()
            {
                string tooltiptext = "";
                tooltiptext += "Input " + Input;
                tooltiptext += "\r\n";
                tooltiptext += "Gain +" + Gain_dB.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + " dB";
                tooltiptext += "\r\n";
                tooltiptext += "Volume  " + (-LEVEL_MAX_DB + LEVEL_MAX_DB * Volume).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture) + " dB";
                tooltiptext += "\r\n";
                tooltiptext += Mute ? "Mute" : "Unmute";
                ToolTip = tooltiptext;
            }
        }


        /// <summary>
        /// Holds only the per-input buttons, in input order; the All button is not in this list, so
        /// loops over it reach each input exactly once.
        /// </summary>
        List<ChannelButton> LstChannelBtn = new List<ChannelButton>();
        List<ChannelTitle> LstChannelTitle = new List<ChannelTitle>();

        /// <summary>
        /// Scale of the peak bars; the peak values passed to Peak are expected in 0..PEAK_MAX.
        /// </summary>
        public const int PEAK_MAX = 100;

        /// <summary>
        /// Decides whether a left click toggles mute or opens the popup; changed through the menu
        /// items and reflected by MenuInit.
        /// </summary>
        public MenuType menutype = MenuType.RightMouseButton;

        int inputs;
        /// <summary>
        /// Each of these layout setters calls PaintInputButton, which rebuilds every button and
        /// discards any mute, volume or gain shown before.
        /// </summary>
        public int Inputs
        {
            get
            {
                return inputs;
            }
            set
            {
                inputs = value;
                PaintInputButton();
            }
        }

        /// <summary>
        /// Extra width added to the left column: with the defaults 40 and 10 the column is 2*40+10
        /// = 90 wide.
        /// </summary>
        int matrixoffset = 10;
        public int MatrixOffset
        {
            get
            {
                return matrixoffset;
            }
            set
            {
                matrixoffset = value;
                PaintInputButton();
            }
        }


        int buttonheight = 30;
        public int ButtonHeight
        {
            get
            {
                return buttonheight;
            }
            set
            {
                buttonheight = value;
                PaintInputButton();
            }
        }

        int buttonwidth = 40;
        public int ButtonWidth
        {
            get
            {
                return buttonwidth;
            }
            set
            {
                buttonwidth = value;
                PaintInputButton();
            }
        }

        /// <summary>
        /// The outs argument becomes the input count; the three assignments below each repaint, and
        /// the first two run while Inputs is still 0, so they build only the All button and labels.
        /// </summary>
        public InputUI(string Name, int outs)
            : base(Name)
        {
            InitializeComponent();
            Background = Brushes.DarkGray;

            ButtonHeight = 90;
            ButtonWidth = 40;
            Inputs = outs;

        }



        private void SetOutputVolume(int channel, float volume)
        {
            // The Input unit counts channels from 0 for GUI commands; the buttons count from 1.
            // Volume here is the 0..1 fraction, not dB.
            OnCoreEvent(new List<string>() { UnitName, "SetVolume", XmlConvert.ToString(channel - 1), XmlConvert.ToString(volume) });
        }

        /// <summary>
        /// Same message shape as SetOutputVolume, under the command name SetVolumedB, with the
        /// value passed through unchanged.
        /// </summary>
        private void SetOutputVolumedB(int channel, float volume)
        {
            OnCoreEvent(new List<string>() { UnitName, "SetVolumedB", XmlConvert.ToString(channel - 1), XmlConvert.ToString(volume) });
        }

        /// <summary>
        /// Sends SetMute with "true" for the given 1-based button number, shifted down by one like
        /// the volume command.
        /// </summary>
        private void SetOutputMute(int channel)
        {
            OnCoreEvent(new List<string>() { UnitName, "SetMute", XmlConvert.ToString(channel - 1), "true" });
        }

        private void SetOutputUnMute(int channel)
        {
            OnCoreEvent(new List<string>() { UnitName, "SetMute", XmlConvert.ToString(channel - 1), "false" });
        }

        /// <summary>
        /// Unlike the other senders the channel is not shifted: input 3 is sent as the text "Out3".
        /// </summary>
        private void SetInputGaindB(int channel, float gain_dB)
        {
            OnCoreEvent(new List<string>() { UnitName, "SetInputGaindB", "Out" + XmlConvert.ToString(channel), XmlConvert.ToString(gain_dB) });
        }

        /// <summary>
        /// Commands needs at least two entries because index 1 is read outside any try; unknown
        /// names and handlers whose parsing throws both return false.
        /// </summary>
        public override bool Execute(List<string> Commands)
        {
            bool bContinue = false;
            switch (Commands[1])
            {
                case "ResSetOutputPeak":
                    bContinue = ResSetOutputPeak(Commands);
                    break;
                case "ResSetOutputVolume":
                    bContinue = ResSetOutputVolume(Commands);
                    break;
                case "ResSetOutputMute":
                    bContinue = ResSetOutputMute(Commands);
                    break;
                case "ResSetOutputUnMute":
                    bContinue = ResSetOutputUnMute(Commands);
                    break;
                case "ResSetInputGaindB":
                    bContinue = ResSetInputGaindB(Commands);
                    break;
                default:
                    break;
            }
            return bContinue;
        }

        /// <summary>
        /// The peak is parsed as a double and truncated, so "42.7" becomes 42 before being queued
        /// for display.
        /// </summary>
        private bool ResSetOutputPeak(List<string> command)
        {
            bool rc = true;
            try
            {
                int channel = XmlConvert.ToInt32(command[2]);
                double peak = XmlConvert.ToDouble(command[3]);
                // Goes through Peak, so the display update is queued on the UI thread rather than
                // done on the calling thread.
                Peak(channel, (int)peak);
            }
            catch
            {
                rc = false;
            }
            return rc;
        }

        private bool ResSetOutputVolume(List<string> command)
        {
            bool rc = true;
            try
            {
                int channel = XmlConvert.ToInt32(command[2]);
                double volume = XmlConvert.ToDouble(command[3]);
                // The channel number is matched as-is against ChannelButton.Input, which runs
                // 1..Inputs; a number with no button is ignored and still returns true.
                ChannelButton btn = GetChannelButton(channel);
                if (btn != null)
                {
                    // Updates the button on the calling thread, so like the other reply handlers
                    // below this must run on the UI thread; nothing is sent back through
                    // CoreEvent.
                    btn.Volume = (float)volume;
                }
            }
            catch
            {
                rc = false;
            }
            return rc;
        }

        private bool ResSetOutputMute(List<string> command)
        {
            bool rc = true;
            try
            {
                int channel = XmlConvert.ToInt32(command[2]);
                ChannelButton btn = GetChannelButton(channel);
                if (btn != null)
                {
                    // Only the display changes here; the mute is not sent again.
                    btn.Mute = true;
                }
            }
            catch
            {
                rc = false;
            }
            return rc;
        }

        private bool ResSetOutputUnMute(List<string> command)
        {
            bool rc = true;
            try
            {
                int channel = XmlConvert.ToInt32(command[2]);
                ChannelButton btn = GetChannelButton(channel);
                if (btn != null)
                {
                    btn.Mute = false;
                }
            }
            catch
            {
                rc = false;
            }
            return rc;
        }

        private bool ResSetInputGaindB(List<string> command)
        {
            bool rc = true;
            try
            {
                int channel = XmlConvert.ToInt32(command[2]);
                double gain_dB = XmlConvert.ToDouble(command[3]);
                ChannelButton btn = GetChannelButton(channel);
                if (btn != null)
                {
                    // The value is shown as received, without the 0..18 clamping that the slider
                    // range implies.
                    btn.Gain_dB = (float)gain_dB;
                }
            }
            catch
            {
                rc = false;
            }
            return rc;
        }


        /// <summary>
        /// Returns the last button whose Input equals channel, or null when none matches, including
        /// when the list is empty.
        /// </summary>
        public ChannelButton GetChannelButton(int channel)
        {
            ChannelButton rc = null;
            foreach (var btn in LstChannelBtn.Cast<ChannelButton>().Where(btn => btn.Input == channel))
            {
                rc = btn;
            }
            return rc;
        }


        /// <summary>
        /// Clears all three grids and both lists, then recreates the body buttons, the header
        /// titles and the left-hand All button and labels from the current sizes and Inputs.
        /// </summary>
        private void PaintInputButton()
        {
           
            int row = ButtonHeight;
            int col = ButtonWidth;
            int popy = 0;
            int popx = 0;
            // The left column is sized for the All button plus its labels beside it.
            LayoutRoot.ColumnDefinitions[0].Width = new GridLength(ButtonWidth*2+MatrixOffset);
            LstChannelTitle.Clear();
            LstChannelBtn.Clear();
            ScrollViewerBodyGrid.Children.Clear();
            ScrollViewerTopGrid.Children.Clear();
            ScrollViewerLeftGrid.Children.Clear();
            // Body width grows with the input count: 8 inputs at width 40 gives 320.
            ScrollViewerBodyGrid.Width = (ButtonWidth * (Inputs));
            ScrollViewerBodyGrid.Height = ButtonHeight;

            #region MixerBody

            for (int i = 1; i <= Inputs; i++)
            {

                // The initializer sets Mute before Input, so the tooltip first built by the Mute
                // setter shows input 0 until the Volume and Gain_dB setters run after Input is
                // assigned.
                ChannelButton btn = new ChannelButton()
                {
                    Name = ("Btn_" + i),
                    Width = ButtonWidth,
                    Height = ButtonHeight,
                    Margin = new Thickness(popx, popy, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Top,

                    Mute = false,
                    Input = i,
                    Volume = 1.0f,
                    Gain_dB = 0,
                    Peak = 0
                };

                // Rebuilds the tooltip once more now that all initial values are set.
                btn.SetToolTip();

                btn.ButtonType = ButtonType.Single;
                btn.Title = ("Input\n" + btn.Input);
                // Both handlers are attached to each button; which of them reacts depends on
                // menutype.
                btn.MouseRightButtonDown += btn_MouseRightButtonDown;
                btn.Click += btn_Click;
                // Buttons sit side by side: input i starts at (i-1)*ButtonWidth.
                popx += (col);
                ScrollViewerBodyGrid.Children.Add(btn);
                LstChannelBtn.Add(btn);
            }

            #endregion

            #region MixerTop
            popx = 0;
            popx = 0;
            // The header grid is 20 wider than the body grid.
            ScrollViewerTopGrid.Width = (ButtonWidth * (Inputs) + 20);
            ScrollViewerTopGrid.Height = ButtonHeight;
            for (int i = 1; i <= Inputs; i++)
            {

                // Channel is set before ChannelText in this initializer, so each header reads "IN
                // i" with an empty caption.
                ChannelTitle title = new ChannelTitle()
                {
                    Width = ButtonWidth,
                    Height = ButtonHeight,
                    Margin = new Thickness(popx, 0, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Left,
                    VerticalAlignment = VerticalAlignment.Top,
                    
                    Channel = i,
                    ChannelText = ""
                   
                };
                popx += (col);


                ScrollViewerTopGrid.Children.Add(title);
                LstChannelTitle.Add(title);
            }
            
            #endregion

            #region Left
            popy = 0;
            // The left grid holds one button-height row plus 20.
            ScrollViewerLeftGrid.Height = ButtonHeight + 20;
            ScrollViewerLeftGrid.Width = ButtonWidth*2+10;
            // Text labels placed right of the All button at top offsets 35 and 70; this one
            // displays "Gain" and the next displays "Volume".
            TextBlock tLevel = new TextBlock()
            {
                Name = ("txt_1"),
                Width = ButtonWidth+10,
                Height = ButtonHeight,
                Margin = new Thickness(ButtonWidth + 2, 35, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top



            };
            tLevel.Text = "Gain";

            TextBlock tGain = new TextBlock()
            {
                Name = ("txt_2"),
                Width = ButtonWidth+10,
                Height = ButtonHeight,
                Margin = new Thickness(ButtonWidth+ 2, 70, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top

            };
            tGain.Text = "Volume";

            // The All button is never added to LstChannelBtn and keeps Input 0; it starts muted
            // with volume 0, so it reads -60 dB.
            ChannelButton btnall = new ChannelButton()
            {
                Name = "btn_all",
                Width = ButtonWidth,
                Height = ButtonHeight,
                Margin = new Thickness(0, popy, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,

                Mute = true,
                Gain_dB = 0,
                Volume = 0,
                Peak = 0,
                ButtonType = ButtonType.All,
                Title = "All Inputs"
            };
            btnall.MouseRightButtonDown += btn_MouseRightButtonDown;
            btnall.Click += btn_Click;
            popy += (row);
            ScrollViewerLeftGrid.Children.Add(btnall);
            ScrollViewerLeftGrid.Children.Add(tLevel);
            ScrollViewerLeftGrid.Children.Add(tGain);
            #endregion

        }

        /// <summary>
        /// In ButtonClick mode a left click opens the popup; in any other mode it toggles mute and
        /// sends it.
        /// </summary>
        void btn_Click(object sender, RoutedEventArgs e)
        {
            ChannelButton btncross = sender as ChannelButton;
            switch (menutype)
            {
                case MenuType.ButtonClick:
                    ShowPopupCrossBtn(btncross, null);
                    break;
                default:
                    // The clicked button's own mute is sent first; for the All button, whose Input
                    // is 0, this sends channel index -1 before the per-input commands.
                    btncross.Mute = !btncross.Mute;
                    if (btncross.Mute)
                    {
                        SetOutputMute(btncross.Input);
                    }
                    else
                    {
                        SetOutputUnMute(btncross.Input);
                    }

                    // The All button copies its new mute state onto every input and sends one
                    // command per input.
                    if (btncross.ButtonType == ButtonType.All)
                    {
                        foreach (ChannelButton btn in LstChannelBtn)
                        {
                            btn.Mute = btncross.Mute;

                            if (btn.Mute)
                            {
                                SetOutputMute(btn.Input);
                            }
                            else
                            {
                                SetOutputUnMute(btn.Input);
                            }
                        }
                    }

                    break;
            }
        }

        /// <summary>
        /// Opens the popup only in RightMouseButton mode; in the other modes a right click does
        /// nothing here.
        /// </summary>
        void btn_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ChannelButton btncross = sender as ChannelButton;
            if (menutype == MenuType.RightMouseButton)
            {
                ShowPopupCrossBtn(btncross, null);
            }



        }

        /// <summary>
        /// Fills the shared popup from the chosen button and opens it at the mouse position;
        /// StaysOpen false lets a click outside close it.
        /// </summary>
        void ShowPopupCrossBtn(object sender, MouseButtonEventArgs e)
        {

            ChannelButton btncross = sender as ChannelButton;

            PopupInputBtn.PlacementTarget = null;
            // PlacementTarget also records which button the popup edits; the slider, text and
            // checkbox handlers read it back instead of keeping their own reference.
            PopupInputBtn.PlacementTarget = (UIElement)btncross;
            PopupInputBtn.Placement = PlacementMode.MousePoint;
            PopupInputBtn.StaysOpen = false;

            TxTTitle.Text = btncross.Title;
            chkBoxMute.IsChecked = btncross.Mute;
            // The popup is still closed here, so the ValueChanged handlers send nothing while the
            // sliders are filled.
            SliderGain.Value = 5.5555553f*btncross.Gain_dB;
            TxTGain.Text = btncross.Gain_dB.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
            // A volume of 0.75 puts the slider at 75, and the text shows its dB value, -15.0.
            SliderVolume.Value = 100*btncross.Volume;
            TxTVolume.Text = btncross.dB.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
            PopupInputBtn.IsOpen = true;

        }



        /// <summary>
        /// The button is read from PlacementTarget before checking IsOpen, and changes are applied
        /// only while the popup is open.
        /// </summary>
        private void SliderVolume_ValueChanged(object sender, RoutedEventArgs e)
        {
            ChannelButton btncross = PopupInputBtn.PlacementTarget as ChannelButton;
            if (PopupInputBtn.IsOpen)
            {
                // Slider 75 gives volume 0.75, shown as -15.0 dB and sent as the fraction 0.75.
                btncross.Volume = (float)(SliderVolume.Value / 100f);
                TxTVolume.Text = btncross.dB.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
                SetOutputVolume(btncross.Input, btncross.Volume);

                // For the All button every input gets the same fraction; the text box ends up
                // showing the last input's dB.
                if (btncross.ButtonType == ButtonType.All)
                {
                    foreach (ChannelButton btn in LstChannelBtn)
                    {
                        btn.Volume = (float)(SliderVolume.Value / 100f);
                        TxTVolume.Text = btn.dB.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
                        SetOutputVolume(btn.Input, btncross.Volume);
                    }
                }


            }
        }

        /// <summary>
        /// Return parses the text as dB with XmlConvert, so a '.' decimal point is required.
        /// </summary>
        private void TxTVolume_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                try
                {

                    ChannelButton btncross = PopupInputBtn.PlacementTarget as ChannelButton;
                    // The dB setter clamps the entry, so "5" becomes 0 dB and volume 1, and "-15"
                    // becomes volume 0.75.
                    btncross.dB = XmlConvert.ToSingle(TxTVolume.Text);
                    // This handler sends no command itself; it updates the button and moves the
                    // slider to match, 75 for -15 dB.
                    SliderVolume.Value = (100f * btncross.Volume);
                }
                catch (Exception)
                {
                    // Any exception lands here, including a null PlacementTarget when no button
                    // has been chosen yet.
                    MessageBox.Show("Invalid value");
                }
            }
        }

        /// <summary>
        /// Applies the checkbox to the chosen button and sends it, then to every input when the
        /// target is the All button.
        /// </summary>
        private void chkBoxMute_Click(object sender, RoutedEventArgs e)
        {
            ChannelButton btncross = PopupInputBtn.PlacementTarget as ChannelButton;
            // IsChecked.Value throws if the checkbox is ever in its null state.
            btncross.Mute = chkBoxMute.IsChecked.Value;
            if (btncross.Mute)
            {
                SetOutputMute(btncross.Input);
            }
            else
            {
                SetOutputUnMute(btncross.Input);
            }

            if (btncross.ButtonType == ButtonType.All)
            {
                foreach (ChannelButton btn in LstChannelBtn)
                {
                    btn.Mute = chkBoxMute.IsChecked.Value;
                    if (btn.Mute)
                    {
                        SetOutputMute(btn.Input);
                    }
                    else
                    {
                        SetOutputUnMute(btn.Input);
                    }
                }
            }
           
           

        }

        /// <summary>
        /// Return parses the gain text with XmlConvert; the value is not clamped to 0..18.
        /// </summary>
        private void TxTGain_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                try
                {

                    ChannelButton btncross = PopupInputBtn.PlacementTarget as ChannelButton;
                    // Sets the button's gain directly and then moves the slider to match; no
                    // command is sent from this handler.
                    btncross.Gain_dB = XmlConvert.ToSingle(TxTGain.Text);
                    // A gain of 9 moves the slider to about 50.
                    SliderGain.Value = (5.5555553f*btncross.Gain_dB);

                }
                catch (Exception)
                {
                    MessageBox.Show("Invalid value");
                }
            }
        }

        /// <summary>
        /// Ignored while the popup is closed, so filling the slider in ShowPopupCrossBtn sends
        /// nothing.
        /// </summary>
        private void SliderGain_ValueChanged(object sender, RoutedEventArgs e)
        {
            if (PopupInputBtn.IsOpen)
            {
                ChannelButton btncross = PopupInputBtn.PlacementTarget as ChannelButton;
                // Slider 50 gives 18 * 50 / 100 = 9.0 dB.
                btncross.Gain_dB = (float)(GAIN_MAX_DB * SliderGain.Value / 100);
                TxTGain.Text = btncross.Gain_dB.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
                SetInputGaindB(btncross.Input, btncross.Gain_dB);

                // For the All button every input receives the same gain, sent as one command per
                // input.
                if (btncross.ButtonType == ButtonType.All)
                {
                    foreach (ChannelButton btn in LstChannelBtn)
                    {
                        btn.Gain_dB = (float)(GAIN_MAX_DB * SliderGain.Value / 100);
                        TxTGain.Text = btn.Gain_dB.ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
                        SetInputGaindB(btn.Input, btn.Gain_dB);    
                    }
                }


            }
        }

        private void TxTTitle_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void PopupChannel_Closed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Clears both check marks and ticks the one matching menutype; MouseEnter has no menu
        /// item, so it leaves both unchecked.
        /// </summary>
        void MenuInit()
        {
            Item_ButtonClick.IsChecked = false;
            Item_MouseButton.IsChecked = false;
            
            switch (menutype)
            {
                case MenuType.ButtonClick:
                    Item_ButtonClick.IsChecked = true;
                    break;
                case MenuType.MouseEnter:
                    break;
                case MenuType.RightMouseButton:
                    Item_MouseButton.IsChecked = true;
                    break;
                default:
                    break;
            }
            
        }

        /// <summary>
        /// Set the Level for the specified channel
        /// </summary>
        /// <param name="input">input</param>
        /// <param name="peak">peak</param>
        public void Peak(int input, int peak)
        {
            // Queues the update on the window's Dispatcher and returns at once, so callers on
            // other threads do not touch the controls directly.
            Dispatcher.BeginInvoke(new Action(() => ShowButtonPeak(input, peak)), new object[] { });
        }

        /// <summary>
        /// Runs on the UI thread via Peak; a number with no matching input changes nothing.
        /// </summary>
        public void ShowButtonPeak(int input, int peak)
        {
            foreach (var btn in LstChannelBtn.Cast<ChannelButton>().Where(btn => btn.Input == input))
            {
                btn.Peak = peak;
            }
        }

        /// <summary>
        /// Keeps the header row and left column scrolled in step with the body.
        /// </summary>
        private void ScrollViewerBody_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewerTop.ScrollToHorizontalOffset(e.HorizontalOffset);
            ScrollViewerLeft.ScrollToVerticalOffset(e.VerticalOffset);
        }

        private void SliderVolumeAll_ValueChanged(object sender, RoutedEventArgs e)
        {
        }

        private void TxTVolumeAll_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void chkBoxMuteAll_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Item_MuteAll_Click(object sender, RoutedEventArgs e)
        {
        }

        private void SliderVolumeMain_ValueChanged(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// Both menu handlers store the new mode and refresh the check marks.
        /// </summary>
        private void Item_ButtonClick_Click(object sender, RoutedEventArgs e)
        {
            menutype = MenuType.ButtonClick;
            MenuInit();
        }

        private void Item_MouseButton_Click(object sender, RoutedEventArgs e)
        {
            menutype = MenuType.RightMouseButton;
            MenuInit();
        }

        #region ChannelButton
        /// <summary>
        /// Single marks a per-input button; All marks the left master button, whose edits the
        /// handlers above repeat for every input.
        /// </summary>
        public enum ButtonType
        {
            Single = 0,
            All
        }
        #endregion
    }
}
