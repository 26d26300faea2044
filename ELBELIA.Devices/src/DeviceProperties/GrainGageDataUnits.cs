/*
 * Holds the shared formatters, unit sets and validators for moisture, weight and test weight
 * readings. Each is created on the first read of its property and cached in a static field
 * afterwards. There are two formatter families: the backup-log ones use equal significant-figure
 * and precision counts with trailing zeroes kept, while the data-source ones turn on
 * UseSignificantFigures. For weight and test weight, the data-source formatters also give separate
 * metric and standard settings. DevicePropertyModule passes the data-source members into each new
 * DeviceProperty, so every property built there shares these objects.
 */
using ELBELIA.Devices.Properties;
using SELVEREN.Common.Units;

namespace ELBELIA.Devices.DeviceProperties
{
    public static class GrainGageDataUnits
    {
        #region Backup Logging Formatters
        private static IDevicePropertyValueFormatter _moistureBackupLogFormatter;
        /// <summary>
        ///     Moisture formatter for data source values saved to device history
        /// </summary>
        public static IDevicePropertyValueFormatter MoistureDataSourceBackupLogFormatter
        {
            get
            {
                // The ?? assignment builds the instance only while the field is still null and
                // returns the cached one afterwards, so all callers get the same object.
                return _moistureBackupLogFormatter ?? (_moistureBackupLogFormatter = new DecimalValueFormatter(significantFigures: 3, precision: 3) { ShowTrailingZeroes = true });
            }
        }
        private static IDevicePropertyValueFormatter _weightBackupLogFormatter;
        /// <summary>
        ///     Weight formatter for data source values saved to device history
        /// </summary>
        public static IDevicePropertyValueFormatter WeightDataSourceBackupLogFormatter
        {
            get
            {
                return _weightBackupLogFormatter ?? (_weightBackupLogFormatter = new DecimalValueFormatter(significantFigures: 4, precision: 4) { ShowTrailingZeroes = true });
            }
        }
        private static IDevicePropertyValueFormatter _testWeightBackupLogFormatter;
        /// <summary>
        ///     Test weight formatter for data source values saved to device history
        /// </summary>
        public static IDevicePropertyValueFormatter TestWeightDataSourceBackupLogFormatter
        {
            get
            {
                return _testWeightBackupLogFormatter ?? (_testWeightBackupLogFormatter = new DecimalValueFormatter(significantFigures: 3, precision: 3) { ShowTrailingZeroes = true });
            }
        }
        #endregion

        #region Data Source Formatters
        private static IDevicePropertyValueFormatter _moistureFormatter;
        /// <summary>
        ///     Moisture formatter for data source values
        /// </summary>
        public static IDevicePropertyValueFormatter MoistureDataSourceFormatter
        {
            get
            {
                // Moisture uses the same 3 significant figures and precision 2 regardless of unit
                // system; its units are percent everywhere.
                return _moistureFormatter ?? (_moistureFormatter = new DecimalValueFormatter(significantFigures: 3, precision: 2) { UseSignificantFigures = true, ShowTrailingZeroes = true });
            }
        }
        private static IDevicePropertyValueFormatter _weightFormatter;
        /// <summary>
        ///     Weight formatter for data source values
        /// </summary>
        public static IDevicePropertyValueFormatter WeightDataSourceFormatter
        {
            get
            {
                // Weight is the only formatter here that sets ImperialPrecisionThreshold (10) and
                // MetricPrecisionThreshold (1), alongside distinct metric and standard figure
                // counts.
                return _weightFormatter ?? (_weightFormatter = new DecimalValueFormatter(metricSignificantFigures: 4, metricPrecision: 3, standardSignificantFigures: 4, standardPrecision: 2) { UseSignificantFigures = true, ShowTrailingZeroes = true, ImperialPrecisionThreshold = 10, MetricPrecisionThreshold = 1 });
            }
        }
        /// <summary>
        /// Declared as the concrete DecimalValueFormatter, unlike the other cached formatters, yet
        /// exposed through the interface like them.
        /// </summary>
        private static DecimalValueFormatter _testWeightFormatter;
        /// <summary>
        ///     Test weight formatter for data source values
        /// </summary>
        public static IDevicePropertyValueFormatter TestWeightDataSourceFormatter
        {
            get
            {
                return _testWeightFormatter ?? (_testWeightFormatter = new DecimalValueFormatter(metricSignificantFigures: 3, metricPrecision: 2, standardSignificantFigures: 3, standardPrecision: 1) { UseSignificantFigures = true, ShowTrailingZeroes = true });
            }
        }
        #endregion

        #region Device Property Units
        private static DevicePropertyUnits _moistureUnits;
        public static DevicePropertyUnits MoistureDataSourceUnits
        {
            get
            {
                // With percent in all three slots, switching DisplayUnits does not change the unit
                // moisture is shown in.
                return _moistureUnits ?? (_moistureUnits = new DevicePropertyUnits(defaultUnit: Unit.Percent, metricUnit: Unit.Percent, englishUnit: Unit.Percent));
            }
        }
        private static DevicePropertyUnits _weightUnits;
        public static DevicePropertyUnits WeightDataSourceUnits
        {
            get
            {
                // Device values are in grams. DevicePropertyFormatter converts them to kilograms
                // for Metric display and pounds for English display, and back to grams when
                // writing.
                return _weightUnits ?? (_weightUnits = new DevicePropertyUnits(defaultUnit: Unit.Grams, metricUnit: Unit.Kilograms, englishUnit: Unit.Pounds));
            }
        }
        private static DevicePropertyUnits _testWeightUnits;
        public static DevicePropertyUnits TestWeightDataSourceUnits
        {
            get
            {
                // The device default and metric units are both kilograms per hectolitre, so only
                // English display converts, to pounds per bushel.
                return _testWeightUnits ?? (_testWeightUnits = new DevicePropertyUnits(defaultUnit: Unit.KilogramsPerHectoliter, metricUnit: Unit.KilogramsPerHectoliter, englishUnit: Unit.PoundsPerBushel));
            }
        }
        #endregion

        #region Device Property Value Validators
        private static DevicePropertyValueValidator _moistureValidator;
        public static DevicePropertyValueValidator MoistureDataSourceValidator
        {
            get
            {
                // All three validators span float.MinValue to float.MaxValue. They differ only in
                // the last argument: 2 for moisture and test weight, 3 for weight.
                return _moistureValidator ?? (_moistureValidator = new DecimalPropertyValueValidator(float.MinValue, float.MaxValue, 2));
            }
        }
        private static DevicePropertyValueValidator _weightValidator;
        public static DevicePropertyValueValidator WeightDataSourceValidator
        {
            get
            {
                return _weightValidator ?? (_weightValidator = new DecimalPropertyValueValidator(float.MinValue, float.MaxValue, 3));
            }
        }
        private static DevicePropertyValueValidator _testWeightValidator;
        public static DevicePropertyValueValidator TestWeightDataSourceValidator
        {
            get
            {
                return _testWeightValidator ?? (_testWeightValidator = new DecimalPropertyValueValidator(float.MinValue, float.MaxValue, 2));
            }
        }
        #endregion
    }
}
