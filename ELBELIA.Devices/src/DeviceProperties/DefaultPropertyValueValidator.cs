/*
 * Validator that passes the value, cast to bool, to OnValidateReceived subscribers, and coerces
 * values to strings only when ValueType is string.
 */
using System;

namespace ELBELIA.Devices.DeviceProperties
{
    public class DefaultPropertyValueValidator : DevicePropertyValueValidator
    {
        #region Events
        public event EventHandler<bool> OnValidateReceived;
        #endregion

        #region Constructors
        public DefaultPropertyValueValidator(Type valueType) : base(valueType)
        {
        }

        #endregion

        #region Public Methods
        protected override void ValidateValue(object value)
        {
            OnValidateReceived?.Invoke(this, (bool) value);
        }

        public override object Coerce(object value)
        {
            // For a null value, Convert.ToString returns an empty string rather than null.
            if (ValueType == typeof(string))
                return Convert.ToString(value);
            return value;
        }
        #endregion
    }
}
