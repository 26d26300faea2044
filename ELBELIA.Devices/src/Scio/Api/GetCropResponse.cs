/*
 * Deserialized reply of the crop GET; ScioApiClient.GetCrop strips "unified_" from each model name
 * after parsing.
 */
using Newtonsoft.Json;

namespace ELBELIA.Devices.Scio.Api
{
    public class GetCropResponse
    {
        [JsonProperty("crop_name")]
        public string CropName { get; set; }

        [JsonProperty("models")]
        public string[] Models { get; set; }
    }
}
