/*
 * JSON body {"crop_name": ...} that ScioApiClient.SetCrop sends by PATCH to the crop endpoint.
 */
using Newtonsoft.Json;

namespace ELBELIA.Devices.Scio.Api
{
    public class SetCropRequest
    {
        public SetCropRequest()
        {
            
        }
        
        public SetCropRequest(string cropName)
        {
            CropName = cropName;
        }

        [JsonProperty("crop_name")]
        public string CropName { get; set; }
    }
}
