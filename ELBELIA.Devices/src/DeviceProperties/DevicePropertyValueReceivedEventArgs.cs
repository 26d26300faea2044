/*
 * Event data for a received property value, with a diagnostic flag, the previous value and a
 * dictionary of dependency values that callers fill in after construction.
 */
using System;
using System.Collections.Generic;

namespace ELBELIA.Devices.DeviceProperties
{
	public class DevicePropertyValueReceivedEventArgs : EventArgs
	{
		/// <summary>
		/// Leaves Previous null when no earlier value is given.
		/// </summary>
		public DevicePropertyValueReceivedEventArgs(object value, bool diagnostic)
			: this(value, diagnostic, null)
		{			
		}

		public DevicePropertyValueReceivedEventArgs(object value, bool diagnostic, object previousValue)
		{
			DependencyValues = new Dictionary<string, object>();
			Value = value;
			Diagnostic = diagnostic;
			Previous = previousValue;
		}

		public object Previous { get; private set; }
		public Dictionary<string, object> DependencyValues { get; private set; }
		public bool Diagnostic { get; private set; }
		public object Value { get; private set; }
	}
}
