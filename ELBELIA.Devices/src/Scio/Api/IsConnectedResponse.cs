/*
 * Deserialized reply of the is_connected GET, with the same fields as the connect reply, plus a
 * ToString that prints them as labeled lines.
 */
using System.Globalization;
using Newtonsoft.Json;

namespace ELBELIA.Devices.Scio.Api
{
    public class IsConnectedResponse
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

        public override string ToString()
        {
            // Invariant culture keeps a decimal point in every locale, so 23.5 prints as "23.5"
            // and not "23,5"; a missing temperature prints nothing after the label.
            string tempString = Temperature != null ? Temperature.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;
            // Lines are joined with "\n" and there is no trailing newline; a null ScioIsConnected
            // prints empty in the interpolation, and true prints "True".
            return "deviceID:" + DeviceId + "\n" +
                   "ErrorMsg:" + ErrorMessage + "\n" +
                   "Port:" + Port + "\n" +
                   "PortDefinition:" + PortDefinition + "\n" +
                   $"ScioIsConnected:{ScioIsConnected}\n" +
                   "Temperature:" + tempString;
        }
    }
}
