/*
 * Collects grain weight, moisture and test weight readings for each observer and cycle by keeping
 * one GrainMeasurementAggregator per (observer, cycle) pair, created the first time a setter or a
 * sub-sample getter touches that pair. The sub-sample setters unpack values from property event
 * arguments, and the weight one also records the current sub-sample number, which the plain
 * setters reuse. Getters read back single cycles, per-sub-sample values merged with their
 * dependency values, or averages and totals over all cycles of one observer. Reset drops an
 * observer's cycles, but the stored sub-sample number survives it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices
{
    public class SubSampleGrainMeasurementAggregator : ISubSampleGrainMeasurementAggregator
    {
        /// <summary>
        /// One aggregator per (observer, cycle); Tuple compares by value, so a freshly built key
        /// with the same two numbers finds an existing entry.
        /// </summary>
        private readonly Dictionary<Tuple<int, int>, GrainMeasurementAggregator> _grainMeasurementAggregators =
            new Dictionary<Tuple<int, int>, GrainMeasurementAggregator>();

        /// <summary>
        /// Queried again before its value is read in GetWeightData and GetSubSampleWeightData.
        /// </summary>
        private readonly IDeviceProperty _cycleTimeProperty;
        private readonly IDeviceProperty _remainingWeightProperty;
        private readonly DevicePropertyUnits _moistureUnits;
        private readonly Dictionary<string, IDeviceProperty> _moistureDependencies;

        private readonly DevicePropertyUnits _testWeightUnits;
        private readonly Dictionary<string, IDeviceProperty> _testWeightDependencies;

        private readonly DevicePropertyUnits _weightUnits;
        private readonly Dictionary<string, IDeviceProperty> _weightDependencies;

        /// <summary>
        /// Set only by SetWeightSubSampleData; it stays 0 until the first weight sub-sample
        /// arrives.
        /// </summary>
        private int _currentSubSample;
        /// <summary>
        /// Passed to every new aggregator, and in GetAverageCycleData a value above 0 turns on the
        /// MinimumWeightSatisfied flag.
        /// </summary>
        private readonly double _minimumWeightThreshold;

        /// <summary>
        /// Name of the dependency inside test weight data whose value GetSubSampleWeightData
        /// returns as the weight.
        /// </summary>
        private readonly string _testWeightWeightPropertyName;

        public SubSampleGrainMeasurementAggregator(DevicePropertyUnits weightUnits, Dictionary<string, IDeviceProperty> weightDependencies,
                                                   DevicePropertyUnits moistureUnits, Dictionary<string, IDeviceProperty> moistureDependencies,
                                                   DevicePropertyUnits testWeightUnits, Dictionary<string, IDeviceProperty> testWeightDependencies,
                                                   double minimumWeightThreshold, string testWeightWeightPropertyName, IDeviceProperty cycleTimeProperty,
                                                   IDeviceProperty remainingWeightProperty)
        {
            // The dependency dictionaries are stored as given, and the same instances are passed
            // to every aggregator this class creates.
            _weightUnits = weightUnits;
            _weightDependencies = weightDependencies;

            _moistureUnits = moistureUnits;
            _moistureDependencies = moistureDependencies;

            _testWeightUnits = testWeightUnits;
            _testWeightDependencies = testWeightDependencies;
            _minimumWeightThreshold = minimumWeightThreshold;
            _testWeightWeightPropertyName = testWeightWeightPropertyName;
            _cycleTimeProperty = cycleTimeProperty;
            _remainingWeightProperty = remainingWeightProperty;
        }

        /// <summary>
        /// Get-or-create: any read or write for a new (observer, cycle) pair adds an empty
        /// aggregator, which GetTotalCycleCount and the averaging methods will then include.
        /// </summary>
        private GrainMeasurementAggregator GetGrainMeasurementAggregator(int observer, int currentCycle)
        {
            GrainMeasurementAggregator aggregator;
            var aggregatorKey = new Tuple<int, int>(observer, currentCycle);
            if (!_grainMeasurementAggregators.ContainsKey(aggregatorKey))
            {
                aggregator = new GrainMeasurementAggregator(_weightUnits, _weightDependencies,
                                                            _moistureUnits, _moistureDependencies,
                                                            _testWeightUnits, _testWeightDependencies,
                                                            _minimumWeightThreshold);
                _grainMeasurementAggregators.Add(aggregatorKey, aggregator);
            }
            else
            {
                aggregator = _grainMeasurementAggregators[aggregatorKey];
            }
            return aggregator;
        }

        /// <summary>
        /// Value must hold a boxed double, otherwise the unboxing cast throws; this is the only
        /// method that updates the shared sub-sample number.
        /// </summary>
        public void SetWeightSubSampleData(DevicePropertyValueReceivedEventArgs weightArgs, int currentObserver, int currentSubSample, int currentCycle)
        {
            _currentSubSample = currentSubSample;
            GetGrainMeasurementAggregator(currentObserver, currentCycle).SetWeightData((double) weightArgs.Value, currentObserver, currentSubSample,
                                                                                       weightArgs.DependencyValues);
        }

        /// <summary>
        /// Unlike the weight setter, this leaves _currentSubSample unchanged, so plain setters keep
        /// using the number from the last weight sub-sample.
        /// </summary>
        public void SetMoistureSubSampleData(DevicePropertyValueReceivedEventArgs moistureArgs, int currentObserver, int currentSubSample, int currentCycle)
        {
            GetGrainMeasurementAggregator(currentObserver, currentCycle).SetMoistureData((double) moistureArgs.Value, currentObserver, currentSubSample,
                                                                                         moistureArgs.DependencyValues);
        }

        public void SetTestWeightSubSampleData(DevicePropertyValueReceivedEventArgs testWeightArgs, int currentObserver, int currentSubSample, int currentCycle)
        {
            GetGrainMeasurementAggregator(currentObserver, currentCycle).SetTestWeightData((double) testWeightArgs.Value, currentObserver, currentSubSample,
                                                                                           testWeightArgs.DependencyValues);
        }

        /// <summary>
        /// Plain setters carry no sub-sample, so they file the value under the last weight
        /// sub-sample number, raised to at least 1: with _currentSubSample 0 the data goes to
        /// sub-sample 1, with 3 it goes to 3.
        /// </summary>
        public void SetWeightData(double weight, int observer, int cycle, Dictionary<string, object> dependencies)
        {
            GetGrainMeasurementAggregator(observer, cycle).SetWeightData(weight, observer, Math.Max(_currentSubSample, 1), dependencies);
        }

        public void SetMoistureData(double moisture, int observer, int cycle, Dictionary<string, object> dependencies)
        {
            GetGrainMeasurementAggregator(observer, cycle).SetMoistureData(moisture, observer, Math.Max(_currentSubSample, 1), dependencies);
        }

        public void SetTestWeightData(double testWeight, int observer, int cycle, Dictionary<string, object> dependencies)
        {
            GetGrainMeasurementAggregator(observer, cycle).SetTestWeightData(testWeight, observer, Math.Max(_currentSubSample, 1), dependencies);
        }

        public GrainGagePlotValue GetAverageMoisture(int observer, int flushCount)
        {
            return GetDataAverage(aggregator => aggregator.GetAverageMoisture, observer, flushCount);
        }

        public GrainGagePlotValue GetAverageTestWeight(int observer, int flushCount)
        {
            return GetDataAverage(aggregator => aggregator.GetAverageTestWeight, observer, flushCount);
        }

        /// <summary>
        /// Averages one measurement across all cycles of an observer; func picks which aggregator
        /// method supplies each cycle's value.
        /// </summary>
        public GrainGagePlotValue GetDataAverage(Func<IGrainMeasurementAggregator, Func<int, int, GrainGagePlotValue>> func, int observer, int flushCount)
        {
            // Observer's keys sorted by cycle, used only to find which entry holds the highest
            // cycle number.
            var cycleNumbers = _grainMeasurementAggregators.Keys.Where(tuple => tuple.Item1 == observer).OrderBy(tuple => tuple.Item2).ToList();
            var plotValues = new List<GrainGagePlotValue>();

            foreach (var measurementAggregator in _grainMeasurementAggregators)
            {
                if (measurementAggregator.Key.Item1 == observer)
                {
                    // Only react to the last item in the list with the observer value
                    var count = 0;
                    // Only the highest cycle gets flushCount; e.g. with cycles 1, 3 and 5 and
                    // flushCount 4, cycles 1 and 3 are asked with 0 and cycle 5 with 4.
                    if (cycleNumbers.Count - 1 == cycleNumbers.IndexOf(measurementAggregator.Key))
                    {
                        count = flushCount;
                    }
                    plotValues.Add(func.Invoke(measurementAggregator.Value).Invoke(observer, count));
                }
            }

            // Cycles with no data are skipped, so they neither count as zero nor lower the
            // average.
            var values = plotValues.Where(value => value.Data != null).Select(value => (double) value.Data).ToList();

            double? average = null;
            if (values.Any())
            {
                average = values.Average();
            }

            // With no usable values the average stays null; units come from the first entry
            // enumerated, or null when the observer has no cycles.
            return new GrainGagePlotValue(average, plotValues.FirstOrDefault()?.Units);
        }

        public GrainGageCycleValue GetMoistureData(int observer, int cycle)
        {
            return GetAverageCycleData(aggregator => aggregator.GetAverageMoisture, observer, cycle);
        }

        public GrainGageCycleValue GetTestWeightData(int observer, int cycle)
        {
            return GetAverageCycleData(aggregator => aggregator.GetAverageTestWeight, observer, cycle);
        }

        /// <summary>
        /// Looks up an existing pair without creating one, so an unknown observer or cycle yields
        /// null.
        /// </summary>
        public GrainGageCycleValue GetWeightData(int observer, int cycle)
        {
            foreach (var measurementAggregator in _grainMeasurementAggregators)
            {
                if (measurementAggregator.Key.Item1 == observer && measurementAggregator.Key.Item2 == cycle)
                {
                    // Passes 1 in the position where GetSubSampleWeightData passes the sub-sample
                    // number.
                    var weightData = measurementAggregator.Value.GetWeightData(observer, 1);
                    // Cycle time is queried first so the value attached to the result is read
                    // after the query.
                    _cycleTimeProperty.QueryPropertyValue();
                    return new GrainGageCycleValue(weightData.Data, weightData.Units, new Dictionary<IDeviceProperty, object>
                    {
                        {_cycleTimeProperty, _cycleTimeProperty.Value}
                    });
                }
            }

            return null;
        }

        /// <summary>
        /// A dictionary holds at most one key per (observer, cycle), so this "average" is over zero
        /// or one aggregator; zero gives null.
        /// </summary>
        public GrainGageCycleValue GetAverageCycleData(Func<GrainMeasurementAggregator, Func<int, int, GrainGagePlotValue>> func,
                                                       int observer, int cycle)
        {
            var gGagePlotValues = _grainMeasurementAggregators.Where(aggregator => aggregator.Key.Item1 == observer && aggregator.Key.Item2 == cycle).Select(
                aggregator => func.Invoke(aggregator.Value).Invoke(observer, 0)).ToList();
            if (!gGagePlotValues.Any())
                return null;
            var values = gGagePlotValues.Where(v => v.Data != null).Select(v => (double) v.Data).ToList();

            // Unlike GetDataAverage, missing data yields 0 here rather than null.
            var average = (double) 0;
            if (values.Any())
            {
                average = values.Average();
            }

            var result = new GrainGageCycleValue(average, gGagePlotValues.First().Units, null);

            // Null means no threshold is configured; with a threshold above 0 the flag is true
            // only when the cycle had non-null data, e.g. threshold 50 and null data gives average
            // 0 and false.
            result.MinimumWeightSatisfied = null;
            if (_minimumWeightThreshold > 0)
            {
                result.MinimumWeightSatisfied = values.Any();
            }

            return result;
        }

        /// <summary>
        /// Counts every stored pair for the observer, including pairs created empty by a sub-sample
        /// getter.
        /// </summary>
        public int GetTotalCycleCount(int observer)
        {
            return _grainMeasurementAggregators.Count(pair => pair.Key.Item1 == observer);
        }

        /// <summary>
        /// Sums the weight of every cycle of the observer; with no cycles it returns 0 with null
        /// units.
        /// </summary>
        public GrainGagePlotValue GetTotalWeight(int observer)
        {
            double total = 0;
            DevicePropertyUnits resultUnits = null;
            foreach (var measurementAggregator in _grainMeasurementAggregators)
            {
                if (measurementAggregator.Key.Item1 == observer)
                {
                    var result = measurementAggregator.Value.GetWeightData(observer, 1);
                    // Units end up as those of the last cycle enumerated.
                    resultUnits = result.Units;
                    total += result.Data;
                }
            }
            return new GrainGagePlotValue(total, resultUnits);
        }

        /// <summary>
        /// False when the pair is not stored; otherwise the aggregator is asked about its own last
        /// cycle number as reported by GetLastCycleNumber.
        /// </summary>
        public bool HasMoisture(int observer, int cycleNumber)
        {
            foreach (var measurementAggregator in _grainMeasurementAggregators)
            {
                if (measurementAggregator.Key.Item1 == observer && measurementAggregator.Key.Item2 == cycleNumber)
                {
                    return measurementAggregator.Value.HasMoisture(observer, measurementAggregator.Value.GetLastCycleNumber(observer));
                }
            }
            return false;
        }

        public bool HasTestWeight(int observer, int cycleNumber)
        {
            foreach (var measurementAggregator in _grainMeasurementAggregators)
            {
                if (measurementAggregator.Key.Item1 == observer && measurementAggregator.Key.Item2 == cycleNumber)
                {
                    return measurementAggregator.Value.HasTestWeight(observer, measurementAggregator.Value.GetLastCycleNumber(observer));
                }
            }
            return false;
        }

        public bool HasWeight(int observer, int cycleNumber)
        {
            foreach (var measurementAggregator in _grainMeasurementAggregators)
            {
                if (measurementAggregator.Key.Item1 == observer && measurementAggregator.Key.Item2 == cycleNumber)
                {
                    return measurementAggregator.Value.HasWeight(observer, measurementAggregator.Value.GetLastCycleNumber(observer));
                }
            }
            return false;
        }

        /// <summary>
        /// Removes all cycles of one observer; _currentSubSample is left as it is.
        /// </summary>
        public void Reset(int observer)
        {
            // Keys are copied into a list first, because removing from a Dictionary while
            // enumerating it throws InvalidOperationException.
            foreach (var pair in _grainMeasurementAggregators.Where(pair => pair.Key.Item1 == observer).Select(pair => pair.Key).ToList())
            {
                _grainMeasurementAggregators.Remove(pair);
            }
        }

        public double MinimumWeightThreshold
        {
            get { return _minimumWeightThreshold; }
        }

        /// <summary>
        /// With a cycle number, reads that cycle only; without one, returns the weight of the
        /// highest positive cycle whose weight data is non-null, regardless of enumeration order.
        /// </summary>
        public double? GetLastWeightSubSampleValue(int currentObserver, int? cylceNumber = null)
        {
            var currentCycle = 0;
            double? result = null;

            foreach (var measurementAggregator in _grainMeasurementAggregators)
            {
                // currentCycle starts at 0 and rises with each hit, so without a cycle number
                // cycles of 0 or below are never chosen; e.g. cycles 1, 2 and 4 with 4 lacking
                // data give cycle 2's value.
                if (measurementAggregator.Key.Item1 == currentObserver && (measurementAggregator.Key.Item2 == cylceNumber || (measurementAggregator.Key.Item2 > currentCycle && !cylceNumber.HasValue)))
                {
                    var weightData = measurementAggregator.Value.GetWeightData(currentObserver, measurementAggregator.Value.GetLastCycleNumber(currentObserver));

                    if (weightData != null)
                    {
                        result = weightData.Data;
                        currentCycle = measurementAggregator.Key.Item2;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the weight that was recorded as a dependency of the test weight reading, not the
        /// weight reading itself, with the dependency values of both readings merged.
        /// </summary>
        public GrainGageCycleValue GetSubSampleWeightData(int observer, int currentCycle, int currentSubSample)
        {
            // This creates the pair if absent, so asking for an unknown cycle adds an empty entry
            // before returning null.
            var measurementAggregator = GetGrainMeasurementAggregator(observer, currentCycle);
            var testWeight = measurementAggregator.GetTestWeightData(observer, currentSubSample);
            if (testWeight == null)
                return null;
            var weight = measurementAggregator.GetWeightData(observer, currentSubSample);
            if (weight == null)
                return null;

            // If no test weight dependency carries the configured name, the method falls through
            // and returns null.
            foreach (var dependency in testWeight.DependencyValues)
            {
                if (dependency.Key.Name == _testWeightWeightPropertyName)
                {
                    var dictionary = new Dictionary<IDeviceProperty, object>();

                    // Also pushes the weight value into the remaining weight property when it is a
                    // DeviceProperty.
                    if (_remainingWeightProperty is DeviceProperty)
                    {
                        ((DeviceProperty) _remainingWeightProperty).TrySetValue(weight.Value, true, false);
                    }

                    // Added first so it wins: later entries are only added when their key is not
                    // yet present.
                    dictionary.Add(_remainingWeightProperty, weight.Value);

                    // Weight dependencies take precedence over test weight ones for the same key.
                    foreach (var dependencyValue in weight.DependencyValues)
                    {
                        if (!dictionary.ContainsKey(dependencyValue.Key))
                        {
                            // The cycle time dependency is matched by name and replaced with a
                            // freshly queried value instead of the stored one.
                            if (dependencyValue.Key.Name.Equals(_cycleTimeProperty.Name))
                            {
                                _cycleTimeProperty.QueryPropertyValue();
                                dictionary.Add(dependencyValue.Key, _cycleTimeProperty.Value);
                            }
                            else
                            {
                                dictionary.Add(dependencyValue.Key, dependencyValue.Value);
                            }
                        }
                    }

                    foreach (var dependencyValue in testWeight.DependencyValues)
                    {
                        if (!dictionary.ContainsKey(dependencyValue.Key))
                        {
                            dictionary.Add(dependencyValue.Key, dependencyValue.Value);
                        }
                    }

                    // The dependency value must hold a boxed double; units come from that
                    // dependency's own property.
                    return new GrainGageCycleValue((double) dependency.Value, dependency.Key.DevicePropertyUnits, dictionary);
                }
            }

            return null;
        }

        public GrainGageCycleValue GetSubSampleMoistureData(int observer, int currentCycle, int currentSubSample)
        {
            return GetGrainMeasurementAggregator(observer, currentCycle).GetMoistureData(observer, currentSubSample);
        }

        /// <summary>
        /// Returns the test weight value and units without its dependency values.
        /// </summary>
        public GrainGageCycleValue GetSubSampleTestWeightData(int observer, int currentCycle, int currentSubSample)
        {
            var testWeightData = GetGrainMeasurementAggregator(observer, currentCycle).GetTestWeightData(observer, currentSubSample);
            return testWeightData == null ? null : new GrainGageCycleValue(testWeightData.Data, testWeightData.Units, null);
        }

        public int CurrentSubSample
        {
            get { return _currentSubSample; }
        }

        /// <summary>
        /// Ignores observer, type and counter and just returns the property's current value.
        /// </summary>
        public object GetValue(IDeviceProperty property, int observer, GrainGageDataType type, int? counter)
        {
            return property.Value;
        }

        /// <summary>
        /// Unlike GetDataAverage, flushCount is passed to every cycle, not just the last.
        /// </summary>
        public GrainGageCycleValue GetSubSampleDependencyPropertyAverage(int observer, int flushCount, IDeviceProperty property)
        {
            var Values = _grainMeasurementAggregators.Where(aggregator => aggregator.Key.Item1 == observer).Select(
                aggregator => aggregator.Value.GetAverageDependencyValue(observer, flushCount, property)).ToList();

            // The nullable Average overload skips null entries and returns null for an empty or
            // all-null list, so an observer with no cycles or no data yields null.
            var average = Values.Select(v => v.Data).Average();
            return average == null ? null : new GrainGageCycleValue(average.Value, Values.First().Units, null);
        }
    }
}
