using ELBELIA.Devices.Properties;

using SELVEREN.Common.Units;

using JetBrains.Annotations;

namespace ELBELIA.Devices.DeviceProperties
{
    public static class DevicePropertyModule
    {
        [NotNull]
        public static DeviceProperty get_test_weight_property()
        {
            return new DeviceProperty("TestWeight", Resource.TestWeight, validator: GrainGageDataUnits.TestWeightDataSourceValidator,
                formatter: GrainGageDataUnits.TestWeightDataSourceFormatter, units: GrainGageDataUnits.TestWeightDataSourceUnits);
        }
        [NotNull]
        public static DeviceProperty get_moisture_property()
        {
            return new DeviceProperty("Moisture", Resource.Moisture, validator: GrainGageDataUnits.MoistureDataSourceValidator,
                formatter: GrainGageDataUnits.MoistureDataSourceFormatter, units: GrainGageDataUnits.MoistureDataSourceUnits);
        }
        [NotNull]
        public static DeviceProperty get_weight_property()
        {
            return new DeviceProperty("Weight", Resource.Weight, validator: GrainGageDataUnits.WeightDataSourceValidator,
                formatter: GrainGageDataUnits.WeightDataSourceFormatter, units: GrainGageDataUnits.WeightDataSourceUnits);
        }
    }
}
