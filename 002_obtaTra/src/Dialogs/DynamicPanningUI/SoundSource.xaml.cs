using System.Windows.Controls;

namespace obtaTra.Dialogs.DynamicPanningUI
{
    /// <summary>
    /// Interaction logic for SoundSource.xaml
    /// </summary>
    public partial class SoundSource : UserControl
    {
        /// <summary>
        /// Only loads the layout from SoundSource.xaml. No behaviour is added here.
        /// </summary>
        public SoundSource()
        {
            InitializeComponent();
        }
    }
}
