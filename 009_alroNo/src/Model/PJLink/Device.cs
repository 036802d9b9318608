/*
 * Represents one projector reached over PJLink. The constructor creates a PJLinkConnection from
 * the address, port and password, and ExecuteCommand passes commands on to that connection. The
 * connection's command-result and closed events are raised again with the Device as sender.
 * Dispose releases the connection.
 */
using System;
using alroNo.Model.PJLink.Commands;

namespace alroNo.Model.PJLink
{
    //The lowest conformance of http://pjlink.jbmia.or.jp/english/data_cl1/PJLink_5-1.pdf
	public class Device : IDisposable
	{
        #region properties
        public string Name { get; private set; }
        public string IP { get; private set; }
        public ushort Port { get; private set; }
        public string Password { get; private set; }
        #endregion

        private PJLinkConnection connection;

        #region destructors
		public Device(string name, string ip, ushort port, string password)
		{
            this.Name = name;
            this.IP = ip;
            this.Port = port;
            this.Password = password;
            connection = new PJLinkConnection(IP, Port, this.Password);
            connection.CommandResult += connectionCommandResult;
            connection.ConnectionClosed += connectionClosed;            
        }

        /// <summary>
        /// Passes a null password to the full constructor.
        /// </summary>
        public Device(string name, string ip, ushort port) :
            this(name, ip, port, null)
        {
            
        }
        /// <summary>
        /// The finalizer calls Dispose(false), which leaves the connection alone; only an explicit
        /// Dispose releases it.
        /// </summary>
        ~Device()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Once disposed explicitly there is nothing left for the finalizer to do, so it is
            // suppressed.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool fDisposing)
        {
            if (fDisposing)
            {
                connection.Dispose();
            }
        }

        #endregion

        #region Events

        public event EventHandler<CommandResultEventArgs> CommandResult;

        private void OnCommandResult(Command command, Command.Response response)
        {
            // Copying the delegate first means a handler removed on another thread cannot make the
            // null check stale.
            EventHandler<CommandResultEventArgs> handler = CommandResult;
            if (handler != null)
            {
                handler(this, new CommandResultEventArgs(command, response));
            }
        }

        private void connectionCommandResult(object sender, CommandResultEventArgs e)
        {
            // Forwards the same command and response, but handlers see this Device as sender in
            // place of the connection.
            OnCommandResult(e.Command, e.Response);
        }
        #endregion

        #region Events - connectionClose

        public event  EventHandler ConnectionClosed;
        private void OnConnectionClosed()
        {
            EventHandler handler = ConnectionClosed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void connectionClosed(object sender, EventArgs e)
        {
            OnConnectionClosed();
        }
        #endregion

        /// <summary>
        /// Sending is left entirely to the connection; results reach subscribers only through
        /// CommandResult when the connection raises its event.
        /// </summary>
        public void ExecuteCommand(Command newCmd)
        {
            connection.SendCommand(newCmd);
        }
    }
}
