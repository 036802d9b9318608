/*
 * Dialog that shows the presets held by a controller and the devices in the current selection, and
 * lets the user load, save or delete presets. Requests go out through OnCoreEvent as string lists
 * that start with "Controller" and a command name. Replies come back through Execute, which
 * dispatches on the list's second element. The flag bSelectPreset links choosing a preset to the
 * next SelectionChanged call, so that refresh does not undo the choice.
 */
using GUILink.Events;
using obtaTra.GUIClasses;
using obtaTra.UserControls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace obtaTra.Dialogs.Presets
{
    /// <summary>
    /// Interaktionslogik für Presets.xaml
    /// </summary>
    public partial class Presets : DialogWindow
    {
        /// <summary>
        /// Set when a preset is chosen or its units arrive. SelectionChanged reads it once and then
        /// clears it, so only the next refresh keeps the preset selected and the Load button shown.
        /// </summary>
        private bool bSelectPreset;
        private List<ISelectable> currentSelection;


        internal List<ISelectable> CurrentSelection
        {
            get { return currentSelection; }
            set { currentSelection = value; }
        }

        private PresetDevices PresetDevicesLst;

        public Presets()
        {
            InitializeComponent();
            PresetDevicesLst = new PresetDevices();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // CurrentSelection must be assigned before this runs, because SelectionChanged
            // enumerates it and casts each entry to UserItem.
            Lst_Devices.ItemsSource = PresetDevicesLst;
            OnCoreEvent(new List<string> { "Controller", "GetPresets" });
            SelectionChanged();
        }

        public override bool Execute(List<string> Commands)
        {
            // Commands[1] holds the reply name. Any other name is ignored, and true is still
            // returned.
            switch (Commands[1])
            {
                case "GetPresetsResp":
                    GetPresetsResp(Commands);
                    break;

                case "GetUnitsOfPresetResp":
                    GetUnitsOfPresetResp(Commands);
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

        private void GetPresetsResp(List<string> commands)
        {
            // Entries from index 2 onward are preset names. They are appended, not replaced, which
            // is why the save path clears the list before asking again.
            for (int i = 2; i < commands.Count; i++)
                Lst_Presets.Items.Add(commands[i]);
        }

        public event EventHandler<GUIEventArgs> SelectEvent;

        private void GetUnitsOfPresetResp(List<string> commands)
        {
            bSelectPreset = true;

            // Drops the first element before forwarding, so SelectEvent subscribers receive a list
            // that starts with the reply name. This changes the caller's list in place.
            commands.RemoveAt(0);
            PresetDevicesLst.Clear();

            if (SelectEvent != null)
                SelectEvent(this, new GUIEventArgs(commands));
        }

        internal void SelectionChanged()
        {
            PresetDevicesLst.Clear();

            foreach (UserItem ItemDev in currentSelection)
                PresetDevicesLst.AddPresetDevice(ItemDev.Name, ItemDev.DisplayTyp);

            // With no preset choice pending, a new selection no longer matches any preset, so the
            // preset is deselected and loading is hidden.
            if (!bSelectPreset)
            {
                Lst_Presets.SelectedIndex = -1;
                B_LoadPreset.Visibility = Visibility.Hidden;
            }

            bSelectPreset = false;
        }

        private void Lst_Presets_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting SelectedIndex to -1 in SelectionChanged raises this handler with no item,
            // and returning here avoids calling ToString on null.
            if (Lst_Presets.SelectedItem == null)
                return;

            OnCoreEvent(new List<string> { "Controller", "GetUnitsOfPreset", Lst_Presets.SelectedItem.ToString() });
            // Copying the name into the text box means a later save overwrites this preset, after
            // confirmation.
            TB_NewName.Text = Lst_Presets.SelectedItem.ToString();

            B_LoadPreset.Visibility = Visibility.Visible;
            bSelectPreset = true;
        }

        private void B_LoadPreset_Click(object sender, RoutedEventArgs e)
        {
            if (Lst_Presets.SelectedIndex < 0)
                return;

            String sPreset = Lst_Presets.SelectedItem.ToString();
            List<string> Query = new List<string>() { "Controller", "LoadPreset", sPreset };
            OnCoreEvent(Query);
        }

        private void B_SavePreset_Click(object sender, RoutedEventArgs e)
        {
            // IndexOf compares the exact text with the listed names. A match asks for confirmation
            // before overwriting.
            if (Lst_Presets.Items.IndexOf(TB_NewName.Text) > -1)
            {
                if (MessageBox.Show("Proceed with OK will override a preset: " + TB_NewName.Text, "Preset exists", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                    return;
            }

            List<string> Query = new List<string>() { "Controller", "NewPreset", TB_NewName.Text };

            // Only device names are sent; the type is kept for display alone.
            foreach (var ItemDev in PresetDevicesLst)
                Query.Add(ItemDev.PresetDevName);

            OnCoreEvent(Query);

            Lst_Presets.Items.Clear();
            Query.Clear();
            Query.Add("Controller");
            Query.Add("GetPresets");
            OnCoreEvent(Query);
        }

        private void Lst_Presets_KeyDown(object sender, KeyEventArgs e)
        {
            if (Lst_Presets.SelectedIndex < 0)
                return;

            if (e.Key == Key.Delete)
            {
                if (MessageBox.Show("Do you want to delete preset: " + Lst_Presets.SelectedItem.ToString(), "Delete", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                    return;

                List<string> Query = new List<string>() { "Controller", "DeletePreset", Lst_Presets.SelectedItem.ToString() };
                OnCoreEvent(Query);
                // The entry is removed locally right after the request, without waiting for a
                // reply.
                Lst_Presets.Items.Remove(Lst_Presets.SelectedItem);
            }
        }
    }

    //------------------------------------
    // Preset
    //------------------------------------

    public class PresetDevice : DependencyObject
    {
        string _Name;
        string _Typ;

        public PresetDevice(string Name, string IP)
        {
            _Name = Name;
            _Typ = IP;
        }

        /// <summary>
        /// Overwrites both fields of this instance rather than adding anything.
        /// </summary>
        public void AddPresetDevice(string Name, string IP)
        {
            _Name = Name;
            _Typ = IP;
        }

        public string PresetDevName
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public string PresetDevTyp
        {
            get { return _Typ; }
            set { _Typ = value; }
        }
    }

    /// <summary>
    /// Bound to Lst_Devices in Grid_Loaded. Because it is observable, Clear and AddPresetDevice
    /// update the list view directly.
    /// </summary>
    public class PresetDevices : ObservableCollection<PresetDevice>
    {
        public void AddPresetDevice(string sName, string sTyp)
        {
            PresetDevice pItem = new PresetDevice(sName, sTyp);
            Add(pItem);
        }
    }
}
