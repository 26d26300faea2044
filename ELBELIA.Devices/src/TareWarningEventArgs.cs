using System;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices
{
    /// <summary>
    /// Event arguments for tare warnings.
    /// </summary>
    public class TareWarningEventArgs : EventArgs
    {
        public TareWarningEventArgs(double tareValue, IDeviceProperty deviceProperty, string propertyOwner)
        {
            TareValue = tareValue;
            DeviceProperty = deviceProperty;
            PropertyOwner = propertyOwner;
        }

        public string PropertyOwner { get; set; }

        /// <summary>
        /// The setting that tripped the warning.
        /// </summary>
        public IDeviceProperty DeviceProperty { get; set; }

        public double TareValue { get; set; }

        public bool IsMaxTare { get; set; }
    }
}
