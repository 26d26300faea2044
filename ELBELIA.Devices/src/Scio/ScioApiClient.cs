/*
 * Wraps the local SCiO HTTP service as typed async calls. Each public method names a verb and an
 * endpoint under DefaultBaseUri and passes them to MakeRequestAsync, which sends an optional JSON
 * body, reads the reply and deserializes it into the matching Api type. Scan, GetCrop, GetModels
 * and SetCrop then strip "unified_" from constituent and model names through
 * NormalizeConstituentName. GetModels keeps its last result in a field and reuses it until a call
 * passes allowCached false. Failed requests become ScioDeviceException or
 * ScioLicenseExpiredException where recognized; any other WebException is rethrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ELBELIA.Devices.Properties;
using ELBELIA.Devices.Scio.Api;
using Newtonsoft.Json;

namespace ELBELIA.Devices.Scio
{
    public class ScioApiClient : IScioApiClient
    {
        private readonly IDeviceLogger _logger;
        private readonly Uri _baseUri;
        /// <summary>
        /// Holds the normalized models reply after a fetch; callers receive this same instance, so
        /// any change a caller makes shows up in later cached calls.
        /// </summary>
        private GetModelsResponse _cachedGetModelsResponse;

        /// <summary>
        /// The base URI is fixed to DefaultBaseUri; the logger receives request bodies, raw replies
        /// and error bodies.
        /// </summary>
        public ScioApiClient(IDeviceLogger logger)
        {
            _logger = logger;
            _baseUri = DefaultBaseUri;
        }

        public async Task<ScanResponse> Scan(string plotId, string[] plotIdFields, double? latitude, double? longitude, string grainGageId)
        {
            // Every argument goes into the JSON body of a POST to scan; with Json.NET defaults, a
            // null latitude or longitude is written as JSON null.
            var response = await MakeRequestAsync<ScanRequest, ScanResponse>("post", "scan", new ScanRequest
            {
                PlotId = plotId,
                PlotIdFields = plotIdFields,
                Latitude = latitude,
                Longitude = longitude,
                GrainGageId = grainGageId
            });

            // A null or empty Results skips the rewrite; ToDictionary throws if two keys collapse
            // to the same name, such as "protein" and "unified_protein".
            if (response.Results?.Count > 0)
            {
                // remove 'unified_' from dictionary keys
                response.Results = response.Results.ToDictionary(
                    kv => NormalizeConstituentName(kv.Key),
                    kv => kv.Value
                );
            }

            return response;
        }

        public async Task<ConnectResponse> Connect()
        {
            return await MakeRequestAsync<ConnectResponse>("post", "connect");
        }

        public async Task<ExportScanResponse> ExportScans()
        {
            return await MakeRequestAsync<ExportScanResponse>("post", "export_scans");
        }

        public async Task<IsConnectedResponse> IsConnected()
        {
            return await MakeRequestAsync<IsConnectedResponse>("get", "is_connected");
        }

        public async Task<StatusResponse> Status()
        {
            return await MakeRequestAsync<StatusResponse>("get", "status");
        }

        public async Task<CodeVersionResponse> GetCodeVersion()
        {
            return await MakeRequestAsync<CodeVersionResponse>("get", "code_version");
        }

        public async Task<GetCropResponse> GetCrop()
        {
            var response = await MakeRequestAsync<GetCropResponse>("get", "crop");
            // A null reply or null Models is returned as is; otherwise each name is normalized,
            // e.g. "unified_oil" becomes "oil".
            if (response?.Models != null)
            {
                // remove 'unified_' from model names
                response.Models = response.Models.Select(NormalizeConstituentName).ToArray();
            }
            return response;
        }

        /// <summary>
        /// Fetches models once and serves the cached reply afterwards; passing allowCached as false
        /// forces a new GET that replaces the cache.
        /// </summary>
        public async Task<GetModelsResponse> GetModels(bool allowCached = true)
        {
            // A null result is never served from cache, so the next call fetches again.
            if (!allowCached || _cachedGetModelsResponse == null)
            {
                _cachedGetModelsResponse = await MakeRequestAsync<GetModelsResponse>("get", "models");
                if (_cachedGetModelsResponse?.Crops?.Length > 0)
                {
                    // remove 'unified_' from model names
                    foreach (var cropInfo in _cachedGetModelsResponse.Crops)
                    {
                        // Normalization runs only right after a fetch, so cached names are never
                        // stripped twice; a crop with null Models keeps null.
                        cropInfo.Models = cropInfo.Models?.Select(NormalizeConstituentName).ToArray();
                    }
                }
            }
            return _cachedGetModelsResponse;
        }

        public async Task<SelfTestResponse> SelfTest()
        {
            return await MakeRequestAsync<SelfTestResponse>("post", "self_test");
        }

        public async Task<SetCropResponse> SetCrop(string crop)
        {
            // PATCH with a {"crop_name": crop} body; the returned Models list is normalized the
            // same way as GetCrop's array.
            var response = await MakeRequestAsync<SetCropRequest, SetCropResponse>("patch", "crop", new SetCropRequest(crop));
            if (response?.Models != null)
            {
                response.Models = response.Models.Select(NormalizeConstituentName).ToList();
            }
            return response;
        }

        public async Task<SetPortResponse> SetPort(string serialPort)
        {
            return await MakeRequestAsync<SetPortRequest, SetPortResponse>("patch", "port", new SetPortRequest(serialPort));
        }

        /// <summary>
        ///     Remove 'unified_' from the nutrient name
        /// </summary>
        private static string NormalizeConstituentName(string s)
        {
            // Replace removes every occurrence, not only a leading one: "unified_protein" gives
            // "protein".
            return s.Replace("unified_", string.Empty);
        }

        private async Task<TOut> MakeRequestAsync<TOut>(string method, string endpoint)
        {
            // Passes null parameters, so POST calls such as connect send no body and the GET guard
            // does not fire.
            return await MakeRequestAsync<object, TOut>(method, endpoint, null);
        }

        private async Task<TOut> MakeRequestAsync<TIn, TOut>(string method, string endpoint, TIn parameters)
        {
            try
            {
                // A GET that carries parameters throws NotImplementedException, which is not a
                // WebException and so passes through the catch below untouched.
                if (method.Equals("GET", StringComparison.InvariantCultureIgnoreCase) && parameters != null)
                {
                    // For get request, need to build the query of parameters.
                    // Implement if needed, but it currently will all be in the firmware models.
                    throw new NotImplementedException();
                }

                Uri url = new Uri(_baseUri, endpoint);
                HttpWebRequest request = WebRequest.CreateHttp(url);
                // NoCacheNoStore stops a cached reply from being returned, so each call goes to
                // the service.
                request.CachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                request.Method = method.ToUpperInvariant();
                // The value is in milliseconds, so 20000 means 20 seconds.
                request.Timeout = 20000;

                WebResponse response;
                // Only non-GET calls with parameters get a body; the JSON is UTF-8 encoded, so
                // ContentLength counts bytes, not characters.
                if (!method.Equals("GET", StringComparison.InvariantCultureIgnoreCase) && parameters != null)
                {
                    // Serialize the parameters to JSON
                    var requestData = JsonConvert.SerializeObject(parameters);
                    var bytesToSend = Encoding.UTF8.GetBytes(requestData);
                    // HttpWebRequest needs ContentLength and ContentType set before
                    // GetRequestStream opens the body.
                    request.ContentLength = bytesToSend.Length;
                    request.ContentType = "application/json";
                    _logger.Debug("SCIO request data:" + requestData);
                    using (Stream body = request.GetRequestStream())
                    {
                        await body.WriteAsync(bytesToSend, 0, bytesToSend.Length);
                    }
                }

                // A non-success HTTP status surfaces here as a WebException with ProtocolError
                // status and the error reply attached, which the catch below handles.
                response = await request.GetResponseAsync();
                // Parse the response
                using (StreamReader reader = new StreamReader(response.GetResponseStream() ?? throw new InvalidOperationException()))
                {
                    var responseJson = await reader.ReadToEndAsync();
                    _logger.Debug("SCiO API EndPoint:" + endpoint + " raw response:\n " + responseJson);

                    // Deserialize the response (JSON) to class type
                    return JsonConvert.DeserializeObject<TOut>(responseJson);
                }
            }
            catch (WebException we)
            {
                // A failed connection means the local service cannot be reached. It shows up
                // either as ConnectFailure or as an inner HttpRequestException with
                // ConnectionError, and is reported with the resource message.
                if (we.Status == WebExceptionStatus.ConnectFailure ||
                    (we.InnerException as HttpRequestException)?.HttpRequestError == HttpRequestError.ConnectionError)
                {
                    throw new ScioDeviceException(Resource.ScioModule_SCiO_Scan_Request_Failed_Device_Not_Connected_Message, we);
                }
                // Parse the error response in an http status code is received
                if (we.Response is HttpWebResponse errorResponse)
                {
                    // check for license expired error
                    ScioErrorLicenseExpiredResponse licenseError = null;
                    // Any failure while reading or parsing the error body is logged as a warning
                    // and leaves licenseError null, so handling falls through to the generic
                    // checks.
                    try
                    {
                        using (StreamReader reader = new StreamReader(errorResponse.GetResponseStream() ?? throw new InvalidOperationException()))
                        {
                            var responseJson = await reader.ReadToEndAsync();
                            _logger.Error("SCiO API raw error response:\n " + responseJson);

                            var errorObj = JsonConvert.DeserializeObject<ScioErrorResponse>(responseJson);
                            // The body is parsed twice: first to read error_type, then, only for
                            // "LicenseExpired", into the derived type that carries
                            // expiration_date.
                            if (errorObj.ErrorType == "LicenseExpired")
                            {
                                licenseError = JsonConvert.DeserializeObject<ScioErrorLicenseExpiredResponse>(responseJson);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // ignored, will fall back to generic wex exception
                        _logger.Warn("Failed to parse SCIO error response.", e);
                    }

                    // The license exception keeps the WebException as its inner exception and
                    // carries the parsed expiration date for callers.
                    if (licenseError != null)
                    {
                        throw new ScioLicenseExpiredException(
                            "SCiO request failed. The SCiO license has expired.",
                            we,
                            licenseError.ExpirationDate);
                    }
                }

                // Reached when an HTTP error body was not a license error or could not be parsed.
                if (we.Status == WebExceptionStatus.ProtocolError)
                {
                    // we didn't get an http error code back, so the ProtocolError must be something else.
                    throw new ScioDeviceException("Scio Scan Request failed. Service Not Ready.");
                }
                // A bare throw rethrows the WebException with its original stack trace, for
                // statuses such as Timeout.
                throw;
            }
        }

        /// <summary>
        /// Each access builds a new Uri that points to the local service on port 8080.
        /// </summary>
        public static Uri DefaultBaseUri => new Uri("http://localhost:8080/v1/");
    }
}
