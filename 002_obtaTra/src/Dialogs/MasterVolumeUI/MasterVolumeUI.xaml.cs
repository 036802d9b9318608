/*
 * Shows a master volume panel whose slider, mute button and peak meter bind to this window itself.
 * User changes to Volume and clicks on the mute area go out through CoreEvent as SetVolume or
 * SetMute commands, each led by the unit name. Execute applies the RespVolumeSet, RespVolumeMute
 * and ResSetPeak replies to the same state without sending them out again. Peak replies are
 * reduced to the single largest value, which is scaled by the current volume into dPeak.
 * Level2dBConverter and MyTickBar turn the 0..100 slider scale into decibel text for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Xml;

namespace obtaTra.Dialogs.MasterVolumeUI
{
    public partial class MasterVolumeUI : DialogWindow, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Backing value for Volume on the 0..100 slider scale; ResSetPeaks also reads it to scale
        /// the peak meter.
        /// </summary>
        float volume = 0.0f;
        bool mute = false;

        public MasterVolumeUI(string Name, int ins) : base(Name)
        {
            InitializeComponent();

            this.Background = System.Windows.Media.Brushes.DarkGray;
            // Binding the window to itself lets the XAML bindings find Volume, MuteState and dPeak
            // on this class.
            this.DataContext = this;

            // 193.0 is the same value ResSetPeaks produces when every peak is zero.
            dPeak = 193.0;
        }

        /// <summary>
        /// Commands[1] selects the reply and Commands[2] carries its value, parsed in the
        /// culture-independent XML format. A list that is too short throws on indexing, and an
        /// unknown name leaves the result false.
        /// </summary>
        public override bool Execute(List<string> Commands)
        {
            bool ResVal = false;
            string CommandName = Commands[1];

            switch (CommandName)
            {
                case "RespVolumeSet":
                    // The server value 0..1 is scaled to 0..100, e.g. 0.25 gives 25. It is stored
                    // without sending SetVolume back. Only ResSetPeak can return true.
                    SetVolumeResp(XmlConvert.ToSingle(Commands[2]) * 100.0f);
                    break;
                case "RespVolumeMute":
                    SetMuteResp(XmlConvert.ToBoolean(Commands[2]));
                    break;

                case "ResSetPeak":
                    ResVal = ResSetPeaks(Commands);
                    break;
            }

            return ResVal;
        }

        public override event EventHandler<GUILink.Events.GUIEventArgs> CoreEvent;

        /// <summary>
        /// Wraps the list in GUIEventArgs for CoreEvent subscribers; with none attached, the
        /// command is dropped.
        /// </summary>
        protected override void OnCoreEvent(List<string> param)
        {
            if (CoreEvent != null)
            {
                CoreEvent(this, new GUILink.Events.GUIEventArgs(param));
            }
        }

        //DataBinding Props für Slider

        public float Volume
        {
            get { return volume; }
            set 
            { 
                volume = value;
                // Every set sends a command. Server responses bypass this setter. 25
                // goes out as "0.25".
                OnCoreEvent(new List<string> { base.UnitName, "SetVolume", XmlConvert.ToString((double)volume / 100) });
                NotifyPropertyChanged("Volume");
            }
        }

        public bool MuteState
        {
            get { return mute; }
            // Only raises the change notification; SetMute is sent by the click handler, so
            // replies routed through SetMuteResp are not sent out again.
            set
            {
                mute = value;
                NotifyPropertyChanged("MuteState");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (propertyName != null && PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Writes the field and then notifies, so the bound slider moves to the reply value; the
        /// argument is already on the 0..100 scale.
        /// </summary>
        private void SetVolumeResp(float volume)
        {
            this.volume = volume;
            NotifyPropertyChanged("Volume");
        }

        private void SetMuteResp(bool mute)
        {
            MuteState = mute;
        }

        /// <summary>
        /// Registered as a dependency property, so bound elements follow each new peak value. The
        /// 0.0 default is overwritten with 193.0 by the constructor.
        /// </summary>
        public static readonly DependencyProperty dPeakProperty =
  DependencyProperty.Register("dPeak", typeof(double),
  typeof(MasterVolumeUI),
  new UIPropertyMetadata(0.0));

        public double dPeak
        {
            get { return (double)GetValue(dPeakProperty); }
            set { SetValue(dPeakProperty, value); }
        }

        /// <summary>
        /// Maps true to Visible and false to Collapsed; values that are not bool pass through
        /// unchanged.
        /// </summary>
        public class BooleanToVisibilityConverter : System.Windows.Data.IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                if (value is bool)
                    return ((bool)value) ? Visibility.Visible : Visibility.Collapsed;
                else
                    return value;
            }

            /// <summary>
            /// Visible gives true and anything else gives false. A non-null parameter must be a
            /// boxed bool; true inverts the result.
            /// </summary>
            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                bool result = ((value is Visibility) && (((Visibility)value) == Visibility.Visible));

                if (parameter != null)
                    if ((bool)parameter)
                        result = !result;

                return result;
            }
        }

        /// <summary>
        /// Values from index 2 come in pairs, read as left and right peaks, and the loop stops
        /// before an unpaired last value. The largest value of all pairs is mapped into dPeak. The
        /// method always returns true, so Execute reports true for this reply.
        /// </summary>
        private bool ResSetPeaks(List<string> command)
        {
            double dMax = 0.0;
            double dMaxFinal = 0.0;
            if (command.Count != 0)
            {
                for (int iCnt = 2; iCnt < (command.Count - 1); iCnt += 2)
                {
                    double dPeakLeft = XmlConvert.ToDouble(command[iCnt]);
                    dMax = XmlConvert.ToDouble(command[iCnt + 1]);

                    dMax = Math.Max(dPeakLeft, dMax);

                    if (dMax > dMaxFinal)
                    {
                        dMaxFinal = dMax;
                    }
                }

                // Example: a largest peak of 16384 with Volume 50 gives 193 - (0.5 * 193 * 0.5) =
                // 144.75. A zero peak or zero volume leaves 193, and larger peaks or volumes give
                // smaller values.
                dPeak = 193.0 - ((dMaxFinal / 32768.0) * 193.0 * (double)(Volume / 100.0));
            }
            return true;
        }

        /// <summary>
        /// Flips MuteState and sends the new state as SetMute "true" or "false", so each click
        /// changes the display and also asks the server to follow.
        /// </summary>
        private void B_Mute_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

                if (MuteState == true)
                {
                    MuteState = false;
                    OnCoreEvent(new List<string> { base.UnitName, "SetMute", "false" });
                }
                else
                {
                    MuteState = true;
                    OnCoreEvent(new List<string> { base.UnitName, "SetMute", "true" });
                }

        }
    }

    public class MyTickBar : TickBar
    {
        /// <summary>
        /// Draws one dB text label per tick, in 8-point black Verdana, at x 0 and y equal to the
        /// tick value plus 5.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            var size = new Size(ActualWidth, ActualHeight);

            int ticksnum = this.Ticks.Count;
            if (((this.Maximum - this.Minimum) % this.TickFrequency) == 0)
            {
                ticksnum -= 1;
            }

            FormattedText MyText = null;

            double Minimum = this.Maximum;
            double Maximum = this.Minimum;

            for (int i = 0; i <= this.Ticks.Count - 1; i++)
            {
                double val;

                // 20*log10 is undefined at zero, so zero and negative ticks are labeled -60 dB.
                if (Ticks[i] <= 0.0)
                {
                    val = -60.0;
                }
                else
                {
                    // Ticks are read on the 0..100 scale. For example, 50 gives 20 * log10(0.5) ≈
                    // -6.02, which Convert.ToInt32 rounds to "-6 dB", and 100 gives "0 dB".
                    val = (20.0 * Math.Log10((Ticks[i] / 100.0)));
                }

                double tickStart = 1 * Ticks[i] + 5;
                MyText = new FormattedText(System.Convert.ToString((Convert.ToInt32(val)), 10) + " dB", System.Globalization.CultureInfo.GetCultureInfo("de-DE"), FlowDirection.LeftToRight, new Typeface("Verdana"), 8, Brushes.Black);


                dc.DrawText(MyText, new Point(0, tickStart));
            }
        }
    }

    /// <summary>
    /// Turns a float level on the 0..100 scale into a dB value for display.
    /// </summary>
    public class Level2dBConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is float)
            {
                // The 0.000001 offset keeps the log finite at zero. For example, 0 gives -120 dB,
                // which is clamped to -60; 10 gives about -20; values above 100 clamp to 0. Inputs
                // that are not float give 0.0f.
                float dB = (float)((20) * Math.Log((((float)value / 100.0) + 0.000001), 10));

                if (dB < -60)
                {
                    dB = -60;
                }

                if (dB > 0)
                {
                    dB = 0;
                }
                
                return dB;
            }
            return 0.0f;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is float)
            {
                // Returns 10^(dB/20) as a ratio, so -20 gives 0.1 and 0 gives 1.
                return ((float)Math.Pow(10, ((float)value / 20.0)));
            }
            else
                return 0.0f;
        }
    }
}
