#region

using System;
using System.Collections.Generic;

#endregion

namespace ELBELIA.Devices.Firmware
{
    /// <summary>
    /// Describes the status of the firmware script.
    /// </summary>
    public class FirmwareUpdatingEventArgs : EventArgs
    {
        /// <summary>
        /// Instantiates a new instance of the <see cref="FirmwareUpdatingEventArgs"/> class.
        /// </summary>
        /// <param name="overalStatus">The overalStatus.</param>
        /// <param name="moduleStatus">The moduleStatus.</param>
        public FirmwareUpdatingEventArgs(FirmwareUpdateStatus overalStatus,
            Dictionary<IDeviceModule, FirmwareUpdateStatusChangedEventArgs> moduleStatus)
        {
            OverallStatus = overalStatus;
            ModuleStatus = moduleStatus ?? new Dictionary<IDeviceModule, FirmwareUpdateStatusChangedEventArgs>();
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="FirmwareUpdatingEventArgs"/> class.
        /// </summary>
        /// <param name="error">The error.</param>
        /// <param name="moduleStatus">The moduleStatus.</param>
        public FirmwareUpdatingEventArgs(Exception error, Dictionary<IDeviceModule, FirmwareUpdateStatusChangedEventArgs> moduleStatus)
            : this(FirmwareUpdateStatus.Error, moduleStatus)
        {
            Error = error;
        }

        /// <summary>
        /// Gets the error if the firmware update encountered an error.
        /// </summary>
        /// <value>The error.</value>
        public Exception Error { get; private set; }

        /// <summary>
        /// Gets the modules altered by the firmware update
        /// </summary>
        /// <value>The module status.</value>
        public Dictionary<IDeviceModule, FirmwareUpdateStatusChangedEventArgs> ModuleStatus { get; private set; }

        /// <summary>
        /// Gets the overall status of the firmware update.
        /// </summary>
        /// <value>The overal status.</value>
        public FirmwareUpdateStatus OverallStatus { get; private set; }
    }
}
