using System.Windows.Controls;

namespace obtaTra.Dialogs.VSTPluginUI
{
    /// <summary>
    /// One VST plug-in parameter: its name, a slider for the 0..1 value, the value as the plug-in
    /// displays it and its unit.
    /// </summary>
    public partial class UC_VSTParameter : UserControl
    {
        public UC_VSTParameter(int index, string name, string display, string unit, double value)
        {
            InitializeComponent();
            TB_Name.Text = name;
            TB_Value.Text = display;
            TB_Unit.Text = unit;
            TheSlider.Value = value;
        }
    }
}
