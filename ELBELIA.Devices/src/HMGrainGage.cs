/*
 * Abstract grain gage base that collects weight, moisture and test-weight readings into a
 * measurement aggregator and tells attached grain-gage attachments when a sub-sample, a cycle or a
 * whole plot has all its readings. StartCollection subscribes the three value handlers and builds
 * the aggregator. Each received value is stored for the current observer and cycle, and
 * InvalidateDataReceived then checks sub-sample, cycle and plot completeness in that order.
 * Per-observer flush counts in _flushCount decide when strip-mode plots are reported and whether
 * CanProceed lets collection continue; the same dictionary is the lock for sub-sample and cycle
 * notifications. Glean mode runs device scripts or falls back to moving every actuator, and
 * leaving diagnostics also leaves glean mode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.Devices.Actuators;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.Scripting;
using SELVEREN.Common.Units;
using Unit = SELVEREN.Common.Units.Unit;

namespace ELBELIA.Devices
{
    /// <summary>
    /// Derived classes supply the data sources, actuators and diagnostics hooks; this class owns
    /// collection wiring, completeness checks, attachment notification and glean handling.
    /// </summary>
    public abstract class HMGrainGage : PlotCollector, IHMGrainGage
    {
        /// <summary>
        /// Sub-sample index last sent to attachments, compared with the aggregator's
        /// CurrentSubSample so each sub-sample is reported once; cleared at plot start so the first
        /// sub-sample of a new plot passes the check.
        /// </summary>
        private int? _lastSubSampleDataNotified;
        /// <summary>
        /// Cycle number last reported; a repeat makes InvalidateCycleDataReceived return false,
        /// which also stops the plot check from running again for that cycle. Cleared at plot
        /// start.
        /// </summary>
        private int? _lastCycleDataNotified;

        public abstract event EventHandler AutoManualModeChanged;

        public abstract IList<IActuator> Actuators { get; }
        public abstract AutoManualMode AutoManualMode { get; }

        /// <summary>
        /// Number of strip-mode flush cycles that must each finish with complete plot data before
        /// the plot is reported; compared against the _flushCount entry of the current observer.
        /// </summary>
        public abstract int FlushesDuringStrip { get; }
        public abstract bool HaltOnLimitSwitchTimeout { get; set; }
        public abstract bool HaltOnTareWarning { get; set; }
        /// <summary>
        /// Passed by value to the aggregator only when collection starts, so a change takes effect
        /// at the next StartCollection.
        /// </summary>
        public abstract double MinimumWeightThreshold { get; set; }
        public abstract IDataSourceProperty MoistureDataSource { get; }

        public abstract bool RepetitiveWeightSupported { get; }

        public abstract IDataSourceProperty TestWeightDataSource { get; }
        public abstract TestWeightType TestWeightType { get; }
        public abstract IDataSourceProperty WeightDataSource { get; }

        public abstract void Print(string data);
        public abstract IMoistureCurveProvider MoistureCurveProvider { get; }
        public abstract IMoistureCurveConfigurable MoistureCurveConfigurable { get; set; }

        public abstract Task SetExternalTripSource(bool isExternalTripSource);
        public abstract void RunTripCycle();

        public abstract IDeviceCommandResult ResetSettings(DeviceCommandCallback callback);
        public abstract bool SkipInitialization { get; set; }
        public abstract bool SkipModuleValidation { get; set; }
        public abstract ICanPort CanPort { get; }

        /// <summary>
        /// Called before the base class switches diagnostics state, so derived modules can react
        /// before the wait-state event is raised.
        /// </summary>
        protected abstract void OnDiagnosticsDisable();
        protected abstract void OnDiagnosticsEnable();

        /// <summary>
        /// Provides an implementation of the <see cref="HMGrainGage"/> IGrainGage
        /// interface.
        /// </summary>
        protected HMGrainGage(DeviceScriptRunner scriptRunner, IDeviceLogger deviceLogger) : base(scriptRunner, deviceLogger)
        {
            // Registers this instance with the script runner under "grain_gage", so device scripts
            // can reach the gage.
            scriptRunner.AddVariable(new ScriptVariable("grain_gage", this));
        }

        #region Event declarations

        /// <summary>
        /// Notifies when an exception of any kind occurred when there is no current task associated with it.
        /// </summary>
        public event EventHandler<ErrorEventArgs> OnPreviewCommandFailed;

        /// <summary>
        /// Notifies when an error occurs while printing to an attached printer.
        /// </summary>
        public event EventHandler<PrintErrorEventArgs> PrintError;

        /// <summary>
        /// Notifies when a remote devices has sent a cycle notification, possibly via keyboard.
        /// </summary>
        public event EventHandler RemoteEnterPressed;

        /// <summary>
        /// Notifies when the scale has set its tare value.
        /// </summary>
        public event EventHandler<TareWarningEventArgs> TareWarning;

        /// <summary>
        /// Notifies the filter when the grain gage has finished taring.
        /// </summary>
        public event EventHandler Tared;
        #endregion

        #region IGrainGage

        /// <summary>
        /// Specifies if moisture has been configured.
        /// </summary>
        public MoistureRequirementType MoistureRequired
        {
            // Fixed value: moisture is reported as required whatever the data source
            // configuration.
            get { return MoistureRequirementType.Required; }
        }

        public bool MoistureConnected
        {
            get { return true; }
        }

        public virtual bool WeightEnabled
        {
            // True only when a weight source exists and is enabled; virtual so derived gages can
            // change the rule.
            get { return WeightDataSource != null && WeightDataSource.IsEnabled; }
        }

        /// <summary>
        /// Created by StartCollection and set to null by StopCollection; handlers and plot checks
        /// test for null before using it.
        /// </summary>
        private IGrainMeasurementAggregator _grainMeasurementAggregator;
        public IGrainMeasurementAggregator GrainMeasurementAggregator
        {
            get { return _grainMeasurementAggregator; }
            private set { _grainMeasurementAggregator = value; }
        }

        public bool MoistureEnabled
        {
            get { return MoistureDataSource != null && MoistureDataSource.IsEnabled; }
        }

        public bool TestWeightEnabled
        {
            get { return TestWeightDataSource != null && TestWeightDataSource.IsEnabled; }
        }

        /// <summary>
        /// Tares the grain gage.
        /// </summary>
        public virtual void Tare()
        {
            // The script runner returns errors rather than throwing them, so the error is wrapped
            // in a TareException here; Tared is raised only when the script succeeds.
            Exception error = RunDeviceScript(DeviceScriptType.Tare);
            if (error != null)
            {
                throw new TareException(error.Message, error);
            }
            RaiseTared();
        }

        /// <summary>
        /// Initializes default gate positions for calibration and diagnostic mode
        /// </summary>
        public virtual void EnterGlean()
        {
            Logger.Info("Entering glean mode");
            // A GleanStart script takes precedence; without one, every actuator is opened instead.
            if(ScriptRunner.HasDeviceScript(DeviceScriptType.GleanStart))
            {
                Exception error = RunDeviceScript(DeviceScriptType.GleanStart);
                if (error != null)
                {
                    throw new ScriptException(error.Message, error);
                }
            }
            else
            {
                // ToList issues every Open command before any handle is gathered, so the actuators
                // move together; the wait gives up after five seconds and execution continues
                // either way.
                WaitHandle.WaitAll((from actuator in Actuators 
                                    select actuator.Open(null)).ToList().Select(cmd => cmd.CommandWaitHandle).ToArray(), TimeSpan.FromSeconds(5));
            }
            // A script error throws before this point, so the flag and the GleanStarted event
            // change only after the script or actuator step has run.
            IsGleanModeActive = true;
            RaiseGleanStart();
        }

        /// <summary>
        /// Returns the grain gage into normal collection mode.
        /// </summary>
        public virtual void ExitGlean()
        {
            Logger.Info("Exiting glean mode");
            // Three ways out of glean mode, in order of preference: a GleanStop script, else the
            // CollectionSetup script run with diagnostics turned off, else closing every actuator.
            if (ScriptRunner.HasDeviceScript(DeviceScriptType.GleanStop))
            {
                Exception error = RunDeviceScript(DeviceScriptType.GleanStop);
                if (error != null)
                {
                    throw new ScriptException(error.Message, error);
                }
            }
            else if (ScriptRunner.HasDeviceScript(DeviceScriptType.CollectionSetup))
            {
                // The diagnostics state is captured before disabling so it can be restored after
                // the setup script runs.
                bool isDiagnosticsEnabled = IsDiagnosticsEnabled;
                if (IsDiagnosticsEnabled)
                {
                    DisableDiagnostics();
                }
                Exception error = RunDeviceScript(DeviceScriptType.CollectionSetup);
                // On a script error the exception is thrown before diagnostics are re-enabled, so
                // diagnostics stay off after a failed setup.
                if (error != null)
                {
                    throw new ScriptException(error.Message, error);
                }

                if (isDiagnosticsEnabled)
                {
                    EnableDiagnostics();
                }
            }
            else
            {

                // Closes every actuator in parallel, waiting at most five seconds for all of them.
                WaitHandle.WaitAll((from actuator in Actuators
                                    select actuator.Close(null)).ToList().Select(cmd => cmd.CommandWaitHandle).ToArray(), TimeSpan.FromSeconds(5));
            }
            // The flag is cleared before GleanStopped is raised, so handlers see IsGleanModeActive
            // as false.
            IsGleanModeActive = false;
            RaiseGleanStopped();
        }

        /// <summary>
        /// Gets a value indicating if the grain gate is currently
        /// in glean mode.
        /// </summary>
        public bool IsGleanModeActive { get; protected set; }
        #endregion

        #region Events
        /// <summary>
        /// Raised when this object has started the glean process.
        /// </summary>
        public event EventHandler GleanStarted;

        /// <summary>
        /// Raised when this object has left the glean process.
        /// </summary>
        public event EventHandler GleanStopped;

        protected virtual void RaiseTared()
        {
            // Copying the delegate into a local means an unsubscribe on another thread between the
            // check and the call cannot turn it into null.
            var handler = Tared;
            handler?.Invoke(this, EventArgs.Empty);
        }
        #endregion  

        /// <summary>
        /// Runs the calibration cycle
        /// </summary>
        public virtual void RunCalibrationCycle()
        {
            // Calls the script runner directly rather than through RunDeviceScript, so no
            // calibration exception type is produced here.
            ScriptRunner.RunDeviceScript(DeviceScriptType.Calibration);
        }

        public void SimulateRemoteEnter()
        {
            // The cycle request is raised before RemoteEnterPressed, in the same order as a real
            // remote enter.
            RaiseCycleRequested();
            RaiseRemoteEnterPressed();
        }

        #region Raise Events 
        /// <summary>
        /// Raises the <see cref="RemoteEnterPressed"/> event.
        /// </summary>
        protected internal virtual void RaiseRemoteEnterPressed()
        {
            var handler = RemoteEnterPressed;
            handler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises the <see cref="PrintError"/> event.
        /// </summary>
        protected internal virtual void RaisePrintError(PrintErrorEventArgs args)
        {
            var handler = PrintError;
            handler?.Invoke(this, args);
        }

        protected internal virtual void RaiseTareWarning(TareWarningEventArgs tareWarningEventArgs)
        {
            var handler = TareWarning;
            handler?.Invoke(this, tareWarningEventArgs);
        }
        #endregion

        /// <summary>
        /// Enables diagnostics on the device
        /// </summary>
        public override void EnableDiagnostics()
        {
            // this needs to be known before the 
            // base class raises the event that the wait state has changed
            OnDiagnosticsEnable();
            base.EnableDiagnostics();                        
        }

        /// <summary>
        /// Disables diagnostics on the device
        /// </summary>
        public override void DisableDiagnostics()
        {
            // Returning early makes repeated calls no-ops and keeps ExitGlean from running when
            // diagnostics are already off.
            if (!IsDiagnosticsEnabled)
            {
                return;
            }
            // this needs to be known before the 
            // base class raises the event that the wait state has changed
            // so that the module can act on it
            this.DisablingDiagnostics = true;
            OnDiagnosticsDisable();
            base.DisableDiagnostics();
            // Glean mode depends on diagnostics, so it is left here; DisablingDiagnostics is still
            // true during ExitGlean, letting overrides tell that the exit came from leaving
            // diagnostics.
            if (IsGleanModeActive)
            {
                Logger.Info("Glean mode was active when diagnostics was exited. Auto disabling glean mode");
                ExitGlean();
            }
            this.DisablingDiagnostics = false;
        }

        /// <summary>
        /// True only while DisableDiagnostics is running.
        /// </summary>
        protected bool DisablingDiagnostics { get; private set; }

        /// <summary>
        /// Observer to count of flush cycles completed in strip mode. In other modes it is cleared
        /// down to a single zero entry for the current observer. It is also the lock object for
        /// sub-sample and cycle notifications.
        /// </summary>
        private readonly Dictionary<int, int> _flushCount = new Dictionary<int, int>();
        /// <summary>
        /// Decides from CurrentObserver. Example: FlushesDuringStrip 3 and a count of 2 gives
        /// false; a count of 3 gives true. With FlushesDuringStrip 1 or 0, any flush cycle may
        /// proceed.
        /// </summary>
        protected override bool CanProceed(int observer, int currentCycle, int cycleCount, bool flush)
        {
            if (_flushCount.ContainsKey(CurrentObserver) && _flushCount[CurrentObserver] == FlushesDuringStrip)
            {
                return true;
            }
            if (flush && FlushesDuringStrip <= 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Called when all the collected data has been collected in preparation to update the generated plot
        /// to verify that all the plot data has been collected
        /// </summary>
        protected virtual void InvalidatePlotDataReceived(bool isFlush)
        {
            // In strip mode only flush cycles count. Each flush that ends with complete plot data
            // adds one, and the plot is sent when the count reaches FlushesDuringStrip. Example
            // with 2: the first flush brings the count to 1 and nothing is sent; the second brings
            // it to 2, the plot is sent and NotifyPlotDataReceived resets the count to 0.
            if (CollectionMode == CollectionMode.Strip)
            {
                if (!isFlush)
                    return;

                if (HasRetrievedPlotData())
                {
                    if (!_flushCount.ContainsKey(CurrentObserver))
                    {
                        _flushCount.Add(CurrentObserver, 1);
                    }
                    else
                    {
                        _flushCount[CurrentObserver]++;
                    }
                    if (_flushCount[CurrentObserver] == FlushesDuringStrip)
                    {
                        NotifyPlotDataReceived();
                    }
                }
            }
            else
            {
                // In other modes the dictionary keeps only the current observer at 0, so the
                // averages are read with a flush count of 0 and the plot is sent as soon as the
                // data is complete.
                _flushCount.Clear();
                _flushCount.Add(CurrentObserver, 0);
                if (HasRetrievedPlotData())
                {
                    NotifyPlotDataReceived();
                }
            }
        }
        
        /// <summary>
        /// Verifies that all the data required for the plot results has been collected.
        /// </summary>
        /// <returns>true if all the plot results data has been retrieved, otherwise false</returns>
        protected virtual bool HasRetrievedPlotData()
        {
            // A missing aggregator is logged and treated as incomplete rather than throwing.
            if (GrainMeasurementAggregator == null)
            {
                Logger.Error("Grain measurement aggregator does not exist.");
                return false;
            }

            var totalWeight = GrainMeasurementAggregator.GetTotalWeight(CurrentObserver);
            // The total weight must exist and hold a value before the per-cycle readings are
            // checked.
            if (totalWeight == null || !totalWeight.Data.HasValue)
            {
                Logger.Debug("Plot data has not been received because total weight is not available");
                return false;
            }
            bool hasRetrievedAllCycleData = HasRetrievedAllCycleData();
            if(hasRetrievedAllCycleData)
                Logger.DebugFormatted("Plot weight data has been retrieved");
            return hasRetrievedAllCycleData;
        }

        /// <summary>
        /// Requires a non-null aggregator, which exists only between StartCollection and
        /// StopCollection. Weight is always needed; moisture and test weight are needed only when
        /// their sources are enabled.
        /// </summary>
        public bool HasRetrievedAllCycleData()
        {
            if (GrainMeasurementAggregator.HasWeight(CurrentObserver, CurrentCycle))
            {
                if (MoistureEnabled)
                {
                    if (GrainMeasurementAggregator.HasMoisture(CurrentObserver, CurrentCycle))
                    {
                        if (TestWeightEnabled)
                            return GrainMeasurementAggregator.HasTestWeight(CurrentObserver, CurrentCycle);
                        else
                            return true;
                    }
                }
                else
                {
                    if (TestWeightEnabled)
                        return GrainMeasurementAggregator.HasTestWeight(CurrentObserver, CurrentCycle);
                    else
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Same rule as the cycle check, applied to the plot total and averages at the current
        /// flush count; any non-null result counts as present, even if its Data has no value.
        /// </summary>
        public bool HasRetrievedAllPlotData()
        {
            var flushCount = _flushCount.ContainsKey(CurrentObserver) ? _flushCount[CurrentObserver] : 0;
            if(GrainMeasurementAggregator.GetTotalWeight(CurrentObserver) != null)
            {
                if (MoistureEnabled)
                {
                    if(GrainMeasurementAggregator.GetAverageMoisture(CurrentObserver, flushCount) != null)
                    {
                        if (TestWeightEnabled)
                            return GrainMeasurementAggregator.GetAverageTestWeight(CurrentObserver, flushCount) != null;
                        else
                            return true;
                    }
                }
                else
                {
                    if (TestWeightEnabled)
                        return GrainMeasurementAggregator.GetAverageTestWeight(CurrentObserver, flushCount) != null;
                    else
                        return true;
                }
            }
            return false;
        }

        protected void NotifyPlotDataReceived()
        {
            // Averages are read at the observer's flush count, or at 0 when the observer has no
            // entry.
            int flushCount = _flushCount.ContainsKey(CurrentObserver) ? _flushCount[CurrentObserver] : 0;
            // Results whose Data has no value become 0 here, so a plot record can carry 0 for a
            // reading that never arrived.
            double weightTotal = GrainMeasurementAggregator.GetTotalWeight(CurrentObserver).Data.GetValueOrDefault();
            double moistureAvg = GrainMeasurementAggregator.GetAverageMoisture(CurrentObserver, flushCount).Data.GetValueOrDefault();
            double testWeightAvg = GrainMeasurementAggregator.GetAverageTestWeight(CurrentObserver, flushCount).Data.GetValueOrDefault();
            int cycleCount = GrainMeasurementAggregator.GetTotalCycleCount(CurrentObserver);
            // Values are sent only when devices are attached, but the flush count below is reset
            // either way.
            if (AttachedDevices != null && AttachedDevices.Count > 0)
            {
                NotifyPlotDataReceived(weightTotal, moistureAvg, testWeightAvg, cycleCount);
            }
            // Resetting to 0 starts the next strip-mode flush count from zero after each reported
            // plot.
            if (_flushCount.ContainsKey(CurrentObserver))
            {
                _flushCount[CurrentObserver] = 0;
            }
        }

        protected virtual void NotifyPlotDataReceived(double weightTotal, double moistureAvg, double testWeightAvg, int cycleCount)
        {
            // Plot records are always marked as flush and carry the total cycle count as their
            // index.
            GrainGageCycleData measureData = new GrainGageCycleData(weightTotal, moistureAvg, testWeightAvg, CurrentObserver, true, GrainGageDataType.Plot, cycleCount);
            NotifyAttachmentsDataReceived(measureData);
        }

        /// <summary>
        /// Called when the moisture value has been retrieved
        /// </summary>
        protected virtual void WhenMoistureIsRetrieved(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            // Ignores values outside collection, diagnostic reads, a missing aggregator or
            // disabled moisture; accepted values are stored against the observer and cycle current
            // when the event arrives.
            if (!CollectionEnabled || GrainMeasurementAggregator == null || e.Diagnostic || !MoistureEnabled)
                return;

            SetMoistureCycleData(e, CurrentObserver, CurrentCycle);
        }

        protected virtual void SetMoistureCycleData(DevicePropertyValueReceivedEventArgs e, int observer, int cycleNumber)
        {
            // The event value must be a boxed double, or the cast throws InvalidCastException.
            GrainMeasurementAggregator.SetMoistureData((double) e.Value, observer, cycleNumber, e.DependencyValues);
            // Completeness checks run only when devices are attached; otherwise readings only
            // accumulate in the aggregator.
            if (AttachedDevices != null && AttachedDevices.Count > 0)
            {
                InvalidateDataReceived(observer, cycleNumber);
            }
        }

        protected virtual void InvalidateDataReceived(int observer, int cycleNumber)
        {
            // A value counts as flush data when a Flush cycle script is running or queued for the
            // observer.
            var isFlush = ScriptRunner.HasRunningOrQueuedCycleScript(CycleScriptType.Flush, observer);
            InvalidateSubSampleDataReceived(observer, cycleNumber, isFlush);
            // The plot check runs only when this call has just reported a complete cycle, so a
            // plot is evaluated once per cycle.
            if (!InvalidateCycleDataReceived(observer, cycleNumber, isFlush))
                return;

            InvalidatePlotDataReceived(isFlush);           
        }

        private void InvalidateSubSampleDataReceived(int observer, int cycleNumber, bool isFlush)
        {
            // Locking serializes notifications from concurrent value events, so the check and the
            // update of _lastSubSampleDataNotified happen together.
            lock(_flushCount)
            {
                // Only aggregators that track sub-samples produce sub-cycle notifications; others
                // skip this step.
                var subSampleAggregator = GrainMeasurementAggregator as ISubSampleGrainMeasurementAggregator;
                if (subSampleAggregator == null)
                    return;

                GrainGageCycleValue weight;
                
                if (_lastSubSampleDataNotified == subSampleAggregator.CurrentSubSample)
                    return;

                weight = subSampleAggregator.GetSubSampleWeightData(observer, cycleNumber, subSampleAggregator.CurrentSubSample);
                if (weight == null || weight.Value == null)
                    return;

                var moistureBySubSample = subSampleAggregator.GetSubSampleMoistureData(observer, cycleNumber, subSampleAggregator.CurrentSubSample);
                // Each return here leaves the sub-sample unmarked, so the next arriving value
                // retries the check.
                if(MoistureEnabled && (moistureBySubSample == null || moistureBySubSample.Value == null))
                {
                    Logger.DebugFormatted("Moisture sub-sample data has not yet been received.");
                    return;
                }

                var testWeightBySubSample = subSampleAggregator.GetSubSampleTestWeightData(observer, cycleNumber, subSampleAggregator.CurrentSubSample);
                if(TestWeightEnabled && (testWeightBySubSample == null || testWeightBySubSample.Value == null))
                {
                    Logger.DebugFormatted("Test weight sub-cycle data has not yet been received but weight {0} and moisture {1} had been", weight, moistureBySubSample);
                    return;
                }

                // Marked before sending, so a value arriving during the send does not report the
                // same sub-sample again.
                _lastSubSampleDataNotified = subSampleAggregator.CurrentSubSample;
                // Disabled readings are passed as null through the null-conditional access.
                GrainGageCycleData cycleData = new GrainGageCycleData(weight.Data, moistureBySubSample?.Data,
                                                                      testWeightBySubSample?.Data, observer, isFlush,
                                                                      GrainGageDataType.SubCycle, subSampleAggregator.CurrentSubSample);
                Logger.DebugFormatted("Notifying sub-cycle data received for cycle {0} sub-cycle {1}", cycleNumber, subSampleAggregator.CurrentSubSample);
                NotifyAttachmentsDataReceived(cycleData);
            }            
        }

        private bool InvalidateCycleDataReceived(int observer, int cycleNumber, bool isFlush)
        {
            lock(_flushCount)
            {
                // A cycle already reported stops the whole chain, including the plot check in
                // InvalidateDataReceived.
                if (_lastCycleDataNotified == cycleNumber)
                {
                    Logger.DebugFormatted("Cycle {0} data was notified previously", cycleNumber);
                    return false;
                }
                if (GrainMeasurementAggregator == null)
                    return false;

                if (!GrainMeasurementAggregator.HasWeight(observer, cycleNumber))
                    return false;

                if (MoistureEnabled && !GrainMeasurementAggregator.HasMoisture(observer, cycleNumber))
                    return false;

                // Weight is always required; moisture and test weight only when enabled, checked
                // first through the Has methods and then on the fetched values.
                if(TestWeightEnabled && !GrainMeasurementAggregator.HasTestWeight(observer, cycleNumber))
                {
                    Logger.Debug("Test weight data for cycle has not yet be retrieved");
                    return false;
                }

                var weight = GrainMeasurementAggregator.GetWeightData(observer, cycleNumber);
                var moisture = GrainMeasurementAggregator.GetMoistureData(observer, cycleNumber);
                if (MoistureEnabled && (moisture == null || moisture.Value == null))
                    return false;
                var testWeight = GrainMeasurementAggregator.GetTestWeightData(observer, cycleNumber);
                if (TestWeightEnabled && (testWeight == null || testWeight.Value == null))
                    return false;
                
                GrainGageCycleData cycleData = new GrainGageCycleData(weight.Data, moisture?.Data, testWeight?.Data,  observer, isFlush, GrainGageDataType.Cycle, cycleNumber);
                Logger.DebugFormatted("Notifying cycle data received for cycle {0}", cycleNumber);
                NotifyAttachmentsDataReceived(cycleData);
                // NotifyAttachmentsDataReceived returns at its first await, so the cycle is marked
                // while attachments may still be processing it.
                _lastCycleDataNotified = cycleNumber;
                return true;
            }
        }

        /// <summary>
        /// async void, so callers do not wait. Attachments are called one after another on a pool
        /// thread, and the wait handle is created unsignaled and set only after all of them return;
        /// if one throws, the error is logged and the handle stays unset.
        /// </summary>
        private async void NotifyAttachmentsDataReceived(GrainGageCycleData data)
        {
            // The attachment list is copied before the background run, so devices attached later
            // do not receive this record.
            var grainGageAttachments = AttachedDevices.OfType<IGrainGageAttachment>().ToList();
            if (!grainGageAttachments.Any())
                return;

            Logger.Debug(string.Format("Notifying attachments {0} data received", data.DataType));
            ManualResetEvent handle = CreateExternalWaitHandle(false);
            try
            {
                Stopwatch timer = Stopwatch.StartNew();
                await Task.Run(() =>
                {
                    foreach (var attachment in grainGageAttachments)
                        attachment.OnDataRetrieved(data);
                }).ConfigureAwait(false);
                // The elapsed time covers only the attachment calls, not the logging before them.
                Logger.Info(string.Format("It took {0} ms to notify attachments that {1} was retrieved", timer.ElapsedMilliseconds, data.DataType));
                handle.Set();
            }
            catch(Exception ex)
            {
                Logger.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Called when the test weight value has been retrieved
        /// </summary>
        protected virtual void WhenTestWeightIsRetrieved(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            // Same filters as the moisture handler, with test weight having to be enabled.
            if (!CollectionEnabled || GrainMeasurementAggregator == null || e.Diagnostic || !TestWeightEnabled)
                return;

            SetTestWeightCycleData(e, CurrentObserver, CurrentCycle);
        }

        protected virtual void SetTestWeightCycleData(DevicePropertyValueReceivedEventArgs e, int observer, int cycleNumber)
        {
            // Stores the reading and, when devices are attached, runs the same completeness chain
            // as the other readings.
            GrainMeasurementAggregator.SetTestWeightData((double) e.Value, observer, cycleNumber, e.DependencyValues);
            if (AttachedDevices != null && AttachedDevices.Count > 0)
            {
                InvalidateDataReceived(observer, cycleNumber);
            }
        }

        /// <summary>
        /// Occurs when the weight sensor has acquired the weight
        /// </summary>
        protected virtual void WhenWeightIsRetrieved(object sender, DevicePropertyValueReceivedEventArgs e)
        {
            // Unlike moisture and test weight, weight is stored whenever collection is active,
            // without checking WeightEnabled.
            if (!CollectionEnabled || GrainMeasurementAggregator == null || e.Diagnostic)
                return;

            SetWeightCycleData(e, CurrentObserver, CurrentCycle);
        }

        protected virtual void SetWeightCycleData(DevicePropertyValueReceivedEventArgs e, int observer, int cycleNumber)
        {
            Logger.DebugFormatted("Adding weight data {0:N2} for observer {1} on cycle {2}", e.Value, observer, cycleNumber);
            // The cast requires e.Value to be a boxed double; the dependency values travel with
            // the reading into the aggregator.
            GrainMeasurementAggregator.SetWeightData((double)e.Value, observer, cycleNumber, e.DependencyValues);
            if (AttachedDevices != null && AttachedDevices.Count > 0)
            {
                InvalidateDataReceived(observer, cycleNumber);
            }
        }

        protected override void OnPlotCompleted(int observer, int currentCycle)
        {
            try
            {
                // Waits up to five seconds for attachment processing before base completion; a
                // timeout is logged, not thrown.
                var handle = AttachedDataProcessingHandle;
                if(handle != null && !handle.WaitOne(5000))
                {
                    Logger.Error("Attachment data was not processed in the expected time");
                }

                base.OnPlotCompleted(observer, currentCycle);
            }
            finally
            {
                // The finally block clears the observer's data in the aggregator even if base
                // completion throws, so the next plot starts empty.
                if(GrainMeasurementAggregator != null)
                    GrainMeasurementAggregator.Reset(observer);
            }
        }
        
        protected override void NotifyPlotCompleted(int observer, int currentCycle)
        {
            // The same five-second wait guards the completion notification, so attachments
            // normally finish the last cycle before they hear that the plot is complete.
            var handle = AttachedDataProcessingHandle;
            if(handle != null && !handle.WaitOne(5000))
            {
                Logger.Error("Notify plot complete timed out waiting for attached data event");
            }
            base.NotifyPlotCompleted(observer, currentCycle);
        }

        protected override void OnPlotStarted(int observer, int currentCycle)
        {
            // Clearing the markers lets cycle and sub-sample numbers reused in a new plot be
            // reported again; the observer's flush count starts over at 0.
            this._lastCycleDataNotified = null;
            this._lastSubSampleDataNotified = null;
            if (_flushCount.ContainsKey(observer))
            {
                _flushCount[observer] = 0;
            }
            base.OnPlotStarted(observer, currentCycle);
        }

        protected override void StartCollection(CollectionMode collectionMode)
        {
            // Defaults of Unit.None and empty dependency maps let the aggregator always receive
            // non-null arguments when a source is absent.
            DevicePropertyUnits wUnits = new DevicePropertyUnits(Unit.None);
            DevicePropertyUnits moUnits = new DevicePropertyUnits(Unit.None);
            DevicePropertyUnits tUnits = new DevicePropertyUnits(Unit.None);

            var wUnitsDependency = new Dictionary<string, IDeviceProperty>();
            var moUnitsDependency = new Dictionary<string, IDeviceProperty>();
            var tUnitsDependency = new Dictionary<string, IDeviceProperty>();

            if (WeightDataSource != null)
            {
                wUnits = WeightDataSource.DevicePropertyUnits;
                // Dependencies are keyed by property name; duplicate names make ToDictionary throw
                // ArgumentException.
                wUnitsDependency = WeightDataSource.Dependencies.ToDictionary(property => property.Name, property => property);
                // Handlers added here are removed in StopCollection with the same method
                // references.
                WeightDataSource.ValueReceived += WhenWeightIsRetrieved;
            }

            if (MoistureDataSource != null)
            {
                moUnits = MoistureDataSource.DevicePropertyUnits;
                moUnitsDependency = MoistureDataSource.Dependencies.ToDictionary(property => property.Name, property => property);
                MoistureDataSource.ValueReceived += WhenMoistureIsRetrieved;
            }

            if (TestWeightDataSource != null)
            {
                tUnits = TestWeightDataSource.DevicePropertyUnits;
                tUnitsDependency = TestWeightDataSource.Dependencies.ToDictionary(property => property.Name, property => property);
                TestWeightDataSource.ValueReceived += WhenTestWeightIsRetrieved;
            }

            // A new aggregator replaces any earlier one each time collection starts.
            GrainMeasurementAggregator = GetGrainMeasurementAggregator(wUnits, wUnitsDependency, moUnits, moUnitsDependency, tUnits, tUnitsDependency);
        }
        
        /// <summary>
        /// Virtual factory; a derived gage can return an aggregator that implements
        /// ISubSampleGrainMeasurementAggregator to turn on sub-cycle notifications.
        /// </summary>
        protected virtual IGrainMeasurementAggregator GetGrainMeasurementAggregator(DevicePropertyUnits weightUnits, Dictionary<string, IDeviceProperty> weightDependencyUnits,
                                                                    DevicePropertyUnits moistureUnits, Dictionary<string, IDeviceProperty> moistureDependencyUnits,
                                                                    DevicePropertyUnits testWeightUnits, Dictionary<string, IDeviceProperty> testWeightDependencyUnits)
        {
            // The threshold is read at creation and passed into the aggregator.
            return new GrainMeasurementAggregator(weightUnits, weightDependencyUnits, 
                moistureUnits, moistureDependencyUnits, 
                testWeightUnits, testWeightDependencyUnits, MinimumWeightThreshold);
        }

        protected override void StopCollection(CollectionMode collectionMode)
        {
            if (WeightDataSource != null)
            {
                WeightDataSource.ValueReceived -= WhenWeightIsRetrieved;
            }
            if(MoistureDataSource != null)
            {
                MoistureDataSource.ValueReceived -= WhenMoistureIsRetrieved;
            }
            if(TestWeightDataSource != null)
            {
                TestWeightDataSource.ValueReceived -= WhenTestWeightIsRetrieved;
            }

            // With the aggregator null, the value handlers and the plot check become no-ops until
            // the next StartCollection.
            this.GrainMeasurementAggregator = null;            
        }

        #region ICollectionInfo

        public string CollectionVerbage
        {
            get { return Resource.Harvest; }
        }

        public string CollectionImagePath
        {
            get { return ImagePath; }
        }

        #endregion

        #region Event Helpers

        /// <summary>
        /// Raises <see cref="GleanStarted"/>
        /// </summary>
        protected virtual void RaiseGleanStart()
        {
            // Local copy for the same reason as in RaiseTared; handlers run on the calling thread.
            var handler = GleanStarted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises the <see cref="GleanStopped"/>
        /// </summary>
        protected virtual void RaiseGleanStopped()
        {
            // Raised by ExitGlean after IsGleanModeActive has been cleared.
            var handler = GleanStopped;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}
