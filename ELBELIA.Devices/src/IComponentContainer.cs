/*
 * Combines the settings, info, diagnostics and data-source providers with a named property
 * registry. Properties are registered, fetched by name or by expression, and set by name through
 * TrySetPropertyValue overloads, and there is a DevicePropertyChanged event.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices
{
    public interface IComponentContainer: ISettingsProvider, IInfoProvider, IDiagnosticsProvider, IDataSourcesProvider
    {
        string DisplayName { get; }        
        DeviceProperty GetProperty(string propertyName);
        /// <summary>
        /// Takes a lambda such as () =&gt; SomeProperty, so a caller can name a property without a
        /// string.
        /// </summary>
        DeviceProperty GetProperty<T>(Expression<Func<T>> propertyExpression);

        event EventHandler<DevicePropertyChangedEventArgs> DevicePropertyChanged;
        void TrySetPropertyValue(string propertyName, Object value);        
        void TrySetPropertyValue(string propertyName, Object value, bool diagnostic);
        void TrySetPropertyValue(string propertyName, Object value, bool coerce, bool diagnostic);
        T RegisterProperty<T>(T property) where T : DeviceProperty;
        DeviceProperty RegisterDetachedProperty<T>(string propertyName, DevicePropertyMetadata propertyMetadata, DevicePropertyValueMetadata propertyValueMetadata);
    }
}
