/*
 * Models one output of the matrix switcher: which input feeds it, and the choices shown for it.
 * Changing InOfOut runs InputChanged, which turns the 1-based selection into a SetRoute or
 * DeleteRoute command with zero-based indices and raises it through InputPropertyChanged.
 * SwitcherOutDevices creates and collects these outputs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Xml;

namespace obtaTra.Dialogs.MatrixSwitcherUI
{
    public class SwitcherEventArgs : EventArgs
    {
        public List<string> Params { get; private set; }

        public SwitcherEventArgs(List<string> Params)
        {
            this.Params = Params;
        }
    }

    public class SwitcherOut : DependencyObject
    {
        /// <summary>
        /// Index 0 holds "---" and index n holds "n", so a list position equals InOfOut and
        /// position 0 means no input is routed.
        /// </summary>
        List<string> TheSwitcherInList = new List<string>(); 

        public SwitcherOut(string Name, int iNo,int INScnt)
        {
            SwitcherOutName = Name;
            SwitcherOutNo = iNo.ToString();
            // SwitcherOutNo is the 1-based number shown, and SwitcherOutInt is the zero-based
            // index used in commands; output 1 becomes 0.
            SwitcherOutInt = iNo-1;

            TheSwitcherInList.Add("---");

            for (int inp = 1; inp <= INScnt; inp++)
            {
                TheSwitcherInList.Add(inp.ToString());  
            }
        }

        public string SwitcherOutName { get; set; }
        public string SwitcherOutNo { get; set; }
        public int SwitcherOutInt { get; set; }
        public bool HasConnection { get; set; }

        /// <summary>
        /// The default 0 selects "---". The callback does not fire for the default, only for later
        /// changes.
        /// </summary>
        public static readonly DependencyProperty InOfOutProperty =
  DependencyProperty.Register("InOfOut", typeof(int),
  typeof(SwitcherOut),
  new UIPropertyMetadata(0, new PropertyChangedCallback(InputChanged)));

        public int InOfOut
        {
            get { return (int)GetValue(InOfOutProperty); }
            set 
            { 
                SetValue(InOfOutProperty, value);
                if (value > -1)
                {
                    HasConnection = true;
                }
                else
                {
                    HasConnection = false;
                }
            }
        }

        public static void InputChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            SwitcherOut swOut = (SwitcherOut)sender;
            // Example: InOfOut 3 sends ["SetRoute","2",out]. Going back from 3 to 0 sends
            // ["DeleteRoute","2",out], taking the input from the old value.
            int iIn = (int)e.NewValue - 1;

            if (iIn > -1)
            {
                swOut.OnInputChanged(new List<string> { "SetRoute", XmlConvert.ToString(iIn), XmlConvert.ToString(swOut.SwitcherOutInt) });
                swOut.HasConnection = true;
            }
            else
            {
                swOut.OnInputChanged(new List<string> { "DeleteRoute", XmlConvert.ToString((int)e.OldValue - 1), XmlConvert.ToString(swOut.SwitcherOutInt) });
                swOut.HasConnection = false;
            }
        }

        public event EventHandler<SwitcherEventArgs> InputPropertyChanged;

        private void OnInputChanged(List<string> Params)
        {
            if (InputPropertyChanged != null)
            {
                InputPropertyChanged(this, new SwitcherEventArgs(Params));
            }
        }

        public List<string> SwitcherInList
        {
            get { return TheSwitcherInList; }
            // Assigning appends the given items to the current list instead of replacing it.
            set { TheSwitcherInList.AddRange(value); }
        }
    }

    public class SwitcherOutDevices : ObservableCollection<SwitcherOut>
    {
        public void AddSwitcherOutDevice(string sName, int iNo, int INScnt)
        {
            SwitcherOut swOut = new SwitcherOut(sName, iNo, INScnt);
            this.Add(swOut);
        }
    }
}
