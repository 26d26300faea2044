/*
 * Deserialized reply of the scan POST, holding the scan ID, plot, crop name, per-constituent
 * results keyed by name, error text and temperature.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace ELBELIA.Devices.Scio.Api
{
    public class ScanResponse
    {
        [JsonProperty("crop_name")]
        public string CropName { get; set; }

        [JsonProperty("errors")]
        public string Errors { get; set; }

        [JsonProperty("plot_id")]
        public string PlotId { get; set; }

        /// <summary>
        /// Values are nullable, so a constituent reported as null keeps its key; ScioApiClient.Scan
        /// rewrites the keys without "unified_".
        /// </summary>
        [JsonProperty("results")]
        public Dictionary<string, double?> Results { get; set; }

        [JsonProperty("scan_id")]
        public string ScanId { get; set; }

        [JsonProperty("temperature")]
        public double? Temperature { get; set; }

        public override string ToString()
        {
            StringBuilder results = new StringBuilder();
            if (Results != null)
            {
                foreach (KeyValuePair<string, double?> item in Results)
                {
                    // Each entry ends with Environment.NewLine, and a null value prints nothing
                    // after the colon, e.g. "protein:12.3" followed by "moisture:".
                    results.Append(item.Key + ":" + item.Value + Environment.NewLine);
                }
            }

            // The results block follows "Results:" directly, so the first entry shares that line;
            // result numbers use the current culture, because plain concatenation formats them.
            return "ScanID:" + ScanId + "\n" +
                   "PlotId:" + PlotId + "\n" +
                   "CropName:" + CropName + "\n" +
                   $"Results:{results}" +
                   "Errors:" + Errors + "\n";
        }
    }
}
