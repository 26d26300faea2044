using System;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices
{
    /// <summary>
    /// Base abstraction for all devices attached to the system.
    /// </summary>
    public abstract class DeviceModule : ComponentContainer, IDeviceModule
    {
        private readonly IDeviceLogger _logger;

        private bool _diagnosticsLocked;

        protected DeviceModule() : this(new DeviceDebugLogger())
        {
        }

        protected DeviceModule(IDeviceLogger logger) : base(logger)
        {
            if (logger == null) throw new ArgumentNullException("logger");
            _logger = logger;
        }

        public abstract string ModuleName { get; }

        /// <summary>
        /// Locks diagnostic output regardless of the <see cref="EnableDiagnostics"/> and <see cref="DisableDiagnostics"/> call state.
        /// </summary>
        internal void LockDiagnostics()
        {
            lock (DiagnosticsGate)
            {
                _diagnosticsLocked = true;
            }
        }

        internal void UnlockDiagnostics()
        {
            lock (DiagnosticsGate)
            {
                _diagnosticsLocked = false;
            }
        }

        /// <summary>
        /// Enables diagnostics unless they are locked.
        /// </summary>
        public override void EnableDiagnostics()
        {
            lock (DiagnosticsGate)
            {
                if (_diagnosticsLocked) return;
                base.EnableDiagnostics();
            }
        }

        /// <summary>
        /// Disables diagnostics unless they are locked.
        /// </summary>
        /// <remarks>Calling <see cref="DisableDiagnostics"/> with no <see cref="EnableDiagnostics"/> calls
        /// is fine.</remarks>
        public override void DisableDiagnostics()
        {
            lock (DiagnosticsGate)
            {
                if (_diagnosticsLocked) return;
                base.DisableDiagnostics();
            }
        }

        public virtual bool IsEnabled { get; protected set; }

        public IDeviceLogger Logger { get { return _logger; } }

        /// <summary>
        /// Disposes of this component.  Calls the overridable <see cref="Dispose(Boolean)"/> method with
        /// true.
        /// </summary>
        public void Dispose()
        {
            IsDisposed = true;
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes of this component.
        /// </summary>
        /// <remarks>This is implemented as part of the <see cref="IDisposable"/> pattern.</remarks>
        /// <param name="disposing">True when called from <see cref="Dispose()"/>.</param>
        protected virtual void Dispose(bool disposing)
        {
            IsDisposed = true;
        }

        public bool IsDisposed { get; protected set; }

        #region Device Properties
        protected DeviceSetting<T> RegisterSetting<T>(string name,
            string displayName = null,
            string description = null,
            DevicePropertyGrouping propertyGroup = null,
            Func<IDeviceCommandResult> queryFunc = null,
            Func<IDeviceCommandResult> storeFunc = null,
            bool advanced = false,
            DevicePropertyValueValidator validator = null,
            IDevicePropertyValueFormatter formatter = null,
            DevicePropertyUnits units = null,
            T defaultValue = default(T))
        {
            if (displayName == null) displayName = name;

            // create the setting
            var setting = new DeviceSetting<T>(name, displayName, description, propertyGroup,
                queryFunc,
                storeFunc, advanced, validator, formatter, units, defaultValue);

            // if no query function was provided, then by default try to get the info from the device.
            if (setting.QueryFunc == null)
            {
                setting.QueryFunc = () => Query(setting);
            }

            // if no store function was provided, then by default store the value to the device.
            if (storeFunc == null)
            {
                setting.SetStoreFunction(() => Store(setting));
            }

            return RegisterProperty(setting);
        }

        /// <summary>
        /// Store the provided setting's value to the device hardware
        /// </summary>
        /// <param name="setting">The setting to store.</param>
        /// <returns></returns>
        protected virtual IDeviceCommandResult Store(DeviceProperty setting)
        {
            var result = new DeviceCommandResult();
            result.Complete(true);
            return result;
        }

        /// <summary>
        /// Query the value for the provided setting from the device hardware
        /// </summary>
        /// <param name="setting">The setting to query.</param>
        /// <returns></returns>
        protected virtual IDeviceCommandResult Query(DeviceProperty setting)
        {
            var result = new DeviceCommandResult();
            result.Complete(true);
            return result;
        }
        #endregion
    }
}
