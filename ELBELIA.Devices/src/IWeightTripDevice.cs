/*
 * A grain gage that also exposes a trip weight threshold.
 */
using ELBELIA.Devices.Actuators;

namespace ELBELIA.Devices
{
    public interface IWeightTripDevice : IHMGrainGage
    {
        double TripWeightThreshold { get; }
    }
}
