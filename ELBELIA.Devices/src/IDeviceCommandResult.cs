/*
 * Reports a device command's outcome: completion and success flags, an exception, an optional
 * completion time and command key, and two WaitHandles, one for the command and one for an error
 * decision. It also has Abort and Retry flags and a settable RetryResult that can link to a
 * retried command.
 */
using System;
using System.Threading;

namespace ELBELIA.Devices
{
    public interface IDeviceCommandResult: IDisposable
    {
        bool CompletedSynchronously { get; }
        bool CompletedSuccessfully { get; }
        Exception Exception { get; }
        bool IsComplete { get; }
        WaitHandle CommandWaitHandle { get; }
        bool Abort { get; }
        WaitHandle ErrorDecisionWaitHandle { get; }
        bool HasErrorDecision { get; }
        bool Retry { get; }
        bool IsPending { get; }
        TimeSpan? CompletionTime { get; }
        int? CommandKey { get; }
        bool IsDisposed { get; }
        IDeviceCommandResult RetryResult { get; set; }
        bool ErrorDecisionPending { get; }
        bool ErrorDecisionHandled { get; set; }
    }
}
