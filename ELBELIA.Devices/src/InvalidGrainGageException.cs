/*
 * Exception type with the standard constructor set: none, a message, a message with an inner
 * exception, and the protected serialization constructor. Each forwards its arguments unchanged to
 * Exception.
 */
using System;
using System.Runtime.Serialization;

namespace ELBELIA.Devices
{
    /// <summary>
    /// Thrown when the grain gage is not valid.
    /// </summary>
    public class InvalidGrainGageException : Exception
    {
        public InvalidGrainGageException() : base()
        {
        }

        public InvalidGrainGageException(string message) : base(message)
        {
        }

        public InvalidGrainGageException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected InvalidGrainGageException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
