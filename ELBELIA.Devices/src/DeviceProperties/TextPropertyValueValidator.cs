using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.DeviceProperties
{
	/// <summary>
	/// Basic text property validation.
	/// Validates against max/min length of the text.
	/// </summary>
	public class TextPropertyValueValidator : DevicePropertyValueValidator
	{
		private readonly int _maximumLength;
		private readonly int _minimumLength;

		public TextPropertyValueValidator(int minimumLength, int maximumLength)
			: base(typeof(string))
		{
			_minimumLength = minimumLength;
			_maximumLength = maximumLength;
		}

		/// <summary>
		/// The maximum allowed length of the text.
		/// </summary>
		public int MaximumLength
		{
			get { return _maximumLength; }
		}

		/// <summary>
		/// The minimum allowed length of the text.
		/// </summary>
		public int MinimumLength
		{
			get { return _minimumLength; }
		}

		/// <summary>
		/// Coerce values by truncating at the maximum length
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public override object Coerce(object value)
		{
			var textValue = value as string;

			if (textValue != null)
			{
				return textValue.Length > MaximumLength ? textValue.Substring(0, MaximumLength) : textValue;
			}

			return null;
		}

		protected override void ValidateValue(object value)
		{
			var textValue = value as string;

			if (textValue != null)
			{
				if (textValue.Length > MaximumLength)
				{
					throw new PropertyValueValidationException(Resource.TheValueIsGreaterThanTheMaximumAllowedValue);
				}

				if (textValue.Length < MinimumLength)
				{
					throw new PropertyValueValidationException(Resource.TheValueIsLessThanTheMinimumAllowedValue);
				}
			}
		}
	}
}
