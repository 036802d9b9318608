/*
 * Holds one matrix cell: its input and output numbers, its linear Volume, and the text, mute flag
 * and brushes it is drawn with. VolumeTxt, bMute, FrameColor and BGColorBrush are dependency
 * properties, so bound views update when AudioMatrix changes them. InNo, OutNo and Volume are
 * plain fields and give no change notice. A new crosspoint starts muted with a transparent
 * background and the text "0.00".
 */
using System.Windows;
using System.Windows.Media;

namespace obtaTra.Dialogs.MixerUI
{
    public class Crosspoint : DependencyObject
    {
        public static readonly DependencyProperty VolumeTxtProperty =
            DependencyProperty.Register( "VolumeTxt", typeof( string ), typeof( Crosspoint ), new UIPropertyMetadata( "0.00" ) );
        public string VolumeTxt
        {
            get
            {
                return ( string )GetValue( VolumeTxtProperty );
            }
            set
            {
                SetValue( VolumeTxtProperty, value );
            }
        }


        /// <summary>
        /// Defaults to true, which matches the transparent default background that AudioMatrix uses
        /// for a muted crosspoint.
        /// </summary>
        public static readonly DependencyProperty bMuteProperty =
            DependencyProperty.Register( "bMute", typeof( bool ), typeof( Crosspoint ), new UIPropertyMetadata( true ) );
        public bool bMute
        {
            get
            {
                return ( bool )GetValue( bMuteProperty );
            }
            set
            {
                SetValue( bMuteProperty, value );
            }
        }


        public static readonly DependencyProperty FrameColorProperty =
            DependencyProperty.Register( "FrameColor", typeof( Brush ), typeof( Crosspoint ), new UIPropertyMetadata( Brushes.Black ) );
        public Brush FrameColor
        {
            get
            {
                return ( Brush )GetValue( FrameColorProperty );
            }
            set
            {
                SetValue( FrameColorProperty, value );
            }
        }


        public static readonly DependencyProperty BGColorBrushProperty =
            DependencyProperty.Register( "BGColorBrush", typeof( Brush ), typeof( Crosspoint ), new UIPropertyMetadata( Brushes.Transparent ) );
        public Brush BGColorBrush
        {
            get
            {
                return ( Brush )GetValue( BGColorBrushProperty );
            }
            set
            {
                SetValue( BGColorBrushProperty, value );
            }
        }

        /// <summary>
        /// Flips only the flag; the background brush is left as it was.
        /// </summary>
        public void ToggleMute()
        {
            bMute = !bMute;
        }


        int _In;
        int _Out;

        /// <summary>
        /// i is the input number and y the output number; col becomes the frame brush.
        /// </summary>
        public Crosspoint( int i, int y, Brush col )
        {
            _In = i;
            _Out = y;
            FrameColor = col;
        }
        public int InNo
        {
            get
            {
                return _In;
            }
            set
            {
                _In = value;
            }
        }
        public int OutNo
        {
            get
            {
                return _Out;
            }
            set
            {
                _Out = value;
            }
        }
        /// <summary>
        /// Linear level, with 1 for 0 dB; it is stored only and not bound.
        /// </summary>
        double _Volume;
        public double Volume
        {
            get
            {
                return _Volume;
            }
            set
            {
                _Volume = value;
            }
        }



    }
}
