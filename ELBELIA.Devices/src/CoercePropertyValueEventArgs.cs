using System;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices
{
	/// <summary>
	///     Event arguments for when a device checks the values of a device property.
	/// </summary>
	public class CoercePropertyValueEventArgs : EventArgs
	{
		/// <summary>
		///     Initializes a new instance of the <see cref="CoercePropertyValueEventArgs" /> class.
		/// </summary>
		/// <param name="property">The device property being checked.</param>
		/// <param name="rawValue">The raw value being checked by the device.</param>
		public CoercePropertyValueEventArgs(IDeviceProperty property, object rawValue)
		{
			Property = property;
			RawValue = rawValue;
		}

		/// <summary>
		///     Gets the device property being checked.
		/// </summary>
		public IDeviceProperty Property { get; private set; }

		/// <summary>
		///     Gets the raw value being checked by the device.
		/// </summary>
		public object RawValue { get; private set; }

		/// <summary>
		///     Gets or sets the checked value of the device property.
		/// </summary>
		public object NewValue { get; set; }

		/// <summary>
		///     Gets or sets a value indicating whether a value check has been handled by an event handler.
		/// </summary>
		public bool Handled { get; set; }
	}
}
