using System;

namespace ELBELIA.Devices
{
	/// <summary>
	///     EventArgs for when a device becomes enabled.
	/// </summary>
	public class EnabledEventArgs : EventArgs
	{
		/// <summary>
		///     Initializes a new instance of the <see cref="EnabledEventArgs" /> class.
		/// </summary>
		/// <param name="device">The device that became enabled.</param>
		/// <param name="isReconnect">Indicates if the device was automatically reconnected.</param>
		public EnabledEventArgs(IEnableable device, bool isReconnect)
		{
			Enableable = device;
			IsReconnect = isReconnect;
		}

		/// <summary>
		///     Gets the device that became enabled. Returns null if Enableable is not an IDevice.
		/// </summary>
		[Obsolete]
		public IDevice Device
		{
			get { return Enableable as IDevice; }
		}

		/// <summary>
		///     Gets the enableable that became enabled.
		/// </summary>
		public IEnableable Enableable { get; private set; }

		/// <summary>
		///     Gets a value indicating whether the device was automatically reconnected.
		/// </summary>
		public bool IsReconnect { get; private set; }
	}
}
