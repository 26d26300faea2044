/*
 * Exception for a device command that timed out; its constructors hand the message, inner
 * exception or serialization data straight to DeviceCommandException.
 */
using System;
using System.Runtime.Serialization;

namespace ELBELIA.Devices
{
    [Serializable]
    public class DeviceCommandTimedOutException : DeviceCommandException
    {
        public DeviceCommandTimedOutException()
        {
        }

        public DeviceCommandTimedOutException(string message)
            : base(message)
        {
        }

        public DeviceCommandTimedOutException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Used when the exception is deserialized; it only forwards to the base.
        /// </summary>
        protected DeviceCommandTimedOutException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
