/*
 * A disposable component container that makes up one named module of a device.
 */
using System;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices
{
    public interface IDeviceModule: IDisposable, IComponentContainer
    {
        bool IsEnabled { get; }
        string ModuleName { get; }
    }
}
