using System;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.DeviceProperties
{
	public abstract class PickListValueFormatter : IDevicePropertyValueFormatter
	{
		public abstract IList<string> PickListValues { get; }
		public abstract string GetValueAsString(object value, Units unit);
		public abstract object GetValueFromString(string value);

		public abstract int? GetValueAsInt(object value);
		public abstract object GetValueFromInt(int value);
	}

	/// <summary>
	/// PickListValueFormatter implementation for enumeration value lists
	/// <typeparamref name="T"/> must be of Enumeration type, will throw otherwise
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public class EnumPickListValueFormatter<T> : PickListValueFormatter
	{
		protected EnumPickListValueFormatter()
		{
			_enumValues = Enum.GetValues(typeof(T));
			_shouldDisplayFunc = OnShouldDisplay;
		}

		protected virtual bool OnShouldDisplay(T arg)
		{
			return true;
		}


		public EnumPickListValueFormatter(Func<T, string> displayConvertFunc, Func<T, bool> shouldDisplayFunc = null) : this()
		{
			_displayConvertFunc = displayConvertFunc;
			_shouldDisplayFunc = shouldDisplayFunc;
		}


		#region Properties

		private readonly Func<T, string> _displayConvertFunc;
		private readonly Array _enumValues;
		private Dictionary<T, string> _dictionary;
		private IList<string> _pickListValues;
		private readonly Func<T, bool> _shouldDisplayFunc;

		/// <summary>
		/// Dictionary of all available values and their display equivalents
		/// </summary>
		private Dictionary<T, string> PickListValueDictionary
		{
			get { return _dictionary ?? (_dictionary = CreateDictionary()); }
		}
        
		public override IList<string> PickListValues
		{
            get { return _pickListValues ?? (_pickListValues = GetPickListDisplayValues()); }
		}

		#endregion

		/// <summary>
		/// Fills the dictionary to actually store the given enumeration's values and their display format
		/// </summary>
		private Dictionary<T, string> CreateDictionary()
		{
			var dictionary = new Dictionary<T, string>();

			foreach (var value in _enumValues)
			{
				var enumValue = (T)value;
				var displayValue = GetDisplayValue(enumValue);

				dictionary.Add(enumValue, displayValue);
			}

			return dictionary;
		}

		// Get the display value for the given enumeration value
		protected virtual string GetDisplayValue(T enumValue)
		{
			if (_displayConvertFunc != null)
			{
				return _displayConvertFunc(enumValue);
			}

			return Convert.ToString(enumValue);
		}

		/// <summary>
		/// Gets the enumeration values as display values for UI selections
		/// </summary>
		private IList<string> GetPickListDisplayValues()
		{
			return PickListValueDictionary.Where(item =>
			{
				if (_shouldDisplayFunc != null)
				{
					return _shouldDisplayFunc(item.Key);
				}
				return true;
				
			}).Select(item => item.Value).ToList();
		}


		public override int? GetValueAsInt(object value)
		{
			if (value == null)
				return null;

			if (value is string)
			{
				var stringValue = (string) value;

				foreach (var pair in PickListValueDictionary)
				{
					if (stringValue == pair.Value ||
					    stringValue == pair.Key.ToString())
					{
						return Convert.ToInt32(pair.Key);
					}
				}
			}

			if (value.GetType() == typeof(T))
			{
				return Convert.ToInt32(value);
			}

			return null;
		}

		/// <summary>
		/// Gets the value specified as a display value string
		/// </summary>
		/// <param name="value">Can be either of type <typeparamref name="T"/> or <see cref="String"/></param>
		/// <returns>Enumeration's display value</returns>
		public override string GetValueAsString(object value, Units unit)
		{
			if (value == null)
				return null;

			foreach (var pair in PickListValueDictionary)
			{
				if (value.Equals(pair.Value) ||
				    value.Equals(pair.Key))
				{
					return pair.Value;
				}
			}

			return Convert.ToString(value);
		}

		/// <summary>
		/// Gets the enumeration value for the specified display name
		/// </summary>
		/// <param name="value">Could be either <see cref="String"/> or <typeparamref name="T"/>(enumeration type value)</param>
		public override object GetValueFromString(string value)
		{
			if (value == null)
				return null;

			foreach (var pair in PickListValueDictionary)
			{
				if (value.Equals(pair.Value) || value.Equals(pair.Key.ToString()))
				{
					return pair.Key;
				}
			}

			return default(T);
		}

		public override object GetValueFromInt(int value)
		{
			return (T) (object) value;
		}
	}
}
