/*
 * An asynchronous location source that is enabled and disabled through Tasks and returns a
 * FieldLocationInfo when asked.
 */
using System.Threading.Tasks;

namespace ELBELIA.Devices
{
    public interface IFieldLocationProvider
    {
        bool IsEnabled { get; }
        bool IsGeoLocationAvailable { get; }

        Task Disable();
        Task Enable();
        Task<FieldLocationInfo> GetLocation();
    }
}
