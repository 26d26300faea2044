/*
 * Renders numeric property values as text using one of three rules, tried in order: a custom
 * FormatString, a significant-figure rule, or a fixed count of decimal places. Parsing reads a
 * double in the current culture. Each rule takes its imperial or metric settings from the units
 * passed in, with English selecting imperial. In significant-figure mode, values near zero are
 * shown with fixed decimals, and missing trailing zeroes are added back when ShowTrailingZeroes is
 * set.
 */
namespace ELBELIA.Devices.DeviceProperties
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    public class DecimalValueFormatter : IDevicePropertyValueFormatter
    {
        /// <summary>
        /// Uses the same figure and precision settings for both metric and imperial units.
        /// </summary>
        public DecimalValueFormatter(int significantFigures, int precision)
            : this(significantFigures, precision, significantFigures, precision)
        {
        }

        public DecimalValueFormatter(int metricSignificantFigures, int metricPrecision, int standardSignificantFigures, int standardPrecision)
        {
            MetricSignificantFigures = metricSignificantFigures;
            MetricPrecision = metricPrecision;
            ImperialSignificantFigures = standardSignificantFigures;
            ImperialPrecision = standardPrecision;

            // A threshold of 1 means that, in significant-figure mode, values strictly between -1
            // and 1 are shown with fixed decimals instead.
            ImperialPrecisionThreshold = 1;
            MetricPrecisionThreshold = 1;
        }

        public string FormatString { get; set; }

        public int ImperialPrecision { get; private set; }

        public int ImperialPrecisionThreshold { get; set; }

        public int ImperialSignificantFigures { get; private set; }

        public int MetricPrecision { get; private set; }

        public int MetricPrecisionThreshold { get; set; }

        public int MetricSignificantFigures { get; private set; }

        public bool ShowTrailingZeroes { get; set; }

        public bool UseSignificantFigures { get; set; }

        public string GetValueAsString(object value, Units units)
        {
            double dValue = Convert.ToDouble(value, CultureInfo.InvariantCulture);

            // A non-empty FormatString overrides every other setting, including the units.
            if (!string.IsNullOrEmpty(FormatString))
            {
                return dValue.ToString(FormatString, CultureInfo.CurrentCulture);
            }

            if (UseSignificantFigures)
            {
                return GetSignificantFiguresString(dValue, units);
            }

            return GetPrecisionString(dValue, units);
        }

        public object GetValueFromString(string value)
        {
            return double.Parse(value, CultureInfo.CurrentCulture);
        }

        private string GetPrecisionString(double value, Units units)
        {
            var precision = units == Units.English ? ImperialPrecision : MetricPrecision;
            // Builds a custom pattern such as "0.##" for precision 2, so 3.14159 gives "3.14" and
            // 2.5 gives "2.5"; with ShowTrailingZeroes the pattern is "0.00" and 2.5 gives "2.50".
            var format = new StringBuilder();
            format.Append("0.");
            for (var i = 0; i < precision; i++)
            {
                format.Append(ShowTrailingZeroes ? "0" : "#");
            }

            return value.ToString(format.ToString(), CultureInfo.CurrentCulture);
        }

        [Localizable(false)]
        private string GetSignificantFiguresString(double value, Units units)
        {
            var precision = units == Units.English ? ImperialPrecision : MetricPrecision;
            var significantFigures = units == Units.English ? ImperialSignificantFigures : MetricSignificantFigures;
            var precisionThreshold = units == Units.English ? ImperialPrecisionThreshold : MetricPrecisionThreshold;

            // Values inside the threshold use fixed-point at the precision setting; for example,
            // 0.5 at precision 3 gives "0.500".
            if (value < precisionThreshold && value > -precisionThreshold)
            {
                return value.ToString(string.Format(CultureInfo.InvariantCulture, "F{0}", precision), CultureInfo.CurrentCulture);
            }

            // G keeps the chosen number of significant figures: at 3 figures, 12.345 gives "12.3",
            // but 1234.5 switches to exponent form "1.23E+03".
            var toReturn = value.ToString(string.Format(CultureInfo.InvariantCulture, "G{0}", significantFigures), CultureInfo.CurrentCulture);
            if (toReturn.Contains("E"))
            {
                // For exponent results, N1 gives a grouped number with one decimal, and a trailing
                // separator followed by zero is removed. So 1234.5 becomes "1,234.5" and 1234
                // becomes "1,234", which shows more digits than requested. Results of 11 or more
                // characters keep the exponent form.
                var newValue = value.ToString("N1");
                if (newValue.Length < 11)
                {
                    return newValue.Replace(string.Format("{0}0", CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator), string.Empty);
                }

                return toReturn;
            }

            // N0 rounds to a grouped whole number, so its digit count is the number of digits
            // before the decimal point; for example, 12.345 gives "12", which is 2 digits.
            var fixedValue = value.ToString("N0", CultureInfo.CurrentCulture);

            // Get the number of digits before the decimal point in this value;
            var preDigits = fixedValue.Count(char.IsDigit);

            // get number of digits in full string
            var totalDigits = toReturn.Count(char.IsDigit);

            // get number we're trying to show
            var targetDigits = significantFigures;
            // For a value below 1 such as 0.3, G output "0.3" counts its leading zero as a digit,
            // so the target rises by one; at 3 figures the padding then yields "0.300".
            if ("0".Equals(fixedValue))
            {
                // if zero, we have to show one more sig-fig
                targetDigits++;
            }

            // Check for a decimal point already in output
            var decimalExists = toReturn.Contains(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);

            // G drops trailing zeroes, so this adds them back; for example, 2.5 at 3 figures is
            // "2.5" with 2 digits, and one "0" is appended to give "2.50".
            if (totalDigits < targetDigits && ShowTrailingZeroes)
            {
                // How many decimal places do we need to show?
                var diff = targetDigits - totalDigits;

                for (var i = 0; i < diff; i++)
                {
                    // Check for when we are trying to add big numbers and we need to recognize decimal point
                    if (!decimalExists && (totalDigits + i) == preDigits)
                    {
                        toReturn += CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
                    }

                    toReturn += "0";
                }
            }

            return toReturn;
        }
    }
}
