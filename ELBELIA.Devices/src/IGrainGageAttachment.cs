/*
 * A plot collector attachment that is also a device; it receives grain gage cycle data, exposes a
 * script timeout extension and reports cycle locks through a change event.
 */
using ELBELIA.Devices.DeviceProperties;
using System;

namespace ELBELIA.Devices
{
    public interface IGrainGageAttachment : IPlotCollectorAttachment, ICollectionAware, IDevice
    {
        void OnDataRetrieved(GrainGageCycleData data);
        int ScriptTimeoutExtension { get; }
        CycleLock LockAsserted { get; }
        event EventHandler<CycleLock> LockAssertionChanged;
    }
}
