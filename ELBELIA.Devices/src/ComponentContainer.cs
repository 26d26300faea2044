using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Properties;
using SELVEREN.Common.Units;

namespace ELBELIA.Devices
{
    /// <summary>
    /// Encapsulates a collection of DeviceProperties.  Devices may have a single ComponentContainer which allows the infrastructure to
    /// interact with a device using a set of device properties.  The container can also provide metadata about each
    /// device property.  
    /// </summary>
    public abstract class ComponentContainer : IComponentContainer
    {
        #region Fields

        /// <summary>
        /// Constant representing the default timeout value
        /// </summary>
        private const int DefaultDiagnosticsWaitTimeout = 5000;

        /// <summary>
        /// Constant represents the default refresh timeout
        /// </summary>
        private const int DefaultSettingsRefreshTimeout = 2500;

        /// <summary>
        /// Backing field for the <see cref="DiagnosticsGate"/> property
        /// </summary>
        private readonly object _diagnosticsGate;

        /// <summary>
        /// collection of diagnostic properties
        /// </summary>
        private readonly List<CategorizedPropertyContainer<IDeviceDiagnostic>> _diagnosticProperties;

        /// <summary>
        /// collection of data source properties
        /// </summary>
        private readonly List<IDataSourceProperty> _dataSourceProperties = new List<IDataSourceProperty>();

        /// <summary>
        /// collection of info properties
        /// </summary>
        private readonly List<CategorizedPropertyContainer<IDeviceProperty>> _infoProperties;

        /// <summary>
        /// Tracks the previous values of each device property registered with the container.
        /// </summary>
        private readonly Dictionary<string, object> _previousValues = new Dictionary<string, object>();

        /// <summary>
        /// handle to the component's logger
        /// </summary>
        private readonly IDeviceLogger _logger;

        /// <summary>
        /// Contains the collection of device properties registered with the component container
        /// </summary>
        private readonly Dictionary<string, DeviceProperty> _propertiesMap = new Dictionary<string, DeviceProperty>();

        private readonly List<IDevicePropertyPoller> _pollers;

        /// <summary>
        /// Collection of <see cref="DevicePropertySync"/>'s for object syncing properties
        /// </summary>
        private readonly List<DevicePropertySync> _propertySyncs;

        /// <summary>
        /// Collection of settings properties
        /// </summary>
        private readonly List<CategorizedPropertyContainer<IDeviceSetting>> _settingProperties;

        /// <summary>
        /// The timeout to use while waiting for diagnostic polling to complete before disabling the device
        /// </summary>
        private int _diagnosticsWaitTimeout;

        /// <summary>
        /// whether or not the diagnostics wait timeout has been set
        /// </summary>        
        private bool _diagnosticTimeSet;
        private IDiagnosticLogger _diagnosticLogger;

        /// <summary>
        /// Whether or not the refresh timeout has been set
        /// </summary>
        private bool _refreshTimeSet;

        /// <summary>
        /// The number of milliseconds to use as the timeout when refreshing a device's settings.  Set to 0 to wait indefinitely
        /// </summary>
        private int _settingsRefreshTimeout;

        /// <summary>
        /// The <see cref="ELBELIA.Devices.ComponentContainer.LastCoercionEvent"/> property's backing field.
        /// </summary>
        private readonly Stopwatch _lastCoercion = new Stopwatch();

        #endregion
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentContainer"/> class.
        /// </summary>
        protected ComponentContainer(IDeviceLogger logger)
        {
            if (logger == null)
                throw new ArgumentNullException("logger");

            _logger = logger;
            _diagnosticProperties = new List<CategorizedPropertyContainer<IDeviceDiagnostic>>();
            _infoProperties = new List<CategorizedPropertyContainer<IDeviceProperty>>();
            _settingProperties = new List<CategorizedPropertyContainer<IDeviceSetting>>();
            _propertySyncs = new List<DevicePropertySync>();
            _pollers = new List<IDevicePropertyPoller>();
            _diagnosticsGate = new object();
        }

        #endregion
        #region Properties

        /// <summary>
        /// Gets the time on the <see cref="System.Diagnostics.Stopwatch"/> if it has been triggered.  No value if a coercion
        /// event has never occurred.  This is a way to check if a coercion has recently occurred given some window of time.
        /// </summary>
        public TimeSpan? LastCoercionEvent => _lastCoercion.IsRunning ? (TimeSpan?) _lastCoercion.Elapsed : null;

        /// <summary>
        /// Gets or sets the number of milliseconds after settings requests are made that cache should be 
        /// cleared in case there are multiple parties accessing the device.
        /// </summary>
        public virtual int SettingsRefreshTimeout
        {
            get { return _refreshTimeSet ? _settingsRefreshTimeout : DefaultSettingsRefreshTimeout; }
            set
            {
                _settingsRefreshTimeout = value;
                _refreshTimeSet = true;
            }
        }

        /// <summary>
        /// Gets the uri path for the device image
        /// </summary>
        public virtual string ImagePath
        {
            get { return null; }
        }

        /// <summary>
        /// Indicates the default units used by a device.  
        /// </summary>
        public virtual Units PreferredUnits { get; set; }

        /// <summary>
        /// Gets the device's name
        /// </summary>
        public abstract string DisplayName { get; }

        /// <summary>
        /// Gets the device's description
        /// </summary>
        public abstract IDescriptionProvider DescriptionProvider { get; }

        /// <summary>
        /// Gets a <see cref="System.Object"/> that can be used to synchronize access to the device diagnostic properties.
        /// </summary>
        protected object DiagnosticsGate
        {
            get { return _diagnosticsGate; }
        }

        /// <summary>        
        /// The number of milliseconds to use as the timeout when disabling diagnostics.  Set to 0 to wait indefinitely 
        /// before disabling the device.
        /// </summary>
        public virtual int DiagnosticsWaitTimeout
        {
            get { return _diagnosticTimeSet ? _diagnosticsWaitTimeout : DefaultDiagnosticsWaitTimeout;}
            set
            {
                _diagnosticsWaitTimeout = value;
                _diagnosticTimeSet = true;
            }
        }

        /// <summary>
        /// Contains the collection of top-level polling tasks.
        /// </summary>
        protected internal ReadOnlyCollection<IDevicePropertyPoller> Pollers { get { return _pollers.AsReadOnly(); } }

        public virtual ReadOnlyCollection<IDataSourceProperty> DataSources
        {
            get { return _dataSourceProperties.AsReadOnly(); }
        }

        /// <summary>
        /// Occurs when diagnostics are disabled on the device.
        /// </summary>
        public event EventHandler DiagnosticsDisabled;

        /// <summary>
        /// Occurs when diagnostics are enabled on the device.
        /// </summary>
        public event EventHandler DiagnosticsEnabled;

        #endregion

        /// <summary>
        /// Gets or sets the device's diagnostic logger.
        /// </summary>
        public virtual IDiagnosticLogger DiagnosticLogger
        {
            get { return _diagnosticLogger; }
            set
            {
                _diagnosticLogger = value;
                SetupDiagnosticLogging();                
            }
        }

        #region Diagnostics Management

        /// <summary>
        /// Gets a list of <see cref="IDeviceDiagnostic"/>s registered for this device, organized by their display category.
        /// </summary>
        public virtual IList<CategorizedPropertyContainer<IDeviceDiagnostic>> Diagnostics
        {
            get { return _diagnosticProperties; }
        }

        /// <summary>
        /// Gets a value indicating whether the device's diagnostics are currently enabled.
        /// </summary>
        public bool IsDiagnosticsEnabled { get; internal set; }

        /// <summary>
        /// Disable diagnostic monitoring of the device.
        /// </summary>
        public virtual void DisableDiagnostics()
        {
            lock (DiagnosticsGate)
            {
                DisablePollers();
                if(_pollers.Count > 0)
                {
                    var signaled = false;
                    Task.Factory.StartNew(
                        () => signaled = WaitHandle.WaitAll(_pollers.Select(p => p.WaitHandle).ToArray(), DiagnosticsWaitTimeout == 0 ? Timeout.Infinite : DiagnosticsWaitTimeout)).Wait();
                    if (!signaled)
                        HandleDiagnosticDisableTimeout();
                }       

                IsDiagnosticsEnabled = false;

                RaiseDiagnosticsDisabled();
            }
        }

        public Task DisableDiagnosticsAsync()
        {
            return Task.Factory.StartNew(DisableDiagnostics);
        }

        /// <summary>
        /// Enable diagnostic monitoring of the device.
        /// </summary>
        public virtual void EnableDiagnostics()
        {
            lock (DiagnosticsGate)
            {
                EnablePollers();
                IsDiagnosticsEnabled = true;
                RaiseDiagnosticsEnabled();
            }       
        }

        public Task EnableDiagnosticsAsync()
        {
            return Task.Factory.StartNew(EnableDiagnostics);
        }

        #endregion

        #region Info Management

        /// <summary>
        /// Gets a list of <see cref="ELBELIA.Devices.DeviceProperties.IDeviceProperty"/>s registered for this device, organized
        /// by their display category.
        /// </summary>
        public virtual IList<CategorizedPropertyContainer<IDeviceProperty>> Info
        {
            get { return _infoProperties; }
        }

        #endregion

        #region Settings Management

        /// <summary>
        /// Occurs when the device settings are saved.
        /// </summary>
        public event EventHandler SettingsSaved;

        /// <summary>
        /// Gets a list of all <see cref="IDeviceSetting"/> properties registered with this device.
        /// </summary>
        public virtual IList<CategorizedPropertyContainer<IDeviceSetting>> Settings
        {
            get { return _settingProperties; }
        }

        #endregion

        /// <summary>
        /// Contains a read-only list of the <see cref="IDeviceProperty"/>s registered with this container.
        /// </summary>
        protected internal IReadOnlyList<IDeviceProperty> RegisteredProperties
        {
            get { return _propertiesMap.Values.ToList();}
        }

        /// <summary>
        /// Gets an <see cref="IDeviceProperty"/> registered with this container by name.  Throws an exception if the property
        /// is not registered.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        protected internal IDeviceProperty this[string propertyName]
        {
            get { return GetProperty(propertyName); }
        }

        protected IList<CategorizedPropertyContainer<IDeviceSetting>> InternalSettings
        {
            get { return _settingProperties; }
        }

        #region Event Raising Methods

