/*
 * Chooses between one-way and two-way syncing of a device property.
 */
namespace ELBELIA.Devices.DeviceProperties
{
    public enum DevicePropertySyncMode
    {
        OneWay,
        TwoWay
    }
}
