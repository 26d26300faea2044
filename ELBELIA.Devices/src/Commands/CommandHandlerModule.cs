using System;
using System.Threading;
using IronPython.Runtime;
using System.Collections.Generic;
using System.Linq;

namespace ELBELIA.Devices.Commands
{
    /// <summary>
    /// Provides synchronous support similar to the interface provided prior to using the ICommandProcessor on
    /// CanApi and FirmwareApi as a junction to interface between them asynchronously.  This is in the process of becoming
    /// deprecated and should be used with caution!
    /// </summary>
    public static class CommandHandlerModule
    {
        public const int COMMAND_SUCCESS = 0;
        public const int COMMAND_NO_SIGNAL = 1;
        public const int COMMAND_RETRY = 2;
        public const int COMMAND_ABORT = 3;

        public static void process_error(IDeviceCommandResult result)
        {
            if (result.Exception != null)
            {
                throw result.Exception;
            }
            else
            {
                throw new DeviceCommandException("An unknown error caused the command to fail.");
            }
        }

        /// <summary>
        /// Waits for the response on the specified <paramref name="result"/> and throws when the command
        /// did not respond or did not complete successfully.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="wait_for_decision">if set to <c>true</c> [wait_for_decision].</param>
        /// <param name="timeout">The timeout.</param>
        public static void process_result(IDeviceCommandResult result, bool wait_for_decision = false, int timeout = 5000)
        {
            int status = wait_on_result(result, wait_for_decision, timeout);
            if (status == COMMAND_NO_SIGNAL)
                throw new DeviceCommandException("The command didn't respond");
            else if (status != COMMAND_SUCCESS)
                process_error(result);
        }

        /// <summary>
        /// Waits on multiple results.
        /// </summary>
        /// <param name="results">The results.</param>
        /// <param name="wait_for_decision">if set to <c>true</c> [wait_for_decision].</param>
        public static PythonTuple wait_on_multiple_results(IList<IDeviceCommandResult> results, bool wait_for_decision = false, int total_timeout = 10000)
        {
            if (results.Count > 0 && !WaitHandle.WaitAll(results.Select(r => r.CommandWaitHandle).ToArray(), total_timeout))
            {
                return new PythonTuple(new object[] {COMMAND_NO_SIGNAL, new Int32[0]});
            }

            List<int> status = new List<int>();
            bool abort = false;
            foreach (var result in results)
            {
                using (result)
                {
                    if (result.IsComplete && result.CompletedSuccessfully)
                        status.Add(COMMAND_SUCCESS);
                    else if (result.IsComplete && !result.CompletedSuccessfully && wait_for_decision)
                    {
                        result.ErrorDecisionWaitHandle.WaitOne();
                        if (result.Abort)
                        {
                            status.Add(COMMAND_ABORT);
                            abort = true;
                        }
                        else if (result.Retry)
                            status.Add(COMMAND_RETRY);
                        else
                            status.Add(COMMAND_SUCCESS);
                    }
                    else
                    {
                        status.Add(COMMAND_ABORT);
                        abort = true;
                    }
                }
            }

            if (abort)
            {
                return new PythonTuple(new object[] { COMMAND_ABORT, new Int32[0] });
            }

            return new PythonTuple(new object[] {COMMAND_SUCCESS, status.ToArray()});
        }

        /// <summary>
        /// Waits on result.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="wait_for_decision">if set to <c>true</c> [wait_for_decision].</param>
        /// <param name="timeout">The timeout.</param>
        public static int wait_on_result(IDeviceCommandResult result, bool wait_for_decision = false, int timeout = 5000)
        {
            using (result)
            {
                if (!result.CommandWaitHandle.WaitOne(timeout))
                    return COMMAND_NO_SIGNAL;

                if (result.IsComplete && result.CompletedSuccessfully)
                    return COMMAND_SUCCESS;
                else if (result.IsComplete && !result.CompletedSuccessfully && wait_for_decision)
                {
                    result.ErrorDecisionWaitHandle.WaitOne();
                    if (result.Abort)
                        return COMMAND_ABORT;
                    else if (result.Retry)
                        return COMMAND_RETRY;
                    else
                        return COMMAND_SUCCESS;
                }
                else
                    return COMMAND_ABORT;
            }
        }
    }
}
