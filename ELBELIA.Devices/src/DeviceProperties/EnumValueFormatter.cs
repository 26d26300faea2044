/*
 * Displays enum values by their display description from EnumExtensions, falling back to ToString
 * when that is null. Non-enum values throw ArgumentException, and parsing text back is not
 * supported.
 */
namespace ELBELIA.Devices.DeviceProperties
{
    using System;

    public class EnumValueFormatter : IDevicePropertyValueFormatter
    {
        private readonly Type _enumType;

        public EnumValueFormatter(Type enumType)
        {
            _enumType = enumType;
        }

        public string GetValueAsString(object value, Units unit)
        {
            if (!(value is Enum))
            {
                throw new ArgumentException("value is not an enum", "value");
            }

            return EnumExtensions.GetDisplayDescription((Enum)value) ?? value.ToString();
        }

        public object GetValueFromString(string value)
        {
            throw new NotSupportedException();
        }
    }
}
