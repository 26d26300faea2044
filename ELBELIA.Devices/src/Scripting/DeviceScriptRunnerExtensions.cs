/*
 * Turns the queue-and-event model of IDeviceScriptRunner into blocking calls. Each method
 * subscribes a handler to the matching completion event, queues the script, and waits on a
 * ManualResetEvent that the handler sets. It then turns the recorded status into a normal return
 * or an exception. A Successful status, or no recorded arguments, returns normally; Aborted and
 * unrecognised statuses raise DeviceScriptException with a resource message, and Failed rethrows
 * the exception carried in the event arguments. The handler is detached in a finally block, so
 * repeated calls do not stack handlers on the runner.
 */
using System;
using System.Threading;
using ELBELIA.Devices.Properties;

namespace ELBELIA.Devices.Scripting
{
    /// <summary>
    /// Extensions for the IDeviceScriptRunner interface
    /// </summary>
    public static class DeviceScriptRunnerExtensions
    {
        /// <summary>
        /// Runs the custom script from variable.
        /// </summary>
        /// <param name="scriptRunner">The script runner.</param>
        /// <param name="customScript">The custom script.</param>
        /// <exception cref="DeviceScriptException"></exception>
        public static void RunCustomScript(this IDeviceScriptRunner scriptRunner, string customScript)
        {
            // Starts unsignalled; a ManualResetEvent stays set once signalled, so a completion
            // raised before WaitOne is reached still releases the wait.
            var waitHandle = new ManualResetEvent(false);
            // Captured by the handler closure and read by this thread after the wait; it stays
            // null unless the event delivers arguments.
            ScriptCompletedEventArgs completedArgs = null;

            EventHandler<ScriptCompletedEventArgs> eventHandler = (sender, args) =>
            {
                completedArgs = args;
                waitHandle.Set();
            };

            // Subscribing before queueing matters: if the runner finished the script and raised
            // the event before the handler was attached, the wait below would never be released.
            scriptRunner.CustomScriptCompleted += eventHandler;

            try
            {
                using (waitHandle)
                {
                    scriptRunner.QueueCustomScript(customScript);
                    // WaitOne has no timeout, so this call blocks until a CustomScriptCompleted
                    // event fires on this runner.
                    waitHandle.WaitOne();

                    // Null arguments are treated the same as success and return without an
                    // exception.
                    if (completedArgs == null || completedArgs.ScriptStatus == DeviceScriptStatus.Successful) return;

                    if (completedArgs.ScriptStatus == DeviceScriptStatus.Aborted)
                        throw new DeviceScriptException(Resource.TheScriptAbortedBeforeCompletion);

                    // Rethrows the exception object supplied in the event arguments rather than
                    // wrapping it in DeviceScriptException.
                    if (completedArgs.ScriptStatus == DeviceScriptStatus.Failed) throw completedArgs.Exception;

                    // Reached for any status other than Successful, Aborted or Failed.
                    throw new DeviceScriptException(Resource.AnUnknownErrorOccurredWhileRunningTheScript);
                }
            }
            finally
            {
                // Runs even when queueing throws, so a failed queue call leaves no handler
                // attached to the runner.
                scriptRunner.CustomScriptCompleted -= eventHandler;
            }
        }

        /// <summary>
        /// Runs the custom script from file.
        /// </summary>
        /// <param name="scriptRunner">The script runner.</param>
        /// <param name="customScriptFile">The custom script file.</param>
        /// <exception cref="DeviceScriptException"></exception>
        public static void RunCustomScriptFromFile(this IDeviceScriptRunner scriptRunner, string customScriptFile)
        {
            // Same blocking pattern as RunCustomScript; only the queue call differs, taking a file
            // path instead of script text.
            var waitHandle = new ManualResetEvent(false);
            ScriptCompletedEventArgs completedArgs = null;

            EventHandler<ScriptCompletedEventArgs> eventHandler = (sender, args) =>
            {
                completedArgs = args;
                waitHandle.Set();
            };

            scriptRunner.CustomScriptCompleted += eventHandler;

            try
            {
                using (waitHandle)
                {
                    scriptRunner.QueueCustomScriptFromFile(customScriptFile);
                    waitHandle.WaitOne();

                    if (completedArgs == null || completedArgs.ScriptStatus == DeviceScriptStatus.Successful) return;

                    if (completedArgs.ScriptStatus == DeviceScriptStatus.Aborted)
                        throw new DeviceScriptException(Resource.TheScriptAbortedBeforeCompletion);

                    if (completedArgs.ScriptStatus == DeviceScriptStatus.Failed) throw completedArgs.Exception;

                    throw new DeviceScriptException(Resource.AnUnknownErrorOccurredWhileRunningTheScript);
                }
            }
            finally
            {
                scriptRunner.CustomScriptCompleted -= eventHandler;
            }
        }

