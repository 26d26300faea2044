using System;
using System.Linq;
using System.Runtime.Serialization;

namespace ELBELIA.Devices {
    /// <summary>
    /// Represents an issue enabling a device from an offline state.
    /// </summary>
    [Serializable]
    public class DeviceEnableException : Exception {
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceEnableException"/> class.
        /// </summary>
        public DeviceEnableException() {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceEnableException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public DeviceEnableException(String message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceEnableException"/> class.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if no inner exception is specified.</param>
        public DeviceEnableException(String message, Exception innerException) : base(message, innerException) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceEnableException"/> class.
        /// </summary>
        /// <param name="info">The System.Runtime.Serialization.SerializationInfo that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
        protected DeviceEnableException(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
