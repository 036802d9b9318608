/*
 * Runs view-model cleanup on closing, and minimizes or restores the window when a bool message
 * arrives (true minimizes).
 */
using System.Windows;
using GalaSoft.MvvmLight.Messaging;

namespace alroNo
{
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			InitializeComponent();
			Closing += (s, e) => ViewModel.ViewModelLocator.Cleanup();
			Messenger.Default.Register<bool>(this, (b) => WindowState = b ? WindowState.Minimized : WindowState.Normal);
		}
	}
}
