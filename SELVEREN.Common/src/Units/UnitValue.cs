namespace SELVEREN.Common.Units
{
    using System;

    /// <summary>
    /// An immutable unit value
    /// </summary>
    public struct UnitValue : IEquatable<UnitValue>
    {
        #region Statics

        /// <summary>
        /// Tolerance for decimal comparisons, about 8e-14. For example, 0.3m and 0.30000000000001m
        /// differ by 1e-14, so they count as equal.
        /// </summary>
        public static decimal CloseEnough = new decimal(0.00000000000008);

        public static double Epsilon
        {
            // Converted on each read, so Epsilon always follows the current CloseEnough.
            get { return Convert.ToDouble(CloseEnough); }
        }

        #endregion

        #region Locals

        private readonly Unit _units;
        private readonly object _value;

        #endregion

        #region Ctor

        public UnitValue(object value, Unit units)
            : this()
        {
            _value = value;
            _units = units;
        }

        #endregion
        #region Properties

        public Unit Units
        {
            get { return _units; }
        }

        public object Value
        {
            get { return _value; }
        }

        #endregion

        #region Public Methods

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            return obj is UnitValue && Equals((UnitValue) obj);
        }

        public bool Equals(UnitValue other)
        {
            // Fast path for identical boxed values and units. The static object.Equals also treats
            // two nulls as equal.
            if (Equals(_value, other._value) && Equals(_units, other._units))
                return true;

            if (other._units == _units)
                return TryCompareSameType(this, other);

            // Units that cannot convert into each other never compare equal, even when the numbers
            // match.
            if (!_units.CanConvert(other._units))
                return false;

            try
            {
                // Converts the other value into this value's unit, so both sides are compared in
                // the same scale. Any conversion exception yields false.
                var converted = other.ConvertTo(Units);
                // A conversion that returns null counts as equal only when this value is null too.
                if (converted.Value == null) return Value == null;
                return TryCompareSameType(this, converted);
            }
            catch
            {
                return false;
            }

        }

        public double ToDouble()
        {
            return Convert.ToDouble(Value);
        }

        public decimal ToDecimal()
        {
            return Convert.ToDecimal(Value);
        }

        private static bool TryCompareSameType(UnitValue first, UnitValue other)
        {
            var firstVal = first._value;
            var otherVal = other._value;

            if (firstVal != null && otherVal != null)
            {
                var firstType = firstVal.GetType();
                var otherType = otherVal.GetType();
                // Mixed numeric types go through decimal: an int 1 and a double 1.0 both become 1m
                // and compare equal. A value that cannot become a decimal yields false.
                if (firstType != otherType)
                {
                    try
                    {
                        var firstDecimal = Convert.ToDecimal(firstVal);
                        var otherDecimal = Convert.ToDecimal(otherVal);

                        if (firstDecimal == otherDecimal) return true;

                        if (Math.Abs(firstDecimal - otherDecimal) < CloseEnough)
                            return true;

                        return false;
                    }
                    catch
                    {
                        return false;
                    }

                }
                if (firstVal.Equals(otherVal)) return true;
                // The types are equal at this point, so casting otherVal is safe. Types other than
                // double and decimal match only through Equals.
                if (firstVal is double) return Math.Abs((double)firstVal - (double)otherVal) < Epsilon;
                return firstVal is decimal && Math.Abs((decimal)firstVal - (decimal)otherVal) < CloseEnough;
            }

            // Two nulls are equal, and null against a value is not.
            if (firstVal == null && otherVal == null) return true;
            return false;
        }

        public bool CanConvertTo(Unit units)
        {
            // The check runs from the target unit's side, matching how ConvertTo asks the target
            // unit to convert.
            return units.CanConvert(Units);
        }

        public UnitValue ConvertTo(Unit units)
        {
            // The result takes the target unit, even when the converter returns the value
            // unchanged.
            var converted = units.Convert(_value, _units);
            return new UnitValue(converted, units);
        }

        public override int GetHashCode()
        {
            // Equals matches values across number types, convertible units and within CloseEnough,
            // so no hash of the value or the unit agrees with it; all values share one hash.
            return 0;
        }

        public static bool operator ==(UnitValue left, UnitValue right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(UnitValue left, UnitValue right)
        {
            return !left.Equals(right);
        }

        public override string ToString()
        {
            return $"{_value}{_units.ToShortString()}";
        }

        #endregion
    }
}
