/*
 * Base exception for firmware update failures, with the usual constructors including the
 * serialization one; FirmwareUpdateRequiredException derives from it.
 */
using System;
using System.Runtime.Serialization;

namespace ELBELIA.Devices.Firmware
{
    /// <summary>
    /// An exception indicating an error with the firmware update.
    /// </summary>
    public class FirmwareUpdateException : Exception
    {
        public FirmwareUpdateException()
        {
        }

        public FirmwareUpdateException(string message) : base(message)
        {
        }

        public FirmwareUpdateException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected FirmwareUpdateException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
