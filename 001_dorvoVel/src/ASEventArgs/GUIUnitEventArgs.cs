using System;
using System.Collections.Generic;

namespace dorvoVel.ASEventArgs
{
    /// <summary>
    /// Carries the list of GUI event strings raised by one unit.
    /// </summary>
    internal class GUIUnitEventArgs : EventArgs
    {
        #region properties

        internal List<string> GUIEventOfUnit { get; set; }
        #endregion

        #region constructors

        internal GUIUnitEventArgs(List<string> GUIEventOfUnit)
        {
            this.GUIEventOfUnit = GUIEventOfUnit;
        }
        #endregion
    }
}
