/*
 * Exception for an unreachable web server with the standard constructors: no arguments, a message,
 * a message with an inner exception, and the protected one that rebuilds it from
 * SerializationInfo.
 */
using System;
using System.Runtime.Serialization;

namespace SELVEREN.Common.Web
{
    public class WebServerUnavailableException : Exception
    {
        public WebServerUnavailableException()
        {
        }

        public WebServerUnavailableException(string message) : base(message)
        {
        }

        public WebServerUnavailableException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected WebServerUnavailableException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
