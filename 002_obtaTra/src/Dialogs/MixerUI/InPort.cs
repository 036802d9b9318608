/*
 * Holds the display name of one input port, set when it is created and changeable through
 * PortName.
 */
namespace obtaTra.Dialogs.MixerUI
{
    public class InPort
    {
        string _sPartName;

        public InPort( string sPort )
        {
            _sPartName = sPort;
        }
        public string PortName
        {
            get
            {
                return _sPartName;
            }
            set
            {
                _sPartName = value;
            }
        }

    }
}
