namespace ELBELIA.Devices.DeviceProperties
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class EnumValidator<T> : DevicePropertyValueValidator
        where T : struct
    {
        private readonly T[] _disallowed;
        private readonly T _fallback;

        /// <summary>
        /// Initializes a new instance of the <see cref="EnumValidator{T}"/> class.
        /// </summary>
        public EnumValidator()
            : base(typeof(T))
        {
            _fallback = default(T);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EnumValidator{T}"/> class.
        /// </summary>
        /// <param name="fallback">The fallback.</param>
        public EnumValidator(T fallback)
            : base(typeof(T))
        {
            _fallback = fallback;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EnumValidator{T}"/> class.
        /// </summary>
        /// <param name="disallowed">The disallowed.</param>
        public EnumValidator(IEnumerable<T> disallowed)
            : base(typeof(T))
        {
            _disallowed = disallowed.ToArray();
        }

        /// <summary>
        /// Validates the values being set.
        /// </summary>
        /// <param name="value">The value.</param>
        protected override void ValidateValue(object value)
        {
            try
            {
                if (!Enum.IsDefined(typeof(T), value))
                {
                    value = Convert.ChangeType(value, typeof(T));

                    if (!Enum.IsDefined(typeof(T), value))
                    {
                        throw new PropertyValueValidationException(string.Format("{0} is not a defined {1} enum value", value, typeof(T)));
                    }
                }

                if (_disallowed != null && _disallowed.Contains((T)value))
                {
                    throw new PropertyValueValidationException(string.Format("Value {0} is disallowed for this usage.", value));
                }
            }
            catch (Exception e)
            {
                throw new PropertyValueValidationException(e.Message, e);
            }
        }

        /// <summary>
        /// Returns a value that has been converted to a type appropriate to this validator.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>System.Object.</returns>
        public override object Coerce(object value)
        {
            if (value is T)
            {
                return value;
            }

            if (value is string)
            {
                T returnValue;
                if (Enum.TryParse((string)value, out returnValue) && Enum.IsDefined(typeof(T), returnValue))
                {
                    return returnValue;
                }
            }

            try
            {
                return Enum.ToObject(typeof(T), value);
            }
            catch (Exception)
            {
                return _fallback;
            }
        }
    }
}
