/*
 * Defines a registry-backed unit type in which each built-in unit is a lazily created static
 * property. On first read, that property registers itself by name in a shared dictionary, together
 * with converters that turn values of other units into this one. A conversion first looks in the
 * target unit for a converter keyed by the source unit's name. Failing that, it inverts the source
 * unit's converter by dividing by one target unit expressed in the source unit. Lookup by name
 * tries the registry, then reads every public static Unit property, then raises a public event.
 * Serialization keeps only names and display strings and reattaches converters by finding the
 * registered unit with the same name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SELVEREN.Common.Units
{
    /// <summary>
    /// Represents a unit type. Use <see cref="Unit.Register{T}"/> to create new units.
    /// </summary>
    [Serializable]
    public class Unit
        : IEquatable<Unit>, ISerializable
    {
        /// <summary>
        /// Shared map from unit name to instance, using the default ordinal string comparer. It
        /// must stay declared above HundredthPercent: static initializers run in textual order, and
        /// that property registers during type initialization, so the dictionary has to exist
        /// first. InternalRegister locks on this dictionary while it checks and adds.
        /// </summary>
        protected internal static readonly Dictionary<string, Unit> RegisteredUnits = new Dictionary<string, Unit>();

        /// <summary>
        /// Unlike the other units, this one is created eagerly in the static initializer. It is
        /// registered under the name given by nameof. Its converter is built from the Percent name
        /// to this unit's name and multiplies by 100 as a double, so 2.5 percent becomes 250.
        /// </summary>
        public static Unit HundredthPercent { get; }
            = Register("0.01%",
                   "0.01 Percent",
                   UnitConverter.New(nameof(Percent), i => System.Convert.ToDouble(i) * 100d, nameof(HundredthPercent)),
                   nameof(HundredthPercent));
        
        /// <summary>
        /// Backing caches for the lazily registered static unit properties. Each stays null until
        /// its property is first read. The getter then stores whatever Register returns, which is
        /// the already registered instance if the name was taken earlier.
        /// </summary>
        private static Unit _none;
        private static Unit _packets;
        private static Unit _celsius;
        private static Unit _farenheit;
        private static Unit _cubicInches;
        private static Unit _cubicCentimeters;
        private static Unit _kilograms;
        private static Unit _grams;
        private static Unit _pounds;
        private static Unit _gramsPerHectoliter;
        private static Unit _kilogramsPerHectoliter;
        private static Unit _poundsPerBushel;
        private static Unit _microseconds;
        private static Unit _milliseconds;
        private static Unit _millivolts;
        private static Unit _microvolts;
        private static Unit _volts;
        private static Unit _percent;
        private static Unit _qValue;
        private static Unit _deviceQValue;
        private static Unit _megahertz;
        private static Unit _bytes;
        private static Unit _count;
        private static Unit _bushelsPerAcre;
        private static Unit _meter;
        private static Unit _feet;
        private static Unit _kilogramsPerHectare;
        private static Unit _metricTonsPerHectare;
        private static Unit _poundsPerAcre;
        private static Unit _tonsPerAcre;
        private static Unit _centimeters;
        private static Unit _inches;
        private static Unit _hectoliterPerHectare;
        private static Unit _deviceCoefficient;
        private static Unit _negativeDeviceCoefficient;
        private static Unit _millimeter;
        private static Unit _metersPerSecond;
        private static Unit _feetPerSecond;
        private static Unit _kilometersPerHour;
        private static Unit _milesPerHour;
        private static Unit _knots;
        private static Unit _kilometer;
        private static Unit _yard;
        private static Unit _mile;
        private static Unit _nauticalMile;
        /// <summary>
        /// The two display strings and _name are fixed at construction. _name alone decides
        /// equality, hashing and the registry key. The display strings are only returned for
        /// presentation.
        /// </summary>
        private readonly string _longDisplay;

        private readonly string _name;

        private readonly string _shortDisplay;
        private static Unit _hertz;
        private static Unit _degree;

        /// <summary>
        /// Converters that produce values in this unit, keyed by the source unit's name.
        /// ValidateConverter guarantees that every entry targets this unit. Convert looks here
        /// first and falls back to the source unit's dictionary for the reverse direction.
        /// </summary>
        private readonly Dictionary<string, UnitConverter> _converters = new Dictionary<string, UnitConverter>();

        /// <summary>
        /// Deserialization constructor that rebuilds the name and display strings only. The
        /// _converters field initializer has already created an empty dictionary before this body
        /// runs.
        /// </summary>
        protected Unit(SerializationInfo info, StreamingContext context)
        {
            // The keys are the property names Name, LongDisplay and ShortDisplay, matching the
            // keys that GetObjectData writes. Renaming those properties changes the stored keys.
            _name = info.GetString(ExpressionExtensions.GetPropertyName(() => Name));
            _longDisplay = info.GetString(ExpressionExtensions.GetPropertyName(() => LongDisplay));
            _shortDisplay = info.GetString(ExpressionExtensions.GetPropertyName(() => ShortDisplay));
            // Looking the name up may run every static unit getter and raise FindAndRegisterUnit,
            // as TryFindAndRegisterUnit does for any unregistered name.
            if (TryFindAndRegisterUnit(_name, out Unit unit))
            {
                // Assigning the reference makes this instance share the registered unit's
                // dictionary, so converters added to that unit later are visible here too. When no
                // unit is found, the dictionary stays empty and conversions into this instance can
                // only go through the reverse path.
                _converters = unit._converters;
            }
        }

        /// <summary>
        /// Builds an unregistered unit. A null name throws ArgumentNullException, but null display
        /// strings are accepted. The converters are validated and indexed by their source unit
        /// name.
        /// </summary>
        protected Unit(string name, string shortDisplay, string longDisplay, params UnitConverter[] converters)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            _name = name;
            _shortDisplay = shortDisplay;
            _longDisplay = longDisplay;

            // A null array is tolerated so that callers passing null for the params argument get a
            // unit with no converters.
            if (converters != null)
            {
                foreach (UnitConverter converter in converters)
                {
                    // Each converter must target this unit, or construction throws
                    // InvalidOperationException. Two converters from the same source make Add
                    // throw ArgumentException, whereas UpdateConverter on an existing unit
                    // overwrites instead.
                    ValidateConverter(converter);
                    _converters.Add(converter.FromUnitName, converter);
                }
            }
        }

        /// <summary>
        /// Gets the unit name.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// The empty unit, with empty display strings and no converters. Convert returns any value
        /// unchanged when the target is None.
        /// </summary>
        public static Unit None
        {
            get
            {
                // The registry key comes from the property expression, so this unit's name is the
                // property name None.
                return _none ?? (_none = Register(() => None, string.Empty, string.Empty, Array.Empty<UnitConverter>()));
            }
        }

        public static Unit Packets
        {
            get
            {
                // Both display strings come from the same resource entry, so short and long output
                // are identical.
                return _packets ?? (_packets = Register(() => Packets, Properties.Resource.ExtensionMethods_ToLongString_packets, Properties.Resource.ExtensionMethods_ToLongString_packets, 
                    UnitConverter.New(() => Packets)));
            }
        }

        public static Unit Celsius
        {
            get
            {
                // Converts from Fahrenheit as (F − 32) × 5 / 9 in decimal, so 212 becomes 100.
                return _celsius ?? (_celsius = Register(() => Celsius, Properties.Resource.degreeCelsius, Properties.Resource.ExtensionMethods_ToLongString_degrees_celsius,
                           UnitConverter.New(() => Farenheit, () => Celsius, ConvertFromFahrenheitToCelsius)));
            }
        }

        public static Unit Farenheit
        {
            get
            {
                // Converts from Celsius as 9 / 5 × C + 32 in decimal, so 100 becomes 212.
                return _farenheit ?? (_farenheit = Register(() => Farenheit, Properties.Resource.degreeFerenheit, Properties.Resource.ExtensionMethods_ToLongString_degrees_Fahrenheit, 
                           UnitConverter.New(() => Celsius, () => Farenheit, ConvertFromCelsiusToFahrenheit)));
            }
        }

        public static Unit Degrees
        {
            get
            {
                // Registered with literal display strings and no converters. Converting to Degrees
                // from any other unit throws unless that unit holds a converter from Degrees.
                return _degree ?? (_degree = Register(() => Degrees, "°", "degrees"));
            }
        }

        public static Unit CubicInches
        {
            get
            {
                // Has no converters of its own. Converting cubic centimeters to cubic inches
                // therefore goes through the reverse path on CubicCentimeters: 16.387064 cm³
                // divided by 16.387064 gives 1 in³.
                return _cubicInches ?? (_cubicInches = Register(() => CubicInches, Properties.Resource.inchCubic, Properties.Resource.ExtensionMethods_ToLongString_cubic_inches));
            }
        }

        public static Unit CubicCentimeters
        {
            get
            {
                // Multiplies cubic inches by 16.387064, so 2 in³ becomes 32.774128 cm³.
                return _cubicCentimeters
                       ?? (_cubicCentimeters = Register(() => CubicCentimeters, Properties.Resource.cmCubic, Properties.Resource.ExtensionMethods_ToLongString_cubic_centimeters,
                                  UnitConverter.New(() => CubicInches, () => CubicCentimeters, ConvertFromCubicInchesToCubicCentimeters)));
            }
        }

        public static Unit Grams
        {
            get
            {
                // Kilograms × 1000 and pounds × 453.59237. For example, 2 lb becomes 907.18474 g.
                return _grams ?? (_grams = Register(() => Grams, Properties.Resource._g, Properties.Resource.ExtensionMethods_ToLongString_grams,
                           UnitConverter.New(() => Kilograms, () => Grams, ConvertFromKilogramsToGrams),
                           UnitConverter.New(() => Pounds, () => Grams, ConvertFromPoundsToGrams)));
            }
        }

        public static Unit Kilograms
        {
            get
            {
                // Grams × 0.001 and pounds × 0.45359237. For example, 10 lb becomes 4.5359237 kg.
                return _kilograms ?? (_kilograms = Register(() => Kilograms, Properties.Resource._kg, Properties.Resource.ExtensionMethods_ToLongString_kilograms,
                           UnitConverter.New(() => Grams, () => Kilograms, ConvertFromGramsToKilograms),
                           UnitConverter.New(() => Pounds, () => Kilograms, ConvertFromPoundsToKilograms)));
            }
        }

        public static Unit GramsPerHectoliter
        {
            get
            {
                // Kilograms per hectoliter × 1000 and pounds per bushel × 1287.18591. For example,
                // 60 lb/bu becomes 77231.1546 g/hL.
                return _gramsPerHectoliter
                       ?? (_gramsPerHectoliter = Register(() => GramsPerHectoliter,
                                  Properties.Resource._g_hL,
                                  Properties.Resource.ExtensionMethods_ToLongString_grams_per_hectoliter,
                                  UnitConverter.New(() => KilogramsPerHectoliter, () => GramsPerHectoliter, ConvertFromKilogramsPerHectoliterToGramsPerHectoliter),
                                  UnitConverter.New(() => PoundsPerBushel, () => GramsPerHectoliter, ConvertFromPoundsPerBushelToGramsPerHectoliter)));
            }
        }

        public static Unit Pounds
        {
            // Registered with an empty converter array. Pounds can still be reached by reversal:
            // Pounds.Convert(2m, Kilograms) divides 2 by Kilograms' value for one pound
            // (0.45359237), giving about 4.409 lb.
            get { return _pounds ?? (_pounds = Register(() => Pounds, Properties.Resource.ExtensionMethods_ToShortString_lb, Properties.Resource.ExtensionMethods_ToLongString_pounds, Array.Empty<UnitConverter>()));}
        }

        public static Unit KilogramsPerHectoliter
        {
            get
            {
                // Grams per hectoliter × 0.001 and pounds per bushel × 1.28718591. For example, 60
                // lb/bu becomes 77.2311546 kg/hL.
                return _kilogramsPerHectoliter ?? (_kilogramsPerHectoliter = Register(() => KilogramsPerHectoliter, 
                           Properties.Resource.ExtensionMethods_ToShortString_kg_hL, Properties.Resource.ExtensionMethods_ToLongString_kilograms_per_hectoliter,
                           UnitConverter.New(() => GramsPerHectoliter, () => KilogramsPerHectoliter, ConvertFromGramsPerHectoliterToKilogramsPerHectoliter),
                           UnitConverter.New(() => PoundsPerBushel, () => KilogramsPerHectoliter, ConvertFromPoundsPerBushelToKilogramsPerHectoliter)));
            }
        }

        public static Unit PoundsPerBushel
        {
            get
            {
                // Has no converters. Values in kilograms per hectoliter reach it through reversal,
                // dividing by 1.28718591, so 100 kg/hL becomes about 77.689 lb/bu.
                return _poundsPerBushel ?? (_poundsPerBushel = Register(() => PoundsPerBushel, Properties.Resource.ExtensionMethods_ToShortString_lb_bu, Properties.Resource.ExtensionMethods_ToLongString_pounds_per_bushel, Array.Empty<UnitConverter>()));
            }
        }

        public static Unit Microseconds
        {
            get
            {
                // Milliseconds × 1000, so 2.5 ms becomes 2500 µs.
                return _microseconds
                       ?? (_microseconds = Register(() => Microseconds, Properties.Resource.ExtensionMethods_ToShortString_µs, Properties.Resource.ExtensionMethods_ToLongString_microseconds,
                                  UnitConverter.New(() => Milliseconds, () => Microseconds, ConvertFromMillisecondsToMicroseconds)));
            }
        }

        public static Unit Milliseconds
        {
            get
            {
                // Microseconds × 0.001, so 2500 µs becomes 2.5 ms.
                return
                    _milliseconds
                    ?? (_milliseconds = Register(() => Milliseconds, Properties.Resource.ExtensionMethods_ToShortString_ms, Properties.Resource.ExtensionMethods_ToLongString_milliseconds,
                               UnitConverter.New(() => Microseconds, () => Milliseconds, ConvertFromMicrosecondsToMilliseconds)));
            }
        }

        public static Unit Millivolts
        {
            get
            {
                // Microvolts × 0.001 and volts × 1000. For example, 1.2 V becomes 1200 mV.
                return _millivolts
                       ?? (_millivolts = Register(() => Millivolts, Properties.Resource.ExtensionMethods_ToShortString_mV, Properties.Resource.ExtensionMethods_ToLongString_millivolts,
                                  UnitConverter.New(() => Microvolts, () => Millivolts, ConvertFromMicrovoltsToMillivolts),
                                  UnitConverter.New(() => Volts, () => Millivolts, ConvertFromVoltsToMillivolts)));
            }
        }

        public static Unit Microvolts
        {
            get
            {
                // Volts × 1,000,000 and millivolts × 1000. For example, 0.5 mV becomes 500 µV.
                return _microvolts
                       ?? (_microvolts = Register(() => Microvolts, Properties.Resource.ExtensionMethods_ToShortString_uV, Properties.Resource.ExtensionMethods_ToLongString_microvolts,
                                  UnitConverter.New(() => Volts, () => Microvolts, ConvertFromVoltsToMicrovolts),
                                  UnitConverter.New(() => Millivolts, () => Microvolts, ConvertFromMillivoltsToMicrovolts)));
            }
        }

        public static Unit Volts
        {
            get
            {
                // Microvolts × 0.000001 and millivolts × 0.001. For example, 3300 mV becomes 3.3
                // V.
                return _volts ?? (_volts = Register(() => Volts, Properties.Resource.ExtensionMethods_ToShortString_V, Properties.Resource.ExtensionMethods_ToLongString_volts,
                           UnitConverter.New(() => Microvolts, () => Volts, ConvertFromMicrovoltsToVolts),
                           UnitConverter.New(() => Millivolts, () => Volts, ConvertFromMillivoltsToVolts)));
            }
        }

        /// <summary>
        /// Gets the <see cref="Unit"/> instance that describes Hertz/Hz
        /// </summary>
        public static Unit Hertz
        {
            get
            {
                // Registered with display strings only and no converters.
                return _hertz
                       ?? (_hertz = Register(() => Hertz, Properties.Resource.ToShortString_Hertz, Properties.Resource.ToLongString_Hertz));
            }
        }

        public static Unit Percent
        {
            get
            {
                // Two converters. The first comes from None and scales values strictly between 0
                // and 1 by 100. The second comes from HundredthPercent and multiplies by 0.01 as a
                // double, so 250 hundredths become 2.5.
                return _percent ?? (_percent
                                    = Register(() => Percent, Properties.Resource._percent, Properties.Resource.ExtensionMethods_ToLongString_percent,
                                               UnitConverter.New(() => None, () => Percent, ConvertFromNoneToPercent),
                                               UnitConverter.New(nameof(HundredthPercent), i => System.Convert.ToDouble(i) * 0.01, nameof(Percent))));
            }
        }

        public static Unit QValue
        {
            get
            {
                // Divides the DeviceQValue by 10000, so 25 becomes 0.0025. Both display strings
                // are empty.
                return _qValue ?? (_qValue = Register(() => QValue,
                                                      string.Empty,
                                                      string.Empty,
                                                      UnitConverter.New(() => DeviceQValue, () => QValue, ConvertFromDeviceQValueToQValue)));
            }
        }

        public static Unit DeviceQValue
        {
            get
            {
                // Multiplies the QValue by 10000, so 0.0025 becomes 25. This is the exact inverse
                // of the QValue converter.
                return _deviceQValue ?? (_deviceQValue = Register(() => DeviceQValue,
                                                                  string.Empty,
                                                                  string.Empty,
                                                                  UnitConverter.New(() => QValue, () => DeviceQValue, ConvertFromQValueToDeviceQValue)));
            }
        }

        public static Unit DeviceCoefficient
        {
            get
            {
                // Takes the absolute value of a NegativeDeviceCoefficient, so both −3 and 3 give
                // 3.
                return _deviceCoefficient ?? (_deviceCoefficient = Register(() => DeviceCoefficient,
                                                                            string.Empty,
                                                                            string.Empty,
                                                                            UnitConverter.New(() => NegativeDeviceCoefficient, () => DeviceCoefficient, ConvertFromNegativeDeviceCoefficientToDeviceCoefficient)));
            }
        }

        public static Unit NegativeDeviceCoefficient
        {
            get
            {
                // Negates a DeviceCoefficient, so 3 becomes −3 and −3 becomes 3.
                return _negativeDeviceCoefficient ?? (_negativeDeviceCoefficient = Register(() => NegativeDeviceCoefficient,
                                                                                            string.Empty,
                                                                                            string.Empty,
                                                                                            UnitConverter.New(() => DeviceCoefficient, () => NegativeDeviceCoefficient, ConvertFromDeviceCoefficientToNegativeDeviceCoefficient)));
            }
        }

        public static Unit Megahertz
        {
            get
            {
                // Megahertz, Bytes and Count each register a converter built from their own
                // property alone.
                return _megahertz ?? (_megahertz = Register(() => Megahertz, Properties.Resource.ExtensionMethods_ToShortString_Mhz, Properties.Resource.ExtensionMethods_ToLongString_megahertz, UnitConverter.New(() => Megahertz)));
            }
        }

        public static Unit Bytes
        {
            get { return _bytes ?? (_bytes = Register(() => Bytes, Properties.Resource.ExtensionMethods_ToLongString_bytes, Properties.Resource.ExtensionMethods_ToLongString_bytes, UnitConverter.New(() => Bytes))); }
        }

        public static Unit Count
        {
            get { return _count ?? (_count = Register(() => Count, Properties.Resource.ExtensionMethods_ToShortString_cnt, Properties.Resource.ExtensionMethods_ToLongString_count, UnitConverter.New(() => Count))); }
        }

        public static Unit BushelsPerAcre
        {
            get
            {
                // Multiplies hectoliters per hectare by 1.1484004, so 10 hL/ha becomes 11.484004
                // bu/ac.
                return _bushelsPerAcre ?? (_bushelsPerAcre = Register(() => BushelsPerAcre,
                                                                      Properties.Resource.ExtensionMethods_ToShortString_bu_ac,
                                                                      Properties.Resource.ExtensionMethods_ToLongString_bushels_per_acre,
                                                                      UnitConverter.New(() => HectoliterPerHectare,
                                                                                        () => BushelsPerAcre,
                                                                                        ConvertFromHectoliterPerHectareToBushelsPerAcre)));
            }
        }

        public static Unit HectoliterPerHectare
        {
            get
            {
                // Divides bushels per acre by 1.1484004, the inverse of the BushelsPerAcre
                // converter.
                return _hectoliterPerHectare ?? (_hectoliterPerHectare = Register(() => HectoliterPerHectare,
                                                                                  Properties.Resource.ExtensionMethods_ToShortString_hL_ha,
                                                                                  Properties.Resource.ExtensionMethods_ToLongString_hectolitres_per_hectare,
                                                                                  UnitConverter.New(() => BushelsPerAcre,
                                                                                                    () => HectoliterPerHectare,
                                                                                                    ConvertFromBushelsPerAcreToHectoliterPerHectare)));
            }
        }

        public static Unit Feet
        {
            // Feet has no converters. Reaching feet uses the reverse path: 3.048 m divided by
            // Meter's value for one foot (0.3048) gives 10 ft.
            get { return _feet ?? (_feet = Register(() => Feet, Properties.Resource.ExtensionMethods_ToShortString_ft, Properties.Resource.ExtensionMethods_ToLongString_feet, Array.Empty<UnitConverter>())); }
        }

        public static Unit Inches
        {
            get
            {
                // Feet × 12 and meters ÷ 0.0254. For example, 1 m becomes about 39.3701 in.
                return _inches
                       ?? (_inches = Register(() => Inches, Properties.Resource.ExtensionMethods_ToShortString_Inch, Properties.Resource.ToLongString_Inches,
                                              UnitConverter.New(() => Feet, () => Inches, ConvertFromFeetToInches),
                                              UnitConverter.New(() => Meter, () => Inches, ConvertFromMeterToInches)));
            }
        }

        public static Unit Mile
        {
            get
            {
                // Every source is routed through feet before dividing by 5280. For example,
                // 1,609,344 mm becomes 1609.344 m, then 5280 ft, then 1 mile.
                return _mile ?? (_mile = Register(() => Mile, Properties.Resource.ToShortString_Miles, Properties.Resource.ToLongString_Miles,
                           UnitConverter.New(() => Feet, () => Mile, ConvertFeetToMile),
                           UnitConverter.New(() => Centimeters, () => Mile, ConvertCentimeterToMile),
                           UnitConverter.New(() => Yard, () => Mile, ConvertYardToMile),
                           UnitConverter.New(() => NauticalMile, () => Mile, ConvertNauticalMileToMile),
                           UnitConverter.New(() => Millimeter, () => Mile, ConvertMillimeterToMile)));
            }
        }

        public static Unit Yard
        {
            get
            {
                // Feet ÷ 3, with centimeters, millimeters and nautical miles first turned into
                // meters and then divided by 0.9144. For example, 1 nautical mile is 1852 m, about
                // 2025.37 yd.
                return _yard ?? (_yard = Register(() => Yard, Properties.Resource.ToShortString_Yards, Properties.Resource.ToLongString_Yards,
                           UnitConverter.New(() => Feet, () => Yard, ConvertFeetToYard),
                           UnitConverter.New(() => Centimeters, () => Yard, ConvertCentimeterToYard),
                           UnitConverter.New(() => NauticalMile, () => Yard, ConvertNauticalMileToYard),
                           UnitConverter.New(() => Millimeter, () => Yard, ConvertMillimeterToYard)));
            }
        }

        public static Unit NauticalMile
        {
            get
            {
                // Centimeters and millimeters are first turned into meters, and feet are
                // multiplied by 0.3048, before dividing by 1852. For example, 6076 ft becomes
                // about 0.99999 nautical miles.
                return _nauticalMile ?? (_nauticalMile = Register(() => NauticalMile, Properties.Resource.ToShortString_NauticalMiles, Properties.Resource.ToLongString_NauticalMiles,
                           UnitConverter.New(() => Centimeters, () => NauticalMile, ConvertCentimeterToNauticalMile),
                           UnitConverter.New(() => Millimeter, () => NauticalMile, ConvertMillimeterToNauticalMile),
                           UnitConverter.New(() => Feet, () => NauticalMile, ConvertFeetToNauticalMile)));
            }
        }

        public static Unit Kilometer
        {
            get
            {
                // Direct factors for feet, centimeters, yards, nautical miles and millimeters.
                // Miles go through feet and meters: 1 mile becomes 5280 ft, then 1609.344 m, then
                // 1.609344 km.
                return _kilometer ?? (_kilometer = Register(() => Kilometer, Properties.Resource.ToShortString_Kilometers, Properties.Resource.ToLongString_Kilometers,
                           UnitConverter.New(() => Feet, () => Kilometer, ConvertFeetToKilometer),
                           UnitConverter.New(() => Centimeters, () => Kilometer, ConvertCentimeterToKilometer),
                           UnitConverter.New(() => Mile, () => Kilometer, ConvertMileToKilometer),
                           UnitConverter.New(() => Yard, () => Kilometer, ConvertYardToKilometer),
                           UnitConverter.New(() => NauticalMile, () => Kilometer, ConverterNauticalMileToKilometer),
                           UnitConverter.New(() => Millimeter, () => Kilometer, ConvertMillimeterToKilometer)));
            }
        }

        public static Unit Meter
        {
            get
            {
                // Seven direct sources. Miles go through feet (× 5280 × 0.3048), and kilometers
                // multiply by 1000.
                return _meter ?? (_meter = Register(() => Meter, Properties.Resource.ExtensionMethods_ToShortString_m, Properties.Resource.ExtensionMethods_ToLongString_meters,
                           UnitConverter.New(() => Feet, () => Meter, ConvertFromFeetToMeter),
                           UnitConverter.New(() => Centimeters, () => Meter, ConvertCentimeterToMeter),
                           UnitConverter.New(() => Mile, () => Meter, ConvertMileToMeter),
                           UnitConverter.New(() => Yard, () => Meter, ConvertYardToMeter),
                           UnitConverter.New(() => NauticalMile, () => Meter, ConverteNauticalMileToMeter),
                           UnitConverter.New(() => Millimeter, () => Meter, ConvertMillimeterToMeter),
                           UnitConverter.New(() => Kilometer, () => Meter, ConvertKilometerToMeter)));
            }
        }

        public static Unit Centimeters
        {
            get
            {
                // Inches × 2.54, feet × 30.48, millimeters × 0.1 and meters × 100. These keep
                // double input as double and turn other input into decimal.
                return _centimeters ?? (_centimeters = Register(() => Centimeters, Properties.Resource.ToShortString_Centimeters,
                                                                Properties.Resource.ToLongString_Centimeters,
                                                                UnitConverter.New(() => Inches, () => Centimeters, ConvertFromInchesToCentimeters),
                                                                UnitConverter.New(() => Feet, () => Centimeters, ConvertFromFeetToCentimeters),
                                                                UnitConverter.New(() => Millimeter, () => Centimeters, ConvertFromMillimeterToCentimeters),
                                                                UnitConverter.New(() => Meter, () => Centimeters, ConvertFromMeterToCentimeters)));
            }
        }

        public static Unit Millimeter
        {
            get
            {
                // Meters × 1000, centimeters × 10, feet × 304.8 and inches × 25.4, always
                // returning decimal.
                return _millimeter ?? (_millimeter = Register(() => Millimeter, Properties.Resource.ToShortString_Millimeters, Properties.Resource.ToLongString_Millimeters,
                           UnitConverter.New(() => Meter, () => Millimeter, ConvertMeterToMillimeter),
                           UnitConverter.New(() => Centimeters, () => Millimeter, ConvertCentimeterToMillimeter),
                           UnitConverter.New(() => Feet, () => Millimeter, ConvertFromFeetToMillimeter),
                           UnitConverter.New(() => Inches, () => Millimeter, ConvertFromInchesToMillimeters)));
            }
        }

        public static Unit FeetPerSecond
        {
            // Registered with no converters. Values in meters per second reach it through reversal
            // on MetersPerSecond's converter, dividing by 0.3048.
            get { return _feetPerSecond ?? (_feetPerSecond = Register(() => FeetPerSecond, Properties.Resource.ToShortString_FeetPerSecond, Properties.Resource.ToLongString_FeetPerSecond, Array.Empty<UnitConverter>())); }
        }

        public static Unit MilesPerHour
        {
            get
            {
                // Feet per second × 3600/5280, so 88 ft/s becomes 60 mph up to decimal rounding.
                // Meters per second × 3600/1609.344, so 1 m/s becomes about 2.23694 mph.
                return _milesPerHour ?? (_milesPerHour = Register(() => MilesPerHour, Properties.Resource.ToShortString_MilesPerHour, Properties.Resource.ToLongString_MilesPerHour,
                           UnitConverter.New(() => FeetPerSecond, () => MilesPerHour, ConvertFromFeetPerSecondToMilesPerHour),
                           UnitConverter.New(() => MetersPerSecond, () => MilesPerHour, ConvertMetersPerSecondToMilesPerHour)));
            }
        }

        public static Unit MetersPerSecond
        {
            get
            {
                // Feet per second × 0.3048, so 10 ft/s becomes 3.048 m/s.
                return _metersPerSecond
                       ?? (_metersPerSecond = Register(() => MetersPerSecond, Properties.Resource.ToShortString_MetersPerSecond, Properties.Resource.ToLongString_MetersPerSecond,
                                  UnitConverter.New(() => FeetPerSecond, () => MetersPerSecond, ConvertFromFeetPerSecondToMetersPerSecond)));
            }
        }

        public static Unit KilometersPerHour
        {
            get
            {
                // Feet per second × 1.09728, meters per second × 3.6 and miles per hour ×
                // 1.609344. For example, 10 m/s becomes 36 km/h.
                return _kilometersPerHour ?? (_kilometersPerHour = Register(() => KilometersPerHour, Properties.Resource.ToShortString_KilometersPerHour, Properties.Resource.ToLongString_KilometersPerHour,
                           UnitConverter.New(() => FeetPerSecond, () => KilometersPerHour, ConvertFromFeetPerSecondToKilometersPerHour),
                           UnitConverter.New(() => MetersPerSecond, () => KilometersPerHour, ConvertFromMetersPerSecondToKilometersPerHour),
                           UnitConverter.New(() => MilesPerHour, () => KilometersPerHour, ConvertFromMilesPerHourToKilometersPerHour)));
            }
        }

        public static Unit Knots
        {
            get
            {
                // Every source is reduced to meters per second and then multiplied by 900/463. For
                // example, 36 km/h becomes 10 m/s, which becomes about 19.438 knots.
                return _knots ?? (_knots = Register(() => Knots, Properties.Resource.ToShortString_Knots, Properties.Resource.ToLongString_Knots,
                           UnitConverter.New(() => FeetPerSecond, () => Knots, ConvertFromFeetPerSecondToKnots),
                           UnitConverter.New(() => MetersPerSecond, () => Knots, ConvertMetersPerSecondToKnots),
                           UnitConverter.New(() => MilesPerHour, () => Knots, ConvertMilesPerHourToKnots),
                           UnitConverter.New(() => KilometersPerHour, () => Knots, ConvertKilometersPerHourToKnots)));
            }
        }

        public static Unit KilogramsPerHectare
        {
            get
            {
                // Metric tons per hectare × 1000, so 2.5 t/ha becomes 2500 kg/ha.
                return _kilogramsPerHectare ?? (_kilogramsPerHectare = Register(() => KilogramsPerHectare, Properties.Resource.ExtensionMethods_ToShortString_kg_ha,
                                                                                Properties.Resource.ExtensionMethods_ToLongString_kilograms_per_hectare,
                                                                                UnitConverter.New(() => MetricTonsPerHectare, () => KilogramsPerHectare, ConvertFromMetricTonsPerHectareToKilogramsPerHectare)));
            }
        }

        public static Unit MetricTonsPerHectare
        {
            get
            {
                // Kilograms per hectare ÷ 1000, so 2500 kg/ha becomes 2.5 t/ha.
                return _metricTonsPerHectare ?? (_metricTonsPerHectare = Register(() => MetricTonsPerHectare,
                                                                                  Properties.Resource.ExtensionMethods_ToShortString_t_ha,
                                                                                  Properties.Resource.ExtensionMethods_ToLongString_tons_per_hectare,
                                                                                  UnitConverter.New(() => KilogramsPerHectare, () => MetricTonsPerHectare, ConvertFromKilogramsPerHectareToMetricTonsPerHectare)));
            }
        }

        public static Unit PoundsPerAcre
        {
            get
            {
                // Tons per acre × 2000, so 3 t/ac becomes 6000 lb/ac.
                return _poundsPerAcre ?? (_poundsPerAcre = Register(() => PoundsPerAcre, Properties.Resource.ExtensionMethods_ToShortString_lbs_ac, Properties.Resource.ExtensionMethods_ToLongString_pounds_per_acre,
                                                                    UnitConverter.New(() => TonsPerAcre, () => PoundsPerAcre, ConvertFromTonsPerAcreToPoundsPerAcre)));
            }
        }

        public static Unit TonsPerAcre
        {
            get
            {
                // Pounds per acre ÷ 2000, so 6000 lb/ac becomes 3 t/ac.
                return _tonsPerAcre ?? (_tonsPerAcre = Register(() => TonsPerAcre, Properties.Resource.ExtensionMethods_ToShortString_t_ac, Properties.Resource.ExtensionMethods_ToLongString_tons_per_acre, 
                               UnitConverter.New(() => PoundsPerAcre, () => TonsPerAcre, ConvertFromPoundsPerAcreToTonsPerAcre)));
            }
        }

        public string ShortDisplay
        {
            get { return _shortDisplay; }
        }

        public string LongDisplay
        {
            get { return _longDisplay; }
        }

        /// <summary>
        /// The amount "one" that the reverse conversion path pushes through the source unit's
        /// converter to find the scale factor. It is a double, so converters with a double branch
        /// receive a double here. Because the member is virtual, a subclass can supply its own
        /// value.
        /// </summary>
        protected internal virtual object Single
        {
            get { return 1d; }
        }

        /// <summary>
        /// The count of units registered so far. It grows as static unit properties are first read
        /// and as other code calls Register or RegisterUnit.
        /// </summary>
        internal static int TotalRegistered
        {
            get { return RegisteredUnits.Count; }
        }

        /// <summary>
        /// Two units with the same name are equal even when they are different instances, such as a
        /// deserialized copy or a unit from Unknown. The comparison is ordinal and case-sensitive.
        /// </summary>
        public bool Equals(Unit other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            return string.Equals(_name, other._name);
        }

        /// <summary>
        /// Writes only the name and the two display strings. Converters are not serialized, and the
        /// deserialization constructor recovers them by name.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(ExpressionExtensions.GetPropertyName(() => Name), _name);
            info.AddValue(ExpressionExtensions.GetPropertyName(() => ShortDisplay), _shortDisplay);
            info.AddValue(ExpressionExtensions.GetPropertyName(() => LongDisplay), _longDisplay);
        }

        /// <summary>
        /// The chain runs millimeters, then meters, then feet, then miles, so every step is a
        /// decimal.
        /// </summary>
        private static object ConvertMillimeterToMile(object arg)
        {
            return ConvertFeetToMile(ConvertMeterToFeet(ConvertMillimeterToMeter(arg)));
        }

        private static object ConvertMeterToFeet(object arg)
        {
            // Computes (arg × 1) / 0.3048 from left to right, so 1 m becomes about 3.28084 ft.
            return System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture) * (decimal) 1/(decimal) 0.3048;
        }

        private static object ConvertNauticalMileToMile(object arg)
        {
            // Goes through meters and yards, so 1 nautical mile becomes 1852 m, about 2025.37 yd
            // and about 1.15078 miles.
            return ConvertYardToMile(ConvertNauticalMileToYard(arg));
        }

        private static object ConvertYardToMile(object arg)
        {
            // Yards × 3 gives feet, then ÷ 5280, so 1760 yd becomes 1 mile.
            return ConvertFeetToMile(System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture) * 3);
        }

        private static object ConvertCentimeterToMile(object arg)
        {
            // Multiplies centimeters by 1/30.48 to get feet before dividing by 5280.
            return ConvertFeetToMile(System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture) * ((decimal) 1/(decimal) 30.48));
        }

        private static object ConvertFeetToMile(object arg)
        {
            // This is the final step of every conversion into miles.
            return System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture) / (decimal) 5280;
        }

        private static object ConvertMillimeterToYard(object arg)
        {
            // The meter value from ConvertMillimeterToMeter is already a decimal, and ToDecimal
            // simply passes it on to the decimal-typed ConvertMeterToYard.
            return ConvertMeterToYard(System.Convert.ToDecimal(ConvertMillimeterToMeter(arg), CultureInfo.InvariantCulture));
        }

        private static object ConvertNauticalMileToYard(object arg)
        {
            // The input is turned into decimal first, multiplied by 1852 to get meters, and then
            // divided by 0.9144 to get yards.
            return ConvertMeterToYard(System.Convert.ToDecimal(ConverteNauticalMileToMeter(System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture));
        }

        private static decimal ConvertMeterToYard(decimal meter)
        {
            // Multiplies by 1 / 0.9144, so 0.9144 m becomes 1 yd.
            return System.Convert.ToDecimal(meter) * ((decimal) 1/(decimal) 0.9144);
        }

        private static object ConvertCentimeterToYard(object arg)
        {
            return ConvertMeterToYard(System.Convert.ToDecimal(ConvertCentimeterToMeter(arg), CultureInfo.InvariantCulture));
        }

        private static object ConvertFeetToYard(object arg)
        {
            // Decimal division by 3, so 10 ft becomes 3.333… yd to decimal precision.
            return System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture) / 3;
        }

        private static object ConvertFeetToNauticalMile(object arg)
        {
            return ConvertMeterToNauticalMile(ConvertFeetToMeter(arg));
        }

        private static object ConvertMeterToNauticalMile(object arg)
        {
            // Multiplies by 1/1852, so 3704 m becomes 2 nautical miles.
            return System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture) * ((decimal) 1/(decimal) 1852);
        }

        private static object ConvertFeetToMeter(object arg)
        {
            // Shares the 0.3048 factor with ConvertFromFeetToMeter and
            // ConvertFromFeetPerSecondToMetersPerSecond.
            return System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture) * (decimal) 0.3048;
        }

        private static object ConvertMillimeterToNauticalMile(object arg)
        {
            return ConvertMeterToNauticalMile(ConvertMillimeterToMeter(arg));
        }

        private static object ConvertCentimeterToNauticalMile(object arg)
        {
            return ConvertMeterToNauticalMile(ConvertCentimeterToMeter(arg));
        }

        private static object ConvertMillimeterToKilometer(object arg)
        {
            // A single factor of 0.000001, so 2,500,000 mm becomes 2.5 km.
            return System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture) * (decimal) 0.000001;
        }

        private static object ConverterNauticalMileToKilometer(object arg)
        {
            return System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture) * (decimal) 1.852;
        }

        private static object ConvertYardToKilometer(object arg)
        {
            return System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture) * (decimal) 0.0009144;
        }

        private static object ConvertMileToKilometer(object arg)
        {
            // Goes through feet and meters and then scales by 0.001.
            return ConvertMeterToKilometer(ConvertMileToMeter(System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture)));
        }

        private static object ConvertMeterToKilometer(object arg)
        {
            return System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture) * (decimal) 0.001;
        }

        private static object ConvertCentimeterToKilometer(object arg)
        {
            return System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture) * (decimal) 0.00001;
        }

        private static object ConvertFeetToKilometer(object arg)
        {
            return System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture) * (decimal) 0.0003048;
        }

        private static object ConvertMillimeterToMeter(object arg)
        {
            return System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture) * (decimal) 0.001;
        }

        private static object ConvertKilometerToMeter(object arg)
        {
            return System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture) * (decimal) 1000;
        }

        private static object ConverteNauticalMileToMeter(object arg)
        {
            return System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture) * (decimal) 1852;
        }

        private static object ConvertYardToMeter(object arg)
        {
            return System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture) * (decimal) 0.9144;
        }

        private static object ConvertMileToMeter(object arg)
        {
            return ConvertFeetToMeter(ConvertMileToFeet(System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Takes a decimal, not an object, because callers convert the input before passing it in.
        /// </summary>
        private static object ConvertMileToFeet(decimal mile)
        {
            return mile * (decimal) 5280;
        }

        private static object ConvertCentimeterToMeter(object arg)
        {
            return System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture) * (decimal) 0.01;
        }

        public string ToLongString()
        {
            return LongDisplay;
        }

        public string ToShortString()
        {
            return ShortDisplay;
        }

        private static object ConvertFromMeterToInches(object arg)
        {
            // Only a boxed double keeps double arithmetic. Ints, floats, decimals and strings take
            // the decimal branch. The same test appears in the other helpers written in this
            // style.
            if (arg is double)
            {
                return System.Convert.ToDouble(arg, CultureInfo.InvariantCulture) * 1 / 0.0254;
            }

            // (value × 1) / 0.0254 in decimal, so 1 m becomes about 39.3701 in.
            return System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture) * decimal.One / (decimal) 0.0254;
        }

        private static object ConvertFromMeterToCentimeters(object arg)
        {
            if (arg is double)
            {
                return System.Convert.ToDouble(arg, CultureInfo.InvariantCulture) * 100;
            }

            return System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture) * 100;
        }

        private static object ConvertFromMillimeterToCentimeters(object arg)
        {
            if (arg is double)
            {
                return System.Convert.ToDouble(arg, CultureInfo.InvariantCulture) * 0.1;
            }

            return System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture) * (decimal) 0.1;
        }

        private static object ConvertFromFeetToCentimeters(object arg)
        {
            if (arg is double)
            {
                return System.Convert.ToDouble(arg, CultureInfo.InvariantCulture) * 30.48;
            }

            return System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture) * (decimal) 30.48;
        }

        private static object ConvertFromFeetToInches(object arg)
        {
            if (arg is double)
            {
                return System.Convert.ToDouble(arg, CultureInfo.InvariantCulture) * 12;
            }

            return System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture) * 12;
        }

        private static object ConvertFromInchesToCentimeters(object arg)
        {
            if (arg is double)
            {
                return System.Convert.ToDouble(arg, CultureInfo.InvariantCulture) * 2.54;
            }

            // Matches the double branch's 2.54 factor in decimal. Through the int overload of
            // Convert, 1 in becomes 2.54 and then rounds to 3.
            return System.Convert.ToDecimal(arg, CultureInfo.InvariantCulture) * (decimal) 2.540;
        }

        /// <summary>
        /// Used for values coming from None into Percent. The value is read as a fraction only when
        /// it lies strictly between 0 and 1.
        /// </summary>
        private static object ConvertFromNoneToPercent(object value)
        {
            if (value is double)
            {
                double val = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
                // Scales 0.25 to 25. Exactly 0, exactly 1, negatives and values of 1 or more pass
                // through unchanged, so 1 stays 1 and does not become 100.
                if ((val > 0) && (val < 1))
                {
                    return val * 100;
                }

                return val;
            }

            // Non-double input, including strings parsed with invariant culture, follows the same
            // rule in decimal.
            decimal d = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            if ((d > decimal.Zero) && (d < decimal.One))
            {
                return d * 100; 
            }

            return d;
        }

        private static object ConvertFromFahrenheitToCelsius(object value)
        {
            // The cast applies only to 5, so the expression evaluates as ((F − 32) × 5) / 9. For
            // example, 32 becomes 0.
            return (System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) - 32) * (decimal) 5/9;
        }

        private static object ConvertFromCelsiusToFahrenheit(object value)
        {
            decimal v = System.Convert.ToDecimal(value, CultureInfo.InvariantCulture);
            // Evaluates as (9 / 5) × C + 32, so −40 stays −40.
            return (decimal) 9/(decimal) 5 * v + 32;
        }

        private static object ConvertFromCubicInchesToCubicCentimeters(object value)
        {
            return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) * (decimal) 16.387064;
        }

        private static object ConvertFromGramsToKilograms(object value)
        {
            return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) * (decimal) 0.001;
        }

        private static object ConvertFromKilogramsToGrams(object value)
        {
            return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) * (decimal) 1000;
        }

        private static object ConvertFromPoundsToKilograms(object value)
        {
            return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) * (decimal) 0.45359237;
        }

        private static object ConvertFromPoundsToGrams(object value)
        {
            return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) * (decimal) 453.59237;
        }

        private static object ConvertFromKilogramsPerHectoliterToGramsPerHectoliter(object value)
        {
            return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) * (decimal) 1000;
        }

        private static object ConvertFromGramsPerHectoliterToKilogramsPerHectoliter(object value)
        {
            return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) * (decimal) 0.001;
        }

        private static object ConvertFromPoundsPerBushelToKilogramsPerHectoliter(object value)
        {
            // Each pound per bushel is 1.28718591 kg/hL. The grams variant below uses the same
            // factor times 1000.
            return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) * (decimal) 1.28718591;
        }

        private static object ConvertFromPoundsPerBushelToGramsPerHectoliter(object value)
        {
            return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) * (decimal) 1287.18591;
        }

        private static object ConvertFromMicrosecondsToMilliseconds(object value)
        {
            return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) * (decimal) 0.001;
        }

        private static object ConvertFromMillisecondsToMicroseconds(object value)
        {
            return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) * (decimal) 1000;
        }

        private static object ConvertFromMillivoltsToMicrovolts(object value)
        {
            return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) * (decimal) 1000;
        }

        private static object ConvertFromMillivoltsToVolts(object value)
        {
            return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) * (decimal) 0.001;
        }

        private static object ConvertFromMicrovoltsToMillivolts(object value)
        {
            return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) * (decimal) 0.001;
        }

        private static object ConvertFromMicrovoltsToVolts(object value)
        {
            return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) * (decimal) 0.000001;
        }

        private static object ConvertFromVoltsToMicrovolts(object value)
        {
            return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) * (decimal) 1000000;
        }

        private static object ConvertFromVoltsToMillivolts(object value)
        {
            return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) * (decimal) 1000;
        }

        private static object ConvertFromQValueToDeviceQValue(object value)
        {
            // Scales by 10000, so 0.0123 becomes 123.
            return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) * (decimal) 10000;
        }

        private static object ConvertFromDeviceQValueToQValue(object value)
        {
            return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) / (decimal) 10000;
        }

        private static object ConvertFromBushelsPerAcreToHectoliterPerHectare(object value)
        {
            // For example, 11.484004 bu/ac becomes 10 hL/ha.
            return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) / (decimal) 1.1484004;
        }

        private static object ConvertFromHectoliterPerHectareToBushelsPerAcre(object value)
        {
            return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) * (decimal) 1.1484004;
        }

        private static object ConvertFromMilesPerHourToKilometersPerHour(object arg)
        {
            // Unlike most converters here, this group of speed converters calls ToDecimal without
            // a culture, so string input is parsed with the current culture.
            return System.Convert.ToDecimal(arg) * (decimal) 1.609344;
        }

        private static object ConvertFromMetersPerSecondToKilometersPerHour(object arg)
        {
            return System.Convert.ToDecimal(arg) * (decimal) 3.6;
        }

        private static object ConvertMetersPerSecondToMilesPerHour(object arg)
        {
            // 3600 / 1609.344 ≈ 2.23694 mph per meter per second.
            return System.Convert.ToDecimal(arg) * ((decimal) 3600/(decimal) 1609.344);
        }

        private static object ConvertFromFeetPerSecondToKilometersPerHour(object arg)
        {
            return System.Convert.ToDecimal(arg) * (decimal) 1.09728;
        }

        private static object ConvertFromFeetPerSecondToMilesPerHour(object arg)
        {
            // 3600/5280 ≈ 0.681818 is computed in decimal.
            return System.Convert.ToDecimal(arg) * (3600/(decimal) 5280);
        }

        private static object ConvertFromFeetPerSecondToMetersPerSecond(object arg)
        {
            return System.Convert.ToDecimal(arg) * (decimal) 0.3048;
        }

        private static object ConvertMeterToMillimeter(object value)
        {
            return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) * (decimal) 1000;
        }

        private static object ConvertCentimeterToMillimeter(object value)
        {
            return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) * (decimal) 10;
        }

        private static object ConvertFromInchesToMillimeters(object value)
        {
            return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) * (decimal) 25.4;
        }

        private static object ConvertFromFeetToMillimeter(object value)
        {
            return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) * (decimal) 304.8;
        }

        private static object ConvertFromFeetToMeter(object value)
        {
            return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) * (decimal) 0.3048;
        }

        private static object ConvertFromKilogramsPerHectareToMetricTonsPerHectare(object value)
        {
            return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) / (1000M);
        }

        private static object ConvertFromMetricTonsPerHectareToKilogramsPerHectare(object value)
        {
            return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) * (1000M);
        }

        private static object ConvertFromPoundsPerAcreToTonsPerAcre(object value)
        {
            return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) / (2000M);
        }

        private static object ConvertFromTonsPerAcreToPoundsPerAcre(object value)
        {
            return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) * (2000M);
        }

        private static object ConvertKilometersPerHourToKnots(object value)
        {
            // Dividing by 3.6 gives meters per second before the knot factor is applied.
            return ConvertMetersPerSecondToKnots(System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) /(decimal) 3.6);
        }

        private static object ConvertMilesPerHourToKnots(object value)
        {
            // Multiplying by 1609.344/3600 gives meters per second, so 1 mph becomes 0.44704 m/s,
            // about 0.868976 knots.
            return ConvertMetersPerSecondToKnots(System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) * ((decimal) 1609.344/(decimal) 3600));
        }

        private static object ConvertMetersPerSecondToKnots(object value)
        {
            // 900/463 is the number of knots per meter per second, about 1.943844.
            return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) * (900/(decimal) 463);
        }

        private static object ConvertFromDeviceCoefficientToNegativeDeviceCoefficient(object value)
        {
            // Multiplies by −1, so a value that is already negative becomes positive.
            return System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) * decimal.MinusOne;
        }

        private static object ConvertFromNegativeDeviceCoefficientToDeviceCoefficient(object value)
        {
            // The result is never negative, whatever the sign of the input.
            return Math.Abs(System.Convert.ToDecimal(value, CultureInfo.InvariantCulture));
        }

        private static object ConvertFromFeetPerSecondToKnots(object value)
        {
            return ConvertMetersPerSecondToKnots(ConvertFromFeetPerSecondToMetersPerSecond(value));
        }

        /// <summary>
        /// Takes the registry key from the property expression rather than the caller. If that name
        /// is already registered, the existing unit is returned with the converters merged in.
        /// </summary>
        public static Unit Register<T>(Expression<Func<T>> propertyExpression, string shortDisplay, string longDisplay, params UnitConverter[] converters)
        {
            string name = propertyExpression.GetPropertyName();
            return InternalRegister(shortDisplay, longDisplay, converters, name);
        }

        /// <summary>
        /// When the name is omitted, CallerMemberName fills in the calling member, so a property's
        /// getter or initializer registers under that property's name.
        /// </summary>
        public static Unit Register(string shortDisplay,
                                    string longDisplay,
                                    UnitConverter converter,
                                    [CallerMemberName] string name = null)
        {
            return InternalRegister(shortDisplay, longDisplay, new[] { converter }, name);
        }

        public static Unit Register(string shortDisplay,
                                    string longDisplay,
                                    UnitConverter converter,
                                    UnitConverter converter2,
                                    [CallerMemberName] string name = null)
        {
            return InternalRegister(shortDisplay, longDisplay, new[] { converter, converter2 }, name);
        }

        public static Unit Register(string shortDisplay,
                                    string longDisplay,
                                    UnitConverter[] converters,
                                    [CallerMemberName] string name = null)
        {
            return InternalRegister(shortDisplay, longDisplay, converters, name);
        }

        /// <summary>
        /// All registration funnels through here while holding the registry lock, so the check and
        /// the add for one name cannot interleave with another InternalRegister call.
        /// </summary>
        private static Unit InternalRegister(string shortDisplay, string longDisplay, UnitConverter[] converters, string name)
        {
            lock (RegisteredUnits)
            {
                // For an existing name, the stored instance is returned with the new converters
                // merged in. The shortDisplay and longDisplay passed this time are ignored.
                if (IsRegistered(name))
                {
                    Unit unit = GetRegistered(name);
                    unit.AddConverter(converters);
                    return unit;
                }

                // A new unit validates its converters in the constructor before it is stored. If
                // validation throws, nothing is added.
                Unit newUnit = new Unit(name, shortDisplay, longDisplay, converters);
                return RegisterUnit(newUnit);
            }
        }

        /// <summary>
        /// Applies each converter with overwrite semantics. A null array adds nothing.
        /// </summary>
        private void AddConverter(params UnitConverter[] converters)
        {
            if (converters != null)
            {
                foreach (UnitConverter converter in converters)
                {
                    UpdateConverter(converter);
                }
            }
        }

        /// <summary>
        /// Validates first, so a converter that targets another unit is rejected before anything is
        /// stored. A converter from an existing source replaces the old one.
        /// </summary>
        private void UpdateConverter(UnitConverter converter)
        {
            ValidateConverter(converter);
            if (_converters.ContainsKey(converter.FromUnitName))
            {
                _converters[converter.FromUnitName] = converter;
            }
            else
            {
                _converters.Add(converter.FromUnitName, converter);
            }
        }

        /// <summary>
        /// Requires the exact same runtime type, so a subclass instance never equals a plain Unit
        /// here even with the same name. The == operator reaches this method.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((Unit) obj);
        }

        public override int GetHashCode()
        {
            // Hashes the name, consistent with the name-based equality.
            return _name != null ? _name.GetHashCode() : 0;
        }

        /// <summary>
        /// Determines if two <see cref="Unit"/> instances are equal.
        /// </summary>
        /// <param name="left">The first instance.</param>
        /// <param name="right">The second instance.</param>
        /// <returns><c>true</c> if they are both equal; otherwise, <c>false</c>.</returns>
        public static bool operator ==(Unit left, Unit right)
        {
            // Static object.Equals returns true for two nulls, false if only one side is null, and
            // otherwise calls left.Equals(object).
            return Equals(left, right);
        }

        /// <summary>
        /// Determines the inequality of two <see cref="Unit"/> instances.
        /// </summary>
        /// <param name="left">The first instance.</param>
        /// <param name="right">The second instance.</param>
        /// <returns><c>true</c> if they are not equal; otherwise, <c>false</c>.</returns>
        public static bool operator !=(Unit left, Unit right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Determines if the passed in unit is registered.
        /// </summary>
        /// <param name="unitName">Name of the unit.</param>
        /// <returns><c>true</c> if it has been registered, <c>false</c> otherwise.</returns>
        public static bool IsRegistered(string unitName)
        {
            // A null name makes the dictionary throw ArgumentNullException.
            return RegisteredUnits.ContainsKey(unitName);
        }

        /// <summary>
        /// Determines if the passed in unit is registered.
        /// </summary>
        /// <param name="unit">The unit.</param>
        /// <returns><c>true</c> if it has been registered, <c>false</c> otherwise.</returns>
        public static bool IsRegistered(Unit unit)
        {
            return IsRegistered(unit._name);
        }

        /// <summary>
        /// Registers the specified unit.
        /// </summary>
        /// <param name="unit">The unit.</param>
        /// <returns>The unit that was registered.</returns>
        /// <exception cref="System.InvalidOperationException">Thrown if the unit is already registered.</exception>
        public static Unit RegisterUnit(Unit unit)
        {
            // Unlike Register, this method never merges. A second unit with a taken name throws.
            if (IsRegistered(unit))
            {
                throw new InvalidOperationException("Unit is already registered");
            }

            RegisteredUnits.Add(unit._name, unit);
            return unit;
        }

        /// <exception cref="InvalidOperationException">This unit cannot have a converter to convert</exception>
        private void ValidateConverter(UnitConverter converter)
        {
            // Converters live in their target unit, so the converter's ToUnitName must match this
            // unit's name.
            if (converter.ToUnitName != Name)
            {
                throw new InvalidOperationException(string.Format("This unit {0} cannot have a converter to convert {1} to {2}", _name, converter.FromUnitName,
                    converter.ToUnitName));
            }
        }

        /// <summary>
        /// Determines if this unit instance can convert to the passed in unit.
        /// </summary>
        /// <param name="unit">The unit.</param>
        /// <returns><c>true</c> if conversion is possible, <c>false</c>otherwise.</returns>
        public bool CanConvert(Unit unit)
        {
            // True for the same unit, for a direct converter stored here, or for a converter in
            // the other unit that Convert can invert.
            if (unit == this)
            {
                return true;
            }

            if (_converters.ContainsKey(unit.Name))
            {
                return true;
            }

            return unit._converters.ContainsKey(Name);
        }

        public object Convert(UnitValue value)
        {
            return Convert(value.Value, value.Units);
        }

        /// <summary>
        /// Whatever type the converter returns, decimal or double, is turned into a double.
        /// </summary>
        public double Convert(double value, Unit fromUnit)
        {
            return System.Convert.ToDouble(Convert((object) value, fromUnit));
        }

        public decimal Convert(decimal value, Unit fromUnit)
        {
            return System.Convert.ToDecimal(Convert((object) value, fromUnit));
        }

        /// <summary>
        /// Converts the specified amount of the specified unit to another amount specified by this unit.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="fromUnit">From unit.</param>
        /// <returns>An object that is the converted value.</returns>
        public object Convert(object value, Unit fromUnit)
        {
            // Checks run in a fixed order: same unit, then a None target, then a direct converter,
            // then the reverse path. Both pass-through cases return the original object untouched.
            if (fromUnit == this)
            {
                return value;
            }

            if (this == None)
            {
                return value;
            }

            // For a direct converter the result type is whatever that converter returns, often
            // decimal even for double input.
            if (_converters.ContainsKey(fromUnit.Name))
            {
                return _converters[fromUnit.Name].Convert(value);
            }

            // The reverse path computes the value of one unit of this type expressed in fromUnit
            // and divides by it. For Pounds from Kilograms, single = 0.45359237, so 2 kg becomes
            // about 4.409 lb.
            if (fromUnit._converters.ContainsKey(Name))
            {
                // Reverse conversion, i.e. C to F
                try
                {
                    if (value is double)
                    {
                        double val = System.Convert.ToDouble(value);
                        // This recursive call uses the direct converter in fromUnit, since
                        // fromUnit._converters contains this unit's name.
                        double single = System.Convert.ToDouble(fromUnit.Convert(Single, this));
                        double converted = val / single;
                        if (single.Equals(1.0d))
                        {
                            converted = val;
                        }

                        return System.Convert.ToDouble(converted);
                    }

                    // Non-double input is handled in decimal, and a string value is parsed with
                    // the current culture.
                    decimal decimalVal = System.Convert.ToDecimal(value);
                    decimal decimalSingle = System.Convert.ToDecimal(fromUnit.Convert(Single, this));
                    decimal decimalConverted = decimalVal / decimalSingle;
                    if (decimalSingle.Equals(decimal.One))
                    {
                        decimalConverted = decimalVal;
                    }

                    return System.Convert.ToDecimal(decimalConverted);
                }
                catch
                {
                    // Any exception thrown in the reverse path, such as division by zero, is
                    // replaced with a UnitConversionException that carries no inner exception.
                    throw new UnitConversionException(
                        string.Format("The reverse conversion from {0} to {1} cannot be inferred", fromUnit, Name));
                }
            }

            // Reached when neither unit has a converter keyed by the other's name.
            throw new UnitConversionException(string.Format("No converter found to convert {0} to {1}", fromUnit, Name));
        }

        public static Unit GetRegistered(string unitName)
        {
            // The dictionary indexer throws KeyNotFoundException for an unknown name, so call
            // IsRegistered first.
            return RegisteredUnits[unitName];
        }

        /// <summary>
        /// This event is raised when trying to find a unit that is not registered.
        /// </summary>
        public static event EventHandler<FindUnitEventArgs> FindAndRegisterUnit;

        protected static void RaiseFindAndRegisterUnit(FindUnitEventArgs e)
        {
            // Raised with a null sender because the event is static. Handlers answer by setting
            // the unit on the event args.
            FindAndRegisterUnit?.Invoke(null, e);
        }

        /// <summary>
        /// Tries to find a unit from the passed in units string.
        /// </summary>
        /// <param name="stringValue">The units string.</param>
        /// <param name="unit">Then out parameter that contains the unit, if found.</param>
        /// <returns><c>true</c> if the unit is found, <c>false</c> otherwise.</returns>
        public static bool TryFindAndRegisterUnit(string stringValue, out Unit unit)
        {
            // The fast path needs no reflection. A null name makes ContainsKey throw
            // ArgumentNullException.
            if (IsRegistered(stringValue))
            {
                unit = GetRegistered(stringValue);
                return true;
            }


            // Reading each public static Unit property runs its getter, which registers that unit.
            // A failed lookup therefore leaves every built-in unit registered.
            PropertyInfo[] props = typeof(Unit).GetProperties(BindingFlags.Static | BindingFlags.Public);
            foreach (PropertyInfo prop in props)
            {
                if (prop.PropertyType == typeof(Unit))
                {
                    Unit value = (Unit) prop.GetValue(null, null);
                    // The match is ordinal and case-sensitive on Name, which for built-in units is
                    // the property name.
                    if ((value != null) && (value.Name.Equals(stringValue)))
                    {
                        unit = value;
                        return true;
                    }
                }
            }

            // The last resort is an external handler. This method does not add the handler's unit
            // to the registry.
            var args = new FindUnitEventArgs(stringValue);
            RaiseFindAndRegisterUnit(args);
            if (args.Unit != null)
            {
                unit = args.Unit;
                return true;
            }

            // On failure the out value is None rather than null, so callers can use it without a
            // null check.
            unit = None;
            return false;
        }

        public static Unit Unknown(string unitName)
        {
            // Builds an unregistered unit that uses the name for both displays and carries an
            // identity converter. It equals a registered unit of the same name under Equals.
            return new Unit(unitName, unitName, unitName, UnitConverter.New(unitName, unitName, o => o));
        }

        public override string ToString()
        {
            // Interpolation turns a null LongDisplay into an empty string.
            return $"{LongDisplay}";
        }

        public int Convert(int value, Unit fromUnit)
        {
            // Convert.ToInt32 rounds a decimal or double result to the nearest integer, with ties
            // going to even. For example, 1 inch to centimeters gives 2.54, which becomes 3.
            return System.Convert.ToInt32(Convert((object) value, fromUnit));
        }
    }
}
