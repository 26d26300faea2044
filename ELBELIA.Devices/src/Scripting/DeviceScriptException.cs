/*
 * Declares a serializable exception for device script failures with the standard constructors:
 * none, a message, or a message with an inner exception, plus the protected one used for
 * deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace ELBELIA.Devices.Scripting
{
    [Serializable]
    public class DeviceScriptException : Exception
    {
        public DeviceScriptException()
        {
        }

        public DeviceScriptException(string message)
            : base(message)
        {
        }

        public DeviceScriptException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected DeviceScriptException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
