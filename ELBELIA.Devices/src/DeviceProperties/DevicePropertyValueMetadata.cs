/*
 * Holds the optional parts that describe one device property value: units, a formatter, a query
 * function, a validator and a default value. Each constructor chains, either directly or through
 * the four-argument overload, to the five-argument one. That constructor is the only place the
 * properties are assigned, so any part not passed stays null. The setters are private and nothing
 * else in the class calls them, so an instance does not change after construction. The generic
 * subclass reads DefaultValue back as a typed value.
 */
using System;
using ELBELIA.Devices;
using SELVEREN.Common.Units;

namespace ELBELIA.Devices.DeviceProperties
{
    public class DevicePropertyValueMetadata
    {
        #region Constructors
        /// <summary>
        /// Everything is null: no units, formatter, query, validator or default value.
        /// </summary>
        public DevicePropertyValueMetadata()
            : this(null, null, null, null)
        {
        }

        /// <summary>
        /// The two-argument overloads all accept null for either parameter, so a call with two null
        /// literals matches several of them and does not compile; cast the nulls to pick one.
        /// </summary>
        public DevicePropertyValueMetadata(Func<IDeviceCommandResult> queryValueAction, DevicePropertyUnits devicePropertyUnits)
            : this(null, null, queryValueAction, devicePropertyUnits)
        {
        }

        public DevicePropertyValueMetadata(DevicePropertyValueValidator valueValidator, DevicePropertyUnits devicePropertyUnits)
            : this(valueValidator, null, null, devicePropertyUnits)
        {
        }

        public DevicePropertyValueMetadata(DevicePropertyValueValidator valueValidator, DevicePropertyUnits devicePropertyUnits, object defaultValue)
            : this(valueValidator, null, null, devicePropertyUnits, defaultValue)
        {
        }

        public DevicePropertyValueMetadata(DevicePropertyValueValidator valueValidator, Func<IDeviceCommandResult> queryValueAction, DevicePropertyUnits devicePropertyUnits)
            : this(valueValidator, null, queryValueAction, devicePropertyUnits)
        {
        }

        public DevicePropertyValueMetadata(IDevicePropertyValueFormatter formatter, Func<IDeviceCommandResult> queryValueAction, DevicePropertyUnits devicePropertyUnits)
            : this(null, formatter, queryValueAction, devicePropertyUnits)
        {
        }

        public DevicePropertyValueMetadata(DevicePropertyValueValidator valueValidator, IDevicePropertyValueFormatter formatter, DevicePropertyUnits devicePropertyUnits)
            : this(valueValidator, formatter, null, devicePropertyUnits)
        {
        }

        /// <summary>
        /// Routes the four-part overloads to the full constructor with no default value, so only
        /// the overloads that take an object defaultValue ever set one.
        /// </summary>
        public DevicePropertyValueMetadata(DevicePropertyValueValidator valueValidator, IDevicePropertyValueFormatter formatter, Func<IDeviceCommandResult> queryValueAction, DevicePropertyUnits devicePropertyUnits)
            : this(valueValidator, formatter, queryValueAction, devicePropertyUnits, null)
        {
        }

        public DevicePropertyValueMetadata(DevicePropertyValueValidator valueValidator, IDevicePropertyValueFormatter formatter, Func<IDeviceCommandResult> queryValueAction, DevicePropertyUnits devicePropertyUnits, object defaultValue)
        {
            Validator = valueValidator;
            Formatter = formatter;
            QueryFunc = queryValueAction;
            DevicePropertyUnits = devicePropertyUnits;
            // Stored as object with no check against the units or validator; the generic subclass
            // converts it when it is read.
            DefaultValue = defaultValue;
        }

        /// <summary>
        /// Single-argument overloads exist for a formatter, a query function and units, so a bare
        /// null argument is ambiguous between them.
        /// </summary>
        public DevicePropertyValueMetadata(IDevicePropertyValueFormatter formatter)
            : this(null, formatter, null, null)
        {
        }

        public DevicePropertyValueMetadata(IDevicePropertyValueFormatter formatter, object defaultValue)
            : this(null, formatter, null, null, defaultValue)
        {
        }

        public DevicePropertyValueMetadata(DevicePropertyValueValidator valueValidator, IDevicePropertyValueFormatter formatter)
            : this(valueValidator, formatter, null, null)
        {
        }

        public DevicePropertyValueMetadata(IDevicePropertyValueFormatter formatter, Func<IDeviceCommandResult> queryValueAction)
            : this(null, formatter, queryValueAction, null)
        {
        }

        public DevicePropertyValueMetadata(Func<IDeviceCommandResult> queryValueAction)
            : this(null, null, queryValueAction, null)
        {
        }

        public DevicePropertyValueMetadata(DevicePropertyValueValidator valueValidator, IDevicePropertyValueFormatter formatter, Func<IDeviceCommandResult> queryValueAction)
            : this(valueValidator, formatter, queryValueAction, null)
        {
        }

        public DevicePropertyValueMetadata(DevicePropertyUnits devicePropertyUnits)
            : this(null, null, null, devicePropertyUnits)
        {
        }
        #endregion

        #region Public Properties
        public DevicePropertyUnits DevicePropertyUnits { get; private set; }
        public IDevicePropertyValueFormatter Formatter { get; private set; }
        public Func<IDeviceCommandResult> QueryFunc { get; private set; } //  This is only used if the metadata is directed at a diagnostic.
        public DevicePropertyValueValidator Validator { get; private set; }
        public object DefaultValue { get; private set; } //  This is only used if the metadata is directed at a setting.
        #endregion
    }

}
