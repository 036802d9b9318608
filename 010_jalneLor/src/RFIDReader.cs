/*
 * Holds one reader's address, port, name and connection state. ReaderHandle, AccessTime and
 * isConnected are dependency properties, so WPF bindings get change notifications for them.
 * PortHandle, the thread references and the stop flag are plain fields.
 */
using ML_Connection.Net;
using System.Threading;
using System.Windows;

namespace jalneLor
{
    public class RFIDReader : DependencyObject
    {
        /// <summary>
        /// Metadata defaults (0, "xx", -1) apply only until a value is set. The constructor
        /// overrides ReaderHandle and AccessTime but leaves isConnected at -1.
        /// </summary>
        public static readonly DependencyProperty ReaderHandleProperty =
            DependencyProperty.Register("ReaderHandle", typeof(int), typeof(RFIDReader), new PropertyMetadata(0));
        public static readonly DependencyProperty AccessTimeProperty =
                DependencyProperty.Register("AccessTime", typeof(string), typeof(RFIDReader), new PropertyMetadata("xx"));
        public static readonly DependencyProperty isConnectedProperty =
            DependencyProperty.Register("isConnected", typeof(int), typeof(RFIDReader), new PropertyMetadata(-1));
        public int PortHandle = 0;
        public Thread readThread;
        public Thread connectThread;
        /// <summary>
        /// volatile, so a value written on one thread is read fresh on another without a lock.
        /// </summary>
        public volatile bool StopRdrThread = false;
        public string IP { get; set; }
        public int Port { get; set; }
        public string MLName { get; set; }
        public MasterLink MLConnect;

        public RFIDReader(string _IP, int _Port, string _ID)
        {
            IP = _IP;
            Port = _Port;
            MLName = _ID;
            // The field initializer gives 0, but after construction both handles start at -1.
            PortHandle = -1;
            ReaderHandle = -1;
            AccessTime = "-";
        }

        public int ReaderHandle
        {
            get { return (int)GetValue(ReaderHandleProperty); }
            set { SetValue(ReaderHandleProperty, value); }
        }
        public string AccessTime
        {
            get { return (string)GetValue(AccessTimeProperty); }
            set { SetValue(AccessTimeProperty, value); }
        }
        public int isConnected
        {
            get { return (int)GetValue(isConnectedProperty); }
            set { SetValue(isConnectedProperty, value); }
        }

    }
}
