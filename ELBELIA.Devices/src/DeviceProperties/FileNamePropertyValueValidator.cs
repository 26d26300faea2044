/*
 * Validates string property values meant as file names. It checks, in order, for invalid file-name
 * characters, then the length bounds, then an optional caller-supplied check, and stops at the
 * first failure with a PropertyValueValidationException carrying a resource message. Coercion is
 * handed entirely to an optional function given at construction.
 */
namespace ELBELIA.Devices.DeviceProperties
{
    using System;

    using ELBELIA.Devices.Properties;

    using SELVEREN.Common.Extensions;

    public class FileNamePropertyValueValidator : DevicePropertyValueValidator
    {
        private const int MinFileNameLength = 1;
        private const int MaxFileNameLength = 200;

        private readonly Func<string, Tuple<bool, string>> _validator;
        private readonly Func<object, string> _coerceFunc;

        /// <summary>
        /// Defaults to 1 and 200 characters; setting either bound to null turns that limit off.
        /// </summary>
        public int? MinLength { get; set; } = MinFileNameLength;

        public int? MaxLength { get; set; } = MaxFileNameLength;

        /// <summary>Initializes a new instance of the <see cref="FileNamePropertyValueValidator"/> class.</summary>
        /// <param name="validator">The validator.</param>
        public FileNamePropertyValueValidator(Func<string, Tuple<bool, string>> validator = null, Func<object, string> coerceFunc = null)
            : base(typeof(string))
        {
            _validator = validator;
            _coerceFunc = coerceFunc;
        }

        protected override void ValidateValue(object value)
        {
            // Convert.ToString maps null to an empty string, so a null value reaches the length
            // check as length 0.
            var temp = Convert.ToString(value);
       
            if (HelperMethods.ContainsInvalidFileNameCharacters(temp))
            {
                throw new PropertyValueValidationException(Resource.ContainsAnInvalidCharacter);
            }

            if (MinLength.HasValue)
            {
                if (temp.Length < MinLength.Value)
                {
                    // An empty name gets the required-field message instead of the minimum-length
                    // one; with MinLength 0 or null, an empty name passes this check.
                    if (temp.Length == 0)
                    {
                        throw new PropertyValueValidationException(Resource.FieldRequired);
                    }

                    throw new PropertyValueValidationException(string.Format(Resource.MustContainAMinimumOf_0_Characters, MinLength.Value));
                }
            }

            if (MaxLength.HasValue)
            {
                if (temp.Length > MaxLength.Value)
                {
                    throw new PropertyValueValidationException(string.Format(Resource.MustContainNoMoreThan_0_Characters, MaxLength.Value));
                }
            }

            if (_validator != null)
            {
                // The custom check receives the converted text and reports failure by returning
                // Item1 false, with Item2 as the message.
                var result = _validator.Invoke(temp);

                if (!result.Item1)
                {
                    throw new PropertyValueValidationException(result.Item2);
                }
            }
        }

        /// <summary>
        /// Without a coercion function this throws, so DeviceProperty.SetValueWithCoercion falls
        /// through to its formatter round-trip next.
        /// </summary>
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
