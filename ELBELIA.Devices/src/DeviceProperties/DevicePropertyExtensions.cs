using System;
using System.Linq.Expressions;

namespace ELBELIA.Devices.DeviceProperties
{
    /// <summary>
    ///  Extensions methods for DevicePropertyBase.
    /// </summary>
    public static class DevicePropertyExtensions
    {
        #region Static Public Methods

        public static DeviceProperty AsDataSource(this DeviceProperty deviceProperty)
        {
            return AsDataSource(deviceProperty, null);
        }

        public static T AsDataSource<T>(this T deviceProperty, IComponentContainer parent = null) where T : DeviceProperty
        {
            if (deviceProperty == null)
                throw new ArgumentNullException("deviceProperty");

            Register(deviceProperty, parent);

            if (deviceProperty.Container == null)
                throw new ArgumentException(Properties.Resource.DevicePropertyExtensions_AsDataSource_The_property_has_not_been_registered_with_a_container_, "deviceProperty");

            deviceProperty.Container.RegisterDataSource(deviceProperty);

            return deviceProperty;
        }

        public static DeviceProperty AsDependency(this DeviceProperty deviceProperty, DeviceProperty dependentProperty)
        {
            if (deviceProperty == null)
                throw new ArgumentNullException("deviceProperty");

            if (dependentProperty == null)
                throw new ArgumentNullException("dependentProperty");

            if (deviceProperty.Container == null)
                dependentProperty.Container?.RegisterProperty(deviceProperty);

            dependentProperty.Dependencies.Add(deviceProperty);

            return deviceProperty;
        }

        public static DeviceProperty AsDiagnostic(this DeviceProperty deviceProperty, params DevicePropertyGrouping[] groupings)
        {
            return AsDiagnostic(deviceProperty, null, null, groupings);
        }

        public static T AsDiagnostic<T>(this T deviceProperty, params DevicePropertyGrouping[] groupings) where T : DeviceProperty
        {
            return AsDiagnostic(deviceProperty, null, null, groupings);
        }

        public static DeviceProperty AsDiagnostic(this DeviceProperty deviceProperty, IDevicePropertyPoller poller, params DevicePropertyGrouping[] groupings)
        {
            return AsDiagnostic(deviceProperty, null, poller, groupings);
        }

        public static T AsDiagnostic<T>(this T deviceProperty, ComponentContainer parent, params DevicePropertyGrouping[] groupings) where T : DeviceProperty
        {
            return AsDiagnostic(deviceProperty, parent, null, groupings);
        }

        public static void UnregisterDiagnostic<T>(this T deviceProperty, params DevicePropertyGrouping[] groupings) where T : DeviceProperty
        {
            var devProp = deviceProperty as DeviceProperty;
            if (devProp == null)
                return;

            devProp.Container?.UnregisterDiagnostic(deviceProperty, groupings);
        }

        public static T AsDiagnostic<T>(this T deviceProperty, ComponentContainer parent, IDevicePropertyPoller poller, params DevicePropertyGrouping[] groupings) where T : DeviceProperty
        {
            if (deviceProperty == null)
                throw new ArgumentNullException("deviceProperty");

            Register(deviceProperty, parent);

            if (deviceProperty.Container == null)
                throw new ArgumentException(Properties.Resource.DevicePropertyExtensions_AsDataSource_The_property_has_not_been_registered_with_a_container_, "Container");

            if (poller != null)
                deviceProperty.Poller = poller;

            foreach (var grouping in groupings)
            {
                deviceProperty.Container.RegisterDiagnostic(deviceProperty, poller, grouping);
            }

            return deviceProperty;
        }

        public static T Register<T>(this T deviceProperty, IComponentContainer parent) where T : DeviceProperty
        {
            if (parent == null)
                return deviceProperty;

            if (deviceProperty.Container != null)
            {
                if (!Equals(deviceProperty.Container, parent))
                    throw new InvalidOperationException(string.Format(Properties.Resource.DevicePropertyExtensions_Register__0__has_been_registered_previously_with__1__and_cannot_be_registered_with__2_, deviceProperty.Name, deviceProperty.Container.DisplayName, parent.DisplayName));
            }
            else
                parent.RegisterProperty(deviceProperty);

            return deviceProperty;
        }

