namespace ELBELIA.Devices
{
    #region Namespaces

    #region Microsoft

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Linq;
    using System.Threading;

    #endregion Microsoft

    #region ELBELIA Devices

    using ELBELIA.Devices.DeviceProperties;
    using ELBELIA.Devices.Scripting;
    using Properties;

    #endregion  ELBELIA Devices



    #endregion

    /// <summary>
    ///     The collector used to plot device scripts.
    /// </summary>
    public abstract class PlotCollector : ScriptedDevice, IAdvancedPlotCollector
    {
        #region Protected Fields

        /// <summary>
        ///     A variable used to keep track of during which cycle observers can be started.
        /// </summary>
        public const int VariableObservers = -1;

        #endregion Protected Fields

        #region Private Fields

        /// <summary>
        ///     The attached devices.
        /// </summary>
        private readonly List<IPlotCollectorAttachment> _attachedDevices;
        /// <summary>
        ///     The wait handles of attached data processing.
        /// </summary>
        private readonly List<ManualResetEvent> _attachedDataProcessingHandles = new List<ManualResetEvent>();
        /// <summary>
        ///     Whether collection is enabled.
        /// </summary>
        private bool _collectionEnabled;

        /// <summary>
        ///     The collection mode.
        /// </summary>
        private CollectionMode _collectionMode;

        /// <summary>
        ///     The current observer being plotted.
        /// </summary>
        private int _currentObserver;

        private readonly object _locker = new object();
        private readonly Dictionary<int, int> _observerCycleCountMap = new Dictionary<int, int>();
        /// <summary>
        ///     Whether a countdown has started.
        /// </summary>
        private bool _countdownStarted;
        private IWaitHandle _attachedDataWaitHandle;
        private string _collectionHaltedMessage = "Collection mode halted";
        private bool _isDeveloperModeActive;
        #endregion Private Fields

        #region Protected Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="PlotCollector" /> class.
        /// </summary>
        /// <param name="scriptRunner">
        ///     The script runner to run sourceGroup with.
        /// </param>
        /// <param name="deviceLogger">
        ///     The logger for this device.
        /// </param>
        protected PlotCollector(IDeviceScriptRunner scriptRunner, IDeviceLogger deviceLogger)
            : base(scriptRunner, deviceLogger)
        {
            _attachedDevices = new List<IPlotCollectorAttachment>();
            scriptRunner.CycleScriptStarting += OnCycleScriptStarted;
            scriptRunner.CycleScriptCompleted += WhenCycleScriptCompletes;
            scriptRunner.AddVariable(new ScriptVariable("device", this));
            scriptRunner.AddVariable(new ScriptVariable("logger", deviceLogger));
            _currentObserver = 1;
        }

        #endregion Protected Constructors

        #region Public Events
        /// <summary>
        ///     Raised when the true enabled status of the device changes.
        /// </summary>
        public event EventHandler<CollectionEnabledChangedArgs> CollectionEnabledChanged;

        /// <summary>
        ///     Raised when the collection mode for the device changes.
        /// </summary>
        public event EventHandler CollectionModeChanged;

        /// <summary>
        ///     Raised when the device switches to a new observer.
        /// </summary>
        public event EventHandler CurrentObserverChanged;

        /// <summary>
        ///     Raised when the device has finished cycling in collection mode.
        /// </summary>
        public event EventHandler<CollectionEventArgs> CycleCompleted;

        /// <summary>
        ///     Raised when the device is about to begin cycling in collection mode.
        /// </summary>
        public event EventHandler<CollectionEventArgs> CycleStarted;

        /// <summary>
        ///     Raised when the device is finished plotting data in collection mode.
        /// </summary>
        public event EventHandler<CollectionEventArgs> PlotCompleted;

        /// <summary>
        ///     Raised when the device is about to begin a new plot in collection mode.
        /// </summary>
        public event EventHandler<CollectionEventArgs> PlotStarted;

        /// <summary>
        ///     Raised when the PlotCollector is requesting a new cycle.
        /// </summary>
        public event EventHandler CycleRequested;

        /// <summary>
        ///     Raised just before a countdown timer expires. The handler can cancel the event argument
        ///     to prevent the timer expiration.
        /// </summary>
        /// <remarks>
        ///     By cancelling this argument, this PlotCollector stays in the current cycle.
        /// </remarks>
        public event EventHandler<CancelEventArgs> PreviewCountdownTimerExpired;

