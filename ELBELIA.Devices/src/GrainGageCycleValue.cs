/*
 * Grain-gage versions of CycleValue and PlotValue that pass their number to the base class and
 * also keep a typed copy, exposed as Data, so callers need not cast or unbox Value.
 */
using System.Collections.Generic;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices
{
    public class GrainGageCycleValue : CycleValue
    {
        private readonly double _value;

        public GrainGageCycleValue(double value, DevicePropertyUnits units,
                                   Dictionary<IDeviceProperty, object> dependencyValues)
            : base(value, units, dependencyValues)
        {
            _value = value;
        }

        public GrainGageCycleValue(double value, DevicePropertyUnits units)
            : this(value, units, null)
        {
        }

        public double Data
        {
            // Reads the field captured at construction, so it keeps the constructor's number even
            // if a subclass overrides Value.
            get { return _value; }
        }

        /// <summary>
        /// The only settable member; null until set.
        /// </summary>
        public bool? MinimumWeightSatisfied { get; set; }
    }

    public class GrainGagePlotValue : PlotValue
    {
        private readonly double? _data;

        public GrainGagePlotValue(double? value, DevicePropertyUnits units)
            : base(value, units)
        {
            _data = value;
        }

        public double? Data
        {
            get { return _data; }
        }
    }
}
