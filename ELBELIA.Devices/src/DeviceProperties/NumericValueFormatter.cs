/*
 * Formats integer-valued properties with an optional .NET format string and parses text back to
 * int.
 */
using System;
using System.Globalization;

using SELVEREN.Common.Units;

namespace ELBELIA.Devices.DeviceProperties
{
    public class NumericValueFormatter : IDevicePropertyValueFormatter
    {
        public string FormatString { get; set; }
        public string GetValueAsString(object value, Units units)
        {
            // Input is converted with the invariant culture and output uses the current one.
            // Convert.ToInt32 rounds a double to even, so 2.5 shows as 2 and 3.5 as 4.
            var i = Convert.ToInt32(value, CultureInfo.InvariantCulture);
            return string.IsNullOrEmpty(FormatString)
                ? i.ToString(CultureInfo.CurrentCulture)
                : i.ToString(FormatString, CultureInfo.CurrentCulture);
        }

        public object GetValueFromString(string value)
        {
            // Accepts only integer text in the current culture's format; anything else throws.
            return int.Parse(value, CultureInfo.CurrentCulture);
        }
    }
}
