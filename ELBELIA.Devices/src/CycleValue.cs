/*
 * Holds a measured value together with its units and the other property values needed to interpret
 * it; either constructor leaves DependencyValues non-null.
 */
using System.Collections.Generic;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices
{
    public class CycleValue
    {
        public CycleValue(object value, DevicePropertyUnits units,
                          Dictionary<IDeviceProperty, object> dependencyValues)
        {
            Value = value;
            // A null dictionary is replaced with an empty one, so readers can enumerate or look up
            // entries without a null check.
            DependencyValues = dependencyValues ?? new Dictionary<IDeviceProperty, object>();
            Units = units;
        }

        public CycleValue(object value, DevicePropertyUnits units) : this(value, units, null)
        {
        }

        public virtual object Value { get; private set; }
        public DevicePropertyUnits Units { get; protected set; }

        /// <summary>
        ///     Dependent property values that are required to interpret this <see cref="CycleValue" />.
        /// </summary>
        public Dictionary<IDeviceProperty, object> DependencyValues { get; protected set; }
    }
}
