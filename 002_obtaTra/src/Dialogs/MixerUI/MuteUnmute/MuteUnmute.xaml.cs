/*
 * Shows a mute toggle made of two overlapping elements, Mute and Unmute. A left click flips
 * TheMute, and its change callback makes one of the two visible and hides the other, keeping the
 * hidden one's layout space. The callback skips the false default, so until the first change both
 * keep the visibility the XAML gives them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace obtaTra.Dialogs.MixerUI.MuteUnmute
{
    public partial class MuteUnmute : UserControl
    {
        public MuteUnmute()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty TheMuteProperty =
  DependencyProperty.Register("TheMute", typeof(bool),
  typeof(MuteUnmute),
  new UIPropertyMetadata(false, new PropertyChangedCallback(TheMuteChanged)));

        public bool TheMute
        {
            get { return (bool)this.GetValue(TheMuteProperty); }
            set { this.SetValue(TheMuteProperty, value); }
        }

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TheMute = !TheMute;
        }

        public static void TheMuteChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            MuteUnmute mu = (MuteUnmute)sender;
            mu.SetMute((bool)e.NewValue);
        }

        public void SetMute(bool b)
        {
            Mute.Visibility = b ? Visibility.Visible : Visibility.Hidden;
            Unmute.Visibility = b ? Visibility.Hidden : Visibility.Visible;
        }

    }
}
