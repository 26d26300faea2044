/*
 * Tests the grain measurement aggregators, moisture curves and the yield calculator. A helper
 * feeds the same three weight and moisture cycles into a plain aggregator with a chosen minimum
 * weight, so the first test can compare totals and averages with and without a cycle falling under
 * that minimum. Later tests cover empty sub-sample aggregators, building, validating, copying and
 * saving moisture curves, and yield per plot area.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using Xunit;

namespace Tests.Devices
{
    public class GrainTests
    {
        private static GrainMeasurementAggregator Aggregate(double minimumWeight)
        {
            var none = new Dictionary<string, IDeviceProperty>();
            var aggregator = new GrainMeasurementAggregator(GrainGageDataUnits.WeightDataSourceUnits, none,
                GrainGageDataUnits.MoistureDataSourceUnits, none, GrainGageDataUnits.TestWeightDataSourceUnits, none, minimumWeight);
            // Weights 1000, 1100 and 900 with moistures 12, 13 and 14; only cycle 3 falls below a
            // minimum of 950.
            var cycles = new[] { (1000.0, 12.0), (1100.0, 13.0), (900.0, 14.0) };
            for (var cycle = 1; cycle <= cycles.Length; cycle++)
            {
                // Dependencies are passed as null, and no test weight is ever set.
                aggregator.SetWeightData(cycles[cycle - 1].Item1, Observer.Single, cycle, null);
                aggregator.SetMoistureData(cycles[cycle - 1].Item2, Observer.Single, cycle, null);
            }
            return aggregator;
        }

        [Fact]
        public void AggregatorTotalsWeightAndAveragesMoistureOverTheCyclesThatCount()
        {
            var all = Aggregate(0);
            Assert.Equal(3000.0, all.GetTotalWeight(Observer.Single).Data);
            // The mean of all three moistures is (12 + 13 + 14) / 3 = 13; with 1 as the second
            // argument, the expected 12.5 is the mean of cycles 1 and 2 only.
            Assert.Equal(13.0, all.GetAverageMoisture(Observer.Single, 0).Data.Value, 9);
            Assert.Equal(12.5, all.GetAverageMoisture(Observer.Single, 1).Data.Value, 9);
            Assert.Equal(3, all.GetTotalCycleCount(Observer.Single));

            var light = Aggregate(950);
            // With a minimum of 950 the weight total still counts all three cycles, while the
            // expected moisture mean of 12.5 is (12 + 13) / 2, leaving out cycle 3 at 900.
            Assert.Equal(3000.0, light.GetTotalWeight(Observer.Single).Data);
            Assert.Equal(12.5, light.GetAverageMoisture(Observer.Single, 0).Data.Value, 9);
            Assert.False(light.GetWeightData(Observer.Single, 3).MinimumWeightSatisfied);
            Assert.False(light.GetMoistureData(Observer.Single, 3).MinimumWeightSatisfied);
            Assert.True(light.GetMoistureData(Observer.Single, 2).MinimumWeightSatisfied);

            // After Reset the totals are expected to hold null data rather than zero.
            light.Reset(Observer.Single);
            Assert.Null(light.GetTotalWeight(Observer.Single).Data);
            Assert.False(light.HasMoisture(Observer.Single, 0));
        }

        [Fact]
        public void SubSampleAggregatorAnswersEmptyWhereNoDataIsHeld()
        {
            var none = new Dictionary<string, IDeviceProperty>();
            var aggregator = new SubSampleGrainMeasurementAggregator(GrainGageDataUnits.WeightDataSourceUnits, none,
                GrainGageDataUnits.MoistureDataSourceUnits, none, GrainGageDataUnits.TestWeightDataSourceUnits, none, 0, "Weight", null, null);
            var weight = new DeviceProperty("Weight", "Weight", null, new DecimalPropertyValueValidator(0, 100, 1), null, null);
            // With nothing set, the averages and the dependency average are expected to be null,
            // and a moisture reading alone still leaves the dependency average null.
            Assert.Null(aggregator.GetAverageTestWeight(Observer.Single, 0).Data);
            Assert.Null(aggregator.GetSubSampleDependencyPropertyAverage(Observer.Single, 0, weight));

            aggregator.SetMoistureData(12.0, Observer.Single, 1, null);
            Assert.Null(aggregator.GetSubSampleDependencyPropertyAverage(Observer.Single, 0, weight));
            Assert.Null(aggregator.GetTestWeightData(Observer.Single, 2));

            aggregator.Reset(Observer.Single);
            Assert.Null(aggregator.GetAverageMoisture(Observer.Single, 0).Data);
        }

        [Fact]
        public void MoistureCurvesAreBuiltValidatedAndCompared()
        {
            var linear = MoistureCurve.CreateNewLinearCurve("Wheat", 20, 2.4, 1.6, 22, 12);
            Assert.Equal(new[] { 0.0, 1, 12, 22 }, linear.MoisturePoints.Select(p => p.Moisture));
            // Voltages are compared after rounding to six places, so small floating-point
            // differences cannot fail the test.
            Assert.Equal(new[] { 0.0, 0.33, 1.6, 2.4 }, linear.MoisturePoints.Select(p => Math.Round(p.Voltage, 6)));
            Assert.Null(MoistureCurve.GetErrorMessage(linear));

            var logarithmic = MoistureCurve.CreateNewCurve("Corn", 20, 2.4, 1.6, 22, 12);
            Assert.Equal(new[] { 0.0, 1, 9, 12, 15, 18, 21, 24, 27, 30, 33, 36, 39 }, logarithmic.MoisturePoints.Select(p => p.Moisture));
            Assert.Equal(0.1, logarithmic.MoisturePoints[1].Voltage);
            Assert.Equal(1.6, logarithmic.MoisturePoints[3].Voltage, 9);
            Assert.True(MoistureCurve.IsValid(logarithmic));

            var standard = MoistureCurve.Default();
            var copy = MoistureCurve.Copy(standard);
            Assert.True(MoistureCurve.IsValid(standard));
            Assert.True(MoistureCurve.AreSame(standard, copy));
            // Point 4 is replaced with one that breaks ascending order; Equals still reports the
            // curves equal, while AreSame sees the changed point.
            copy.MoisturePoints[4] = new MoisturePoint(19.0, 2.5);
            Assert.Equal(standard, copy);
            Assert.False(MoistureCurve.AreSame(standard, copy));
            Assert.Equal("Moisture curve points are not in incrementing order", MoistureCurve.GetErrorMessage(copy));
            Assert.Equal("Insufficient curve points", MoistureCurve.GetErrorMessage(new MoistureCurve("Empty", 20)));
            // Moistures 12.0 and 12.0001 with the same voltage are expected to count as one point
            // in a hash set.
            Assert.Single(new HashSet<MoisturePoint> { new MoisturePoint(12.0, 1.6), new MoisturePoint(12.0001, 1.6) });
        }

        [Fact]
        public void MoistureCurveSurvivesSaveAndLoad()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            try
            {
                var curve = MoistureCurve.CreateNewLinearCurve("Barley", 21.5, 2.4, 1.6, 22, 12);
                curve.M2GrainModel = GrainModel.Barley;
                curve.ConstituentOffsets.Add("Protein", 0.4);
                // The file name uses the curve's own Extension, which the test expects to be .m2m.
                var path = Path.Combine(folder, "Barley" + curve.Extension);

                MoistureCurve.Serialize(path, curve);
                var loaded = MoistureCurve.Deserialize(path);

                Assert.Equal("Barley.m2m", Path.GetFileName(path));
                Assert.True(MoistureCurve.AreSame(curve, loaded));
                Assert.Equal(0.4, loaded.ConstituentOffsets["Protein"]);
            }
            finally
            {
                // Deletes the temporary folder whether or not the round trip succeeded.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void YieldIsCalculatedPerAreaAtStandardMoisture()
        {
            var yield = new YieldCalculator(72, 15.5, 1.5, 6.0);

            Assert.Equal(5259.70, yield.CalculateMetricYield(20, 5), 2);
            Assert.Equal(83.89, yield.CalculateStandardYield(20, 5), 2);
            Assert.Equal(4692.59, yield.CalculateForageYield(20, 5), 2);
            // A zero third argument, the plot width, is rejected with an ArgumentException naming
            // plotWidth.
            var error = Assert.Throws<ArgumentException>(() => new YieldCalculator(72, 15.5, 0, 6.0));
            Assert.Equal("plotWidth", error.ParamName);
            Assert.StartsWith("The plot width must be greater than 0", error.Message);
        }
    }
}
