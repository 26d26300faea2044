using System;

namespace ELBELIA.Devices
{
	/// <summary>
	///     EventArgs for when a device becomes disabled.
	/// </summary>
	public class DisabledEventArgs : EventArgs
	{
		/// <summary>
		///     Initializes a new instance of the <see cref="DisabledEventArgs" /> class.
		/// </summary>
		/// <param name="device">The device that became disabled.</param>
		/// <param name="reason">A message describing the reason for the device disabling.</param>
		/// <param name="unexpected">Indicates if the device unexpectedly disabled.</param>
		/// <param name="recoverable">Indicates if the device can be re-enabled.</param>
		public DisabledEventArgs(IEnableable device, string reason, bool unexpected, bool recoverable)
		{
			Enableable = device;
			Reason = reason;
			Unexpected = unexpected;
			Recoverable = recoverable;
		}

		/// <summary>
		///     Initializes a new instance of the <see cref="DisabledEventArgs" /> class.
		/// </summary>
		/// <param name="device">The device that became disabled.</param>
		/// <param name="reason">A message describing the reason for the device disabling.</param>
		/// <param name="unexpected">Indicates if the device unexpectedly disabled.</param>
		/// <param name="recoverable">Indicates if the device can be re-enabled.</param>
		/// <param name="error">An exception associated with the (failure) to disable the device.</param>
		public DisabledEventArgs(IEnableable device, string reason, bool unexpected, bool recoverable, Exception error)
			: this(device, reason, unexpected, recoverable)
		{
			Error = error;
		}

		/// <summary>
		///     Gets the device that became disabled. Returns null if Enableable is not an IDevice.
		/// </summary>
		[Obsolete]
		public IDevice Device
		{
			get { return Enableable as IDevice; }
		}

		/// <summary>
		///     Gets the enableable that became disabled.
		/// </summary>
		public IEnableable Enableable { get; private set; }

		/// <summary>
		///     Gets an exception associated with the (failure) to disable the device.
		/// </summary>
		public Exception Error { get; private set; }

		/// <summary>
		///     Gets a string containing the reason the device became disabled.
		/// </summary>
		public string Reason { get; private set; }

		/// <summary>
		///     Gets a value indicating whether the device can be re-enabled.
		/// </summary>
		public bool Recoverable { get; private set; }

		/// <summary>
		///     Gets or sets a value indicating whether the device is recovering from being disabled.
		/// </summary>
		public bool Recovering { get; set; }

		/// <summary>
		///     Gets a value indicating whether the device unexpectedly disabled.
		///     Can be unexpected and not immediately recoverable (i.e. E-stop, hardware failure, etc).
		/// </summary>
		public bool Unexpected { get; private set; }
	}
}
