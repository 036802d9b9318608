/*
 * Code-behind for a WPF compressor dialog that holds bypass, attack, release, threshold, ratio,
 * gain and peak values as dependency properties. A change made in the dialog (the bypass click, or
 * a slider or text box bound to a property) runs that property's change callback, which raises
 * CoreEvent with a list of the dialog's Name, a "SetX" keyword and the new value as an
 * XML-formatted string. Values coming back from the core arrive through Execute, which sets the
 * same properties while bFromMaster is true so that the callbacks do not echo them back. Coerce
 * callbacks round each numeric value, and text boxes commit on Return after parsing and clamping
 * to their slider's range.
 */
using GUILink.Events;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace obtaTra.Dialogs.CompressorUI
{
    /// <summary>
    /// Interaction logic for CompressorUI.xaml
    /// </summary>
    public partial class CompressorUI : DialogWindow
    {
        /// <summary>
        /// Echo guard shared by Execute and every change callback: while true, property changes are
        /// applied silently instead of being sent as Set commands.
        /// </summary>
        bool bFromMaster = false;

        /// <summary>
        /// Only the Name argument is handed to the base dialog; outgoing commands later use the
        /// instance's Name as their first element.
        /// </summary>
        public CompressorUI(string Name, int ins)
            : base(Name)
        {
            InitializeComponent();
        }

        /// <summary>
        /// Commands[1] selects the response keyword and Commands[2] carries its value in XML number
        /// or boolean format; Commands[0] is not read here. An unknown keyword changes nothing.
        /// </summary>
        public override bool Execute(List<string> Commands)
        {
            bool bhandled = false;
            // Must be set before any property assignment below, otherwise each assignment would
            // trigger its callback and send a Set command straight back to the core.
            bFromMaster = true;

            switch (Commands[1])
            {
                // Both bypass responses drive the same isBypass property.
                case "RespDelayBypass":
                    this.isBypass = XmlConvert.ToBoolean(Commands[2]);
                    break;
                case "RespBypass":
                    this.isBypass = XmlConvert.ToBoolean(Commands[2]);
                    break;
                case "RespAttackTime":
                    this.dpAttackTime = XmlConvert.ToDouble(Commands[2]);
                    break;
                case "RespReleaseTime":
                    this.dpReleaseTime = XmlConvert.ToDouble(Commands[2]);
                    break;
                case "RespThreshold":
                    this.dpThreshold = XmlConvert.ToDouble(Commands[2]);
                    break;
                case "RespRatio":
                    this.dpRatio = XmlConvert.ToDouble(Commands[2]);
                    break;
                case "RespGain":
                    this.dpGain = XmlConvert.ToDouble(Commands[2]);
                    break;
                // The keyword is spelled "ResPeak" and must match exactly. The value is scaled
                // inversely onto 0..200: 0 gives 200, 16384 gives 200 - 0.5*200 = 100, and 32768
                // gives 0.
                case "ResPeak":
                    this.dpPeak = 200-(XmlConvert.ToDouble(Commands[2])/32768.0)*200;
                    break;

            }

            // Cleared so that later edits made in the dialog are reported to the core again.
            bFromMaster = false;
            return bhandled;
        }

        public override event EventHandler<GUIEventArgs> CoreEvent;
        /// <summary>
        /// Raises CoreEvent only when there is a subscriber, passing the parameter list through
        /// unchanged.
        /// </summary>
        protected override void OnCoreEvent(List<string> param)
        {
            if (CoreEvent != null)
            {
                CoreEvent(this, new GUIEventArgs(param));
            }
        }

        #region Bypass
        /// <summary>
        /// Toggling goes through the property, so OnChangeBypass sends the matching SetBypass
        /// command.
        /// </summary>
        private void B_Bypass_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.isBypass = !this.isBypass;
        }

        /// <summary>
        /// Defaults to false. WPF calls OnChangeBypass only when the value actually changes, so
        /// setting the current value again sends nothing.
        /// </summary>
        public static readonly DependencyProperty isBypassProperty =
            DependencyProperty.Register("isBypass", typeof(bool),
            typeof(CompressorUI), new UIPropertyMetadata(false, OnChangeBypass));

        public bool isBypass
        {
            get { return (bool)GetValue(isBypassProperty); }
            set { SetValue(isBypassProperty, value); }
        }

        /// <summary>
        /// Sends "true" or "false" as produced by XmlConvert.
        /// </summary>
        public static void OnChangeBypass(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CompressorUI c = d as CompressorUI;

            if (c != null && !c.bFromMaster)
                c.OnCoreEvent(new List<string>() { c.Name, "SetBypass", XmlConvert.ToString(c.isBypass) });
        }

        #endregion

        #region Attack Time

        /// <summary>
        /// Defaults to 0.01. Every assigned value passes through onAttackCoerceValue before it is
        /// stored.
        /// </summary>
        public static readonly DependencyProperty AttackTimeProperty =
           DependencyProperty.Register("dpAttackTime", typeof(double),
           typeof(CompressorUI), new UIPropertyMetadata(0.01, new PropertyChangedCallback(onAttackValueChange), new CoerceValueCallback(onAttackCoerceValue)));

        public double dpAttackTime
        {
            get { return (double)GetValue(AttackTimeProperty); }
            set { SetValue(AttackTimeProperty, value); }
        }

        /// <summary>
        /// Reads the property after coercion, so the rounded value is what gets sent, not the raw
        /// slider or text input.
        /// </summary>
        private static void onAttackValueChange(DependencyObject dob, DependencyPropertyChangedEventArgs args)
        {
            CompressorUI p = dob as CompressorUI;

            if (p != null && !p.bFromMaster)
                p.OnCoreEvent(new List<string>() { p.Name, "SetAttackTime", XmlConvert.ToString(p.dpAttackTime) });
        }

        /// <summary>
        /// Rounds to two decimals using Math.Round's default midpoint-to-even rule: 0.0149 becomes
        /// 0.01, and 0.125 becomes 0.12 rather than 0.13.
        /// </summary>
        private static object onAttackCoerceValue(DependencyObject sender, object value)
        {
            value = Math.Round((double)value, 2);

            return value;
        }

        /// <summary>
        /// Only Return commits. Text that fails to parse is replaced with the current property
        /// value and nothing is sent.
        /// </summary>
        private void TB_AttackTime_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TextBox tb = sender as TextBox;
                double inpdouble = 0;

                try { inpdouble = XmlConvert.ToDouble(tb.Text); }
                catch (FormatException) { tb.Text = XmlConvert.ToString(dpAttackTime); return; }

                // Keeps the typed value inside the slider's range. For example, with a range of
                // 0..1, an entry of 5 becomes 1.
                if (inpdouble < AttackTimeSlider.Minimum)
                    inpdouble = AttackTimeSlider.Minimum;
                else if (inpdouble > AttackTimeSlider.Maximum)
                    inpdouble = AttackTimeSlider.Maximum;

                // The clamped value is written back first so that UpdateSource pushes the
                // corrected text, not what was typed.
                tb.Text = XmlConvert.ToString(inpdouble);

                tb.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }

        #endregion

        #region Release Time
        /// <summary>
        /// Defaults to 50.0 and, like attack time, is rounded to two decimals by its coerce
        /// callback.
        /// </summary>
        public static readonly DependencyProperty dpReleaseTimeProperty =
          DependencyProperty.Register("dpReleaseTime", typeof(double),
          typeof(CompressorUI), new UIPropertyMetadata(50.0, new PropertyChangedCallback(onReleaseValueChange),
          new CoerceValueCallback(onReleaseCoerceValue)));

        public double dpReleaseTime
        {
            get { return (double)GetValue(dpReleaseTimeProperty); }
            set { SetValue(dpReleaseTimeProperty, value); }
        }

        /// <summary>
        /// Sends the coerced release time under the "SetReleaseTime" keyword.
        /// </summary>
        private static void onReleaseValueChange(DependencyObject dob, DependencyPropertyChangedEventArgs args)
        {
            CompressorUI p = dob as CompressorUI;

            if (p != null && !p.bFromMaster)
                p.OnCoreEvent(new List<string>() { p.Name, "SetReleaseTime", XmlConvert.ToString(p.dpReleaseTime) });
        }

        private static object onReleaseCoerceValue(DependencyObject sender, object value)
        {
            value = Math.Round((double)value, 2);

            return value;
        }

        /// <summary>
        /// Same Return, parse, clamp and push sequence as attack time, checked against
        /// ReleaseTimeSlider's limits.
        /// </summary>
        private void TB_ReleaseTime_KeyDown(object sender, KeyEventArgs e)
        {
            if ( e.Key == Key.Return )
            {
                TextBox tb = sender as TextBox;
                double inpdouble = 0;

                try { inpdouble = XmlConvert.ToDouble(tb.Text); }
                catch (FormatException) { tb.Text = XmlConvert.ToString(dpReleaseTime); return; }

                if (inpdouble < ReleaseTimeSlider.Minimum)
                    inpdouble = ReleaseTimeSlider.Minimum;
                else if (inpdouble > ReleaseTimeSlider.Maximum)
                    inpdouble = ReleaseTimeSlider.Maximum;

                tb.Text = XmlConvert.ToString(inpdouble);

                tb.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }
        #endregion

        #region Threshold

        /// <summary>
        /// Defaults to 0.0. The coerce callback rounds the threshold to a whole number.
        /// </summary>
        public static readonly DependencyProperty dpThresholdProperty =
          DependencyProperty.Register("dpThreshold", typeof(double),
          typeof(CompressorUI), new UIPropertyMetadata(0.0, new PropertyChangedCallback(onThresholdValueChange),
          new CoerceValueCallback(onThresholdCoerceValue)));

        public double dpThreshold
        {
            get { return (double)GetValue(dpThresholdProperty); }
            set { SetValue(dpThresholdProperty, value); }
        }

        /// <summary>
        /// Sends the rounded threshold under the "SetThreshold" keyword.
        /// </summary>
        private static void onThresholdValueChange(DependencyObject dob, DependencyPropertyChangedEventArgs args)
        {
            CompressorUI p = dob as CompressorUI;

            if (p != null && !p.bFromMaster)
                p.OnCoreEvent(new List<string>() { p.Name, "SetThreshold", XmlConvert.ToString(p.dpThreshold) });
        }

        /// <summary>
        /// Rounding to zero decimals also rounds midpoints to even, so 2.5 becomes 2 and 3.5
        /// becomes 4.
        /// </summary>
        private static object onThresholdCoerceValue(DependencyObject sender, object value)
        {
            value = Math.Round((double)value, 0);

            return value;
        }

        /// <summary>
        /// Entries outside ThresholdSlider's range are clamped before being committed; an
        /// unparsable entry restores the current threshold.
        /// </summary>
        private void TB_Threshold_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TextBox tb = sender as TextBox;
                double inpdouble = 0;

                try { inpdouble = XmlConvert.ToDouble(tb.Text); }
                catch (FormatException) { tb.Text = XmlConvert.ToString(dpThreshold); return; }

                if (inpdouble < ThresholdSlider.Minimum)
                    inpdouble = ThresholdSlider.Minimum;
                else if (inpdouble > ThresholdSlider.Maximum)
                    inpdouble = ThresholdSlider.Maximum;

                tb.Text = XmlConvert.ToString(inpdouble);

                tb.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }

        #endregion

        #region Ratio

        /// <summary>
        /// Defaults to 1.0 and is coerced to whole numbers, so a fractional ratio such as 2.4 is
        /// stored and sent as 2.
        /// </summary>
        public static readonly DependencyProperty dpRatioProperty =
          DependencyProperty.Register("dpRatio", typeof(double),
          typeof(CompressorUI), new UIPropertyMetadata(1.0, new PropertyChangedCallback(onRatioValueChange),
          new CoerceValueCallback(onRatioCoerceValue)));

        public double dpRatio
        {
            get { return (double)GetValue(dpRatioProperty); }
            set { SetValue(dpRatioProperty, value); }
        }

        /// <summary>
        /// Sends the rounded ratio under the "SetRatio" keyword.
        /// </summary>
        private static void onRatioValueChange(DependencyObject dob, DependencyPropertyChangedEventArgs args)
        {
            CompressorUI p = dob as CompressorUI;

            if (p != null && !p.bFromMaster)
                p.OnCoreEvent(new List<string>() { p.Name, "SetRatio", XmlConvert.ToString(p.dpRatio) });
        }

        private static object onRatioCoerceValue(DependencyObject sender, object value)
        {
            value = Math.Round((double)value, 0);

            return value;
        }

        /// <summary>
        /// Clamped to RatioSlider's range, then rounded again by the coerce callback when the
        /// binding writes it.
        /// </summary>
        private void TB_Ratio_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TextBox tb = sender as TextBox;
                double inpdouble = 0;

                try { inpdouble = XmlConvert.ToDouble(tb.Text); }
                catch (FormatException) { tb.Text = XmlConvert.ToString(dpRatio); return; }

                if (inpdouble < RatioSlider.Minimum)
                    inpdouble = RatioSlider.Minimum;
                else if (inpdouble > RatioSlider.Maximum)
                    inpdouble = RatioSlider.Maximum;

                tb.Text = XmlConvert.ToString(inpdouble);

                tb.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }

        #endregion

        #region Gain
        /// <summary>
        /// Defaults to 0.0 and is coerced to whole numbers like threshold and ratio.
        /// </summary>
        public static readonly DependencyProperty dpGainProperty =
          DependencyProperty.Register("dpGain", typeof(double),
          typeof(CompressorUI), new UIPropertyMetadata(0.0, new PropertyChangedCallback(onGainValueChange),
          new CoerceValueCallback(onGainCoerceValue)));

        public double dpGain
        {
            get { return (double)GetValue(dpGainProperty); }
            set { SetValue(dpGainProperty, value); }
        }

        /// <summary>
        /// Sends the rounded gain under the "SetGain" keyword.
        /// </summary>
        private static void onGainValueChange(DependencyObject dob, DependencyPropertyChangedEventArgs args)
        {
            CompressorUI p = dob as CompressorUI;

            if (p != null && !p.bFromMaster)
                p.OnCoreEvent(new List<string>() { p.Name, "SetGain", XmlConvert.ToString(p.dpGain) });
        }

        private static object onGainCoerceValue(DependencyObject sender, object value)
        {
            value = Math.Round((double)value, 0);

            return value;
        }

        /// <summary>
        /// Same commit sequence, checked against GainSlider's limits.
        /// </summary>
        private void TB_Gain_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TextBox tb = sender as TextBox;
                double inpdouble = 0;

                try { inpdouble = XmlConvert.ToDouble(tb.Text); }
                catch (FormatException) { tb.Text = XmlConvert.ToString(dpGain); return; }

                if (inpdouble < GainSlider.Minimum)
                    inpdouble = GainSlider.Minimum;
                else if (inpdouble > GainSlider.Maximum)
                    inpdouble = GainSlider.Maximum;

                tb.Text = XmlConvert.ToString(inpdouble);

                tb.GetBindingExpression(TextBox.TextProperty).UpdateSource();
            }
        }
        #endregion

        #region Peak 
        /// <summary>
        /// Has no change or coerce callback, so setting it never sends a command. It is written
        /// only by the "ResPeak" branch of Execute, already scaled to 0..200.
        /// </summary>
        public static readonly DependencyProperty dpPeakProperty =
          DependencyProperty.Register("dpPeak", typeof(double),
          typeof(CompressorUI), new UIPropertyMetadata(0.0));

        public double dpPeak
        {
            get { return (double)GetValue(dpPeakProperty); }
            set { SetValue(dpPeakProperty, value);}
        }

        #endregion
    }
}
