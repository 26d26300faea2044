/*
 * Validates string property values against an optional predicate and optional length bounds,
 * throwing PropertyValueValidationException at the first failure. Coercion is handed to an
 * optional function, and NotSupportedException is thrown when none was given.
 */
namespace ELBELIA.Devices.DeviceProperties
{
    using System;

    public class StringPropertyValueValidator : DevicePropertyValueValidator
    {
        private readonly Func<string, bool> _validator;
        private readonly Func<object, string> _coerceFunc;

        public StringPropertyValueValidator(Func<string, bool> validator = null, Func<object, string> coerceFunc = null)
            : base(typeof(string))
        {
            _validator = validator;
            _coerceFunc = coerceFunc;
        }

        protected override void ValidateValue(object value)
        {
            // Null becomes an empty string here, so it is checked as length 0.
            var temp = Convert.ToString(value);

            // The predicate runs before the length checks, and its failure carries no message.
            if (_validator != null && !_validator(temp))
            {
                throw new PropertyValueValidationException();
            }

            if (MinLength.HasValue)
            {
                if (temp.Length < MinLength.Value)
                {
                    throw new PropertyValueValidationException("Value is less than the minimum length");
                }
            }

            if (MaxLength.HasValue)
            {
                if (temp.Length > MaxLength.Value)
                {
                    throw new PropertyValueValidationException("Value is greater than the maximum length");
                }
            }

        }

        /// <summary>
        /// Both bounds are inclusive and null by default, meaning no limit; for example, MinLength
        /// 3 rejects "ab" and accepts "abc".
        /// </summary>
        public int? MinLength { get; set; }

        public int? MaxLength { get; set; }

        public override object Coerce(object value)
        {
            if (_coerceFunc != null)
            {
                return _coerceFunc.Invoke(value);
            }

            throw new NotSupportedException("No coersion function found");
        }
    }
}