        /// <summary>
        /// Raises the <see cref="DiagnosticsEnabled" /> event.
        /// </summary>
        protected internal virtual void RaiseDiagnosticsEnabled()
        {
            var handler = DiagnosticsEnabled;
            handler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="DiagnosticsDisabled" /> event.
        /// </summary>
        protected internal virtual void RaiseDiagnosticsDisabled()
        {
            var handler = DiagnosticsDisabled;
            handler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Hook to do something in the event that disabling a device has timed out.
        /// Example: a serial device may wish to flush its port.
        /// Example: a video server may need to dispatch an action to kill the VLCPlayer process if it's not already dead.
        /// </summary>
        protected virtual void HandleDiagnosticDisableTimeout()
        {
        }

        /// <summary>
        /// Returns the <see cref="DeviceProperty"/> with the specified property name.  An exception is thrown if the property has not been registered.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        public DeviceProperty GetProperty(string propertyName)
        {
            if (_propertiesMap.ContainsKey(propertyName))
                return _propertiesMap[propertyName];

            throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                Resource.ComponentContainer_GetProperty_The_device_property___0___is_not_registered_with_the_container_, propertyName));
        }

        /// <summary>
        /// Gets a value indicating whether or not the device has a <see cref="DeviceProperty"/> by the specified name.
        /// </summary>
        /// <param name="propertyName">The name of the device property to look for.</param>
        /// <returns><see langword="true"/> if the device has a property with the specified name, otherwise <see langword="false"/>.</returns>
        public bool HasProperty(string propertyName)
        {
            return _propertiesMap.ContainsKey(propertyName);
        }

        /// <summary>
        /// Returns the <see cref="DeviceProperty{T}"/> with the specified property name.  An exception is thrown if 
        /// the property has not been registered.
        /// </summary>
        /// <typeparam name="T">The data type of the device property.</typeparam>
        /// <param name="propertyName">The name of the device property.  Defaults to name of the member that calls this method.</param>
        /// <returns>A <see cref="DeviceProperty{T}"/> with the specified property name.</returns>
        public DeviceProperty<T> GetProperty<T>([CallerMemberName] string propertyName = null)
        {
            return (DeviceProperty<T>) GetProperty(propertyName);
        }

        /// <summary>
        /// Returns the <see cref="DeviceProperty{T}"/> associated with the specified expression.  An exception is thrown
        /// if the property has not been registered.
        /// </summary>
        /// <typeparam name="T">The data type of the device property.</typeparam>
        /// <param name="propertyExpression">An expression for a specific device property, i.e. : container.GetProperty(() => container.Status).</param>
        /// <returns>A <see cref="DeviceProperty{T}"/> associated with the specified expression.</returns>
        public DeviceProperty GetProperty<T>(Expression<Func<T>> propertyExpression)
        {
            string propertyName = GetPropertyName(propertyExpression);
            return GetProperty(propertyName);
        }

        /// <summary>
        /// Returns the specific <see cref="Unit"/> based upon the value of the <paramref name="displayUnits"/> parameter.
        /// This method will check the <paramref name="property"/>'s <see cref="DevicePropertyUnits"/> and return the 
        /// appropriate unit based upon the <paramref name="displayUnits"/>.  If the value associated with the 
        /// <paramref name="property"/> is not a convertible unit, <see cref="JS.Common.Units.Unit.None"/> will be returned.
        /// </summary>
        /// <param name="property">The property whose associated <see cref="Unit"/> needs to be obtained.</param>
        /// <param name="displayUnits">Which <see cref="Unit"/> to return.</param>
        /// <returns>The specific <see cref="Unit"/> requested by the <paramref name="property"/> based upon the <paramref name="displayUnits"/>
        /// if a unit has been specified.  Otherwise, <see cref="JS.Common.Units.Unit.None"/>.</returns>
        public Unit GetUnit(IDeviceProperty property, Units displayUnits)
        {
            switch (displayUnits)
            {
                case Units.Metric:
                    return property.DevicePropertyUnits.MetricUnit;
                case Units.English:
                    return property.DevicePropertyUnits.EnglishUnit;
                case Units.DeviceDefault:
                    return property.DevicePropertyUnits.DefaultUnit;
                default:
                    return Unit.None;
            }
        }

        /// <summary>
        /// Overrides the default <see cref="ELBELIA.Devices.DeviceProperties.DevicePropertyMetadata"/> that is set
        /// up with the <see cref="DeviceProperty"/> when it is registered.
        /// </summary>
        /// <param name="propertyName">The name of the <see cref="DeviceProperty"/> that the new metadata should be applied for.</param>
        /// <param name="metaData">The <see cref="DevicePropertyMetadata"/> to apply to the <see cref="DeviceProperty"/>.</param>
        /// <exception cref="ArgumentException">Throws an exception if the property specified by <paramref name="propertyName"/> has not been registered.</exception>
        public void OverrideMetadata(string propertyName, DevicePropertyMetadata metaData)
        {
            if (!_propertiesMap.ContainsKey(propertyName))
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                    Resource.ComponentContainer_GetProperty_The_device_property___0___is_not_registered_with_the_container_, propertyName));

            DeviceProperty property = _propertiesMap[propertyName];
                
            property.DisplayName = metaData.DisplayName;
            property.Advanced = metaData.Advanced;

