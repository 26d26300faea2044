/*
 * Calls each ScioApiClient operation against a freshly started service process and checks the
 * parsed answers: connection state, self-test, port and status, code version, scans and export,
 * crops and models. One test runs with nothing listening and checks the not-connected error.
 * Another serves a raw 403 JSON body through HttpListener and checks that it becomes a
 * licence-expired exception carrying its expiration date. xUnit creates a new _client for every
 * test, so models cached by one test never reach another.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Linq;
using System.Threading.Tasks;
using ELBELIA.Devices;
using ELBELIA.Devices.Scio;
using Xunit;

namespace Tests.Scio
{
    // ScioApiClient always talks to ScioApiClient.DefaultBaseUri (no constructor takes another address), where the
    // stand-in listens. The stand-in holds no licence logic: the licence-expired answer comes from a listener in the test.
    [Collection("Stand-ins")]
    public class ScioApiClientTests
    {
        private readonly ScioApiClient _client = new ScioApiClient(new DeviceDebugLogger());

        [Fact]
        public async Task ConnectFollowsDeviceStateAndPort()
        {
            using var service = new ScioServiceProcess();
            // Before Connect, IsConnected reports false with an error message instead of throwing,
            // and SelfTest comes back invalid.
            var before = await _client.IsConnected();
            Assert.False(before.ScioIsConnected);
            Assert.False(string.IsNullOrEmpty(before.ErrorMessage));
            Assert.False((await _client.SelfTest()).IsValid);

            var connected = await _client.Connect();
            Assert.True(connected.ScioIsConnected);
            Assert.False(string.IsNullOrEmpty(connected.DeviceId));
            Assert.Null(connected.ErrorMessage);
            Assert.True((await _client.IsConnected()).ScioIsConnected);
            var selfTest = await _client.SelfTest();
            Assert.True(selfTest.IsValid);
            Assert.Empty(selfTest.ClientReasons);

            // SetPort echoes the port and reports its definition as "user". Status then shows the
            // new port while keeping the DeviceId returned by Connect.
            var port = await _client.SetPort("/dev/ttyUSB3");
            Assert.Equal(("/dev/ttyUSB3", "user"), (port.Port, port.PortDefinition));
            var status = await _client.Status();
            Assert.True(status.ScioIsConnected);
            Assert.Equal(("/dev/ttyUSB3", connected.DeviceId), (status.Port, status.DeviceId));
            var version = await _client.GetCodeVersion();
            Assert.False(string.IsNullOrEmpty(version.Version) || string.IsNullOrEmpty(version.FirmwareVersion));
        }

        [Fact]
        public async Task NoServiceListeningMeansDeviceNotConnected()
        {
            // With no service started, Connect throws ScioDeviceException rather than returning a
            // not-connected result.
            var error = await Assert.ThrowsAsync<ScioDeviceException>(() => _client.Connect());
            Assert.Equal("SCiO scan request failed: device not connected", error.Message);
        }

        [Fact]
        public async Task ScanStripsUnifiedPrefixAndScansExport()
        {
            using var service = new ScioServiceProcess();
            await _client.Connect();
            // LastDataSync stays null until an export has run; the end of this test checks that
            // ExportScans sets it.
            Assert.Null((await _client.Status()).LastDataSync);

            var scan = await _client.Scan("1-1-1-1", new[] { "range", "row", "cycle", "subcycle" }, 41.59, -93.62, "gg-id");
            // A clean scan reports Errors as an empty string, not null.
            Assert.Equal("", scan.Errors);
            Assert.Equal(("corn", "1-1-1-1"), (scan.CropName, scan.PlotId));
            Assert.False(string.IsNullOrEmpty(scan.ScanId));
            Assert.Equal(new[] { "moisture", "oil", "protein", "starch" }, scan.Results.Keys.OrderBy(k => k));
            Assert.InRange(scan.Results["moisture"].Value, 8.0, 20.0);

            var export = await _client.ExportScans();
            Assert.True(File.Exists(export.ZipPath), export.ZipPath);
            // The zip file is deleted here so that repeated runs leave no files behind.
            File.Delete(export.ZipPath);
            Assert.NotNull((await _client.Status()).LastDataSync);
        }

        [Fact]
        public async Task CropsAndModelsLoseUnifiedPrefixAndUnknownCropIsServiceError()
        {
            using var service = new ScioServiceProcess();
            var crop = await _client.GetCrop();
            Assert.Equal("corn", crop.CropName);
            Assert.Equal(new[] { "moisture", "protein", "oil", "starch" }, crop.Models);
            var models = await _client.GetModels();
            Assert.Equal("corn", models.CurrentCrop);
            Assert.Equal(new[] { "moisture", "protein" }, models.Crops.Single(c => c.CropName == "wheat").Models);

            var set = await _client.SetCrop("wheat");
            Assert.Equal("wheat", set.CropName);
            Assert.Equal(new[] { "moisture", "protein" }, set.Models);
            Assert.Equal("wheat", (await _client.GetCrop()).CropName);
            // GetModels returns the same cached object even after SetCrop changed the crop; only
            // allowCached: false fetches the current crop.
            Assert.Same(models, await _client.GetModels());
            Assert.Equal("wheat", (await _client.GetModels(allowCached: false)).CurrentCrop);

            // The service rejects the unknown crop with a Service Not Ready error, and the
            // previous crop, wheat, stays selected.
            var error = await Assert.ThrowsAsync<ScioDeviceException>(() => _client.SetCrop("rye"));
            Assert.Equal("Scio Scan Request failed. Service Not Ready.", error.Message);
            Assert.Equal("wheat", (await _client.GetCrop()).CropName);
        }

        [Fact]
        public async Task LicenseExpiredAnswerBecomesLicenseExpiredException()
        {
            using var listener = new HttpListener();
            // The listener binds the client's default address, so no service process may run at
            // the same time. The shared collection keeps those tests from overlapping with this
            // one.
            listener.Prefixes.Add(ScioApiClient.DefaultBaseUri.ToString());
            listener.Start();
            var answer = Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                var body = Encoding.UTF8.GetBytes("{\"error_type\":\"LicenseExpired\",\"http_status\":403,\"message\":\"expired\",\"expiration_date\":\"2026-01-31T00:00:00\"}");
                context.Response.StatusCode = 403;
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            });

            // The listener answers this first request with 403 and a LicenseExpired body, and the
            // client turns its expiration_date field into ExpirationDate.
            var error = await Assert.ThrowsAsync<ScioLicenseExpiredException>(() => _client.Scan("1-1-1-1", new[] { "range" }, null, null, "gg-id"));
            Assert.Equal(new DateTime(2026, 1, 31), error.ExpirationDate);
            // Awaiting the listener task brings out any exception raised while it was answering.
            await answer;
        }
    }
}
