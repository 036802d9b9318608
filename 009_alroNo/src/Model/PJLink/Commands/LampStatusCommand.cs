using System.Collections.Generic;

namespace alroNo.Model.PJLink.Commands
{
    public class LampStatusCommand : Command
    {
        public enum LampStatus
        {
            OFF = 0,
            ON = 1
        }
        private List<int> hours = new List<int>();
        private List<LampStatus> states = new List<LampStatus>();
        public LampStatusCommand() :
            base()
        {
        }
        public override Command Clone()
        {
            return new LampStatusCommand();
        }
        internal override string getCommandString()
        {
            return "%1LAMP ?";
        }
        /// <summary>
        /// The answer holds one pair per lamp, hours and on (1) or off (0), e.g. "%1LAMP=1200 1 800 0".
        /// </summary>
        internal override bool processAnswerString(string a)
        {
            hours.Clear();
            states.Clear();
            if (!base.processAnswerString(a))
            {
                return false;
            }
            string[] parts = a.Replace("%1LAMP=", "").Split(' ');
            for (int i = 0; i + 1 < parts.Length; i += 2)
            {
                int h;
                if (!int.TryParse(parts[i], out h))
                {
                    CmdResponse = ResponseType.UNKNOWN_RESPONSE;
                    return false;
                }
                hours.Add(h);
                states.Add(parts[i + 1] == "1" ? LampStatus.ON : LampStatus.OFF);
            }
            return true;
        }
        public IEnumerable<int> HoursList { get { return hours; } }
        public IEnumerable<LampStatus> StatusList { get { return states; } }
    }
}
