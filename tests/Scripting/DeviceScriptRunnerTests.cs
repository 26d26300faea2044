/*
 * Exercises DeviceScriptRunner, which runs Python-syntax scripts against a device, both directly
 * and through a queue. Meter is a minimal ScriptedDevice whose Reading a script can set through
 * the device variable. The tests cover synchronous runs and queued runs on the runner's scheduler
 * thread, completion events with status and exit code, calling Suspend from a completion handler,
 * queuing the same device script twice, and equality of the runner's CycleScriptKey against null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Scripting;
using Xunit;

namespace Tests.Scripting
{
    public class Meter : ScriptedDevice
    {
        public Meter(IDeviceScriptRunner runner) : base(runner, new DeviceDebugLogger()) { }

        public double Reading { get; set; }
        public override string Name => "Meter";
        public override string Version => "1";
        public override string ModuleName => "Meter";
        public override string DisplayName => "Meter";
        public override IDescriptionProvider DescriptionProvider => null;
        public override void SaveSettings() { }
        public override void RefreshSettings() { }
        protected override bool EnableDevice() => true;
    }

    public class DeviceScriptRunnerTests
    {
        [Fact]
        public void CycleAndCustomScriptsSeeHeaderVariablesAndDeviceAndCompleteSuccessfully()
        {
            using var runner = new DeviceScriptRunner("Meter");
            var meter = new Meter(runner);
            runner.AddVariable(new ScriptVariable(ReservedScriptVariables.Device, meter));
            // Both the cycle script and the custom script below can use utils and factor, so
            // header lines are in effect for each kind of script.
            runner.Header.Add("from ELBELIA.Devices.Scripting import ScriptUtilitiesModule as utils", "factor = 2");
            runner.LoadCycleScript(CycleScriptType.Plot, 1, "utils.delay(1)\ndevice.Reading = sum(weights) * factor");
            var completed = new List<CycleScriptCompletedEventArgs>();
            runner.CycleScriptCompleted += (s, e) => completed.Add(e);

            // weights sums to 4.0 and factor is 2, so the script sets Reading to 8.0.
            runner.RunCycleScript(CycleScriptType.Plot, 1, new ScriptVariable("weights", new List<double> { 1.5, 2.5 }));

            Assert.Equal(8.0, meter.Reading);
            var done = Assert.Single(completed);
            Assert.Equal((CycleScriptType.Plot, 1, DeviceScriptStatus.Successful), (done.ScriptType, done.Observer, done.ScriptStatus));
            // Once RunCycleScript returns, the script is neither running nor queued, so the call
            // completes the script before returning.
            Assert.False(runner.HasRunningOrQueuedCycleScript(CycleScriptType.Plot, 1));

            runner.RunCustomScript("device.Reading = 5 * factor");
            // With factor still 2 from the header, 5 * factor gives 10.0.
            Assert.Equal(10.0, meter.Reading);
        }

        [Fact]
        public void RaisingScriptSurfacesItsErrorAndSysExitAbortsWithItsCode()
        {
            using var runner = new DeviceScriptRunner("Meter");
            runner.LoadDeviceScript(DeviceScriptType.Tare, "raise ValueError('load cell not settled')");
            runner.LoadDeviceScript(DeviceScriptType.GleanStop, "import sys\nsys.exit(3)");

            // An uncaught Python exception surfaces as DeviceScriptException. Its message includes
            // the Python exception type and text, and the underlying exception is kept as
            // InnerException.
            var error = Assert.Throws<DeviceScriptException>(() => runner.RunDeviceScript(DeviceScriptType.Tare));
            Assert.Contains("ValueError: load cell not settled", error.Message);
            Assert.NotNull(error.InnerException);

            DeviceScriptCompletedEventArgs exit = null;
            runner.DeviceScriptCompleted += (s, e) => exit = e;
            // sys.exit(3) still makes RunDeviceScript throw, but the completion event reports
            // Aborted with code 3. The handler is attached after the Tare run, so exit holds only
            // the GleanStop result.
            Assert.Throws<DeviceScriptException>(() => runner.RunDeviceScript(DeviceScriptType.GleanStop));
            Assert.Equal((DeviceScriptStatus.Aborted, 3), (exit.ScriptStatus, exit.ErrorCode));

            var custom = new TaskCompletionSource<ScriptCompletedEventArgs>();
            runner.CustomScriptCompleted += (s, e) => custom.TrySetResult(e);
            // A queued custom script runs asynchronously, so its result arrives only through
            // CustomScriptCompleted; TrySetResult tolerates the event being raised again.
            runner.QueueCustomScript("import sys\nsys.exit(5)");
            Assert.True(custom.Task.Wait(10000));
            Assert.Equal((DeviceScriptStatus.Aborted, 5), (custom.Task.Result.ScriptStatus, custom.Task.Result.ErrorCode));
        }

        [Fact]
        public void SuspendFromCompletionHandlerEndsSchedulerWithoutSecondCompletion()
        {
            using var runner = new DeviceScriptRunner("Meter");
            runner.LoadCycleScript(CycleScriptType.Strip, 1, "done = True");
            var completed = new List<DeviceScriptStatus>();
            Thread schedulerThread = null;
            runner.CycleScriptCompleted += (s, e) =>
            {
                completed.Add(e.ScriptStatus);
                schedulerThread = Thread.CurrentThread;
                // Suspend is called on the scheduler thread itself. The later Join proves that the
                // scheduler loop then exits, and the single Successful entry shows that no second
                // completion was raised.
                runner.Suspend();
            };

            runner.QueueCycleScript(CycleScriptType.Strip, 1);

            Assert.True(SpinWait.SpinUntil(() => schedulerThread != null, 10000));
            Assert.True(schedulerThread.Join(10000));
            Assert.Equal(new[] { DeviceScriptStatus.Successful }, completed);
        }

        [Fact]
        public void DeviceScriptQueuedTwiceStaysQueuedAndCallbackEndsBeforeRunReturns()
        {
            using var runner = new DeviceScriptRunner("Meter");
            runner.LoadDeviceScript(DeviceScriptType.Tare, "gate.Wait()");
            runner.LoadDeviceScript(DeviceScriptType.GleanStart, "pass");
            var starts = 0;
            runner.DeviceScriptStarting += (s, e) => Interlocked.Increment(ref starts);
            var second = new ManualResetEventSlim();
            // The first Tare gets an already-set gate and finishes at once, while the second
            // blocks on its own gate. Two starts therefore prove the second queued request was run
            // rather than merged into the first.
            runner.QueueDeviceScript(DeviceScriptType.Tare, new ScriptVariable("gate", new ManualResetEventSlim(true)));
            runner.QueueDeviceScript(DeviceScriptType.Tare, new ScriptVariable("gate", second));
            Assert.True(SpinWait.SpinUntil(() => starts == 2, 10000));
            // While the second Tare waits on its gate, the script type counts as running.
            Assert.True(runner.HasRunningOrQueuedDeviceScript(DeviceScriptType.Tare));
            second.Set();
            Assert.True(SpinWait.SpinUntil(() => !runner.HasRunningOrQueuedDeviceScript(DeviceScriptType.Tare), 10000));

            var returned = new ManualResetEventSlim();
            string seen = null;
            // The callback waits up to 500 ms for returned, which is set only after
            // RunDeviceScript returns. Seeing "before return" shows that the callback finishes
            // before the run call returns.
            runner.RunDeviceScript(DeviceScriptType.GleanStart, e => seen = returned.Wait(500) ? "after return" : "before return");
            returned.Set();
            Assert.Equal("before return", seen);
        }

        [Fact]
        public void CycleScriptKeyComparedWithNullIsUnequal()
        {
            // The key type is looked up by its full name, so renaming or moving it breaks this
            // test at run time.
            var keyType = typeof(DeviceScriptRunner).Assembly.GetType("ELBELIA.Devices.Scripting.CycleScriptKey");
            var key = Activator.CreateInstance(keyType, CycleScriptType.Plot, 1);
            var results = new[] { new[] { key, null }, new[] { null, key } }.SelectMany(args => new[]
                { keyType.GetMethod("op_Equality").Invoke(null, args), keyType.GetMethod("op_Inequality").Invoke(null, args) });
            var typedEquals = keyType.GetMethod("Equals", new[] { keyType }).Invoke(key, new object[] { null });
            // The expected order is key == null false, key != null true, null == key false, null
            // != key true, then the typed Equals(null) false.
            Assert.Equal(new object[] { false, true, false, true, false }, results.Append(typedEquals));
        }
    }
}
