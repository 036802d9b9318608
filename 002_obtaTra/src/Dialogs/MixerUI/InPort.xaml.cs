/*
 * Builds the port lists for a mixer view. TheOutPorts creates numbered outputs, gives each a frame
 * color from a fixed cycle and listens to each one's PropertyChanged event. An OutPort raises
 * ["Mute", value] or ["Volume", value] when the matching dependency property changes, and the
 * collection forwards it through OutPortPropertiesChanged with the port name put in front.
 * TheInPorts only creates named inputs, and db_Value_to_String_Converter maps linear slider values
 * to dB and back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using System.Xml;

namespace obtaTra.Dialogs.MixerUI
{
    public class TheInPorts : ObservableCollection<InPort>
    {
        public void AddInPort(string sPort)
        {
            InPort inp = new InPort(sPort);
            this.Add(inp);
        }

        /// <summary>
        /// Appends inputs named "In 1" to "In n" after any already present; a count of zero or less
        /// adds nothing.
        /// </summary>
        public void SetCountInputs(int cIns)
        {
            for (int iIn = 1; iIn <= cIns; iIn++)
            {
                AddInPort("In " + iIn.ToString());
            }
        }
    }

    public class OutPortEventArgs : EventArgs
    {
        public List<string> Params { get; private set; }

        public OutPortEventArgs(List<string> Params)
        {
            this.Params = Params;
        }
    }
    
    public class OutPort : DependencyObject
    {
        /// <summary>
        /// Ports start muted. Since the callback skips the default, no Mute command is raised at
        /// creation, only on a later change.
        /// </summary>
        public static readonly DependencyProperty bMuteProperty =
          DependencyProperty.Register("bMute", typeof(bool),
          typeof(OutPort),
          new UIPropertyMetadata(true, new PropertyChangedCallback(MuteChanged)));

        public bool bMute
        {
            get { return (bool)GetValue(bMuteProperty); }
            set { SetValue(bMuteProperty, value); }
        }

        public static void MuteChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            OutPort outP = (OutPort)sender;

            // XmlConvert writes the flag as "true" or "false".
            outP.OnPropertyChanged(new List<string> { "Mute", XmlConvert.ToString((bool)e.NewValue) });
        }

        /// <summary>
        /// Starts at 0.0; each change raises ["Volume", value] in XML number format, so 0.5 goes
        /// out as "0.5".
        /// </summary>
        public static readonly DependencyProperty dVolumeProperty =
  DependencyProperty.Register("dVolume", typeof(double),
  typeof(OutPort),
  new UIPropertyMetadata(0.0, new PropertyChangedCallback(VolumeChanged)));

        public double dVolume
        {
            get { return (double)GetValue(dVolumeProperty); }
            set { SetValue(dVolumeProperty, value); }
        }

        public static void VolumeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            OutPort outP = (OutPort)sender;

            outP.OnPropertyChanged(new List<string> { "Volume",  XmlConvert.ToString((double)e.NewValue) });
        }

        private string _sPartName;
        private Color _FrameColor;

        public Color FrameColor
        {
            get { return _FrameColor; }
            set { _FrameColor = value; }
        }

        public OutPort(string sPort)
        {
            _sPartName = sPort;
        }

        public string PortName
        {
            get { return _sPartName; }
            set { _sPartName = value; }
        }

        public event EventHandler<OutPortEventArgs> PropertyChanged;

        private void OnPropertyChanged(List<string> Params)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new OutPortEventArgs(Params));
            }
        }
    }
    
    public class TheOutPorts : ObservableCollection<OutPort>
    {
        public event EventHandler<OutPortEventArgs> OutPortPropertiesChanged;

        private void OnOutPortPropertiesChanged(OutPortEventArgs e)
        {
            if (OutPortPropertiesChanged != null)
            {
                OutPortPropertiesChanged(this, e);
            }
        }

        /// <summary>
        /// Example: ["Volume","0.5"] from "Out 2" leaves as ["Out 2","Volume","0.5"]; the list is
        /// changed in place.
        /// </summary>
        private void op_PropertyChanged(object sender, OutPortEventArgs e)
        {
            OutPort op = (OutPort)sender;

            e.Params.Insert(0, op.PortName);

            OnOutPortPropertiesChanged(e);
        }

        /// <summary>
        /// The handler is attached last, so setting FrameColor raises nothing; FrameColor is a
        /// plain property and raises no event either way.
        /// </summary>
        public void AddOutPort(string sPort, Color cl)
        {
            OutPort outp = new OutPort(sPort);
            this.Add(outp);

            outp.FrameColor = cl;

            outp.PropertyChanged += new EventHandler<OutPortEventArgs>(op_PropertyChanged);
        }

        /// <summary>
        /// Eight colors are used in turn and restart after the last, so output 9 gets the same
        /// color as output 1.
        /// </summary>
        public void SetCountOutputs(int cOuts)
        {
            List<Color> lstClr = new List<Color>();

            ColorConverter Converter = new ColorConverter();

            lstClr.Add((Color)ColorConverter.ConvertFromString("#780000"));
            lstClr.Add((Color)ColorConverter.ConvertFromString("#C00000"));
            lstClr.Add((Color)ColorConverter.ConvertFromString("#F23232"));//red

            lstClr.Add((Color)ColorConverter.ConvertFromString("#F77F7F"));
            lstClr.Add((Color)ColorConverter.ConvertFromString("#7FBF7F"));

            lstClr.Add((Color)ColorConverter.ConvertFromString("#A6D57F"));

            lstClr.Add((Color)ColorConverter.ConvertFromString("#3F8A00"));
            lstClr.Add((Color)ColorConverter.ConvertFromString("#004000"));

            int cl = 0;
            
            for (int iOut=1; iOut <= cOuts; iOut++)
            {
                if (cl >= lstClr.Count)
                {
                    cl = 0;
                }

                AddOutPort("Out " + iOut, lstClr[cl]);
                cl++;
            }
        }
    }


    //Conversion of dB values for Sliders

    public class db_Value_to_String_Converter : System.Windows.Data.IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // value must be a boxed double. For example, 0.5 gives -6.02. Zero gives negative
            // infinity, and values below 0.001 fall under -60 dB, so both return -60.
            double dVal = (Math.Round(20 * (Math.Log10((double)value)),2));
            if(dVal > -60.0)
                return dVal;
            else
                return -60.0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                double val = (double)value;

                // Only -60..0 dB maps back, so -6.02 gives about 0.5 and 0 gives 1. Anything
                // outside that range, and any cast failure, returns the int 0 rather than a
                // double.
                if (val <= 0.0 && val >= -60.0)
                {
                    double pNeu = (Math.Pow(10,(val/ 20)));
                    return pNeu;
                }
                else
                {
                    return 0;
                }
            }
            catch
            {
                return 0;
            }
        }
    }
}
