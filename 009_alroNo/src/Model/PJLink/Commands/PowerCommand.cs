namespace alroNo.Model.PJLink.Commands
{
    public class PowerCommand : Command
    {
        public enum Power
        {
            QUERY = 0,
            ON = 1,
            OFF = 2
        }
        public enum PowerStatus
        {
            OFF = 0,
            ON = 1,
            COOLING = 2,
            WARMUP = 3,
            UNKNOWN = 4
        }
        private Power cmdDetail;
        PowerStatus status = PowerStatus.UNKNOWN;
        public PowerCommand(Power cmd) :
            base()
        {
            this.cmdDetail = cmd;
        }
        public override Command Clone()
        {
            return new PowerCommand(cmdDetail);
        }
        internal override string getCommandString()
        {
            // "%1POWR ?" queries, "%1POWR 1" switches on, "%1POWR 0" switches off.
            switch (cmdDetail)
            {
                case Power.ON:
                    return "%1POWR 1";
                case Power.OFF:
                    return "%1POWR 0";
                default:
                    return "%1POWR ?";
            }
        }
        internal override bool processAnswerString(string a)
        {
            if (!base.processAnswerString(a))
            {
                status = PowerStatus.UNKNOWN;
                return false;
            }
            switch (cmdDetail)
            {
                case Power.QUERY:
                    {
                        // 0 off, 1 on, 2 cooling down, 3 warming up.
                        switch (a.Replace("%1POWR=", ""))
                        {
                            case "0": status = PowerStatus.OFF; break;
                            case "1": status = PowerStatus.ON; break;
                            case "2": status = PowerStatus.COOLING; break;
                            case "3": status = PowerStatus.WARMUP; break;
                            default: status = PowerStatus.UNKNOWN; break;
                        }
                        break;
                    }
                // Set commands are answered "%1POWR=OK", the status comes from the action sent.
                case Power.ON:
                    {
                        status = PowerStatus.ON;
                        break;
                    }
                case Power.OFF:
                    {
                        status = PowerStatus.OFF;
                        break;
                    }
            }
            return true;
        }
        public PowerStatus Status { get { return status; } }
    }
}
