/*
 * Shows an input-by-output crosspoint matrix, with a volume and mute per output, and keeps it in
 * step with a core unit by exchanging string-list commands. User actions on the selected
 * crosspoints (slider, dB text box, mute buttons, right click) update those Crosspoint objects and
 * send commands through OnCoreEvent. Replies come in through Execute, which dispatches on
 * Commands[1] to the Res* handlers; these change only the displayed state and send nothing back.
 * Changes raised by the output port list become SetVolume or SetMute commands. The ports are built
 * when CrossPointOutputs is set, so the input count must be set before it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using GUILink.Events;

namespace obtaTra.Dialogs.MixerUI
{
    public partial class AudioMatrix : DialogWindow
    {
        TheOutPorts Lst_Outs;
        TheInPorts Lst_Ins;
        TheCrosspoints Lst_CrossP;
        List<Crosspoint> Lst_SelCrossP;
        /// <summary>
        /// Input count read by CreatePorts; setting it alone builds nothing.
        /// </summary>
        int inputs;
        int outputs;
        public int CrossPointInputs
        {
            get
            {
                return inputs;
            }
            set
            {
                inputs = value;
            }
        }
        public int CrossPointOutputs
        {
            get
            {
                return outputs;
            }
            set
            {
                outputs = value;
                // Each assignment rebuilds the ports from the current inputs and outputs, so
                // CrossPointInputs must already hold its value.
                CreatePorts();
            }
        }
        /// <summary>
        /// ins is assigned before outs because the outs setter runs CreatePorts, which needs both
        /// counts.
        /// </summary>
        public AudioMatrix( string Name, int ins, int outs )
            : base( Name )
        {
            InitializeComponent();
            Lst_Ins = new TheInPorts();
            Lst_Outs = new TheOutPorts();
            // Output volume or mute edits made in the output list reach the core through this
            // handler.
            Lst_Outs.OutPortPropertiesChanged += new EventHandler<OutPortEventArgs>( Lst_Outs_OutPortPropertiesChanged );
            Lst_CrossP = new TheCrosspoints();
            Lst_SelCrossP = new List<Crosspoint>();
            MinWidth = 200;
            MinHeight = 200;
            Height = 430;
            Width = 500;
            CrossPointInputs = ins;
            CrossPointOutputs = outs;

        }

        public override bool Execute( List<string> Commands )
        {
            bool b = false;
            // Commands[1] selects the handler, and unknown commands return false.
            // "ResSetOutputVolume" and "ResSetVolumeOutputMixer" are handled by ResSetOutputVolumedB.
            switch ( Commands[ 1 ] )
            {
                case "ResSetMuteAllCrosspoint":
                    b = ResSetMuteAllCrosspoint( Commands );
                    break;
                case "ResSetUnMuteAllCrosspoint":
                    b = ResSetUnMuteAllCrosspoint( Commands );
                    break;
                case "ResSetVolumeCrosspoint":
                    b = ResSetVolumeCrosspoint( Commands );
                    break;
                case "ResSetVolumeCrosspointdB":
                    b = ResSetVolumeCrosspointdB( Commands );
                    break;
                case "ResSetMuteCrosspoint":
                    b = ResSetMuteCrosspoint( Commands );
                    break;
                case "ResSetUnMuteCrosspoint":
                    b = ResSetUnMuteCrosspoint( Commands );
                    break;
                case "ResSetOutputVolume":
                case "ResSetVolumeOutputMixer":
                    b = ResSetOutputVolumedB( Commands );
                    break;
                case "ResSetOutputMute":
                    b = ResSetOutputMute( Commands );
                    break;
                case "ResSetOutputUnMute":
                    b = ResSetOutputUnMute( Commands );
                    break;
            }
            return b;
        }

        public override event EventHandler<GUIEventArgs> CoreEvent;
        /// <summary>
        /// Every Command_* method sends through here; with no subscriber the message is dropped.
        /// </summary>
        protected override void OnCoreEvent( List<string> param )
        {
            if (CoreEvent != null) CoreEvent( this, new GUIEventArgs( param ) );
        }

        /// <summary>
        /// Params[0] names the port and Params[1] the changed property; an unknown port or any
        /// property other than "Volume" or "Mute" is ignored.
        /// </summary>
        private void Lst_Outs_OutPortPropertiesChanged( object sender, OutPortEventArgs e )
        {
            OutPort op = GetOutByName( e.Params[ 0 ] );
            if ( op == null )
                return;
            if ( e.Params[ 1 ] == "Volume" )
            {
                Command_VolumeOutputMixerdB( op );
            }
            else
                if ( e.Params[ 1 ] == "Mute" )
                {
                    Command_OutputMute( op );
                }
        }
        /// <summary>
        /// Linear scan that returns the first port whose PortName matches exactly, or null.
        /// </summary>
        OutPort GetOutByName( string p )
        {
            foreach ( OutPort op in Lst_Outs )
            {
                if ( op.PortName == p )
                    return op;
            }
            return null;
        }

        /// <summary>
        /// Nothing is built while either count is zero, so a matrix with no inputs or no outputs
        /// stays empty.
        /// </summary>
        private void CreatePorts()
        {
            if ( inputs == 0 || outputs == 0 )
                return;
            Lst_Ins.SetCountInputs( inputs );
            LV_In_Ports.ItemsSource = Lst_Ins;
            Lst_Outs.SetCountOutputs( outputs );
            LV_Out_Ports.ItemsSource = Lst_Outs;
            // Both output lists share Lst_Outs, so the same index refers to the same port in each;
            // LV_Out_Ports_SelectionChanged relies on this.
            LV_Out_Slider.ItemsSource = Lst_Outs;
            Lst_CrossP.AddCrosspoints( inputs, outputs );
            LV_Crosspoints.ItemsSource = Lst_CrossP;
        }
        private void LV_Crosspoints_Loaded( object sender, RoutedEventArgs e )
        {
            // Matches the crosspoint grid width to the rendered width of the input port list so
            // the columns line up.
            this.LV_Crosspoints.Width = this.LV_In_Ports.ActualWidth;
        }

        private void LV_Crosspoints_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            //Remove Selection Color
            for ( int i = 0; i < e.RemovedItems.Count; i++ )
            {
                Crosspoint cp = e.RemovedItems[ i ] as Crosspoint;
                if ( cp != null )
                    cp.FrameColor = Brushes.Black;
            }

            //Set Color to selected Crosspoint and move to selected index;
            foreach ( Crosspoint CP in LV_Crosspoints.SelectedItems )
            {
                // Selected crosspoints get a white frame; deselected ones were reset to black
                // above.
                CP.FrameColor = Brushes.White;

                int No = 1;
                string volume = "";
                if ( No != 0 )
                {
                    //Slider as indicator only
                    volume = CP.VolumeTxt;
                    TB_CPVolume.Text = volume;
                    // The handler is detached so that showing the crosspoint's stored volume does
                    // not write it back to every selected crosspoint and send commands. When
                    // several crosspoints are selected, the last one's volume is left on display.
                    SL_CPVolume.ValueChanged -= Slider_ValueChanged;
                    SL_CPVolume.Value = CP.Volume;
                    SL_CPVolume.ValueChanged += Slider_ValueChanged;
                }
                else//multible crosspoints selected
                {
                    if ( volume != TB_CPVolume.Text )
                        TB_CPVolume.Text = "";
                }
            }
        }

        /// <summary>
        /// The slider holds a linear level, shown in dB with two decimals. For example, 0.5 gives
        /// 20·log10(0.5) ≈ -6.02, shown as "-6.02". Zero gives negative infinity, so "-60.00" is
        /// shown.
        /// </summary>
        private void Slider_ValueChanged( object sender, RoutedPropertyChangedEventArgs<Double> e )
        {
            Slider s = ( Slider )sender;
            double db = 20 * Math.Log10( s.Value );
            Set_Crosspoint_Volume( s.Value );
            if ( db > -60 )
            {
                TB_CPVolume.Text = db.ToString( "0.00", CultureInfo.InvariantCulture );
            }
            else
            {
                TB_CPVolume.Text = "-60.00";
            }
        }

        private void SL_CPVolume_MouseLeftButtonUp( object sender, MouseButtonEventArgs e )
        {

        }

        private void SL_CPVolume_PreviewMouseLeftButtonUp( object sender, MouseButtonEventArgs e )
        {
        }

        private void LV_Out_Ports_SelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            // A cleared selection (index -1) has no slider to scroll to.
            if ( LV_Out_Ports.SelectedIndex < 0 )
                return;
            // Scrolls the slider list to the port at the same index, since both lists are bound to
            // Lst_Outs.
            object ob = LV_Out_Slider.Items.GetItemAt( LV_Out_Ports.SelectedIndex );
            LV_Out_Slider.ScrollIntoView( ob );
        }

        /// <summary>
        /// On Enter the text is read as invariant dB, and only values from -60 to 0 are used. For
        /// example, "-6" becomes 10^(-6/20) ≈ 0.501. Text that cannot be parsed is swallowed, and
        /// out-of-range values change nothing.
        /// </summary>
        private void TB_CPVolume_KeyDown( object sender, KeyEventArgs e )
        {
            if ( e.Key == Key.Return )
            {
                try
                {
                    double vol = XmlConvert.ToDouble( TB_CPVolume.Text );
                    if ( vol <= 0 && vol >= -60 )
                    {
                        vol = Math.Pow( 10, vol / 20 );
                        Set_Crosspoint_Volume( vol );
                        SL_CPVolume.Value = vol;
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Sets every selected crosspoint to the linear level, labels it in dB with one decimal and
        /// sends one SetVolumeCrosspoint each. For example, 0.1 gives "-20.0", and anything at or
        /// below -60 dB gives "-60.0".
        /// </summary>
        private void Set_Crosspoint_Volume( double dVol )
        {
            foreach ( Crosspoint CP in LV_Crosspoints.SelectedItems )
            {
                CP.Volume = dVol;
                double db = 20 * Math.Log10( dVol );
                if ( db > -60 )
                {
                    CP.VolumeTxt = db.ToString( "0.0", CultureInfo.InvariantCulture );
                }
                else
                {
                    CP.VolumeTxt = "-60.0";
                }
                Command_VolumeCrossPoint( CP );
            }
        }
        /// <summary>
        /// A muted crosspoint is drawn transparent and an unmuted one with the "UnmuteMatrix"
        /// resource brush. One mute or unmute command is sent for each selected crosspoint.
        /// </summary>
        private void Set_Crosspoint_Mute( bool bMute )
        {
            //Set Color to selected Crosspoints;
            foreach ( Crosspoint CP in LV_Crosspoints.SelectedItems )
            {
                CP.bMute = bMute;
                if ( bMute )
                {
                    CP.BGColorBrush = Brushes.Transparent;
                }
                else
                {
                    CP.BGColorBrush = ( Brush )FindResource( "UnmuteMatrix" );
                }
                Command_MuteCrosspoint( CP );
            }
        }
        private void B_CPMute_Click( object sender, RoutedEventArgs e )
        {
            Set_Crosspoint_Mute( true );
        }

        private void B_CPUnmute_Click( object sender, RoutedEventArgs e )
        {
            Set_Crosspoint_Mute( false );
        }

        private void Grid_MouseRightButtonDown( object sender, MouseButtonEventArgs e )
        {
        }

        private void Grid_MouseRightButtonUp( object sender, MouseButtonEventArgs e )
        {
            // The first selected crosspoint decides the new state; Set_Crosspoint_Mute sets it on
            // every selected crosspoint and sends one command for each.
            foreach ( Crosspoint CP in LV_Crosspoints.SelectedItems )
            {
                Set_Crosspoint_Mute( !CP.bMute );
                break;
            }
        }

        private void TextBox_KeyDown( object sender, KeyEventArgs e )
        {
            if ( e.Key == Key.Return )
            {
                ( ( TextBox )sender ).GetBindingExpression( TextBox.TextProperty ).UpdateSource();
            }
        }

        /// <summary>
        /// Linear search by input and output number, which start at 1 as created by AddCrosspoints;
        /// returns null when no crosspoint matches.
        /// </summary>
        Crosspoint GetCrosspoint( Int32 input, Int32 output )
        {
            foreach ( Crosspoint cp in Lst_CrossP )
            {
                if ( cp.InNo == input && cp.OutNo == output )
                {
                    return cp;
                }
            }
            return null;
        }

        #region osc
        /// <summary>
        /// Sends the linear volume, not dB, as an XmlConvert invariant number.
        /// </summary>
        private void Command_VolumeCrossPoint( Crosspoint cp )
        {
            OnCoreEvent( new List<string>() { UnitName, "SetVolumeCrosspoint", XmlConvert.ToString( cp.InNo ), XmlConvert.ToString( cp.OutNo ), XmlConvert.ToString( cp.Volume ) } );
        }
        /// <summary>
        /// Strips "Out " from the port name, so a port named "Out 3" is sent as "3", followed by
        /// its dVolume.
        /// </summary>
        private void Command_VolumeOutputMixerdB( OutPort op )
        {
            OnCoreEvent( new List<string>() { UnitName, "SetVolume", op.PortName.Replace( "Out ", "" ), XmlConvert.ToString( op.dVolume ) } );
        }
        private void Command_MuteCrosspoint( Crosspoint cp )
        {
            OnCoreEvent( new List<string>() { UnitName, cp.bMute ? "SetMuteCrosspoint" : "SetUnMuteCrosspoint", XmlConvert.ToString( cp.InNo ), XmlConvert.ToString( cp.OutNo ) } );
        }

        private void Command_OutputVolumedB( OutPort op )
        {
            OnCoreEvent( new List<string>() { UnitName, "SetVolumedB", op.PortName.Replace( " ", "" ), XmlConvert.ToString( op.dVolume ) } );
        }
        private void Command_OutputMute( OutPort op )
        {
            // The mute flag is sent as XmlConvert text, "true" or "false".
            OnCoreEvent( new List<string>() { UnitName, "SetMute", op.PortName.Replace( "Out ", "" ), XmlConvert.ToString( op.bMute ) } );
        }
        #endregion
        #region Commands
        /// <summary>
        /// Mutes the whole matrix locally and sends no command; false only if an exception occurs.
        /// </summary>
        private bool ResSetMuteAllCrosspoint( List<string> command )
        {
            bool b = true;
            try
            {
                foreach ( Crosspoint CP in Lst_CrossP )
                {
                    CP.bMute = true;
                    CP.BGColorBrush = Brushes.Transparent;
                }
            }
            catch
            {
                b = false;
            }
            return b;
        }
        /// <summary>
        /// Unmutes every crosspoint locally; a missing "UnmuteMatrix" resource makes FindResource
        /// throw and the result false.
        /// </summary>
        private bool ResSetUnMuteAllCrosspoint( List<string> command )
        {
            bool b = true;
            try
            {
                foreach ( Crosspoint CP in Lst_CrossP )
                {
                    CP.bMute = false;
                    CP.BGColorBrush = ( Brush )FindResource( "UnmuteMatrix" );
                }
            }
            catch
            {
                b = false;
            }
            return b;
        }
        /// <summary>
        /// command[2] and command[3] give the input and output numbers, and command[4] gives a
        /// linear level. An unknown crosspoint is ignored but still returns true.
        /// </summary>
        private bool ResSetVolumeCrosspoint( List<string> command )
        {
            bool b = true;
            try
            {
                int input = XmlConvert.ToInt32( command[ 2 ] );
                int output = XmlConvert.ToInt32( command[ 3 ] );
                double volume = XmlConvert.ToDouble( command[ 4 ] );
                Crosspoint cp = GetCrosspoint( input, output );

                if ( cp != null )
                {
                    cp.Volume = volume;
                    if ( volume > 0 )
                    {
                        // For example, 0.5 is shown as "-6.0". Positive levels below 0.001 are not
                        // clamped, so 0.0001 is shown as "-80.0".
                        cp.VolumeTxt = Math.Round( 20 * Math.Log10( ( double )volume ), 1 ).ToString( "0.0", CultureInfo.InvariantCulture );
                    }
                    else
                    {
                        cp.VolumeTxt = "-60.0";

                    }
                }
            }
            catch
            {
                b = false;
            }
            return b;
        }

        /// <summary>
        /// Here command[4] is in dB. It is clamped to a level of 0 below -60 dB and 1 above 0 dB;
        /// otherwise it is converted, so -6 becomes ≈0.501.
        /// </summary>
        private bool ResSetVolumeCrosspointdB( List<string> command )
        {
            bool b = true;

            try
            {
                int input = XmlConvert.ToInt32( command[ 2 ] );
                int output = XmlConvert.ToInt32( command[ 3 ] );
                double volume = XmlConvert.ToDouble( command[ 4 ] );

                Crosspoint cp = GetCrosspoint( input, output );

                if ( cp != null )
                {
                    if ( volume < -60 )
                    {
                        volume = 0;
                    }
                    else
                        if ( volume > 0 )
                        {
                            volume = 1;
                        }
                        else
                        {
                            volume = dBToLevel( volume );
                        }
                    cp.Volume = volume;
                    // The added 0.000001 keeps Log10 finite at level 0, which is shown as
                    // "-120.0"; a level of 1 is shown as "0.0".
                    cp.VolumeTxt = ( 20 * Math.Log10( ( float )volume + 0.000001 ) ).ToString( "0.0", CultureInfo.InvariantCulture );
                }
            }
            catch
            {
                b = false;
            }
            return b;
        }

        /// <summary>
        /// Mutes one crosspoint by number, with no command sent back; an unknown pair is ignored
        /// and still returns true.
        /// </summary>
        private bool ResSetMuteCrosspoint( List<string> command )
        {
            bool b = true;
            try
            {
                int input = XmlConvert.ToInt32( command[ 2 ] );
                int output = XmlConvert.ToInt32( command[ 3 ] );
                Crosspoint cp = GetCrosspoint( input, output );
                if ( cp != null )
                {
                    cp.bMute = true;
                    cp.BGColorBrush = Brushes.Transparent;
                }
            }
            catch
            {
                b = false;
            }
            return b;
        }

        private bool ResSetUnMuteCrosspoint( List<string> command )
        {
            bool b = true;
            try
            {
                int input = XmlConvert.ToInt32( command[ 2 ] );
                int output = XmlConvert.ToInt32( command[ 3 ] );
                Crosspoint cp = GetCrosspoint( input, output );
                if ( cp != null )
                {
                    cp.bMute = false;
                    cp.BGColorBrush = ( Brush )FindResource( "UnmuteMatrix" );
                }
            }
            catch
            {
                b = false;
            }
            return b;
        }

        /// <summary>
        /// command[2] is a 1-based output number, converted to a list index, and command[3] is
        /// stored unchanged as dVolume. Numbers above the count are skipped and return true; 0
        /// gives index -1, so the indexer throws and the result is false.
        /// </summary>
        private bool ResSetOutputVolumedB( List<string> command )
        {
            bool b = true;
            try
            {
                int output = XmlConvert.ToInt32( command[ 2 ] ) - 1;
                double volume = XmlConvert.ToDouble( command[ 3 ] );
                if ( output < Lst_Outs.Count )
                {
                    Lst_Outs[ output ].dVolume = volume;
                }
            }
            catch
            {
                b = false;
            }
            return b;
        }

        private bool ResSetOutputMute( List<string> command )
        {
            bool b = true;
            try
            {
                // command[3] is read as an XML boolean, so "true", "false", "1" and "0" are
                // accepted.
                int output = XmlConvert.ToInt32( command[ 2 ] ) - 1;
                if ( output < Lst_Outs.Count )
                {
                    Lst_Outs[ output ].bMute = XmlConvert.ToBoolean( command[ 3 ] );
                }
            }
            catch
            {
                b = false;
            }
            return b;
        }

        private bool ResSetOutputUnMute( List<string> command )
        {
            bool b = true;
            try
            {
                // Unmutes the output whatever else the command holds; the index rule is the same
                // as for volume.
                int output = XmlConvert.ToInt32( command[ 2 ] ) - 1;
                if ( output < Lst_Outs.Count )
                {
                    Lst_Outs[ output ].bMute = false;
                }
            }
            catch
            {
                b = false;
            }
            return b;
        }
        #endregion

        /// <summary>
        /// Converts dB to a linear level as 10^(dB/20): 0 gives 1 and -20 gives 0.1.
        /// </summary>
        public double dBToLevel( double db )
        {
            return ( double )Math.Pow( 10, ( double )db / 20 );
        }


    }
}
