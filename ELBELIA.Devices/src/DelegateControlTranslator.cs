using System;

namespace ELBELIA.Devices
{
	/// <summary>
	///     Control translator that gets control values from command and reply packets using delegate methods.
	/// </summary>
	public class DelegateControlTranslator : IControlTranslator
	{
		private readonly Func<byte[], byte> _commandFunc;
		private readonly Func<byte[], byte> _replyFunc;

		/// <summary>
		///     Initializes a new instance of the <see cref="DelegateControlTranslator" /> class.
		/// </summary>
		/// <param name="commandFunc">Function for getting the control value from a command packet.</param>
		/// <param name="replyFunc">Function for getting the control value from a response packet.</param>
		public DelegateControlTranslator(Func<byte[], byte> commandFunc, Func<byte[], byte> replyFunc)
		{
			if (commandFunc == null) throw new ArgumentNullException(nameof(commandFunc));
			if (replyFunc == null) throw new ArgumentNullException(nameof(replyFunc));

			_commandFunc = commandFunc;
			_replyFunc = replyFunc;
		}

		/// <summary>
		///     Get the control value from a command packet.
		/// </summary>
		/// <param name="data">The raw packet data.</param>
		/// <returns>The value of the packet's control byte.</returns>
		public byte GetControlFromCommand(byte[] data)
		{
			return _commandFunc.Invoke(data);
		}

		/// <summary>
		///     Get the control value from a response packet.
		/// </summary>
		/// <param name="data">The raw packet data.</param>
		/// <returns>The value of the packet's control byte.</returns>
		public byte GetControlFromReply(byte[] data)
		{
			return _replyFunc.Invoke(data);
		}
	}
}
