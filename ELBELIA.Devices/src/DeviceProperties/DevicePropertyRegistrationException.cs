/*
 * Serializable exception type for device property registration failures, with the standard
 * constructor set.
 */
using System;
using System.Runtime.Serialization;

namespace ELBELIA.Devices.DeviceProperties
{
    [Serializable]
    public class DevicePropertyRegistrationException : Exception
    {
        #region Constructors

        public DevicePropertyRegistrationException()
        {
        }

        public DevicePropertyRegistrationException(string message)
            : base(message)
        {
        }

        public DevicePropertyRegistrationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Used by runtime deserialization, which the Serializable attribute requires.
        /// </summary>
        protected DevicePropertyRegistrationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion
    }
}
