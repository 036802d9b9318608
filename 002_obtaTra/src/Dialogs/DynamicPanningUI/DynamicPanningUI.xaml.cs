using GUILink.Events;
using System;
using System.Collections.Generic;
using System.Windows.Shapes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace obtaTra.Dialogs.DynamicPanningUI
{
    /// <summary>
    /// Dialog of the DynPanning unit: the speakers and sound sources of its config on the view,
    /// sources moved with the mouse, start time and duration; Apply sends the config back.
    /// </summary>
    public partial class DynamicPanningUI : DialogWindow
    {
        DynamicPanningConfig Config = new DynamicPanningConfig();
        ushort Ins, Outs;
        FrameworkElement dragged;
        Point dragOffset;

        public DynamicPanningUI(string Name, ushort ins, ushort outs) : base(Name)
        {
            InitializeComponent();
            Ins = ins;
            Outs = outs;
        }

        public override bool Execute(List<string> Commands)
        {
            switch (Commands[1])
            {
                case "GetConfigResp":
                case "SetConfig":
                    Config.Load(Commands[2]);
                    ShowConfig();
                    break;
            }
            return true;
        }

        public override event EventHandler<GUIEventArgs> CoreEvent;

        protected override void OnCoreEvent(List<string> param)
        {
            CoreEvent?.Invoke(this, new GUIEventArgs(param));
        }

        void ShowConfig()
        {
            // The server feeds the speakers to its outputs and takes the sources from its inputs
            // in list order, so a config with fewer entries gets the missing ones here.
            for (int i = Config.NumOfUsedSpeakers; i < Outs; i++)
            {
                Speaker sp = new Speaker("Speaker " + (i + 1)) { x = 40 + 60 * i, y = 20, Volume = 1.0 };
                Config.Speakers.Add(sp.Name, sp);
            }
            for (int i = Config.NumOfUsedSources; i < Ins; i++)
            {
                Source so = new Source("Source " + (i + 1)) { x = 40 + 60 * i, y = 200, Range = 100 };
                so.Speakers.AddRange(Config.Speakers.Keys);
                Config.Sources.Add(so.Name, so);
            }

            MTB_Start.Text = Config.MTCStartTime.ToTimeCode(25);
            MTB_Duration.Text = Config.PanningDuration.ToTimeCode(25);
            if (Config.SizeX > 0 && Config.SizeY > 0)
            {
                AudioView.Width = Config.SizeX;
                AudioView.Height = Config.SizeY;
            }

            AudioView.Children.Clear();
            foreach (Speaker sp in Config.Speakers.Values)
            {
                LoudSpeaker ls = new LoudSpeaker { Width = 40, Height = 40, Volume = sp.Volume * 100, ToolTip = sp.Name, Tag = sp };
                Place(ls, sp.x, sp.y);
            }
            foreach (Source so in Config.Sources.Values)
            {
                SoundSource ss = new SoundSource { Width = 2 * so.Range, Height = 2 * so.Range, ToolTip = so.Name, Tag = so };
                ss.LayoutRoot.Children.Add(new Ellipse { Fill = new SolidColorBrush(Color.FromArgb(0x60, 0x40, 0x90, 0xFF)), Stroke = Brushes.White });
                ss.LayoutRoot.Children.Add(new TextBlock { Text = so.Name, Foreground = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center });
                ss.MouseLeftButtonDown += Source_MouseLeftButtonDown;
                // x/y of a source is its centre.
                Place(ss, so.x - so.Range, so.y - so.Range);
            }
        }

        void Place(FrameworkElement el, double left, double top)
        {
            Canvas.SetLeft(el, left);
            Canvas.SetTop(el, top);
            AudioView.Children.Add(el);
        }

        void Source_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dragged = (FrameworkElement)sender;
            dragOffset = e.GetPosition(dragged);
            AudioView.CaptureMouse();
            e.Handled = true;
        }

        private void AudioView_MouseMove(object sender, MouseEventArgs e)
        {
            if (dragged == null) return;
            Point p = e.GetPosition(AudioView);
            Canvas.SetLeft(dragged, p.X - dragOffset.X);
            Canvas.SetTop(dragged, p.Y - dragOffset.Y);
        }

        private void AudioView_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (dragged == null) return;
            Source so = (Source)dragged.Tag;
            so.x = Canvas.GetLeft(dragged) + so.Range;
            so.y = Canvas.GetTop(dragged) + so.Range;
            dragged = null;
            AudioView.ReleaseMouseCapture();
        }

        private void Btn_Apply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Config.MTCStartTime = MTB_Start.Text.FromTimeCode(25);
                Config.PanningDuration = MTB_Duration.Text.FromTimeCode(25);
            }
            catch (ArgumentException ex)
            {
                MessageBox.Show(ex.Message, Title);
                return;
            }
            Config.SizeX = AudioView.Width;
            Config.SizeY = AudioView.Height;
            OnCoreEvent(new List<string> { UnitName, "SetConfig", Config.Save() });
        }
    }
}
