/*
 * Asks a device for its manufacturer name by sending the fixed text "%1INF1 ?" and keeps the reply
 * with its "%1INF1=" prefix removed.
 */
namespace alroNo.Model.PJLink.Commands
{
    public class ManufacturerNameCommand : Command
    {
        private string name = "";
        public ManufacturerNameCommand() :
            base()
        {           
        }

        public override Command Clone()
        {
            return new ManufacturerNameCommand();
        }
        internal override string getCommandString()
        {
            return "%1INF1 ?";
        }

        internal override bool processAnswerString(string a)
        {
            if (!base.processAnswerString(a))
            {
                return false;
            }
            // Replace removes the prefix wherever it occurs, and an answer without the prefix is
            // kept whole, so "%1INF1=X" gives "X".
            name = a.Replace("%1INF1=", "");
            return true;
        }

        public override string ToString()
        {
            string result = "Manufacturer: " + name;
            return result;
        }
        public string Manufacturer { get { return name; } }
    }
}
