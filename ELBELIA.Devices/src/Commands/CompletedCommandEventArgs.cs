/*
 * Event data keyed by a command: CommandEventArgs holds only the key, and
 * CompletedCommandEventArgs adds a Handled flag fixed at construction.
 */
using System;
namespace ELBELIA.Devices.Commands
{
	public class CommandEventArgs<T> : EventArgs
	{
		public CommandEventArgs(T commandKey)
		{
			CommandKey = commandKey;
		}
		public T CommandKey { get; private set; }
	}

	public class CompletedCommandEventArgs<T> : CommandEventArgs<T>
	{

		public CompletedCommandEventArgs(T commandKey, bool handled) : base(commandKey)
		{
			Handled = handled;
		}


		public bool Handled { get; private set; }
	}
}
