namespace ELBELIA.Devices.Commands
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    public static class CommandHandler
	{
		/// <summary>
		/// Executes a command, ensures a result is returned, and the command succeeded
		/// </summary>
		/// <param name="func">The command method to run, returning the IDeviceCommandResult</param>
		/// <param name="waitForDecision">Should the call wait for an abort/retry decision?
		/// this should ONLY be false in asynchronous scenarios where the call is made in
		/// response to a thread or user interface event, but not part of some larger
		/// operation.
		/// 
		/// Synchronous calls should ALWAYS include the extended timeout capability:
		/// We wait on the Command as usual, but switch to waiting on the Decision once
		/// issued.</param>
		/// <param name="timeout">The timeout to wait between errors.</param>
		/// <returns></returns>
		public static CommandHandlerWaitResult Execute(Func<IDeviceCommandResult> func, bool waitForDecision = false, int timeout = 5000)
		{
			return WaitOnResult(func.Invoke(), waitForDecision, timeout);
		}


		/// <summary>
		/// Executes multiple commands in order, waiting on all
		/// </summary>
		/// <param name="funcs"></param>
		/// <param name="waitForDecision"></param>
		/// <param name="timeout"></param>
		/// <returns></returns>
		public static Tuple<CommandHandlerWaitResult, List<CommandHandlerWaitResult>> ExecuteMultiple(
			IList<Func<IDeviceCommandResult>> funcs, bool waitForDecision = false, int timeout = 5000)
		{
			return WaitOnMultipleResults(funcs.Select(f => f.Invoke()).ToList(), waitForDecision, timeout);
		}

		/// <summary>
		/// Throws results as Exceptions based on the specified result, without regard to the Wait status.
		/// 
		/// This method will never throws a WaitTimeout Exception, because the current object can't
		/// switch to the Decision stage if the Wait fails.
		/// 
		/// In addition, this method should not be called for the Retry or Ignore responses, as these
		/// options are of interest only to UI scenarios.
		/// </summary>
		/// <param name="result"></param>
		public static void ProcessError(IDeviceCommandResult result)
		{
			if (result.Exception != null)
			{
				throw result.Exception;
			}
			
			throw new DeviceCommandException("An unknown error caused the command to fail.");
		}

		
		/// <summary>
		/// Throws results as Exceptions based on the specified result, taking
		/// into account the Wait query, but not the decision (Abort or Retry)
		/// </summary>
		/// <param name="result">The result to wait for</param>
		/// <param name="waitForDecision">Whether to wait for a decision before moving on</param>
		/// <param name="timeout">Milliseconds to wait</param>
		public static void ProcessResult(IDeviceCommandResult result, bool waitForDecision = false, int timeout = 5000)
		{
			var ret = WaitOnResult(result, waitForDecision, timeout);

			if (ret == CommandHandlerWaitResult.NoSignal)
			{
				throw new DeviceCommandException("The command didn't respond");
			}
			else if (ret != CommandHandlerWaitResult.Success || result.Exception != null || !result.CompletedSuccessfully)
			{
				ProcessError(result);
			}
		}

		/// <summary>
		/// Wait on multiple results. Does not implicitly Dispose the results, disposal is left up to the caller.
		/// Should be used in a using-clause similarly to WaitOnResult.
		/// </summary>
		/// <param name="results">List of results to wait for</param>
		/// <param name="waitForDecision">Wait for the user to decide on Abort/Retry</param>
		/// <param name="totalTimeout">How long to wait for the commands to finish. If this is set high and waitForDecision is true
		/// then this method can wait for a longer time.</param>
		public static Tuple<CommandHandlerWaitResult, List<CommandHandlerWaitResult>> WaitOnMultipleResults(ICollection<IDeviceCommandResult> results, bool waitForDecision = false, int totalTimeout = 10000)
		{
			var signaled = false;
		    var apState = Thread.CurrentThread.GetApartmentState();
            //The WaitAll method apparently throws an exception if called from an STA thread.
		    if (results.Count > 0)
		    {
            if (apState == ApartmentState.STA)
            {
	            Task.Factory.StartNew(
		            () =>
		            {
			            signaled = WaitHandle.WaitAll(results.Select(r => r.CommandWaitHandle).ToArray(), totalTimeout);
		            },
		            CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default).Wait(totalTimeout + 200);
		    }
		    else
		    {
			    signaled = WaitHandle.WaitAll(results.Select(r => r.CommandWaitHandle).ToArray(), totalTimeout);
		    }
		    }
		    else
		    {
			    signaled = true;
		    }

		    if (!signaled)
			{
				return Tuple.Create(CommandHandlerWaitResult.NoSignal, new List<CommandHandlerWaitResult>());
			}

		    var retList = new List<CommandHandlerWaitResult>();
		    var abort = false;

			foreach (var result in results)
			{
				using (result)
				{
					if (result.IsComplete && result.CompletedSuccessfully)
					{
						retList.Add(CommandHandlerWaitResult.Success);
						continue;
					}

					if (result.IsComplete && !result.CompletedSuccessfully)
					{
						if (result.Abort)
						{
							retList.Add(CommandHandlerWaitResult.Abort);
							abort = true;
							continue;
						}

						if (result.Retry)
						{
							retList.Add(CommandHandlerWaitResult.Retry);
							continue;
						}

						retList.Add(CommandHandlerWaitResult.CompletedWithErrors);
						continue;
					}

					if (!result.IsComplete & waitForDecision)
					{
					    if (!result.IsDisposed && !result.ErrorDecisionHandled)
					    {
					        result.ErrorDecisionWaitHandle.WaitOne();
					            //Just wait indefinitely for a person to respond, whenever they feel like it

					        if (result.Abort)
					        {
					            retList.Add(CommandHandlerWaitResult.Abort);
					            abort = true;
					            continue;
					        }

					        if (result.Retry)
					        {
					            retList.Add(CommandHandlerWaitResult.Retry);
					            continue;
					        }
					    }
						

						retList.Add(CommandHandlerWaitResult.CompletedWithErrors);
						continue;
					}
					
					retList.Add(CommandHandlerWaitResult.NoSignal);
					continue;
				}
			}

			if (abort)
			{
				return Tuple.Create(CommandHandlerWaitResult.Abort, new List<CommandHandlerWaitResult>());
			}

			return Tuple.Create(CommandHandlerWaitResult.Success, retList);
		}

		/// <summary>
		/// Waits on a result, throws Exceptions if any occur which wait until the timeout, and properly
		/// disposes of the underlying object when finished.
		/// </summary>
		/// <param name="result">The result to wait for</param>
		/// <param name="waitForDecision">Whether to wait for a decision before moving on</param>
		/// <param name="timeout">Milliseconds to wait</param>
		public static CommandHandlerWaitResult WaitOnResult(IDeviceCommandResult result, bool waitForDecision = false, int timeout = 5000)
		{
			return WaitOnResult(result, waitForDecision, timeout, null);
		}


		/// <summary>
		/// Waits on a result, throws Exceptions if any occur which wait until the timeout, and properly
		/// disposes of the underlying object when finished. This method allows an existing result to be
		/// passed through to the underlying decisioning structure (if needed) - this ensures that one 
		/// result exists for an entire transaction.
		/// </summary>
		/// <param name="result">The result to wait for</param>
		/// <param name="waitForDecision">Whether to wait for a decision before moving on</param>
		/// <param name="timeout">Milliseconds to wait</param>
		/// <param name="outerResult">If a result object was passed by the caller, this will reference it</param>
		internal static CommandHandlerWaitResult WaitOnResult(IDeviceCommandResult result, bool waitForDecision, int timeout, DeviceCommandResult outerResult)
		{
			using (result)
			{
				return WaitWithoutDispose(result, waitForDecision, timeout, outerResult);
			}
		}


		/// <summary>
		/// Waits for a command to complete without disposing the object when completed
		/// </summary>
		public static CommandHandlerWaitResult Wait(IDeviceCommandResult result, bool waitForDecision = true, int timeout = 5000)
		{
			return WaitWithoutDispose(result, waitForDecision, timeout, null);
		}


		private static CommandHandlerWaitResult WaitWithoutDispose(IDeviceCommandResult result, bool waitForDecision, int timeout, DeviceCommandResult outerResult)
		{
			var waitSignaled = result.IsDisposed || result.CommandWaitHandle.WaitOne(timeout);

			if (!waitSignaled && result.ErrorDecisionPending)
			{
				if (outerResult != null)
				{
					outerResult.ErrorDecisionPending = true;
				}

				if (waitForDecision)
				{
					if (!result.IsDisposed)
					    result.ErrorDecisionWaitHandle.WaitOne(timeout);
				}
				else
				{
					return CommandHandlerWaitResult.NoSignal;
				}
			}
			else if (!waitSignaled)
			{
				return CommandHandlerWaitResult.NoSignal;
			}

			if (result.IsComplete && result.CompletedSuccessfully)
			{
				return CommandHandlerWaitResult.Success;
			}

			if (!waitSignaled || result.Exception != null || result.ErrorDecisionPending)
			{
				//If we are flagged as ErrorDecisionPending, and the caller *wants* to
				//wait for the decision, we should do so.

				//In some cases, such as if the timeout mechanism is invoked, then
				//we are not complete, and we need to wait for the decision if the
				//caller wants us to.
				if (waitForDecision && !result.IsComplete)
				{
					if (result.ErrorDecisionPending && outerResult != null)
					{
						outerResult.ErrorDecisionPending = true;
					}

                    //Bi9149 - protect against the item being disposed if an exception condition occurs before or while this code is reached
                    if (!result.IsDisposed)
                    {
	                    try
	                    {
		                    result.ErrorDecisionWaitHandle.WaitOne(timeout);
	                    }
	                    catch (ObjectDisposedException)
	                    {
	                    }
                    }
				}

				if (result.Abort)
				{
					return CommandHandlerWaitResult.Abort;
				}

				if (result.Retry)
				{
					return CommandHandlerWaitResult.Retry;
				}

				return CommandHandlerWaitResult.CompletedWithErrors;
			}

			return CommandHandlerWaitResult.Success;
		}
	}

	public struct CommandExecutionState
	{
		public CommandExecutionState(CommandExecutionResult commandState) : this()
		{
			CommandState = commandState;
		}

		public CommandExecutionState(Exception exception) : this(CommandExecutionResult.Error)
		{
			Exception = exception;
		}

		public static CommandExecutionState Pending
		{
			get { return new CommandExecutionState(CommandExecutionResult.Pending); }
		}

		public static CommandExecutionState Success
		{
			get { return new CommandExecutionState(CommandExecutionResult.Success); }
		}

		public CommandExecutionResult CommandState { get; private set; }
		public Exception Exception { get; private set; }
	}
}
