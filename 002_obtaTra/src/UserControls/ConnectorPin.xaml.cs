/*
 * A connection pin on a designer item. It takes its side and number from its Name, keeps a list of
 * Connection objects, and tracks its centre in ProjectDesigner coordinates. Every layout pass
 * recomputes Position, which raises PropertyChanged only on change. A left click on a bottom pin
 * with connections sends a DisconnectPins message to the designer and removes its first connection
 * from the sink pin, the canvas and its own list. The click also records a drag start, and moving
 * with the button held adds a ConnectorAdorner to the designer's adorner layer. GetInfo packs the
 * pin's geometry for consumers of ConnectorInfo.
 */
namespace obtaTra.UserControls
{
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Documents;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.ComponentModel;
	using System.Windows.Media.Animation;
	using obtaTra.GUIClasses;

    public partial class ConnectorPin : UserControl, INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// Holds a designer-relative point while a drag may start, and null otherwise. It is set on
        /// mouse down only when a designer is found, and cleared by a move with the button
        /// released.
        /// </summary>
        private Point? dragStartPoint = null;
        private string pinName;
        private string name;
        private System.Collections.Generic.List<Connection> connections;
        private Point position;

        #endregion

        #region Properties

        public ConnectorOrientation Orientation
        {
            get
            {
                // Any name starting with "O" makes a bottom pin. Every other name, including an
                // empty one, makes a top pin.
                if (this.Name.StartsWith("O"))
                {
                    return ConnectorOrientation.Bottom;
                }
                else
                {
                    return ConnectorOrientation.Top;
                }
            }

            set
            {
                // The side follows from the pin name (see get), so a set value is not kept.
            }
        }

        public string PinName
        {
            get
            {
                // Falls back to Name, which XAML sets only after the constructor has run.
                return string.IsNullOrEmpty(pinName) ? this.Name : pinName;
            }
            set
            {
                pinName = value;
            }
        }

        public int PinNumber
        {
			get
			{
				// Bottom names lose three leading characters and top names lose two. The rest must
				// be an integer string, or XmlConvert throws. For example, "Out12" gives 12 and
				// "In3" gives 3. The stripped text is also written to the name field.
				if (this.Orientation == ConnectorOrientation.Bottom)
					name = this.Name.Remove(0, 3);
		        else
					name = this.Name.Remove(0, 2);

				return System.Xml.XmlConvert.ToInt32(name);
			}
        }

        public ConnectorPin()
        {
            this.InitializeComponent();
            // Name is only set by XAML after the constructor runs, so this stores the empty name
            // and PinName falls back to Name when read.
            this.PinName = this.Name;
        }

        public System.Collections.Generic.List<Connection> Connections
        {
            get
            {
                // Created on first read, so callers never see a null list.
                if (this.connections == null)
                    this.connections = new System.Collections.Generic.List<Connection>();
                return this.connections;
            }
        }

        /// <summary>
        /// Each read walks the logical tree again and yields null when no UserItem is above the
        /// pin.
        /// </summary>
        public UserItem ParentDesignerItem
        {
            get
            {
                return this.GetParentUserItem(this);
            }
        }

        // look for parent which is designeritem
        private UserItem GetParentUserItem(DependencyObject element)
        {
            // Follows logical parents, not visual ones, and starts at the element itself.
            while (element != null && !(element is UserItem))
            {
                element = LogicalTreeHelper.GetParent(element);
            }

            return element as UserItem;
        }

        public Point Position
        {
            get
            {
                return position;
            }

            set
            {
                // The guard matters because LayoutUpdated fires often and would otherwise flood
                // listeners.
                if (position != value)
                {
                    position = value;
                    this.OnPropertyChanged("Position");
                }
            }
        }
        #endregion

        #region Internal Methods
        internal ConnectorInfo GetInfo()
        {
            // Left and Top are the item's attached Canvas coordinates, and the size is its
            // rendered size.
            return new ConnectorInfo
            {
                UserItemLeft = Canvas.GetLeft(this.ParentDesignerItem),
                UserItemTop = Canvas.GetTop(this.ParentDesignerItem),
                UserItemSize = new Size(this.ParentDesignerItem.ActualWidth, this.ParentDesignerItem.ActualHeight),
                Orientation = this.Orientation, 
                Position = this.Position
            };
        }
        #endregion

