/*
 * Provides a delay-effect dialog with four dependency properties: delay, feedback, wet/dry mix and
 * bypass. It also supplies converters and validation rules for its input fields. When the user
 * changes a property, its change callback raises CoreEvent with three strings: the window name, a
 * Set command and a culture-independent value. Incoming Resp commands go through Execute, which
 * sets the matching property while bFromMaster is true so the callbacks stay silent and nothing is
 * echoed back. Delay is stored as the base-10 logarithm of the delay time and is exponentiated
 * only when sent or displayed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml;
using GUILink.Events;

namespace obtaTra.Dialogs.DelayUI
{
    /// <summary>
    /// Interaction logic for DelayUI.xaml
    /// </summary>
    public partial class DelayUI : DialogWindow
    {
        /// <summary>
        /// True only while Execute is applying a received value; the four change callbacks test it
        /// so that such updates are not sent back out as new Set commands.
        /// </summary>
        private bool bFromMaster;
        ///**********  Dependency Properties ***********
        public static readonly DependencyProperty isBypassProperty =
                DependencyProperty.Register("isBypass", typeof(bool), typeof(DelayUI),
                        new UIPropertyMetadata(false, OnChangeBypass));
        public bool isBypass
        {
            get { return (bool)GetValue(isBypassProperty); }
            set { SetValue(isBypassProperty, value); }
        }
        /// <summary>
        /// The property system calls this only when the stored value actually changes; XmlConvert
        /// writes the flag as "true" or "false" whatever the UI culture is.
        /// </summary>
        public static void OnChangeBypass(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DelayUI vc = d as DelayUI;
            if (vc != null && vc.bFromMaster == false)
            {
                vc.OnCoreEvent(new List<string>() { vc.Name, "SetDelayBypass", XmlConvert.ToString(vc.isBypass) });
            }
        }

        public static readonly DependencyProperty FeedbackProperty =
                DependencyProperty.Register("Feedback", typeof(double), typeof(DelayUI),
                        new UIPropertyMetadata(0.0, onChangeFeedback));
        public double Feedback
        {
            get { return (double)GetValue(FeedbackProperty); }
            set { SetValue(FeedbackProperty, value); }
        }
        public static void onChangeFeedback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DelayUI vc = d as DelayUI;
            if (vc != null && vc.bFromMaster == false)
            {
                vc.OnCoreEvent(new List<string>() { vc.Name, "SetFeedback", XmlConvert.ToString(vc.Feedback) });
            }
        }

        public static readonly DependencyProperty DelayProperty =
                DependencyProperty.Register("Delay", typeof(double), typeof(DelayUI),
                        new UIPropertyMetadata(0.0, onChangeDelay));
        public double Delay
        {
            get { return (double)GetValue(DelayProperty); }
            set { SetValue(DelayProperty, value); }
        }
        public static void onChangeDelay(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DelayUI vc = d as DelayUI;
            if (vc != null && vc.bFromMaster == false)
            {
                // Delay holds log10 of the time, so the command carries 10^Delay; for example
                // Delay 2.5 sends about 316.23, the inverse of the Math.Log10 applied in Execute.
                vc.OnCoreEvent(new List<string>() { vc.Name, "SetDelayTime", XmlConvert.ToString(Math.Pow(10.0, vc.Delay)) });
            }
        }

        public static readonly DependencyProperty WetDryProperty =
                DependencyProperty.Register("WetDry", typeof(double), typeof(DelayUI),
                        new UIPropertyMetadata(0.0, onChangeWetDry));
        public double WetDry
        {
            get { return (double)GetValue(WetDryProperty); }
            set { SetValue(WetDryProperty, value); }
        }
        public static void onChangeWetDry(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DelayUI vc = d as DelayUI;
            if (vc != null && vc.bFromMaster == false)
            {
                vc.OnCoreEvent(new List<string>() { vc.Name, "SetWetDryMix", XmlConvert.ToString(vc.WetDry) });
            }
        }
        //**********   endOfProperties  ***********
        public DelayUI(string Name, int Inputs) : base(Name)
        {
            InitializeComponent();
            bFromMaster = false;
        }

        /// <summary>
        /// Expects Commands[1] to name a response and Commands[2] to hold its value; lists of two
        /// or fewer entries and unknown commands both return false.
        /// </summary>
        public override bool Execute(List<string> Commands)
        {
            bool handled = true;
            if (Commands.Count <=2) return false;
            switch (Commands[1])
            {
                case "RespDelayTime":
                    // Raising the flag around the assignment keeps onChangeDelay from turning the
                    // response into another SetDelayTime, and every case below uses the same
                    // bracket; a received 1000 becomes Delay 3.
                    bFromMaster = true;
                    Delay = Math.Log10(XmlConvert.ToDouble(Commands[2]));
                    bFromMaster = false;
                    break;
                case "RespFeedback":
                    bFromMaster = true;
                    Feedback = XmlConvert.ToDouble(Commands[2]);
                    bFromMaster = false;
                    break;
                case "RespWetDryMix":
                    bFromMaster = true;
                    WetDry = XmlConvert.ToDouble(Commands[2]);
                    bFromMaster = false;
                    break;
                case "RespDelayBypass":
                    bFromMaster = true;
                    isBypass = XmlConvert.ToBoolean(Commands[2]);
                    bFromMaster = false;
                    break;
                default:
                    handled = false;
                    break;
            }
            return handled;
        }

        public override event EventHandler<GUIEventArgs> CoreEvent;
        /// <summary>
        /// Raises CoreEvent with the given list only when a handler is attached.
        /// </summary>
        protected override void OnCoreEvent(List<string> param)
        {
            if (CoreEvent != null)
                CoreEvent(this, new GUIEventArgs(param));
        }

        private void B_Bypass_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Toggling goes through the property, so OnChangeBypass reports the new state with
            // SetDelayBypass.
            isBypass = !isBypass;
        }
    }

    //
    // ***************   Converter Classes    ***************
    //
    [ValueConversion(typeof(double), typeof(double))]
    public class DelaytoMillisecondsConverter : IValueConverter
    {
        /// <summary>
        /// Turns the logarithmic Delay into milliseconds for display: 2 shows as 100 and 3 as 1000,
        /// while zero or negative values show as 0 rather than 10^0.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((double)value > 0.0) return (double)Math.Pow(10.0, (double)value);
            return (double)0.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double result;
            // Parses the typed milliseconds with the current culture and returns their log10, so
            // 250 becomes about 2.398; text that does not parse yields UnsetValue, so no value is
            // written back to the source.
            if (double.TryParse(value as string, out result))
            {
                result = Math.Log10((double)result);
                return (double)result;
            }
            return DependencyProperty.UnsetValue;
        }
    }

    // speed of sound = 343 m/s, time = dist / speed
    // delay time in ms = 10^delay --> dist/m = 10^delay * 0.343
    // convert back
    // --> log10(dist/m / 0.343) = delay
    [ValueConversion(typeof(double), typeof(double))]
    public class DelaytoMeterConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double result = 0.0;
            // Delay 3 (1000 ms) shows as 343 m; non-positive delays show as 0 m.
            if ((double)value > 0.0)
                result = 0.343 * Math.Pow(10.0, (double)value);
            else
                result = 0.0;
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double distCm;
            if (double.TryParse(value as string, out distCm))
            {
                // Dividing by 343 and multiplying by 1000 equals dividing by 0.343, so 343 m maps
                // back to log10(1000) = 3, matching Convert.
                distCm = Math.Log10(distCm / 343 * 1000.0);
                return (double)distCm;
            }
            return DependencyProperty.UnsetValue;
        }
    }

    /// <summary>
    /// Accepts text that parses with the current culture to a number from 0 to 5000 inclusive; text
    /// that does not parse fails with the format message.
    /// </summary>
    class DelayRangeRule : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            double result = 0.0;

            try
            {
                result = double.Parse(value.ToString());
            }
            catch (FormatException)
            {
                return new ValidationResult(false, "Value is not a valid value.");
            }

            if (result > 5000.0 || result < 0.0)
                return new ValidationResult(false, "Only Values between 10 and 5000 are allowed");

            return ValidationResult.ValidResult;
        }
    }

    /// <summary>
    /// Same parse-and-range check as DelayRangeRule, with an inclusive upper bound of
    /// 1700.0000000000002 that is also formatted into the failure message.
    /// </summary>
    class MeterRangeRule : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            double result = 0.0;

            try
            {
                result = double.Parse(value.ToString());
            }
            catch (FormatException)
            {
                return new ValidationResult(false, "Value is not a valid value.");
            }

            if (result > 1700.0000000000002 || result < 0.0)
                return new ValidationResult(false, "Only Values between 0 and " + (1700.0000000000002).ToString() + " are allowed");

            return ValidationResult.ValidResult;
        }
    }

    /// <summary>
    /// Same check with an inclusive range of 0 to 100.
    /// </summary>
    class ProzentRangeRule : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            double result = 0.0;

            try
            {
                result = double.Parse(value.ToString());
            }
            catch (FormatException)
            {
                return new ValidationResult(false, "Value is not a valid value.");
            }

            if (result > 100.0 || result < 0.0)
                return new ValidationResult(false, "Only Values between 0 and 100 are allowed");

            return ValidationResult.ValidResult;
        }
    }
    /// <summary>
    /// Same check with an inclusive range of 0 to 1.
    /// </summary>
    class WetDryRangeRule : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            double result = 0.0;

            try
            {
                result = double.Parse(value.ToString());
            }
            catch (FormatException)
            {
                return new ValidationResult(false, "Value is not a valid value.");
            }

            if (result > 1.0 || result < 0.0)
                return new ValidationResult(false, "Only Values between 0 and 1 are allowed");

            return ValidationResult.ValidResult;
        }
    }
}
