using System;

namespace ELBELIA.Devices {
    /// <summary>
    /// Arguments describing an exception that occured.
    /// </summary>
    public class ExceptionEventArgs : EventArgs {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExceptionEventArgs"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public ExceptionEventArgs(string message, Exception innerException) {
            Exception = innerException;
            Message = message;
        }

        /// <summary>
        /// The exception that has ocurred.
        /// </summary>
        public Exception Exception {
            get; private set;
        }

        /// <summary>
        /// Gets or sets the message that describes the exception that occured.
        /// </summary>
        public string Message { get; set; }
    }
}