        /// <summary>
        ///     Raised just before this PlotCollector starts its countdown timer. The handler can cancel the event argument
        ///     to prevent the countdown timer from starting.
        /// </summary>
        /// <remarks>
        ///     By cancelling this argument, this PlotCollector skips the countdown timer.
        /// </remarks>
        public event EventHandler<CancelEventArgs> PreviewCountdownTimerStarted;

        /// <summary>
        ///     Raised when the collection is halted state has changed.
        /// </summary>
        public event EventHandler CollectionHaltedChanged;

        #endregion Public Events

        #region Public Properties
        /// <summary>
        ///     Gets the wait handle which indicates whether attached data sources have saved data.
        /// </summary>
        public IWaitHandle AttachedDataProcessingHandle
        {
            get { return _attachedDataWaitHandle ?? (_attachedDataWaitHandle = new AggregateWaitHandle(_attachedDataProcessingHandles)); }
        }

        /// <summary>
        ///     Gets a value indicating the collection of attached devices.
        /// </summary>
        public ReadOnlyCollection<IPlotCollectorAttachment> AttachedDevices
        {
            get { return _attachedDevices.AsReadOnly(); }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether collection is enabled.
        /// </summary>
        public bool CollectionEnabled
        {
            get { return _collectionEnabled; }
            private set
            {
                if (_collectionEnabled != value)
                {
                    _collectionEnabled = value;
                    Logger.Info($"Collection mode changed: {value}");
                    CollectionEnabledChanged?.Invoke(this, new CollectionEnabledChangedArgs(!_collectionEnabled, _collectionEnabled));
                }
            }
        }

        /// <summary>
        ///     Gets or sets the collection mode.
        /// </summary>
        public CollectionMode CollectionMode
        {
            get { return _collectionMode; }
            set
            {
                if (_collectionMode == value)
                {
                    return;
                }

                if (!CanCollectInMode(value))
                {
                    throw new InvalidOperationException(Resource.TheCollectionModeIsNotSupported);
                }

                if (CollectionEnabled)
                {
                    throw new InvalidOperationException(Resource.TheCollectionModeCannotBeChangedWhileCollectionIsInProcess);
                }

                _collectionMode = value;
                CollectionModeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        ///     Gets the current observer being plotted.
        /// </summary>
        public int CurrentObserver
        {
            get { return _currentObserver; }
            protected set
            {
                if (_currentObserver == value)
                {
                    return;
                }

                _currentObserver = value;
                OnCurrentObserverChanged();
            }
        }

        /// <summary>
        ///     Gets a value indicating whether attached plot generators are cycling.
        /// </summary>
        public bool IsCycling { get; protected internal set; }

        /// <summary>
        /// Gets a value indicating whether the collection is halted.
        /// </summary>
        public bool IsCollectionHalted { get; protected internal set; }

        /// <summary>
        /// Gets a string with the message for the reason a collection is halted.
        /// </summary>
        public string CollectionHaltedMessage
        {
            get { return _collectionHaltedMessage; }
            protected internal set { _collectionHaltedMessage = value; }
        }

        /// <summary>
        ///     Gets a value indicating whether plot collection is in progress.
        /// </summary>
        public bool IsPlotInProgress { get; protected set; }

        /// <summary>
        ///     Gets a value indicating whether the device supports a countdown.
        /// </summary>
        public abstract bool SupportsCountdown { get; }

        /// <summary>
        ///     Gets a value indicating whether a manual cycle is allowed.
        /// </summary>
        public abstract bool IsManualCycleAllowed { get; }

        /// <summary>
        ///     Gets the total number of observers.
        /// </summary>
        public abstract int TotalObservers { get; }
        #endregion Public Properties

        #region Protected Properties

        /// <summary>
        ///     Gets or sets the current cycle being plotted.
        /// </summary>
        public int CurrentCycle { get; protected set; }

        internal protected Object Locker
        {
            get { return _locker; }
        }

        /// <summary>
        ///     Gets the timer measuring the duration of the current cycle.
        /// </summary>
        protected Stopwatch CycleTimer { get; } = new Stopwatch();

        /// <summary>
        ///     Gets a value indicating whether a countdown has started.
        /// </summary>
        protected bool CountdownStarted
        {
            get { return _countdownStarted; }
        }

        /// <summary>
        ///     When true, this plot collector should not queue flush/plot scripts.
        ///     It should simply execute them.
        /// </summary>
        public virtual bool ForceDisableCycleQueuing { get { return false; } }

        #endregion Protected Properties

        #region Abstract Methods

        /// <summary>
        ///     Determines whether the device can collect in the specified mode.
        /// </summary>
        /// <param name="collectionMode">
        ///     The collection mode.
        /// </param>
        /// <returns>
        ///     Whether collection in the mode is supported.
        /// </returns>
        public abstract bool CanCollectInMode(CollectionMode collectionMode);

        /// <summary>
        ///     Cycles the device in the specified collection mode.
        /// </summary>
        /// <param name="collectionMode">
        ///     The collection mode.
        /// </param>
        protected abstract void Cycle(CollectionMode collectionMode);

        /// <summary>
        ///     Handles the start of a countdown timer in the specified collection mode.
        /// </summary>
        /// <param name="collectionMode">
        ///     The collection mode.
        /// </param>
        protected abstract void NotifyCountdownTimerStarted(CollectionMode collectionMode);

        /// <summary>
        ///     Handles the expiration of a countdown timer in the specified collection mode.
        /// </summary>
        /// <param name="collectionMode">
        ///     The collection mode.
        /// </param>
        protected abstract void OnCountdownTimerExpired(CollectionMode collectionMode);

        /// <summary>
        ///     Starts collection in the specified collection mode.
        /// </summary>
        /// <param name="collectionMode">
        ///     The collection mode.
        /// </param>
        protected abstract void StartCollection(CollectionMode collectionMode);

        /// <summary>
        ///     Stops collection in the specified collection mode.
        /// </summary>
        /// <param name="collectionMode">
        ///     The collection mode.
        /// </param>
        protected abstract void StopCollection(CollectionMode collectionMode);

        #endregion Abstract Methods

        #region Public Methods

        /// <summary>
        ///     Attaches a device to the collector.
        /// </summary>
        /// <param name="device">
        ///     The device to attach.
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///     Thrown if the specified device is null.
        /// </exception>
        public virtual void AttachAttachment(IPlotCollectorAttachment device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            _attachedDevices.Add(device);
            device.AttachToCollector(this);
        }

        /// <summary>
        ///     Detaches an attached device from the collector.
        /// </summary>
        /// <param name="device">
        ///     The device to detach.
        /// </param>
        /// <exception cref="ArgumentNullException">
        ///     Thrown if the specified device is null.
        /// </exception>
        public virtual void DetachAttachment(IPlotCollectorAttachment device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (_attachedDevices.Contains(device))
            {
                _attachedDevices.Remove(device);
            }

            device.DetachFromCollector(this);
        }

        /// <summary>
        ///     Inherited classes should handle their setup for collection.
        /// </summary>
        /// <exception cref="CollectionSetupException">
        ///     Thrown if an exception occurred while running the CollectionSetup script.
        /// </exception>
        public virtual void SetupForCollect()
        {
            Exception exception = RunDeviceScript(DeviceScriptType.CollectionSetup);
            if (exception != null)
            {
                throw new CollectionSetupException(exception.Message, exception);
            }

            SetupAttachmentsForCollect();
        }

        /// <summary>
        ///     Prevents the ability to enter diagnostics mode while collection is enabled.
        /// </summary>
        public override void EnableDiagnostics()
        {
            if (CollectionEnabled)
            {
                throw new InvalidOperationException(Resource.DiagnosticsCannotBeEnabledWhileCollectionIsInProcess);
            }

            base.EnableDiagnostics();
        }

        /// <summary>
        ///     Cycles the scripts managed by this device.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        ///     Thrown if the device is not currently in collection mode.
        /// </exception>
        public void Cycle()
        {
            if (!CollectionEnabled)
            {
                throw new InvalidOperationException(Resource.TheDeviceIsNotCurrentlyInCollectionMode);
            }

            OnPreviewCycleStart();

            Cycle(CollectionMode);
        }

        /// <summary>
        ///     Intended for inherited classes to override so they can respond to the
        ///     device preview process when a new cycle is starting.
        /// </summary>
        /// <remarks>
        ///     Event notifications should not occur in this method.
        /// </remarks>
        protected virtual void OnPreviewCycleStart()
        {
            IsPlotInProgress = true;

            if (_countdownStarted)
            {
                _countdownStarted = false;
            }
            else
            {
                NotifyAttachmentsOfEnterPress();
            }

            CycleTimer.Restart();
        }

        /// <summary>
        ///     Notifies this device that a countdown expired.
        /// </summary>
        public void NotifyCountdownTimerExpired()
        {
            if (!CollectionEnabled)
            {
                throw new InvalidOperationException(Properties.Resource.TheDeviceIsNotCurrentlyInCollectionMode);
            }

            var cancelArgs = new CancelEventArgs();
            PreviewCountdownTimerExpired?.Invoke(this, cancelArgs);

            if (!cancelArgs.Cancel)
            {
                IsPlotInProgress = true;
                OnCountdownTimerExpired(CollectionMode);
            }
        }

        /// <summary>
        ///     Notifies this device that a countdown started.
        /// </summary>
        public void NotifyCountdownTimerStarted()
        {
            if (!CollectionEnabled)
            {
                throw new InvalidOperationException(Properties.Resource.TheDeviceIsNotCurrentlyInCollectionMode);
            }

            var cancelArgs = new CancelEventArgs();
            PreviewCountdownTimerStarted?.Invoke(this, cancelArgs);

            if (cancelArgs.Cancel)
            {
                return;
            }

            _countdownStarted = true;

            NotifyAttachmentsOfEnterPress();
            NotifyCountdownTimerStarted(CollectionMode);
        }

        /// <summary>
        ///     Starts collection mode on the device.
        /// </summary>
        public virtual void StartCollection()
        {
            if (CollectionEnabled)
            {
                return;
            }

            if (IsDiagnosticsEnabled)
            {
                throw new InvalidOperationException(Resource.DiagnosticsMustBeDisabledBeforeCollectionCanBegin);
            }

            _observerCycleCountMap?.Clear();
            StartCollection(CollectionMode);
            CollectionEnabled = true;
        }

        /// <summary>
        ///     Stops collection mode on the devices.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        ///     Thrown if a collection cycle is in the process of running.
        /// </exception>
        public virtual void StopCollection()
        {
            if (IsCycling)
            {
                throw new InvalidOperationException(Resource.CollectionCannotBeStoppedUntilTheCurrentPlotIsComplete);
            }

            Logger.Info("Stopping collection");
            StopCollectionInternal();
        }

        /// <summary>
        ///     Calls SetUpForCollect on each of the attached devices.
        /// </summary>
        public void SetupAttachmentsForCollect()
        {
            foreach (IPlotCollectorAttachment device in _attachedDevices)
            {
                device.SetupForCollect();
            }
        }

        protected internal virtual void RaiseCycleRequested()
        {
            CycleRequested?.Invoke(this, EventArgs.Empty);
        }

        protected internal virtual void RaiseIsCollectionHaltedChanged()
        {
            CollectionHaltedChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        ///     Stops the collection mode.
        /// </summary>
        private void StopCollectionInternal()
        {
            if (!CollectionEnabled)
            {
                return;
            }

            StopCollection(CollectionMode);
            CollectionEnabled = false;
            _observerCycleCountMap?.Clear();
        }

        /// <summary>
        ///     Raises the CurrentObserverChanged event after the CurrentObserver property changes.
        /// </summary>
        protected virtual void OnCurrentObserverChanged()
        {
            CurrentObserverChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        ///     Call when a cycle has completed.
        /// </summary>
        /// <param name="observer">
        ///     The observer where the cycle completed.
        /// </param>
        /// <param name="currentCycle">
        ///     The current cycle.
        /// </param>
        /// <param name="flush">
        ///     Whether the cycle is a flush cycle.
        /// </param>
        protected virtual void OnCycleCompleted(int observer, int currentCycle, bool flush)
        {
            var sw = Stopwatch.StartNew();
            foreach (IPlotCollectorAttachment device in _attachedDevices)
            {
                try
                {
                    var before = sw.Elapsed;
                    device.PostCycleHook(observer, currentCycle, currentCycle, flush);
                    var after = sw.Elapsed;
                    Logger.Debug(
                        $"PostCycleHook for attachment {device.DisplayName} took {(after - before).TotalMilliseconds} milliseconds.");
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                }
            }

            var eventStart = sw.Elapsed;
            CycleCompleted?.Invoke(this, new CollectionEventArgs(observer, currentCycle, currentCycle, flush)
            {
                CanProceed = CanProceed(observer, currentCycle, currentCycle, flush)
            });
            var eventEnd = sw.Elapsed;
            Logger.Debug($"CycleCompleted event took {(eventEnd - eventStart).TotalMilliseconds} milliseconds.");

            foreach (IPlotCollectorAttachment device in _attachedDevices)
            {
                try
                {
                    var before = sw.Elapsed;
                    device.CompleteCycle(observer, currentCycle, currentCycle, flush);
                    var after = sw.Elapsed;
                    Logger.Debug(
                        $"CompleteCycle for attachment {device.DisplayName} took {(after - before).TotalMilliseconds} milliseconds.");

                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                }
            }

            Logger.Debug($"OnCycleCompleted notifications took {sw.ElapsedMilliseconds} milliseconds.");
        }

        /// <summary>
        ///     Call when a cycle script is on the verge of starting.
        /// </summary>
        protected virtual void OnCycleScriptStarted(object sender, CycleScriptStartingEventArgs e)
        {
            var sw = Stopwatch.StartNew();
            Logger.InfoFormatted("Cycle {0} script started on observer {1}", e.ScriptType, e.Observer);
            CycleTimer.Restart();
            foreach (IPlotCollectorAttachment device in _attachedDevices)
            {
                try
                {
                    var before = sw.Elapsed;
                    device.PreScriptHook(e.Observer, e.ScriptType);
                    var after = sw.Elapsed;
                    Logger.Debug(
                        $"PreScriptHook for attachment {device.DisplayName} took {(after - before).TotalMilliseconds} milliseconds.");

                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                }
            }
            lock (_locker)
            {
                if (!CollectionEnabled)
                {
                    return;
                }
                if (!_observerCycleCountMap.ContainsKey(e.Observer))
                {
                    _observerCycleCountMap.Add(e.Observer, 1);
                }
                else
                {
                    _observerCycleCountMap[e.Observer]++;
                }

                var currentCycle = _observerCycleCountMap[e.Observer];
                IsCycling = true;
                CurrentObserver = e.Observer;
                CurrentCycle = currentCycle;

                if (currentCycle == 1)
                {
                    OnPlotStarted(e.Observer, currentCycle);
                }

                var isFlush = e.ScriptType == CycleScriptType.Flush || e.ScriptType == CycleScriptType.Plot;
                OnCycleStarted(e.Observer, currentCycle, isFlush);
            }

            Logger.Debug($"OnCycleScriptStarted notifications took {sw.ElapsedMilliseconds} milliseconds.");
        }

        /// <summary>
        ///     Call when a cycle has started.
        /// </summary>
        /// <param name="observer">
        ///     The observer where the cycle started.
        /// </param>
        /// <param name="currentCycle">
        ///     The current cycle.
        /// </param>
        /// <param name="flush">
        ///     Whether the current cycle is a flush cycle.
        /// </param>
        [SuppressMessage("Microsoft.Usage", "CA2233:OperationsShouldNotOverflow", MessageId = "currentCycle-1")]
        protected virtual void OnCycleStarted(int observer, int currentCycle, bool flush)
        {
            var sw = Stopwatch.StartNew();
            var previousCycle = currentCycle - 1;
            foreach (IPlotCollectorAttachment device in _attachedDevices)
            {
                try
                {
                    var before = sw.Elapsed;
                    device.PreCycleHook(observer, currentCycle, previousCycle, flush);
                    var after = sw.Elapsed;
                    Logger.Debug(
                        $"PostPlotHook for attachment {device.DisplayName} took {(after - before).TotalMilliseconds} milliseconds.");
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                }
            }

            var eventStart = sw.Elapsed;
            CycleStarted?.Invoke(this, new CollectionEventArgs(observer, currentCycle, previousCycle, flush)
            {
                CanProceed = CanProceed(observer, currentCycle, previousCycle, flush)
            });
            var eventEnd = sw.Elapsed;
            Logger.Debug($"CycleStarted event took {(eventEnd - eventStart).TotalMilliseconds} milliseconds.");
        }

        protected virtual bool CanProceed(int observer, int currentCycle, int cycleCount, bool flush)
        {
            var allPlots = AttachedDevices.OfType<PlotCollector>();
            foreach (var plotCollector in allPlots)
            {
                if (!plotCollector.CanProceed(observer, currentCycle, cycleCount, flush))
                {
                    return false;
                }
            }
            return flush ? true : false;
        }

        /// <summary>
        ///     Call when the plot for a given observer has completed.
        /// </summary>
        /// <param name="observer">
        ///     The observer for which the plot is ending.
        /// </param>
        /// <param name="currentCycle">
        ///     The current cycle.
        /// </param>
        protected virtual void OnPlotCompleted(int observer, int currentCycle)
        {
            var sw = Stopwatch.StartNew();
            foreach (IPlotCollectorAttachment device in _attachedDevices)
            {
                try
                {
                    var before = sw.Elapsed;
                    device.PostPlotHook(observer, currentCycle, currentCycle);
                    var after = sw.Elapsed;
                    Logger.Debug(
                        $"PostPlotHook for attachment {device.DisplayName} took {(after - before).TotalMilliseconds} milliseconds.");
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                }
            }

            if (observer == TotalObservers)
            {
                IsPlotInProgress = false;
            }

            var eventStart = sw.Elapsed;
            NotifyPlotCompleted(observer, currentCycle);
            var eventEnd = sw.Elapsed;
            Logger.Debug($"PlotCompleted event took {(eventEnd - eventStart).TotalMilliseconds} milliseconds.");


            foreach (IPlotCollectorAttachment device in _attachedDevices)
            {
                try
                {
                    var before = sw.Elapsed;
                    device.CompletePlot(observer, currentCycle, currentCycle);
                    var after = sw.Elapsed;
                    Logger.Debug(
                        $"CompletePlot for attachment {device.DisplayName} took {(after - before).TotalMilliseconds} milliseconds.");
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                }
            }
            lock (_attachedDataProcessingHandles)
            {
                foreach (var waitEvent in _attachedDataProcessingHandles)
                {
                    waitEvent.Dispose();
                }
                _attachedDataProcessingHandles.Clear();
                _attachedDataWaitHandle = null;
            }
            Logger.Debug($"OnPlotCompleted notifications took {sw.ElapsedMilliseconds} milliseconds.");
        }

        protected virtual void NotifyPlotCompleted(int observer, int currentCycle)
        {
            PlotCompleted?.Invoke(this, new CollectionEventArgs(observer, currentCycle, currentCycle)
            {
                CanProceed = true
            });
        }

        /// <summary>
        ///     Call before the plot for a given observer begins.
        /// </summary>
        /// <param name="observer">
        ///     The observer for which the plot is beginning.
        /// </param>
        /// <param name="currentCycle">
        ///     The current cycle.
        /// </param>
        [SuppressMessage("Microsoft.Usage", "CA2233:OperationsShouldNotOverflow", MessageId = "currentCycle-1")]
        protected virtual void OnPlotStarted(int observer, int currentCycle)
        {
            var sw = Stopwatch.StartNew();
            IsPlotInProgress = true;
            var previousCycle = currentCycle - 1;
            foreach (IPlotCollectorAttachment device in _attachedDevices)
            {
                try
                {
                    var before = sw.Elapsed;
                    device.PrePlotHook(observer, currentCycle, previousCycle);
                    var after = sw.Elapsed;
                    Logger.Debug(
                        $"PrePlotHook for attachment {device.DisplayName} took {(after - before).TotalMilliseconds} milliseconds.");
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                }
            }

            var eventStart = sw.Elapsed;
            PlotStarted?.Invoke(this, new CollectionEventArgs(observer, currentCycle, previousCycle));
            var eventEnd = sw.Elapsed;
            Logger.Debug($"PlotStarted event took {(eventEnd - eventStart).TotalMilliseconds} milliseconds.");
        }

        /// <summary>
        /// Call when a cycle script has completed.
        /// </summary>
        protected virtual void WhenCycleScriptCompletes(object sender, CycleScriptCompletedEventArgs e)
        {
            if (!CollectionEnabled)
            {
                return;
            }
            if (CycleTimer.IsRunning)
            {
                CycleTimer.Stop();
                Logger.InfoFormatted("Cycle {2} script completed in {0} ms on observer {1}", CycleTimer.ElapsedMilliseconds, e.Observer, e.ScriptType);
            }

            foreach (IPlotCollectorAttachment device in _attachedDevices)
            {
                try
                {
                    device.PostScriptHook(e.Observer, e.ScriptType, e.ScriptStatus, e.ErrorCode, e.Exception);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.Message, ex);
                }
            }
            lock (_locker)
            {
                try
                {
                    if (e.ScriptStatus == DeviceScriptStatus.Failed)
                    {
                        var message = string.Format(CultureInfo.CurrentCulture,
                            "The {0} script for observer {1} failed: {2}", e.ScriptType, e.Observer, e.Exception.Message);
                        Logger.Error(message, e.Exception);
                        var args = new ErrorEventArgs(message, e.Exception)
                        {
                            CanRetry = false,
                            CanAbort = false
                        };
                        RaiseErrorOccurred(args);
                        e.Abort = args.Abort;
                        return;
                    }

                    if (e.ScriptStatus == DeviceScriptStatus.Aborted)
                    {
                        Logger.ErrorFormatted(CultureInfo.InvariantCulture,
                            "Script aborted with error code {0}.", e.ErrorCode);
                        var args = new ErrorEventArgs(string.Format(CultureInfo.CurrentCulture, "Script aborted with error code {0}.", e.ErrorCode), e.Exception)
                        {
                            CanRetry = false,
                            CanAbort = false
                        };
                        RaiseErrorOccurred(args);
                        e.Abort = args.Abort;
                    }
                }
                finally
                {

                    IsCycling = false;
                    Logger.InfoFormatted(CultureInfo.InvariantCulture, "Cycle script completed for observer {0}.", e.Observer);

                    var currentCycle = 0;
                    if (!_observerCycleCountMap.ContainsKey(e.Observer))
                    {
                        Logger.ErrorFormatted(CultureInfo.InvariantCulture,
                            "The cycle count for observer {0} was not found.", e.Observer);
                    }
                    else
                    {
                        currentCycle = _observerCycleCountMap[e.Observer];
                    }

                    //Raise cycle completed
                    OnCycleCompleted(e.Observer, currentCycle, e.ScriptType == CycleScriptType.Flush);

                    //This is a plot or error, raise plot completed
                    if (e.Abort || e.ScriptType == CycleScriptType.Plot || IsFlushComplete(e))
                    {
                        try
                        {
                            OnPlotCompleted(e.Observer, currentCycle);
                        }
                        finally
                        {
                            if (_observerCycleCountMap.ContainsKey(e.Observer))
                            {
                                _observerCycleCountMap.Remove(e.Observer);
                            }
                        }
                    }

                    // on abort, clear script runner, stop collection, plot completed on every observer
                    if (e.Abort)
                    {
                        var remaining = _observerCycleCountMap.ToList();
                        ScriptRunner.Suspend();
                        StopCollection();

                        foreach (var kvp in remaining)
                        {
                            OnPlotCompleted(kvp.Key, kvp.Value);
                        }
                        _observerCycleCountMap.Clear();
                    }
                }
            }
        }

        protected virtual bool IsFlushComplete(CycleScriptCompletedEventArgs e)
        {
            return e.ScriptType == CycleScriptType.Flush;
        }

        /// <summary>
        ///     Disable device is overridden to stop collection if applicable.
        /// </summary>
        protected override void DisableDevice()
        {
            base.DisableDevice();

            if (IsCycling || CollectionEnabled)
            {
                Logger.Debug("Stopping collection because device is disabling");
                IsCycling = false;
                StopCollection();
            }
        }

        /// <summary>
        ///     Disposes of the object.
        /// </summary>
        /// <param name="disposing">
        ///     Whether the object is being disposed.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            Logger.DebugFormatted("Disposing {0}", Name);
            if (disposing && ScriptRunner != null)
            {
                ScriptRunner.Dispose();
            }

            if (CollectionEnabled)
            {
                StopCollectionInternal();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        ///     Queues the cycle countdown script with the script runner if one is available.
        /// </summary>
        protected internal void QueueCountdownScript()
        {
            if (ScriptRunner != null && ScriptRunner.HasDeviceScript(DeviceScriptType.Countdown))
            {
                ScriptRunner.QueueDeviceScript(DeviceScriptType.Countdown);
            }
        }

        /// <summary>
        ///     Queues the cycle script with the script runner if one is available.
        /// </summary>
        /// <param name="observer">
        ///     The observer to run the cycle script on.
        /// </param>
        /// <param name="cycleScriptType">
        ///     The type of cycle script to run.
        /// </param>
        /// <returns>
        ///     Whether the cycle script type was queued.
        /// </returns>
        protected internal bool QueueScript(CycleScriptType cycleScriptType, int observer)
        {
            if (ScriptRunner != null && ScriptRunner.HasCycleScript(cycleScriptType, observer))
            {
                ScriptRunner.QueueCycleScript(cycleScriptType, observer);
                return true;
            }

            return false;
        }
        /// <summary>
        ///     Runs the specified device script.
        /// </summary>
        /// <param name="deviceScriptType">
        ///     The type of device script to run.
        /// </param>
        /// <returns>
        ///     An exception corresponding to the script run status.
        ///     If the run status was successful, this value is null.        
        /// </returns>
        protected internal virtual Exception RunDeviceScript(DeviceScriptType deviceScriptType)
        {
            Logger.DebugFormatted("Running device script: {0}", deviceScriptType);
            if (ScriptRunner == null)
            {
                return new DeviceScriptException("The script runner was null.");
            }

            if (!ScriptRunner.HasDeviceScript(deviceScriptType))
            {
                return new DeviceScriptException(Resource.ThereWasNoLoadedScriptForTheRequestedType);
            }

            var complete = false;
            DeviceScriptCompletedEventArgs scriptArgs = null;
            EventHandler<DeviceScriptCompletedEventArgs> handler = null;
            handler = (sender, args) =>
            {
                if (args.DeviceScriptType == deviceScriptType)
                {
                    complete = true;
                    scriptArgs = args;
                    ScriptRunner.DeviceScriptCompleted -= handler;
                }
            };

            ScriptRunner.DeviceScriptCompleted += handler;

            ScriptRunner.QueueDeviceScript(deviceScriptType,
                new ScriptVariable("device", this),
                new ScriptVariable("logger", Logger));

            while (!complete)
            {
                Thread.Sleep(10);
            }

            if (scriptArgs == null || scriptArgs.ScriptStatus == DeviceScriptStatus.Successful)
            {
                return null;
            }

            if (scriptArgs != null && scriptArgs.ScriptStatus == DeviceScriptStatus.Aborted)
            {
                return (new DeviceScriptException(Resource.TheScriptAbortedBeforeCompletion));
            }

            if (scriptArgs != null && scriptArgs.ScriptStatus == DeviceScriptStatus.Failed)
            {
                return (scriptArgs.Exception);
            }

            return (new DeviceScriptException(Resource.AnUnknownErrorOccurredWhileRunningTheScript));
        }

        /// <summary>
        /// Notifies all attachments of the enter key press on this Plot Collector.
        /// </summary>
        private void NotifyAttachmentsOfEnterPress()
        {
            // Notify attachments of enter key press
            foreach (var attachment in _attachedDevices)
            {
                try
                {
                    attachment.HandleEnterPress();
                }
                catch (Exception ex)
                {
                    Logger.ErrorFormatted("Attachment handle Enter press threw exception. " + ex.Message);
                }
            }
        }
        public ManualResetEvent CreateExternalWaitHandle(bool state)
        {
            lock (_attachedDataProcessingHandles)
            {
                var mre = new ManualResetEvent(state);
                _attachedDataProcessingHandles.Add(mre);
                return mre;
            }
        }

        public virtual bool IsDeveloperModeActive
        {
            get { return _isDeveloperModeActive; }
            set
            {
                _isDeveloperModeActive = value;
                RaiseDeveloperModeActiveChanged();
            }
        }

        public event EventHandler DeveloperModeActiveChanged;
        protected internal virtual void RaiseDeveloperModeActiveChanged()
        {
            DeveloperModeActiveChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion Protected Methods
    }
}
