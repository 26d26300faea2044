/*
 * Formats and parses DateTime property values in the current culture. When DateFormat is set it is
 * used as an exact pattern both ways; when it is null or empty, the culture's general date and
 * time form is used. Units are ignored.
 */
namespace ELBELIA.Devices.DeviceProperties
{
    using System;
    using System.Globalization;

    public class DateValueFormatter : IDevicePropertyValueFormatter
    {
        /// <summary>
        /// Gets or sets the date format.
        /// </summary>
        /// <value>The date format.</value>
        public string DateFormat { get; set; }

        public string GetValueAsString(object value, Units units)
        {
            if (!(value is DateTime))
            {
                throw new ArgumentException("The value is not an date time.");
            }

            if (string.IsNullOrEmpty(this.DateFormat))
            {
                return ((DateTime)value).ToString(CultureInfo.CurrentCulture);
            }

            return ((DateTime)value).ToString(this.DateFormat, CultureInfo.CurrentCulture);
        }

        public object GetValueFromString(string value)
        {
            if (string.IsNullOrEmpty(this.DateFormat))
            {
                return DateTime.Parse(value, CultureInfo.CurrentCulture);
            }

            // ParseExact accepts only text that matches DateFormat exactly, so text written by
            // GetValueAsString with the same format and culture is accepted.
            return DateTime.ParseExact(value, this.DateFormat, CultureInfo.CurrentCulture);
        }
    }
}
