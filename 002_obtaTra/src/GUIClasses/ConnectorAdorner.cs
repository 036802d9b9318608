using obtaTra.UserControls;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace obtaTra.GUIClasses
{
    /// <summary>
    /// Shown while a wire is dragged from a pin: draws it to the mouse and, when the button is
    /// released over another pin, asks the designer to connect both.
    /// </summary>
    public class ConnectorAdorner : Adorner
    {
        readonly ProjectDesigner designer;
        readonly ConnectorPin sourcePin;
        readonly Pen pen = new Pen(Brushes.Orange, 1.5);
        Point current;

        public ConnectorAdorner(ProjectDesigner designer, ConnectorPin sourcePin) : base(designer)
        {
            this.designer = designer;
            this.sourcePin = sourcePin;
            current = sourcePin.Position;
            Cursor = Cursors.Cross;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (!IsMouseCaptured) CaptureMouse();
                current = e.GetPosition(this);
                InvalidateVisual();
            }
            else
                Remove();
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            ConnectorPin target = PinAt(e.GetPosition(designer));
            Remove();
            if (target != null && target != sourcePin)
                designer.Connect(sourcePin, target);
        }

        void Remove()
        {
            if (IsMouseCaptured) ReleaseMouseCapture();
            // The pin adds an adorner on each move before the first one takes the mouse, so all
            // of them go.
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(designer);
            if (layer == null) return;
            foreach (Adorner a in (layer.GetAdorners(designer) ?? new Adorner[0]).OfType<ConnectorAdorner>().ToList())
                layer.Remove(a);
        }

        ConnectorPin PinAt(Point p)
        {
            DependencyObject hit = designer.InputHitTest(p) as DependencyObject;
            while (hit != null && !(hit is ConnectorPin))
                hit = VisualTreeHelper.GetParent(hit);
            return hit as ConnectorPin;
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            // The transparent fill lets the adorner receive the mouse over the whole designer.
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(RenderSize));
            dc.DrawLine(pen, sourcePin.Position, current);
        }
    }
}
