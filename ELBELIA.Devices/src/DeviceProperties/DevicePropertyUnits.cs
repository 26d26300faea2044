using SELVEREN.Common.Units;

namespace ELBELIA.Devices.DeviceProperties
{
    /// <summary>
    /// <see cref="Unit"/> is an existing class in the JS.Common assembly.
    /// </summary>
    public class DevicePropertyUnits
    {

        #region Public Properties
        public static DevicePropertyUnits None { get { return new DevicePropertyUnits(Unit.None); } }

        #endregion
        #region Fields

        private readonly Unit _defaultUnit;
        private readonly Unit _englishUnit;
        private readonly Unit _metricUnit;

        #endregion

        #region Constructors
        
        public DevicePropertyUnits(Unit commonUnit) : this(commonUnit, commonUnit, commonUnit)
        { }

        public DevicePropertyUnits(Unit defaultUnit, Unit metricUnit, Unit englishUnit)
        {
            _defaultUnit = defaultUnit;
            _metricUnit = metricUnit;
            _englishUnit = englishUnit;
            Name = _defaultUnit.ToLongString();
            Abbreviation= _defaultUnit.ToShortString();
        }

        #endregion

        #region Public Properties
        public string Abbreviation { get; private set; }

        /// <summary>
        /// The default unit of measure.
        /// </summary>
        public Unit DefaultUnit { get { return _defaultUnit; } }

        /// <summary>
        /// The unit of measure representing English.
        /// </summary>
        public Unit EnglishUnit { get { return _englishUnit; } }

        /// <summary>
        /// The unit of measure representing Metric.
        /// </summary>
        public Unit MetricUnit { get { return _metricUnit; } }

        public string Name { get; private set; }
        #endregion

        #region Public Methods
        /// <summary>
        /// Converts a value from the default unit to the English unit.
        /// </summary>
        /// <param name="value">An instance of a value type.</param>
        /// <returns>Returns the converted value.</returns>
        public object ConvertToEnglish(object value)
        {
            return UnitConverter.ConvertValue(value, _defaultUnit, _englishUnit);
        }

        /// <summary>
        /// Converts a value from the default unit to the English unit.
        /// </summary>
        /// <param name="value">The value as a double type.</param>
        /// <returns>Returns the converted value.</returns>
        public double ConvertToEnglish(double value)
        {
            return UnitConverter.ConvertValue(value, _defaultUnit, _englishUnit);
        }

        /// <summary>
        /// Converts a value from the default unit to the English unit.
        /// </summary>
        /// <param name="value">The value as a decimal type.</param>
        /// <returns>Returns the converted value.</returns>
        public decimal ConvertToEnglish(decimal value)
        {
            return UnitConverter.ConvertValue(value, _defaultUnit, _englishUnit);
        }

        /// <summary>
        /// Converts a value from the default unit to the English unit.
        /// </summary>
        /// <param name="value">The value as an int type.</param>
        /// <returns>Returns the converted value.</returns>
        public int ConvertToEnglish(int value)
        {
            return UnitConverter.ConvertValue(value, _defaultUnit, _englishUnit);
        }

        /// <summary>
        /// Converts a value from the default unit to the metric unit.
        /// </summary>
        /// <param name="value">An instance of a value type.</param>
        /// <returns>Returns the converted value.</returns>
        public object ConvertToMetric(object value)
        {
            return UnitConverter.ConvertValue(value, _defaultUnit, _metricUnit);
        }

        /// <summary>
        /// Converts a value from the default unit to the metric unit.
        /// </summary>
        /// <param name="value">The value as a double type.</param>
        /// <returns>Returns the converted value.</returns>
        public double ConvertToMetric(double value)
        {
            return UnitConverter.ConvertValue(value, _defaultUnit, _metricUnit);
        }

        /// <summary>
        /// Converts a value from the default unit to the metric unit.
        /// </summary>
        /// <param name="value">The value as an int type.</param>
        /// <returns>Returns the converted value.</returns>
        public int ConvertToMetric(int value)
        {
            return UnitConverter.ConvertValue(value, _defaultUnit, _metricUnit);
        }

        /// <summary>
        /// Converts a value from the default unit to the metric unit.
        /// </summary>
        /// <param name="value">The value as a decimal type.</param>
        /// <returns>Returns the converted value.</returns>
        public decimal ConvertToMetric(decimal value)
        {
            return UnitConverter.ConvertValue(value, _defaultUnit, _metricUnit);
        }

        /// <summary>
        /// Perform a deep value conversion to a specified unit.
        /// </summary>
        /// <param name="value">The value as a object type.</param>
        /// <param name="toUnit">The unit of measure to convert to.</param>
        public object ConvertValue(object value, Unit toUnit)
        {
            return UnitConverter.ConvertValue(value, _defaultUnit, toUnit);
        }

        /// <summary>
        /// Perform a deep value conversion to a specified unit.
        /// </summary>
        /// <param name="value">The value as a double type.</param>
        /// <param name="toUnit">The unit of measure to convert to.</param>
        public double ConvertValue(double value, Unit toUnit)
        {
            return UnitConverter.ConvertValue(value, _defaultUnit, toUnit);
        }

        /// <summary>
        /// Perform a deep value conversion to a specified unit.
        /// </summary>
        /// <param name="value">The value as a decimal type.</param>
        /// <param name="toUnit">The unit of measure to convert to.</param>
        public decimal ConvertValue(decimal value, Unit toUnit)
        {
            return UnitConverter.ConvertValue(value, _defaultUnit, toUnit);
        }

        /// <summary>
        /// Perform a deep value conversion to a specified unit.
        /// </summary>
        /// <param name="value">The value as an int type.</param>
        /// <param name="toUnit">The unit of measure to convert to.</param>
        public int ConvertValue(int value, Unit toUnit)
        {
            return UnitConverter.ConvertValue(value, _defaultUnit, toUnit);
        }

        public Unit GetDefaultUnitOfMeasure()
        {
            return _defaultUnit;
        }

        public bool Equals(DevicePropertyUnits other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
                return true;

            return Equals(other._defaultUnit, _defaultUnit) && Equals(other._englishUnit, _englishUnit) && Equals(other._metricUnit, _metricUnit);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
                return true;

            if (obj.GetType() != typeof(DevicePropertyUnits))
            {
                return false;
            }

            return Equals((DevicePropertyUnits)obj);
        }

        public override int GetHashCode()
        {
            return (_defaultUnit.GetHashCode() * 397 ^ _englishUnit.GetHashCode()) * 397 ^ _metricUnit.GetHashCode();
        }
        #endregion
    }


}
