/*
 * Collects weight, moisture and test-weight readings for each observer and cycle, and answers
 * averages, totals and lookups over them. Each kind of reading lives in its own two-level
 * dictionary, keyed first by observer and then by cycle number. Every public member takes one
 * shared lock before touching any store. The Set methods write or replace a cycle, the Get and Has
 * methods read, and Reset drops an observer from all three stores. With a positive minimum weight
 * threshold, cycles whose weight reading falls short are flagged on lookup and left out of every
 * average.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices
{
    public class GrainMeasurementAggregator : IGrainMeasurementAggregator
    {
        /// <summary>
        /// Guards all three stores. Each public member holds it for its whole body, and the private
        /// and protected helpers do not take it themselves.
        /// </summary>
        private readonly object _lock = new object();
        
        /// <summary>
        /// These maps turn a dependency name into its property. AddDataToStore uses them to re-key
        /// the name-keyed values passed to the Set methods by property.
        /// </summary>
        protected readonly Dictionary<string, IDeviceProperty> MoistureDependencyUnits;
        protected readonly DevicePropertyUnits MoistureUnits;
        protected readonly Dictionary<string, IDeviceProperty> TestWeightDependencyUnits;
        protected readonly DevicePropertyUnits TestWeightUnits;
        protected readonly Dictionary<string, IDeviceProperty> WeightDependencyUnits;
        protected readonly DevicePropertyUnits WeightUnits;
        /// <summary>
        /// Readings by observer, then by cycle number; the test-weight and weight stores below have
        /// the same shape.
        /// </summary>
        private readonly Dictionary<int, Dictionary<int, GrainGageCycleValue>> _moistureData =
            new Dictionary<int, Dictionary<int, GrainGageCycleValue>>();
        
        private readonly Dictionary<int, Dictionary<int, GrainGageCycleValue>> _testWeightData =
            new Dictionary<int, Dictionary<int, GrainGageCycleValue>>();
        
        private readonly Dictionary<int, Dictionary<int, GrainGageCycleValue>> _weightData =
            new Dictionary<int, Dictionary<int, GrainGageCycleValue>>();
        /// <summary>
        /// A value of zero or less turns the weight filter off. Then every stored cycle may count
        /// in averages, and the flush count is subtracted from the cycle count instead (see
        /// GetDataAverage).
        /// </summary>
        private readonly double _minimumWeightThreshold;

        /// <summary>
        /// Chains with a threshold of 0.0, so no cycle is ever excluded for low weight.
        /// </summary>
        public GrainMeasurementAggregator(DevicePropertyUnits weightUnits, Dictionary<string, IDeviceProperty> weightDependencies, DevicePropertyUnits moistureUnits, Dictionary<string, IDeviceProperty> moistureDependencies, DevicePropertyUnits testWeightUnits, Dictionary<string, IDeviceProperty> testWeightDependencies) : this(weightUnits, weightDependencies, moistureUnits, moistureDependencies, testWeightUnits, testWeightDependencies, 0.0)
        {
        }

        public GrainMeasurementAggregator(DevicePropertyUnits weightUnits, Dictionary<string, IDeviceProperty> weightDependencies, DevicePropertyUnits moistureUnits, Dictionary<string, IDeviceProperty> moistureDependencies, DevicePropertyUnits testWeightUnits, Dictionary<string, IDeviceProperty> testWeightDependencies, double minimumWeightThreshold)
        {
            WeightUnits = weightUnits;
            WeightDependencyUnits = weightDependencies;
            MoistureUnits = moistureUnits;
            MoistureDependencyUnits = moistureDependencies;
            TestWeightUnits = testWeightUnits;
            TestWeightDependencyUnits = testWeightDependencies;
            _minimumWeightThreshold = minimumWeightThreshold;
        }
        public double MinimumWeightThreshold => _minimumWeightThreshold;

        /// <summary>
        /// The average is null when the observer has no moisture data or when no cycle in the
        /// chosen range qualifies.
        /// </summary>
        public GrainGagePlotValue GetAverageMoisture(int observer, int flushCount)
        {
            lock (_lock)
            {
                return new GrainGagePlotValue(GetDataAverage(observer, flushCount, _moistureData), MoistureUnits);
            }
        }

        public GrainGagePlotValue GetAverageTestWeight(int observer, int flushCount)
        {
            lock (_lock)
            {
                return new GrainGagePlotValue(GetDataAverage(observer, flushCount, _testWeightData), TestWeightUnits);
            }
        }

        /// <summary>
        /// Averages the named dependency over qualifying cycles, using the dependency values stored
        /// with test-weight readings, and tags the result with the property's own units.
        /// </summary>
        public GrainGagePlotValue GetAverageDependencyValue(int observer, int flushCount, IDeviceProperty property)
        {
            lock (_lock)
            {
                return new GrainGagePlotValue(GetDataAverage(observer, flushCount, _testWeightData, property.Name), property.DevicePropertyUnits);
            }
        }

        /// <summary>
        /// Returns null for an unknown observer or cycle. Otherwise it returns the stored object
        /// itself, with its MinimumWeightSatisfied flag rewritten from the weight reading for the
        /// same cycle.
        /// </summary>
        public GrainGageCycleValue GetMoistureData(int observer, int cycle)
        {
            lock (_lock)
            {
                return GetDataFromStore(observer, cycle, _moistureData);
            }
        }
        
        public GrainGageCycleValue GetTestWeightData(int observer, int cycle)
        {
            lock (_lock)
            {
                return GetDataFromStore(observer, cycle, _testWeightData);
            }
        }

        /// <summary>
        /// Sums every recorded weight cycle with no threshold or flush filtering; the result is
        /// null when there are none.
        /// </summary>
        public GrainGagePlotValue GetTotalWeight(int observer)
        {
            lock (_lock)
            {
                return new GrainGagePlotValue(GetDataTotal(observer, _weightData), WeightUnits);
            }
        }

        /// <summary>
        /// Only weight cycles are counted; moisture and test-weight cycles do not change this
        /// number.
        /// </summary>
        public int GetTotalCycleCount(int observer)
        {
            lock (_lock)
            {
                if (!_weightData.ContainsKey(observer))
                {
                    return 0;
                }

                return _weightData[observer].Values.Count;
            }
        }

        public GrainGageCycleValue GetWeightData(int observer, int cycle)
        {
            lock (_lock)
            {
                return GetDataFromStore(observer, cycle, _weightData);
            }
        }

        public void Reset(int observer)
        {
            lock (_lock)
            {
                if (_moistureData.ContainsKey(observer))
                {
                    _moistureData.Remove(observer);
                }

                if (_weightData.ContainsKey(observer))
                {
                    _weightData.Remove(observer);
                }

                if (_testWeightData.ContainsKey(observer))
                {
                    _testWeightData.Remove(observer);
                }
            }
        }

        /// <summary>
        /// Stores or replaces the moisture reading for this cycle. Every dependency name passed in
        /// must be a key of MoistureDependencyUnits.
        /// </summary>
        public void SetMoistureData(double moisture, int observer, int cycle, Dictionary<string, object> dependencies)
        {
            lock (_lock)
            {
                AddDataToStore(moisture, observer, cycle, dependencies, MoistureUnits, MoistureDependencyUnits, _moistureData);    
            }
        }
        
        public void SetTestWeightData(double testWeight, int observer, int cycle, Dictionary<string, object> dependencies)
        {
            lock (_lock)
            {
                AddDataToStore(testWeight, observer, cycle, dependencies, TestWeightUnits, TestWeightDependencyUnits, _testWeightData);    
            }
        }

        public void SetWeightData(double weight, int observer, int cycle, Dictionary<string, object> dependencies)
        {
            lock (_lock)
            {
                AddDataToStore(weight, observer, cycle, dependencies, WeightUnits, WeightDependencyUnits, _weightData);
            }
        }

        /// <summary>
        /// Creates the observer's cycle map on first use, then writes the cycle, overwriting any
        /// earlier value for the same number. Each dependency name is looked up in the dependencies
        /// map, so an unknown name throws KeyNotFoundException and the cycle is not stored,
        /// although an empty observer map may already have been added. A null values map stores an
        /// empty dependency set.
        /// </summary>
        private static void AddDataToStore(double data, int observer, int cycle, Dictionary<string, object> dependencyValues, DevicePropertyUnits units,
            Dictionary<string, IDeviceProperty> dependencies, Dictionary<int, Dictionary<int, GrainGageCycleValue>> store)
        {
            if (!store.ContainsKey(observer))
            {
                store.Add(observer, new Dictionary<int, GrainGageCycleValue>());
            }
            var observerData = store[observer];

            var deps = dependencyValues != null
                ? dependencyValues.ToDictionary(pair => dependencies[pair.Key], pair => dependencyValues[pair.Key])
                : new Dictionary<IDeviceProperty, object>();
            if (!observerData.ContainsKey(cycle))
            {
                observerData.Add(cycle, new GrainGageCycleValue(data, units, deps));
            }
            else
            {
                observerData[cycle] = new GrainGageCycleValue(data, units, deps);
            }
        }

        /// <summary>
        /// Starts from null rather than 0, so an unknown observer or an empty cycle map both give
        /// null. Example: cycles weighing 12.5 and 7.5 give 20.
        /// </summary>
        private static double? GetDataTotal(int observer, Dictionary<int, Dictionary<int, GrainGageCycleValue>> data)
        {
            double? result = null;

            if (!data.ContainsKey(observer))
            {
                return null;
            }

            foreach (GrainGageCycleValue dataPoint in data[observer].Values)
            {
                unchecked
                {
                    if (!result.HasValue)
                    {
                        result = dataPoint.Data;
                    }
                    else
                    {
                        result += dataPoint.Data;
                    }
                }
            }

            return result;
        }
        public bool HasMoisture(int observer, int cycleNumber)
        {
            lock (_lock)
            {
                return HasDataForObserver(observer, cycleNumber, _moistureData);
            }
        }
        public bool HasTestWeight(int observer, int cycleNumber)
        {
            lock (_lock)
            {
                return HasDataForObserver(observer, cycleNumber, _testWeightData);
            }
        }
        public bool HasWeight(int observer, int cycleNumber)
        {
            lock (_lock)
            {
                return HasDataForObserver(observer, cycleNumber, _weightData);
            }
        }
        
        /// <summary>
        /// Returns the highest cycle number in any of the three stores, or 0 when there is none.
        /// Example: weight cycles 1 to 4 and moisture cycles 1 to 5 give 5.
        /// </summary>
        public int GetLastCycleNumber(int observer)
        {
            lock (_lock)
            {
                return Math.Max(Math.Max(GetMaxCycle(observer, _weightData), GetMaxCycle(observer, _moistureData)),
                    GetMaxCycle(observer, _testWeightData));
            }
        }

        private int GetMaxCycle(int observer, Dictionary<int, Dictionary<int, GrainGageCycleValue>> cycleData)
        {
            // The appended 0 keeps Max from throwing on an empty sequence. It also means negative
            // cycle numbers come back as 0.
            return cycleData.Where(data => data.Key == observer)
                .SelectMany(data => data.Value, ((data, pair) => pair.Key)).Concat(new[] {0})
                .Max();

        }
        
        /// <summary>
        /// Gives false for a null or empty store, an unknown observer, or a null or empty cycle
        /// map. Any other cycle number must exist as a key.
        /// </summary>
        protected static bool HasDataForObserver(int observer, int cycleNumber, Dictionary<int, Dictionary<int, GrainGageCycleValue>> data)
        {
            if ((data != null) && (data.Count > 0) && (data.ContainsKey(observer) && (data[observer] != null) && data[observer].Count > 0))
            {
                // user just wants to know if there is any data available.
                if (cycleNumber == 0)
                {
                    return true;
                }

                // user is checking to see if we have data for a particular cycle
                var observerData = data[observer];
                if (observerData.ContainsKey(cycleNumber))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Sums the reading over cycle numbers 1 to N and divides by N minus the cycles rejected
        /// for low weight. When dependencyPropertyName is given, it sums the first dependency of
        /// that name instead of the reading. N is the cycle count less flushCount when the
        /// threshold is off, or the full count when it is on. N is raised to 1 when it comes out as
        /// 0. Cycle numbers missing from the map, or lacking the named dependency, add nothing but
        /// still count in the divisor. The result is null when nothing was summed, which includes a
        /// negative N.
        /// </summary>
        protected double? GetDataAverage(int observer, int flushCount,
            Dictionary<int, Dictionary<int, GrainGageCycleValue>> data,
            string dependencyPropertyName = null)
        {
            if (!data.ContainsKey(observer))
            {
                return null;
            }

            var observerData = data[observer];

            double? sum = null;
            // ignore X number of flush cycles
            int numberCyclesCalculated;
            // Example: with five cycles, flushCount 2 and threshold 0, N is 3, so cycles 1 to 3
            // are summed and divided by 3. With a threshold of 10 and cycle 2 weighing 8, N is 5
            // and cycles 1, 3, 4 and 5 are divided by 4.
            if (_minimumWeightThreshold <= 0)
            {
                numberCyclesCalculated = observerData.Values.Count - flushCount;
            }
            else
            {
                numberCyclesCalculated = observerData.Values.Count;
            }

            if (numberCyclesCalculated == 0)
            {
                numberCyclesCalculated = 1;
            }
            int numberOfValues = numberCyclesCalculated;
            for (int cycleNumber = 1; cycleNumber <= numberCyclesCalculated; cycleNumber++)
            {
                if (observerData.ContainsKey(cycleNumber))
                {
                    var cycleValue = observerData[cycleNumber];

                    // for average calculations, we do not count the cycle if the minimum weight requirement is not met.
                    if (!MinimumWeightSatisfied(observer, cycleNumber))
                    {
                        numberOfValues--;
                        continue;
                    }
                    
                    if (dependencyPropertyName != null)
                    {
                        foreach (var dependencyValue in cycleValue.DependencyValues)
                        {
                            if (dependencyValue.Key.Name != dependencyPropertyName)
                            {
                                continue;
                            }

                            if (sum == null)
                            {
                                sum = Convert.ToDouble(dependencyValue.Value);
                            }
                            else
                            {
                                unchecked
                                {
                                    sum += Convert.ToDouble(dependencyValue.Value);
                                }
                            }
                                    break;
                        }   
                    }
                                
                    else
                    {
                        if (sum == null)
                        {
                            sum = cycleValue.Data;
                        }
                        else
                        {
                            unchecked
                            {
                                sum += cycleValue.Data;
                            }
                        }
                    }
                }
            }

            // A value is summed only from a cycle that passed the weight check, so whenever sum
            // has a value the divisor is at least 1.
            if (sum.HasValue)
            {
                return sum.GetValueOrDefault() / numberOfValues;
            }

            return null;
        }
        
        /// <summary>
        /// Rewrites MinimumWeightSatisfied on the stored object before returning it. Moisture and
        /// test-weight entries take the flag from the weight reading of the same cycle, and weight
        /// entries from their own value. MinimumWeightSatisfied calls back in with the weight
        /// store, which takes the second branch, so the two methods do not recurse further. For
        /// weight entries the comparison runs even at a zero threshold, so any weight of 0 or more
        /// passes.
        /// </summary>
        private GrainGageCycleValue GetDataFromStore(int observer, int cycle, Dictionary<int, Dictionary<int, GrainGageCycleValue>> store)
        {
            if (!store.ContainsKey(observer))
            {
                return null;
            }

            var observerData = store[observer];

            if (!observerData.ContainsKey(cycle))
            {
                return null;
            }

            var result = observerData[cycle];

            if (store != _weightData)
            {
                result.MinimumWeightSatisfied = MinimumWeightSatisfied(observer, cycle);
            }
            else
            {
                if (result != null)
                {
                    result.MinimumWeightSatisfied = result.Data >= MinimumWeightThreshold;
                }
            }

            return result;
        }

        /// <summary>
        /// Always true when the threshold is 0 or less. Otherwise the cycle needs a weight reading
        /// at or above the threshold, so a cycle with no weight reading is rejected.
        /// </summary>
        private bool MinimumWeightSatisfied(int observer, int cycle)
        {
            if (_minimumWeightThreshold <= 0)
            {
                return true;
            }
            
            var data = GetDataFromStore(observer, cycle, _weightData);
            return (data != null && (data.Data >= MinimumWeightThreshold));
        }
    }
}
