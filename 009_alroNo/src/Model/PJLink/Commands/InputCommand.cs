namespace alroNo.Model.PJLink.Commands
{
    public class InputCommand : Command
    {
        /// <summary>
        /// The values are the PJLink input digits, RGB 1 to NETWORK 5.
        /// </summary>
        public enum InputType
        {
            UNKNOWN = 0,
            RGB = 1,
            VIDEO = 2,
            DIGITAL = 3,
            STORAGE = 4,
            NETWORK = 5
        }
        private bool query;
        private InputType input = InputType.UNKNOWN;
        private int port;

        /// <summary>
        /// Queries the current input.
        /// </summary>
        public InputCommand() :
            base()
        {
            query = true;
        }

        /// <summary>
        /// Switches to the given input type and port (1..9).
        /// </summary>
        public InputCommand(InputType type, int port) :
            base()
        {
            this.input = type;
            this.port = port;
        }
        public override Command Clone()
        {
            return query ? new InputCommand() : new InputCommand(input, port);
        }
        internal override string getCommandString()
        {
            // "%1INPT ?" queries, "%1INPT 31" selects digital input 1.
            if (query)
                return "%1INPT ?";
            return "%1INPT " + ((int)input).ToString() + port.ToString();
        }
        internal override bool processAnswerString(string a)
        {
            if (!base.processAnswerString(a))
            {
                return false;
            }
            // A set command is answered "%1INPT=OK" and keeps the input and port it was sent with.
            if (query)
            {
                a = a.Replace("%1INPT=", "");
                if (a.Length != 2 || a[0] < '1' || a[0] > '5' || a[1] < '1' || a[1] > '9')
                {
                    CmdResponse = ResponseType.UNKNOWN_RESPONSE;
                    return false;
                }
                input = (InputType)(a[0] - '0');
                port = a[1] - '0';
            }
            return true;
        }
        public InputType Input { get { return input; } }
        public int Port { get { return port; } }
    }
}
