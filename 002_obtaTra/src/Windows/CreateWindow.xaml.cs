using GUILink.Events;
using obtaTra.GUIClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace obtaTra.Windows
{
    /// <summary>
    /// Asks for the unit that a toolbox template creates: its name, its channel counts and, for
    /// Input/Output, the sound card or, for VSTPlugIn, the plug-in from the server's lists. The
    /// template gives the largest counts (Ins/Outs, 0 = none) and the counts to start with
    /// (STIn/STOut); outputs of -2 follow the inputs. The results are left in the _Unit* fields;
    /// _UnitTyp stays null when the dialog is cancelled.
    /// </summary>
    public partial class CreateWindow : Window
    {
        internal string _UnitTyp, _UnitName, _FreeParam, _Device, _DisplayName;
        internal int _UnitInP, _UnitOutP;

        readonly string UnitTyp, DisplayName;
        readonly int MaxIns, MaxOuts;
        readonly bool OutsFollowIns;

        public CreateWindow(string name, int ins, int outs, int stIn, int stOut, string displayName, ProjectDesigner designer)
        {
            InitializeComponent();
            UnitTyp = name;
            DisplayName = displayName;
            MaxIns = ins;
            MaxOuts = outs;
            OutsFollowIns = outs == -2 || stOut == -2;

            TB_Typ.Text = displayName;
            // The first free "<type><n>"; unit names must be valid element names in the GUI.
            List<string> used = designer.Children.OfType<UserControls.UserItem>().Select(x => x.Name).ToList();
            int n = 1;
            while (used.Contains(name + n)) n++;
            TB_Name.Text = name + n;

            TB_Ins.Text = stIn.ToString();
            TB_Ins.IsEnabled = ins > 0;
            TB_Outs.Text = OutsFollowIns ? TB_Ins.Text : stOut.ToString();
            TB_Outs.IsEnabled = outs > 0 && !OutsFollowIns;

            bool card = name == "Input" || name == "Output";
            TB_DeviceLabel.Visibility = CB_Device.Visibility = card ? Visibility.Visible : Visibility.Collapsed;
            TB_VSTLabel.Visibility = CB_VST.Visibility = name == "VSTPlugIn" ? Visibility.Visible : Visibility.Collapsed;
        }

        public event EventHandler<GUIEventArgs> CoreEvent;

        /// <summary>
        /// Takes the server's lists: "AvailableSoundcards" entries "name\tins\touts\tid",
        /// "AvailableVSTPlugins" entries "plugin\tins\touts".
        /// </summary>
        public bool Execute(List<string> Commands)
        {
            ComboBox target;
            switch (Commands[1])
            {
                case "AvailableSoundcards": target = CB_Device; break;
                case "AvailableVSTPlugins": target = CB_VST; break;
                default: return false;
            }
            target.Items.Clear();
            foreach (string entry in Commands.Skip(2))
                target.Items.Add(new ComboBoxItem { Content = entry.Split('\t')[0], Tag = entry.Split('\t') });
            if (target.Items.Count > 0)
                target.SelectedIndex = 0;
            return true;
        }

        private void TB_Ins_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (OutsFollowIns && TB_Outs != null)
                TB_Outs.Text = TB_Ins.Text;
        }

        private void CB_Device_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string[] card = (CB_Device.SelectedItem as ComboBoxItem)?.Tag as string[];
            if (card == null || card.Length < 4) return;
            // An Input unit outputs the card's inputs, an Output unit takes the card's outputs.
            if (UnitTyp == "Input") TB_Outs.Text = card[1];
            else TB_Ins.Text = card[2];
        }

        private void CB_VST_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string[] plugin = (CB_VST.SelectedItem as ComboBoxItem)?.Tag as string[];
            if (plugin == null || plugin.Length < 3) return;
            TB_Ins.Text = plugin[1];
            TB_Outs.Text = plugin[2];
        }

        private void Btn_OK_Click(object sender, RoutedEventArgs e)
        {
            int ins, outs;
            string name = TB_Name.Text.Trim();
            if (!int.TryParse(TB_Ins.Text, out ins) || !int.TryParse(TB_Outs.Text, out outs) || ins < 0 || outs < 0
                || (MaxIns > 0 && ins > MaxIns) || (MaxOuts > 0 && !OutsFollowIns && outs > MaxOuts))
            {
                MessageBox.Show("Channel counts: inputs 0.." + MaxIns + ", outputs 0.." + MaxOuts, Title);
                return;
            }
            if (!System.CodeDom.Compiler.CodeGenerator.IsValidLanguageIndependentIdentifier(name))
            {
                MessageBox.Show("The name must start with a letter and hold only letters, digits and _", Title);
                return;
            }

            string[] card = (CB_Device.SelectedItem as ComboBoxItem)?.Tag as string[];
            string[] plugin = (CB_VST.SelectedItem as ComboBoxItem)?.Tag as string[];
            _FreeParam = "";
            _Device = "";
            if (CB_Device.Visibility == Visibility.Visible)
            {
                if (card == null) { MessageBox.Show("No sound card", Title); return; }
                _FreeParam = card[3];
                _Device = card[0];
            }
            else if (CB_VST.Visibility == Visibility.Visible)
            {
                if (plugin == null) { MessageBox.Show("No VST plug-in", Title); return; }
                _FreeParam = plugin[0];
            }

            _UnitTyp = UnitTyp;
            _UnitName = name;
            _UnitInP = ins;
            _UnitOutP = outs;
            _DisplayName = DisplayName;
            DialogResult = true;
        }
    }
}
