using System;
using System.Runtime.Serialization;

namespace ELBELIA.Devices.Firmware
{
    /// <summary>
    /// An exception indicating that the specified installer cannot work with the version provided.
    /// </summary>
    public class IncompatibleFirmwareException : Exception
    {
        public IncompatibleFirmwareException()
        {
        }

        public IncompatibleFirmwareException(string message) : base(message)
        {
        }

        public IncompatibleFirmwareException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected IncompatibleFirmwareException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
