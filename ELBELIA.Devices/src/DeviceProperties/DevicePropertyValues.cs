/*
 * Declares the contracts around device properties: settings that store and query values,
 * formatters that turn values into strings and back, pollers controlled through Enable, Disable
 * and a throttle, and providers that group settings, info and diagnostics into categorized
 * containers. The settings and diagnostics providers add events for saves and for diagnostics
 * being turned on or off.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SELVEREN.Common.Units;

namespace ELBELIA.Devices.DeviceProperties
{
    /// <summary>
    /// A data source is a property with a settable IsEnabled flag.
    /// </summary>
    public interface IDataSourceProperty : IDeviceProperty
    {
        bool IsEnabled { get; set; }
    }

    public interface IDataSourcesProvider
    {
        ReadOnlyCollection<IDataSourceProperty> DataSources { get; }        
    }

    public interface IDescriptionProvider 
    {
        /// <summary>
        /// Looks up a setting's description by setting name and language code.
        /// </summary>
        String GetDescription(String settingName, String languageCode);
    }

    public interface IDeviceDiagnostic: IDeviceProperty
    {
        Int32 PollThrottle { get; set; }
    }

    public interface IDevicePropertyPoller
    {
        Boolean PollingEnabled { get; }
        Boolean PollerActive { get; }
        int Throttle { get; set; }

        System.Threading.WaitHandle WaitHandle { get; }

        void Disable();
        void Enable();
        string Name { get; }
    }

    public interface IDevicePropertySetting : IDeviceSetting
    {
        DevicePropertyGrouping PropertyGroup { get; }
        /// <summary>
        /// Storing is offered both as a blocking call that returns an IDeviceCommandResult and as a
        /// Task. Querying is offered here only as a Task, with the blocking QueryPropertyValue
        /// inherited from IDeviceProperty.
        /// </summary>
        IDeviceCommandResult StorePropertyValue();
        System.Threading.Tasks.Task<IDeviceCommandResult> StoreAsync();
        bool Coerced { get; }
        System.Threading.Tasks.Task<IDeviceCommandResult> QueryAsync();
        string DisplayValue { get; }
        string DisplayUnits { get; }
        bool IsStored { get; set; }
        Object RawValue { get; }
    }

    public interface IDevicePropertyValueFormatter
    {
        /// <summary>
        /// Formatting takes the unit to render in, while parsing back from text takes no unit.
        /// </summary>
        String GetValueAsString(Object value, Units unit);
        Object GetValueFromString(String value);
    }

    public interface IDeviceSetting : IDeviceProperty
    {
        event EventHandler SettingError;
        event EventHandler SettingSaved;

        void SetValue(Object value);
    }

    public interface ISettingsProvider
    {
        event EventHandler SettingsSaved;
        /// <summary>
        /// Settings come grouped in CategorizedPropertyContainer instances rather than as one flat
        /// list.
        /// </summary>
        IList<CategorizedPropertyContainer<IDeviceSetting>> Settings { get; }
        IDescriptionProvider DescriptionProvider { get; }

        void RefreshSettings();
        void SaveSettings();
    }

    public interface IInfoProvider
    {
        IList<CategorizedPropertyContainer<IDeviceProperty>> Info { get; }
    }

    public interface IDiagnosticsProvider
    {
        event EventHandler DiagnosticsDisabled;
        event EventHandler DiagnosticsEnabled;

        /// <summary>
        /// DiagnosticLogger is settable, while IsDiagnosticsEnabled is read-only here; Enable and
        /// Disable come in both blocking and Task forms.
        /// </summary>
        IDiagnosticLogger DiagnosticLogger { get; set; }
        bool IsDiagnosticsEnabled { get; }
        IList<CategorizedPropertyContainer<IDeviceDiagnostic>> Diagnostics { get; }

        void DisableDiagnostics();
        System.Threading.Tasks.Task DisableDiagnosticsAsync();
        void EnableDiagnostics();
        System.Threading.Tasks.Task EnableDiagnosticsAsync();
    }
}
