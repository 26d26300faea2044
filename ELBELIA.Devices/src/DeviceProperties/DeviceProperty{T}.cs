namespace ELBELIA.Devices.DeviceProperties
{
    using System;

    public class DeviceProperty<T> : DeviceProperty
    {
        public DeviceProperty(string name, string displayName, string description, bool advanced, Func<IDeviceCommandResult> queryFunc,
            DevicePropertyValueValidator validator, IDevicePropertyValueFormatter formatter, DevicePropertyUnits units, T defaultValue = default(T))
            : base(name, displayName, description, queryFunc, validator, formatter, units, defaultValue)
        {
            Advanced = advanced;
        }

        /// <summary>
        ///     Gets the value.
        /// </summary>
        /// <value>The value.</value>
        public new T Value
        {
            get
            {
                return (T)base.Value;
            }
        }

        /// <summary>
        ///     Gets the default value.
        /// </summary>
        /// <value>The default value.</value>
        public new T DefaultValue
        {
            get
            {
                return (T)base.DefaultValue;
            }
        }

        /// <summary>
        ///     Sets the value.
        /// </summary>
        /// <param name="value">The value.</param>
        public new void SetValue(T value)
        {
            base.SetValue(value);
        }

        /// <summary>
        /// Tries to set the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="coerce">if set to <c>true</c> coerce the property value.</param>
        /// <param name="diagnostic">if set to <c>true</c> the value will be set as a measured value.</param>
        public new void TrySetValue(T value, bool coerce = true, bool diagnostic = false)
        {
            base.TrySetValue(value, coerce, diagnostic);
        }
    }
}
