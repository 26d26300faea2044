/*
 * Runs a test device, Scale, with one module, Hopper, through enabling, failed enabling, saving
 * settings, grouping settings and polling a diagnostic property. Reply stands in for device
 * commands and returns an already completed result, so settings queries and stores finish at once.
 * The diagnostic poller runs on its own, and the tests wait for it with spin waits. The last test
 * drives a CommandDevicePropertyPoller directly, with results that the test completes by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.Devices;
using ELBELIA.Devices.Commands;
using ELBELIA.Devices.DeviceProperties;
using SELVEREN.Common.Units;
using Xunit;

namespace Tests.Devices
{
    public class DeviceLifecycleTests
    {
        /// <summary>
        /// Either runs the read action and completes with success, or completes with the given
        /// error, before returning. Any wait on the result therefore ends at once.
        /// </summary>
        private static IDeviceCommandResult Reply(Action read, Exception error = null)
        {
            var result = new DeviceCommandResult(0);
            if (error == null) { read(); result.Complete(true); }
            else result.Complete(error, true);
            return result;
        }

        private class Hopper : DeviceModule
        {
            public readonly DeviceSetting<int> Capacity;
            public readonly DeviceProperty Temperature;
            public readonly CommandDevicePropertyPoller Poller;
            public Exception QueryFailure;
            public int Saved;
            public int DisableTimeouts;
            private double _reading;

            public Hopper()
            {
                // Querying Capacity sets it to 250, or fails with QueryFailure when that field is
                // set. Until a query succeeds, the value is the default of 100.
                Capacity = RegisterSetting<int>("Capacity", propertyGroup: new DevicePropertyGrouping("Hopper", "Size", 2),
                    queryFunc: () => Reply(() => Capacity.SetValue(250), QueryFailure), validator: new NumericPropertyValueValidator(0, 1000), defaultValue: 100);
                // Each poll adds 0.5 to the reading and stores it as Temperature, so the third
                // poll gives 1.5.
                Poller = new CommandDevicePropertyPoller(() => Reply(() => TrySetPropertyValue("Temperature", _reading += 0.5, true)), "Temperature") { Throttle = 20 };
                Temperature = RegisterDetachedProperty<double>("Temperature", new DevicePropertyMetadata("Temperature"),
                        new DevicePropertyValueMetadata(new DecimalPropertyValueValidator(-40, 100, 1), new DevicePropertyUnits(Unit.Celsius)))
                    .AsDiagnostic(Poller, new DevicePropertyGrouping("Hopper", "Sensors"));
            }

            public void Power(bool on) => IsEnabled = on;
            /// <summary>
            /// Counts calls, so the diagnostics test can check that this handler was never called.
            /// </summary>
            protected override void HandleDiagnosticDisableTimeout() => DisableTimeouts++;
            public override string ModuleName => "Hopper";
            public override string DisplayName => "Hopper";
            public override IDescriptionProvider DescriptionProvider => null;
            /// <summary>
            /// ProcessResult throws when the query failed, so a failing query makes Enable throw.
            /// </summary>
            public override void RefreshSettings() => CommandHandler.ProcessResult(Capacity.QueryPropertyValue());
            public override void SaveSettings() { Saved++; CommandHandler.ProcessResult(Capacity.StorePropertyValue()); }
        }

        private class Scale : Device
        {
            public readonly Hopper Hopper = new Hopper();
            public bool PortFound = true;

            public Scale() : base(new DeviceDebugLogger())
            {
                AddModule(Hopper);
                RegisterSetting<bool>("AutoTare", propertyGroup: new DevicePropertyGrouping("General", "Weighing", 1));
                // A device-level setting placed in the Hopper category, which the module's own
                // setting also uses.
                RegisterSetting<int>("GateDelay", propertyGroup: new DevicePropertyGrouping("Hopper", "Timing", 2, 1));
            }

            public override string Name => "Scale";
            public override string Version => "1.0";
            /// <summary>
            /// The device enables only when PortFound is true, and powers the Hopper module to
            /// match.
            /// </summary>
            protected override bool EnableDevice() { Hopper.Power(PortFound); return PortFound; }
            protected override void DisableDevice() => Hopper.Power(false);
        }

        [Fact]
        public void EnablingRefreshesSettingsAndSavingStoresThem()
        {
            var scale = new Scale();
            var events = new List<string>();
            scale.Enabling += (s, e) => events.Add("enabling");
            scale.Enabled += (s, e) => events.Add("enabled " + scale.Hopper.Capacity.Value);
            scale.SettingsSaved += (s, e) => events.Add("saved");

            scale.Enable();
            // Changing the value marks it as not stored until SaveSettings runs the module's
            // store.
            scale.Hopper.Capacity.SetValue(300);
            Assert.False(scale.Hopper.Capacity.IsStored);
            scale.SaveSettings();

            Assert.True(scale.IsEnabled);
            // The Enabled handler sees 250, so enabling refreshed the settings through the query.
            Assert.Equal(new[] { "enabling", "enabled 250", "saved" }, events);
            Assert.Equal(1, scale.Hopper.Saved);
            Assert.True(scale.Hopper.Capacity.IsStored);
        }

        [Fact]
        public void DeviceThatFailsToEnableStaysDisabled()
        {
            var missing = new Scale { PortFound = false };
            var enabled = 0;
            missing.Enabled += (s, e) => enabled++;
            missing.Enable();
            Assert.False(missing.IsEnabled);
            // Enabling failed before any refresh, so Capacity keeps its default of 100.
            Assert.Equal(100, missing.Hopper.Capacity.Value);

            var silent = new Scale();
            silent.Hopper.QueryFailure = new DeviceCommandTimedOutException("Capacity query timed out");
            var disabled = 0;
            silent.Enabled += (s, e) => enabled++;
            silent.Disabled += (s, e) => disabled++;
            // The query timeout reaches the caller as the same exception instance. The device and
            // module both end disabled, with Disabled raised once. The enabled counter is shared
            // by both devices, so 0 means neither raised Enabled.
            Assert.Same(silent.Hopper.QueryFailure, Assert.Throws<DeviceCommandTimedOutException>(() => silent.Enable()));
            Assert.False(silent.IsEnabled);
            Assert.False(silent.Hopper.IsEnabled);
            Assert.Equal(0, enabled);
            Assert.Equal(1, disabled);
        }

        [Fact]
        public void SettingsOfDeviceAndModulesAreGroupedByCategoryAndGroup()
        {
            var settings = new Scale().Settings;

            // GateDelay is declared on the device and Capacity on the module, yet both land in the
            // Hopper category, in separate groups.
            Assert.Equal(new[] { "General", "Hopper" }, settings.Select(c => c.CategoryName));
            var hopper = settings[1].PropertyGroups;
            Assert.Equal(new[] { "Size", "Timing" }, hopper.Select(g => g.GroupName));
            Assert.Equal(new[] { "Capacity" }, hopper[0].Properties.Select(p => p.Name));
            Assert.Equal(new[] { "GateDelay" }, hopper[1].Properties.Select(p => p.Name));
            Assert.Equal("AutoTare", settings[0].PropertyGroups.Single().Properties.Single().Name);
        }

        [Fact]
        public void DiagnosticIsPolledWhileDiagnosticsAreEnabled()
        {
            var scale = new Scale();
            scale.Hopper.DiagnosticsWaitTimeout = 0;
            var temperature = scale.Hopper.Temperature;
            var changes = 0;
            // The counter is updated with Interlocked because the event may be raised off the test
            // thread.
            scale.Hopper.DevicePropertyChanged += (s, e) => { if (ReferenceEquals(e.Property, temperature)) Interlocked.Increment(ref changes); };

            scale.EnableDiagnostics();
            // Waiting for 1.5 takes at least three polls, so at least three changes must have been
            // seen.
            Assert.True(SpinWait.SpinUntil(() => (double)temperature.Value >= 1.5, 5000));
            scale.DisableDiagnostics();
            var last = temperature.Value;
            Thread.Sleep(150);

            // The value does not change in the 150 ms after disabling, which shows that polling
            // stopped.
            Assert.Equal(last, temperature.Value);
            Assert.True(changes >= 3);
            Assert.False(scale.IsDiagnosticsEnabled);
            Assert.False(scale.Hopper.Poller.PollingEnabled);
            Assert.Equal(0, scale.Hopper.DisableTimeouts);
            Assert.Same(temperature, scale.Diagnostics.Single().PropertyGroups.Single().Properties.Single());
        }

        [Fact]
        public async Task PollerStaysOneActiveLoopAcrossDisableAndEnable()
        {
            var polls = new List<DeviceCommandResult>();
            // Each poll stores a result that only the test completes, so a poll stays in progress
            // until then.
            var poller = new CommandDevicePropertyPoller(() => { var r = new DeviceCommandResult(0); lock (polls) polls.Add(r); return r; }, "Level") { Throttle = 1000 };

            poller.Enable();
            Assert.True(SpinWait.SpinUntil(() => polls.Count == 1, 5000));
            poller.Disable();
            // Disabling and enabling again while the first poll is pending must not start a second
            // loop, so only one poll is seen after 300 ms.
            poller.Enable();
            await Task.Delay(300);
            Assert.Single(polls);
            polls[0].Complete(false);
            // After the poll completes, the poller still reports itself active for the next 200
            // ms.
            Assert.False(SpinWait.SpinUntil(() => !poller.PollerActive, 200));
            poller.Disable();
            // After disabling, the wait handle must be signalled within a second.
            Assert.True(poller.WaitHandle.WaitOne(1000));
        }
    }
}
