/*
 * Checks UnitConverter and UnitValue against values worked out by hand. The cases are conversions
 * between built-in units, short unit names, units registered at runtime, a conversion with no
 * path, and equality and hashing of values across units.
 */
using System.Collections.Generic;
using SELVEREN.Common.Units;
using Xunit;

namespace Tests.Common
{
    public class UnitTests
    {
        [Fact]
        public void ConvertsPoundsToKilogramsAndNamesUnitsFromResources()
        {
            // 2 lb × 0.45359237 = 0.90718474 kg, compared to 8 decimal places.
            Assert.Equal(0.90718474, UnitConverter.ConvertValue(2.0, Unit.Pounds, Unit.Kilograms), 8);
            Assert.Equal("kg", Unit.Kilograms.ToShortString());
        }

        [Fact]
        public void ConvertsTemperatureAndTestWeightAndNamesMicroUnits()
        {
            Assert.Equal(100.0, UnitConverter.ConvertValue(212.0, Unit.Farenheit, Unit.Celsius), 10);
            Assert.Equal(77.2311546, UnitConverter.ConvertValue(60.0, Unit.PoundsPerBushel, Unit.KilogramsPerHectoliter), 7);
            Assert.Equal("µs", Unit.Microseconds.ToShortString());
            Assert.Equal("µV", Unit.Microvolts.ToShortString());
        }

        [Fact]
        public void ReverseConversionBetweenEqualSizedUnitsKeepsValue()
        {
            // Liters get no converters, so converting cubic decimeters to liters relies on the
            // converter registered with cubic decimeters. That converter passes the value through
            // unchanged, for both double and decimal input.
            var liters = Unit.Register("L", "liters", new UnitConverter[0], "TestLiters");
            var cubicDecimeters = Unit.Register("dm³", "cubic decimeters", UnitConverter.New("TestLiters", v => System.Convert.ToDecimal(v), "TestCubicDecimeters"), "TestCubicDecimeters");
            Assert.Equal(2.0, UnitConverter.ConvertValue(2.0, cubicDecimeters, liters), 10);
            Assert.Equal(4m, UnitConverter.ConvertValue(4m, cubicDecimeters, liters));
        }

        [Fact]
        public void ConversionWithoutPathThrows()
        {
            // Volts and kilograms share no conversion path, so the call throws instead of
            // returning a value.
            Assert.Throws<UnitConversionException>(() => UnitConverter.ConvertValue(1.0, Unit.Volts, Unit.Kilograms));
        }

        [Fact]
        public void UnitValuesCompareAcrossUnits()
        {
            Assert.True(new UnitValue(1m, Unit.Kilograms) == new UnitValue(1000m, Unit.Grams));
            Assert.False(new UnitValue(1m, Unit.Kilograms) == new UnitValue(999m, Unit.Grams));
            // Values in unrelated units compare unequal rather than throwing.
            Assert.False(new UnitValue(1m, Unit.Kilograms) == new UnitValue(1m, Unit.Volts));
            // All three values describe one kilogram, whether written as 1000 g or as a double.
            // Their equality and hash codes must agree, so the set keeps one item.
            Assert.Single(new HashSet<UnitValue> { new UnitValue(1m, Unit.Kilograms), new UnitValue(1000m, Unit.Grams), new UnitValue(1.0, Unit.Kilograms) });
        }
    }
}
