/*
 * Fallback formatter that renders any value with its own ToString and null as an empty string; it
 * never parses text and always throws InvalidOperationException instead.
 */
namespace ELBELIA.Devices.DeviceProperties
{
    using System;

    public class DefaultValueFormatter : IDevicePropertyValueFormatter
    {
        public string GetValueAsString(object value, Units units)
        {
            if (value != null)
            {
                return value.ToString();
            }

            return string.Empty;
        }

        public object GetValueFromString(string value)
        {
            throw new InvalidOperationException("Converting to a string is not supported with the generic formatter.");
        }
    }
}
