/*
 * Declares a device property: a named value with display text, units, a default value, a validator
 * and a formatter. It is fetched by QueryPropertyValue and has ValueReceived and QueryError
 * events. A property can list other properties as dependencies, which are added by object and
 * removed by name.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using SELVEREN.Common.Units;

namespace ELBELIA.Devices.DeviceProperties
{
    public interface IDeviceProperty
    {
        event EventHandler<ExceptionEventArgs> QueryError;
        event EventHandler<DevicePropertyValueReceivedEventArgs> ValueReceived;

        Boolean Advanced { get; }
        Collection<IDeviceProperty> Dependencies { get; }
        DevicePropertyUnits DevicePropertyUnits { get; }
        String DisplayName { get; }
        String Description { get; }
        IDevicePropertyValueFormatter Formatter { get; }
        String Name { get; }
        DevicePropertyValueValidator Validator { get; }
        Object Value { get; }
        Object DefaultValue { get; }

        IDeviceCommandResult QueryPropertyValue();
        void RegisterDependency(IDeviceProperty dependency);
        void UnregisterDependency(String propertyName);
        UnitValue UnitValue { get; }
    }
}
