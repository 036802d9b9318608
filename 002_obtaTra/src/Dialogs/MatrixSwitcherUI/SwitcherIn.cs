/*
 * Holds one switcher input as a display name and a number stored as text, plus an observable list
 * that creates and appends such entries.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;

namespace obtaTra.Dialogs.MatrixSwitcherUI
{
    public class SwitcherIn : DependencyObject
    {
        string _Name; 
        string _No;

        public SwitcherIn(string Name, int iNo)
        {
            _Name = Name;
            _No = iNo.ToString();
        }

        /// <summary>
        /// These are plain properties without change notification, so bound views do not see later
        /// edits.
        /// </summary>
        public string SwitcherInName { get { return _Name; } set { _Name = value; } }
        public string SwitcherInNo { get { return _No; } set { _No = value; } }
    }

    public class SwitcherInDevices : ObservableCollection<SwitcherIn>
    {
        public void AddSwitcherInDevice(string sName, int iNo)
        {
            SwitcherIn swin = new SwitcherIn(sName, iNo);
            this.Add(swin);
        }
    }
}
