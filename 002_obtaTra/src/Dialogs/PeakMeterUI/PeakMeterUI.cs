/*
 * Shows one vertical level meter per channel in a dialog that syncs with a core unit through
 * string-list commands. The channel count is stored at construction, but the meters are created
 * only once the window has loaded, after which the width is locked to the content. Incoming
 * "ResLabel" sets the meter labels and "ResSetPeak" sets each meter's dPeak from a level up to
 * 32768. When the dialog closes, the current labels are sent back as one "SetLabel" command.
 * dPeakHeight is the full-scale value shared by the load, resize and peak handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;
using GUILink.Events;

namespace obtaTra.Dialogs.PeakMeterUI
{
    public partial class PeakMeterUI : DialogWindow
    {
        ThePeaks Lst_Peaks;
        double dPeakHeight;
        int PeaksCount;
        public PeakMeterUI( string Name, int ins )
            : base( Name )
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler( OnLoaded );
            Lst_Peaks = new ThePeaks( );
            LV_Peaks.ItemsSource = Lst_Peaks;
            MinWidth = 30;
            MinHeight = 130;
            // Only stores the count; the meters are created later, in OnLoaded.
            PeakInAndOut = ins;
        }
        public int PeakInAndOut
        {
            get
            {
                return PeaksCount;
            }
            set
            {
                PeaksCount = value;
            }
        }

        public override bool Execute( List<string> Commands )
        {
            bool b = false;
            switch ( Commands[ 1 ] )
            {
                case "ResLabel":
                    b = ResSetInfos( Commands );
                    break;
                case "ResSetPeak":
                    b = ResSetPeaks( Commands );
                    break;
            }
            return b;
        }

        public override event EventHandler<GUIEventArgs> CoreEvent;
        protected override void OnCoreEvent( List<string> param )
        {
            if (CoreEvent != null) CoreEvent( this, new GUIEventArgs( param ) );
        }
        private void OnLoaded( Object sender, EventArgs e )
        {
            CreatePeaks( PeakInAndOut );
            // Sizes the window to its content width, then fixes Width and MaxWidth 2 above that
            // width so the dialog cannot be widened.
            this.SizeToContent = SizeToContent.Width;
            this.Width = this.ActualWidth + 2;
            this.MaxWidth = this.ActualWidth + 2;
        }
        void CreatePeaks( int PeaksCount )
        {
            for ( int i = 1; i <= PeaksCount; i++ )
            {
                // Meters are numbered from 1 and start with empty labels.
                Lst_Peaks.AddPeak( i, "" );
            }
        }

        private void R_PeakColor_Loaded( object sender, RoutedEventArgs e )
        {
            Rectangle rec = ( Rectangle )sender;
            // Full scale is taken from the rendered rectangle height minus 2, and every meter is
            // reset to it.
            dPeakHeight = rec.ActualHeight - 2;
            foreach ( APeak pk in Lst_Peaks )
            {
                pk.dPeak = dPeakHeight;
            }
        }

        #region osc
        private void Command_SetBypass( Boolean bypass )
        {
            OnCoreEvent( new List<string>() { UnitName, "SetBypass", XmlConvert.ToString( bypass ) } );
        }
        /// <summary>
        /// One label per meter, in list order, after the unit name and "SetLabel".
        /// </summary>
        private void Command_SetPortInfos()
        {
            List<string> list = new List<string>() { UnitName, "SetLabel" };
            list.AddRange( Lst_Peaks.Select( pk => pk.sInfo ) );
            OnCoreEvent( list );
        }
        #endregion

        #region Commands
        /// <summary>
        /// Labels from command[2] on are assigned in meter order. Extra entries are ignored, meters
        /// without an entry keep their label, and the result is always true.
        /// </summary>
        private bool ResSetInfos( List<string> command )
        {
            int count = 2;
            foreach ( APeak pk in Lst_Peaks )
            {
                if ( count < command.Count )
                {
                    pk.sInfo = command[ count ];
                    count++;
                }
            }
            return true;
        }
        private bool ResSetPeaks( List<string> command )
        {
            int count = 2;
            foreach ( APeak pk in Lst_Peaks )
            {
                if ( count < command.Count )
                {

                    double peak = XmlConvert.ToDouble( command[ count ] );
                    if ( !( peak < 0 ) )
                    {
                        // A level of 0 gives the full dPeakHeight, 16384 gives half and 32768
                        // gives 0. Larger levels are clamped to 0, and negative levels leave the
                        // meter unchanged.
                        double yPeak = dPeakHeight * ( 1 - peak / 32768 );
                        if ( yPeak < 0 )
                        {
                            yPeak = 0;
                        }
                        pk.dPeak = yPeak;
                    }
                    count++;
                }
            }
            return true;
        }
        #endregion



        private void DialogWindow_SizeChanged( object sender, SizeChangedEventArgs e )
        {
            // Recomputes full scale from the list's new height and resets every meter to it, the
            // same value ResSetPeaks gives for a level of 0.
            dPeakHeight = LV_Peaks.ActualHeight - 68;
            foreach ( APeak pk in Lst_Peaks )
            {
                pk.dPeak = dPeakHeight;
            }
        }
        private childItem FindVisualChild<childItem>( DependencyObject obj )
    where childItem : DependencyObject
        {
            for ( int i = 0; i < VisualTreeHelper.GetChildrenCount( obj ); i++ )
            {
                DependencyObject child = VisualTreeHelper.GetChild( obj, i );
                if ( child != null && child is childItem )
                    return ( childItem )child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>( child );
                    if ( childOfChild != null )
                        return childOfChild;
                }
            }
            return null;
        }

        /// <summary>
        /// Sends the current labels to the core as the dialog closes.
        /// </summary>
        private void DialogWindow_Closing( object sender, CancelEventArgs e )
        {
            Command_SetPortInfos();
        }
    }
}
