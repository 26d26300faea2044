/*
 * Exposes a device's actuators as one list for callers to enumerate.
 */
using System.Collections.Generic;

namespace ELBELIA.Devices.Actuators
{
    public interface IActuatorProvider
    {
        IList<IActuator> Actuators { get; }
    }
}
