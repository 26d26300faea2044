/*
 * Validates and clamps int-valued properties against a minimum and a maximum. The constructor
 * requires these bounds to be ordered, but they stay settable afterward without that check.
 */
using System;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.DeviceProperties
{
	public class NumericPropertyValueValidator : DevicePropertyValueValidator
	{
		public NumericPropertyValueValidator(int minimumValue, int maximumValue) : base(typeof(int))
		{
			// Equal bounds are allowed, leaving a single valid value.
			if (maximumValue < minimumValue)
			{
				throw new
					ArgumentException(
					Resource.TheMaximumValueCannotBeLessTheMinimumValue);
			}

			if (minimumValue > maximumValue)
			{
				throw new
					ArgumentException(
					Resource.TheMinimumValueCannotBeLessTheMinimumValue);
			}

			MinimumValue = minimumValue;
			MaximumValue = maximumValue;
		}

		private int _incrementSize = 1;

		public int MaximumValue { get; set; }
		public int MinimumValue { get; set; }
		public int IncrementSize
		{
			get { return _incrementSize; }
			set
			{
				// A zero step is rejected; negative steps pass this check.
				if (value == 0)
					throw new InvalidOperationException(Resource.NumericPropertyValueValidator_IncrementSize_The_step_size_cannot_be_set_to_0);
				_incrementSize = value;
			}
		}

		public override object Coerce(object value)
		{
			// Convert.ToInt32 accepts strings and other numeric types, so 7.6 becomes 8 before
			// clamping.
			int numberValue = Convert.ToInt32(value);

			if (numberValue < MinimumValue)
			{
				return MinimumValue;
			}

			if (numberValue > MaximumValue)
			{
				return MaximumValue;
			}

			return numberValue;
		}

		protected override void ValidateValue(object value)
		{
			// Unboxing requires a boxed int, so a long or a string here throws
			// InvalidCastException rather than a validation error.
			if ((int)value > MaximumValue)
			{
				throw new PropertyValueValidationException(Resource.TheValueIsGreaterThanTheMaximumAllowedValue);
			}

			if ((int)value < MinimumValue)
			{
				throw new PropertyValueValidationException(Resource.TheValueIsLessThanTheMinimumAllowedValue);
			}
		}
	}
}
