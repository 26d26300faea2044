using System;
using System.Collections.Generic;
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
        public void CycleScriptSeesHeaderVariablesAndDeviceAndCompletesSuccessfully()
        {
            using var runner = new DeviceScriptRunner("Meter");
            var meter = new Meter(runner);
            runner.AddVariable(new ScriptVariable(ReservedScriptVariables.Device, meter));
            runner.Header.Add("from ELBELIA.Devices.Scripting import ScriptUtilitiesModule as utils", "factor = 2");
            runner.LoadCycleScript(CycleScriptType.Plot, 1, "utils.delay(1)\ndevice.Reading = sum(weights) * factor");
            var completed = new List<CycleScriptCompletedEventArgs>();
            runner.CycleScriptCompleted += (s, e) => completed.Add(e);

            runner.RunCycleScript(CycleScriptType.Plot, 1, new ScriptVariable("weights", new List<double> { 1.5, 2.5 }));

            Assert.Equal(8.0, meter.Reading);
            var done = Assert.Single(completed);
            Assert.Equal((CycleScriptType.Plot, 1, DeviceScriptStatus.Successful), (done.ScriptType, done.Observer, done.ScriptStatus));
            Assert.False(runner.HasRunningOrQueuedCycleScript(CycleScriptType.Plot, 1));
        }

        [Fact]
        public void RaisingScriptSurfacesItsErrorAndSysExitAbortsWithItsCode()
        {
            using var runner = new DeviceScriptRunner("Meter");
            runner.LoadDeviceScript(DeviceScriptType.Tare, "raise ValueError('load cell not settled')");
            runner.LoadDeviceScript(DeviceScriptType.GleanStop, "import sys\nsys.exit(3)");

            var error = Assert.Throws<DeviceScriptException>(() => runner.RunDeviceScript(DeviceScriptType.Tare));
            Assert.Contains("ValueError: load cell not settled", error.Message);
            Assert.NotNull(error.InnerException);

            DeviceScriptCompletedEventArgs exit = null;
            runner.DeviceScriptCompleted += (s, e) => exit = e;
            Assert.Throws<DeviceScriptException>(() => runner.RunDeviceScript(DeviceScriptType.GleanStop));
            Assert.Equal((DeviceScriptStatus.Aborted, 3), (exit.ScriptStatus, exit.ErrorCode));

            var custom = new TaskCompletionSource<ScriptCompletedEventArgs>();
            runner.CustomScriptCompleted += (s, e) => custom.TrySetResult(e);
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
                runner.Suspend();
            };

            runner.QueueCycleScript(CycleScriptType.Strip, 1);

            Assert.True(SpinWait.SpinUntil(() => schedulerThread != null, 10000));
            Assert.True(schedulerThread.Join(10000));
            Assert.Equal(new[] { DeviceScriptStatus.Successful }, completed);
        }
    }
}
