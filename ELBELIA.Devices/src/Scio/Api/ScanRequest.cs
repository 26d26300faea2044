using Newtonsoft.Json;

namespace ELBELIA.Devices.Scio.Api
{
    internal class ScanRequest
    {
        [JsonProperty("plot_id")]
        public string PlotId { get; set; }

        [JsonProperty("plot_id_fields")]
        public string[] PlotIdFields { get; set; }

        [JsonProperty("location_lat")]
        public double? Latitude { get; set; }

        [JsonProperty("location_long")]
        public double? Longitude { get; set; }

        /// <summary>
        ///     Customer defined ID used for individual grain gauge grain test
        /// </summary>
        [JsonProperty("grain_gage_id")]
        public string GrainGageId { get; set; }
    }
}
