/*
 * Exposes, read-only, the device properties that act as constituent data sources.
 */
using System.Collections.Generic;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices
{
    public interface IConstituentDataProvider
    {
        IReadOnlyList<DeviceProperty> ConstituentDataSourceProperties { get; }
    }
}
