/*
 * Runs four checks for a troubleshooting window. Over a serial CAN port it reads the DSP firmware
 * version and validates the DSP-SCiO link. Through ScioApiClient it connects to a SCiO and scans
 * with it. Each check is an async command that sets a busy flag, marks its status Working, awaits
 * the device, and then writes a status, a message and an exception message for binding. Busy flags
 * and FirmwareVersionMajor drive CanExecute, so Scan needs a successful Connect and ConnectDsp
 * needs firmware series 7 or higher. Both CAN checks share one lazily opened port.
 */
using AsyncAwaitBestPractices.MVVM;
using ELBELIA.Devices;
using ELBELIA.Devices.Scio;
using ELBELIA.Devices.Scio.Api;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Web;

namespace JS_SCiO_Troubleshooter.ViewModels
{
    public class MainViewModel : INotifyPropertyChanged
    {
        private string _firmwareVersionMessage;
        private string _connectionMessage;
        private string _scanMessage;
        private string _dspConnectionMessage;
        private string _firmwareVersionExceptionMessage;
        private string _connectionExceptionMessage;
        private string _scanExceptionMessage;
        private string _dspConnectionExceptionMessage;
        private ScioActionStatus _firmwareVersionStatus;
        private ScioActionStatus _connectionStatus;
        private ScioActionStatus _scanStatus;
        private ScioActionStatus _dspConnectionStatus;
        private bool _isRetrievingFirmwareVersion;
        private bool _isConnecting;
        private bool _isConnected;
        private bool _isConnectingDsp;
        private bool _isScanning;
        /// <summary>
        /// Shared by the API client and the CAN port, so both log to the same DeviceDebugLogger.
        /// </summary>
        private readonly IDeviceLogger _logger;
        private readonly ScioApiClient _scioApiClient;
        /// <summary>
        /// Created on first use by either CAN check and kept open for later checks. Both check
        /// methods subscribe to its CanDataReceived event.
        /// </summary>
        private SerialCanPort? _canPort;
        /// <summary>
        /// Last firmware series read from the DSP. It keeps its previous value when a later read
        /// fails or times out.
        /// </summary>
        private byte _firmwareVersionMajor;

        public IAsyncCommand RetrieveFirmwareVersionCommand { get; }

        public IAsyncCommand ConnectCommand { get; }

        public IAsyncCommand ConnectDspCommand { get; }

        public IAsyncCommand ScanCommand { get; }

        /// <summary>
        /// Fixed application version 1.2.0, built anew on each read.
        /// </summary>
        public static Version Version => new(1, 2, 0);

        public string FirmwareVersionMessage
        {
            get => _firmwareVersionMessage;

            set
            {
                _firmwareVersionMessage = value;
                RaisePropertyChanged();
            }
        }

        public string ConnectionMessage
        {
            get => _connectionMessage;

            set
            {
                _connectionMessage = value;
                RaisePropertyChanged();
            }
        }

        public string ScanMessage
        {
            get => _scanMessage;

            set
            {
                _scanMessage = value;
                RaisePropertyChanged();
            }
        }

        public string DspConnectionMessage
        {
            get => _dspConnectionMessage;

            set
            {
                _dspConnectionMessage = value;
                RaisePropertyChanged();
            }
        }

        public string FirmwareVersionExceptionMessage
        {
            get => _firmwareVersionExceptionMessage;

            set
            {
                _firmwareVersionExceptionMessage = value;
                RaisePropertyChanged();
            }
        }

        public string ConnectionExceptionMessage
        {
            get => _connectionExceptionMessage;

            set
            {
                _connectionExceptionMessage = value;
                RaisePropertyChanged();
            }
        }

        public string ScanExceptionMessage
        {
            get => _scanExceptionMessage;

            set
            {
                _scanExceptionMessage = value;
                RaisePropertyChanged();
            }
        }

        public string DspConnectionExceptionMessage
        {
            get => _dspConnectionExceptionMessage;

            set
            {
                _dspConnectionExceptionMessage = value;
                RaisePropertyChanged();
            }
        }

        public ScioActionStatus FirmwareVersionStatus
        {
            get => _firmwareVersionStatus;

            set
            {
                _firmwareVersionStatus = value;
                RaisePropertyChanged();
            }
        }

        public ScioActionStatus ConnectionStatus
        {
            get => _connectionStatus;

            set
            {
                _connectionStatus = value;
                RaisePropertyChanged();
            }
        }

        public ScioActionStatus ScanStatus
        {
            get => _scanStatus;

            set
            {
                _scanStatus = value;
                RaisePropertyChanged();
            }
        }