            if (!string.IsNullOrEmpty(metaData.Description))
                property.Description = metaData.Description;
        }

        /// <summary>
        /// Overrides the default <see cref="ELBELIA.Devices.DeviceProperties.DevicePropertyMetadata"/> that is set
        /// up with the <see cref="DeviceProperty"/> when it is registered.
        /// </summary>
        /// <param name="propertyName">The name of the <see cref="DeviceProperty"/> that the new metadata should be applied for.</param>
        /// <param name="valueMetadata">The <see cref="DevicePropertyValueMetadata"/> to apply to the <see cref="DeviceProperty"/>.</param>
        /// <exception cref="ArgumentException">Throws an exception if the property specified by <paramref name="propertyName"/> has not been registered.</exception>
        public void OverrideMetadata(string propertyName, DevicePropertyValueMetadata valueMetadata)
        {
            if (!_propertiesMap.ContainsKey(propertyName))
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, 
                    Resource.ComponentContainer_GetProperty_The_device_property___0___is_not_registered_with_the_container_, propertyName));

            DeviceProperty property = _propertiesMap[propertyName];

            property.Validator = valueMetadata.Validator;
            property.DevicePropertyUnits = valueMetadata.DevicePropertyUnits;
            property.QueryFunc = GetQueryFunc(valueMetadata);

            if (valueMetadata.DefaultValue != null)
                property.SetDefault(valueMetadata.DefaultValue);
        }

        /// <summary>
        /// Registers an external <see cref="DataSourceProperty{T}"/> with the container.
        /// </summary>
        /// <param name="deviceProperty">The <see cref="IDataSourceProperty"/> that should be registered.</param>
        public void RegisterDataSource(IDataSourceProperty deviceProperty)
        {
            _dataSourceProperties.Add(deviceProperty);
        }

        /// <summary>
        /// Registers an existing <see cref="DeviceProperty"/> as a diagnostic with the device.  Diagnostics are
        /// polled and displayed in the UI when the device is put into diagnostics mode.
        /// </summary>
        /// <param name="deviceProperty">The <see cref="IDeviceDiagnostic"/> that should be registered.</param>
        /// <param name="poller">A <see cref="IDevicePropertyPoller"/> that will be used to query for diagnostic values.</param>        
        /// <param name="grouping">An instance of <see cref="DevicePropertyGrouping"/> that defines how the device diagnostic should be logically grouped in the UI.</param>
        public void RegisterDiagnostic(IDeviceDiagnostic deviceProperty, IDevicePropertyPoller poller, DevicePropertyGrouping grouping)
        {
            CategorizedPropertyContainer<IDeviceDiagnostic> category = FindOrAddCategory(_diagnosticProperties, grouping.CategoryName, grouping.CategoryDisplayName, grouping.CategorySortOrder);
            DevicePropertyGroup<IDeviceDiagnostic> group = FindOrAddGroup(category, grouping.GroupName, grouping.GroupDisplayName, grouping.GroupSortOrder);

            if (!group.Properties.Contains(deviceProperty))
                group.Properties.Add(deviceProperty);
            
            if(poller != null && !_pollers.Contains(poller))
            {
                _pollers.Add(poller);
            }
        }

        /// <summary>
        /// Registers an existing <see cref="DeviceProperty"/> as an info property with the device.  Info properties are
        /// queried when the device is first enabled and they are displayed in the UI when the device is not in diagnostics mode.
        /// </summary>
        /// <param name="deviceProperty">The <see cref="IDeviceProperty"/> that should be registered.</param>
        /// <param name="grouping">An instance of <see cref="DevicePropertyGrouping"/> that defines how the device info property should be logically grouped in the UI.</param>
        public void RegisterInfo(IDeviceProperty deviceProperty, DevicePropertyGrouping grouping)
        {
            CategorizedPropertyContainer<IDeviceProperty> category = FindOrAddCategory(_infoProperties, grouping.CategoryName, grouping.CategoryDisplayName, grouping.CategorySortOrder);
            DevicePropertyGroup<IDeviceProperty> group = FindOrAddGroup(category, grouping.GroupName, grouping.GroupDisplayName, grouping.GroupSortOrder);

            group.Properties.Add(deviceProperty);
        }

        /// <summary>
        /// Registers an existing <see cref="DeviceProperty"/> as a device setting.
        /// </summary>
        /// <param name="deviceProperty">The <see cref="ELBELIA.Devices.DeviceProperties.IDeviceSetting"/> that should be registered.</param>
        /// <param name="grouping">An instance of <see cref="ELBELIA.Devices.DeviceProperties.DevicePropertyGrouping"/> that defines how the device setting property should be logically grouped in the UI.</param>
        public void RegisterSetting(IDeviceSetting deviceProperty, DevicePropertyGrouping grouping)
        {
            CategorizedPropertyContainer<IDeviceSetting> category = FindOrAddCategory(_settingProperties, grouping.CategoryName, grouping.CategoryDisplayName, grouping.CategorySortOrder);
            DevicePropertyGroup<IDeviceSetting> group = FindOrAddGroup(category, grouping.GroupName, grouping.GroupDisplayName, grouping.GroupSortOrder);

            group.Properties.Add(deviceProperty);
        }

        /// <summary>
        /// Occurs when settings related to this device are changed.
        /// </summary>
        public event EventHandler SettingsChanged;

        /// <summary>
        /// Raises the <see cref="SettingsChanged" /> event.
        /// </summary>
        protected virtual void RaiseSettingsChanged()
        {
            var handler = SettingsChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets the setting to the specified value.  Coferses the value if the boolean parameter is set to true.
        /// </summary>
        /// <param name="settingName">The name of the setting property.</param>
        /// <param name="value">The desired setting value.</param>
        /// <param name="coerce">Whether or not the value should be coerced if the specified value does not pass validation.</param>        
        public void SetSetting(string settingName, object value, bool coerce)
        {
            TrySetPropertyValue(settingName, value, coerce, false);
        }

        /// <summary>
        /// Unregisters the data source from the device.
        /// </summary>
        /// <param name="deviceProperty"></param>
        /// <returns>Whether or not the <paramref name="deviceProperty"/> was successfully unregistered as a data source.  Only returns <see langword="false"/>
        /// if the property is not registered with the container.</returns>
        public bool UnregisterDataSource(IDataSourceProperty deviceProperty)
        {
            return _dataSourceProperties.Contains(deviceProperty) && _dataSourceProperties.Remove(deviceProperty);
        }

        /// <summary>
        /// Removes a <see cref="DeviceProperty"/> from the collection of diagnostics.
        /// </summary>
        /// <param name="deviceProperty">The <see cref="IDeviceDiagnostic"/> instance to remove.</param>
        /// <param name="groupings">Optional parameter for specifying the category and group the diagnostic should be removed from.  If the parameter has multiple entries, the diagnostic will be removed from each of the category and group specified.  If no 
        /// groupings are specified the container will attempt a search across all categories/groups for the <paramref name="deviceProperty"/> before removing it.</param>
        public void UnregisterDiagnostic(IDeviceDiagnostic deviceProperty, params DevicePropertyGrouping[] groupings)
        {
            if (groupings.Length == 0)
            {
                Tuple<CategorizedPropertyContainer<IDeviceDiagnostic>, DevicePropertyGroup<IDeviceDiagnostic>> result = FindDiagnostic(deviceProperty);
                if (result != null)
                {
                    result.Item2.Properties.Remove(deviceProperty);
                    if(result.Item2.Properties.Count == 0)
                        result.Item1.RemoveGroup(result.Item2);
                }
            }
            else
            {
                foreach (DevicePropertyGrouping grouping in groupings)
                {
                    CategorizedPropertyContainer<IDeviceDiagnostic> cat = _diagnosticProperties.FirstOrDefault(c=>c.CategoryName == grouping.CategoryName);
                    if (cat == null)
                        return;

                    DevicePropertyGroup<IDeviceDiagnostic> group = cat.PropertyGroups.FirstOrDefault(g=>g.GroupName == grouping.GroupName);
                    if (group == null)
                        return;

                    if(group.Properties.Contains(deviceProperty))
                        group.Properties.Remove(deviceProperty);

                    if(group.Properties.Count == 0)
                        cat.RemoveGroup(group);
                }
            }
        }

        /// <summary>
        /// Removes a <see cref="DeviceProperty"/> from the collection of info properties.
        /// </summary>
        /// <param name="deviceProperty">The <see cref="IDeviceProperty"/> instance to remove.</param>
        /// <param name="groupings">Optional parameter for specifying the category and group the info should be removed from.  If the parameter has multiple entries, the info will be removed from each of the category and group specified.  If no 
        /// groupings are specified the container will attempt a search across all categories/groups for the <paramref name="deviceProperty"/> before removing it.</param>
        public void UnregisterInfo(IDeviceProperty deviceProperty, params DevicePropertyGrouping[] groupings)
        {
            if (groupings.Length == 0)
            {
                Tuple<CategorizedPropertyContainer<IDeviceProperty>, DevicePropertyGroup<IDeviceProperty>> result = FindInfo(deviceProperty);
                if (result != null)
                {
                    result.Item2.Properties.Remove(deviceProperty);
                    if (result.Item2.Properties.Count == 0)
                        result.Item1.RemoveGroup(result.Item2);
                }
            }
            else
            {
                foreach (DevicePropertyGrouping grouping in groupings)
                {
                    CategorizedPropertyContainer<IDeviceProperty> cat = _infoProperties.FirstOrDefault(c => c.CategoryName == grouping.CategoryName);
                    if (cat == null)
                        return;

                    DevicePropertyGroup<IDeviceProperty> group = cat.PropertyGroups.FirstOrDefault(g => g.GroupName == grouping.GroupName);
                    if (group == null)
                        return;

                    if (group.Properties.Contains(deviceProperty))
                        group.Properties.Remove(deviceProperty);

                    if (group.Properties.Count == 0)
                        cat.RemoveGroup(group);
                }
            }
        }

        /// <summary>
        /// Removes a <paramref name="deviceProperty"/> from the collection of settings.
        /// </summary>
        /// <param name="deviceProperty">The <see cref="IDeviceSetting"/> instance to remove.</param>
        /// <param name="groupings">Optional parameter for specifying the category and group the setting should be removed from.  If the parameter has multiple entries, the setting will be removed from each of the category and group specified.  
        /// If no groupings are specified the container will attempt a search across all categories/groups for the <paramref name="deviceProperty"/> before removing it.
        /// </param>
        public void UnregisterSetting(IDeviceSetting deviceProperty, params DevicePropertyGrouping[] groupings)
        {
            UnregisterSetting(deviceProperty, false, groupings);
        }

        public void UnregisterSetting(IDeviceSetting deviceProperty, bool suppressSettingChangeEvent, params DevicePropertyGrouping[] groupings)
        {
            var unregistered = false;
            if (groupings.Length == 0)
            {
                Tuple<CategorizedPropertyContainer<IDeviceSetting>, DevicePropertyGroup<IDeviceSetting>> result = FindSetting(deviceProperty);
                if (result != null)
                {
                    result.Item2.Properties.Remove(deviceProperty);
                    if (result.Item2.Properties.Count == 0)
                        result.Item1.RemoveGroup(result.Item2);
                    unregistered = true;
                }
            }
            else
            {
                foreach (DevicePropertyGrouping grouping in groupings)
                {
                    CategorizedPropertyContainer<IDeviceSetting> cat = InternalSettings.FirstOrDefault(c => c.CategoryName == grouping.CategoryName);
                    if (cat == null)
                    {
                        _logger.Debug($"Failed to find a category '{grouping.CategoryName}' to unregister '{deviceProperty.Name}' ({deviceProperty})");
                        continue;
                    }
                    DevicePropertyGroup<IDeviceSetting> group = cat.PropertyGroups.FirstOrDefault(g => g.GroupName == grouping.GroupName);
                    if (group == null)
                    {
                        _logger.Debug($"Failed to find a property group '{grouping.GroupName}' to unregister '{deviceProperty.Name}' ({deviceProperty})");
                        continue;
                    }

                    if (group.Properties.Contains(deviceProperty))
                    {
                        group.Properties.Remove(deviceProperty);
                        unregistered = true;
                    }

                    if (group.Properties.Count == 0)
                        cat.RemoveGroup(group);
                }
            }

            if (unregistered)
            {
                if(!suppressSettingChangeEvent)
                    RaiseSettingsChanged();
            }
            else
            {
                _logger.Debug("Failed to unregister setting " + deviceProperty.Name + " from " + this.GetType().Name);
            }
        }

        public Tuple<CategorizedPropertyContainer<IDeviceSetting>, DevicePropertyGroup<IDeviceSetting>> FindSetting(IDeviceSetting deviceProperty)
        {
            foreach (CategorizedPropertyContainer<IDeviceSetting> categorizedContainer in InternalSettings)
                foreach (DevicePropertyGroup<IDeviceSetting> group in categorizedContainer.PropertyGroups)
                    if (group.Properties.Contains(deviceProperty))
                        return new Tuple<CategorizedPropertyContainer<IDeviceSetting>, DevicePropertyGroup<IDeviceSetting>>(categorizedContainer, group);

            return null;
        }

        public Tuple<CategorizedPropertyContainer<IDeviceProperty>, DevicePropertyGroup<IDeviceProperty>> FindInfo(IDeviceProperty deviceProperty)
        {
            foreach (var categorizedContainer in _infoProperties)
                foreach (var group in categorizedContainer.PropertyGroups)
                    if (group.Properties.Contains(deviceProperty))
                        return new Tuple<CategorizedPropertyContainer<IDeviceProperty>, DevicePropertyGroup<IDeviceProperty>>(categorizedContainer, group);

            return null;
        }

        public Tuple<CategorizedPropertyContainer<IDeviceDiagnostic>, DevicePropertyGroup<IDeviceDiagnostic>> FindDiagnostic(IDeviceDiagnostic deviceProperty)
        {
            foreach (CategorizedPropertyContainer<IDeviceDiagnostic> categorizedContainer in _diagnosticProperties)
                foreach (DevicePropertyGroup<IDeviceDiagnostic> group in categorizedContainer.PropertyGroups)
                    if (group.Properties.Contains(deviceProperty))
                        return new Tuple<CategorizedPropertyContainer<IDeviceDiagnostic>, DevicePropertyGroup<IDeviceDiagnostic>>(categorizedContainer, group);

            return null;
        }

        /// <summary>
        /// Determines if the device contains the specified <paramref name="setting"/>.
        /// </summary>
        /// <param name="setting">The setting that is being checked for.</param>
        /// <returns>boolean</returns>
        public bool HasSetting(IDeviceSetting setting)
        {
            if (FindSetting(setting) == null)
                return false;

            return true;
        }

        /// <summary>
        /// Determines if the device contains the specified data source <paramref name="dataSource"/>.
        /// </summary>
        /// <param name="dataSource">The data source that is being checked for.</param>
        /// <returns><see langword="true"/> if the device has the source, otherwise returns <see langword="false"/>.</returns>
        public bool HasDataSource(IDataSourceProperty dataSource)
        {
            return _dataSourceProperties.Contains(dataSource);
        }


        /// <summary>
        /// Determines if the device contains the specified <paramref name="diagnostic"/>.
        /// </summary>
        /// <param name="diagnostic">The diagnostic that is being checked for.</param>
        /// <returns>boolean</returns>
        public bool HasDiagnostic(IDeviceDiagnostic diagnostic)
        {
            foreach (var categorizedContainer in _diagnosticProperties)
                foreach (var group in categorizedContainer.PropertyGroups)
                    foreach (var property in group.Properties)
                        if (property.Equals(diagnostic))
                            return true;

            return false;
        }

        /// <summary>
        /// Determines if the device contains the specified <paramref name="property"/>.
        /// </summary>
        /// <param name="property"></param>
        /// <returns></returns>
        public bool HasInfo(IDeviceProperty property)
        {
            foreach (var categorizedContainer in _infoProperties)
                foreach (var group in categorizedContainer.PropertyGroups)
                    foreach (var p in group.Properties)
                        if (p.Equals(property))
                            return true;

            return false;
        }
        public IDeviceProperty FindInfoByPropertyName(string propertyName, DevicePropertyGrouping propertyGrouping = null)
        {
            if (propertyGrouping != null)
            {
                return _infoProperties.FirstOrDefault(c=>c.CategoryName == propertyGrouping.CategoryName)
                                      ?.PropertyGroups.FirstOrDefault(g=>g.GroupName == propertyGrouping.GroupName)
                                      ?.Properties.FirstOrDefault(p=>p.Name == propertyName);
            }

            foreach (CategorizedPropertyContainer<IDeviceProperty> categorizedContainer in _infoProperties)
                foreach (DevicePropertyGroup<IDeviceProperty> group in categorizedContainer.PropertyGroups)
                {
                    var found = group?.Properties.FirstOrDefault(p=>p.Name == propertyName);
                    if (found != null)
                        return found;
                }

            return null;
        }

        /// <summary>
        /// Logs all diagnostic data to the diagnostic logger.
        /// </summary>
        public virtual void LogDiagnosticData()
        {
            if(DiagnosticLogger == null)
                return;

            var logData = false;

            if(IsDiagnosticsEnabled)
            {
                if(DiagnosticLogger.Style == DiagnosticLoggerStyle.Always || DiagnosticLogger.Style == DiagnosticLoggerStyle.DiagnosticsModeOnly)
                    logData = true;
            }
            else
            {
                if(DiagnosticLogger.Style == DiagnosticLoggerStyle.Always || DiagnosticLogger.Style == DiagnosticLoggerStyle.DataCollectionModeOnly)
                    logData = true;
            }

            if(!logData)
                return;

            var diagnosticData = new Dictionary<string, string>();

            foreach(var categorizedContainer in Diagnostics)
            {
                foreach(var group in categorizedContainer.PropertyGroups)
                {
                    foreach(var property in group.Properties)
                    {
                        if(!diagnosticData.ContainsKey(property.Name))
                            diagnosticData.Add(property.Name, property.Formatter.GetValueAsString(property.Value, PreferredUnits));
                    }
                }
            }

            DiagnosticLogger.LogData(diagnosticData);
        }

        /// <summary>
        /// Raises the <see cref="SettingsSaved" /> event.
        /// </summary>
        protected virtual void RaiseSettingsSaved()
        {
            var handler = SettingsSaved;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Saves the device settings.
        /// </summary>
        public abstract void SaveSettings();

        /// <summary>
        /// Refreshes the device settings.
        /// </summary>
        public abstract void RefreshSettings();

        /// <summary>
        /// Adds all diagnostic name to log's header
        /// </summary>
        protected virtual void SetupDiagnosticLogging()
        {
            if(DiagnosticLogger == null ||
                  Diagnostics == null)
                return;

            foreach(var categorizedContainer in Diagnostics)
            {
                foreach(var group in categorizedContainer.PropertyGroups)
                {
                    foreach(var property in group.Properties)
                    {
                        DiagnosticLogger.AddDiagnosticNameToHeader(property.Name);
                    }
                }
            }
        }

        protected int GetDiagnosticPollingThrottle(string propertyName)
        {
            if (!_propertiesMap.ContainsKey(propertyName))
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Resource.ComponentContainer_GetProperty_The_device_property___0___is_not_registered_with_the_container_, propertyName));

            return _propertiesMap[propertyName].PollThrottle;
        }

        protected internal T GetValue<T>([CallerMemberName] string propertyName = null)
        {
            return GetPropertyValue<T>(propertyName);
        }

        protected internal void SetValue<T>(T value, [CallerMemberName] string propertyName = null)
        {
            SetPropertyValue(propertyName, value);
        }

        protected internal void TrySetValue<T>(T value, bool coerce = false, [CallerMemberName] string propertyName = null)
        {
            TrySetPropertyValue(propertyName, value, coerce, false);
        }

        /// <summary>
        /// Get's the value of the device property represented by the <paramref name="propertyExpression"/>.  
        /// </summary>
        /// <typeparam name="T">The data type of the device property</typeparam>
        /// <param name="propertyExpression">The name of the device property to retrieve the value for.</param>
        /// <returns>The value of the device property.</returns>
        /// <exception cref="System.ArgumentException">Thrown when the specified <paramref name="propertyExpression"/> does not refer to a registered device property.</exception>
        /// <exception cref="InvalidOperationException">Thrown when the specified <paramref name="propertyExpression"/>'s value is not of the expected <typeparamref name="T"/>.</exception>
        protected T GetPropertyValue<T>(Expression<Func<T>> propertyExpression)
        {
            string propertyName = GetPropertyName(propertyExpression);
            return GetPropertyValue<T>(propertyName);
        }

        /// <summary>
        /// Get's the value of the device property represented by the <paramref name="propertyName"/>.  
        /// </summary>        
        /// <typeparam name="T">The data type of the device property</typeparam>
        /// <param name="propertyName">The name of the device property to retrieve the property value for.</param>
        /// <returns>Value of device property <paramref name="propertyName"/>.</returns>
        /// <exception cref="System.InvalidOperationException">Thrown when <paramref name="propertyName"/> is not a registered device property.</exception>
        protected virtual T GetPropertyValue<T>(string propertyName)
        {
            if (_propertiesMap.ContainsKey(propertyName))
            {
                if (_propertiesMap[propertyName].Value == null)
                    return default(T);

                return (T)_propertiesMap[propertyName].Value;
            }

            throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                Resource.ComponentContainer_GetProperty_The_device_property___0___is_not_registered_with_the_container_, propertyName));
        }

        public void NotifyPropertyQueryError(string propertyName, Exception exception)
        {
            if (_propertiesMap.ContainsKey(propertyName))
                _propertiesMap[propertyName].RaiseQueryError(exception);
            else
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                    Resource.ComponentContainer_GetProperty_The_device_property___0___is_not_registered_with_the_container_, propertyName));
            }            
        }

        public void NotifyPropertySettingError(string propertyName)
        {
            if (_propertiesMap.ContainsKey(propertyName))
                _propertiesMap[propertyName].RaiseSettingError();
            else
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                    Resource.ComponentContainer_GetProperty_The_device_property___0___is_not_registered_with_the_container_, propertyName));
            }
        }

        public void NotifyPropertySettingSaved(string propertyName)
        {
            if (_propertiesMap.ContainsKey(propertyName))
                _propertiesMap[propertyName].RaiseSettingSaved();
            else
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                    Resource.ComponentContainer_GetProperty_The_device_property___0___is_not_registered_with_the_container_, propertyName));
            }
        }

        /// <summary>
        /// Registers an alias (pass through) property.  When the value of the source property changes
        /// or is attempted to be set, the change is propogated to/from the source property to the alias
        /// property.  The default sync mode is <see cref="DevicePropertySyncMode.Uni"/> which means changes from
        /// the source property to the alias are propogated but not the other way.  The alias is a new property
        /// that is registered with the container when this method is called.
        /// </summary>
        /// <typeparam name="T">The data type of the alias property.</typeparam>
        /// <param name="propertyName">The name of the alias property.</param>
        /// <param name="propertyMetadata">The metadata about the alias property.</param>
        /// <param name="sourceProperty">The <see cref="DeviceProperty"/> referenced by this alias.</param>
        /// <param name="syncMode">The sync mode to use when setting the alias value.  The default mode is <see cref="DevicePropertySyncMode.Uni"/>.</param>
        /// <returns>A new property registered as an alias.</returns>
        protected DeviceProperty RegisterAlias<T>(string propertyName, DevicePropertyMetadata propertyMetadata,
            DeviceProperty sourceProperty, DevicePropertySyncMode syncMode)
        {
            var targetValueMetadata = new DevicePropertyValueMetadata(sourceProperty.Validator, sourceProperty.Formatter,
                sourceProperty.QueryFunc, sourceProperty.DevicePropertyUnits);
            return RegisterAlias<T>(propertyName, propertyMetadata, sourceProperty, syncMode, targetValueMetadata);
        }

        /// <summary>
        /// Registers an alias (pass through) property.  When the value of the source property changes
        /// or is attempted to be set, the change is propogated to/from the source property to the alias
        /// property.  The default sync mode is <see cref="DevicePropertySyncMode.Uni"/> which means changes from
        /// the source property to the alias are propogated but not the other way.  The alias is a new property
        /// that is registered with the container when this method is called.
        /// </summary>
        /// <typeparam name="T">The data type of the alias property.</typeparam>
        /// <param name="propertyName">The name of the alias property.</param>
        /// <param name="propertyMetadata">The metadata about the alias property.</param>
        /// <param name="sourceProperty">The <see cref="DeviceProperty"/> referenced by this alias.</param>
        /// <param name="syncMode">The sync mode to use when setting the alias value.  The default mode is <see cref="DevicePropertySyncMode.Uni"/>.</param>
        /// <param name="propertyValueMetadata">The metadata about the alias property's <see cref="DeviceProperty.Value"/>.</param>
        /// <returns>A new property registered as an alias.</returns>
        /// <exception cref="ArgumentException">Thrown when the alias <paramref name="propertyValueMetadata"/> is configured to use a 
        /// unit that differs from the <paramref name="sourceProperty"/>'s value units.  An alias must share the same units as the
        /// source device property.</exception>
        protected DeviceProperty RegisterAlias<T>(string propertyName, DevicePropertyMetadata propertyMetadata, 
            DeviceProperty sourceProperty, DevicePropertySyncMode syncMode, DevicePropertyValueMetadata propertyValueMetadata)
        {
            if (propertyValueMetadata == null)
                throw new ArgumentNullException("propertyValueMetadata");

            if (propertyValueMetadata.DevicePropertyUnits.DefaultUnit != sourceProperty.DevicePropertyUnits.DefaultUnit)
                throw new ArgumentException("The default unit for the target property must match the default unit for the source property");

            var result = RegisterDetachedProperty<T>(propertyName, propertyMetadata, propertyValueMetadata);

            var sync = new DevicePropertySync(result, sourceProperty, syncMode);

            _propertySyncs.Add(sync);
            return result;
        }

        /// <summary>
        /// Unregisters an alias from the device.  The alias is remvoed from the collection of device properties.  This will NOT
        /// remove the source referenced by the alias.
        /// </summary>
        /// <param name="propertyName">The name of the alias property to removed from the container.</param>
        /// <exception cref="ArgumentException">Thrown if <paramref name="propertyName"/> is not registered with the container.</exception>
        protected void UnregisterAlias(string propertyName)
        {
            DeviceProperty property = GetProperty(propertyName);
            UnregisterAlias(property);
        }

        /// <summary>
        /// Unregisters an alias from the device.  The alias is remvoed from the collection of device properties.  This will NOT
        /// remove the source referenced by the alias.
        /// </summary>
        /// <param name="property">The alias property to removed from the container.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="property"/> is <see langword="null" />.</exception>
        protected void UnregisterAlias(DeviceProperty property)
        {
            if (property == null)
                throw new ArgumentNullException("property");

            var sync = _propertySyncs.FirstOrDefault(s => s.TargetProperty.Name == property.Name);
            if (sync != null)
            {
                _propertySyncs.Remove(sync);
                sync.Dispose();
            }
            UnregisterProperty(property);
        }
        /// <summary>
        /// Registers a new property that is not associated with any object on the device.  This type of property is unique
        /// to this container and is only accessible through this container.  A <see cref="DevicePropertyValueMetadata"/>
        /// is created behind the scenes to define behavior for the property's value.  Sets the type of the property based
        /// upon the type of the lambda expression.
        /// </summary>
        /// <typeparam name="T">The type of the <see cref="DeviceProperty"/>.</typeparam>
        /// <param name="propertyExpression">A lambda expression that is used to identify the property name to register.</param>
        /// <param name="propertyMetadata">A <see cref="DevicePropertyMetadata"/> containing additional metata associated
        /// with the property.</param>
        /// <param name="propertyValueMetadata">A <see cref="DevicePropertyValueMetadata"/> containing additional metadata
        /// associated with the property's value.</param>
        /// <returns>A <see cref="DeviceProperty"/> that is registered with the component container and does not have any
        /// object that it is reflecting values from.</returns>
        protected DeviceProperty RegisterDetachedProperty<T>(Expression<Func<T>> propertyExpression,
            DevicePropertyMetadata propertyMetadata,
            DevicePropertyValueMetadata propertyValueMetadata)
        {
            var propertyName = GetPropertyName(propertyExpression);
            return RegisterDetachedProperty<T>(propertyName, propertyMetadata, propertyValueMetadata);
        }

        /// <summary>
        /// Registers a new property that is not associated with any object on the device.  This type of property is unique
        /// to this container and is only accessible through this container.  A default <see cref="DevicePropertyValueMetadata"/>
        /// is created behind the scenes to define behavior for the property's value.
        /// </summary>
        /// <typeparam name="T">The type of the <see cref="DeviceProperty" />.</typeparam>
        /// <param name="propertyName">The name of the property to register.</param>
        /// <param name="propertyMetadata">A <see cref="DevicePropertyMetadata"/> containing additional metadata about the 
        /// property that is being registered.</param>
        /// <returns>A <see cref="DeviceProperty" /> that is registered with the <see cref="IComponentContainer"/> but is not
        /// associated with any other container or device object.</returns>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        public DeviceProperty RegisterDetachedProperty<T>(string propertyName, DevicePropertyMetadata propertyMetadata)
        {
            return RegisterDetachedProperty<T>(propertyName, propertyMetadata, null);
        }

        /// <summary>
        /// Registers a new property that is not associated with any object on the device.  This type of property is unique
        /// to this container and is only accessible through this container.  
        /// </summary>
        /// <typeparam name="T">The type of the <see cref="DeviceProperty" />.</typeparam>
        /// <param name="propertyName">The name of the property to register.</param>
        /// <param name="propertyMetadata">A <see cref="DevicePropertyMetadata"/> containing additional metadata about the 
        /// property that is being registered.</param>
        /// <param name="propertyValueMetadata">A <see cref="DevicePropertyValueMetadata"/> containing additional metadata about the 
        /// property's value.</param>
        /// <returns>A <see cref="DeviceProperty" /> that is registered with the <see cref="IComponentContainer" /> but is not
        /// associated with any other container or device object.</returns>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        public DeviceProperty RegisterDetachedProperty<T>(string propertyName, DevicePropertyMetadata propertyMetadata,
            DevicePropertyValueMetadata propertyValueMetadata)
        {
            if (propertyMetadata == null)
                throw new ArgumentNullException("propertyMetadata");

            DeviceProperty<T> property = CreateProperty<T>(propertyName, propertyMetadata, propertyValueMetadata, propertyValueMetadata?.DefaultValue, null);

            return RegisterProperty<DeviceProperty<T>>(property);
        }
        
        /// <summary>
        /// Registers the <paramref name="property"/> with container making it accessible from within the container and the 
        /// outside world.
        /// </summary>
        /// <typeparam name="T">A type of <see cref="DeviceProperty"/> that is to be registered.</typeparam>
        /// <param name="property">The device property to register with the container.</param>
        /// <returns>The newly registered device property.</returns>
        public T RegisterProperty<T>(T property) where T : DeviceProperty
        {
            property.Container = this;
            _propertiesMap.Add(property.Name, property);
            _previousValues.Add(property.Name, property.Value);

            property.ValueReceived += WhenDevicePropertyValueReceived;
            property.PreviewCoercion += OnPreviewDevicePropertyCoercion;

            return property;
        }

        /// <summary>
        /// Called by the <see cref="DeviceProperty"/>'s PreviewCoercion event, bubbles the event up to the 
        /// Component Container's event.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPreviewDevicePropertyCoercion(object sender, CoercePropertyValueEventArgs e)
        {
            RaisePreviewCoercion(e);
        }

        /// <summary>
        /// Unregisters a device property with the specified name.  This method essentially makes the device property inaccessible
        /// from the container and outside world.  
        /// </summary>
        /// <param name="propertyName">The name of the device property to unregister.</param>
        /// <exception cref="ArgumentException">Thrown when <paramref name="propertyName"/> is not registered with the container.</exception>
        public void UnregisterProperty(string propertyName)
        {
            DeviceProperty property = GetProperty(propertyName);
            UnregisterProperty(property);
        }

        /// <summary>
        /// Unregisters the device property associated with the <paramref name="propertyExpression"/> removing it 
        /// from the collective device properties.
        /// </summary>
        /// <typeparam name="T">The data type of the device property to register.</typeparam>
        /// <param name="propertyExpression">An expression that is used to obtain the device property to remove.</param>
        /// <exception cref="ArgumentException">Thrown when the device property associated with <paramref name="propertyExpression"/>
        /// is not registered with the container.</exception>
        public void UnregisterProperty<T>(Expression<Func<T>> propertyExpression)
        {
            string propertyName = GetPropertyName(propertyExpression);
            UnregisterProperty(propertyName);
        }

        /// <summary>
        /// Unregisters the device property.  This may not be necessary to use in most situations as this is usually a permanent 
        /// process.
        /// </summary>
        /// <param name="property">The device property to remove from the collective device properties.</param>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="property"/> is <see langword="null"/>.</exception>
        public void UnregisterProperty(DeviceProperty property)
        {
            if (property == null)
                throw new ArgumentNullException("property");

            property.ValueReceived -= WhenDevicePropertyValueReceived;
            property.PreviewCoercion -= OnPreviewDevicePropertyCoercion;
            _propertiesMap.Remove(property.Name);
            _previousValues.Remove(property.Name);
        }

        public static string GetPropertyName<T>(Expression<Func<T>> exp)
        {
            if (exp == null)
                return null;

            var body = (MemberExpression) exp.Body;
            return body.Member.Name;
        }

        /// <summary>
        /// Registers a device property.  Assumes that the backing property name is the same as the provided <paramref name="propertyName"/>.
        /// Uses a <see cref="DefaultPropertyValueValidator "/> to enforce validation and may optionally coerce the specified value to the
        /// desired datatype <typeparamref name="T"/>.  Uses a default value of <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">The data type of the device property being registered.</typeparam>
        /// <param name="propertyName">The name of the device property being registered.</param>
        /// <param name="propertyMetadata">Metadata to apply to the device property.</param>
        /// <returns>The newly registered <see cref="DeviceProperty"/>.</returns>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        protected DeviceProperty RegisterProperty<T>(string propertyName, DevicePropertyMetadata propertyMetadata)
        {
            return RegisterProperty<T>(propertyName, propertyName, propertyMetadata);
        }

        /// <summary>
        /// Registers a device property.  Uses a <see cref="DefaultPropertyValueValidator "/> to enforce validation and may optionally coerce the specified value to the
        /// desired datatype <typeparamref name="T"/>.  Uses a default value of <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">The data type of the device property being registered.</typeparam>
        /// <param name="propertyName">The name of the device property being registered.</param>
        /// <param name="backingPropertyName">The name of the property on the device that is represented by this 
        /// <see cref="ELBELIA.Devices.DeviceProperties.DeviceProperty"/>.</param>
        /// <param name="propertyMetadata">Metadata to apply to the device property.</param>
        /// <returns>The newly registered <see cref="DeviceProperty"/>.</returns>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        protected DeviceProperty RegisterProperty<T>(string propertyName, string backingPropertyName, DevicePropertyMetadata propertyMetadata)
        {
            return RegisterProperty<T>(propertyName, backingPropertyName, propertyMetadata, null);
        }

        /// <summary>
        /// Registers a device property.  Assumes that the backing property name is the same as the provided <paramref name="propertyName"/>.
        /// May optionally coerce the specified value to the
        /// desired datatype <typeparamref name="T"/>.  Uses a default value of <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">The data type of the device property being registered.</typeparam>
        /// <param name="propertyName">The name of the device property being registered.</param>
        /// <param name="propertyMetadata">Metadata to apply to the device property.</param>
        /// <param name="propertyValueMetadata">Metadata to apply to the device property's value.</param>
        /// <returns>The newly registered <see cref="DeviceProperty"/>.</returns>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        protected DeviceProperty RegisterProperty<T>(string propertyName, DevicePropertyMetadata propertyMetadata,
            DevicePropertyValueMetadata propertyValueMetadata)
        {
            return RegisterProperty<T>(propertyName, propertyName, propertyMetadata, propertyValueMetadata);
        }

        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        protected DeviceProperty RegisterProperty<T>(Expression<Func<T>> propertyExpression, DevicePropertyMetadata propertyMetadata,
            DevicePropertyValueMetadata propertyValueMetadata)
        {
            var propertyName = GetPropertyName(propertyExpression);
            return this.RegisterProperty<T>(propertyName, propertyName, propertyMetadata, propertyValueMetadata);
        }

        protected DeviceProperty RegisterProperty<T>(Expression<Func<T>> propertyExpression, DevicePropertyMetadata propertyMetadata,
            DevicePropertyValueMetadata propertyValueMetadata, T defaultValue)
        {
            var propertyName = GetPropertyName(propertyExpression);
            return this.RegisterProperty<T>(propertyName, propertyName, propertyMetadata, propertyValueMetadata, defaultValue);
        }

        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        protected DeviceProperty RegisterProperty<T>(Expression<Func<T>> propertyExpression, string propertyName, 
            DevicePropertyMetadata propertyMetadata,
            DevicePropertyValueMetadata propertyValueMetadata)
        {
            var backingPropertyName = GetPropertyName(propertyExpression);
            return this.RegisterProperty<T>(propertyName, backingPropertyName, propertyMetadata, propertyValueMetadata);
        }

        /// <summary>
        /// Registers a device property.  May optionally coerce the specified value to the
        /// desired datatype <typeparamref name="T"/>.  Uses a default value of <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">The data type of the device property being registered.</typeparam>
        /// <param name="propertyName">The name of the device property being registered.</param>
        /// <param name="backingPropertyName">The name of the property on the device that is represented by this 
        /// <see cref="ELBELIA.Devices.DeviceProperties.DeviceProperty"/>.</param>
        /// <param name="propertyMetadata">Metadata to apply to the device property.</param>
        /// <param name="propertyValueMetadata">Metadata to apply to the device property's value.</param>
        /// <returns>The newly registered <see cref="DeviceProperty"/>.</returns>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        protected DeviceProperty RegisterProperty<T>(string propertyName, string backingPropertyName, DevicePropertyMetadata propertyMetadata, 
            DevicePropertyValueMetadata propertyValueMetadata)
        {
            return RegisterProperty<T>(propertyName, backingPropertyName, propertyMetadata, propertyValueMetadata, default(T));
        }

        /// <summary>
        /// Registers a device property.  May optionally coerce the specified value to the
        /// desired datatype <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">The data type of the device property being registered.</typeparam>
        /// <param name="propertyName">The name of the device property being registered.</param>
        /// <param name="backingPropertyName">The name of the property on the device that is represented by this 
        /// <see cref="ELBELIA.Devices.DeviceProperties.DeviceProperty"/>.</param>
        /// <param name="propertyMetadata">Metadata to apply to the device property.</param>
        /// <param name="propertyValueMetadata">Metadata to apply to the device property's value.</param>
        /// <param name="defaultValue">The default value of the device property.</param>
        /// <returns>The newly registered <see cref="DeviceProperty"/>.</returns>
        [SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter")]
        protected DeviceProperty RegisterProperty<T>(string propertyName, string backingPropertyName, DevicePropertyMetadata propertyMetadata,
            DevicePropertyValueMetadata propertyValueMetadata, T defaultValue)
        {
            if (propertyMetadata == null)
                throw new ArgumentNullException("propertyMetadata");

            var type = typeof(T);
            ValidateProperty(backingPropertyName, type);

            var result = CreateProperty<T>(propertyName, propertyMetadata, propertyValueMetadata, defaultValue);

            RegisterProperty(result);

            return result;
        }

        /// <summary>
        /// Creates a new <see cref="DeviceProperty"/> using the supplied arguments.  The property is not registered with the container,
        /// it is simply instantiated with the specified settings.  See <see cref="RegisterProperty{T}"/> or <seealso cref="RegisterDetachedProperty{T}"/>
        /// for methods to register properties with a container.
        /// </summary>
        /// <typeparam name="T">The datatype of the property's value.</typeparam>
        /// <param name="propertyName">The name that the property should be registered with the container under (not necessarily the same as the bound property on a device).</param>
        /// <param name="propertyMetadata">Metadata for the property.</param>
        /// <param name="propertyValueMetadata">Metadata for the property's value.</param>
        /// <param name="defaultValue">The default value of the property.</param>
        /// <returns>A new, non-registered <see cref="DeviceProperty"/>.</returns>
        public DeviceProperty<T> CreateProperty<T>(string propertyName, DevicePropertyMetadata propertyMetadata,
            DevicePropertyValueMetadata propertyValueMetadata, T defaultValue)
        {
            return CreateProperty<T>(propertyName, propertyMetadata, propertyValueMetadata, defaultValue, this);
        }

        public static DeviceProperty<T> Register<T>(ComponentContainer parent, string propertyName, DevicePropertyMetadata propertyMetadata,
            DevicePropertyValueMetadata propertyValueMetadata)
        {
            var devProp = CreateProperty<T>(propertyName, propertyMetadata, propertyValueMetadata,
                propertyValueMetadata?.DefaultValue, parent);
            parent.RegisterProperty(devProp);
            return devProp;
        }

        public static DeviceProperty<T> CreateProperty<T>(DevicePropertyMetadata propertyMetadata, DevicePropertyValueMetadata propertyValueMetadata = null, 
            object defaultValue = null, ComponentContainer parent = null,[CallerMemberName] string propertyName = null)
        {
            return CreateProperty<T>(propertyName, propertyMetadata, propertyValueMetadata, defaultValue, parent);
        }

        public static DeviceProperty<T> CreateProperty<T>(string propertyName, DevicePropertyMetadata propertyMetadata, DevicePropertyValueMetadata propertyValueMetadata = null, 
            object defaultValue = null, ComponentContainer parent = null)
        {
            var type = typeof(T);
            var validator = GetValidator(propertyValueMetadata, type);
            var formatter = GetFormatter(propertyValueMetadata);
            var queryFunc = GetQueryFunc(propertyValueMetadata);
            var unit = GetUnit(propertyValueMetadata);

            var result = new DeviceProperty<T>(propertyName, 
                propertyMetadata.DisplayName, propertyMetadata.Description, false, queryFunc, validator, formatter, unit)
            {
                Advanced = propertyMetadata.Advanced, Container = parent
            };

            if (defaultValue != null)
            {
                if (!defaultValue.Equals(default(T)))
                {
                    result.SetDefault(defaultValue);
                    if (result.Value == null)
                    {
                        // we must force the value to what they tried in case the coercion fails for some reason,
                        // they still expect this to be the value
                        result.SetValue(defaultValue);
                    }
                }
                else if (propertyValueMetadata?.DefaultValue != null)
                {
                    result.SetDefault(propertyValueMetadata.DefaultValue);
                    if (result.Value == null)
                    {
                        // we must force the value to what they tried in case the coercion fails for some reason,
                        // they still expect this to be the value
                        result.SetValue(propertyValueMetadata.DefaultValue);
                    }
                }
            }
            else
            {
                if (propertyValueMetadata?.DefaultValue != null)
                {
                    result.SetDefault(propertyValueMetadata.DefaultValue);
                    if (result.Value == null)
                    {
                        // we must force the value to what they tried in case the coercion fails for some reason,
                        // they still expect this to be the value
                        result.SetValue(propertyValueMetadata.DefaultValue);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Called to handle a <see cref="DeviceProperty"/> receiving a value.  This lets the
        /// DevicePropertyContainer determine if the value is a new value and raise
        /// the appropriate event.
        /// </summary>
        /// <param name="sender">The device property that received the new value.</param>
        /// <param name="e">Information about the received value.</param>
        private void WhenDevicePropertyValueReceived(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            var deviceProperty = sender as IDeviceProperty;
            if (deviceProperty != null)
            {
                //ensure the previous value was registered
                if (!_previousValues.ContainsKey(deviceProperty.Name))
                {
                    _logger.WarnFormatted("Received a value from {0} which may be a property that was not correctly registered", deviceProperty.Name);
                    _previousValues.Add(deviceProperty.Name, e.Value);
                    RaiseDevicePropertyChanged(deviceProperty, null, e.Value);
                    return;
                }


                //Get the saved value
                var oldValue = _previousValues[deviceProperty.Name];

                //Set and raise event if needed
                _previousValues[deviceProperty.Name] = e.Value;


                if (oldValue == null && e.Value != null)
                {
                    RaiseDevicePropertyChanged(deviceProperty, oldValue, e.Value);
                    return;
                }

                if (oldValue != null && !oldValue.Equals(e.Value))
                {
                    RaiseDevicePropertyChanged(deviceProperty, oldValue, e.Value);
                }
            }
        }

        /// <summary>
        /// Sets the minimum interval that is allowed to pass between consecutive queries against the device to request
        /// the value of the device property.
        /// </summary>
        /// <param name="propertyName">The device property to set the polling throttle interval for.</param>
        /// <param name="interval">Minimum time (in milliseconds) to allow between consecutive queries.  A value of 0 indicates
        /// that the polling throttle should not limit the number of times pre unit time queries happen.</param>
        /// <exception cref="System.ArgumentException">Thrown when <paramref name="propertyName"/> is not registered with
        /// the container under the provided name.</exception>
        protected void SetDiagnosticPollingThrottle(string propertyName, int interval)
        {
            if (!_propertiesMap.ContainsKey(propertyName))
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Resource.ComponentContainer_GetProperty_The_device_property___0___is_not_registered_with_the_container_, propertyName));

            _propertiesMap[propertyName].PollThrottle = interval;
        }        

        #endregion

        #region Methods

        /// <summary>   
        /// Sets the device property with the specified value without validation.  If the property is an alias, no other device properties
        /// are updated.   The value is not validated before the property value is set.
        /// </summary>
        /// <typeparam name="T">The data type of the device property.</typeparam>
        /// <param name="propertyExpression">An expression identifying the device property.</param>
        /// <param name="value">The value to set the property value to.</param>
        /// <exception cref="InvalidOperationException">Thrown if the specified <paramref name="propertyExpression"/> is not a registered device property.</exception>
        /// <exception cref="InvalidCastException">Thrown when the <paramref name="value"/> is not of the correct data type.</exception>
        /// <exception cref="PropertyValueValidationException">Thrown when the <paramref name="value"/> does not pass validation.</exception>
        protected void SetPropertyValue<T>(Expression<Func<T>> propertyExpression, T value)
        {
            string propertyName = GetPropertyName(propertyExpression);
            SetPropertyValue(propertyName, value);
        }

        /// <summary>   
        /// Sets the device property with the specified value without validation.  If the property is an alias, no other device properties
        /// are updated.   The value is not validated before the property value is set.
        /// </summary>
        /// <param name="propertyName">The name of the device property.</param>
        /// <param name="value">The value to set the property value to.</param>
        /// <exception cref="InvalidOperationException">Thrown if the specified <paramref name="propertyName"/> is not a registered device property.</exception>
        /// <exception cref="InvalidCastException">Thrown when the <paramref name="value"/> is not of the correct data type.</exception>
        /// <exception cref="PropertyValueValidationException">Thrown when the <paramref name="value"/> does not pass validation.</exception>
        protected void SetPropertyValue(string propertyName, object value)
        {
            SetPropertyValue(propertyName, value, false);
        }

        /// <summary>
        /// Sets the device property with the specified value without validation.  If the property is an alias, no other device properties
        /// are updated.   The value is not validated before the property value is set.
        /// </summary>
        /// <param name="propertyName">The name of the device property.</param>
        /// <param name="value">The value to set the property value to.</param>
        /// <param name="diagnostic">Indicates whether this property value is being set as a result of a 'diagnostic' device property query.</param>
        /// <exception cref="InvalidOperationException">Thrown if the specified <paramref name="propertyName"/> is not a registered device property.</exception>
        /// <exception cref="InvalidCastException">Thrown when the <paramref name="value"/> is not of the correct data type.</exception>
        /// <exception cref="PropertyValueValidationException">Thrown when the <paramref name="value"/> does not pass validation.</exception>
        protected virtual void SetPropertyValue(string propertyName, object value, bool diagnostic)
        {
            if (!_propertiesMap.ContainsKey(propertyName))
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture,
                    Resource.ComponentContainer_GetProperty_The_device_property___0___is_not_registered_with_the_container_, propertyName));

            _propertiesMap[propertyName].SetValue(value, diagnostic);
        }

        /// <summary>
        /// Raises the <see cref="DevicePropertyChanged"/> event.
        /// </summary>
        /// <param name="deviceProperty">The device property that has changed.</param>
        /// <param name="oldValue">The previous value of the device property.</param>
        /// <param name="newValue">The new value of the device property.</param>
        protected void RaiseDevicePropertyChanged(IDeviceProperty deviceProperty, object oldValue, object newValue)
        {
            RaiseDevicePropertyChanged(new DevicePropertyChangedEventArgs(deviceProperty, oldValue, newValue));
        }

        /// <summary>
        /// Occurs when a device property's value has changed.
        /// </summary>
        public event EventHandler<DevicePropertyChangedEventArgs> DevicePropertyChanged;

        /// <summary>
        /// Raises the <see cref="DevicePropertyChanged"/> event
        /// </summary>
        /// <param name="e">Information about the device property changed event.</param>
        protected virtual void RaiseDevicePropertyChanged(DevicePropertyChangedEventArgs e)
        {
            if (_previousValues.ContainsKey(e.Property.Name))
                _previousValues[e.Property.Name] = e.NewValue;

            var handler = DevicePropertyChanged;
            handler?.Invoke(this, e);
        }

        /// <summary>
        /// Sets the device property to the specified value, optionally coercing it into the proper boundaries.
        /// </summary>
        /// <typeparam name="T">The data type of the device property.</typeparam>
        /// <param name="propertyExpression">The name of the device property to update.</param>
        /// <param name="value">The new value for the device property.</param>
        /// <param name="coerce">Whether or not to coerce the value into the proper setting boundaries.</param>
        public void TrySetPropertyValue<T>(Expression<Func<T>> propertyExpression, T value, bool coerce = false)
        {
            string propertyName = GetPropertyName(propertyExpression);
            TrySetPropertyValue(propertyName, value, coerce, false);
        }

        /// <summary>
        /// Sets the device property represented by the <paramref name="propertyExpression"/> to the specified value.  Allows
        /// the caller to specify whether or not the property is being set as part of a diagnostic query as well as specifying
        /// whether or not the device should attempt to coerce the value to get it into the proper boundaris.
        /// </summary>
        /// <typeparam name="T">The data type of the device property.</typeparam>
        /// <param name="propertyExpression">The name of the device property.</param>
        /// <param name="value">The new value for the device property.</param>
        /// <param name="coerce">Whether or not to coerce the value into the proper setting boundaries.</param>
        /// <param name="diagnostic">Whether or not the property is being set as part of a diagnostic query.</param>
        public void TrySetPropertyValue<T>(Expression<Func<T>> propertyExpression, T value, bool coerce, bool diagnostic)
        {
            string propertyName = GetPropertyName(propertyExpression);
            TrySetPropertyValue(propertyName, value, coerce, diagnostic);
        }

        /// <summary>
        /// Sets the device property corresponding to the provided <paramref name="propertyExpression"/> to the
        /// specified <paramref name="value"/>.  Provides information whether or not coercion was used to get the value
        /// into range of setting.
        /// </summary>
        /// <typeparam name="T">The data type of the device property (and the <paramref name="value"/>).</typeparam>
        /// <param name="propertyExpression">An expression that identifies the property to configure the value of.</param>
        /// <param name="value">The new value of the property.</param>
        /// <param name="coerced">Whether or not the value required coercion to get into setting range.</param>
        public void TrySetPropertyValueWithCoerce<T>(Expression<Func<T>> propertyExpression, T value, out bool coerced)
        {
            string propertyName = GetPropertyName(propertyExpression);
            TrySetPropertyValue(propertyName, value, true, false, out coerced);
        }        

        /// <summary>
        /// Sets the device property with the specified name to the specified value.  The value is validated and if validation fails,
        /// an error is raised.
        /// </summary>
        /// <param name="propertyName">The name of the device property.  This must be a public property defied on the device.</param>
        /// <param name="value">The value to atribute to the property.</param>
        public void TrySetPropertyValue(string propertyName, object value)
        {
            TrySetPropertyValue(propertyName, value, false, false);
        }

        /// <summary>
        /// Sets the device property with the specified name to the specified value.  The value is validated and if validation fails,
        /// an error is raised.
        /// </summary>
        /// <param name="propertyName">The name of the device property.  This must be a public property defied on the device.</param>
        /// <param name="value">The value to atribute to the property.</param>
        /// <param name="diagnostic">Indicates whether this property is being called due to a diagnostic poll.</param>
        public void TrySetPropertyValue(string propertyName, object value, bool diagnostic)
        {
            TrySetPropertyValue(propertyName, value, false, diagnostic);
        }

        /// <summary>
        /// Sets the device property with the specified name to the specified value.  If the <paramref name="coerce"/> value 
        /// is <see langword="true"/>, the device attempts to coerce the value into the proper boundaries represented by the property.
        /// </summary>
        /// <param name="propertyName">The name of the device property.  This must be a public property defined on the device.</param>
        /// <param name="value">The value to atribute to the property.</param>
        /// <param name="coerce">Indicates whether or not the value should be coerced it into the proper range.</param>
        /// <param name="diagnostic">Indicates whether the property is being set as part of a diagnostic query request.</param>
        public virtual void TrySetPropertyValue(string propertyName, object value, bool coerce, bool diagnostic)
        {
            bool coerced;
            TrySetPropertyValue(propertyName, value, coerce, diagnostic, out coerced);
        }

        /// <summary>
        /// Called when the device property is being set and the value provided does not pass validation.
        /// This permits the device the ability to fix the value passed by the user to something that matched the validation
        /// requirements and allows the user to set the property with the new value.  This method is handy when a device is
        /// intended to allow multiple input types for a property, the device can convert the value to the proper type
        /// without the user having to specify it.
        /// </summary>
        public event EventHandler<CoercePropertyValueEventArgs> PreviewCoercion;

        /// <summary>
        /// Sets the device property with the specified name to the specified value.  If the <paramref name="coerce"/> value 
        /// is <see langword="true"/>, the device attempts to coerce the value into the proper boundaries represented by the property.
        /// </summary>
        /// <param name="propertyName">The name of the device property.  This must be a public property defined on the device.</param>
        /// <param name="value">The value to atribute to the property.</param>
        /// <param name="coerce">Indicates whether or not the value should be coerced it into the proper range.</param>
        /// <param name="diagnostic">Indicates whether the property is being set as part of a diagnostic query request.</param>
        /// <param name="coerced">If <paramref name="coerce"/> is <see langword="true"/> and the device property is
        /// coerced, this indicates whether coercion was required.</param>
        public virtual void TrySetPropertyValue(string propertyName, object value, bool coerce, bool diagnostic, out bool coerced)
        {
            coerced = false;

            if (_propertiesMap.ContainsKey(propertyName))
            {
                try
                {
                    _propertiesMap[propertyName].TrySetValue(value, coerce, diagnostic);
                }
                catch (PropertyValueValidationException e)
                {
                    if (coerce)
                    {
                        _logger.WarnFormatted("Failed to set {0} with value {1}. '{2}'.  Attempting coercion of value", propertyName, value, e.Message);

                        //Let anyone that is listening know what's going on and make them a chance to handle it
                        var args = new CoercePropertyValueEventArgs(_propertiesMap[propertyName], value);
                        RaisePreviewCoercion(args);
                        _lastCoercion.Restart();

                        if (args.Handled)
                        {
                            //Try one more time, this time without fail in the event it fails what the handler returned
                            TrySetPropertyValue(propertyName, args.NewValue, false, diagnostic, out coerced);
                        }
                        else
                        {
                            //If nobody handled it, do the coercion internally
                            _propertiesMap[propertyName].TrySetValue(value, true, diagnostic);
                            coerced = true;
                        }
                    }
                    else
                    {
                        _logger.Error(string.Format(CultureInfo.InvariantCulture, "Validation failed while setting a value ({0}) for the {1} property: {2}", value, propertyName, e.Message));
                        NotifyPropertyQueryError(propertyName, e);
                    }
                }
            }
            else
            {
                _logger.Error(string.Format(CultureInfo.InvariantCulture, "The {0} property was not registered with the container. Unable to try setting a value.", propertyName));
            }
        }

        /// <summary>
        /// Sets the device property with the specified name to the specified value.  The value will be coerced it
        /// validation if it does not pass.
        /// </summary>
        /// <param name="property">The name of the device property.  Must be a public property defined on the device.</param>
        /// <param name="value">The value to atribute to the property.</param>
        public void TrySetPropertyValueWithCoerce(string property, object value)
        {
            TrySetPropertyValue(property, value, true, false);
        }

        /// <summary>
        /// Finds an existing category by name or adds a new category to the provided list.
        /// </summary>
        /// <typeparam name="TU">The data type of the categorized collection.</typeparam>
        /// <param name="categories">The list of categorized containers to look in to or add to.</param>
        /// <param name="categoryName">The name of the category to find or add to the container.</param>
        /// <param name="categoryDisplayName">The display name of the category to find or add to the container. This
        /// will be set only if the category does not already exist.</param>
        /// <param name="sortOrder">Indicates the sorting order to use for the new category if it does not already
        /// exist in the specified <paramref name="categories"/> list.</param>
        /// <returns>Returns an instance of the <see cref="CategorizedPropertyContainer{T}"/> which corresponds to the name provided by <paramref name="categoryName"/>.</returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="categories"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="categoryName"/> is <see langword="null"/> or <see cref="string.Empty"/>.</exception>
        private static CategorizedPropertyContainer<TU> FindOrAddCategory<TU>(List<CategorizedPropertyContainer<TU>> categories, 
            string categoryName, 
            string categoryDisplayName,
            int sortOrder) where TU : IDeviceProperty
        {
            if (categories == null)
                throw new ArgumentNullException("categories");

            if (string.IsNullOrEmpty(categoryName))
                throw new ArgumentNullException("categoryName");

            var result = categories.FirstOrDefault(c => c.CategoryName == categoryName);

            if (result == null)
            {
                result = new CategorizedPropertyContainer<TU>(categoryName, categoryDisplayName, sortOrder);

                categories.Add(result);

                //resort
                categories.Sort(
                    delegate(CategorizedPropertyContainer<TU> a, CategorizedPropertyContainer<TU> b)
                    {
                        // ReSharper disable once PossibleNullReferenceException
                        return a.SortOrder.CompareTo(b.SortOrder);
                    });
            }

            return result;
        }

        /// <summary>
        /// Finds an existing group by name within the specified <paramref name="container"/> and adds a new group with the 
        /// specified name to the <paramref name="container"/> if it doesn't already exist.
        /// </summary>
        /// <typeparam name="TU">The data type of the categorized collection.</typeparam>
        /// <param name="container">The category to look in and potentially add a new group to.</param>
        /// <param name="groupName">The name of the group to find or add.</param>
        /// <param name="groupDisplayName">The display name of the group to find or add. This will be used only if <paramref name="container"/> does not
        /// already contain a group with the specified <paramref name="groupName"/>.</param>
        /// <param name="sortOrder">Indicates the sorting order to use when a new group is added to the provided <paramref name="container"/>.</param>
        /// <returns>An instance of <see cref="DevicePropertyGroup{T}"/>.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="container"/> is <see langword="null"/>.</exception>
        private static DevicePropertyGroup<TU> FindOrAddGroup<TU>(CategorizedPropertyContainer<TU> container, 
            string groupName,
            string groupDisplayName,
            int sortOrder) where TU : IDeviceProperty
        {
            if (container == null)
                throw new ArgumentNullException("container");

            var result = container.PropertyGroups.FirstOrDefault(g => g.GroupName == groupName);			

            if (result == null)
            {
                result = new DevicePropertyGroup<TU>(groupName, groupDisplayName, sortOrder, new TU[0]);
                container.AddGroup(result);
            }

            return result;
        }

        /// <summary>
        /// Obtains an <see cref="IDevicePropertyValueFormatter"/> instance to help format the property's value.  Derives a
        /// formatter from the validator if no formatter has been specified in the <paramref name="propertyValueMetadata"/>.
        /// </summary>
        /// <param name="propertyValueMetadata">Metadata about the <see cref="DeviceProperty"/>'s value.</param>
        /// <returns>An instance of an <see cref="IDevicePropertyValueFormatter"/> that is configured to format the specific <see cref="DeviceProperty"/>.</returns>
        internal static IDevicePropertyValueFormatter GetFormatter(DevicePropertyValueMetadata propertyValueMetadata)
        {
            if (propertyValueMetadata != null && propertyValueMetadata.Formatter != null)
                return propertyValueMetadata.Formatter;

            return GetFormatter(propertyValueMetadata?.Validator);
        }

        internal static IDevicePropertyValueFormatter GetFormatter(DevicePropertyValueValidator validator)
        {
            if (validator == null)
                return new DefaultValueFormatter();

            if (validator.ValueType == typeof (string) || validator is TextPropertyValueValidator)
                return new TextValueFormatter();

            if (validator is NumericPropertyValueValidator ||
                    validator.ValueType == typeof (int) ||
                    validator.ValueType == typeof (short) ||
                    validator.ValueType == typeof (byte))
                return new NumericValueFormatter();

            if (validator is DecimalPropertyValueValidator val)
                return new DecimalValueFormatter(val.Precision, val.Precision);

            if (validator.ValueType == typeof (double) ||
                    validator.ValueType == typeof (float))
                return new DecimalValueFormatter(5, 3);

            if (validator.ValueType == typeof(bool))
                return new BooleanValueFormatter();

            return new DefaultValueFormatter();
        }

        /// <summary>
        /// Obtains the allowed <see cref="Unit"/>s for the <see cref="DeviceProperty"/> based upon the <paramref name="propertyValueMetadata"/>'s
        /// <see cref="DevicePropertyUnits"/>.
        /// </summary>
        /// <param name="propertyValueMetadata">Metadata about a <see cref="DeviceProperty"/>'s value as well as any allowed <see cref="Unit"/>s that
        /// can be associated with that value.</param>
        /// <returns>An instance of the <see cref="DevicePropertyUnits"/> that shoudl be used by the <see cref="DeviceProperty"/>.</returns>
        private static DevicePropertyUnits GetUnit(DevicePropertyValueMetadata propertyValueMetadata)
        {
            return propertyValueMetadata?.DevicePropertyUnits ?? new DevicePropertyUnits(Unit.None, Unit.None, Unit.None);
        }

        /// <summary>
        /// Obtains the <see cref="DevicePropertyValueValidator"/> from the <paramref name="propertyValueMetadata"/>.  If
        /// the <paramref name="propertyValueMetadata"/> is <see langword="null"/>, a <see cref="DefaultPropertyValueValidator"/>
        /// for the specified <paramref name="propertyType"/> is configured.
        /// </summary>
        /// <param name="propertyValueMetadata">Metadata about a <see cref="DeviceProperty"/>'s value, which may include
        /// a <see cref="DevicePropertyValueValidator"/>.</param>
        /// <param name="propertyType">The .NET datatype of the <see cref="DeviceProperty"/>'s value.</param>
        /// <returns>An instance of a <see cref="DevicePropertyValueValidator"/> to use with the <see cref="DeviceProperty"/>.</returns>
        internal static DevicePropertyValueValidator GetValidator(DevicePropertyValueMetadata propertyValueMetadata, Type propertyType)
        {
            return propertyValueMetadata?.Validator ?? new DefaultPropertyValueValidator(propertyType);
        }

        /// <summary>
        /// Obtains the <see cref="Func{T}"/> from the provided <see cref="DevicePropertyValueMetadata"/> but without
        /// a type because the device property is not bound to any object.
        /// </summary>
        /// <param name="propertyValueMetadata">Metadata associated with a <see cref="DeviceProperty"/>'s <see cref="DeviceProperty.Value"/>.</param>
        /// <returns>An instance of <see cref="Func{T}"/> which can be used to 'query' the device for the associated
        /// <see cref="DevicePropertyValueMetadata"/>.</returns>
        private static Func<IDeviceCommandResult> GetQueryFunc(DevicePropertyValueMetadata propertyValueMetadata)
        {
            return propertyValueMetadata?.QueryFunc;
        }

        /// <summary>
        /// Calls the Pollers' <see cref="IDevicePropertyPoller.Enable"/> method.
        /// </summary>
        protected internal virtual void EnablePollers()
        {
            if(_pollers.Count > 0) 
            {
                foreach(var poller in _pollers)
                    poller.Enable();
            }
        }

        /// <summary>
        /// Calls the Pollers' <see cref="IDevicePropertyPoller.Disable"/> method.
        /// </summary>
        protected internal virtual void DisablePollers()
        {
            if(_pollers.Count > 0) 
            {
                foreach(var poller in _pollers)
                    poller.Disable();
            }
        }

        /// <summary>
        /// Validates the specified property name.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="propertyType">Type of the property.</param>
        /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="propertyName" /> is <see langword="null" /> or <see langword="empty" />.</exception>
        /// <exception cref="System.ArgumentNullException">Thrown if <paramref name="propertyType" /> is <see langword="null" />.</exception>
        /// <exception cref="DevicePropertyRegistrationException">Thrown if <paramref name="propertyName" /> does not exist.
        /// Thrown if <paramref name="propertyType" /> is not of the same type that the property is.
        /// Thrown if <paramref name="propertyName" /> is already registered.</exception>
        private void ValidateProperty(string propertyName, Type propertyType)
        {
            if (string.IsNullOrEmpty(propertyName))
                throw new ArgumentNullException("propertyName");

            if (propertyType == null)
                throw new ArgumentNullException("propertyType");

            var info = GetType().GetProperty(propertyName);

            if (info == null)
                throw new DevicePropertyRegistrationException(
                    string.Format(CultureInfo.InvariantCulture,
                    Resource.ComponentContainer_ValidateProperty_The__0__property_does_not_exist_on_the__1__type_, propertyName, GetType().Name));

            if (propertyType != info.PropertyType)
                throw new DevicePropertyRegistrationException(string.Format(CultureInfo.InvariantCulture,
                    Resource.ComponentContainer_ValidateProperty_The_type__0__does_not_match_the_type_of_the__1__property__which_is__2__, propertyType,
                                                       propertyName, info.PropertyType));

            if (_propertiesMap.ContainsKey(propertyName))
                throw new DevicePropertyRegistrationException(string.Format(CultureInfo.InvariantCulture,
                    Resource.ComponentContainer_ValidateProperty_The__0__property_is_already_registered_, propertyName));
        }

        /// <summary>
        /// Raises the <see cref="PreviewCoercion" /> event.
        /// </summary>
        /// <param name="e">A <see cref="CoercePropertyValueEventArgs" /> that contains the event data.</param>
        protected virtual void RaisePreviewCoercion(CoercePropertyValueEventArgs e)
        {
            PreviewCoercion?.Invoke(this, e);
        }
        #endregion
    }
}
