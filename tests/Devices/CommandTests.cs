/*
 * Drives CommandProcessor through pending, joined, completed and failed commands, then through key
 * locking with exclusions, the CAN command watchdog and a control byte translator. Commands start
 * with ExecuteCommand. They finish either through CompleteCommand from another thread or through
 * the state their function returns. The waits in CommandHandler and CommandHandlerModule then read
 * the result. xUnit builds a new instance of the test class for each test, so each test gets its
 * own processor and handlers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ELBELIA.Devices;
using ELBELIA.Devices.Commands;
using Xunit;

namespace Tests.Devices
{
    public class CommandTests
    {
        private readonly CommandProcessor _processor = new CommandProcessor(new DeviceDebugLogger());

        [Fact]
        public void ExecutedCommandIsJoinedWhilePendingAndReleasesItsWaitersWhenCompleted()
        {
            var events = new List<string>();
            _processor.CommandExecuted += (s, e) => events.Add("executed " + e.CommandKey);
            _processor.CommandCompleted += (s, e) => events.Add("completed " + e.CommandKey + " " + e.Handled);
            var sent = 0;
            IDeviceCommandResult calledBack = null;

            // The second call uses the same key while the first is still pending, so it joins that
            // command. Its function never runs and sent stays at 1.
            var result = _processor.ExecuteCommand(() => { sent++; return CommandExecutionState.Success; }, 0x89, r => calledBack = r, false);
            var joined = _processor.ExecuteCommand(() => { sent++; return CommandExecutionState.Success; }, 0x89, null, false);
            Assert.False(result.IsComplete);
            Assert.True(joined.IsPending);
            // Nothing has completed the command yet, so a 50 ms wait ends with NoSignal.
            Assert.Equal(CommandHandlerWaitResult.NoSignal, CommandHandler.Wait(result, false, 50));

            // Completes the command from another thread after 50 ms, while WaitOnResult blocks on
            // it.
            var reply = Task.Run(() => { Thread.Sleep(50); _processor.CompleteCommand(0x89); });

            Assert.Equal(CommandHandlerWaitResult.Success, CommandHandler.WaitOnResult(result));
            reply.Wait();
            Assert.True(joined.CompletedSuccessfully);
            Assert.Same(result, calledBack);
            Assert.Equal(1, sent);
            // No pending command for 0x89 is left, so a second completion returns false. It still
            // raises CommandCompleted, with Handled false, as the last event; 0x89 is shown as
            // 137.
            Assert.False(_processor.CompleteCommand(0x89));
            Assert.Equal(new[] { "executed 137", "completed 137 True", "completed 137 False" }, events);
        }

        [Fact]
        public void FailedCommandOffersTheDecisionAndSurfacesItsException()
        {
            var failure = new DeviceCommandException("No reply from node 0x30");
            Func<CommandExecutionState> failing = () => new CommandExecutionState(failure);
            var offered = new List<bool>();
            // Records whether abort and retry were both offered, then aborts when that is allowed
            // and otherwise ignores the failure.
            _processor.CommandFailed += (s, e) => { offered.Add(e.CanAbort && e.CanRetry); if (e.CanAbort) e.Abort = true; else e.Ignore = true; };

            // With the last argument false, both choices are offered and the handler aborts. The
            // wait reports Abort, and the result keeps the original exception.
            var aborted = _processor.ExecuteCommand(failing, 9, null, false);
            Assert.Equal(CommandHandlerWaitResult.Abort, CommandHandler.WaitOnResult(aborted));
            Assert.Same(failure, aborted.Exception);

            // With the last argument true, the handler is not offered both choices and ignores the
            // failure; ProcessResult then throws the original exception.
            var ignored = _processor.ExecuteCommand(failing, 9, null, true);
            Assert.Same(failure, Assert.Throws<DeviceCommandException>(() => CommandHandler.ProcessResult(ignored)));
            Assert.Equal(new[] { true, false }, offered);

            var silent = _processor.ExecuteCommand(() => CommandExecutionState.Success, 10, null, false);
            // The command is sent but never completed, so after 50 ms ProcessResult throws with
            // this message.
            Assert.Equal("The command didn't respond", Assert.Throws<DeviceCommandException>(() => CommandHandler.ProcessResult(silent, false, 50)).Message);
        }

        [Fact]
        public void ScriptModuleReportsFailedCommandsWithoutWaitingForTheDecision()
        {
            var failure = new DeviceCommandException("No reply from node 0x30");
            Func<CommandExecutionState> failing = () => new CommandExecutionState(failure);
            _processor.CommandFailed += (s, e) => e.Ignore = true;

            Assert.Same(failure, Assert.Throws<DeviceCommandException>(() => CommandHandlerModule.process_result(_processor.ExecuteCommand(failing, 9, null, false))));

            var results = new List<IDeviceCommandResult> { _processor.ExecuteCommand(() => CommandExecutionState.Success, 10, null, false), _processor.ExecuteCommand(failing, 9, null, false) };
            _processor.CompleteCommand(10);
            // The first result completes and the second fails, so the combined status in element 0
            // is COMMAND_ABORT. An empty list counts as success.
            Assert.Equal(CommandHandlerModule.COMMAND_ABORT, CommandHandlerModule.wait_on_multiple_results(results)[0]);
            Assert.Equal(CommandHandlerModule.COMMAND_SUCCESS, CommandHandlerModule.wait_on_multiple_results(new List<IDeviceCommandResult>())[0]);
        }

        [Fact]
        public void LockedKeyHoldsBackItsExclusionsUntilItsCommandCompletes()
        {
            Assert.True(_processor.TryLockKey(0xF9, out _));
            var readModel = _processor.ExecuteCommand(() => CommandExecutionState.Success, 0xF9, null, false);
            // From here on, locking 0xFF is held back while 0xF9 is locked, and the out value
            // names the key in the way.
            _processor.RegisterLockExclusion(0xFF, 0xF9);

            Assert.False(_processor.TryLockKey(0xFF, out var blocker));
            Assert.Equal(0xF9, blocker);
            Assert.True(_processor.TryLockKey(0xFE, out _));
            // A key that is already locked cannot be locked again, even with a 50 ms wait, and the
            // out value names that key itself.
            Assert.False(_processor.TryLockKey(0xFE, out var held, true, 50));
            Assert.Equal(0xFE, held);

            // Completing the 0xF9 command releases its lock, so the waiting lock on 0xFF succeeds
            // within its 2 s limit.
            Task.Run(() => { Thread.Sleep(50); _processor.CompleteCommand(0xF9); });
            Assert.True(_processor.TryLockKey(0xFF, out var locked, true, 2000));
            Assert.Equal(0xFF, locked);
            Assert.True(readModel.CompletedSuccessfully);
            Assert.True(_processor.HasKey(0xFF));
        }

        [Fact]
        public void WatchdogTimesOutUnlessCancelled()
        {
            var key = new CanCommandKey(0x30, (byte)0x09);
            using var timedOut = new ManualResetEventSlim();
            var watchdog = new CanCommandWatchdog(key, 50);
            watchdog.TimedOut += (s, e) => timedOut.Set();
            watchdog.Start();
            Assert.True(timedOut.Wait(5000));
            Assert.True(watchdog.IsTimedOut);

            var cancelled = 0;
            var answered = new CanCommandWatchdog(key, 5000);
            // TimedOut subtracts and Cancelled adds, so a count of 1 means Cancelled fired once
            // and TimedOut never fired.
            answered.TimedOut += (s, e) => cancelled--;
            answered.Cancelled += (s, e) => cancelled++;
            answered.Start();
            // Disposing the watchdog before its 5 s timeout cancels it.
            answered.Dispose();
            Assert.Equal(1, cancelled);
            Assert.False(answered.IsWaiting);
        }

        [Fact]
        public void ControlTranslatorReadsCommandAndReplyControlBytes()
        {
            var translator = ControlTranslator.Create(command => command[1], reply => (byte)(reply[0] & 0x7F));

            Assert.Equal(0x09, translator.GetControlFromCommand(new byte[] { 0x30, 0x09 }));
            // The reply control byte is the first byte with its top bit cleared: 0x89 & 0x7F =
            // 0x09.
            Assert.Equal(0x09, translator.GetControlFromReply(new byte[] { 0x89, 0x02 }));
        }
    }
}
