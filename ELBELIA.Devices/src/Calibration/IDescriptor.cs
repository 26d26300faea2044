/*
 * Describes an item by name, display name and description, plus a string-keyed dictionary of extra
 * descriptors.
 */
using System.Collections.Generic;

namespace ELBELIA.Devices.Calibration
{
    public interface IDescriptor
    {
        string Name { get; }
        string DisplayName { get; }
        string Description { get; }
        IDictionary<string, object> Descriptors { get; }
    }
}
