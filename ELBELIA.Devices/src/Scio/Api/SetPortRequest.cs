/*
 * JSON body {"port_name": ...} that ScioApiClient.SetPort sends by PATCH to the port endpoint,
 * naming the serial port to use.
 */
using Newtonsoft.Json;

namespace ELBELIA.Devices.Scio.Api
{
    public class SetPortRequest
    {
        public SetPortRequest(string serialPortName)
        {
            SerialPortName = serialPortName;
        }

        [JsonProperty("port_name")]
        public string SerialPortName { get; set; }
    }
}
