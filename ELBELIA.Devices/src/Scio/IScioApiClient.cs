/*
 * Asynchronous client contract for a Scio service. Each call returns a Task of its own typed
 * response, covering connection, serial port, crop selection, model listing, scanning, scan
 * export, status and self test.
 */
using System;
using System.Threading.Tasks;
using ELBELIA.Devices.Scio;
using ELBELIA.Devices.Scio.Api;

namespace ELBELIA.Devices.Scio
{
    public interface IScioApiClient
    {
        Task<ScanResponse> Scan(String plotId, String[] plotIdFields, Double? latitude, Double? longitude, String grainGageId);
        Task<ConnectResponse> Connect();
        Task<ExportScanResponse> ExportScans();
        Task<IsConnectedResponse> IsConnected();
        Task<CodeVersionResponse> GetCodeVersion();
        Task<GetCropResponse> GetCrop();
        Task<SetCropResponse> SetCrop(String crop);
        /// <summary>
        /// When allowCached is omitted it is true.
        /// </summary>
        Task<GetModelsResponse> GetModels(Boolean allowCached = true);
        Task<SelfTestResponse> SelfTest();
        Task<SetPortResponse> SetPort(String serialPort);
        Task<StatusResponse> Status();
    }
}