        public ScioActionStatus DspConnectionStatus
        {
            get => _dspConnectionStatus;

            set
            {
                _dspConnectionStatus = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Like the other busy flags, this setter re-evaluates CanExecute on the commands that
        /// depend on it and raises no PropertyChanged.
        /// </summary>
        public bool IsRetrievingFirmwareVersion
        {
            get => _isRetrievingFirmwareVersion;

            private set
            {
                _isRetrievingFirmwareVersion = value;
                RetrieveFirmwareVersionCommand?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Connect and Scan are both blocked while connecting, so a scan cannot start against a
        /// half-finished connection.
        /// </summary>
        public bool IsConnecting
        {
            get => _isConnecting;

            private set
            {
                _isConnecting = value;
                ConnectCommand?.RaiseCanExecuteChanged();
                ScanCommand?.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Set from the result of the last Connect; Scan is available only while it is true.
        /// </summary>
        public bool IsConnected
        {
            get => _isConnected;

            private set
            {
                _isConnected = value;
                ScanCommand?.RaiseCanExecuteChanged();
            }
        }

        public bool IsConnectingDsp
        {
            get => _isConnectingDsp;

            // Calls ConnectDspCommand without a null check. The constructor never sets this flag,
            // so the command already exists by the first assignment.
            set
            {
                _isConnectingDsp = value;
                ConnectDspCommand.RaiseCanExecuteChanged();
            }
        }

        public bool IsScanning
        {
            get => _isScanning;

            private set
            {
                _isScanning = value;
                ConnectCommand?.RaiseCanExecuteChanged();
                ScanCommand?.RaiseCanExecuteChanged();
            }
        }

        public byte FirmwareVersionMajor
        {
            get => _firmwareVersionMajor;

            // Each assignment re-evaluates ConnectDspCommand, whose CanExecute needs a value of 7
            // or more.
            private set
            {
                _firmwareVersionMajor = value;
                ConnectDspCommand?.RaiseCanExecuteChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public MainViewModel()
        {
            _logger = new DeviceDebugLogger();
            _scioApiClient = new ScioApiClient(_logger);
            // ConnectDspCommand is still null here, so the setter's null-conditional call skips
            // it.
            FirmwareVersionMajor = 0;

            // Disabled only while a firmware read is running.
            RetrieveFirmwareVersionCommand = new AsyncCommand(
                execute: RetrieveFirmwareVersion,
                canExecute: _ => !IsRetrievingFirmwareVersion);

            ConnectCommand = new AsyncCommand(
                execute: Connect,
                canExecute: _ => !IsConnecting && !IsScanning);

            // Example: a firmware reply of 6 leaves this disabled, while a reply of 7 enables it
            // once no DSP check is running.
            ConnectDspCommand = new AsyncCommand(
                execute: ConnectDsp,
                canExecute: _ => !IsConnectingDsp && FirmwareVersionMajor >= 7);

            // Requires a successful Connect and no connect or scan in progress, so scanning and
            // connecting never overlap.
            ScanCommand = new AsyncCommand(
                execute: Scan,
                canExecute: _ => IsConnected && !IsConnecting && !IsScanning);

            // FirmwareVersionMessage starts unset, while the other three action messages start
            // with a not-tested text.
            ConnectionMessage = "Connection not tested.";
            ScanMessage = "Scan not tested.";
            DspConnectionMessage = "DSP Connection not tested.";
        }

        private async Task RetrieveFirmwareVersion()
        {
            try
            {
                // Setting the flag first disables the command, so a second click cannot start an
                // overlapping read on the shared port.
                IsRetrievingFirmwareVersion = true;
                FirmwareVersionStatus = ScioActionStatus.Working;
                FirmwareVersionMessage = "Retrieving DSP firmware version...";

                // The port is created once and reused by ConnectDsp. Open is called only when the
                // port is not already open.
                _canPort ??= new SerialCanPort(_logger);

                if (!_canPort.IsOpen)
                {
                    _canPort.Open();
                }

                // If Open leaves the port closed without throwing, the request is skipped and only
                // the finally block runs.
                if (_canPort.IsOpen)
                {
                    var request = new CanData(9, 0x30, null);

                    // tcs carries the firmware byte from the port's event handler back to this
                    // awaiting method. cts marks the wait as abandoned after a timeout.
                    var tcs = new TaskCompletionSource<byte>();
                    var cts = new CancellationTokenSource();

                    // Runs for each frame received while it is subscribed. Frames with other
                    // command IDs are ignored, so it can share the port with the ConnectDsp
                    // handler.
                    void canDataReceived(object? sender, CanDataReceivedEventArgs eventArguments)
                    {
                        if (cts.Token.IsCancellationRequested)
                        {
                            // After a timeout, a frame that still arrives completes the task as
                            // canceled instead of supplying a result. TrySet calls ignore any
                            // completion after the first.
                            tcs.TrySetCanceled(cts.Token);
                        }
                        else
                        {
                            // This is the command ID of the firmware version response
                            if (eventArguments.Data.CommandId == 137)
                            {
                                // The series number is taken from the second data byte of the
                                // response.
                                byte version = eventArguments.Data.Data[1];
                                tcs.TrySetResult(version);
                            }
                        }
                    }

                    // Subscribing before Write ensures that a reply arriving immediately is not
                    // missed.
                    _canPort.CanDataReceived += canDataReceived;

                    try
                    {
                        _canPort.Write(request);
                    }
                    catch
                    {
                        // The handler is detached before rethrowing, so a failed write leaves no
                        // subscription behind; the outer catch then reports the error.
                        _canPort.CanDataReceived -= canDataReceived;
                        throw;
                    }

                    // If the timeout task completes before the TaskCompletionSource, we timed out.
                    if (await Task.WhenAny(tcs.Task, Task.Delay(1100)) == tcs.Task)
                    {
                        // Result does not block here, because WhenAny returned tcs.Task and that
                        // task has already completed.
                        FirmwareVersionMajor = tcs.Task.Result;
                        FirmwareVersionMessage = $"Firmware version series: {FirmwareVersionMajor}";

                        // Example: a byte of 7 or 8 gives Success and enables ConnectDsp, while a
                        // byte of 5 gives Error and keeps it disabled.
                        if (FirmwareVersionMajor >= 7)
                        {
                            FirmwareVersionStatus = ScioActionStatus.Success;
                            FirmwareVersionExceptionMessage = null;
                        }
                        else
                        {
                            FirmwareVersionStatus = ScioActionStatus.Error;
                            FirmwareVersionExceptionMessage = "The DSP module MUST have 7 series firmware or greater installed.";
                        }
                    }
                    else
                    {
                        // The 1100 ms delay won the race, and FirmwareVersionMajor is left at its
                        // previous value.
                        cts.Cancel();

                        FirmwareVersionStatus = ScioActionStatus.Error;
                        FirmwareVersionMessage = "Firmware version retrieval failed.";
                        FirmwareVersionExceptionMessage = "The command timed out.";
                    }

                    // Detached after either outcome, so repeated runs do not stack handlers on the
                    // shared port.
                    _canPort.CanDataReceived -= canDataReceived;
                }
            }
            catch (Exception exception)
            {
                FirmwareVersionStatus = ScioActionStatus.Error;
                FirmwareVersionMessage = "Firmware version retrieval failed.";
                FirmwareVersionExceptionMessage = exception.Message;
            }
            finally
            {
                // Runs even after an exception, which re-enables the command.
                IsRetrievingFirmwareVersion = false;
            }
        }

        private async Task Connect()
        {
            try
            {
                IsConnecting = true;
                ConnectionStatus = ScioActionStatus.Working;
                ConnectionMessage = "Connecting...";
                // Cleared up front so that an error from a previous attempt does not stay visible.
                ConnectionExceptionMessage = null;

                var response = await _scioApiClient.Connect();

                // A null response counts as not connected.
                IsConnected = response?.ScioIsConnected == true;

                if (IsConnected)
                {
                    ConnectionStatus = ScioActionStatus.Success;
                    ConnectionMessage = "Connected successfully.";
                }
                else
                {
                    ConnectionStatus = ScioActionStatus.Error;
                    ConnectionMessage = "Connection failed.";
                }

                // The service's error text is shown whenever it is present, including alongside a
                // successful connection.
                if (!string.IsNullOrEmpty(response?.ErrorMessage))
                {
                    ConnectionExceptionMessage = response?.ErrorMessage ?? "An unexpected error has occurred while attempting to connect to the SCiO service.";
                }
            }
            catch (Exception exception)
            {
                ConnectionStatus = ScioActionStatus.Error;
                ConnectionMessage = "Connection failed.";
                ConnectionExceptionMessage = exception.Message;
            }
            finally
            {
                IsConnecting = false;
            }
        }

        private async Task Scan()
        {
            try
            {
                IsScanning = true;
                ScanStatus = ScioActionStatus.Working;
                ScanMessage = "Scanning...";
                ScanExceptionMessage = null;

                // All arguments are fixed literals, so each scan sends the same request.
                var response = await _scioApiClient.Scan("1-1-1-1", new[] { "range", "row", "cycle", "subcycle" }, null, null, "gg-id");

                // && binds tighter than ||, so this fails on a null response or on any non-empty
                // Errors other than "mock results". Example: Errors of "" or "mock results" gives
                // Success, while "timeout" gives Error.
                if (response is null || !string.IsNullOrEmpty(response.Errors) && response.Errors != "mock results")
                {
                    ScanStatus = ScioActionStatus.Error;
                    ScanMessage = "Scan failed.";
                    // Falls back to a generic text when the response itself is null.
                    ScanExceptionMessage = response?.Errors ?? "SCiO scan failed.";
                }
                else
                {
                    ScanStatus = ScioActionStatus.Success;
                    ScanMessage = "Scanned successfully.";
                }
            }
            catch (Exception exception)
            {
                ScanStatus = ScioActionStatus.Error;
                ScanMessage = "Scan failed.";
                ScanExceptionMessage = exception.Message;
            }
            finally
            {
                IsScanning = false;
            }
        }

        private async Task ConnectDsp()
        {
            try
            {
                // Blocks a second DSP check until the finally block clears the flag.
                IsConnectingDsp = true;
                DspConnectionStatus = ScioActionStatus.Working;
                DspConnectionMessage = "Validating DSP-SCiO connection...";

                // Reuses the port opened by an earlier firmware read, if there was one.
                _canPort ??= new SerialCanPort(_logger);

                if (!_canPort.IsOpen)
                {
                    _canPort.Open();
                }

                if (_canPort.IsOpen)
                {
                    // An SDO read request for object index 0x2010; the reply is matched on this
                    // same index below.
                    var request = new CanData(
                        CanOpenSdoCommandSpecifiers.ReadRequest,
                        0x2010,
                        0,
                        0,
                        50,
                        null,
                        PacketType.SdoRequest);

                    var tcs = new TaskCompletionSource<bool>();
                    var cts = new CancellationTokenSource();

                    // Ignores every frame except an SDO read response for index 0x2010, so
                    // firmware replies on the shared port do not complete this task.
                    void canDataReceived(object? sender, CanDataReceivedEventArgs eventArguments)
                    {
                        if (cts.Token.IsCancellationRequested)
                        {
                            tcs.TrySetCanceled(cts.Token);
                        }
                        else
                        {
                            if (eventArguments.Data.CommandSpecifier == CanOpenSdoCommandSpecifiers.ReadResponse
                                && eventArguments.Data.Index == 0x2010)
                            {
                                // Example: a first data byte of 2 yields true and Success. Any
                                // other value yields false, which is reported as the DSP not
                                // finding a SCiO device.
                                tcs.TrySetResult(eventArguments.Data.Data[0] == 2);
                            }
                        }
                    }

                    _canPort.CanDataReceived += canDataReceived;

                    try
                    {
                        _canPort.Write(request);
                    }
                    catch
                    {
                        _canPort.CanDataReceived -= canDataReceived;
                        throw;
                    }

                    // If the timeout task completes before the TaskCompletionSource, we timed out.
                    if (await Task.WhenAny(tcs.Task, Task.Delay(1100)) == tcs.Task)
                    {
                        // As in the firmware read, WhenAny returned tcs.Task, so Result is already
                        // available.
                        if (tcs.Task.Result)
                        {
                            DspConnectionStatus = ScioActionStatus.Success;
                            DspConnectionMessage = "DSP-SCiO validated successfully.";
                            DspConnectionExceptionMessage = null;
                        }
                        else
                        {
                            DspConnectionStatus = ScioActionStatus.Error;
                            DspConnectionMessage = "DSP-SCiO validation failed.";
                            DspConnectionExceptionMessage = "The DSP did not find a SCiO device.";
                        }
                    }
                    else
                    {
                        // Timed out: a late reply will complete tcs as canceled rather than with a
                        // result.
                        cts.Cancel();

                        DspConnectionStatus = ScioActionStatus.Error;
                        DspConnectionMessage = "DSP-SCiO validation failed.";
                        DspConnectionExceptionMessage = "The command timed out.";
                    }

                    // Detached after either outcome, so the next check starts with a single
                    // handler.
                    _canPort.CanDataReceived -= canDataReceived;
                }
            }
            catch (Exception exception)
            {
                DspConnectionStatus = ScioActionStatus.Error;
                DspConnectionMessage = "DSP-SCiO validation failed.";
                DspConnectionExceptionMessage = exception.Message;
            }
            finally
            {
                IsConnectingDsp = false;
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter above notifies for
        /// itself without passing a string.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
