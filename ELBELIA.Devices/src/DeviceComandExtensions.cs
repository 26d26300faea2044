using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ELBELIA.Devices.Commands;

namespace ELBELIA.Devices
{
    /// <summary>
    ///     Extension methods for working with device command results.
    /// </summary>
    public static class DeviceComandExtensions
    {
        /// <summary>
        /// Create a task that will await the completion of a device command.
        /// Useful in an async/await scenario on a user interface thread.
        /// </summary>
        /// <param name="result">The device command result.</param>
        /// <param name="waitForDecision">Passed on to the command handler's wait.</param>
        /// <returns>The task.</returns>
        public static Task<IDeviceCommandResult> ToTask(this IDeviceCommandResult result, bool waitForDecision = true)
        {
            return Task<IDeviceCommandResult>.Factory.StartNew(() =>
            {
                result.Wait(waitForDecision);
                return result;
            }, System.Threading.CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
        }

        /// <summary>
        ///     Waits for a device command to complete execution.
        /// </summary>
        /// <param name="result">The result to wait for.</param>
        /// <param name="waitForDecision">Passed on to the command handler's wait.</param>
        /// <param name="timeout">The number of milliseconds to wait before timing out. Default value is 5000.</param>
        /// <returns>The result.</returns>
        public static IDeviceCommandResult Wait(this IDeviceCommandResult result, bool waitForDecision = true, int timeout = 5000)
        {
            CommandHandler.Wait(result, waitForDecision, timeout);
            return result;
        }

        /// <summary>
        ///     Waits for a device command to complete execution.
        /// </summary>
        /// <param name="result">The result to wait for.</param>
        /// <param name="waitResult">An output variable containing information on the response to the result.</param>
        /// <param name="waitForDecision">Passed on to the command handler's wait.</param>
        /// <param name="timeout">The number of milliseconds to wait before timing out. Default value is 5000.</param>
        /// <returns>The result.</returns>
        public static IDeviceCommandResult Wait(this IDeviceCommandResult result,
                                                out CommandHandlerWaitResult waitResult, bool waitForDecision = true, int timeout = 5000)
        {
            waitResult = CommandHandler.Wait(result, waitForDecision, timeout);
            return result;
        }

        /// <summary>
        ///     Waits for a collection of device commands to complete execution.
        /// </summary>
        /// <param name="results">The collection of results to wait for.</param>
        /// <param name="waitForDecision">Passed on to the command handler's wait.</param>
        /// <param name="totalTimeout">The the time to wait in milliseconds for all commands to complete.</param>
        /// <returns>The result.</returns>
        public static Tuple<CommandHandlerWaitResult, List<CommandHandlerWaitResult>> WaitAll(this ICollection<IDeviceCommandResult> results, bool waitForDecision = true, int totalTimeout = 12000)
        {
            return CommandHandler.WaitOnMultipleResults(results, waitForDecision, totalTimeout);
        }
    }
}
