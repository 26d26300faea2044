/*
 * A device change notifier that can be started, stopped and disposed.
 */
using System;

namespace ELBELIA.Devices
{
    public interface IManagedDeviceChangeNotifier : IDeviceChangeNotifier, IDisposable
    {
        void Start();
        void Stop();
    }
}
