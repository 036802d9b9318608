/*
 * Carries a sent command and the response it received to event handlers; both values are set once
 * by the constructor.
 */
using System;

namespace alroNo.Model.PJLink.Commands
{
	public class CommandResultEventArgs : EventArgs
	{
        public Command Command { get; private set; }
        public Command.Response Response { get; private set; }
     

        public CommandResultEventArgs(Command command, Command.Response response)
		{
            this.Command = command;
            this.Response = response;
		}
	}
}
