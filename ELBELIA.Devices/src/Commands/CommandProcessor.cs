using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ELBELIA.Devices.Commands
{
    public class CommandProcessor
    {
        public const string CommandProcessThreadName = "CAN";
        private readonly List<int> _diagnosticCommands = new List<int>();
        private readonly Dictionary<int, List<int>> _lockExclusions;
        private readonly Dictionary<int, List<KeyValuePair<DeviceCommandResult, DeviceCommandCallback>>> _results;
        private readonly object _gate = new object();
        private readonly IDeviceLogger _logger;
        public static bool EnableAdvancedDebugLogging { get; set; }

        public CommandProcessor(IDeviceLogger logger)
        {
            _results = new Dictionary<int, List<KeyValuePair<DeviceCommandResult, DeviceCommandCallback>>>();
            _lockExclusions = new Dictionary<int, List<int>>();
            _logger = logger;
            EnableAdvancedDebugLogging = true;
        }

        public event EventHandler<CompletedCommandEventArgs<int>> CommandCompleted;

        public event EventHandler<CommandEventArgs<int>> CommandExecuted;

        public event EventHandler<CommandFailedEventArgs<int>> CommandFailed;

        protected internal object Gate
        {
            get { return _gate; }
        }

        public int PendingHandlers
        {
            get { return _results.Count; }
        }

        public static Exception Execute(Func<CommandExecutionState> command)
        {
            return Execute(command, false);
        }

        public static Exception Execute(Func<CommandExecutionState> command, bool failOnPending)
        {
            CommandExecutionState result = command();
            if (failOnPending && result.CommandState == CommandExecutionResult.Pending)
            {
                return new DeviceCommandException("The command is already pending.");
            }

            if (result.CommandState == CommandExecutionResult.Error)
            {
                return result.Exception;
            }

            return null;
        }

        /// <summary>
        /// Completes the <see cref="DeviceCommandResult"/> instances associated with the provided command key. Removes any pending commands with that key in the process.
        /// </summary>
        /// <param name="commandKey">The key to lookup the <see cref="DeviceCommandResult"/>s by.</param>
        /// <returns><b>true</b> if the command results were successfully signaled; otherwise <b>false</b></returns>
        public bool CompleteCommand(int commandKey)
        {
            return CompleteCommand(commandKey, false);
        }

        /// <summary>
        /// Completes the <see cref="DeviceCommandResult"/> instances associated with the provided command key. Removes any pending commands with that key in the process.
        /// </summary>
        /// <param name="commandKey">The key to lookup the <see cref="DeviceCommandResult"/>s by.</param>
        /// <param name="synchronous">When <b>true</b>, the waiting thread threads are resumed synchronously.</param>
        /// <returns><b>true</b> if the command results were successfully signaled; otherwise <b>false</b></returns>
        public bool CompleteCommand(int commandKey, bool synchronous)
        {
            return CompleteCommand(commandKey, synchronous, false);
        }

        public bool CompleteCommand(int commandKey, bool synchronous, bool suppressNotification)
        {
            List<KeyValuePair<DeviceCommandResult, DeviceCommandCallback>> resultList = null;

            lock (Gate)
            {
                if (_diagnosticCommands.Contains(commandKey))
                    _diagnosticCommands.Remove(commandKey);

                if (_results.ContainsKey(commandKey))
                {
                    resultList = _results[commandKey];
                    _results.Remove(commandKey);
                }
            }

            if (resultList == null)
            {
                _logger.WarnFormatted("Command key: {0} did not have any pending results when it completed",
                    commandKey);
                RaiseCommandCompleted(new CompletedCommandEventArgs<int>(commandKey, false));
                return false;
            }

            if (resultList.Count <= 0)
            {
                _logger.WarnFormatted("Command key: {0} pending results were removed previously", commandKey);
                RaiseCommandCompleted(new CompletedCommandEventArgs<int>(commandKey, false));
                return false;
            }

            DeviceCommandResult last = null;
            //signal wait handlers
            foreach (KeyValuePair<DeviceCommandResult, DeviceCommandCallback> pair in resultList)
            {
                DeviceCommandResult result = pair.Key;
                DeviceCommandCallback callback = pair.Value;

                result.Complete(synchronous);
                if (callback != null)
                    callback(result);

                last = result;
            }

            if (last != null && EnableAdvancedDebugLogging)
            {
                _logger.DebugFormatted("Completed command key: {0}:{1} after {2} ms", commandKey, last.GetHashCode(),
                    last.Elapsed.TotalMilliseconds);
            }

            if (!suppressNotification)
                RaiseCommandCompleted(new CompletedCommandEventArgs<int>(commandKey, true));

            return true;
        }

        /// <summary>
        /// Completes the specified command key. Removes any pending commands with that key in the process.
        /// </summary>
        /// <param name="commandKey">The command key.</param>
        /// <param name="exception">The exception that occurred when action pending the command performed.</param>
        /// <returns><b>true</b> if the command key was pending; otherwise <b>false</b></returns>
        public bool CompleteCommand(int commandKey, Exception exception)
        {
            return CompleteCommand(commandKey, exception, false);
        }

        /// <summary>
        /// Completes the specified command key. Removes any pending commands with that key in the process.
        /// </summary>
        /// <param name="commandKey">The command key.</param>
        /// <param name="exception">The exception that occurred when action pending the command performed.</param>
        /// <param name="synchronous">When <b>true</b>, the waiting threads are resumed synchronously.</param>
        /// <returns><b>true</b> if the command key was pending; otherwise <b>false</b></returns>
        public bool CompleteCommand(int commandKey, Exception exception, bool synchronous,
            bool? completeAsynchronously = null)
        {
            //determine if command was registered in diagnostics mode before it was executed...can't 
            //query command state while shutting down, so we'll stash this for after retries have to be resolved
            bool diagnostic = false;
            List<KeyValuePair<DeviceCommandResult, DeviceCommandCallback>> resultList = null;
            _logger.DebugFormatted("Completing command key: {0} with exception: {1}", commandKey, exception);
            lock (Gate)
            {
                if (_diagnosticCommands.Contains(commandKey))
                {
                    _diagnosticCommands.Remove(commandKey);
                    diagnostic = true;
                }
                if (_results.ContainsKey(commandKey))
                {
                    resultList = _results[commandKey];
                    _results.Remove(commandKey);
                }
            }

            if (resultList == null)
            {
                _logger.WarnFormatted("No results found waiting for command key {0} when command failed with exception {1}",
                    commandKey, exception);
                return false;
            }

            if (resultList.Count <= 0)
            {
                _logger.DebugFormatted("No results awaiting failed command key {0}", commandKey);
                return true;
            }

            if (!completeAsynchronously.HasValue)
                completeAsynchronously = Thread.CurrentThread.Name == CommandProcessThreadName;

            if (completeAsynchronously.Value)
            {
                _logger.DebugFormatted("Transferring processing of command failure ({0}) to new thread", exception);
                Task.Run(() => CompleteCommand(commandKey, exception, synchronous, diagnostic, resultList));
            }
            else
            {
                CompleteCommand(commandKey, exception, synchronous, diagnostic, resultList);
            }

            return true;
        }

        #region ICommandProcessor Members
        private void CompleteCommand(int commandKey, Exception exception, bool synchronous, bool diagnostic, List<KeyValuePair<DeviceCommandResult, DeviceCommandCallback>> awaitingResults)
        {
            _logger.DebugFormatted("Command key {0} failed with exception {1}", commandKey, exception);

            // Raise event and see what user wants to do
            CommandFailedEventArgs<int> args = new CommandFailedEventArgs<int>(commandKey, exception.Message, exception)
            {
                CanRetry = !diagnostic,
                CanAbort = !diagnostic
            };

            //signal waiting threads enabling retry/abort
            if (args.CanRetry || args.CanAbort)
            {
                int errorCount = 0;
                foreach (DeviceCommandResult result in awaitingResults.Select(kvp => kvp.Key))
                {
                    if (!result.Disposed)
                        result.ErrorDecisionPending = true;
                    else
                        errorCount++;
                }

                if (errorCount == awaitingResults.Count && awaitingResults.Count > 0)
                {
                    _logger.WarnFormatted(
                        "The command key {0} results were already disposed when error '{1}' occurred. Cannot retry.",
                        awaitingResults.First().Key.CommandKey, exception.Message);
                    args.CanRetry = false;
                    args.CanAbort = false;
                }
            }

            if (awaitingResults.Count == 0)
            {
                _logger.WarnFormatted("Command key {0} failed, but there were no awaiting results", commandKey);
            }

            RaiseCommandFailed(args);

            if (!args.Retry && !args.Ignore && !args.Abort)
            {
                _logger.WarnFormatted(
                    "Command key {0} failed and error ({1}) was not handled. Ignore will be performed by default",
                    commandKey, exception.Message);
            }

            //allow user code to signal the appropriate action
            foreach (DeviceCommandResult result in awaitingResults.Select(kvp => kvp.Key))
            {
                if (args.Abort)
                    result.DecideToAbort();
                else if (args.Retry)
                    result.DecideToRetry();
                else
                    result.DecideToIgnore();

                _logger.DebugFormatted(
                    "Command key {0}:{1} error result ({2}) was signaled after waiting {3} ms", result.CommandKey,
                    result.GetHashCode(), exception.Message, result.Elapsed.TotalMilliseconds);
            }

            //signal wait handlers
            foreach (KeyValuePair<DeviceCommandResult, DeviceCommandCallback> pair in awaitingResults)
            {
                DeviceCommandResult result = pair.Key;
                DeviceCommandCallback callback = pair.Value;

                result.Complete(exception, synchronous);
                if (callback != null)
                    callback(result);
            }
        }

        /// <summary>
        /// Executes the specified device command.
        /// </summary>
        /// <param name="deviceCommand">The device command to perform.</param>
        /// <param name="command">The command key to create/associate with the execution of the <paramref name="deviceCommand" />.</param>
        /// <param name="callback">The callback to execute when the command is successfully executed or an error occurs.</param>
        /// <param name="inDiagnosticMode">if set to <c>true</c> [in diagnostic mode].</param>
        /// <param name="exceptionHandler">The exception handler.</param>
        /// <param name="executeEvenIfPending">if set to <c>true</c> the command will be executed even if it's already pending;
        /// otherwise, if the command key is already registered, it should be allowed to complete as scheduled normally.</param>
        /// <returns>
        /// An <see cref="IDeviceCommandResult" /> allowing the caller to wait for the completion of the <paramref name="deviceCommand" />.
        /// </returns>
        public IDeviceCommandResult ExecuteCommand(Func<CommandExecutionState> deviceCommand, int command,
            DeviceCommandCallback callback, bool inDiagnosticMode, Func<Exception, Exception> exceptionHandler, bool executeEvenIfPending = false)
        {
            DeviceCommandResult result = new DeviceCommandResult(command);
            if (RegisterCommandResult(command, result, callback, inDiagnosticMode) | executeEvenIfPending)
            {
                //initiate the command
                Exception ex = Execute(deviceCommand);
                RaiseCommandExecuted(new CommandEventArgs<int>(command));
                if (ex != null)
                {
                    if (exceptionHandler != null)
                        ex = exceptionHandler(ex);

                    CompleteCommand(command, ex, true);
                }
            }
            else
            {
                result.IsPending = true;
            }

            return result;
        }

        internal IEnumerable<DeviceCommandResult> TryGetExistingResult(int commandKey)
        {
            lock (Gate)
            {
                List<DeviceCommandResult> awaitingResults = new List<DeviceCommandResult>();
                if (_results.ContainsKey(commandKey))
                {
                    List<KeyValuePair<DeviceCommandResult, DeviceCommandCallback>> resultList = _results[commandKey];
                    if (resultList != null && resultList.Count > 0)
                    {
                        DeviceCommandResult restart = null;
                        foreach (KeyValuePair<DeviceCommandResult, DeviceCommandCallback> pair in resultList)
                        {
                            //the 'restart' will be the PENDING command that was executed first.
                            //if we happened to attempt to run another pending command while we
                            //were still awaiting the current results, we do not want to associate
                            //ourselves with another future command.
                            if (restart == null || restart.Elapsed < pair.Key.Elapsed)
                                restart = pair.Key;

                            if (!pair.Key.IsDisposed)
                                awaitingResults.Add(pair.Key);
                        }

                        awaitingResults.Remove(restart);
                        awaitingResults.Insert(0, restart);
                        return awaitingResults;
                    }
                }
            }

            return null;
        }



        /// <summary>
        /// Executes the specified device command.
        /// </summary>
        /// <param name="deviceCommand">The device command.</param>
        /// <param name="command">The command id or key that will be returned to the caller in the <see cref="IDeviceCommandResult" />.</param>
        /// <param name="callback">The callback to execute when the <paramref name="command" /> is completed.</param>
        /// <returns>An <see cref="IDeviceCommandResult" /> allowing the caller to wait for the completion of the <paramref name="deviceCommand" />.</returns>
        public IDeviceCommandResult ExecuteCommand(Func<CommandExecutionState> deviceCommand, int command,
            DeviceCommandCallback callback, bool inDiagnosticMode)
        {
            return ExecuteCommand(deviceCommand, command, callback, inDiagnosticMode, null);
        }

        public bool HasKey(int command)
        {
            lock (Gate)
            {
                return _results.ContainsKey(command);
            }
        }

        public void ProcessImmediateFailure(int commandKey, DeviceCommandResult result, DeviceCommandCallback callback,
            Exception exception, bool canAbort, bool canRetry)
        {
            result.Complete(exception, true);
            Task.Run(() =>
            {
                // Raise event and see what user wants to do
                CommandFailedEventArgs<int> args = new CommandFailedEventArgs<int>(commandKey, result.Exception.Message,
                    result.Exception) {CanRetry = canRetry, CanAbort = canAbort};
                RaiseCommandFailed(args);

                //allow user code to signal the appropriate action
                if (args.Abort)
                    result.DecideToAbort();
                else if (args.Retry)
                    result.DecideToRetry();
                else
                    result.DecideToIgnore();
                if (callback != null) callback(result);
            });
        }

        /// <summary>
        /// Registers the callback - which doesn't necessarily have anything to do with a CAN Api method call - to be executed when
        /// the command key is completed.  This should only be used in situations where there isn't a defined CAN Api method to perform the
        /// registration.
        /// </summary>
        /// <param name="commandKey">The command key.</param>
        /// <param name="callback">The callback.</param>
        /// <returns>A DeviceCommandResult with which to wait if needed</returns>
        public IDeviceCommandResult RegisterCallback(int commandKey, DeviceCommandCallback callback)
        {
            lock (Gate)
            {
                bool diagnostic = _diagnosticCommands.Contains(commandKey);
                DeviceCommandResult result = new DeviceCommandResult(commandKey);
                if (RegisterCommandResult(commandKey, result, callback, diagnostic))
                {
                    _logger.DebugFormatted(
                        "Command key {0} was not pending previously when callback was requested to be registered",
                        commandKey);
                }

                return result;
            }
        }

        public bool RegisterCommandResult(int commandKey, DeviceCommandResult result, DeviceCommandCallback callback,
            bool diagnostic)
        {
            if (result == null)
                throw new ArgumentNullException("result");

            bool registered = false;
            lock (Gate)
            {
                if (!_results.ContainsKey(commandKey))
                {
                    _results.Add(commandKey, new List<KeyValuePair<DeviceCommandResult, DeviceCommandCallback>>());
                    registered = true;
                }
                else if (_results[commandKey] == null)
                {
                    _results[commandKey] = new List<KeyValuePair<DeviceCommandResult, DeviceCommandCallback>>();
                    registered = true;
                }
                else if (_results[commandKey].Count == 0)
                    registered = true;

                _results[commandKey].Add(new KeyValuePair<DeviceCommandResult, DeviceCommandCallback>(result, callback));

                if (registered && diagnostic)
                    _diagnosticCommands.Add(commandKey);
            }

            if (registered && EnableAdvancedDebugLogging)
            {
                _logger.DebugFormatted("Registered command key: {0}:{1}", commandKey, result.GetHashCode());
            }

            return registered;
        }

        /// <summary>
        /// When attempting to aquire lock on specified key additional keys contained here
        /// are considered in any attempt to lock the key
        /// </summary>
        /// <param name="key"></param>
        /// <param name="exclusion"></param>
        public void RegisterLockExclusion(int key, params int[] exclusion)
        {
            lock (Gate)
            {
                if (!_lockExclusions.ContainsKey(key))
                    _lockExclusions.Add(key, new List<int>());

                List<int> exclusions = _lockExclusions[key];
                foreach (int ex in exclusion)
                {
                    if (!exclusions.Contains(ex))
                        exclusions.Add(ex);
                }
            }
        }

        /// <summary>
        /// Resets the command processor to its initial state and resets all in-flight commands
        /// Should really only be needed by tests
        /// </summary>
        public void Reset()
        {
            Dictionary<int, List<KeyValuePair<DeviceCommandResult, DeviceCommandCallback>>> results;
            //lock and clear
            lock (Gate)
            {
                if (_results.Count > 0)
                {
                    _logger.WarnFormatted("Resetting command processor with {0} pending results", _results.Count);
                    foreach (KeyValuePair<int, List<KeyValuePair<DeviceCommandResult, DeviceCommandCallback>>> pair in
                        _results)
                    {
                        if (pair.Value != null)
                        {
                            _logger.WarnFormatted(
                                "   Command key {0}({0:X2}) was still pending with {1} awaiting results",
                                pair.Key, pair.Value.Count);
                        }
                    }
                }

                results = new Dictionary<int, List<KeyValuePair<DeviceCommandResult, DeviceCommandCallback>>>(_results);
                _results.Clear();
                _diagnosticCommands.Clear();
            }

            //execute callbacks
            foreach (KeyValuePair<int, List<KeyValuePair<DeviceCommandResult, DeviceCommandCallback>>> pair in results)
            {
                foreach (KeyValuePair<DeviceCommandResult, DeviceCommandCallback> value in pair.Value)
                {
                    value.Key.DecideToAbort();
                    value.Key.Complete(null, false);

                    if (value.Value != null)
                        value.Value.Invoke(value.Key);
                }
            }
        }

        /// <summary>
        /// Resets the command.
        /// </summary>
        /// <param name="commandKey">The command key to abort.</param>
        public void ResetCommand(int commandKey)
        {
            List<KeyValuePair<DeviceCommandResult, DeviceCommandCallback>> resultList = null;
            _logger.DebugFormatted("Resetting command key: {0}", commandKey);
            lock (Gate)
            {
                if (_diagnosticCommands.Contains(commandKey))
                    _diagnosticCommands.Remove(commandKey);
                if (_results.ContainsKey(commandKey))
                {
                    resultList = _results[commandKey];
                    _results.Remove(commandKey);
                }
            }

            if (resultList == null)
                return;

            if (resultList.Count <= 0)
                return;

            foreach (KeyValuePair<DeviceCommandResult, DeviceCommandCallback> pair in resultList)
            {
                DeviceCommandResult result = pair.Key;
                DeviceCommandCallback callback = pair.Value;

                result.DecideToAbort();
                result.Complete(false);
                if (callback != null)
                    callback(result);
            }
        }

        public bool TryLockKey(int key, out int lockedKey, params int[] exclusiveKeys)
        {
            return TryLockKey(key, out lockedKey, false, 0, exclusiveKeys);
        }

        /// <summary>
        /// Attempts to lock a key in the command processor. Consider this a counting semaphore where any number of
        /// keys can be handled at a time, but only one of a specific key value or any of that exclusion list specified can be
        /// processed.<para />
        /// This allows, for example, Command Id 0xFF (read id) and 0xF9 (readmodel) to both be processed,
        /// but only one of each (or any key exclusions) can be processed at a time.
        /// </summary>
        /// <param name="key">The key to lock.</param>
        /// <param name="lockedKey">If the lock fails and you haven't specified to wait, this returns the actual key that is in the way
        /// of obtaining the lock.</param>
        /// <param name="wait">Whether or not to wait if another command key is in the way.</param>
        /// <param name="timeout">How long to wait on other pending keys locking.</param>
        /// <param name="exclusiveKeys">Any other key values that shouldn't be handled simulatenously with the key specified.</param>
        /// <returns><b>true</b> if the lock was successfully obtained</returns>
        public bool TryLockKey(int key, out int lockedKey, bool wait, int timeout, params int[] exclusiveKeys)
        {
            //the key that is the one in the way of locking
            int lockingKey = 0;
            //whether or not a key was found that prevented the lock from occurring
            bool found = false;

            //build up over the course of the function
            List<int> compareKeys = exclusiveKeys.ToList();
            //command pairs that are going to be waited upon to complete
            List<KeyValuePair<DeviceCommandResult, DeviceCommandCallback>> searchSpace = null;

            //always exclude the key itself
            if (compareKeys.Count == 0 && _lockExclusions.ContainsKey(key))
                compareKeys = _lockExclusions[key].ToList();

            //the obvious solution is to exclude other instances of the same key;
            //However, we allow processing of commands to interleave with the same id
            if (!compareKeys.Contains(key))
                compareKeys.Add(key);

            lock (Gate)
            {
                //find the key that prevents this key from proceeding
                foreach (var pair in _results.Where(pair => compareKeys.Contains(pair.Key)))
                {
                    lockingKey = pair.Key;
                    found = true;
                    break;
                }

                //get the list of device command results to wait on to signal this thread may proceed
                if (found)
                    searchSpace = _results[lockingKey].ToList();
            }

            if (found)
            {
                if (!wait)
                {
                    lockedKey = lockingKey;
                    return false;
                }

                //a key locked here has no results, so there is nothing to wait on
                if (searchSpace.Count == 0 || !WaitHandle.WaitAll(searchSpace.Select(pair => pair.Key.CommandWaitHandle).ToArray(), timeout))
                {
                    lockedKey = lockingKey;
                    return false;
                }
            }

            if (EnableAdvancedDebugLogging)
            {
                _logger.DebugFormatted("Registering command key: {0} after lock received", key);
            }
            //complete the lock by registering a listen for the key

            lock (Gate)
            {
                //another thread may have locked the key or one of its exclusions since the check above
                foreach (var pair in _results.Where(pair => compareKeys.Contains(pair.Key)))
                {
                    lockedKey = pair.Key;
                    return false;
                }

                _results.Add(key, new List<KeyValuePair<DeviceCommandResult, DeviceCommandCallback>>());
            }

            lockedKey = key;
            return true;
        }

        public bool WasCommandExecutedInDiagnosticMode(int commandKey)
        {
            lock (Gate)
            {
                return _diagnosticCommands.Contains(commandKey);
            }
        }

        #endregion



        protected virtual void RaiseCommandCompleted(CompletedCommandEventArgs<int> args)
        {
            var handler = CommandCompleted;
            if (handler != null) handler(this, args);
        }

        protected virtual void RaiseCommandFailed(CommandFailedEventArgs<int> args)
        {
            var handler = CommandFailed;
            if (handler != null) handler(this, args);
        }

        private void RaiseCommandExecuted(CommandEventArgs<int> args)
        {
            var handler = CommandExecuted;
            if (handler != null) handler(this, args);
        }

        internal async void NotifyCommandHandleFailure(Int16 command, string handler, bool canRetryAbort)
        {
            await Task.Run(() =>
            {
                var args = new CommandFailedEventArgs<int>(-1,
                    $"Invalid CAN Command. Command id {command:X2} failed when processed by {handler}")
                {
                    CanRetry = canRetryAbort,
                    CanAbort = canRetryAbort
                };
                RaiseCommandFailed(args);
                if (args.Abort || args.Retry)
                {
                    Reset();
                }
            });
        }
    }
}
