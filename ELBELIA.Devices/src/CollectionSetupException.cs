/*
 * Exception type with the usual constructor set. The protected SerializationInfo constructor lets
 * the [Serializable] type be rebuilt during serialization.
 */
using System;
using System.Runtime.Serialization;

namespace ELBELIA.Devices
{
    [Serializable]
    public class CollectionSetupException : Exception
    {
        #region Public Constructors

        public CollectionSetupException()
        {
        }

        public CollectionSetupException(string message)
            : base(message)
        {
        }

        public CollectionSetupException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected CollectionSetupException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion Public Constructors
    }
}
