// Replacement of the product's own GUI link library: the event arguments the core sends to GUIs.
using System;
using System.Collections.Generic;
using System.Xml;

namespace GUILink.Events
{
    /// <summary>An event to the GUI: [0] unit name or "GUI", [1] event, then parameters.</summary>
    public class GUIEventArgs : EventArgs
    {
        public GUIEventArgs(List<string> RecommitEventParams) { this.RecommitEventParams = RecommitEventParams; }
        public List<string> RecommitEventParams { get; private set; }
    }

    /// <summary>A data record to the GUI, laid out as GUIEventArgs.</summary>
    public class DataEventArgs : EventArgs
    {
        public DataEventArgs(List<string> RecommitEventParams) { this.RecommitEventParams = RecommitEventParams; }
        public List<string> RecommitEventParams { get; private set; }
    }

    /// <summary>The changed configuration element.</summary>
    public class ConfigChangedEventArgs : EventArgs
    {
        public ConfigChangedEventArgs(XmlElement GUIConfig) { this.GUIConfig = GUIConfig; }
        public XmlElement GUIConfig { get; private set; }
    }
}
