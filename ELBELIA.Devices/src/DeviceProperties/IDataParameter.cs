/*
 * Declares a legacy unit list for measured values, string constants naming the reserved data
 * sources Moisture, TestWeight and Weight, and a unit-system choice of metric, English, device
 * default or none. The file holds only declarations and defines no conversion logic.
 */
namespace ELBELIA.Devices.DeviceProperties
{
    public enum OldUnit
    {
        None,
        Packets,
        Bytes,
        Celcius,
        CubicCentimeters,
        CubicInches,
        Farenheit,
        Grams,
        GramsPerHectoliter,
        Kilograms,
        KilogramsPerHectoliter,
        Microseconds,
        Milliseconds,
        Millivolts,
        Microvolts,
        Percent,
        Pounds,
        PoundsPerBushel,
        DeviceQValue,
        QValue,
        Volts,
        Megahertz,
        Count,
        BushelsPerAcre,
        HectoliterPerHectare,
        Meter,
        Feet,
        KilogramsPerHectare,
        MetricTonsPerHectare,
        PoundsPerAcre,
        TonsPerAcre
    }

    /// <summary>
    /// The constants are compile-time strings, so any assembly that references them embeds the
    /// literal text when it is built.
    /// </summary>
    public static class ReservedDataSources
    {
        public const string Moisture = "Moisture";
        public const string TestWeight = "TestWeight";
        public const string Weight = "Weight";
    }
    public enum Units
    {
        Metric,
        English,
        DeviceDefault,
        None
    }
}
