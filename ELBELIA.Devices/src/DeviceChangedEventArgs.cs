using System;

namespace ELBELIA.Devices
{
	/// <summary>
	///     EventArgs for device changed events.
	/// </summary>
	public class DeviceChangedEventArgs : EventArgs
	{
		private readonly bool _deviceAdded;
		private readonly bool _deviceRemoved;
		private readonly object _sender;

		/// <summary>
		///     Initializes a new instance of the <see cref="DeviceChangedEventArgs" /> class.
		/// </summary>
		/// <param name="deviceAdded">Indicates if a device was added.</param>
		/// <param name="deviceRemoved">Indicates if a device was removed.</param>
		/// <param name="sender">Object making notification.</param>
		public DeviceChangedEventArgs(bool deviceAdded, bool deviceRemoved, object sender)
		{
			_deviceAdded = deviceAdded;
			_deviceRemoved = deviceRemoved;
			_sender = sender;
		}

		/// <summary>
		///     Gets a value indicating whether a device was added.
		/// </summary>
		public bool DeviceAdded
		{
			get { return _deviceAdded; }
		}

		/// <summary>
		///     Gets a value indicating whether a device was removed.
		/// </summary>
		public bool DeviceRemoved
		{
			get { return _deviceRemoved; }
		}

		/// <summary>
		///     Gets the object that made the notification.
		/// </summary>
		public object Sender
		{
			get { return _sender; }
		}
	}
}
