namespace ELBELIA.Devices.Actuators
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents an actuation error.
    /// </summary>
    public class ActuationException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ActuationException"/> class.
        /// </summary>
        public ActuationException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActuationException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public ActuationException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActuationException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference if no inner exception is specified.</param>
        public ActuationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActuationException"/> class.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
        protected ActuationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
