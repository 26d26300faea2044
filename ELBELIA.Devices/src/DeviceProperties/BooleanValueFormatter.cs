/*
 * Converts bool property values to and from text, ignoring units; reading throws on any text that
 * bool.Parse rejects.
 */
namespace ELBELIA.Devices.DeviceProperties
{
    public class BooleanValueFormatter : IDevicePropertyValueFormatter
    {
        public string GetValueAsString(object value, Units units)
        {
            return ((bool)value).ToString();
        }

        public object GetValueFromString(string value)
        {
            return bool.Parse(value);
        }
    }
}
