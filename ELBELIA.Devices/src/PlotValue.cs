namespace ELBELIA.Devices
{
    #region Namespaces

    using System.Collections.Generic;
    using DeviceProperties;

    #endregion Namespaces

    /// <summary>
    ///     Represents a plotted value.
    /// </summary>
    public class PlotValue
    {
        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="PlotValue" /> class.
        /// </summary>
        /// <param name="value">
        ///     The value.
        /// </param>
        /// <param name="units">
        ///     The units.
        /// </param>
        public PlotValue(object value, DevicePropertyUnits units)
            : this(value, units, new Dictionary<IDeviceProperty, object>())
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="PlotValue" /> class.
        /// </summary>
        /// <param name="value">
        ///     The value.
        /// </param>
        /// <param name="units">
        ///     The units.
        /// </param>
        /// <param name="dependencyValues">
        ///     The dependency values.
        /// </param>
        public PlotValue(object value, DevicePropertyUnits units, Dictionary<IDeviceProperty, object> dependencyValues)
        {
            Value = value;
            Units = units;
            DependencyValues = dependencyValues ?? new Dictionary<IDeviceProperty, object>();
        }

        #endregion Constructors and Destructors

        #region Public Properties

        /// <summary>
        ///     Gets a dictionary of the dependency values when this value was plotted.
        /// </summary>
        public Dictionary<IDeviceProperty, object> DependencyValues { get; protected set; }

        /// <summary>
        ///     Gets the value.
        /// </summary>
        public object Value { get; }

        /// <summary>
        ///     Gets units of the value.
        /// </summary>
        public DevicePropertyUnits Units { get; }

        #endregion Public Properties
    }
}
