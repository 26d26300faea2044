/*
 * A device that also exposes its script runner.
 */
using ELBELIA.Devices.Scripting;

namespace ELBELIA.Devices
{
    public interface IScriptedDevice: IDevice
    {
        IDeviceScriptRunner ScriptRunner { get; }
    }
}
