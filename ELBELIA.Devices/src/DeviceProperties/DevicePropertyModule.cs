/*
 * Builds a new DeviceProperty for test weight, moisture or weight on each call, each wired to the
 * validator, formatter and units shared from GrainGageDataUnits. The string key, the localized
 * display text from Resource and a null third argument are passed positionally, and the rest by
 * name. Each call returns a distinct property, but the attached helpers are the same objects every
 * time.
 */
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
            return new DeviceProperty("TestWeight", Resource.TestWeight, null, validator: GrainGageDataUnits.TestWeightDataSourceValidator,
                formatter: GrainGageDataUnits.TestWeightDataSourceFormatter, devicePropertyUnits: GrainGageDataUnits.TestWeightDataSourceUnits);
        }
        [NotNull]
        public static DeviceProperty get_moisture_property()
        {
            return new DeviceProperty("Moisture", Resource.Moisture, null, validator: GrainGageDataUnits.MoistureDataSourceValidator,
                formatter: GrainGageDataUnits.MoistureDataSourceFormatter, devicePropertyUnits: GrainGageDataUnits.MoistureDataSourceUnits);
        }
        [NotNull]
        public static DeviceProperty get_weight_property()
        {
            return new DeviceProperty("Weight", Resource.Weight, null, validator: GrainGageDataUnits.WeightDataSourceValidator,
                formatter: GrainGageDataUnits.WeightDataSourceFormatter, devicePropertyUnits: GrainGageDataUnits.WeightDataSourceUnits);
        }
    }
}
