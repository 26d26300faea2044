/*
 * Passes text through unchanged when parsing, and renders any value with Convert.ToString,
 * ignoring the unit system.
 */
using System;
using SELVEREN.Common.Units;

namespace ELBELIA.Devices.DeviceProperties
{
    /// <summary>
    ///     Default string formatter.
    /// </summary>
    public class TextValueFormatter : IDevicePropertyValueFormatter
    {
        #region Implementation of IValueFormatter

        public object GetValueFromString(string value)
        {
            return value;
        }

        public string GetValueAsString(object value, Units units)
        {
            string stringValue = value as string;
            // Null becomes an empty string through Convert.ToString; non-strings use their
            // ToString conversion.
            return stringValue ?? Convert.ToString(value);
        }

        #endregion
    }
}
