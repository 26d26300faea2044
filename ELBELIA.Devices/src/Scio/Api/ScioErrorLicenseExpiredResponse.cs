/*
 * Error-body variant read when error_type is "LicenseExpired", adding the parsed expiration_date.
 */
using System;
using Newtonsoft.Json;

namespace ELBELIA.Devices.Scio.Api
{
    public class ScioErrorLicenseExpiredResponse : ScioErrorResponse
    {
        [JsonProperty("expiration_date")]
        public DateTime ExpirationDate { get; set; }
    }
}