        /// <summary>
        /// Runs the cycle script.
        /// </summary>
        /// <param name="scriptRunner">The script runner.</param>
        /// <param name="scriptType">Type of the script.</param>
        /// <param name="observer">The observer.</param>
        /// <param name="variables">The variables.</param>
        /// <exception cref="DeviceScriptException"></exception>
        public static void RunCycleScript(this IDeviceScriptRunner scriptRunner, CycleScriptType scriptType, int observer, params ScriptVariable[] variables)
        {
            // Uses CycleScriptCompleted and CycleScriptCompletedEventArgs, but the status handling
            // matches the custom-script methods exactly.
            var waitHandle = new ManualResetEvent(false);
            CycleScriptCompletedEventArgs completedArgs = null;

            EventHandler<CycleScriptCompletedEventArgs> eventHandler = (sender, args) =>
            {
                completedArgs = args;
                waitHandle.Set();
            };

            scriptRunner.CycleScriptCompleted += eventHandler;

            try
            {
                using (waitHandle)
                {
                    // The variables array is passed through unchanged; called with no trailing
                    // arguments, C# supplies an empty array rather than null.
                    scriptRunner.QueueCycleScript(scriptType, observer, variables);
                    waitHandle.WaitOne();

                    if (completedArgs == null || completedArgs.ScriptStatus == DeviceScriptStatus.Successful) return;

                    if (completedArgs.ScriptStatus == DeviceScriptStatus.Aborted)
                        throw new DeviceScriptException(Resource.TheScriptAbortedBeforeCompletion);

                    if (completedArgs.ScriptStatus == DeviceScriptStatus.Failed) throw completedArgs.Exception;

                    throw new DeviceScriptException(Resource.AnUnknownErrorOccurredWhileRunningTheScript);
                }
            }
            finally
            {
                scriptRunner.CycleScriptCompleted -= eventHandler;
            }
        }
        
        /// <summary>
        /// Runs the device script.
        /// </summary>
        /// <param name="scriptRunner">The script runner.</param>
        /// <param name="scriptType">Type of the script.</param>
        public static void RunDeviceScript(this IDeviceScriptRunner scriptRunner, DeviceScriptType scriptType)
        {
            // Delegates with a null callback, which the handler below skips.
            RunDeviceScript(scriptRunner, scriptType, null);
        }

        /// <summary>
        /// Runs the device script, handling the callback script state.
        /// </summary>
        /// <param name="scriptRunner">The script runner.</param>
        /// <param name="scriptType">Type of the script.</param>
        /// <param name="callback">The callback.</param>
        /// <exception cref="DeviceScriptException"></exception>
        public static void RunDeviceScript(this IDeviceScriptRunner scriptRunner, DeviceScriptType scriptType,
                                           Action<DeviceScriptCompletedEventArgs> callback)
        {
            var waitHandle = new ManualResetEvent(false);
            DeviceScriptCompletedEventArgs completedArgs = null;

            EventHandler<DeviceScriptCompletedEventArgs> eventHandler = (sender, args) =>
            {
                completedArgs = args;
                try
                {
                    // The callback runs inside the event handler, before the waiting thread
                    // resumes, so it sees the completion arguments before the status checks run.
                    if (callback != null) callback(args);
                }
                finally
                {
                    // Set in finally so an exception from the callback cannot leave the caller
                    // blocked; that exception still propagates out of the handler, and the status
                    // checks below then run as usual.
                    waitHandle.Set();
                }
            };

            scriptRunner.DeviceScriptCompleted += eventHandler;

            try
            {
                using (waitHandle)
                {
                    scriptRunner.QueueDeviceScript(scriptType);
                    waitHandle.WaitOne();

                    if (completedArgs == null || completedArgs.ScriptStatus == DeviceScriptStatus.Successful) return;

                    if (completedArgs.ScriptStatus == DeviceScriptStatus.Aborted)
                        throw new DeviceScriptException(Resource.TheScriptAbortedBeforeCompletion);

                    if (completedArgs.ScriptStatus == DeviceScriptStatus.Failed) throw completedArgs.Exception;

                    throw new DeviceScriptException(Resource.AnUnknownErrorOccurredWhileRunningTheScript);
                }
            }
            finally
            {
                // Detached in finally, as in the other methods, whether the script succeeded,
                // failed or the queue call threw.
                scriptRunner.DeviceScriptCompleted -= eventHandler;
            }
        }
    }
}
