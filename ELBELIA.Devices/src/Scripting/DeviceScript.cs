/*
 * Result states of a device script, and the script kinds that a runner loads, queues and checks by
 * type.
 */
using Microsoft.Scripting.Hosting;

namespace ELBELIA.Devices.Scripting
{
    public enum DeviceScriptStatus
    {
        Failed,
        Aborted,
        Successful
    }

    public enum DeviceScriptType
    {
        Initialization,
        CollectionSetup,
        Countdown,
        Calibration,
        Tare,
        GleanStart,
        GleanStop
    }
}
