/*
 * User control that turns a left mouse button press into its own Click event, passing on the
 * original sender and mouse arguments.
 */
namespace obtaTra.Dialogs.InputUI
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;


    /// <summary>
    /// Interaction logic for BtnVolumeUserControl.xaml
    /// </summary>
    public partial class BtnVolumeUserControl1 : UserControl
    {
        public event RoutedEventHandler Click;

        public BtnVolumeUserControl1()
        {
            InitializeComponent();
        }
        

        private void ucBtnVolume_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With no subscribers the press is ignored.
            if (this.Click != null)
                this.Click(sender, e);
        }
    }
}
