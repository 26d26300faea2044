using System;

namespace ELBELIA.Devices
{
	/// <summary>
	///     Default provider of device loggers.
	/// </summary>
	public class DefaultLoggerProvider : IDeviceLoggerProvider
	{
		private readonly IDeviceLogger _logger;

		/// <summary>
		///     Initializes a new instance of the <see cref="DefaultLoggerProvider" /> class.
		/// </summary>
		/// <param name="logger">The logger produced by this provider.</param>
		public DefaultLoggerProvider(IDeviceLogger logger)
		{
			_logger = logger;
		}

		/// <summary>
		///     Gets the singleton instance of the default logger provider.
		/// </summary>
		public static IDeviceLoggerProvider Default { get; } = new DefaultLoggerProvider(new DeviceDebugLogger());

		/// <summary>
		///     Gets an <see cref="IDeviceLogger" /> targeted to the specified name.
		/// </summary>
		/// <param name="name">The name of the type for which messages are being logged.</param>
		/// <returns>A logger targeted to the specified name.</returns>
		public IDeviceLogger GetDeviceLogger(string name)
		{
			return _logger;
		}

		/// <summary>
		///     Gets an <see cref="IDeviceLogger" /> targeted to the specified type.
		/// </summary>
		/// <param name="type">The type for which messages are being logged.</param>
		/// <returns>A logger targeted to the specified type.</returns>
		public IDeviceLogger GetDeviceLogger(Type type)
		{
			return _logger;
		}
	}
}
