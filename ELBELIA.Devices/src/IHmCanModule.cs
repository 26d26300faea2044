/*
 * A CAN-attached module with a port, a command to reset settings, and flags to skip initialization
 * or module validation.
 */
namespace ELBELIA.Devices
{
    public interface IHmCanModule
    {
        bool SkipInitialization { get; set; }

        bool SkipModuleValidation { get; set; }

        ICanPort CanPort { get; }

        IDeviceCommandResult ResetSettings(DeviceCommandCallback callback);
    }
}
