/*
 * Error body parsed from a failed HTTP reply; ScioApiClient checks ErrorType to decide whether to
 * parse the license-expired form.
 */
using System.Net;
using Newtonsoft.Json;

namespace ELBELIA.Devices.Scio.Api
{
    public class ScioErrorResponse
    {
        [JsonProperty("error_type")]
        public string ErrorType { get; set; }

        /// <summary>
        /// Json.NET maps a numeric status to the enum, e.g. 403 becomes Forbidden.
        /// </summary>
        [JsonProperty("http_status")]
        public HttpStatusCode HttpStatus { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
