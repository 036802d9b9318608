/*
 * Loads the XAML band layout whose slider, reset button and labels EQBand drives.
 */
using System.Windows;
using System.Windows.Controls;

namespace obtaTra.Dialogs.EqualizerUI
{

    public partial class ucBand : UserControl
    {

        public ucBand()
        {
            InitializeComponent();
        }      

    }
}
