namespace dorvoVel.ASEventArgs
{
    /// <summary>
    /// Describes one event: the branch it belongs to, its name, its parameters and a help text.
    /// </summary>
    internal class ASEvent
    {
        #region properties

        internal string Branch { get; set; }

        internal string Event { get; set; }

        internal string Params { get; set; }

        internal string Help { get; set; }

        #endregion

        #region constructors

        internal ASEvent(string Branch, string Event, string Params, string Help)
        {
            this.Branch = Branch;
            this.Event = Event;
            this.Params = Params;
            this.Help = Help;
        }
        #endregion
    }
}
