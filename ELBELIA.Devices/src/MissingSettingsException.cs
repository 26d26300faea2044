/*
 * Serializable exception for missing settings, with the standard four constructors forwarding
 * unchanged to Exception. The protected one rebuilds instances during deserialization.
 */
using System;
using System.Runtime.Serialization;

namespace ELBELIA.Devices
{
    [Serializable]
    public class MissingSettingsException : Exception
    {
        public MissingSettingsException() : base()
        {
        }

        public MissingSettingsException(string message) : base(message)
        {
        }

        public MissingSettingsException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected MissingSettingsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }

}
