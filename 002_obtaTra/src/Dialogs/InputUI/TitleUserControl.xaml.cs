/*
 * User control that only loads its XAML-defined content when constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace obtaTra.Dialogs.InputUI
{
    public partial class TitleUserControl : UserControl
    {
        public TitleUserControl()
        {
            InitializeComponent();
        }
    }
}
