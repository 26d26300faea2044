namespace ELBELIA.Devices
{
    #region Namespaces

    #region Microsoft

    using System;
    using System.Runtime.Serialization;

    #endregion Microsoft

    #endregion

    /// <summary>
    ///     The exception that is thrown when a print procedure fails.
    /// </summary>
    public class PrintException : Exception
    {
        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="PrintException" /> class.
        /// </summary>
        public PrintException()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="PrintException" /> class with a specified error message.
        /// </summary>
        /// <param name="message">
        ///     The message that describes the error.
        /// </param>
        public PrintException(string message)
            : base(message)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="PrintException" /> class with a specified error message and a
        ///     reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">
        ///     The error message that explains the reason for the exception.
        /// </param>
        /// <param name="innerException">
        ///     The exception that is the cause of the current exception.  If the innerException parameter is not
        ///     Nothing, the current exception is raised in a catch block that handles the inner exception.
        /// </param>
        public PrintException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="PrintException" /> class with serialized data.
        /// </summary>
        /// <param name="info">
        ///     The <see cref="T:System.Runtime.Serialization.SerializationInfo" />
        ///     that holds the serialized object data about the exception being thrown.
        /// </param>
        /// <param name="context">
        ///     The <see cref="T:System.Runtime.Serialization.StreamingContext" />
        ///     that contains contextual information about the source or destination.
        /// </param>
        protected PrintException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion Constructors and Destructors
    }
}
