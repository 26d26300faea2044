/*
 * Two state enums; ActuatorState's default value is Unknown, but ActuationType's default value is
 * Open.
 */
namespace ELBELIA.Devices.Actuators
{
    public enum ActuationType
    {
        Open,
        Close,
        Unknown,
    }

    public enum ActuatorState
    {
        Unknown,
        Open,
        Closed,
    }
}
