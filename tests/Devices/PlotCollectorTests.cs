/*
 * Runs plot collectors end to end with cycle scripts and checks the order of events, attachment
 * hooks and collected grain data. Recorder is an attachment that queues the hooks and data it
 * receives and signals when a plot completes, so the tests can block until the scripts' threads
 * are done. Harvester is a strip-mode collector whose scripts count passes. Gage is a grain gage
 * whose plot script reports weight, moisture and test weight through five detached data-source
 * properties, using either the plain or the sub-sample aggregator.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.Devices;
using ELBELIA.Devices.Actuators;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Scripting;
using Xunit;

namespace Tests.Devices
{
    // Device scripts run on IronPython through DeviceScriptRunner, as the program runs them: on Linux that needs
    // gaps.md C3 (ScriptTaskScheduler's MTA apartment and Thread.Abort) and C4 (PythonEngineWrapper's running directory).
    public class PlotCollectorTests
    {
        public class Recorder : Device, IGrainGageAttachment
        {
            /// <summary>
            /// Hooks holds the pre-plot, cycle and plot hooks as text in arrival order; the tests
            /// read it only after PlotDone is set.
            /// </summary>
            public readonly ConcurrentQueue<string> Hooks = new ConcurrentQueue<string>();
            public readonly ConcurrentQueue<GrainGageCycleData> Data = new ConcurrentQueue<GrainGageCycleData>();
            /// <summary>
            /// Set by CompletePlot; a test that runs more than one plot resets it before each.
            /// </summary>
            public readonly ManualResetEventSlim PlotDone = new ManualResetEventSlim();
            public Recorder() : base(new DeviceDebugLogger()) { }
            public override string Name => "Recorder";
            public override string Version => "1";
            protected override bool EnableDevice() => true;
            protected override void DisableDevice() { }
            public void OnDataRetrieved(GrainGageCycleData data) => Data.Enqueue(data);
            public void PrePlotHook(int observer, int currentCycle, int cyclesCompleted) => Hooks.Enqueue("pre-plot " + observer);
            /// <summary>
            /// Writes "cycle N" and appends " flush" for a flush cycle, the form the strip test
            /// expects.
            /// </summary>
            public void CompleteCycle(int observer, int cycle, int completedCycles, bool flush) => Hooks.Enqueue("cycle " + cycle + (flush ? " flush" : ""));
            /// <summary>
            /// Logs the completed cycle count before signalling PlotDone, so a test waiting on it
            /// finds the plot entry already queued.
            /// </summary>
            public void CompletePlot(int observer, int currentCycle, int completedCycles) { Hooks.Enqueue("plot " + completedCycles); PlotDone.Set(); }
            public void AttachToCollector(IPlotCollector collector) { }
            public void DetachFromCollector(IPlotCollector collector) { }
            public void HandleEnterPress() { }
            public void PostCycleHook(int observer, int cycle, int completedCycles, bool flush) { }
            public void PostPlotHook(int observer, int currentCycle, int completedCycles) { }
            public void PostScriptHook(int observer, CycleScriptType scriptType, DeviceScriptStatus scriptStatus, int errorCode, Exception exception) { }
            public void PreCycleHook(int observer, int cycle, int completedCycles, bool flush) { }
            public void PreScriptHook(int observer, CycleScriptType scriptType) { }
            public void SetupForCollect() { }
            public DataPosition DataPosition { get; set; }
            public IdentifierConfiguration Identifiers { get; set; }
            public int ScriptTimeoutExtension => 0;
            public CycleLock LockAsserted => CycleLock.None;
            public event EventHandler<CycleLock> LockAssertionChanged { add { } remove { } }
        }

        public class Harvester : PlotCollector
        {
            public Harvester() : base(new DeviceScriptRunner("Harvester"), new DeviceDebugLogger())
            {
                // Both scripts add one to Passes on the collector, which the scripts see as
                // device, so a strip of two cycles and one flush ends with Passes at 3.
                ScriptRunner.LoadCycleScript(CycleScriptType.Strip, Observer.Single, "device.Passes += 1");
                ScriptRunner.LoadCycleScript(CycleScriptType.Flush, Observer.Single, "device.Passes += 1");
            }

            public int Passes { get; set; }
            /// <summary>
            /// Queues the flush script for the current observer, which the strip test expects to
            /// run as a flush cycle that completes the plot.
            /// </summary>
            public void EndStrip() => QueueScript(CycleScriptType.Flush, CurrentObserver);
            protected override void Cycle(CollectionMode mode) => QueueScript(CycleScriptType.Strip, CurrentObserver);
            /// <summary>
            /// Only strip mode is accepted, so the tests set CollectionMode to Strip before
            /// StartCollection.
            /// </summary>
            public override bool CanCollectInMode(CollectionMode mode) => mode == CollectionMode.Strip;
            public override bool SupportsCountdown => false;
            public override bool IsManualCycleAllowed => true;
            public override int TotalObservers => 1;
            public override string Name => "Harvester";
            public override string Version => "1";
            protected override bool EnableDevice() => true;
            protected override void NotifyCountdownTimerStarted(CollectionMode mode) { }
            protected override void OnCountdownTimerExpired(CollectionMode mode) { }
            protected override void StartCollection(CollectionMode mode) { }
            protected override void StopCollection(CollectionMode mode) { }
        }

        public class Gage : HMGrainGage
        {
            /// <summary>
            /// Detached double properties turned into data sources; _cycleTime and _remaining are
            /// used only by the sub-sample aggregator.
            /// </summary>
            private readonly DeviceProperty<double> _weight, _moisture, _testWeight, _cycleTime, _remaining;

            public Gage() : base(new DeviceScriptRunner("Gage"), new DeviceDebugLogger())
            {
                _weight = Source("Weight");
                _moisture = Source("Moisture");
                _testWeight = Source("TestWeight");
                _cycleTime = Source("CycleTime");
                _remaining = Source("Remaining");
                // Ties weight and test weight through AsDependency; with sub-samples on, the last
                // test expects a test weight set before its weight to still yield one sub-cycle
                // record per plot.
                _weight.AsDependency(_testWeight);
                // The default plot script reports 1000, 13 and 76 through Measure; some tests
                // replace it with a script that sets the readings directly.
                ScriptRunner.LoadCycleScript(CycleScriptType.Plot, Observer.Single, "device.Measure(1000.0, 13.0, 76.0)");
                ScriptRunner.LoadDeviceScript(DeviceScriptType.Tare, "device.Tares += 1");
            }

            /// <summary>
            /// Registers name as a detached double property and makes it a data source, cast back
            /// to the typed property so the gage can set double values on it.
            /// </summary>
            private DeviceProperty<double> Source(string name) =>
                (DeviceProperty<double>)RegisterDetachedProperty<double>(name, new DevicePropertyMetadata(name)).AsDataSource();

            public int Tares { get; set; }
            public bool SubSamples { get; set; }

            // The readings arrive on the CAN receive thread while the cycle script waits for them.
            public void Measure(double weight, double moisture, double testWeight) => Task.Run(() => Report(weight, moisture, testWeight)).Wait();

            // The script itself reports the readings, on the script's own thread.
            public void Report(double weight, double moisture, double testWeight)
            {
                // Setting each source's value is how a reading reaches the gage; the order here is
                // weight, moisture, then test weight.
                _weight.SetValue(weight);
                _moisture.SetValue(moisture);
                _testWeight.SetValue(testWeight);
            }

            /// <summary>
            /// When SubSamples is set, a sub-sample aggregator is built with _cycleTime and
            /// _remaining; otherwise the base gage's aggregator is used. Tests set SubSamples in
            /// the initializer, before Enable.
            /// </summary>
            protected override IGrainMeasurementAggregator GetGrainMeasurementAggregator(DevicePropertyUnits weightUnits, Dictionary<string, IDeviceProperty> weightDependencies,
                DevicePropertyUnits moistureUnits, Dictionary<string, IDeviceProperty> moistureDependencies,
                DevicePropertyUnits testWeightUnits, Dictionary<string, IDeviceProperty> testWeightDependencies) => SubSamples
                ? new SubSampleGrainMeasurementAggregator(weightUnits, weightDependencies, moistureUnits, moistureDependencies, testWeightUnits, testWeightDependencies, 0, "Weight", _cycleTime, _remaining)
                : base.GetGrainMeasurementAggregator(weightUnits, weightDependencies, moistureUnits, moistureDependencies, testWeightUnits, testWeightDependencies);

            // A sub-sampling gage reports each weight as the first sub-sample of its cycle.
            protected override void SetWeightCycleData(DevicePropertyValueReceivedEventArgs e, int observer, int cycleNumber)
            {
                (GrainMeasurementAggregator as SubSampleGrainMeasurementAggregator)?.SetWeightSubSampleData(e, observer, 1, cycleNumber);
                // With the plain aggregator the conditional call above does nothing, so only this
                // cycle record is made.
                base.SetWeightCycleData(e, observer, cycleNumber);
            }

            protected override void Cycle(CollectionMode mode) => QueueScript(CycleScriptType.Plot, CurrentObserver);
            public override IDataSourceProperty WeightDataSource => _weight;
            public override IDataSourceProperty MoistureDataSource => _moisture;
            public override IDataSourceProperty TestWeightDataSource => _testWeight;
            public override bool CanCollectInMode(CollectionMode mode) => mode == CollectionMode.Plot;
            public override bool SupportsCountdown => false;
            public override bool IsManualCycleAllowed => true;
            public override int TotalObservers => 1;
            public override string Name => "Gage";
            public override string Version => "1";
            protected override bool EnableDevice() => true;
            protected override void NotifyCountdownTimerStarted(CollectionMode mode) { }
            protected override void OnCountdownTimerExpired(CollectionMode mode) { }
            protected override void OnDiagnosticsDisable() { }
            protected override void OnDiagnosticsEnable() { }
            public override event EventHandler AutoManualModeChanged { add { } remove { } }
            public override IList<IActuator> Actuators => new List<IActuator>();
            public override AutoManualMode AutoManualMode => default;
            public override int FlushesDuringStrip => 1;
            public override bool HaltOnLimitSwitchTimeout { get; set; }
            public override bool HaltOnTareWarning { get; set; }
            public override double MinimumWeightThreshold { get; set; }
            public override bool RepetitiveWeightSupported => false;
            public override TestWeightType TestWeightType => default;
            public override void Print(string data) { }
            public override IMoistureCurveProvider MoistureCurveProvider => null;
            public override IMoistureCurveConfigurable MoistureCurveConfigurable { get; set; }
            public override Task SetExternalTripSource(bool isExternalTripSource) => Task.CompletedTask;
            public override void RunTripCycle() { }
            public override IDeviceCommandResult ResetSettings(DeviceCommandCallback callback) => null;
            public override bool SkipInitialization { get; set; }
            public override bool SkipModuleValidation { get; set; }
            public override ICanPort CanPort => null;
        }

        [Fact]
        public void StripOfCyclesIsCollectedAsOnePlot()
        {
            using var harvester = new Harvester();
            var recorder = new Recorder();
            var events = new List<string>();
            harvester.PlotStarted += (s, e) => events.Add("plot started " + e.Observer);
            harvester.CycleStarted += (s, e) => events.Add("cycle " + e.CurrentCycle + " started");
            harvester.CycleCompleted += (s, e) => events.Add("cycle " + e.CurrentCycle + " completed" + (e.FlushCycle ? " flush" : ""));
            harvester.PlotCompleted += (s, e) => events.Add("plot completed " + e.Observer + " after " + e.CompletedCycles);
            harvester.AttachAttachment(recorder);
            harvester.Enable();
            harvester.CollectionMode = CollectionMode.Strip;

            // Two manual cycles and the flush make three cycles in one plot; the wait allows up to
            // ten seconds for the scripts to finish.
            harvester.StartCollection();
            harvester.Cycle();
            harvester.Cycle();
            harvester.EndStrip();
            Assert.True(recorder.PlotDone.Wait(10000));
            harvester.StopCollection();

            // Started and completed events bracket each cycle, only the third carries the flush
            // flag, and the plot completes after 3 cycles.
            Assert.Equal(new[] { "plot started 1", "cycle 1 started", "cycle 1 completed", "cycle 2 started", "cycle 2 completed",
                "cycle 3 started", "cycle 3 completed flush", "plot completed 1 after 3" }, events);
            Assert.Equal(new[] { "pre-plot 1", "cycle 1", "cycle 2", "cycle 3 flush", "plot 3" }, recorder.Hooks);
            Assert.Equal(3, harvester.Passes);
            Assert.False(harvester.CollectionEnabled);
        }

        [Fact]
        public void AnAbortedScriptCompletesThePlotsOfTheOtherObserversToo()
        {
            using var harvester = new Harvester();
            var completed = new ConcurrentQueue<int>();
            // Observer 2's strip script calls sys.exit(3), and the ErrorOccurred handler sets
            // Abort for any error it receives.
            harvester.ScriptRunner.LoadCycleScript(CycleScriptType.Strip, 2, "import sys\nsys.exit(3)");
            harvester.PlotCompleted += (s, e) => completed.Enqueue(e.Observer);
            harvester.ErrorOccurred += (s, e) => e.Abort = true;
            harvester.Enable();
            harvester.CollectionMode = CollectionMode.Strip;

            harvester.StartCollection();
            // Observer 1's cycle is queued first and observer 2's failing script second, so both
            // observers have a plot under way when the abort comes.
            harvester.Cycle();
            harvester.ScriptRunner.QueueCycleScript(CycleScriptType.Strip, 2);

            Assert.True(SpinWait.SpinUntil(() => completed.Count == 2, 5000));
            // The aborted observer's plot is expected to complete first and observer 1's second,
            // with collection ending disabled; SpinUntil allows five seconds for both.
            Assert.Equal(new[] { 2, 1 }, completed);
            Assert.False(harvester.CollectionEnabled);
        }

        [Fact]
        public void GrainGagePassesCycleAndPlotDataToItsAttachments()
        {
            using var gage = new Gage();
            var recorder = new Recorder();
            var tared = 0;
            gage.Tared += (s, e) => tared++;
            gage.AttachAttachment(recorder);
            gage.Enable();

            // Tare runs the tare script once, which is counted both by the Tared event and by the
            // script's own Tares counter.
            gage.Tare();
            gage.StartCollection();
            gage.Cycle();
            Assert.True(recorder.PlotDone.Wait(10000));
            gage.StopCollection();

            Assert.Equal(1, tared);
            Assert.Equal(1, gage.Tares);
            // Ordering by DataType puts the plot record before the cycle record in the expected
            // list; each record carries the single cycle's readings and a count of 1.
            var data = recorder.Data.OrderBy(d => d.DataType).Select(d => $"{d.DataType} {d.Weight} {d.Moisture} {d.TestWeight} x{d.Count}");
            Assert.Equal(new[] { "Plot 1000 13 76 x1", "Cycle 1000 13 76 x1" }, data);
            // A plot-mode cycle is not a flush, so the hook reads "cycle 1" without the flush
            // suffix.
            Assert.Equal(new[] { "pre-plot 1", "cycle 1", "plot 1" }, recorder.Hooks);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ReadingsReportedByThePlotScriptCompleteThePlotPromptly(bool subSamples)
        {
            using var gage = new Gage { SubSamples = subSamples };
            var recorder = new Recorder();
            // Report runs on the script's own thread rather than through Measure's extra task, and
            // the plot must still complete within five seconds with either aggregator.
            gage.ScriptRunner.LoadCycleScript(CycleScriptType.Plot, Observer.Single, "device.Report(5.0, 20.0, 72.0)");
            gage.AttachAttachment(recorder);
            gage.Enable();

            gage.StartCollection();
            gage.Cycle();
            Assert.True(recorder.PlotDone.Wait(5000));
            gage.StopCollection();

            Assert.Contains("Plot 5 20 72", recorder.Data.Select(d => $"{d.DataType} {d.Weight} {d.Moisture} {d.TestWeight}"));
        }

        [Theory]
        [InlineData(false, "Moisture", "Cycle 5, Plot 5")]
        [InlineData(false, "TestWeight", "Cycle 5, Plot 5")]
        [InlineData(true, "Moisture", "Cycle 5, Plot 5, SubCycle 5")]
        public void ReadingsOfADisabledSourceAreNotAwaited(bool subSamples, string disabled, string expected)
        {
            using var gage = new Gage { SubSamples = subSamples };
            var recorder = new Recorder();
            gage.ScriptRunner.LoadCycleScript(CycleScriptType.Plot, Observer.Single, "device.Report(5.0, 20.0, 72.0)");
            gage.AttachAttachment(recorder);
            gage.Enable();
            (disabled == "Moisture" ? gage.MoistureDataSource : gage.TestWeightDataSource).IsEnabled = false;

            // The chosen source was disabled after Enable and before this StartCollection; the
            // plot must complete without its reading.
            gage.StartCollection();
            gage.Cycle();
            Assert.True(recorder.PlotDone.Wait(5000));
            gage.StopCollection();

            // Records are listed as type and weight and sorted as text, so Cycle, Plot and
            // SubCycle appear in that order; the sub-sample gage adds one SubCycle record.
            Assert.Equal(expected, string.Join(", ", recorder.Data.Select(d => $"{d.DataType} {d.Weight}").OrderBy(s => s)));
        }

        [Fact]
        public void ATestWeightReadBeforeItsSubSampleWeightWaitsForTheWeight()
        {
            using var gage = new Gage { SubSamples = true };
            var recorder = new Recorder();
            // The script sets test weight, then moisture, then weight through the data sources
            // directly, so the test weight arrives before the weight of its sub-sample.
            gage.ScriptRunner.LoadCycleScript(CycleScriptType.Plot, Observer.Single,
                "device.TestWeightDataSource.SetValue(72.0)\ndevice.MoistureDataSource.SetValue(20.0)\ndevice.WeightDataSource.SetValue(5.0)");
            gage.AttachAttachment(recorder);
            gage.Enable();

            gage.StartCollection();
            for (var plot = 0; plot < 2; plot++)
            {
                // Resetting before each cycle keeps the wait from returning on the previous plot's
                // signal.
                recorder.PlotDone.Reset();
                gage.Cycle();
                Assert.True(recorder.PlotDone.Wait(5000));
            }
            gage.StopCollection();

            // Two plots are expected to give exactly two SubCycle records, one per plot.
            Assert.Equal(2, recorder.Data.Count(d => d.DataType == GrainGageDataType.SubCycle));
        }
    }
}
