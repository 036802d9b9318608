namespace alroNo.Model.PJLink.Commands
{
    /// <summary>
    /// Base of all PJLink class 1 commands. A subclass gives the command text and parses the
    /// answer after this base has classified the PJLink error answers.
    /// </summary>
    public abstract class Command
    {
        /// <summary>
        /// What the projector answered. ERR1..ERR4 and ERRA are the PJLink error answers.
        /// </summary>
        public enum ResponseType
        {
            NONE = 0,
            OK = 1,
            UNDEFINED_COMMAND = 2,
            OUT_OF_PARAMETER = 3,
            UNAVAILABLE_TIME = 4,
            PROJECTOR_FAILURE = 5,
            AUTHENTICATION_ERROR = 6,
            UNKNOWN_RESPONSE = 7
        }

        /// <summary>
        /// Whether the answer was accepted by the command, as reported with CommandResult.
        /// </summary>
        public enum Response
        {
            SUCCESS = 0,
            FAILURE = 1
        }

        public ResponseType CmdResponse { get; internal set; }

        protected Command()
        {
            CmdResponse = ResponseType.NONE;
        }

        public abstract Command Clone();

        internal abstract string getCommandString();

        /// <summary>
        /// Classifies the answer, e.g. "%1POWR=ERR3" gives UNAVAILABLE_TIME and "PJLINK ERRA"
        /// AUTHENTICATION_ERROR. Returns true only when the answer belongs to this command and is
        /// no error; subclasses then parse it.
        /// </summary>
        internal virtual bool processAnswerString(string a)
        {
            if (a == "PJLINK ERRA")
            {
                CmdResponse = ResponseType.AUTHENTICATION_ERROR;
                return false;
            }
            // The answer repeats the command body, "%1POWR 1" is answered by "%1POWR=...".
            string prefix = getCommandString().Substring(0, 6) + "=";
            if (a == null || !a.StartsWith(prefix))
            {
                CmdResponse = ResponseType.UNKNOWN_RESPONSE;
                return false;
            }
            switch (a.Substring(prefix.Length))
            {
                case "ERR1": CmdResponse = ResponseType.UNDEFINED_COMMAND; return false;
                case "ERR2": CmdResponse = ResponseType.OUT_OF_PARAMETER; return false;
                case "ERR3": CmdResponse = ResponseType.UNAVAILABLE_TIME; return false;
                case "ERR4": CmdResponse = ResponseType.PROJECTOR_FAILURE; return false;
            }
            CmdResponse = ResponseType.OK;
            return true;
        }
    }
}
