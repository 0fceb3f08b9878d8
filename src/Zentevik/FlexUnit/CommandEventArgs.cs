/*
 * Carries one Command as the event data for a port's CommandReceived and CommandSent events.
 */
using System;

namespace Zentevik.FlexUnit
{
	public class CommandEventArgs : EventArgs
	{
		private Command command;
		public Command Command
		{
			get 
			{
				return command;
			}
		}
		public CommandEventArgs(Command command)
		{
			this.command = command;
		}
	}
}
