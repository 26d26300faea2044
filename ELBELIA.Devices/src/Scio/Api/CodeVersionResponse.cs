/*
 * Deserialized reply of the code_version GET, mapping version and firmware_version to strings.
 */
using Newtonsoft.Json;

namespace ELBELIA.Devices.Scio.Api
{
    public class CodeVersionResponse
    {
        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("firmware_version")]
        public string FirmwareVersion { get; set; }
    }
}
