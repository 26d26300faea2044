/*
 * Two result enums: one for a command's outcome, and one for what a wait on a command handler
 * returned.
 */
namespace ELBELIA.Devices.Commands
{
    public enum CommandExecutionResult
    {
        Success,
        Pending,
        Error
    }

    public enum CommandHandlerWaitResult
    {
        Abort,
        NoSignal,
        Retry,
        Success,
        CompletedWithErrors
    }

}
