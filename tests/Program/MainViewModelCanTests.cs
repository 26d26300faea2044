/*
 * Drives MainViewModel's CAN commands against a separate device process started by
 * CanStandIn.Start, whose arguments can select firmware series 6 or a DSP with nothing attached.
 * WithPort injects a SerialCanPort for that process's port into the view model, and Run executes a
 * command and polls its status until it leaves Working. Retrieving the firmware version gates
 * ConnectDspCommand: series 7 enables it, while series 6 keeps it disabled. The shared collection
 * keeps xUnit from running these tests at the same time as the other classes in that collection.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using ELBELIA.Devices;
using JS_SCiO_Troubleshooter.ViewModels;
using Tests.Can;
using Xunit;

namespace Tests.Program
{
    [Collection("Stand-ins")]
    public class MainViewModelCanTests
    {
        [Fact]
        public async Task ReadsFirmwareVersionAndValidatesDspScioLink()
        {
            using var device = CanStandIn.Start();
            // Because of the declaration order, the port is disposed before the device process it
            // talks to.
            using var port = WithPort(device, out var viewModel);

            await Run(viewModel.RetrieveFirmwareVersionCommand, () => viewModel.FirmwareVersionStatus);
            // Comparing tuples reports both the status and the message together when the assertion
            // fails.
            Assert.Equal((ScioActionStatus.Success, "Firmware version series: 7"), (viewModel.FirmwareVersionStatus, viewModel.FirmwareVersionMessage));
            Assert.True(viewModel.ConnectDspCommand.CanExecute(null));

            await Run(viewModel.ConnectDspCommand, () => viewModel.DspConnectionStatus);
            Assert.Equal((ScioActionStatus.Success, "DSP-SCiO validated successfully."), (viewModel.DspConnectionStatus, viewModel.DspConnectionMessage));
        }

        [Fact]
        public async Task RejectsFirmwareBelowSeries7()
        {
            using var device = CanStandIn.Start("--version 6");
            using var port = WithPort(device, out var viewModel);

            await Run(viewModel.RetrieveFirmwareVersionCommand, () => viewModel.FirmwareVersionStatus);
            Assert.Equal((ScioActionStatus.Error, "The DSP module MUST have 7 series firmware or greater installed."),
                (viewModel.FirmwareVersionStatus, viewModel.FirmwareVersionExceptionMessage));
            Assert.False(viewModel.ConnectDspCommand.CanExecute(null));
        }

        [Fact]
        public async Task ReportsDspWithoutScio()
        {
            using var device = CanStandIn.Start("--no-scio");
            using var port = WithPort(device, out var viewModel);

            await Run(viewModel.RetrieveFirmwareVersionCommand, () => viewModel.FirmwareVersionStatus);
            await Run(viewModel.ConnectDspCommand, () => viewModel.DspConnectionStatus);
            Assert.Equal((ScioActionStatus.Error, "The DSP did not find a SCiO device."), (viewModel.DspConnectionStatus, viewModel.DspConnectionExceptionMessage));
        }

        /// <summary>
        /// The view model auto-finds its port, which never lists a pty: give it a port named after the stand-in's pty
        /// (test only); the view model opens it itself.
        /// </summary>
        private static SerialCanPort WithPort(CanStandIn device, out MainViewModel viewModel)
        {
            var port = new SerialCanPort(device.PortName, null, new DefaultCanPortDetector(), new DeviceDebugLogger());
            viewModel = new MainViewModel();
            // The private field is set by name, so renaming or retyping _canPort in MainViewModel
            // breaks this at run time, not at compile time.
            typeof(MainViewModel).GetField("_canPort", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(viewModel, port);
            return port;
        }

        /// <summary>Commands are fire-and-forget: execute, then wait for the status to leave Working (its default).</summary>
        private static async Task Run(System.Windows.Input.ICommand command, Func<ScioActionStatus> status)
        {
            command.Execute(null);
            var clock = Stopwatch.StartNew();
            // The 30-second cap keeps a stuck command from hanging the run. When the cap expires,
            // Run simply returns and the following assertion fails on whatever status is left.
            while (status() == ScioActionStatus.Working && clock.Elapsed < TimeSpan.FromSeconds(30))
            {
                await Task.Delay(20);
            }
        }
    }
}
