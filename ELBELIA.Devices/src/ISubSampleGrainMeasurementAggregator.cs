/*
 * Extends the grain aggregator with per-subsample reads of weight, moisture and test weight, the
 * current subsample, and a generic GetValue keyed by property, observer, data type and an optional
 * counter.
 */
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices
{
    public interface ISubSampleGrainMeasurementAggregator : IGrainMeasurementAggregator
    {
        GrainGageCycleValue GetSubSampleWeightData(int observer, int cycle, int subSample);
        GrainGageCycleValue GetSubSampleMoistureData(int observer, int cycle, int subSample);
        GrainGageCycleValue GetSubSampleTestWeightData(int observer, int cycle, int subSample);
        int CurrentSubSample { get; }
        object GetValue(IDeviceProperty property, int observer, GrainGageDataType type, int? counter);
    }
}
