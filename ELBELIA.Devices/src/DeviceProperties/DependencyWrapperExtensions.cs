/*
 * Wraps a property only when a name is given; with a null or empty name the same instance comes
 * back unchanged. The IDataSourceProperty overload returns a DatasourceWrapper, so the result
 * still exposes IsEnabled, which it forwards to the wrapped property.
 */
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices.DeviceProperties
{
    /// <summary>
    /// Extensions to create custom IDeviceProperty's to wrap the given property to include reset dependencies.
    /// </summary>
    public static class DependencyWrapperExtensions
    {
        public static IDeviceProperty Wrap(this IDeviceProperty property,string name = null, string displayName = null, object value = null)
        {
            if (string.IsNullOrEmpty(name))
            {
                return property;
            }

            return new DependencyWrapper(property, name, displayName, value);
        }

        public static IDataSourceProperty Wrap(this IDataSourceProperty property, string name = null, string displayName = null, object value = null)
        {
            if (string.IsNullOrEmpty(name))
            {
                return property;
            }

            return new DatasourceWrapper(property, name, displayName, value);
        }
    }
}
