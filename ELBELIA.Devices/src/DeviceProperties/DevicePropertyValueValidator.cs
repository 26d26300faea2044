/*
 * Base for property value validators. Validate checks the value's type against ValueType first,
 * then hands it to the subclass's ValidateValue. ConvertType and Coerce are separate steps that
 * Validate does not call.
 */
using System;
using System.ComponentModel;

namespace ELBELIA.Devices.DeviceProperties
{
    public abstract class DevicePropertyValueValidator
    {
        #region Constructors
        protected DevicePropertyValueValidator(Type valueType)
        {
            ValueType = valueType;
        }

        #endregion

        #region Public Properties
        public Type ValueType { get; private set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// The type check runs first, so ValidateValue only sees values that passed it.
        /// </summary>
        public void Validate(object value)
        {
            ValidateType(value);
            ValidateValue(value);
        }

        protected virtual void ValidateType(object value)
        {
            // For value types null is rejected; a value is accepted if its type matches exactly or
            // its type converter can convert it to ValueType. Example: ValueType int with boxed 5
            // passes, and null throws.
            if (ValueType.IsValueType)
            {
                if (value == null)
                    throw new PropertyValueValidationException("The value cannot be null when the underlying value type is a value type.");

                if (!(value.GetType() == ValueType || TypeDescriptor.GetConverter(value.GetType()).CanConvertTo(ValueType)))
                {
                    throw new PropertyValueValidationException(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                                                             "The value type was not expected. Expected {0}, but was {1}",
                                                                             ValueType.Name, value.GetType().Name));
                }
            }
            else
            {
                // For reference types null is accepted, and subclasses or interface
                // implementations pass.
                if (value != null && !ValueType.IsInstanceOfType(value))
                {
                    throw new PropertyValueValidationException(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                                                             "The value type was not expected. Expected {0}, but was {1}",
                                                                             ValueType.Name, value.GetType().Name));
                }
            }

        }

        public virtual object ConvertType(object value)
        {
            // Convert.ChangeType needs an IConvertible value and rounds. Example: 2.7 to int gives
            // 3.
            if (value != null && value.GetType() != ValueType)
                return Convert.ChangeType(value, ValueType);
            return value;
        }

        public abstract object Coerce(object value);

        protected abstract void ValidateValue(object value);
        #endregion
    }
}
