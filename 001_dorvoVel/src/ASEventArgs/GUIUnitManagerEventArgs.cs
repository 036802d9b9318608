using System;

namespace dorvoVel.ASEventArgs
{
    /// <summary>
    /// Wraps a unit's GUI event so it can be passed on at manager level.
    /// </summary>
    internal class GUIUnitManagerEventArgs : EventArgs
    {
        #region properties

        internal GUIUnitEventArgs EventParam { get; set; }
        #endregion

        #region constructors

        internal GUIUnitManagerEventArgs(GUIUnitEventArgs EventParam)
        {
            this.EventParam = EventParam;
        }
        #endregion
    }
}
