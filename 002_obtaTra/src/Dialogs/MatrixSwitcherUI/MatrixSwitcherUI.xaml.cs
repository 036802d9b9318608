/*
 * Builds a matrix router view in which each output row picks one input from a drop-down list. The
 * constructor creates one SwitcherOut per output and subscribes to its InputPropertyChanged event.
 * Each SetRoute or DeleteRoute raised there gets the device name put in front and leaves through
 * CoreEvent. Execute feeds RespSetRoute replies back into the matching output's InOfOut.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Xml;
using obtaTra.GUIClasses;
using iSContentControl.UserControls;



namespace obtaTra.Dialogs.MatrixSwitcherUI
{
    public partial class MatrixSwitcherUI : DialogWindow
    {
        SwitcherOutDevices LstOuts;

       ListViewDragDropManager<SwitcherIn> DragDropManager;

        List<string> ListOfIns;

        string DeviceName;

        public MatrixSwitcherUI(string Name, int ins, int outs) : base(Name)
        {
            InitializeComponent();

            DeviceName = Name;
            
            ListOfIns = new List<string>();

            for (int i = 0; i < ins; i++)
            {
                ListOfIns.Add(i.ToString());
            }

            // Outputs are numbered from 1, and each gets an input list of ins entries after a
            // leading "---".
            LstOuts = new SwitcherOutDevices();

            for (int iOuts = 1; iOuts <= outs; iOuts++)
            {
                LstOuts.AddSwitcherOutDevice("Output", iOuts, ins);
            }

            LB_Outs.ItemsSource = LstOuts;

            // Handlers attach only after the whole list is built, so any InOfOut change made
            // before this point raises no command.
            foreach (SwitcherOut so in LstOuts)
            {
                so.InputPropertyChanged += new EventHandler<SwitcherEventArgs>(so_InputPropertyChanged);
            }

        }

        void so_InputPropertyChanged(object sender, SwitcherEventArgs e)
        {
            // The event's list is changed in place, so ["SetRoute","2","0"] leaves as
            // [DeviceName,"SetRoute","2","0"].
            e.Params.Insert(0, DeviceName);

            OnCoreEvent(e.Params);
        }

        /// <summary>
        /// Only RespSetRoute is acted on; every command, known or not, returns true.
        /// </summary>
        public override bool Execute(List<string> Commands)
        {
            string CommandName = Commands[1];

            if (CommandName == "RespSetRoute")
            {
                RespSetRoute(Commands);
            }

            return true;
        }

        public override event EventHandler<GUILink.Events.GUIEventArgs> CoreEvent;

        protected override void OnCoreEvent(List<string> param)
        {
            if (CoreEvent != null)
            {
                CoreEvent(this, new GUILink.Events.GUIEventArgs(param));
            }
        }


        /// <summary>
        /// Expects [.., "RespSetRoute", input, output], with both indices zero-based. For input "2"
        /// and output "0", the output whose SwitcherOutInt is 0 gets InOfOut 3, which is list entry
        /// "3". An input that fails to parse stays 0 and selects entry "1". An output that is not a
        /// number makes XmlConvert throw.
        /// </summary>
        private void RespSetRoute(List<string> commands)
        {
            if (commands.Count < 4) return;

            int iIn = -1;

            foreach (SwitcherOut so in LstOuts)
            {
                if (so.SwitcherOutInt == XmlConvert.ToInt32(commands[3]))
                {
                    int.TryParse(commands[2], out iIn);
                    // Changing InOfOut runs SwitcherOut.InputChanged, which raises SetRoute again
                    // through this window's CoreEvent. Setting the value it already has raises
                    // nothing, because WPF skips unchanged dependency property values.
                    so.InOfOut = (int)iIn + 1;
                }
            }
        }
        
        private void LB_UsedIn_Drop(object sender, DragEventArgs e)
        {
        }

        private void Border_Drop(object sender, DragEventArgs e)
        {
        }

        private void LB_Ins_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void LB_UsedIn_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void LB_Ins_DragEnter(object sender, DragEventArgs e)
        {
        }

        private void LB_Ins_DragLeave(object sender, DragEventArgs e)
        {
        }

        private void LB_Ins_DragOver(object sender, DragEventArgs e)
        {
        }

        private void LB_Ins_Drop(object sender, DragEventArgs e)
        {
        }

        private void DragDropManager_ProcessDrop(object sender, ProcessDropEventArgs<SwitcherIn> e)
        {
        }

        private void BDR_In_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            foreach (SwitcherOut so in LstOuts)
            {
                int iIn = so.InOfOut;
            }
        }
    }


}
