#region

using System;

#endregion

namespace ELBELIA.Devices.Firmware
{
    /// <summary>
    /// Describes the two elements of information needed when a module's status changes: Status and progress.
    /// </summary>
    public class FirmwareUpdateStatusChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Creates a new instance of the FirmwareUpdateStatusChangedEventArgs class.
        /// </summary>
        /// <param name="moduleProgress">The progress of the firmware upload (0-100)</param>
        /// <param name="status">The status of the firmware update</param>
        public FirmwareUpdateStatusChangedEventArgs(double moduleProgress, FirmwareUpdateStatus status)
        {
            Progress = moduleProgress;
            Status = status;
        }

        /// <summary>
        /// Creates a new instance of the <see cref="FirmwareUpdateStatusChangedEventArgs"/> class.
        /// </summary>
        /// <param name="error">The error that occured.</param>
        public FirmwareUpdateStatusChangedEventArgs(Exception error) : this(0, FirmwareUpdateStatus.Error)
        {
            Error = error;
        }

        /// <summary>
        /// Gets the error if the firmware update encountered an error.
        /// </summary>
        /// <value>The error.</value>
        public Exception Error { get; private set; }

        /// <summary>
        /// The state of the firmware update
        /// </summary>
        public FirmwareUpdateStatus Status { get; private set; }

        /// <summary>
        /// The progress (precentage) of the firmware update (0-100)
        /// </summary>
        public double Progress { get; private set; }
    }
}
