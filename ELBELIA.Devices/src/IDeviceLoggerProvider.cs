/*
 * Hands out device loggers keyed either by name or by type.
 */
using System;

namespace ELBELIA.Devices
{
    public interface IDeviceLoggerProvider
    {
        IDeviceLogger GetDeviceLogger(string name);
        IDeviceLogger GetDeviceLogger(Type type);
    }
}
