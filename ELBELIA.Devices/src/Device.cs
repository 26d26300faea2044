using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices
{
    public abstract class Device : DeviceModule, IDevice
    {
        private readonly List<DeviceModule> _modules;

        protected Device(IDeviceLogger deviceLogger) : base(deviceLogger)
        {
            if (deviceLogger == null)
            {
                throw new ArgumentNullException(nameof(deviceLogger));
            }

            _modules = new List<DeviceModule>();
        }

        public event EventHandler<DisabledEventArgs> Disabled;

        public event EventHandler<CancelEventArgs> Disabling;

        public event EventHandler<EnabledEventArgs> Enabled;

        public event EventHandler<CancelEventArgs> Enabling;

        public event EventHandler<ErrorEventArgs> ErrorOccurred;

        public event EventHandler<HaltedEventArgs> Halted;

        public event EventHandler Resumed;

        public event EventHandler<WarningEventArgs> WarningOccurred;

        /// <summary>
        ///     Gets the name of the device.
        /// </summary>
        /// <value>The name.</value>
        public abstract string Name { get; }

        /// <summary>
        ///     Gets the version of the device.
        /// </summary>
        /// <value>The version.</value>
        public abstract string Version { get; }

        /// <summary>
        ///     Gets or sets a value indicating whether the use of the emulator should be enabled or not.
        /// </summary>
        /// <value>The value to emmulate devices if a value indicating whether the should be used or not.</value>
        /// <remarks>
        ///     <para>
        ///         When this property is set to <c>false</c>, an actual, physical device is required for the device
        ///         editor to function properly.
        ///         When this property is set to <c>true</c>, a virtual device is used in place of the physical device.
        ///     </para>
        /// </remarks>
        /// <seealso cref="VirtualDevice" />
        public virtual bool EnableEmulator { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether a device supports emulation.
        /// </summary>
        /// <value><c>true</c> if the device supports emulation; otherwise, <c>false</c>.</value>
        public bool SupportsEmulation { get; protected set; }

        public override ReadOnlyCollection<IDataSourceProperty> DataSources
        {
            get
            {
                var list = new List<IDataSourceProperty>();
                list.AddRange(base.DataSources);
                foreach (var module in GetPropertyModules())
                {
                    list.AddRange(module.DataSources);
                }
                return list.AsReadOnly();
            }
        }

        public override void RefreshSettings()
        {
            foreach (var module in _modules.Where(m => m.IsEnabled))
            {
                module.RefreshSettings();
            }
        }

        /// <summary>
        ///     Gets or sets the amount of time, in milliseconds, to wait during pull operations.
        /// </summary>
        /// <value>The amount of time in milliseconds.</value>
        public override int SettingsRefreshTimeout
        {
            get { return base.SettingsRefreshTimeout; }
            set
            {
                foreach (var m in _modules)
                {
                    m.SettingsRefreshTimeout = value;
                }

                base.SettingsRefreshTimeout = value;
            }
        }

        /// <summary>
        ///     Gets the description provider.
        /// </summary>
        /// <value>The description provider.</value>
        public override IDescriptionProvider DescriptionProvider => null;

        /// <value>The diagnostic logger.</value>
        public override IDiagnosticLogger DiagnosticLogger
        {
            get { return base.DiagnosticLogger; }
            set
            {
                foreach (var module in DeviceModules)
                {
                    module.DiagnosticLogger = value;
                }
                base.DiagnosticLogger = value;
            }
        }

        /// <summary>
        ///     Gets the diagnostics.
        /// </summary>
        /// <value>The diagnostics.</value>
        public override IList<CategorizedPropertyContainer<IDeviceDiagnostic>> Diagnostics
        {
            get
            {
                var categories = new List<CategorizedPropertyContainer<IDeviceDiagnostic>>();
                categories.Combine(
                    new List<CategorizedPropertyContainer<IDeviceDiagnostic>>(base.Diagnostics));
                foreach (var module in GetPropertyModules())
                {
                    categories.Combine(
                        new List<CategorizedPropertyContainer<IDeviceDiagnostic>>(module.Diagnostics));
                }
                return categories;
            }
        }

        public override string DisplayName => Name;

        /// <summary>
        ///     Gets the info.
        /// </summary>
        /// <value>The info.</value>
        public override IList<CategorizedPropertyContainer<IDeviceProperty>> Info
        {
            get
            {
                var categories = new List<CategorizedPropertyContainer<IDeviceProperty>>();
                categories.Combine(new List<CategorizedPropertyContainer<IDeviceProperty>>(base.Info));
                foreach (var module in GetPropertyModules())
                {
                    categories.Combine(new List<CategorizedPropertyContainer<IDeviceProperty>>(module.Info));
                }
                return categories;
            }
        }

        public override string ModuleName => Name;

        /// <summary>
        ///     Gets the settings.
        /// </summary>
        /// <value>The settings.</value>
        public override IList<CategorizedPropertyContainer<IDeviceSetting>> Settings
        {
            get
            {
                var categories = base.Settings.Select(
                    item => new CategorizedPropertyContainer<IDeviceSetting>(item)).ToList();
                foreach (var module in GetPropertyModules())
                {
                    categories.Combine(new List<CategorizedPropertyContainer<IDeviceSetting>>(module.Settings));
                }
                return categories;
            }
        }

        /// <summary>
        ///     Gets the device modules.
        /// </summary>
        /// <value>The device modules.</value>
        public virtual ReadOnlyCollection<IDeviceModule> DeviceModules
        {
            get { return new ReadOnlyCollection<IDeviceModule>(_modules.Cast<IDeviceModule>().ToList()); }
        }

        /// <summary>
        ///     Gets the cycle data.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <param name="observer">The observer.</param>
        /// <param name="currentCycle">The current cycle.</param>
        /// <returns>CycleValue.</returns>
        public virtual CycleValue GetCycleValue(IDataSourceProperty dataSource, int observer, int currentCycle)
        {
            var dependencies = dataSource.Dependencies.ToDictionary(dependency => dependency, dependency => dependency.Value);
            return new CycleValue(dataSource.Value, dataSource.DevicePropertyUnits, dependencies);
        }

        /// <summary>
        ///     Gets the cycle data.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <param name="observer">The observer.</param>
        /// <param name="currentCycle">The current cycle.</param>
        /// <param name="range"></param>
        /// <param name="row"></param>
        /// <returns>CycleValue.</returns>
        public virtual CycleValue GetCycleValue(IDataSourceProperty dataSource, int observer, int currentCycle, int range, int row)
        {
            return GetCycleValue(dataSource, observer, currentCycle);
        }

        /// <summary>
        ///     Gets the plotting data.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <param name="observer">The observer.</param>
        /// <param name="completedCycles">The cycles.</param>
        /// <returns>PlottingData.</returns>
        public virtual PlotValue GetPlotValue(IDataSourceProperty dataSource, int observer, int completedCycles)
        {
            return new PlotValue(dataSource.Value, dataSource.DevicePropertyUnits);
        }

        /// <summary>
        ///     Gets the plotting data.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        /// <param name="observer">The observer.</param>
        /// <param name="completedCycles">The cycles.</param>
        /// <param name="range"></param>
        /// <param name="row"></param>
        /// <returns>PlottingData.</returns>
        public virtual PlotValue GetPlotValue(IDataSourceProperty dataSource, int observer, int completedCycles, int range, int row)
        {
            return GetPlotValue(dataSource, observer, completedCycles);
        }

        public override int DiagnosticsWaitTimeout
        {
            get
            {
                return base.DiagnosticsWaitTimeout;
            }
            set
            {
                base.DiagnosticsWaitTimeout = value;
                if (_modules != null && _modules.Count > 0)
                {
                    foreach (var m in _modules)
                    {
                        m.DiagnosticsWaitTimeout = value;
                    }
                }
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether the next refresh of the settings should be skipped.
        /// </summary>
        /// <value><c>true</c> if next refresh of the settings should be skipped; otherwise, <c>false</c>.</value>
        public virtual bool SkipSettingsRefresh { get; set; }

        /// <summary>
        ///     Disables the diagnostics.
        /// </summary>
        public override void DisableDiagnostics()
        {
            // This method needs to handle shutting down diagnostics on the device and all device modules.  All devices and
            // device modules need to raise the appropriate events specifying that diagnostics have been disabled.  Since
            // all device modules external states (Settings, Diagnostics, DataSources) are persisted, we don't need to
            // attempt to hold onto references to any device modules.
            WaitHandle[] waitHandles;
            var signaled = false;
            var wasEnabled = IsDiagnosticsEnabled;
            lock (DiagnosticsGate)
            {
                if (wasEnabled && !IsDiagnosticsEnabled)
                {
                    Logger.Debug("Diagnostics was already disabled by another thread.");
                    return;
                }

                Logger.Info("Disabling diagnostics.");
                var modules = GetPropertyModules().ToList();
                Logger.DebugFormatted("Turning off pollers for {0} device.", ModuleName);
                DisablePollers();

                foreach (var module in modules)
                {
                    Logger.DebugFormatted("Turning off pollers for {0} module.", module.ModuleName);
                    module.DisableDiagnostics();
                }

                waitHandles = modules
                    .SelectMany(m => m.Pollers.Select(p => p.WaitHandle))
                    .ToArray();

                if (waitHandles.Length > 0)
                {
                    Logger.Info("Waiting for pollers to finish.");
                    Task.Factory.StartNew(() =>
                        signaled = WaitHandle.WaitAll(waitHandles, DiagnosticsWaitTimeout == 0 ? Timeout.Infinite : DiagnosticsWaitTimeout),
                        CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).Wait();

                    if (!signaled)
                    {
                        Logger.Info("Timeout waiting for diagnostic pollers to finish.");
                        if (Logger.IsDebugEnabled)
                        {
                            foreach (var waitHandle in waitHandles)
                            {
                                foreach (var module in modules)
                                {
                                    foreach (var poller in module.Pollers)
                                    {
                                        if (waitHandle == poller.WaitHandle && poller.PollerActive)
                                        {
                                            Logger.WarnFormatted("{0} modules {1} poller failed to finish", module.ModuleName, poller.Name);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        HandleDiagnosticDisableTimeout();
                    }
                    else
                    {
                        Logger.Debug("Diagnostic pollers completed successfully");
                    }
                }

                IsDiagnosticsEnabled = false;
                foreach (var deviceModule in modules)
                {
                    deviceModule.IsDiagnosticsEnabled = false;
                }
                Logger.Info("Diagnostics disabled.");
                RaiseDiagnosticsDisabled();
            }
        }

        /// <summary>
        ///     Enables the diagnostics.
        /// </summary>
        public override void EnableDiagnostics()
        {
            lock (DiagnosticsGate)
            {
                Logger.Info("Enabling diagnostics.");
                Logger.InfoFormatted("Turning on pollers for {0} device.", ModuleName);
                var modules = GetPropertyModules();
                EnablePollers();
                foreach (var module in modules)
                {
                    Logger.DebugFormatted("Turning on pollers for {0} device.", module.ModuleName);
                    module.EnableDiagnostics();
                }
                IsDiagnosticsEnabled = true;
                Logger.Info("Diagnostics enabled.");
                RaiseDiagnosticsEnabled();
            }
        }

        protected internal override void RaiseDiagnosticsDisabled()
        {
            base.RaiseDiagnosticsDisabled();
            foreach (var module in GetPropertyModules())
            {
                module.RaiseDiagnosticsDisabled();
            }
        }

        protected internal override void RaiseDiagnosticsEnabled()
        {
            base.RaiseDiagnosticsEnabled();
            foreach (var module in GetPropertyModules())
            {
                module.RaiseDiagnosticsEnabled();
            }
        }

        /// <summary>
        ///     Saves the device settings to the configuration file.
        /// </summary>
        /// <exception cref="DeviceOperationException">
        ///     This exception is thrown when there was an error writing the property
        ///     to the driver or saving the configuration.
        /// </exception>
        /// <remarks>
        ///     <para>
        ///         While the device module will save the configuration file, the developer
        ///         does not need to call <c>Configuration.Save()</c> before calling this method.
        ///         Attempts to save the configuration file to disk <b>before</b> calling this
        ///         method may result in an <c>ConfigurationErrorsException</c> thrown.
        ///     </para>
        /// </remarks>
        public override void SaveSettings()
        {
            if (IsEnabled)
            {
                foreach (var module in GetPropertyModules())
                {
                    module.SaveSettings();
                }
            }
            RaiseSettingsSaved();
        }

        #region Device methods

        public void Disable()
        {
            Disable(true);
        }

        public void Disable(bool raiseDisableEvents)
        {
            var args = new CancelEventArgs();
            if (raiseDisableEvents)
            {
                RaiseDisabling(args);
                if (args.Cancel)
                {
                    return;
                }
            }

            DisableDiagnostics();
            DisableDevice();
            IsEnabled = false;
            if (raiseDisableEvents)
            {
                RaiseDeviceDisabled(new DisabledEventArgs(this, string.Empty, false, false));
            }
        }

        public void Enable()
        {
            var stopWatch = Stopwatch.StartNew();
            DiagnosticLogger?.WriteHeader();

            var args = new CancelEventArgs();
            RaiseEnabling(args);
            if (args.Cancel)
            {
                return;
            }

            IsEnabled = EnableDevice();
            if (!IsEnabled)
            {
                Logger.Warn("Device did not enable after enable device call");
                return;
            }

            try
            {
                var oldSkipSettingsRefresh = SkipSettingsRefresh;
                if (!SkipSettingsRefresh)
                {
                    RefreshSettings();
                }
                OverrideSettings();
                SkipSettingsRefresh = oldSkipSettingsRefresh;
                RaiseDeviceEnabled(new EnabledEventArgs(this, false));
                SkipSettingsRefresh = false;
            }
            catch (Exception e)
            {
                Logger.Error(e.Message, e);
                if (e.GetType() != typeof(Firmware.FirmwareUpdateRequiredException) &&
                    (e.InnerException?.GetType() != typeof(Firmware.FirmwareUpdateRequiredException)))
                {
                    Disable();
                }
                throw;
            }
            finally
            {
                Logger.Info($"Enable {Name} took {stopWatch.ElapsedMilliseconds} ms");
            }
        }

        #endregion

        #region Overridable methods

        /// <summary>
        ///     Override this method to implement device disable actions
        /// </summary>
        protected abstract void DisableDevice();
        /// <summary>
        ///     Override this method to implement device enable actions.
        /// </summary>
        /// <returns><c>true</c> if the device is enabled.</returns>
        protected abstract bool EnableDevice();

        protected virtual void OverrideSettings()
        {
        }

        #endregion

        #region Raise event methods.

        protected internal virtual void RaiseDeviceDisabled(DisabledEventArgs args)
        {
            IsEnabled = false;
            Disabled?.Invoke(this, args);
        }

        protected internal virtual void RaiseDeviceEnabled(EnabledEventArgs args)
        {
            IsEnabled = true;
            Enabled?.Invoke(this, args);
        }

        protected internal virtual void RaiseDisabling(CancelEventArgs args)
        {
            Disabling?.Invoke(this, args);
        }

        protected internal virtual void RaiseEnabling(CancelEventArgs args)
        {
            Enabling?.Invoke(this, args);
        }

        protected internal void RaiseErrorOccurred(string message, Exception exception)
        {
            RaiseErrorOccurred(new ErrorEventArgs(message, exception));
        }

        protected internal virtual void RaiseErrorOccurred(ErrorEventArgs e)
        {
            if (IsDisposed)
            {
                Logger.Error("Error occurred after device disposed", e.Exception);
                return;
            }
            Logger.Debug("Raising ErrorOccurred event: " + (e.Caption ?? e.Message));
            ErrorOccurred?.Invoke(this, e);
        }

        protected virtual void RaiseHalted(HaltedEventArgs args)
        {
            Halted?.Invoke(this, args);
        }

        protected virtual void RaiseResumed()
        {
            Resumed?.Invoke(this, EventArgs.Empty);
        }

        protected internal virtual void RaiseWarningOccurred(WarningEventArgs args)
        {
            WarningOccurred?.Invoke(this, args);
        }

        #endregion

        /// <summary>
        ///     Removes the module.
        /// </summary>
        /// <param name="deviceModule">The device module.</param>
        protected virtual void RemoveModule(DeviceModule deviceModule)
        {
            lock (DiagnosticsGate)
            {
                if (_modules.Contains(deviceModule))
                {
                    _modules.Remove(deviceModule);
                    deviceModule.SettingsChanged -= WhenModuleSettingsChange;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (IsEnabled)
                {
                    Disable();
                }

                foreach (var module in DeviceModules)
                {
                    module.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        #region module manipulation

        public void AddModule(DeviceModule deviceModule)
        {
            lock (DiagnosticsGate)
            {
                _modules.Add(deviceModule);
                deviceModule.DiagnosticsWaitTimeout = DiagnosticsWaitTimeout;
                deviceModule.SettingsChanged += WhenModuleSettingsChange;
            }
            OnAddModule(deviceModule);
            if (deviceModule.Settings.Count > 0)
            {
                RaiseSettingsChanged();
            }
        }

        protected virtual void WhenModuleSettingsChange(object sender, EventArgs e)
        {
            RaiseSettingsChanged();
        }

        protected virtual void OnAddModule(DeviceModule module)
        {
        }

        private IEnumerable<DeviceModule> GetPropertyModules()
        {
            return IsEnabled ? _modules.Where(m => m.IsEnabled) : _modules;
        }

        #endregion
    }
}
