/*
 * Shows a speaker control whose Volume dependency property drives VolumeSlider through a one-way
 * binding made in the constructor: setting Volume moves the slider, but moving the slider does not
 * write back to Volume.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace obtaTra.Dialogs.DynamicPanningUI
{
    /// <summary>
    /// Interaction logic for LoudSpeaker.xaml
    /// </summary>
    public partial class LoudSpeaker : UserControl
    {
        public static readonly DependencyProperty VolumeProperty =
          DependencyProperty.Register("Volume", typeof(double), typeof(LoudSpeaker), new PropertyMetadata(default(double)));

        public double Volume
        {
            get { return (double)GetValue(VolumeProperty); }
            set { base.SetValue(VolumeProperty, value); }
        }

        public LoudSpeaker()
        {
            InitializeComponent();
            // Making the control its own DataContext lets XAML bindings that have no source of
            // their own resolve against its properties.
            DataContext = this;
            Binding mybind = new Binding("Volume");
            mybind.Source = this;
            mybind.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            mybind.Mode = BindingMode.OneWay;
            VolumeSlider.SetBinding(Slider.ValueProperty, mybind);        
        }
    }
}
