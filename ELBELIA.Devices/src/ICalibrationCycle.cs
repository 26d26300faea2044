namespace ELBELIA.Devices
{
    /// <summary>
    /// Represents the behaviour of an object performing a calibration cycle.
    /// </summary>
    public interface ICalibrationCycle
    {
        /// <summary>
        /// Runs a calibration cycle.
        /// </summary>
        void RunCalibrationCycle();
    }
}
