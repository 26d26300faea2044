/*
 * Adds recalibration from an existing MoistureCurve, alongside a CanRecalibrate flag.
 */
namespace ELBELIA.Devices.Calibration
{
    public interface IChamberCalibrator : ICalibrator
    {
        bool CanRecalibrate { get; }

        CalibrationState StartRecalibration(MoistureCurve baseCalibration);
    }
}
