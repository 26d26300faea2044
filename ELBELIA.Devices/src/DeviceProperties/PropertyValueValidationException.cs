using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace ELBELIA.Devices.DeviceProperties
{
	/// <summary>
	/// The exception that is thrown when the validation of a propery value fails
	/// </summary>
	[Serializable]
	public class PropertyValueValidationException : Exception
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyValueValidationException"/> class
		/// </summary>
		public PropertyValueValidationException()
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyValueValidationException"/> class
		/// </summary>
		/// <param name="message">The exception message</param>
		public PropertyValueValidationException(string message)
			: base(message)
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyValueValidationException"/> class
		/// </summary>
		/// <param name="message">The exception message</param>
		/// <param name="innerException">The inner Exception</param>
		public PropertyValueValidationException(string message, Exception innerException)
			: base(message, innerException)
		{ }

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyValueValidationException"/> class
		/// </summary>
		/// <param name="info">The serialization info</param>
		/// <param name="context">The streaming context</param>
		protected PropertyValueValidationException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{ }
	}
}
