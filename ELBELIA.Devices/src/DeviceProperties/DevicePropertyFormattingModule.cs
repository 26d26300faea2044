namespace ELBELIA.Devices.DeviceProperties
{
    /// <summary>
    ///  This module is made to be globally imported to help the View format
    ///  Property Values.
    /// </summary>
    public static class DevicePropertyFormattingModule
    {
        #region Static Public Methods

        public static string short_units_from_property(IDeviceProperty property)
        {
            return short_units(property.DevicePropertyUnits);
        }

        public static string short_units(DevicePropertyUnits propertyUnits)
        {
            return DevicePropertyFormatter.ConvertToDisplayUnitsShort(propertyUnits);
        }

        public static string long_units_from_property(IDeviceProperty property)
        {
            return long_units(property.DevicePropertyUnits);
        }

        /// <summary>
        ///  Converts the property's units to a long display string in the configured display unit system.
        /// </summary>
        public static string long_units(DevicePropertyUnits propertyUnits)
        {
            return DevicePropertyFormatter.ConvertToDisplayUnitsLong(propertyUnits);
        }

        /// <summary>
        ///  Converts and formats the property value as a string in the configured display unit system.
        /// </summary>
        public static string display_value_from_property(IDeviceProperty property)
        {
            return DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(property);
        }

        /// <summary>
        ///  Converts and formats the given value as a string in the configured display unit system.
        /// </summary>
        public static string display_value_from_value(IDeviceProperty property, object value)
        {
            return DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(property, value);
        }

        #endregion
    }
}
