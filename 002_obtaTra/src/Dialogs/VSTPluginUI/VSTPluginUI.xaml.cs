/*
 * Dialog for a plug-in unit that builds one UC_VSTParameter row per parameter reply from the core
 * and sends slider changes back as SetParameter commands. Each slider's Tag holds the parameter
 * index as a string, which links core replies and slider events to the right row.
 */
using GUILink.Events;
using obtaTra.Dialogs.VSTPluginUI;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace obtaTra.Dialogs.VSTPluginUI
{
    /// <summary>
    /// Interaktionslogik für VSTPluginUI.xaml
    /// </summary>
    public partial class VSTPluginUI : DialogWindow
    {
        public VSTPluginUI(string Name, int ins, int outs) : base(Name)
        {
            InitializeComponent();
        }

        public override bool Execute(List<string> Commands)
        {
            switch (Commands[1])
            {
                case "RespGetConfig":
                    // Drops the unit name and reply name, so param[0] is the index and param[4]
                    // the initial value; each reply appends one row.
                    Commands.RemoveRange(0, 2);
                    CreateParameter(Commands);
                    break;
                case "RespSetParameter":
                    // Updates the value text of every row whose tag parses to the index in
                    // Commands[2]; the slider itself is not moved.
                    foreach (UC_VSTParameter Para in TheStackPanel.Children)
                        if (Convert.ToInt32(Para.TheSlider.Tag) == XmlConvert.ToInt32(Commands[2]))
                            Para.TB_Value.Text = Commands[3];
                    break;
                case "RespPluginNotFound":
                    // The window closes before the message box appears.
                    Close();
                    MessageBox.Show("Plugin not found");
                    break;
            }
            return true;
        }

        public override event EventHandler<GUIEventArgs> CoreEvent;

        protected override void OnCoreEvent(List<string> param)
        {
            if (CoreEvent != null)
                CoreEvent(this, new GUIEventArgs(param));
        }

        bool CreateParameter(List<string> param)
        {
            UC_VSTParameter UCP = new UC_VSTParameter(XmlConvert.ToInt32(param[0]), param[1], param[2], param[3], XmlConvert.ToDouble(param[4]));
            UCP.TheSlider.Tag = param[0];
            UCP.TheSlider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(TheSlider_ValueChanged);
            TheStackPanel.Children.Add(UCP);
            return true;
        }

        public void SetParameter(int Index, double wert)
        {
            // XmlConvert writes the index and value independent of culture, so 0.5 stays 0.5 where
            // a comma locale would give 0,5.
            OnCoreEvent(new List<string> { UnitName, "SetParameter", XmlConvert.ToString(Index), XmlConvert.ToString(wert) });
        }

        private void TheSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            foreach (UC_VSTParameter Para in TheStackPanel.Children)
            {
                Slider LB = sender as Slider;
                // Tags are compared as object references; the sender's own row always matches
                // because its Tag is the same string object.
                if (Para.TheSlider.Tag == LB.Tag)
                    SetParameter(Convert.ToInt32(LB.Tag), LB.Value);
            }
        }
    }
}
