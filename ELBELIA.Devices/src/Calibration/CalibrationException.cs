/*
 * Defines an exception type for calibration failures that adds no members of its own and hands
 * each constructor's arguments to the matching Exception constructor.
 */
using System;
using System.Runtime.Serialization;

namespace ELBELIA.Devices.Calibration
{
    public class CalibrationException : Exception
    {
        public CalibrationException()
        {
        }

        public CalibrationException(string message)
            : base(message)
        {
        }

        public CalibrationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Lets the runtime rebuild the exception from serialized data.
        /// </summary>
        protected CalibrationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
