/*
 * Exception type for unit conversion failures, with the standard constructor set. The protected
 * constructor restores instances under binary serialization, as [Serializable] requires.
 */
namespace SELVEREN.Common.Units
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class UnitConversionException : Exception
    {
        public UnitConversionException()
        {
        }

        public UnitConversionException(string message)
            : base(message)
        {
        }

        public UnitConversionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected UnitConversionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
