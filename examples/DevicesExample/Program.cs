// Reads the DSP firmware version over CAN on a named serial port, then connects to the SCiO service and scans.
// Usage: dotnet run --project examples/DevicesExample -- /tmp/ttyCAN0
using System;
using System.Threading.Tasks;
using ELBELIA.Devices;
using ELBELIA.Devices.Scio;

// Falls back to a fixed serial device path when no port name is given.
var portName = args.Length > 0 ? args[0] : "/tmp/ttyCAN0";
var logger = new DeviceDebugLogger();

try
{
    // A DeviceEnableException from this block is reported, and the SCiO steps still run; the port
    // is disposed on leaving the block.
    using var canPort = new SerialCanPort(portName, null, new DefaultCanPortDetector(), logger);
    canPort.Open();
    Console.WriteLine($"CAN converter open on {canPort.ConnectedPortName}");

    // Completed by the first reply whose command id is 0x89, taking its second data byte;
    // TrySetResult ignores any later replies.
    var version = new TaskCompletionSource<byte>();
    canPort.CanDataReceived += (_, e) =>
    {
        if (e.Data.CommandId == 0x89)
            version.TrySetResult(e.Data.Data[1]);
    };
    canPort.Write(new CanData(9, 0x30, null));
    // Waits about 1.1 seconds; if no reply has arrived by then, the delay wins and the version
    // task is left pending.
    if (await Task.WhenAny(version.Task, Task.Delay(1100)) == version.Task)
        Console.WriteLine($"DSP firmware version series: {version.Task.Result}");
    else
        Console.WriteLine("The DSP did not answer.");
}
catch (DeviceEnableException exception)
{
    Console.WriteLine($"Could not open {portName}: {exception.Message}");
}

var scio = new ScioApiClient(logger);
var connection = await scio.Connect();
Console.WriteLine($"SCiO connected: {connection.ScioIsConnected} (device {connection.DeviceId})");
var scan = await scio.Scan("1-1-1-1", new[] { "range", "row", "cycle", "subcycle" }, null, null, "gg-id");
Console.WriteLine($"Scan {scan.ScanId} of plot {scan.PlotId}, crop {scan.CropName}{(string.IsNullOrEmpty(scan.Errors) ? "" : ", errors: " + scan.Errors)}");
// Results may be null, in which case an empty collection is enumerated and nothing is printed.
foreach (var result in scan.Results ?? new())
    Console.WriteLine($"  {result.Key} = {result.Value}");
