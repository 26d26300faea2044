/*
 * Declares a serializable exception that only carries a message and an optional inner exception,
 * with the standard four constructors and no added members.
 */
using System;
using System.Runtime.Serialization;

namespace ELBELIA.Devices
{
    [Serializable]
    public class DeviceCommandException : Exception
    {
        public DeviceCommandException()
        {
        }

        public DeviceCommandException(string message)
            : base(message)
        {
        }

        public DeviceCommandException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Restores an instance from serialized data; derived types can chain to it.
        /// </summary>
        protected DeviceCommandException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
