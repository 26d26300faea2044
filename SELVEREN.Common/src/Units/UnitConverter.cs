namespace SELVEREN.Common.Units
{
    using System;
    using System.Globalization;
    using System.Linq.Expressions;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Manages to convert the basic value type from the unit to the given unit.
    /// </summary>
    public class UnitConverter
    {
        #region Statics

        /// <summary>
        /// Converts the specified <paramref name="value"/> from one unit to another.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="fromUnit">From unit.</param>
        /// <param name="to">To.</param>
        public static object ConvertValue(object value, Unit fromUnit, Unit to)
        {
            var convert = to.Convert(value, fromUnit);
            return (value is double) ? System.Convert.ToDouble(convert, CultureInfo.CurrentCulture) : convert;
        }

        public static double ConvertValue(double value, Unit fromUnit, Unit to)
        {
            return to.Convert(value, fromUnit);
        }

        public static decimal ConvertValue(decimal value, Unit fromUnit, Unit to)
        {
            return to.Convert(value, fromUnit);
        }

        public static int ConvertValue(int value, Unit fromUnit, Unit to)
        {
            return to.Convert(value, fromUnit);
        }

        /// <summary>
        /// Determines whether [can convert value] [the specified value].
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="fromUnit">From unit.</param>
        /// <param name="to">To.</param>
        /// <returns>
        ///   <c>true</c> if this instance can convert value; otherwise, <c>false</c>.
        /// </returns>
        public static bool CanConvertValue(object value, Unit fromUnit, Unit to)
        {
            if (!to.CanConvert(fromUnit))
                return false;

            try
            {
                if (value is string && fromUnit == Unit.None && to == Unit.None)
                    return true;

                System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            }
            catch(Exception)
            {
                return false;
            }

            return true;
        }
        #endregion

        #region Locals

        private readonly string _fromUnit;
        private readonly string _toUnit;
        private readonly Func<object, object> _convert;
        #endregion
        #region Ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="UnitConverter"/> class.
        /// </summary>
        /// <param name="fromUnitName">Name of the source unit.</param>
        /// <param name="toUnitName">Name of the target unit.</param>
        /// <param name="convert"></param>
        public UnitConverter(string fromUnitName,
                              string toUnitName,
                              Func<object, object> convert)
        {
            if (fromUnitName == null)
                throw new ArgumentNullException("fromUnitName");
            if (toUnitName == null)
                throw new ArgumentNullException("toUnitName");
            if (convert == null)
                throw new ArgumentNullException("convert");

            _fromUnit = fromUnitName;
            _toUnit = toUnitName;
            _convert = convert;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the source unit.
        /// </summary>
        public Unit FromUnit
        {
            get { return Unit.GetRegistered(_fromUnit); }
        }

        /// <summary>
        /// Gets the target unit.
        /// </summary>
        public Unit ToUnit
        {
            get { return Unit.GetRegistered(_toUnit); }
        }

        public string ToUnitName
        {
            get { return _toUnit; }
        }

        public string FromUnitName
        {
            get { return _fromUnit; }
        }

        #endregion

        #region Public Methods

        public object Convert(object value)
        {
            return _convert(value);
        }

        #endregion
        #region Statics

        public static UnitConverter New<T, T2>(Expression<Func<T>> fromPropertyExpression,
                                                Expression<Func<T2>> toPropertyExpression,
                                                Func<object, object> convert)
        {
            var fromUnitName = ExpressionExtensions.GetPropertyName(fromPropertyExpression);
            var toUnitName = ExpressionExtensions.GetPropertyName(toPropertyExpression);

            return new UnitConverter(fromUnitName, toUnitName, convert);
        }

        public static UnitConverter New<T>(Expression<Func<T>> propertyExpression)
        {
            var unitName = ExpressionExtensions.GetPropertyName(propertyExpression);
            return new UnitConverter(unitName, unitName, d => d);
        }

        public static UnitConverter New(string fromUnit, string toUnit, Func<object, object> converter)
        {
            return new UnitConverter(fromUnit, toUnit, converter);
        }

        public static UnitConverter New(string fromUnit, Func<object, object> converter,
        [CallerMemberName] string toUnit = null)
        {
            return new UnitConverter(fromUnit, toUnit, converter);
        }

        #endregion
    }
}
