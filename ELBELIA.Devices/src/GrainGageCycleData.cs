/*
 * Immutable record of one GrainGage cycle: nullable weight, moisture, secondary moisture and test
 * weight readings plus observer, flush flag, data type and a count, all set once by the
 * constructor.
 */
namespace ELBELIA.Devices
{
    /// <summary>
    ///     Cycle data produced by the GrainGage.
    /// </summary>
    public class GrainGageCycleData
    {
        /// <summary>
        /// secondaryMoisture is the only optional argument and defaults to null, so callers that
        /// omit it get a null SecondaryMoisture; no value is range-checked.
        /// </summary>
        public GrainGageCycleData(double? weight, double? moisture, double? testWeight, int observer, bool isFlush,
                                  GrainGageDataType dataType, int count, double? secondaryMoisture = null)
        {
            Observer = observer;
            Moisture = moisture;
            SecondaryMoisture = secondaryMoisture;
            IsFlush = isFlush;
            DataType = dataType;
            Count = count;
            TestWeight = testWeight;
            Weight = weight;
        }

        public double? Weight { get; private set; }

        public double? Moisture { get; private set; }

        public double? SecondaryMoisture { get; private set; }

        public double? TestWeight { get; private set; }

        public int Observer { get; private set; }

        public bool IsFlush { get; private set; }

        public GrainGageDataType DataType { get; private set; }

        public int Count { get; private set; }
    }
}
