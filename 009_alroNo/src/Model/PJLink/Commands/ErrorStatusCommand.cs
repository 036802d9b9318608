namespace alroNo.Model.PJLink.Commands
{
    public class ErrorStatusCommand : Command
    {
        public enum Status
        {
            OK = 0,
            WARNING = 1,
            ERROR = 2,
            UNKNOWN = 3
        }
        private Status[] states = { Status.UNKNOWN, Status.UNKNOWN, Status.UNKNOWN, Status.UNKNOWN, Status.UNKNOWN, Status.UNKNOWN };
        public ErrorStatusCommand() :
            base()
        {
        }
        public override Command Clone()
        {
            return new ErrorStatusCommand();
        }
        internal override string getCommandString()
        {
            return "%1ERST ?";
        }
        /// <summary>
        /// The answer holds six digits, fan, lamp, temperature, cover, filter and other, each
        /// 0 (no error), 1 (warning) or 2 (error), e.g. "%1ERST=000120".
        /// </summary>
        internal override bool processAnswerString(string a)
        {
            if (!base.processAnswerString(a))
            {
                return false;
            }
            a = a.Replace("%1ERST=", "");
            for (int i = 0; i < states.Length; i++)
            {
                char c = i < a.Length ? a[i] : ' ';
                states[i] = (c >= '0' && c <= '2') ? (Status)(c - '0') : Status.UNKNOWN;
            }
            return true;
        }
        public Status FanStatus { get { return states[0]; } }
        public Status LampStatus { get { return states[1]; } }
        public Status TempStatus { get { return states[2]; } }
        public Status CoverStatus { get { return states[3]; } }
        public Status FilterStatus { get { return states[4]; } }
        public Status OtherStatus { get { return states[5]; } }
    }
}
