/*
 * Holds a moisture curve and its probe temperature and voltage properties, with commands to load,
 * retrieve or reset the curve; each command takes a callback and returns an IDeviceCommandResult.
 */
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices
{
    public interface IMoistureCurveProvider
    {
        MoistureCurve MoistureCurve { get; }
        IDeviceProperty ProbeTemperatureProperty { get; }
        IDeviceProperty MoistureVoltageProperty { get; }

        IDeviceCommandResult LoadMoistureCurve(MoistureCurve curve, DeviceCommandCallback callback);
        IDeviceCommandResult RetrieveMoistureCurve(DeviceCommandCallback callback);
        IDeviceCommandResult ResetMoistureCurve(DeviceCommandCallback callback);
    }
}
