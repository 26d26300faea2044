/*
 * Deserialized reply of the crop PATCH; SetCrop strips "unified_" from each entry of Models before
 * returning it.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ELBELIA.Devices.Scio.Api
{
    public class SetCropResponse
    {
        [JsonProperty("crop_name")]
        public string CropName { get; set; }

        [JsonProperty("models")]
        public List<string> Models { get; set; }
    }
}
