using System;

namespace dorvoVel.ASEventArgs
{
    /// <summary>
    /// Wraps a unit's GUI data event so it can be forwarded as a stream event.
    /// </summary>
    internal class GUIDataStreamEventArgs : EventArgs
    {
        #region properties

        internal UnitGUIDataEventArgs EventParam { get; set; }
        #endregion

        #region constructors

        internal GUIDataStreamEventArgs(UnitGUIDataEventArgs EventParam)
        {
            this.EventParam = EventParam;
        }
        #endregion
    }
}
