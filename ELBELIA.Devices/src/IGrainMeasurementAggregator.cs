/*
 * Stores weight, moisture and test weight per observer and cycle, with each setter taking a
 * dependencies dictionary. Values are read back per cycle, as averages over a flush count, or as a
 * total weight. The Has checks test whether a value is stored, and Reset takes only an observer.
 */
using System.Collections.Generic;
namespace ELBELIA.Devices
{
    public interface IGrainMeasurementAggregator
    {
        GrainGagePlotValue GetAverageMoisture(int observer, int flushCount);
        GrainGagePlotValue GetAverageTestWeight(int observer, int flushCount);
        GrainGageCycleValue GetMoistureData(int observer, int cycle);
        GrainGageCycleValue GetTestWeightData(int observer, int cycle);
        GrainGageCycleValue GetWeightData(int observer, int cycle);
        int GetTotalCycleCount(int observer);
        GrainGagePlotValue GetTotalWeight(int observer);
        bool HasMoisture(int observer, int cycleNumber);
        bool HasTestWeight(int observer, int cycleNumber);
        bool HasWeight(int observer, int cycleNumber);
        void Reset(int observer);
        /// <summary>
        /// A read-only weight floor, which is also present on IGrainMeasurer.
        /// </summary>
        double MinimumWeightThreshold { get; }
        void SetMoistureData(double moisture, int observer, int cycle, Dictionary<string, object> dependencies);
        void SetTestWeightData(double testWeight, int observer, int cycle, Dictionary<string, object> dependencies);
        void SetWeightData(double weight, int observer, int cycle, Dictionary<string, object> dependencies);
    }
}
