/*
 * Stages an update can report; Pending is value zero, so it is the default.
 */
namespace ELBELIA.Devices.Firmware
{
    public enum FirmwareUpdateStatus
    {
        Pending,
        Connecting,
        Updating,
        Finished,
        Error,
        Resetting
    }
}
