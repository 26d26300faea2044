/*
 * Event data for a failed command, passing the message and optional inner exception to the base
 * and keeping the command's key.
 */
using System;

namespace ELBELIA.Devices.Commands
{
	public class CommandFailedEventArgs<T> : ErrorEventArgs
	{
		public CommandFailedEventArgs(T commandKey, string message, Exception innerException) : base(message, innerException)
		{
			CommandKey = commandKey;
		}
		public CommandFailedEventArgs(T commandKey, string message) : base(message)
		{
			CommandKey = commandKey;
		}
		public T CommandKey { get; private set; }
	}
}
