/*
 * Exposes a Scio API client and whether Scio is enabled.
 */
using System;

namespace ELBELIA.Devices.Scio
{
    public interface IScioDevice
    {
        IScioApiClient ApiClient { get; }
        Boolean ScioEnabled { get; }
    }
}
