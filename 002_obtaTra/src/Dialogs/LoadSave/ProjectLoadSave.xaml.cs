/*
 * Lets the user open or save a project by name, exchanging string command lists with the engine.
 * When the dialog loads, it raises a request for the available projects; the reply comes back
 * through Execute, which refills the bound list and selects the current project. Selecting a list
 * entry copies it into the name box, and the button checks that name against the list before
 * raising a save or load command and closing with a positive result.
 */
using GUILink.Interfaces;
using GUILink.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace obtaTra.Dialogs.LoadSave
{
    /// <summary>
    /// Interaction logic for LoadSave.xaml
    /// </summary>
    public partial class ProjectLoadSave : DialogWindow
    {
        public enum DialogType { ProjectOpen, ProjectSave };
        DialogType DlgType { get; set; }
        ObservableCollection<string> ListOfProjects { get; set; }

        public ProjectLoadSave(DialogType type)
        {
            InitializeComponent();
            ListOfProjects = new ObservableCollection<string>();
            // Binding the list to this collection makes later Clear and Add calls show up in the
            // list.
            LsTBoxName.ItemsSource = ListOfProjects;
            this.DlgType = type;
            BtnLoadSave.Content = DlgType == DialogType.ProjectOpen?"Open":"Save";
            this.Title = DlgType == DialogType.ProjectOpen ? "Open project" : "Save project ";
            ImageState.Source = DlgType == DialogType.ProjectOpen ? new System.Windows.Media.Imaging.BitmapImage(new Uri("Images/open.png", UriKind.Relative)) : new System.Windows.Media.Imaging.BitmapImage(new Uri("Images/save.png", UriKind.Relative));
            // The name box is hidden in open mode, so there its text comes from selecting a list
            // entry.
            TxTBoxName.Visibility = DlgType == DialogType.ProjectOpen ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        }

        public override bool Execute(List<string> Commands)
        {
            // Index 1 holds the command name; unrecognised commands and the two empty cases are
            // ignored, and true is returned in every case.
            switch (Commands[1])
            {
                case "ProjectsAvailable":
                    ProjectsAvailable(Commands);
                    break;
                case "ProjectIsModified":
                    break;
                case "Error":
                    break;
            }
            return true;
        }
        // Event to connect with engine and settings
        public override event EventHandler<GUIEventArgs> CoreEvent;

        protected override void OnCoreEvent(List<string> param)
        {
            if (CoreEvent != null)
                CoreEvent(this, new GUIEventArgs(param));
        }

        void ProjectSave(string name)
        {
            // Every outgoing command starts with the target Controller, then the command name and
            // its arguments.
            OnCoreEvent(new List<string> { "Controller", "ProjectSave", name });
        }

        void ProjectLoad(string name)
        {
            OnCoreEvent(new List<string> { "Controller", "ProjectLoad", name });
        }

        void ProjectsGetAvailable()
        {
            OnCoreEvent(new List<string> { "Controller", "ProjectsGetAvailable" });
        }

        void ProjectsAvailable(List<string> lst)
        {
            ListOfProjects.Clear();
            // Expected layout: [target, ProjectsAvailable, current, name1, name2, ...]; for [x,
            // ProjectsAvailable, B, A, B] the list becomes A, B and B is selected.
            string curr = lst[2];
            lst.Skip(3).ToList().ForEach(x=>ListOfProjects.Add(x));
            // This selection raises SelectionChanged, which copies the name into the name box.
            LsTBoxName.SelectedItem = curr;
        }

        private void BtnLoadSave_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            string name = TxTBoxName.Text;
            // Exact, case-sensitive match against the listed projects.
            bool exists = ListOfProjects.Any(x => x == name);
            if(DlgType == DialogType.ProjectSave)
            {
                if (name.Trim() == "")
                {
                    System.Windows.MessageBox.Show("Please choose not empty name");
                    return;
                }
                if (exists)
                {
                    // No is the default; answering Yes clears exists so the save goes ahead, while
                    // No leaves the dialog open.
                    if (System.Windows.MessageBox.Show(name + " already exists. Overwrite?", "Save", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No) ==  System.Windows.MessageBoxResult.Yes)
                            exists = false;
                }
                if (!exists)
                {
                    ProjectSave(name);
                    this.DialogResult = true;
                }
            }
            else
            {
                if (!exists)
                {
                    System.Windows.MessageBox.Show(name + " not exists!", "Load", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                    return;
                }
                ProjectLoad(name);
                this.DialogResult = true;
            }
        }

        private void BtnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void LsTBoxName_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Nothing selected leaves the name box as it is.
            if (LsTBoxName.SelectedItem == null)
                return;
            TxTBoxName.Text = LsTBoxName.SelectedItem.ToString();
        }

        private void ProjectLoadSave_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            ProjectsGetAvailable();
        }
    }
}
