/*
 * Raises DeviceChanged, carrying DeviceChangedEventArgs, for anyone watching device changes.
 */
using System;

namespace ELBELIA.Devices
{
    public interface IDeviceChangeNotifier
    {
        event EventHandler<DeviceChangedEventArgs> DeviceChanged;
    }
}
