/*
 * Shows a graphic equalizer whose band count, gains and bypass state are driven by string commands
 * from the core and reported back through CoreEvent. Execute handles the responses: a design
 * response rebuilds the band sliders, a set response moves one slider, and a bypass response
 * changes isBypass. User actions go out as lists of unit name, command and arguments: a band gain
 * when its slider is released or reset, and the bypass state when isBypass changes. The
 * bFromMaster flag keeps a bypass value that came from the core from being sent back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using GUILink.Events;

namespace obtaTra.Dialogs.EqualizerUI
{
    public partial class EqualizerUI : DialogWindow
    {
        /// <summary>
        /// Defaults to false. OnChangeBypass runs on every actual change, whether it comes from the
        /// UI toggle or from Execute.
        /// </summary>
        public static readonly DependencyProperty isBypassProperty = DependencyProperty.Register("isBypass", typeof(bool), typeof(EqualizerUI), new UIPropertyMetadata(false, OnChangeBypass));

        public const int GAIN_MIN = -15;
        public const int GAIN_MAX = 15;

        /// <summary>
        /// True only while Execute applies a bypass value from the core, because the property
        /// callback runs synchronously inside that assignment.
        /// </summary>
        private bool bFromMaster;

        private double slidertop;

        /// <summary>
        /// Band labels. Each array's length equals the matching EQ_BandType value, since Paint_Band
        /// indexes it up to that count.
        /// </summary>
        string[] Freq_Thirtyone = new string[] { "10", "25", "32", "40", "50", "63", "80", "100", "125", "160", "200", "250", "315", "400", "500", "630", "800", "1k", "1k25", "1k6", "2k", "2k5", "3k15", "4k", "5k", "6k3", "8k", "10k", "12k5", "16k", "20k" }; 

        string[] Freq_Fifteen = new string[] { "25",     "40",   "63",  "100",  "160",  "250",  "400",  "630",  "1k",  "1k6", "2k5",    "4k", "6k3",  "10k",  "16k" };

        string[] Freq_Ten = new string[] { "32", "63",    "125", "250",  "500",  "1k",   "2k",   "4k",   "8k",  "16k"};

        string[] Freq_Three = new string[] { "125",       "1k",   "8k"}; 


        /// <summary>
        /// One band strip. The slider updates the shown gain while it moves, and the gain is sent
        /// to the core only on mouse release or reset. The band index is read back from the control
        /// name set by Paint_Band.
        /// </summary>
        public class EQBand : ucBand
        {
            private EqualizerUI parent;
            private int band;
            private float gain;
            private string captionfreq = "";

            public EQBand(EqualizerUI self)
            {
                parent = self;
                sliderBand.ValueChanged += new RoutedPropertyChangedEventHandler<double>(sliderBand_ValueChanged);
                sliderBand.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(sliderBand_PreviewMouseLeftButtonUp);
                ResetBtn.MouseLeftButtonUp += new MouseButtonEventHandler(ResetBtn_PreviewMouseLeftButtonUp);

                // Each new band copies its slider and band geometry into the parent, so the last
                // band created decides these values.
                parent.SliderHeight = sliderBand.Height;
                parent.SliderTop = sliderBand.Margin.Top;
                parent.BandHeight = Height;
            }


            private void ResetBtn_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
            {
                sliderBand.Value = 0;

                // Strips the five-character band_ prefix; for example, band_12 gives 12.
                int i = XmlConvert.ToInt32(this.Name.Remove(0, 5));

                parent.SetEQBand(i, 0);
            }

            private void sliderBand_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
            {
                Gain = (float)sliderBand.Value;
                int i = XmlConvert.ToInt32(this.Name.Remove(0, 5));
                parent.SetEQBand(i, Gain);
            }

            private void sliderBand_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
            {
                Gain = (float) sliderBand.Value;
            }

            public int Band
            {
                get { return band; }
                set { band = value; }
            }

            public float Gain
            {
                get { return gain; }
                set
                {
                    gain = value;
                    // Shows one decimal in the box and two in the tooltip. For example, gain 2.5
                    // at 1k gives 2.5 and 1k Hz - Gain 2.50 dB.
                    TxTGain.Text = gain.ToString("0.0", CultureInfo.InvariantCulture);

                    ToolTip = CaptionFreq + " Hz - Gain " + gain.ToString("0.00", CultureInfo.InvariantCulture) + " dB";
                }
            }

            public string CaptionFreq
            {
                get { return captionfreq; }
                set
                {
                    captionfreq = value;
                    TxTFrequenz.Text = captionfreq;
                }
            }
        }

        /// <summary>
        /// Each value is the band count, so casting to int gives the number of sliders, and
        /// SetEQDesignResp maps a count back to a type.
        /// </summary>
        public enum EQ_BandType
        {
            Thirtyone=31,
            Fifteen=15,
            Ten=10,
            Three=3
        }

        EQ_BandType eq_bandtype = EQ_BandType.Thirtyone;

        double bandheight = 125;
        double bandwidth = 33;

        double sliderheight = 100;



        public EqualizerUI(string Name)
            : base(Name)
        {
            InitializeComponent();

            Background = Brushes.DarkGray;

            bFromMaster = false;
        }

        /// <summary>
        /// Commands[1] names the response and later entries hold its arguments in XmlConvert form.
        /// Unknown names are ignored, and the result stays false on every path.
        /// </summary>
        public override bool Execute(List<string> Commands)
        {
            bool ret = false;

            switch (Commands[1])
            {
                case "RespEQBypass":                  
                    {
                        // The flag is raised around the assignment so OnChangeBypass does not echo
                        // the core's value back as SetBypass.
                        bFromMaster = true;
                        isBypass = XmlConvert.ToBoolean(Commands[2]);
                        bFromMaster = false;
                    }
                    break;
                case "RespEQDesign":
                    {
                        SetEQDesignResp(XmlConvert.ToInt32(Commands[2]));
                    }
                    break;
                case "RespEQSet":
                    {
                        SetEQBandResp(XmlConvert.ToInt32(Commands[2]), XmlConvert.ToSingle(Commands[3]));
                    }
                    break;
            }

            return ret;
        }

        public override event EventHandler<GUIEventArgs> CoreEvent;

        protected override void OnCoreEvent(List<string> param)
        {
            if (CoreEvent != null)
                CoreEvent(this, new GUIEventArgs(param));
        }

        public bool isBypass
        {
            get { return (bool)GetValue(isBypassProperty); }
            set { SetValue(isBypassProperty, value); }
        }

         /// <summary>
         /// Sends SetBypass with the new value as true or false, unless the change came from
         /// Execute.
         /// </summary>
         public static void OnChangeBypass(DependencyObject d, DependencyPropertyChangedEventArgs e)
         {
            var myControl = d as EqualizerUI;

            if (myControl != null)
                if (!myControl.bFromMaster)
                    myControl.OnCoreEvent(new List<string> { myControl.UnitName , "SetBypass", XmlConvert.ToString(myControl.isBypass) });             
         }

        public EQ_BandType EQBandType
        {
            get { return eq_bandtype; }
            set { eq_bandtype = value; }
        }

        private double BandHeight
        {
            get { return bandheight; }
            set { bandheight = value; }
        }

        private double BandWidth
        {
            get { return bandwidth; }
            set { bandwidth = value; }
        }

        private double SliderTop
        {
            get { return slidertop; }
            set { slidertop = value; }
        }

        private double SliderHeight
        {
            get { return sliderheight; }
            set { sliderheight = value; }
        }

        /// <summary>
        /// Rebuilds all bands from scratch, so earlier gains are lost and every band starts at 0
        /// until the core sends RespEQSet values. SizeToContent.Width then lets the window width
        /// follow the new content.
        /// </summary>
        private void Paint_Band()
        {
            string[] freqstr = new string[0];
            
            double ydiff = BandHeight;
            double xdiff = BandWidth;

            LayoutRoot.Children.Clear();

            switch (EQBandType)
            {
                case EQ_BandType.Thirtyone:
                    freqstr = Freq_Thirtyone;
                    break;
                case EQ_BandType.Fifteen:
                    freqstr = Freq_Fifteen;                
                    break;
                case EQ_BandType.Ten:
                    freqstr = Freq_Ten;
                    break;
                case EQ_BandType.Three:
                    freqstr = Freq_Three;
                    break;
            }

            EQBand tempband = new EQBand(this);

            for (int i = 0; i < (int)EQBandType; i++)
            {
                EQBand band = new EQBand(this);
                band.Name = "band_" + i;
                band.Band = i;
                band.CaptionFreq = freqstr[i];
                band.Gain = 0;

                LayoutRoot.Children.Add(band);
            }
            LayoutRoot.UpdateLayout();

            ParamEQWindow.SizeToContent = SizeToContent.Width;
        }


        public void SetEQBand(int band, float gain)
        {
            // The band index and gain are written with XmlConvert so the text does not depend on
            // the current culture.
            OnCoreEvent(new List<string> { UnitName, "SetEQBand", XmlConvert.ToString(band), XmlConvert.ToString(gain) });
        }

        private void SetEQDesignResp(int baender)
        {
            // Counts other than 31, 15, 10 and 3 leave the current layout unchanged.
            switch (baender)
            {
                case 31:
                    EQBandType = EQ_BandType.Thirtyone;
                    Paint_Band();
                    break;
                case 15:
                    EQBandType = EQ_BandType.Fifteen;
                    Paint_Band();
                    break;
                case 10:
                    EQBandType = EQ_BandType.Ten;
                    Paint_Band();
                    break;
                case 3:
                    EQBandType = EQ_BandType.Three;
                    Paint_Band();
                    break;

            }
        }

        private void SetEQBandResp(int band, float value)
        {
            string bandname = "band_" + XmlConvert.ToString(band);

            // Every child of LayoutRoot is an EQBand because Paint_Band adds nothing else. Setting
            // the slider fires ValueChanged but not the mouse-up handler, so the value is not sent
            // back to the core.
            foreach (EQBand b in LayoutRoot.Children)
            {
                if (b.Name == bandname)
                {
                    b.Gain = value;
                    b.sliderBand.Value = value;                
                }
            }
        }


        private void B_Bypass_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // bFromMaster is false here, so the toggle reaches the core through OnChangeBypass.
            isBypass = !isBypass;
        }

        private void ResetBtn_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

            // Sends one SetEQBand per band, each with gain 0.
            foreach (EQBand b in LayoutRoot.Children)
            {
                b.sliderBand.Value = 0;
                SetEQBand(b.Band, 0);
            }
        }
    }
}
