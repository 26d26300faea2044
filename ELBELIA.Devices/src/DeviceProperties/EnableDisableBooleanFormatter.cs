/*
 * Formats booleans as the localized Enabled or Disabled text. It parses that text, the localized
 * Yes and No text, or standard true/false strings back to bool.
 */
using System;

using ELBELIA.Devices.Properties;
using SELVEREN.Common.Units;

namespace ELBELIA.Devices.DeviceProperties
{
    public class EnableDisableBooleanFormatter : IDevicePropertyValueFormatter
    {
        public string GetValueAsString(object value, Units unit)
        {
            if (value is string)
            {
                // String input is parsed first, so a string that GetValueFromString cannot read
                // throws FormatException from Convert.ToBoolean.
                value = (bool) GetValueFromString((string) value);
            }
            if (value is bool)
            {
                return (bool) value ? Resource.Enabled : Resource.Disabled;
            }
            throw new InvalidOperationException($"Cannot convert type {value?.GetType()} to boolean");
        }

        public object GetValueFromString(string value)
        {
            // Blank or null input means false. Matches ignore case, and anything else goes to
            // Convert.ToBoolean, which accepts "true" and "false" in any case.
            if (string.IsNullOrWhiteSpace(value)) return false;
            return string.Compare(value, Resource.Enabled, StringComparison.OrdinalIgnoreCase) == 0 ? true :
                string.Compare(value, Resource.Disabled, StringComparison.OrdinalIgnoreCase) == 0 ? false :
                string.Compare(value, Resource.Yes, StringComparison.OrdinalIgnoreCase) == 0 ? true :
                string.Compare(value, Resource.No, StringComparison.OrdinalIgnoreCase) == 0 ? false :
                Convert.ToBoolean(value);
        }
    }
}
