using System;

using ELBELIA.Devices.Properties;
using SELVEREN.Common.Units;

namespace ELBELIA.Devices.DeviceProperties
{
    /// <summary>
    ///     Formats booleans values to Yes and No
    /// </summary>
    public class YesNoBooleanFormatter : IDevicePropertyValueFormatter
    {
        /// <summary>
        ///     Returns Yes (true) or No (false) as a string
        /// </summary>
        public string GetValueAsString(object value, Units unit)
        {
            return (bool)value ? Resource.Yes : Resource.No;
        }

        public object GetValueFromString(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return false;
            return string.Compare(value, ELBELIA.Devices.Properties.Resource.Yes, StringComparison.OrdinalIgnoreCase) == 0 ? true :
                string.Compare(value, ELBELIA.Devices.Properties.Resource.No, StringComparison.OrdinalIgnoreCase) == 0 ? false : false;
        }
    }
}
