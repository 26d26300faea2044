/*
 * Progress of a troubleshooter action: working, succeeded or failed.
 */
namespace JS_SCiO_Troubleshooter.ViewModels
{
    public enum ScioActionStatus
    {
        Working,
        Success,
        Error
    }
}
