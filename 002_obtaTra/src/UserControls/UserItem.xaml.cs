using obtaTra.GUIClasses;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace obtaTra.UserControls
{
    /// <summary>
    /// One unit on the project designer: its name, its type, input pins "In1..n" on top and
    /// output pins "Out1..n" below. It is moved with the mouse; a double click opens its dialog.
    /// </summary>
    public partial class UserItem : UserControl, ISelectable, IGroupable
    {
        /// <summary>
        /// The unit name. It hides the element name, which would reject server names that are no
        /// identifiers.
        /// </summary>
        public new string Name { get; private set; }
        public string Typ { get; private set; }
        public string DisplayTyp { get; private set; }
        public int Ins { get; private set; }
        public int Outs { get; private set; }
        public bool HasGui { get; private set; }
        public string FreeParam { get; private set; }

        Point? dragStart;
        Point startPos;

        public UserItem(string typ, string name, int ins, int outs, string displayName, bool hasGui, string freeParam)
        {
            InitializeComponent();
            Typ = typ;
            Name = name;
            DisplayTyp = displayName;
            Ins = ins;
            Outs = outs;
            HasGui = hasGui;
            FreeParam = freeParam;
            TB_Name.Text = name;
            TB_Typ.Text = displayName;
            for (int i = 1; i <= ins; i++)
                TopPins.Children.Add(new ConnectorPin { Name = "In" + i, ToolTip = "In" + i, Margin = new Thickness(2, 0, 2, 0) });
            for (int i = 1; i <= outs; i++)
                BottomPins.Children.Add(new ConnectorPin { Name = "Out" + i, ToolTip = "Out" + i, Margin = new Thickness(2, 0, 2, 0) });
            Canvas.SetLeft(this, 0);
            Canvas.SetTop(this, 0);
        }

        /// <summary>
        /// Shows the new name after the server renamed the unit.
        /// </summary>
        public void Rename(string name)
        {
            Name = name;
            TB_Name.Text = name;
        }

        public bool MLConnected
        {
            set { LED_ML.Fill = value ? Brushes.LimeGreen : Brushes.DarkRed; }
        }

        public ConnectorPin GetPin(string pinName)
        {
            foreach (ConnectorPin pin in TopPins.Children)
                if (pin.Name == pinName) return pin;
            foreach (ConnectorPin pin in BottomPins.Children)
                if (pin.Name == pinName) return pin;
            return null;
        }

        #region ISelectable, IGroupable
        bool isSelected;
        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                Body.BorderBrush = value ? Brushes.Orange : Brushes.Gray;
            }
        }

        readonly Guid id = Guid.NewGuid();
        public Guid ID { get { return id; } }
        public Guid ParentID { get; set; }
        public bool IsGroup { get; set; }
        #endregion

        ProjectDesigner Designer { get { return Parent as ProjectDesigner; } }

        private void Body_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Designer == null) return;
            if (e.ClickCount == 2)
            {
                Designer.OpenDialog(this);
                e.Handled = true;
                return;
            }
            Designer.Select(this, (Keyboard.Modifiers & ModifierKeys.Control) != 0);
            dragStart = e.GetPosition(Designer);
            startPos = new Point(Canvas.GetLeft(this), Canvas.GetTop(this));
            Body.CaptureMouse();
            e.Handled = true;
        }

        private void Body_MouseMove(object sender, MouseEventArgs e)
        {
            if (!dragStart.HasValue || Designer == null) return;
            Vector delta = e.GetPosition(Designer) - dragStart.Value;
            Canvas.SetLeft(this, Math.Max(0, startPos.X + delta.X));
            Canvas.SetTop(this, Math.Max(0, startPos.Y + delta.Y));
        }

        private void Body_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!dragStart.HasValue) return;
            dragStart = null;
            Body.ReleaseMouseCapture();
            if (Designer != null && (Canvas.GetLeft(this) != startPos.X || Canvas.GetTop(this) != startPos.Y))
                Designer.ItemMoved(this);
        }
    }
}