        #region Event Handlers
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            // Copying to a local keeps the null check and the call on the same delegate.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        //how to delete unwanted connections
        private void Rectangle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Collections.Generic.List<string> msg = new System.Collections.Generic.List<string>();

            base.OnMouseLeftButtonDown(e);
            msg.Add("Controller");
            msg.Add("DisconnectPins");
            ProjectDesigner designer = GetDesignerCanvas(this);
            // Only bottom pins disconnect on click, and only their first connection per click.
            if (this.Orientation == ConnectorOrientation.Bottom && this.Connections.Count > 0)
            {
                // Each ID is the owning UI's name, a dot, then the pin name. The message reads
                // Controller, DisconnectPins, source ID, sink ID.
                string ffromPinID = this.Connections[0].ParentSourceUI + "." + this.Name;
                msg.Add(ffromPinID);
                string ttoPinID = this.Connections[0].ParentSinkUI + "." + this.Connections[0].Sink.Name;
                msg.Add(ttoPinID);
                designer.Subs_CoreEvent(this, new GUILink.Events.GUIEventArgs(msg));

                UserItem temp = this.Connections[0].Sink.ParentDesignerItem;
                ConnectorPin temp2 = this.Connections[0].Sink;
                // Goes on only if the sink pin sits in its item's TopPins. It then removes the
                // first entry in the sink's list whose Source matches this connection's Source.
                for (int i = 0; i < temp.TopPins.Children.Count; i++)
                {
                    if (temp2 == temp.TopPins.Children[i])
                    {
                        Connection f = null;
                        foreach (Connection item in temp2.Connections)
                        {
                            if (item.Source == this.Connections[0].Source)
                            {
                                f = item;
                                break;
                            }
                        }
                        if (f != null)
                            temp2.Connections.Remove(f);
                    }
                }
                // The Connection element is removed from the canvas before it leaves the local
                // list, because it is read through Connections[0]. Further connections stay for
                // the next click.
                GetDesignerCanvas(this.Parent).Children.Remove(this.Connections[0]);
                this.Connections.RemoveAt(0);

            }

            // The start point is in designer coordinates. Marking the event handled stops outer
            // handlers from treating the click as unhandled.
            if (designer != null)
            {
                this.dragStartPoint = new Point?(e.GetPosition(designer));
                e.Handled = true;
            }
        }

        private void Rectangle_MouseMove(object sender, MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Releasing the button cancels any pending drag.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                this.dragStartPoint = null;
            }

            if (this.dragStartPoint.HasValue)
            {
                ProjectDesigner designer = GetDesignerCanvas(this);
                if (designer != null)
                {
                    AdornerLayer layer = AdornerLayer.GetAdornerLayer(designer);
                    if (layer != null)
                    {
                        // Create connector adorner, when dragging
                        ConnectorAdorner adorner = new ConnectorAdorner(designer, this);
                        if (adorner != null)
                        {
                            layer.Add(adorner);
                            e.Handled = true;
                        }
                    }
                }
            }
        }

        private void UserControl_LayoutUpdated(object sender, EventArgs e)
        {
            ProjectDesigner designer = GetDesignerCanvas(this);
            if (designer != null)
            {
                // Maps the pin's centre from local to designer coordinates, using the Width and
                // Height set on the control rather than ActualWidth and ActualHeight.
                this.Position = this.TransformToAncestor(designer).Transform(new Point(this.Width / 2, this.Height / 2));
            }
        }

        private ProjectDesigner GetDesignerCanvas(DependencyObject element)
        {
            // The same logical-tree walk as GetParentUserItem, giving null when no ProjectDesigner
            // is above.
            while (element != null && !(element is ProjectDesigner))
                element = LogicalTreeHelper.GetParent(element);

            return element as ProjectDesigner;
        }
        #endregion

     
    }
}
