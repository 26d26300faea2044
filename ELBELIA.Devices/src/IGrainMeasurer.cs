/*
 * Describes what a grain measuring device offers: data sources for weight, moisture and test
 * weight, the aggregator that holds their values, the moisture requirement and connection, the
 * test weight type, flushes per strip and a weight threshold.
 */
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices
{
    public interface IGrainMeasurer
    {
        int FlushesDuringStrip { get; }
        double MinimumWeightThreshold { get; }
        IGrainMeasurementAggregator GrainMeasurementAggregator { get; }
        IDataSourceProperty MoistureDataSource { get; }
        MoistureRequirementType MoistureRequired { get; }
        bool MoistureConnected { get; }
        bool RepetitiveWeightSupported { get; }
        IDataSourceProperty TestWeightDataSource { get; }
        TestWeightType TestWeightType { get; }
        IDataSourceProperty WeightDataSource { get; }
       }
}
