/*
 * Asks a device for its other information with the fixed text "%1INFO ?" and stores the reply
 * minus its "%1INFO=" prefix for Info and ToString.
 */
namespace alroNo.Model.PJLink.Commands
{
    public class OtherInfoCommand : Command
    {
        private string info = "";
        public OtherInfoCommand():
            base()
        {           
        }

        /// <summary>
        /// The copy is a fresh, unanswered command, so info parsed earlier is not carried over.
        /// </summary>
        public override Command Clone()
        {
            return new OtherInfoCommand();
        }
        internal override string getCommandString()
        {
            return "%1INFO ?";
        }

        internal override bool processAnswerString(string a)
        {
            if (!base.processAnswerString(a))
            {
                return false;
            }
            // A reply lacking the prefix is stored unchanged, and info keeps its old value when
            // the base check fails.
            info = a.Replace("%1INFO=", "");
            return true;           
        }

        public override string ToString()
        {
            string result = "Info: " + info;
            return result;
        }
        public string Info { get { return info; } }
    }
}
