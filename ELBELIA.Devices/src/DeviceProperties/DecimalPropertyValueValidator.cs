/*
 * Checks and clamps double-valued properties against a minimum and a maximum, each bound inclusive
 * by default. Coerce pulls out-of-range values to the nearest bound. ValidateValue throws
 * PropertyValueValidationException for out-of-range values and, unless AllowNan is set, for NaN.
 */
using System;
using System.Globalization;
using System.Security.Permissions;
using ELBELIA.Devices.Properties;


namespace ELBELIA.Devices.DeviceProperties
{
	public class DecimalPropertyValueValidator : DevicePropertyValueValidator
	{
		public DecimalPropertyValueValidator(double minimumValue, double maximumValue, int precision) : base(typeof(double))
		{
			MinimumValue = minimumValue;
			MaximumValue = maximumValue;
			Precision = precision;
			
			MaximumIsInclusive = true;
			MinimumIsInclusive = true;
		}


		/// <summary>
		/// Smallest step the precision allows: Precision 2 gives 1 / 10^2 = 0.01, and Precision 0
		/// gives 0.
		/// </summary>
		public double Epsilon
		{
			get
			{
				if (Precision == 0)
					return 0.0d;

				return 1.0d / Math.Pow(10, Precision);
			}
		}
		public bool MaximumIsInclusive { get; set; }
		public bool MinimumIsInclusive { get; set; }
		public double MaximumValue { get; private set; }
		public double MinimumValue { get; private set; }
		public int Precision { get; private set; }

		/// <summary>
		/// Gets or sets a value indicating whether we allow to set NaN as property value.
		/// </summary>
		public bool AllowNan { get; set; }


		public override object Coerce(object value)
		{
			// Invariant culture means a string such as "1.5" parses the same on every locale; NaN
			// fails both comparisons below and is returned unchanged.
			double inputValue = Convert.ToDouble(value, CultureInfo.InvariantCulture);

			if (inputValue < MinimumValue)
				return MinimumValue;

			if (inputValue > MaximumValue)
				return MaximumValue;

			return inputValue;
		}

		protected override void ValidateValue(object value)
		{
			double inputValue = Convert.ToDouble(value, CultureInfo.InvariantCulture);

			if (MaximumIsInclusive) {
				if (inputValue > MaximumValue) {
					throw new PropertyValueValidationException(Resource.DecimalPropertyValueValidator_ValidateValue_The_value_is_greater_than_the_maximum_allowed_value_);
				}
			}
			else {
				// Exclusive bound: with MaximumValue 5.0, an input of 5.0 is rejected here but
				// would be accepted when the bound is inclusive.
				if (inputValue >= MaximumValue) {
					throw new PropertyValueValidationException(Resource.DecimalPropertyValueValidator_ValidateValue_The_value_is_greater_than_the_maximum_allowed_value_);
				}
			}

			if (MinimumIsInclusive) {
				if (inputValue < MinimumValue) {
					throw new PropertyValueValidationException(Resource.DecimalPropertyValueValidator_ValidateValue_The_value_is_less_than_the_minimum_allowed_value_);
				}
			}
			else {
				if (inputValue <= MinimumValue) {
					throw new PropertyValueValidationException(Resource.DecimalPropertyValueValidator_ValidateValue_The_value_is_less_than_the_minimum_allowed_value_);
				}
			}

			// NaN fails every range comparison above, so it is caught only here.
			if (!AllowNan && double.IsNaN(inputValue))
				throw new PropertyValueValidationException("The value NaN is invalid.");
		}
	}
}
