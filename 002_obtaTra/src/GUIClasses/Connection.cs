using obtaTra.UserControls;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace obtaTra.GUIClasses
{
    /// <summary>
    /// A wire on the project designer from an output pin (Source) to an input pin (Sink), drawn
    /// as a right-angled polyline or, when ConnectorDesignRect is false, as a Bezier curve.
    /// </summary>
    public class Connection : Shape
    {
        public static bool ConnectorDesignRect { get; set; }

        public ConnectorPin Source { get; private set; }
        public ConnectorPin Sink { get; private set; }

        /// <summary>Unit names of both ends, read from the owners so a rename is followed.</summary>
        public string ParentSourceUI { get { return Source.ParentDesignerItem.Name; } }
        public string ParentSinkUI { get { return Sink.ParentDesignerItem.Name; } }

        public Connection(ConnectorPin source, ConnectorPin sink)
        {
            Source = source;
            Sink = sink;
            Stroke = Brushes.LightGray;
            StrokeThickness = 2;
            IsHitTestVisible = false;
            source.Connections.Add(this);
            sink.Connections.Add(this);
            source.PropertyChanged += Pin_PropertyChanged;
            sink.PropertyChanged += Pin_PropertyChanged;
        }

        void Pin_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            InvalidateMeasure();
            InvalidateVisual();
        }

        protected override Geometry DefiningGeometry
        {
            get
            {
                Point a = Source.Position, b = Sink.Position;
                StreamGeometry g = new StreamGeometry();
                using (StreamGeometryContext ctx = g.Open())
                {
                    ctx.BeginFigure(a, false, false);
                    if (ConnectorDesignRect)
                    {
                        double midY = (a.Y + b.Y) / 2;
                        ctx.PolyLineTo(new[] { new Point(a.X, midY), new Point(b.X, midY), b }, true, false);
                    }
                    else
                        ctx.BezierTo(new Point(a.X, a.Y + 60), new Point(b.X, b.Y - 60), b, true, false);
                }
                g.Freeze();
                return g;
            }
        }
    }
}
