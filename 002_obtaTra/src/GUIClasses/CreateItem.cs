/*
 * Gathers the settings for a new unit, either read straight from an XML element or entered through
 * a modal CreateWindow dialog, and keeps them in private properties. CreateNewItem then turns
 * these settings into a controller "CreateUnit" command and a UserItem control. While the dialog
 * is open, commands passed to Execute are forwarded to it, and its core events are re-raised
 * through this object's CoreEvent. One of the Init methods, or the public CreateNewGUIItem
 * overload, must fill the shared fields before CreateNewItem is called.
 */
using obtaTra.Windows;
using System.Collections.Generic;
using System.Windows;

namespace obtaTra.GUIClasses
{
    public class CreateItem : GUILink.Interfaces.ICmdEvt
    {
        private CreateWindow CW;

        private string UnitTyp { get; set; }
        private string UnitName { get; set; }
        private string FreeParam { get; set; }
        private string Device { get; set; }
        private int UnitInP { get; set; }
        private int UnitOutP { get; set; }
        private string DisplayName { get; set; }
        private bool HasGui { get; set; }


        public void InitNewItemWithoutWindow(object obj, ProjectDesigner ProjectDesigner)
        {
            var xmlNode = obj as System.Xml.XmlElement;
            if (xmlNode == null) return;
            // Each of the child elements Typ, InputPins, OutputPins, hasGUI, DisplayName and
            // FreeParam must exist, because a missing one makes the indexer return null and the
            // InnerText access throw. Non-numeric pin counts make XmlConvert throw.
            string _Typ = xmlNode["Typ"].InnerText;
            int _Inputs = System.Xml.XmlConvert.ToInt32(xmlNode["InputPins"].InnerText);
            int _Outputs = System.Xml.XmlConvert.ToInt32(xmlNode["OutputPins"].InnerText);
            this.HasGui = System.Xml.XmlConvert.ToBoolean(xmlNode["hasGUI"].InnerText);
            this.DisplayName = xmlNode["DisplayName"].InnerText;
            this.Device = "";
            this.UnitTyp = _Typ;
            // Without a dialog, the unit name is the display name and the device is left empty.
            this.UnitName = this.DisplayName;
            this.FreeParam = xmlNode["FreeParam"].InnerText;
            this.UnitInP = _Inputs;
            this.UnitOutP = _Outputs;
            this.DisplayName = this.DisplayName;
        }

        public void InitNewItem(object obj, Point Position, ProjectDesigner ProjectDesigner)
        {
            var xmlNode = obj as System.Xml.XmlElement;
            if (xmlNode == null) return;
            // A missing attribute makes its Value access throw, and XmlConvert rejects text that
            // is not a valid number or boolean.
            var at = xmlNode.Attributes;
            string _Name = at["name"].Value;
            int _Inputs = System.Xml.XmlConvert.ToInt32(at["Ins"].Value);
            int _Outputs = System.Xml.XmlConvert.ToInt32(at["Outs"].Value);
            int _MinThreadInputs = System.Xml.XmlConvert.ToInt32(at["STIn"].Value);
            int _MinThreadOutputs = System.Xml.XmlConvert.ToInt32(at["STOut"].Value);
            this.DisplayName = at["displayName"].Value;
            this.HasGui = System.Xml.XmlConvert.ToBoolean(at["hasGUI"].Value);
            CW = new CreateWindow(_Name, _Inputs, _Outputs, _MinThreadInputs, _MinThreadOutputs, this.DisplayName, ProjectDesigner);
            CW.Left = Position.X;
            CW.Top = Position.Y;

            // These two requests are raised before the dialog's handler is attached and before it
            // is shown, so they reach this object's own CoreEvent subscribers directly.
            this.OnCoreEvent(new List<string> { "Controller", "GetAvailableSoundcards" });
            this.OnCoreEvent(new List<string> { "Controller", "GetAvailableVSTPlugins" });
            CW.CoreEvent += new System.EventHandler<GUILink.Events.GUIEventArgs>(CW_CoreEvent);
            try
            {
                // ShowDialog blocks until the window closes, and the finally block detaches the
                // handler even if the dialog throws.
                CW.ShowDialog();
            }
            finally
            {
                CW.CoreEvent -= new System.EventHandler<GUILink.Events.GUIEventArgs>(CW_CoreEvent);
            }
            
            // Values are copied only when the dialog set both type and name, so otherwise the
            // fields keep whatever they held before.
            if(CW._UnitTyp!=null && CW._UnitName!=null)
            {
                this.UnitTyp = CW._UnitTyp;
                this.UnitName = CW._UnitName;
                this.FreeParam = CW._FreeParam;
                this.Device = CW._Device;
                this.UnitInP = CW._UnitInP;
                this.UnitOutP = CW._UnitOutP;
                this.DisplayName = CW._DisplayName;
            }

            // Once CW is null, Execute no longer forwards commands.
            CW = null;
        }

