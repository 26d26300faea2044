/*
 * Holds a device collection, with one call to add a device and another to search for devices.
 */
using System.Collections.ObjectModel;

namespace ELBELIA.Devices
{
    public interface IDeviceProvider
    {	
        Collection<IDevice> Devices { get; }
        void AddDevice(IDevice device);
        void FindDevices();	
    }
}
