/*
 * Requests the product name with the fixed text "%1INF2 ?" and keeps the answer after its
 * "%1INF2=" prefix, exposed as ProductName and in ToString.
 */
namespace alroNo.Model.PJLink.Commands
{
    public class ProductNameCommand : Command
    {
        private string name = "";
        public ProductNameCommand() :
            base()
        {           
        }

        public override Command Clone()
        {
            // Clone gives a new command with an empty name and does not copy the result of an
            // earlier answer.
            return new ProductNameCommand();
        }
        internal override string getCommandString()
        {
            return "%1INF2 ?";
        }

        internal override bool processAnswerString(string a)
        {
            if (!base.processAnswerString(a))
            {
                return false;
            }
            // "%1INF2=ABC" yields "ABC"; name is left as it was if the base check rejects the
            // answer.
            name = a.Replace("%1INF2=", "");
            return true;
        }

        public override string ToString()
        {
            string result = "ProductName: " + name;
            return result;
        }
        public string ProductName { get { return name; } }
    }
}
