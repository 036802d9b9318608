/*
 * Bundles one command a unit exposes: its branch, name, parameter pattern, help text, a flag and
 * the handler delegate that runs it. Units such as the mixer and matrix switcher build these in
 * their constructors and add them to their Commands list. The handlers they pass take the split
 * command list and a bFromMaster flag, and return whether the command was accepted.
 */
namespace dorvoVel.Core
{
    class ASCommand
    {
        #region Variables
        /// <summary>
        /// Null in every command the mixer and matrix switcher register.
        /// </summary>
        private string _branch;
        private string _command;
        private string _params;
        private string _help;
        private MLCommandHandler _handler;
        /// <summary>
        /// Set false for the Destroy and GetConfig commands, and true for the other commands those
        /// units register.
        /// </summary>
        private bool _useAsMLCommand;
        #endregion
        #region Properties
        #region Branch
        
        internal string Branch{
            
            get
            {
                return (_branch);
            }
            set
            {
                _branch = value;
            }
        }
        #endregion
        #region Command
        
        internal string Command{
            
            get
            {
                return (_command);
            }
            set
            {
                _command = value;
            }
        }
        #endregion
        #region Params
        
        internal string Params{
            
            get
            {
                return (_params);
            }
            set
            {
                _params = value;
            }
        }
        #endregion
        #region Help
        
        internal string Help{
            
            get
            {
                return (_help);
            }
            set
            {
                _help = value;
            }
        }
        #endregion
        #region Handler
        
        internal MLCommandHandler Handler{
            
            get
            {
                return (_handler);
            }
            set
            {
                _handler = value;
            }
        }
        #endregion
        #region UseAsMLCommand
        
        internal bool UseAsMLCommand{
            
            get
            {
                return (_useAsMLCommand);
            }
            set
            {
                _useAsMLCommand = value;
            }
        }
        #endregion
        #endregion
        #region Functions        
        

        /// <summary>
        /// Stores each argument through its property as given. Nothing is checked, so a null
        /// branch, help text or handler is kept.
        /// </summary>
        internal ASCommand(string Branch, string Command, string Params, string Help, bool UseAsMLCommand, MLCommandHandler Handler)
        {
            this.Branch = Branch;
            this.Command = Command;
            this.Params = Params;
            this.Help = Help;
            this.UseAsMLCommand = UseAsMLCommand;
            this.Handler = Handler;
        }
        #endregion
    }
}
