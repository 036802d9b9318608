using System;
using System.Collections.Generic;

namespace dorvoVel.ASEventArgs
{
    /// <summary>
    /// Carries the list of event strings a unit sends as GUI data.
    /// </summary>
    internal class UnitGUIDataEventArgs : EventArgs
    {
        #region properties

        internal List<string> UnitEvent { get; set; }
        #endregion

        #region constructors

        internal UnitGUIDataEventArgs(List<string> UnitEvent)
        {
            this.UnitEvent = UnitEvent;
        }
        #endregion
    }
}
