/*
 * Deserialized reply of the self_test POST: a validity flag plus a list of reason strings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ELBELIA.Devices.Scio.Api
{
    public class SelfTestResponse
    {
        [JsonProperty("is_valid")]
        public bool IsValid { get; set; }

        [JsonProperty("client_reasons")]
        public List<string> ClientReasons { get; set; }
    }
}
