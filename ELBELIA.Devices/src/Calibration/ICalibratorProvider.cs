/*
 * Lists a device's calibrators and exposes a settable diagnostics flag.
 */
using System.Collections.Generic;

namespace ELBELIA.Devices.Calibration
{
    public interface ICalibratorProvider
    {
        IList<ICalibrator> Calibrators { get; }
        bool IsDiagnosticsEnabled { get; set; }
    }
}