        /// <summary>
        /// Always returns false. The list needs at least two entries, since reading Commands[1]
        /// throws on a shorter one.
        /// </summary>
        public bool Execute(List<string> Commands)
        {
            bool done = false;
            var what = Commands[1];
            if (CW != null)
            {
                
                CW.Execute(Commands);
            }
            return done;
        }

        public event System.EventHandler<GUILink.Events.GUIEventArgs> CoreEvent;
        private void OnCoreEvent(List<string> param)
        {
            if (CoreEvent != null)
                CoreEvent(this, new GUILink.Events.GUIEventArgs(param));
        }
        void CW_CoreEvent(object sender, GUILink.Events.GUIEventArgs e)
        {
            OnCoreEvent(e.RecommitEventParams);
        }

        private void CreateNewCoreItem()
        {
            // Nothing is sent unless both type and name are set.
            if (this.UnitTyp != null && this.UnitName != null)
            {
                // Pin counts are sent as strings, so for example 2 inputs and 3 outputs become "2"
                // and "3" after the device entry.
                OnCoreEvent(new List<string> { "Controller", "CreateUnit", this.UnitTyp, this.UnitName, this.FreeParam, this.Device, System.Xml.XmlConvert.ToString(this.UnitInP), System.Xml.XmlConvert.ToString(this.UnitOutP) });
            }
        }

        private UserControls.UserItem CreateNewGUIItem()
        {
            if (this.UnitTyp != null && this.UnitName != null)
            {
                // An output count of -2 is replaced by the input count, so In 4 and Out -2 give a
                // UserItem with 4 outputs, and the stored field is overwritten too.
                if (this.UnitOutP == -2)
                    this.UnitOutP = this.UnitInP;
                return new UserControls.UserItem(this.UnitTyp, this.UnitName,
                    this.UnitInP, this.UnitOutP, this.DisplayName, this.HasGui, this.FreeParam);
            }
            return null;
        }

        /// <summary>
        /// Device is not set here, so it keeps any earlier value.
        /// </summary>
        public UserControls.UserItem CreateNewGUIItem(
            string UnitTyp,
            string UnitName,
            int UnitInP,
            int UnitOutP,
            string DisplayName,
            bool hasGUI,
            string FreeParam)
        {
            this.UnitTyp = UnitTyp;
            this.UnitName = UnitName;
            this.FreeParam = FreeParam;
            this.UnitInP = UnitInP;
            this.UnitOutP = UnitOutP;
            this.DisplayName = DisplayName;
            this.HasGui = hasGUI;
            return this.CreateNewGUIItem();
        }

        /// <summary>
        /// If type or name is null, no command is sent and null is returned.
        /// </summary>
        public UserControls.UserItem CreateNewItem()
        {
            CreateNewCoreItem();
            return CreateNewGUIItem();
        }
    }
}
