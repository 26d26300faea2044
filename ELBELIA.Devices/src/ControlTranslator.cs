using System;

namespace ELBELIA.Devices
{
	/// <summary>
	///     Static creator class for control translator instances.
	/// </summary>
	public class ControlTranslator
	{
		private ControlTranslator()
		{
		}

		/// <summary>
		///     Creates a control translator that gets the control value from a command and reply packet.
		/// </summary>
		/// <param name="commandFunc">Function for getting the control value from a command packet.</param>
		/// <param name="replyFunc">Function for getting the control value from a response packet.</param>
		/// <returns>The new control translator.</returns>
		public static IControlTranslator Create(Func<byte[], byte> commandFunc, Func<byte[], byte> replyFunc)
		{
			return new DelegateControlTranslator(commandFunc, replyFunc);
		}
	}
}
