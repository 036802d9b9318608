using System;

namespace dorvoVel.ASEventArgs
{
    /// <summary>
    /// Carries a single event string raised by a unit.
    /// </summary>
    internal class UnitEventArgs : EventArgs
    {
        #region properties

        internal string EventOfUnit { get; set; }

        #endregion

        #region constructors

        internal UnitEventArgs(string EventOfUnit)
        {
            this.EventOfUnit = EventOfUnit;
        }
        #endregion
    }
}
