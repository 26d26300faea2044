/*
 * Presents an existing device property under an optional alternate name, display name and value,
 * while passing every other member through to it. Each override falls back to the wrapped property
 * when its constructor argument is null, so a wrapper built with only the property behaves like
 * that property. Event subscriptions, queries and dependency registration go straight to the
 * wrapped instance, so handlers are attached to that property itself and changes made through the
 * wrapper affect it.
 */
namespace ELBELIA.Devices.DeviceProperties
{
    using System;
    using System.Collections.ObjectModel;

    using SELVEREN.Common.Units;

    internal class DependencyWrapper : IDeviceProperty
    {
        private readonly IDeviceProperty _property;
        private readonly string _name;
        private readonly string _displayName;
        /// <summary>
        /// A fixed override that never changes after construction; a null override cannot hide the
        /// wrapped value.
        /// </summary>
        private readonly object _value;

        /// <summary>
        /// The property is stored without a null check, so a null argument fails only when a member
        /// is first used.
        /// </summary>
        public DependencyWrapper(IDeviceProperty property, string name = null, string displayName = null, object value = null)
        {
            _property = property;
            _name = name;
            _displayName = displayName;
            _value = value;
        }

        protected IDeviceProperty Property
        {
            get
            {
                return _property;
            }
        }

        public bool Advanced
        {
            get
            {
                return _property.Advanced;
            }
        }

        public Collection<IDeviceProperty> Dependencies
        {
            get
            {
                // Returns the wrapped property's dependencies; registering through the wrapper
                // changes that same set.
                return _property.Dependencies;
            }
        }

        public string Description
        {
            get
            {
                return _property.Description;
            }
        }

        public DevicePropertyUnits DevicePropertyUnits
        {
            get
            {
                return _property.DevicePropertyUnits;
            }
        }

        public string DisplayName
        {
            get
            {
                // Name, DisplayName and Value each use ??, so an override is used only when it was
                // supplied.
                return _displayName ?? _property.DisplayName;
            }
        }

        public IDevicePropertyValueFormatter Formatter
        {
            get
            {
                return _property.Formatter;
            }
        }

        public string Name
        {
            get
            {
                return _name ?? _property.Name;
            }
        }

        /// <summary>
        /// Handlers are subscribed on the wrapped property, so the same delegate can be removed
        /// through either the wrapper or the property.
        /// </summary>
        public event EventHandler<ExceptionEventArgs> QueryError
        {
            add
            {
                _property.QueryError += value;
            }

            remove
            {
                _property.QueryError -= value;
            }
        }

        public object DefaultValue
        {
            get
            {
                return _property.DefaultValue;
            }
        }

        public IDeviceCommandResult QueryPropertyValue()
        {
            return _property.QueryPropertyValue();
        }

        public void RegisterDependency(IDeviceProperty dependency)
        {
            _property.RegisterDependency(dependency);
        }

        public void UnregisterDependency(string propertyName)
        {
            _property.UnregisterDependency(propertyName);
        }

        public UnitValue UnitValue
        {
            get
            {
                // Comes from the wrapped property, so it ignores any Value override given to the
                // wrapper.
                return _property.UnitValue;
            }
        }

        public DevicePropertyValueValidator Validator
        {
            get
            {
                return _property.Validator;
            }
        }

        public object Value
        {
            get
            {
                // When an override was given, this value stays the same while queries keep
                // updating the wrapped property's value.
                return _value ?? _property.Value;
            }
        }

        public event EventHandler<DevicePropertyValueReceivedEventArgs> ValueReceived
        {
            add
            {
                _property.ValueReceived += value;
            }

            remove
            {
                _property.ValueReceived -= value;
            }
        }
    }
}
