using System;
using System.Runtime.Serialization;

namespace ELBELIA.Devices.Firmware
{
    /// <summary>
    /// An exception indicating a problem with the firmware being provided to the installer.
    /// </summary>
    public class InvalidFirmwareException : Exception
    {
        public InvalidFirmwareException()
        {
        }

        public InvalidFirmwareException(string message) : base(message)
        {
        }

        public InvalidFirmwareException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected InvalidFirmwareException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
