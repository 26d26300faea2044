/*
 * A view model's single check for whether a transition may run.
 */
namespace ELBELIA.Devices.Calibration
{
    public interface ICustomCalibrationViewModel
    {
        bool CanExecuteTransition();
    }
}
