using System.Drawing;
using System.Windows.Forms;
using GalaSoft.MvvmLight.Command;
using SLPlayer.ViewModel;

namespace SLPlayer
{
    /// <summary>
    /// The page: Play, Pause and Stop bound to the view model's commands, and its LastError and
    /// CurrentTitle texts.
    /// </summary>
    public class MainPage : UserControl
    {
        public MainPage()
        {
            MainViewModel main = new ViewModelLocator().Main;
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
            panel.Controls.Add(CommandButton("Play", main.PlayCommand));
            panel.Controls.Add(CommandButton("Pause", main.PauseCommand));
            panel.Controls.Add(CommandButton("Stop", main.StopCommand));
            panel.Controls.Add(BoundLabel(main, MainViewModel.CurrentTitlePropertyName));
            panel.Controls.Add(BoundLabel(main, MainViewModel.LastErrorPropertyName));
            Controls.Add(panel);
            Size = new Size(300, 200);
        }

        static Button CommandButton(string text, RelayCommand command)
        {
            Button button = new Button { Text = text, Enabled = command != null };
            button.Click += (sender, e) => command.Execute(null);
            return button;
        }

        static Label BoundLabel(MainViewModel main, string property)
        {
            Label label = new Label { AutoSize = true };
            label.DataBindings.Add("Text", main, property);
            return label;
        }
    }
}
