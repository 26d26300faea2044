using System;
using System.Runtime.Serialization;

namespace ELBELIA.Devices
{
	/// <summary>
	///     Exception class for errors that occur on devices or with device communication.
	/// </summary>
	public class DeviceException : Exception
	{
		/// <summary>
		///     Initializes a new instance of the <see cref="DeviceException" /> class.
		/// </summary>
		public DeviceException()
		{
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="DeviceException" /> class.
		/// </summary>
		/// <param name="message">A message associated with the exception.</param>
		public DeviceException(string message)
			: base(message)
		{
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="DeviceException" /> class.
		/// </summary>
		/// <param name="message">A message associated with the exception.</param>
		/// <param name="innerException">An exception that preceeded this exception.</param>
		public DeviceException(string message, Exception innerException)
			: base(message, innerException)
		{
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="DeviceException" /> class.
		/// </summary>
		/// <param name="info">See <see cref="SerializationInfo" />.</param>
		/// <param name="context">See <see cref="StreamingContext" />.</param>
		protected DeviceException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
