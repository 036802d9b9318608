using GUILink.Events;
using obtaTra.UserControls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml;

namespace obtaTra.GUIClasses
{
    /// <summary>
    /// The canvas of the project: holds the units (UserItem) and wires (Connection), creates units
    /// from toolbox templates dropped on it, connects pins and moves units. Every request to the
    /// server leaves through CoreEvent.
    /// </summary>
    public class ProjectDesigner : Canvas
    {
        /// <summary>Toolbox templates: Unit elements with name, Ins, Outs, STIn, STOut, displayName, hasGUI.</summary>
        public XmlElement Templates { get; set; }

        public event EventHandler<GUIEventArgs> CoreEvent;
        /// <summary>Raised on a double click on a unit that has a dialog.</summary>
        public event EventHandler<UserItemEventArgs> OpenDialogRequest;
        /// <summary>Raised while a CreateItem waits for its dialog, so its replies can reach it.</summary>
        public event EventHandler<CreateItemEventArgs> CreateItemActive;

        public ProjectDesigner()
        {
            AllowDrop = true;
            Background = System.Windows.Media.Brushes.Transparent;
        }

        public IEnumerable<UserItem> Items { get { return Children.OfType<UserItem>(); } }

        internal List<ISelectable> SelectedItems
        {
            get { return Items.Where(x => x.IsSelected).Cast<ISelectable>().ToList(); }
        }

        public UserItem FindItem(string name)
        {
            return Items.FirstOrDefault(x => x.Name == name);
        }

        public void Subs_CoreEvent(object sender, GUIEventArgs e)
        {
            CoreEvent?.Invoke(sender, e);
        }

        void Send(params string[] msg)
        {
            Subs_CoreEvent(this, new GUIEventArgs(msg.ToList()));
        }

        public void Select(UserItem item, bool add)
        {
            if (!add)
                foreach (UserItem other in Items) other.IsSelected = false;
            item.IsSelected = true;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.Source == this)
                foreach (UserItem item in Items) item.IsSelected = false;
        }

        public void ItemMoved(UserItem item)
        {
            Send(item.Name, "GUISetPos", "Pos",
                Canvas.GetLeft(item).ToString(CultureInfo.InvariantCulture), Canvas.GetTop(item).ToString(CultureInfo.InvariantCulture));
        }

        public void OpenDialog(UserItem item)
        {
            if (item.HasGui)
                OpenDialogRequest?.Invoke(this, new UserItemEventArgs(item));
        }

        /// <summary>
        /// Wires an output pin to an input pin of another unit (either end may be dragged first).
        /// </summary>
        public void Connect(ConnectorPin a, ConnectorPin b)
        {
            ConnectorPin source = a.Orientation == ConnectorOrientation.Bottom ? a : b;
            ConnectorPin sink = source == a ? b : a;
            if (source.Orientation != ConnectorOrientation.Bottom || sink.Orientation != ConnectorOrientation.Top
                || source.ParentDesignerItem == sink.ParentDesignerItem)
                return;
            Send("Controller", "ConnectPins", source.ParentDesignerItem.Name + "." + source.Name, sink.ParentDesignerItem.Name + "." + sink.Name);
            Children.Add(new Connection(source, sink));
        }

        public void RemoveItem(UserItem item)
        {
            foreach (Connection c in Children.OfType<Connection>().Where(c => c.Source.ParentDesignerItem == item || c.Sink.ParentDesignerItem == item).ToList())
            {
                c.Source.Connections.Remove(c);
                c.Sink.Connections.Remove(c);
                Children.Remove(c);
            }
            Children.Remove(item);
        }

        public XmlElement FindTemplate(string typ)
        {
            return Templates?.ChildNodes.OfType<XmlElement>().FirstOrDefault(x => x.GetAttribute("name") == typ);
        }

