/*
 * Deserialized reply of the port PATCH. It shares the connect reply's fields: device ID, error
 * text, the port and how it was defined, the connection flag and the temperature.
 */
using Newtonsoft.Json;

namespace ELBELIA.Devices.Scio.Api
{
    public class SetPortResponse
    {
        [JsonProperty("device_id")]
        public string DeviceId { get; set; }

        [JsonProperty("err_msg")]
        public string ErrorMessage { get; set; }

        [JsonProperty("port")]
        public string Port { get; set; }

        [JsonProperty("port_defined_by")]
        public string PortDefinition { get; set; }

        [JsonProperty("scio_is_connected")]
        public bool? ScioIsConnected { get; set; }

        [JsonProperty("temperature")]
        public double? Temperature { get; set; }
    }
}
