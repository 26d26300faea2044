/*
 * Defines fixed category and group keys and shared DevicePropertyGrouping instances that place
 * device properties under categories and groups with localized display names. Groupings built with
 * two keys and two numbers name a group under a category; those with one key and one number
 * describe a whole category. Several groupings reuse one category key. System covers error
 * handling, printing and actuator. Sensors covers level, moisture, test weight and weight. Info
 * covers chamber, gateway module and sensor info.
 */
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.DeviceProperties
{
    public static class ReservedPropertyGroupings
    {
        /// <summary>
        /// Constant values are compiled into the assemblies that use them, so changing one requires
        /// rebuilding those callers to pick up the new text.
        /// </summary>
        public const string ErrorHandlingGroupingKey = "ErrorHandling";
        public const string LevelDetectGroupingKey = "LevelDetect";
        public const string PrinterGroupingKey = "Printer";
        public const string MoistureGroupingKey = "Moisture";
        public const string SensorsGroupingKey = "Sensors";
        public const string SystemGroupingKey = "System";
        public const string TestWeightGroupingKey = "TestWeight";
        public const string WeightGroupingKey = "Weight";
        public const string ActuatorGroupingKey = "Actuator";
        public const string InfoGroupingKey = "Info";

        /// <summary>
        /// No grouping defined below uses these two keys.
        /// </summary>
        public const string PrinterEnabledKey = "PrinterEnabled";
        public const string OpenStateTimeKey = "OpenStateTime";

        public const string TestWeightVolumeGroupingKey = "TestWeightVolume";

        #region Device grouping lists

        /// <summary>
        /// Resource strings are read once, when the class is first used, so display names keep the
        /// culture that was active at that moment.
        /// </summary>
        public static readonly string HealthCategoryName = Resource.ReservedPropertyGroupings_HealthCategoryName_Health;

        /// <summary>
        /// ErrorHandlingCategory and SystemPrintingCategory share the System category and the same
        /// trailing numbers (1, 1), but have different group keys.
        /// </summary>
        public static readonly DevicePropertyGrouping ErrorHandlingCategory = new DevicePropertyGrouping(SystemGroupingKey, ErrorHandlingGroupingKey, 1, 1)
        {
            CategoryDisplayName = Resource.System,
            GroupDisplayName = Resource.ErrorHandling,
        };

        public static readonly DevicePropertyGrouping SystemPrintingCategory = new DevicePropertyGrouping(SystemGroupingKey, PrinterGroupingKey, 1, 1)
        {
            CategoryDisplayName = Resource.System,
            GroupDisplayName = Resource.Printer,
        };

        /// <summary>
        /// Each field is a single shared instance. Its display-name properties are settable, so
        /// assigning them at runtime changes them for every user of the grouping.
        /// </summary>
        public static readonly DevicePropertyGrouping LevelCategory = new DevicePropertyGrouping(LevelDetectGroupingKey, 4)
        {
            CategoryDisplayName = Resource.LevelDetect,
        };

        public static readonly DevicePropertyGrouping LevelSensorGrouping = new DevicePropertyGrouping(SensorsGroupingKey, LevelDetectGroupingKey, 2, 4)
        {
            CategoryDisplayName = Resource.Sensors,
            GroupDisplayName = Resource.LevelDetect
        };

        public static readonly DevicePropertyGrouping MoistureCategory = new DevicePropertyGrouping(MoistureGroupingKey, 2)
        {
            CategoryDisplayName = Resource.Sensor_Info
        };

        /// <summary>
        /// Static initializers run in textual order, so this array must stay below
        /// MoistureCategory; if moved above it, the array would hold null. The same holds for the
        /// test weight and weight arrays.
        /// </summary>
        public static readonly DevicePropertyGrouping[] MoistureGroupings = new[] { MoistureCategory };

        public static readonly DevicePropertyGrouping MoistureSensorGrouping = new DevicePropertyGrouping(SensorsGroupingKey, MoistureGroupingKey, 2, 2)
        {
            CategoryDisplayName = Resource.Sensors,
            GroupDisplayName = Resource.Moisture
        };

        public static readonly DevicePropertyGrouping SystemActuatorCategory = new DevicePropertyGrouping(SystemGroupingKey, ActuatorGroupingKey, 1, 2)
        {
            CategoryDisplayName = Resource.System,
            GroupDisplayName = Resource.Actuator
        };

        public static readonly DevicePropertyGrouping TestWeightCategory = new DevicePropertyGrouping(TestWeightGroupingKey, 3)
        {
            CategoryDisplayName = Resource.TestWeight
        };
        

        public static readonly DevicePropertyGrouping[] TestWeightGroupings = new[] { TestWeightCategory };

        public static readonly DevicePropertyGrouping TestWeightSensorGrouping = new DevicePropertyGrouping(SensorsGroupingKey, TestWeightGroupingKey, 2, 2)
        {
            CategoryDisplayName = Resource.Sensors,
            GroupDisplayName = Resource.TestWeight
        };

        public static readonly DevicePropertyGrouping WeightCategory = new DevicePropertyGrouping(WeightGroupingKey, 1)
        {
            CategoryDisplayName = Resource.Weight
        };

        public static readonly DevicePropertyGrouping[] WeightGroupings = new[] { WeightCategory };

        public static readonly DevicePropertyGrouping WeightSensorGrouping = new DevicePropertyGrouping(SensorsGroupingKey, WeightGroupingKey, 2, 1)
        {
            CategoryDisplayName = Resource.Sensors,
            GroupDisplayName = Resource.Weight
        };

        /// <summary>
        /// The group keys here are string literals, not constants from the top of the class.
        /// </summary>
        public static readonly DevicePropertyGrouping ChamberInfoGrouping = new DevicePropertyGrouping(InfoGroupingKey, "Calibrations", 0,0)
        {
            CategoryDisplayName = Resource.Info,
            GroupDisplayName = Resource.Chamber_Info
        };

        public static readonly DevicePropertyGrouping GatewayInfoGrouping = new DevicePropertyGrouping(InfoGroupingKey, "VirtualGatewayModule", 0, 1)
        {
            CategoryDisplayName = Resource.Info,
            GroupDisplayName = Resource.Module_Info
        };

        /// <summary>
        /// SensorInfo uses SensorsGroupingKey as its group key under Info, so that key appears both
        /// as a category and as a group.
        /// </summary>
        public static readonly DevicePropertyGrouping SensorInfo = new DevicePropertyGrouping(InfoGroupingKey, SensorsGroupingKey, 0, 2)
        {
            CategoryDisplayName = Resource.Info,
            GroupDisplayName = Resource.Sensor_Info
        };
        #endregion
    }
}
