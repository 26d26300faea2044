/*
 * With no CAN converter present, firmware retrieval ends in Error with a non-empty exception
 * message, and ConnectDspCommand stays disabled both before and after.
 */
using System;
using System.Threading;
using JS_SCiO_Troubleshooter.ViewModels;
using Xunit;

namespace Tests.Program
{
    public class MainViewModelTests
    {
        [Fact]
        public void FirmwareVersionFailsWithoutCanConverterAndDspValidationWaitsForVersion()
        {
            var viewModel = new MainViewModel();
            Assert.False(viewModel.ConnectDspCommand.CanExecute(null));

            viewModel.RetrieveFirmwareVersionCommand.Execute(null);
            // The SpinUntil result is ignored; if the wait times out, the status assertion below
            // fails instead.
            SpinWait.SpinUntil(() => viewModel.FirmwareVersionStatus != ScioActionStatus.Working, TimeSpan.FromSeconds(30));

            Assert.Equal(ScioActionStatus.Error, viewModel.FirmwareVersionStatus);
            Assert.Equal("Firmware version retrieval failed.", viewModel.FirmwareVersionMessage);
            Assert.False(string.IsNullOrEmpty(viewModel.FirmwareVersionExceptionMessage));
            Assert.False(viewModel.ConnectDspCommand.CanExecute(null));
        }
    }
}
