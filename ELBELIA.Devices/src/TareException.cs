/*
 * Declares a serializable exception with no members of its own, only a message, an optional inner
 * exception and the serialization constructor.
 */
using System;
using System.Runtime.Serialization;

namespace ELBELIA.Devices
{
    [Serializable]
    public class TareException : Exception
    {
        public TareException()
        {
        }

        public TareException(string message) : base(message)
        {
        }

        public TareException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected TareException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
