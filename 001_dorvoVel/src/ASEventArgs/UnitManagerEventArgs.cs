using System;

namespace dorvoVel.ASEventArgs
{
    /// <summary>
    /// Pairs a unit's event with the unit's name, so listeners know which unit raised it.
    /// </summary>
    internal class UnitManagerEventArgs : EventArgs
    {
        #region properties

        internal string UnitName { get; set; }
        internal UnitEventArgs EventParam { get; set; }
        #endregion

        #region constructors

        internal UnitManagerEventArgs(string UnitName, UnitEventArgs EventParam)
        {
            this.UnitName = UnitName;
            this.EventParam = EventParam;
        }
        #endregion
    }
}
