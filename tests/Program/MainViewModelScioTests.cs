/*
 * Runs MainViewModel's connect and scan commands against a new service process for each test and
 * waits for each command to settle. One test shows that connecting enables ScanCommand and that
 * the scan then succeeds. The other shows that the command still runs when invoked while disabled
 * and reports the service's not-connected error.
 */
using System;
using System.Threading;
using JS_SCiO_Troubleshooter.ViewModels;
using Tests.Scio;
using Xunit;

namespace Tests.Program
{
    [Collection("Stand-ins")]
    public class MainViewModelScioTests
    {
        // Commands run fire-and-forget; wait until the message is past its initial and working texts.
        private static void WaitFor(Func<bool> done) => Assert.True(SpinWait.SpinUntil(done, TimeSpan.FromSeconds(30)), "timed out");

        [Fact]
        public void ConnectEnablesScanAndScanSucceeds()
        {
            using var service = new ScioServiceProcess();
            var viewModel = new MainViewModel();

            viewModel.ConnectCommand.Execute(null);
            WaitFor(() => viewModel.ConnectionMessage is not ("Connection not tested." or "Connecting...") && !viewModel.IsConnecting);
            Assert.Equal((ScioActionStatus.Success, "Connected successfully."), (viewModel.ConnectionStatus, viewModel.ConnectionMessage));
            Assert.True(viewModel.ScanCommand.CanExecute(null));

            viewModel.ScanCommand.Execute(null);
            WaitFor(() => viewModel.ScanMessage is not ("Scan not tested." or "Scanning...") && !viewModel.IsScanning);
            Assert.Equal((ScioActionStatus.Success, "Scanned successfully."), (viewModel.ScanStatus, viewModel.ScanMessage));
        }

        [Fact]
        public void ScanBeforeConnectFailsWithServiceErrors()
        {
            using var service = new ScioServiceProcess();
            var viewModel = new MainViewModel();
            // CanExecute is false here, but Execute is called anyway to reach the error path on
            // the service side.
            Assert.False(viewModel.ScanCommand.CanExecute(null));

            viewModel.ScanCommand.Execute(null);
            WaitFor(() => viewModel.ScanMessage is not ("Scan not tested." or "Scanning...") && !viewModel.IsScanning);
            Assert.Equal((ScioActionStatus.Error, "Scan failed."), (viewModel.ScanStatus, viewModel.ScanMessage));
            Assert.Equal("SCiO is not connected.", viewModel.ScanExceptionMessage);
        }
    }
}
