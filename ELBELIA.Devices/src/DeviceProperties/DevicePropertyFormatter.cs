/*
 * Translates device property values between the device's own default unit and the unit system
 * chosen in the process-wide DisplayUnits setting, and renders values or unit names for display.
 * Every method branches on DisplayUnits: Metric and English pick the matching unit from a
 * DevicePropertyUnits, while DeviceDefault and None pass values through. Display-direction methods
 * use the ConvertToMetric and ConvertToEnglish helpers of DevicePropertyUnits, and
 * back-conversions call UnitConverter from the chosen unit to DefaultUnit. Most methods treat null
 * units as a DevicePropertyUnits built from Unit.None. Changing DisplayUnits raises
 * DisplayUnitsChanged so listeners can refresh text produced earlier.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using SELVEREN.Common.Units;
using JetBrains.Annotations;

namespace ELBELIA.Devices.DeviceProperties
{
    public static class DevicePropertyFormatter
    {
        /// <summary>
        /// Raised with a null sender because the state is static; handlers run synchronously inside
        /// the DisplayUnits setter.
        /// </summary>
        public static event EventHandler DisplayUnitsChanged;
        /// <summary>
        /// Shared by every caller in the process; it holds the enum's default value until first
        /// assigned.
        /// </summary>
        private static Units _displayUnits;

        public static Units DisplayUnits
        {
            get
            {
                return _displayUnits;
            }
            set
            {
                // The new value is stored before the event is raised, so handlers that read
                // DisplayUnits see it. Assigning the current value again raises nothing.
                Units oldValue = _displayUnits;
                _displayUnits = value;
                if (oldValue != _displayUnits)
                {
                    RaiseDisplayUnitsChanged();
                }
            }
        }

        #region unit conversion methods
        /// <summary>
        /// Inverse of GetConvertedValueInDisplayUnits: takes a value expressed in the display unit
        /// and converts it from MetricUnit or EnglishUnit back to DefaultUnit for writing to the
        /// device.
        /// </summary>
        public static object ConvertBackToDeviceUnits([NotNull] object value, [NotNull] DevicePropertyUnits devicePropertyUnits)
        {
            if (devicePropertyUnits == null)
            {
                devicePropertyUnits = new DevicePropertyUnits(Unit.None);
            }

            switch (DisplayUnits)
            {
                case Units.Metric:
                    var metResult = UnitConverter.ConvertValue(value, devicePropertyUnits.MetricUnit, devicePropertyUnits.DefaultUnit);
                    // A double input always comes back as a double, even if the converter returns
                    // another numeric type; other inputs keep whatever type the converter returns.
                    return value is double ? Convert.ToDouble(metResult) : metResult;
                case Units.English:
                    var engResult = UnitConverter.ConvertValue(value, devicePropertyUnits.EnglishUnit, devicePropertyUnits.DefaultUnit);
                    return value is double ? Convert.ToDouble(engResult) : engResult;
                case Units.DeviceDefault:
                case Units.None:
                    return value;
                default:
                    // Thrown for a Units value outside the listed cases, such as one cast from an
                    // unlisted integer.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Typed overload of the same back-conversion; it selects the double UnitConverter
        /// overload, so no type coercion is needed.
        /// </summary>
        public static double ConvertBackToDeviceUnits(double value, [NotNull] DevicePropertyUnits devicePropertyUnits)
        {
            if (devicePropertyUnits == null)
            {
                devicePropertyUnits = new DevicePropertyUnits(Unit.None);
            }

            switch (DisplayUnits)
            {
                case Units.Metric:
                    return UnitConverter.ConvertValue(value, devicePropertyUnits.MetricUnit, devicePropertyUnits.DefaultUnit);
                case Units.English:
                    return UnitConverter.ConvertValue(value, devicePropertyUnits.EnglishUnit, devicePropertyUnits.DefaultUnit);
                case Units.DeviceDefault:
                case Units.None:
                    return value;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public static decimal ConvertBackToDeviceUnits(decimal value, [NotNull] DevicePropertyUnits devicePropertyUnits)
        {
            if (devicePropertyUnits == null)
            {
                devicePropertyUnits = new DevicePropertyUnits(Unit.None);
            }

            switch (DisplayUnits)
            {
                case Units.Metric:
                    return UnitConverter.ConvertValue(value, devicePropertyUnits.MetricUnit, devicePropertyUnits.DefaultUnit);
                case Units.English:
                    return UnitConverter.ConvertValue(value, devicePropertyUnits.EnglishUnit, devicePropertyUnits.DefaultUnit);
                case Units.DeviceDefault:
                case Units.None:
                    return value;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Returns null for null units rather than substituting Unit.None, and returns an empty
        /// string when DisplayUnits is None, so no unit label is shown in that mode.
        /// </summary>
        public static string ConvertToDisplayUnitsLong([NotNull] DevicePropertyUnits devicePropertyUnits)
        {
            if (devicePropertyUnits == null)
            {
                return null;
            }

            string retString;
            switch (DisplayUnits)
            {
                case Units.Metric:
                    retString = devicePropertyUnits.MetricUnit.ToLongString();
                    break;
                case Units.English:
                    retString = devicePropertyUnits.EnglishUnit.ToLongString();
                    break;
                case Units.DeviceDefault:
                    retString = devicePropertyUnits.DefaultUnit.ToLongString();
                    break;
                case Units.None:
                    retString = string.Empty;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return retString;
        }

        /// <summary>
        /// Same selection as ConvertToDisplayUnitsLong but using each unit's short text; null units
        /// give null and None gives an empty string.
        /// </summary>
        public static string ConvertToDisplayUnitsShort([NotNull] DevicePropertyUnits devicePropertyUnits)
        {
            if (devicePropertyUnits == null)
            {
                return null;
            }

            string retString;
            switch (DisplayUnits)
            {
                case Units.Metric:
                    retString = devicePropertyUnits.MetricUnit.ToShortString();
                    break;
                case Units.English:
                    retString = devicePropertyUnits.EnglishUnit.ToShortString();
                    break;
                case Units.DeviceDefault:
                    retString = devicePropertyUnits.DefaultUnit.ToShortString();
                    break;
                case Units.None:
                    retString = string.Empty;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return retString;
        }


        [CanBeNull]
        public static string GetConvertedValueAsStringInDisplayUnits([NotNull] IDeviceProperty property)
        {
            return GetConvertedValueAsStringInDisplayUnits(property.Formatter, property.DevicePropertyUnits, property.Value);
        }

        [CanBeNull]
        public static string GetConvertedValueAsStringInDisplayUnits([NotNull] IDeviceProperty property, [CanBeNull] object value)
        {
            return GetConvertedValueAsStringInDisplayUnits(property.Formatter, property.DevicePropertyUnits, value);
        }

        /// <summary>
        /// Handles three cases depending on what is supplied. With no formatter and no units it
        /// returns plain ToString. With units but no formatter it returns the converted value's
        /// ToString for Metric or English, and the raw value otherwise. With a formatter, it passes
        /// the converted value together with DisplayUnits, so the formatter also knows which system
        /// is active.
        /// </summary>
        [CanBeNull]
        public static string GetConvertedValueAsStringInDisplayUnits([CanBeNull] IDevicePropertyValueFormatter formatter, [CanBeNull] DevicePropertyUnits devicePropertyUnits, [CanBeNull] object value)
        {
            if (value == null)
            {
                return null;
            }

            if (formatter == null && devicePropertyUnits == null)
            {
                return value.ToString();
            }

            if (formatter == null)
            {
                switch (DisplayUnits)
                {
                    case Units.Metric:
                        return devicePropertyUnits.ConvertToMetric(value).ToString();
                    case Units.English:
                        return devicePropertyUnits.ConvertToEnglish(value).ToString();
                    default:
                        // DeviceDefault, None and any unlisted Units value all land here without
                        // throwing, unlike the formatter path below.
                        return value.ToString();
                }
            }

            if (devicePropertyUnits == null)
            {
                devicePropertyUnits = new DevicePropertyUnits(Unit.None);
            }

            string retString;
            switch (DisplayUnits)
            {
                case Units.Metric:
                    retString = formatter.GetValueAsString(devicePropertyUnits.ConvertToMetric(value), DisplayUnits);
                    break;
                case Units.English:
                    retString = formatter.GetValueAsString(devicePropertyUnits.ConvertToEnglish(value), DisplayUnits);
                    break;
                case Units.DeviceDefault:
                case Units.None:
                    retString = formatter.GetValueAsString(value, DisplayUnits);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return retString;
        }

        /// <summary>
        /// A null value gives an empty string rather than null. The format string applies only
        /// after a Metric or English conversion, or to a raw double when there are no units;
        /// DeviceDefault and None ignore it and use ToString.
        /// </summary>
        [NotNull]
        public static string GetConvertedValueAsStringInDisplayUnits(
            [NotNull][Localizable(false)] string format, 
            [NotNull] DevicePropertyUnits devicePropertyUnits, 
            [NotNull] object value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            if (devicePropertyUnits == null)
            {
                if (value is double)
                {
                    return ((double) value).ToString(format, CultureInfo.CurrentCulture);
                }

                return value.ToString();
            }

            string retString;
            switch (DisplayUnits)
            {
                case Units.Metric:
                    // The converted result is forced to double with the current culture before
                    // formatting. For example, "F2" on a metric value of 1.5 gives 1.50, written
                    // with the culture's decimal separator.
                    retString = Convert.ToDouble(devicePropertyUnits.ConvertToMetric(value),CultureInfo.CurrentCulture).ToString(format, CultureInfo.CurrentCulture);
                    break;
                case Units.English:
                    retString = Convert.ToDouble(devicePropertyUnits.ConvertToEnglish(value), CultureInfo.CurrentCulture).ToString(format, CultureInfo.CurrentCulture);
                    break;
                case Units.DeviceDefault:
                case Units.None:
                    retString = value.ToString();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return retString;
        }

        /// <summary>
        /// Converts a device-unit value into the active display unit. After conversion, a result
        /// whose runtime type differs from the input's is normalized to double.
        /// </summary>
        public static object GetConvertedValueInDisplayUnits([CanBeNull] DevicePropertyUnits devicePropertyUnits, [CanBeNull] object value)
        {
            if (devicePropertyUnits == null)
            {
                devicePropertyUnits = new DevicePropertyUnits(Unit.None);
            }

            object retObj;
            switch (DisplayUnits)
            {
                case Units.Metric:
                    retObj = devicePropertyUnits.ConvertToMetric(value);
                    break;
                case Units.English:
                    retObj = devicePropertyUnits.ConvertToEnglish(value);
                    break;
                case Units.DeviceDefault:
                case Units.None:
                    retObj = value;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            if (value != null && retObj != null && value.GetType() != retObj.GetType())
            {
                try
                {
                    return Convert.ToDouble(retObj);
                }
                catch (Exception e)
                {
                    // If normalization fails, the message is traced and the converted object is
                    // returned as is, so callers may still receive a non-double.
                    Trace.WriteLine("Failed to unit convert to double", e.Message);
                }
            }
            return retObj;
        }

        /// <summary>
        /// The typed overloads avoid the boxing and double coercion of the object version; each
        /// returns the input unchanged for DeviceDefault and None.
        /// </summary>
        public static int GetConvertedValueInDisplayUnits([CanBeNull] DevicePropertyUnits devicePropertyUnits, int value)
        {
            if (devicePropertyUnits == null)
            {
                devicePropertyUnits = new DevicePropertyUnits(Unit.None);
            }

            int retValue;
            switch (DisplayUnits)
            {
                case Units.Metric:
                    retValue = devicePropertyUnits.ConvertToMetric(value);
                    break;
                case Units.English:
                    retValue = devicePropertyUnits.ConvertToEnglish(value);
                    break;
                case Units.DeviceDefault:
                case Units.None:
                    retValue = value;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return retValue;
        }

        public static double GetConvertedValueInDisplayUnits([CanBeNull] DevicePropertyUnits devicePropertyUnits, double value)
        {
            if (devicePropertyUnits == null)
            {
                devicePropertyUnits = new DevicePropertyUnits(Unit.None);
            }

            double retValue;
            switch (DisplayUnits)
            {
                case Units.Metric:
                    retValue = devicePropertyUnits.ConvertToMetric(value);
                    break;
                case Units.English:
                    retValue = devicePropertyUnits.ConvertToEnglish(value);
                    break;
                case Units.DeviceDefault:
                case Units.None:
                    retValue = value;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return retValue;
        }

        public static decimal GetConvertedValueInDisplayUnits([CanBeNull] DevicePropertyUnits devicePropertyUnits, decimal value)
        {
            if (devicePropertyUnits == null)
            {
                devicePropertyUnits = new DevicePropertyUnits(Unit.None);
            }

            decimal retValue;
            switch (DisplayUnits)
            {
                case Units.Metric:
                    retValue = devicePropertyUnits.ConvertToMetric(value);
                    break;
                case Units.English:
                    retValue = devicePropertyUnits.ConvertToEnglish(value);
                    break;
                case Units.DeviceDefault:
                case Units.None:
                    retValue = value;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return retValue;
        }

        /// <summary>
        /// Unlike the string methods, None here yields DefaultUnit instead of an empty result, so
        /// callers always get a real unit for the active system.
        /// </summary>
        public static Unit GetDisplayUnit([CanBeNull] DevicePropertyUnits devicePropertyUnits)
        {
            if (devicePropertyUnits == null)
            {
                devicePropertyUnits = new DevicePropertyUnits(Unit.None);
            }

            switch (DisplayUnits)
            {
                case Units.Metric:
                    return devicePropertyUnits.MetricUnit;
                case Units.English:
                    return devicePropertyUnits.EnglishUnit;
                case Units.DeviceDefault:
                    return devicePropertyUnits.DefaultUnit;
                case Units.None:
                    return devicePropertyUnits.DefaultUnit;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        #endregion

        private static void RaiseDisplayUnitsChanged()
        {
            // The null-conditional invoke skips raising when nobody has subscribed.
            DisplayUnitsChanged?.Invoke(null, EventArgs.Empty);
        }
    }
}
