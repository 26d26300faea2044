/*
 * Deserialized reply of the export_scans POST, giving the path of the zip file.
 */
using Newtonsoft.Json;

namespace ELBELIA.Devices.Scio.Api
{
    public class ExportScanResponse
    {
        [JsonProperty("zip_path")]
        public string ZipPath { get; set; }
    }
}
