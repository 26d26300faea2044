/*
 * Declares a named calibrator with start, complete and cancel calls, plus flags for tare on
 * completion and advanced use.
 */
namespace ELBELIA.Devices.Calibration
{
    public interface ICalibrator
    {
        string Name { get; }
        bool TareOnCompletion { get; }
        bool Advanced { get; }
        void CancelCalibration();
        void CompleteCalibration();
        CalibrationState StartCalibration();
    }
}
