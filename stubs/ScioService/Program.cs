// Stand-in for the local SCiO service (drives the SCiO spectrometer): answers the HTTP API that ScioApiClient calls, keeping connection, port, crop and scan state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace ScioService
{
    internal static class Program
    {
        private const string DefaultPrefix = "http://localhost:8080/v1/";
        private const string LicenseExpiredAt = "2099-12-31T23:59:59Z";
        private const string ModelsUpdatedAt = "2024-01-15T08:00:00Z";
        private const string NotConnectedMessage = "SCiO is not connected.";

        // Crops the service knows and their models; the service names models with a "unified_" prefix.
        private static readonly Dictionary<string, string[]> Crops = new Dictionary<string, string[]>
        {
            ["corn"] = new[] { "unified_moisture", "unified_protein", "unified_oil", "unified_starch" },
            ["wheat"] = new[] { "unified_moisture", "unified_protein" },
            ["soybean"] = new[] { "unified_moisture", "unified_protein", "unified_oil" },
            ["barley"] = new[] { "unified_moisture", "unified_protein", "unified_starch" }
        };

        // Range (percent) in which each model's scan result lies.
        private static readonly Dictionary<string, (double Min, double Max)> Ranges = new Dictionary<string, (double Min, double Max)>
        {
            ["unified_moisture"] = (8.0, 20.0),
            ["unified_protein"] = (7.0, 16.0),
            ["unified_oil"] = (2.0, 22.0),
            ["unified_starch"] = (55.0, 75.0)
        };

        private static readonly string[] Endpoints = { "connect", "is_connected", "status", "port", "code_version", "crop", "models", "self_test", "scan", "export_scans" };
        private static readonly List<JsonObject> Scans = new List<JsonObject>();

        private static bool _connected;
        private static string _deviceId;
        private static string _port = "/dev/ttyUSB0";
        private static string _portDefinedBy = "default";
        private static double? _temperature;
        private static string _crop = "corn";
        private static int _lastScanId;
        private static string _lastDataSync;

        private static async Task<int> Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : DefaultPrefix;
            if (!prefix.EndsWith("/", StringComparison.Ordinal))
            {
                prefix += "/";
            }
            string basePath = prefix.Substring(prefix.IndexOf('/', prefix.IndexOf("://", StringComparison.Ordinal) + 3));

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            try
            {
                listener.Start();
            }
            catch (HttpListenerException e)
            {
                Console.Error.WriteLine("cannot listen on " + prefix + ": " + e.Message);
                return 1;
            }

            // Stop on Ctrl+C, SIGTERM or when stdin closes.
            TaskCompletionSource stopped = new TaskCompletionSource();
            Action<PosixSignalContext> onSignal = c => { c.Cancel = true; stopped.TrySetResult(); };
            using PosixSignalRegistration sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, onSignal);
            using PosixSignalRegistration sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, onSignal);
            new Thread(() => { while (Console.In.ReadLine() != null) { } stopped.TrySetResult(); }) { IsBackground = true }.Start();

            Console.WriteLine("listening on " + prefix);
            while (true)
            {
                Task<HttpListenerContext> next = listener.GetContextAsync();
                if (await Task.WhenAny(next, stopped.Task) == stopped.Task)
                {
                    break;
                }
                Handle(await next, basePath);
            }
            listener.Close();
            return 0;
        }

        private static void Handle(HttpListenerContext context, string basePath)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath;
            if (path.StartsWith(basePath, StringComparison.Ordinal))
            {
                path = path.Substring(basePath.Length);
            }
            path = path.Trim('/');

            int status = 200;
            JsonObject body;
            try
            {
                body = Answer(request.HttpMethod.ToUpperInvariant(), path, ReadBody(request));
            }
            catch (Exception e)
            {
                bool badBody = e is JsonException || e is InvalidOperationException || e is FormatException;
                ServiceError error = e as ServiceError ?? new ServiceError(badBody ? 400 : 500, badBody ? "BadRequest" : "InternalError", e.Message);
                status = error.Status;
                body = new JsonObject { ["error_type"] = error.Type, ["http_status"] = error.Status, ["message"] = error.Message };
            }

            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception e) when (e is HttpListenerException || e is IOException || e is ObjectDisposedException)
            {
                // The client went away; nothing to answer.
            }
        }

        private static JsonObject Answer(string method, string path, JsonNode request)
        {
            switch (method + " " + path)
            {
                case "POST connect":
                    _connected = true;
                    _deviceId = "SCIO-0001A7F3";
                    _temperature ??= 24.0;
                    return DeviceState();
                case "GET is_connected":
                    return DeviceState();
                case "GET status":
                    JsonObject state = DeviceState();
                    state["last_data_sync"] = _lastDataSync;
                    return state;
                case "PATCH port":
                    _port = RequiredString(request, "port_name");
                    _portDefinedBy = "user";
                    return DeviceState();
                case "GET code_version":
                    return new JsonObject { ["version"] = "1.4.2-stub", ["firmware_version"] = "3.1.0-stub" };
                case "GET crop":
                    return CropAnswer();
                case "PATCH crop":
                    string crop = RequiredString(request, "crop_name");
                    if (!Crops.ContainsKey(crop))
                    {
                        throw new ServiceError(400, "InvalidCrop", "Unknown crop '" + crop + "'. Known crops: " + string.Join(", ", Crops.Keys) + ".");
                    }
                    _crop = crop;
                    return CropAnswer();
                case "GET models":
                    JsonArray crops = new JsonArray(Crops.Select(c => (JsonNode)new JsonObject
                    {
                        ["crop_name"] = c.Key,
                        ["models"] = Strings(c.Value),
                        ["updated_at"] = ModelsUpdatedAt
                    }).ToArray());
                    return new JsonObject { ["current_crop"] = _crop, ["license_expired_at"] = LicenseExpiredAt, ["crops"] = crops };
                case "POST self_test":
                    return new JsonObject
                    {
                        ["is_valid"] = _connected,
                        ["client_reasons"] = Strings(_connected ? Array.Empty<string>() : new[] { NotConnectedMessage })
                    };
                case "POST scan":
                    return Scan(request);
                case "POST export_scans":
                    return ExportScans();
            }
            if (Endpoints.Contains(path))
            {
                throw new ServiceError(405, "MethodNotAllowed", "Method " + method + " is not allowed on /" + path + ".");
            }
            throw new ServiceError(404, "NotFound", "No endpoint " + method + " /" + path + ".");
        }

        private static JsonObject DeviceState()
        {
            return new JsonObject
            {
                ["device_id"] = _deviceId,
                ["err_msg"] = _connected ? null : NotConnectedMessage,
                ["port"] = _port,
                ["port_defined_by"] = _portDefinedBy,
                ["scio_is_connected"] = _connected,
                ["temperature"] = _temperature
            };
        }

        private static JsonObject CropAnswer()
        {
            return new JsonObject { ["crop_name"] = _crop, ["models"] = Strings(Crops[_crop]) };
        }

        private static JsonObject Scan(JsonNode request)
        {
            string plotId = request?["plot_id"]?.GetValue<string>();
            if (!_connected)
            {
                return new JsonObject
                {
                    ["crop_name"] = _crop, ["errors"] = NotConnectedMessage, ["plot_id"] = plotId,
                    ["results"] = null, ["scan_id"] = null, ["temperature"] = null
                };
            }

            // Each value is placed in its model's range by a hash of the crop, model, plot, location and grain gage.
            string location = request?["location_lat"]?.ToJsonString() + "|" + request?["location_long"]?.ToJsonString();
            string grainGageId = request?["grain_gage_id"]?.GetValue<string>();
            JsonObject results = new JsonObject();
            foreach (string model in Crops[_crop])
            {
                string key = string.Join("|", _crop, model, plotId, location, grainGageId);
                double fraction = BitConverter.ToUInt32(SHA256.HashData(Encoding.UTF8.GetBytes(key)), 0) / (double)uint.MaxValue;
                results[model] = Math.Round(Ranges[model].Min + fraction * (Ranges[model].Max - Ranges[model].Min), 2);
            }

            _lastScanId++;
            _temperature = Math.Round(24.0 + 0.1 * Math.Min(_lastScanId, 100), 1); // the device warms up as it scans
            JsonObject scan = new JsonObject
            {
                ["crop_name"] = _crop, ["errors"] = "", ["plot_id"] = plotId, ["results"] = results,
                ["scan_id"] = _lastScanId.ToString(CultureInfo.InvariantCulture), ["temperature"] = _temperature
            };
            JsonObject record = (JsonObject)scan.DeepClone();
            record["request"] = request?.DeepClone();
            record["scanned_at"] = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
            Scans.Add(record);
            return scan;
        }

        private static JsonObject ExportScans()
        {
            string folder = Path.Combine(Path.GetTempPath(), "scio-service");
            Directory.CreateDirectory(folder);
            string zipPath = Path.Combine(folder, "scans_" + DateTime.UtcNow.ToString("yyyyMMdd_HHmmss_fff", CultureInfo.InvariantCulture) + ".zip");
            JsonArray scans = new JsonArray(Scans.Select(s => s.DeepClone()).ToArray());
            using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            using (StreamWriter writer = new StreamWriter(zip.CreateEntry("scans.json").Open()))
            {
                writer.Write(scans.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
            }
            _lastDataSync = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
            return new JsonObject { ["zip_path"] = zipPath };
        }

        private static JsonNode ReadBody(HttpListenerRequest request)
        {
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
            {
                string text = reader.ReadToEnd();
                return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
            }
        }

        private static string RequiredString(JsonNode request, string name)
        {
            string value = request?[name]?.GetValue<string>();
            if (string.IsNullOrEmpty(value))
            {
                throw new ServiceError(400, "BadRequest", "Field '" + name + "' is required.");
            }
            return value;
        }

        private static JsonArray Strings(IEnumerable<string> values)
        {
            return new JsonArray(values.Select(v => (JsonNode)JsonValue.Create(v)).ToArray());
        }

        private sealed class ServiceError(int status, string type, string message) : Exception(message)
        {
            public int Status { get; } = status;

            public string Type { get; } = type;
        }
    }
}