        /// <summary>
        /// Rebuilds the view from the project the server sends:
        /// &lt;GUI ConnectionDesign&gt;&lt;Units&gt;&lt;Unit Name Type InPins OutPins FreeParam MLConnected Left Top/&gt;&lt;/Units&gt;&lt;Conns&gt;&lt;Conn SourceName SourcePin SinkName SinkPin/&gt;&lt;/Conns&gt;&lt;/GUI&gt;
        /// </summary>
        public void BuildView(XmlElement gui)
        {
            Children.Clear();
            if (gui == null) return;
            bool design;
            if (bool.TryParse(gui.GetAttribute("ConnectionDesign"), out design))
                Connection.ConnectorDesignRect = design;
            foreach (XmlElement unit in gui.SelectNodes("Units/Unit"))
            {
                XmlElement template = FindTemplate(unit.GetAttribute("Type"));
                UserItem item = new CreateItem().CreateNewGUIItem(unit.GetAttribute("Type"), unit.GetAttribute("Name"),
                    XmlConvert.ToInt32(unit.GetAttribute("InPins")), XmlConvert.ToInt32(unit.GetAttribute("OutPins")),
                    template != null ? template.GetAttribute("displayName") : unit.GetAttribute("Type"),
                    template != null && XmlConvert.ToBoolean(template.GetAttribute("hasGUI")), unit.GetAttribute("FreeParam"));
                item.MLConnected = unit.GetAttribute("MLConnected") == "true";
                Canvas.SetLeft(item, double.Parse(unit.GetAttribute("Left"), CultureInfo.InvariantCulture));
                Canvas.SetTop(item, double.Parse(unit.GetAttribute("Top"), CultureInfo.InvariantCulture));
                Children.Add(item);
            }
            foreach (XmlElement conn in gui.SelectNodes("Conns/Conn"))
            {
                ConnectorPin source = FindItem(conn.GetAttribute("SourceName"))?.GetPin(conn.GetAttribute("SourcePin"));
                ConnectorPin sink = FindItem(conn.GetAttribute("SinkName"))?.GetPin(conn.GetAttribute("SinkPin"));
                if (source != null && sink != null)
                    Children.Add(new Connection(source, sink));
            }
        }

        #region toolbox drop, copy and paste
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);
            XmlElement template = e.Data.GetData(typeof(XmlElement)) as XmlElement;
            if (template == null) return;
            Point pos = e.GetPosition(this);
            e.Handled = true;
            // The creation dialog opens after the drag has ended.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                CreateItem ci = new CreateItem();
                ci.CoreEvent += Subs_CoreEvent;
                CreateItemActive?.Invoke(this, new CreateItemEventArgs(ci));
                try
                {
                    ci.InitNewItem(template, PointToScreen(pos), this);
                }
                finally
                {
                    CreateItemActive?.Invoke(this, new CreateItemEventArgs(null));
                }
                AddNew(ci, pos);
            }));
        }

        void AddNew(CreateItem ci, Point pos)
        {
            UserItem item = ci.CreateNewItem();
            ci.CoreEvent -= Subs_CoreEvent;
            if (item == null) return;
            Canvas.SetLeft(item, pos.X);
            Canvas.SetTop(item, pos.Y);
            Children.Add(item);
            Select(item, false);
            ItemMoved(item);
            // The server's view brings the unit's real pins and its place.
            Send("Controller", "ProjectGetView");
        }

        /// <summary>
        /// The clipboard form of a unit, as CreateItem.InitNewItemWithoutWindow reads it.
        /// </summary>
        public XmlElement CopyItem(UserItem item)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement el = doc.CreateElement("Unit");
            foreach (var v in new[] { new[] { "Typ", item.Typ }, new[] { "InputPins", XmlConvert.ToString(item.Ins) },
                new[] { "OutputPins", XmlConvert.ToString(item.Outs) }, new[] { "hasGUI", XmlConvert.ToString(item.HasGui) },
                new[] { "DisplayName", item.DisplayTyp }, new[] { "FreeParam", item.FreeParam } })
                el.AppendChild(doc.CreateElement(v[0])).InnerText = v[1];
            el.SetAttribute("Name", item.Name);
            return el;
        }

        /// <summary>
        /// Creates a copy of a unit under the first free name "&lt;name&gt;_&lt;n&gt;"; CreateItem takes the
        /// unit name from DisplayName.
        /// </summary>
        public void PasteItem(XmlElement copy)
        {
            XmlElement el = (XmlElement)copy.CloneNode(true);
            int n = 1;
            while (FindItem(copy.GetAttribute("Name") + "_" + n) != null) n++;
            el["DisplayName"].InnerText = copy.GetAttribute("Name") + "_" + n;
            CreateItem ci = new CreateItem();
            ci.CoreEvent += Subs_CoreEvent;
            ci.InitNewItemWithoutWindow(el, this);
            AddNew(ci, new Point(20 * n, 20 * n));
        }
        #endregion
    }

    public class UserItemEventArgs : EventArgs
    {
        public UserItemEventArgs(UserItem item) { Item = item; }
        public UserItem Item { get; private set; }
    }

    public class CreateItemEventArgs : EventArgs
    {
        public CreateItemEventArgs(CreateItem item) { Item = item; }
        public CreateItem Item { get; private set; }
    }
}
