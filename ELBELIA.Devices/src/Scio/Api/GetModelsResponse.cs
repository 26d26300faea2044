using Newtonsoft.Json;

namespace ELBELIA.Devices.Scio.Api
{
    public class GetModelsResponse
    {
        [JsonProperty("current_crop")]
        public string CurrentCrop { get; set; }

        [JsonProperty("license_expired_at")]
        public string LicenseExpiredAt { get; set; }

        [JsonProperty("crops")]
        public CropInfo[] Crops { get; set; }

        /// <summary>
        ///     Represents information about a crop that defines the models that are available for that crop.
        /// </summary>
        public class CropInfo
        {
            [JsonProperty("crop_name")]
            public string CropName { get; set; }

            [JsonProperty("models")]
            public string[] Models { get; set; }

            [JsonProperty("updated_at")]
            public string UpdatedAt { get; set; }
        }
    }
}