        /// <summary>
        /// Extension method for DevicePropertyBase to simplify registering a device property as Information.
        /// </summary>
        /// <param name="deviceProperty">The deviceProperty to register as information.</param>
        /// <param name="groupings">The Categories and Groups to register it to.</param>
        /// <returns>Returns the DeviceProperty that was registered.</returns>
        public static DeviceProperty AsInfo(this DeviceProperty deviceProperty, params DevicePropertyGrouping[] groupings)
        {
            return AsInfo<DeviceProperty>(deviceProperty, groupings);
        }

        /// <summary>
        /// Extension method for DevicePropertyBase to simplify registering a device property as Information.
        /// </summary>
        /// <param name="deviceProperty">The deviceProperty to register as information.</param>
        /// <param name="groupings">The Categories and Groups to register it to.</param>
        /// <returns>Returns the DeviceProperty that was registered.</returns>
        public static T AsInfo<T>(this T deviceProperty, params DevicePropertyGrouping[] groupings) where T : DeviceProperty
        {
            return AsInfo(deviceProperty, null, groupings);
        }

        public static T AsInfo<T>(this T deviceProperty, IComponentContainer parent, params DevicePropertyGrouping[] groupings) where T : DeviceProperty
        {
            if (deviceProperty == null)
                throw new ArgumentNullException("deviceProperty");

            Register(deviceProperty, parent);
            
            if (deviceProperty.Container == null)
                throw new ArgumentException(Properties.Resource.DevicePropertyExtensions_AsDataSource_The_property_has_not_been_registered_with_a_container_, "deviceProperty");

            foreach (var grouping in groupings)
            {
                deviceProperty.Container.RegisterInfo(deviceProperty, grouping);
            }

            return deviceProperty;
        }

        /// <summary>
        /// Extension method for DevicePropertyBase to simplify registering a device property as a Setting.
        /// </summary>
        /// <param name="deviceProperty">The deviceProperty to register as a setting.</param>
        /// <param name="groupings">The Categories and Groups to register it to.</param>
        /// <returns>Returns the DeviceProperty that was registered.</returns>
        public static DeviceProperty AsSetting(this DeviceProperty deviceProperty, params DevicePropertyGrouping[] groupings)
        {
            return AsSetting<DeviceProperty>(deviceProperty, groupings);
        }

        /// <summary>
        /// Extension method for DevicePropertyBase to simplify registering a device property as a Setting.
        /// </summary>
        /// <param name="deviceProperty">The deviceProperty to register as a setting.</param>
        /// <param name="groupings">The Categories and Groups to register it to.</param>
        /// <returns>Returns the DeviceProperty that was registered.</returns>
        public static T AsSetting<T>(this T deviceProperty, params DevicePropertyGrouping[] groupings) where T : DeviceProperty
        {

            if (deviceProperty == null)
                throw new ArgumentNullException("deviceProperty");
            

            if (deviceProperty.Container == null)
                throw new ArgumentException(Properties.Resource.DevicePropertyExtensions_AsDataSource_The_property_has_not_been_registered_with_a_container_, "deviceProperty");

            foreach (var grouping in groupings)
            {
                deviceProperty.Container.RegisterSetting(deviceProperty, grouping);
            }

            return deviceProperty;
        }

        public static DeviceProperty AsSetting(this DeviceProperty deviceProperty, object defaultValue, params DevicePropertyGrouping[] groupings)
        {
            if (defaultValue != null)
                deviceProperty.SetDefault(defaultValue);

            return AsSetting(deviceProperty, groupings);
        }

        /// <summary>
        ///  Creates a new DeviceProperty and converts it to a setting. Can also specify the default value.
        /// </summary>
        public static DeviceProperty AsSetting<T>(this ComponentContainer container, Expression<Func<T>> exp, T defaultValue, params DevicePropertyGrouping[] groupings)
        {
            return AsSetting(container.GetProperty(exp), defaultValue, groupings);
        }

        #endregion
    }
}
