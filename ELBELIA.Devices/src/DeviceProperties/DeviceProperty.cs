namespace ELBELIA.Devices.DeviceProperties
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;

    using ELBELIA.Devices.Commands;

    using SELVEREN.Common.Units;

    public class DeviceProperty : IDeviceDiagnostic, IDeviceProperty, IDeviceSetting, IDataSourceProperty
    {
        private ComponentContainer _container;
        private object _value;
        private int _lastDependencySort;

        public DeviceProperty(
            [Localizable(false)] string name,
            string displayName,
            Func<IDeviceCommandResult> queryAction,
            DevicePropertyValueValidator validator,
            IDevicePropertyValueFormatter formatter,
            DevicePropertyUnits devicePropertyUnits)
            : this(name, displayName, queryAction, null, validator, formatter, devicePropertyUnits)
        {
        }

        public DeviceProperty(
            [Localizable(false)] string name,
            string displayName,
            string description,
            Func<IDeviceCommandResult> queryAction,
            DevicePropertyValueValidator validator,
            IDevicePropertyValueFormatter formatter,
            DevicePropertyUnits devicePropertyUnits)
            : this(name, displayName, queryAction, null, validator, formatter, devicePropertyUnits)
        {
            Description = description;
        }

        public DeviceProperty(
             [Localizable(false)] string name,
            string displayName,
            string description,
            Func<IDeviceCommandResult> queryAction,
            DevicePropertyValueValidator validator,
            IDevicePropertyValueFormatter formatter,
            DevicePropertyUnits devicePropertyUnits,
            object defaultValue)
            : this(name, displayName, queryAction, null, validator, formatter, devicePropertyUnits)
        {
            Description = description;
            DefaultValue = _value = defaultValue;
        }

        private readonly List<IDeviceProperty> _dependencies = new List<IDeviceProperty>();

        public DeviceProperty(
            [Localizable(false)] string name,
            string displayName,
            Func<IDeviceCommandResult> queryAction,
            CommandDevicePropertyPoller poller,
            DevicePropertyValueValidator valueValidator,
            IDevicePropertyValueFormatter formatter,
            DevicePropertyUnits devicePropertyUnits)
        {
            if (valueValidator == null)
            {
                throw new ArgumentNullException("valueValidator");
            }

            if (devicePropertyUnits == null)
            {
                devicePropertyUnits = new DevicePropertyUnits(Unit.None);
            }

            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (string.IsNullOrEmpty(displayName))
            {
                throw new ArgumentNullException("displayName");
            }

            Validator = valueValidator;
            Formatter = formatter;
            Name = name;
            DisplayName = displayName;
            DevicePropertyUnits = devicePropertyUnits;
            Poller = poller;
            QueryFunc = queryAction;
            PollThrottle = 500;
            SetDefaultValue();
            IsEnabled = true;
        }

        internal ComponentContainer Container
        {
            get
            {
                return _container;
            }

            set
            {
                if (_container != value)
                {
                    _container = value;
                    if (value != null)
                    {
                        OnContainerSet(value);
                    }
                }
            }
        }

        internal IDevicePropertyPoller Poller { get; set; }

        internal Func<IDeviceCommandResult> QueryFunc { get; set; }

        /// <summary>
        ///     Gets a value indicating whether the <see cref="RawValue" /> was coerced into a cast-able value.
        /// </summary>
        /// <value>
        ///     <c>true</c> if coerced; otherwise, <c>false</c>.
        /// </value>
        public bool Coerced { get; protected set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is enabled.
        /// </summary>
        /// <value><c>true</c> if this instance is enabled; otherwise, <c>false</c>.</value>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Occurs when a query function produces an exception.
        /// </summary>
        public event EventHandler<ExceptionEventArgs> QueryError;

        /// <summary>
        /// Occurs when a value is received.
        /// </summary>
        public event EventHandler<DevicePropertyValueReceivedEventArgs> ValueReceived;

        /// <summary>
        /// Gets or sets a value indicating whether the property is an advanced property.
        /// </summary>
        /// <value><c>true</c> if advanced; otherwise, <c>false</c>.</value>
        public bool Advanced { get; set; }

        /// <summary>
        /// Gets properties that affect the state of this device property
        /// </summary>
        public System.Collections.ObjectModel.Collection<IDeviceProperty> Dependencies
        {
            get
            {
                if (_lastDependencySort != _dependencies.Count)
                {
                    _dependencies.Sort(SortDeviceProperties);
                    _lastDependencySort = _dependencies.Count;
                }

                return new System.Collections.ObjectModel.Collection<IDeviceProperty>(_dependencies);
            }
        }

        /// <summary>
        /// Default methods for sorting device properties.
        /// </summary>
        /// <param name="p1">The p1.</param>
        /// <param name="p2">The p2.</param>
        /// <returns>System.Int32.</returns>
        public static int SortDeviceProperties<T>(T p1, T p2)
            where T : IDeviceProperty
        {
            DeviceProperty r1 = p1 as DeviceProperty;
            DeviceProperty r2 = p2 as DeviceProperty;

            if (r1 == null || r2 == null)
            {
                return string.Compare(p1.DisplayName, p2.DisplayName, StringComparison.CurrentCultureIgnoreCase);
            }

            int sortOrder1 = r1.SortOrder ?? 0;
            int sortOrder2 = r2.SortOrder ?? 0;

            if (sortOrder1 == sortOrder2)
            {
                return string.Compare(p1.DisplayName, p2.DisplayName, StringComparison.CurrentCultureIgnoreCase);
            }

            return sortOrder1.CompareTo(sortOrder2);
        }

        /// <summary>
        /// Displays the value in display units.
        /// </summary>
        /// <value>The display value.</value>
        public string DisplayValue
        {
            get
            {
                return DevicePropertyFormatter.GetConvertedValueAsStringInDisplayUnits(this);
            }
        }

        /// <summary>
        /// Displays the units as a shorthand string.
        /// </summary>
        /// <value>The display units.</value>
        public string DisplayUnits
        {
            get { return DevicePropertyFormatter.ConvertToDisplayUnitsShort(this.DevicePropertyUnits); }
        }

        /// <summary>
        /// Supported units for the device property.
        /// </summary>
        public DevicePropertyUnits DevicePropertyUnits { get; internal set; }

        /// <summary>
        /// Gets the name to be displayed to the user.
        /// </summary>
        /// <value>The name of the display.</value>
        public string DisplayName { get; internal set; }

        /// <summary>
        /// Gets a description of what the property does.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; internal set; }

        /// <summary>
        /// Gets the property value formatter.
        /// </summary>
        /// <value>The formatter.</value>
        public IDevicePropertyValueFormatter Formatter { get; }

        /// <summary>
        ///     Gets the name of the property for code access.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the poll throttle.
        /// </summary>
        /// <value>The poll throttle.</value>
        public int PollThrottle
        {
            get
            {
                return Poller != null ? Poller.Throttle : 0;
            }

            set
            {
                if (Poller != null)
                {
                    Poller.Throttle = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the property value validator.
        /// </summary>
        /// <value>The validator.</value>
        public DevicePropertyValueValidator Validator { get; internal set; }

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value stored by the latest query operation.</value>
        public object Value
        {
            get
            {
                return _value;
            }
        }

        /// <summary>
        /// Sends a command to the device to query for the property value.
        /// </summary>
        public virtual IDeviceCommandResult QueryPropertyValue()
        {
            if (QueryFunc == null)
            {
                NotifyValueReceived(false, null);
                return null;
            }

            return QueryFunc?.Invoke();
        }

        /// <summary>
        /// Queries the asynchronously.
        /// </summary>
        /// <returns>Task&lt;IDeviceCommandResult&gt;.</returns>
        public Task<IDeviceCommandResult> QueryAsync()
        {
            return Task.Run(() =>
                       {
                           var result = QueryPropertyValue();
                           CommandHandler.WaitOnResult(result, false, 5000);
                           return result;
                       });
        }

        /// <summary>
        /// Registers a completely different property to be a dependency
        /// </summary>
        /// <param name="dependency">The dependency.</param>
        /// <exception cref="System.ArgumentNullException">dependency</exception>
        public void RegisterDependency(IDeviceProperty dependency)
        {
            if (dependency == null)
            {
                throw new ArgumentNullException("dependency");
            }

            _dependencies.Add(dependency);
            _lastDependencySort = -1;
        }

        /// <summary>
        /// Unregisters the dependency.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <exception cref="System.ArgumentNullException">propertyName</exception>
        public void UnregisterDependency(string propertyName)
        {
            if (string.IsNullOrEmpty(propertyName))
            {
                throw new ArgumentNullException("propertyName");
            }

            _dependencies.RemoveAll(p => p.Name == propertyName);
        }

        /// <summary>
        ///     Gets the numeric value with units.
        /// </summary>
        /// <value>The numeric value with units.</value>
        public UnitValue UnitValue
        {
            get { return new UnitValue(Value, DevicePropertyUnits.DefaultUnit); }
        }

        /// <summary>
        /// Gets the default property value.
        /// </summary>
        /// <value>The default value.</value>
        public object DefaultValue { get; protected set; }

        /// <summary>
        /// Gets or sets the sort order of the properties.
        /// </summary>
        public int? SortOrder { get; set; }

        /// <summary>
        /// Queued if a property failed to set.
        /// </summary>
        public event EventHandler SettingError;

        /// <summary>
        /// Queued when a device has executed the setting.
        /// </summary>
        public event EventHandler SettingSaved;

        /// <summary>
        ///     Sets the value.
        /// </summary>
        /// <param name="value">The value.</param>
        public void SetValue(object value)
        {
            SetValue(value, false);
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="isDiagnostic">if set to <c>true</c> the value is set as a measured value.</param>
        public virtual void SetValue(object value, bool isDiagnostic)
        {
            if (Validator != null)
            {
                Validator.Validate(value);
                value = Validator.ConvertType(value);
            }

            Coerced = false;

            var previous = _value;

            _value = value;

            NotifyValueReceived(isDiagnostic, previous);
        }

        /// <summary>
        /// Called when [container set].
        /// </summary>
        /// <param name="owner">The owner.</param>
        protected virtual void OnContainerSet(ComponentContainer owner)
        {
        }

        /// <summary>
        /// Implements the == operator.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(DeviceProperty left, DeviceProperty right)
        {
            return Equals(left, right);
        }

        /// <summary>
        /// Implements the != operator.
        /// </summary>
        /// <param name="left">The left.</param>
        /// <param name="right">The right.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(DeviceProperty left, DeviceProperty right)
        {
            return !Equals(left, right);
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != typeof(DeviceProperty)) return false;
            return Equals((DeviceProperty)obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
        public override int GetHashCode()
        {
            unchecked
            {
                return ((Container != null ? Container.GetHashCode() : 0) * 397) ^ (Name != null ? Name.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// Sets the value with coercion if the initial set fails.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="diagnostic">if set to <c>true</c> [diagnostic].</param>
        protected void SetValueWithCoercion(object value, bool diagnostic)
        {
            bool coerced = false;
            CoercePropertyValueEventArgs coercionArgs = new CoercePropertyValueEventArgs(this, value);

            if (value == null && Validator.ValueType.IsValueType)
            {
                coerced = true;
                RaisePreviewCoercion(coercionArgs);
                value = coercionArgs.Handled ? coercionArgs.NewValue : DefaultValue;
            }

            try
            {
                SetValue(value, diagnostic);
            }
            catch (Exception)
            {
                RaisePreviewCoercion(coercionArgs);
                coerced = true;
                try
                {
                    if (coercionArgs.Handled)
                    {
                        SetValue(coercionArgs.NewValue, diagnostic);
                        return;
                    }

                    var newValue = Validator.Coerce(value);
                    SetValue(newValue, diagnostic);
                }
                catch
                {
                    try
                    {
                        SetValue(this.Formatter.GetValueFromString(this.Formatter.GetValueAsString(value, DevicePropertyFormatter.DisplayUnits)), diagnostic);
                    }
                    catch
                    {
                        SetValue(DefaultValue, diagnostic);
                    }
                }
            }
            finally
            {
                Coerced = coerced;
                RawValue = coercionArgs.RawValue;
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="DeviceProperty" /> is equal to this instance.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns><c>true</c> if the specified <see cref="DeviceProperty" /> is equal to this instance; otherwise, <c>false</c>.</returns>
        public bool Equals(DeviceProperty other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return Equals(other.Container, Container) && Equals(other.Name, Name);
        }

        /// <summary>
        /// Raises the query error.
        /// </summary>
        /// <param name="exception">The exception.</param>
        protected internal virtual void RaiseQueryError(Exception exception)
        {
            QueryError?.Invoke(this, new ExceptionEventArgs(exception.Message, exception));
        }

        /// <summary>
        /// Raises the setting error.
        /// </summary>
        protected internal virtual void RaiseSettingError()
        {
            SettingError?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the setting saved.
        /// </summary>
        protected internal virtual void RaiseSettingSaved()
        {
            SettingSaved?.Invoke(this, EventArgs.Empty);
        }

        internal void SetDiagnosticValue(object value)
        {
            SetValue(value, true);
        }

        /// <summary>
        /// Raises the value received event.
        /// </summary>
        private void NotifyValueReceived(bool diagnostic, object previous)
        {
            if (ValueReceived != null)
            {
                var eventArgs = new DevicePropertyValueReceivedEventArgs(_value, diagnostic, previous);

                foreach (var dependency in Dependencies)
                {
                    if (dependency == null)
                    {
                        continue;
                    }

                    if (eventArgs.DependencyValues.ContainsKey(dependency.Name))
                    {
                        eventArgs.DependencyValues[dependency.Name] = dependency.Value;
                        continue;
                    }

                    eventArgs.DependencyValues.Add(dependency.Name, dependency.Value);
                }

                ValueReceived(this, eventArgs);
            }
        }

        private void SetDefaultValue()
        {
            _value = Validator.ValueType.IsValueType ? Activator.CreateInstance(Validator.ValueType) : null;
        }

        public static IDeviceProperty CloneProperty(IDeviceProperty toClone, string name, string displayName)
        {
            return new DeviceProperty(name, displayName, null, toClone.Validator, toClone.Formatter, toClone.DevicePropertyUnits);
        }

        public void SetDefault(object defaultValue)
        {
            DefaultValue = defaultValue;
        }

        /// <summary>
        /// Occurs before a coercion takes place and allows observers to handle the event instead of using the default coercion.
        /// </summary>
        public event EventHandler<CoercePropertyValueEventArgs> PreviewCoercion;

        /// <summary>
        /// Raises the preview coercion event.
        /// </summary>
        /// <param name="e">The <see cref="CoercePropertyValueEventArgs"/> instance containing the event data.</param>
        protected virtual void RaisePreviewCoercion(CoercePropertyValueEventArgs e)
        {
            PreviewCoercion?.Invoke(this, e);
        }

        /// <summary>
        /// Tries the set value and returns if there was a problem.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="coerce">if set to <c>true</c> [coerce].</param>
        /// <param name="diagnostic">if set to <c>true</c> [diagnostic].</param>
        /// <returns><c>true</c> if the value was set successfully.</returns>
        public bool TrySetValue(object value, bool coerce, bool diagnostic = false)
        {
            try
            {
                SetValue(value, diagnostic);
                return true;
            }
            catch (PropertyValueValidationException)
            {
                if (coerce)
                {
                    SetValueWithCoercion(value, diagnostic);
                }
                else
                {
                    RaiseSettingError();
                }
            }

            RawValue = value;
            return false;
        }

        /// <summary>
        /// What was raw value before coercion took place.
        /// </summary>
        protected internal object RawValue { get; private set; }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            return DisplayName + ":" + DisplayValue + " " + DisplayUnits;
        }
    }
}
