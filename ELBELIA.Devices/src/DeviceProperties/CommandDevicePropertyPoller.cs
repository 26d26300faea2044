/*
 * Repeatedly invokes a command-producing delegate on thread-pool tasks while polling is enabled.
 * Each task schedules the next one after its command finishes and a Throttle delay passes. Enable
 * starts the chain, while Disable only clears a flag that the running task checks before its
 * delay, after it, and after each command, so stopping is cooperative. Flag changes that decide
 * whether to start, continue or stop happen under Lock. WaitHandle is reset on Enable and set when
 * the chain winds down, so callers can wait for the last poll to finish.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

using JetBrains.Annotations;

namespace ELBELIA.Devices.DeviceProperties
{
    public class CommandDevicePropertyPoller : IDevicePropertyPoller
    {
        [NotNull]
        private readonly Func<IDeviceCommandResult> _pollFunc;
        [CanBeNull]
        private readonly string _pollerName;
        protected readonly object Lock = new object();
        /// <summary>
        /// Starts signaled, so waiting on it returns at once before polling has ever been enabled.
        /// </summary>
        protected readonly ManualResetEvent InternalWaitHandle;

        private bool _pollingEnabled;
        private bool _pollingActive;

        public CommandDevicePropertyPoller([NotNull] Func<IDeviceCommandResult> pollFunc, string pollerName)
        {
            if (pollFunc == null)
            {
                throw new ArgumentNullException("pollFunc");
            }
            _pollFunc = pollFunc;
            _pollerName = pollerName;
            InternalWaitHandle = new ManualResetEvent(true);
        }

        public CommandDevicePropertyPoller([NotNull] Func<IDeviceCommandResult> pollFunc)
            : this(pollFunc, pollFunc.ToString())
        {
        }

        public string Name
        {
            get
            {
                return _pollerName;
            }
        }

        public bool PollingEnabled
        {
            get
            {
                return _pollingEnabled;
            }
            protected set
            {
                _pollingEnabled = value;
            }
        }

        public bool PollerActive
        {
            get
            {
                return _pollingActive;
            }
            protected set
            {
                _pollingActive = value;
            }
        }

        /// <summary>
        /// Delay in milliseconds before each poll after the first; the first poll started by Enable
        /// uses 0. Sleeping runs in 50 ms steps, so a value of 120 actually waits 150 ms.
        /// </summary>
        public int Throttle
        {
            get;
            set;
        }

        public WaitHandle WaitHandle
        {
            get
            {
                return InternalWaitHandle;
            }
        }

        public virtual void Disable()
        {
            lock (Lock)
            {
                _pollingEnabled = false;
            }
        }

        public virtual void Enable()
        {
            lock (Lock)
            {
                if (_pollingEnabled)
                {
                    return;
                }

                InternalWaitHandle.Reset();
                _pollingEnabled = true;
                // If a chain is still active because Disable was not yet noticed, re-enabling lets
                // that chain carry on instead of starting a second one.
                if (!_pollingActive)
                {
                    PollTheFunc(0);
                }
            }
        }

        /// <summary>
        /// Both shown callers, Enable and the task's final lock block, hold Lock here, so the flag
        /// reads and the active mark stay consistent with Enable and Disable.
        /// </summary>
        protected virtual void PollTheFunc(int delay)
        {
            _pollingActive = true;
            if (!_pollingEnabled)
            {
                InternalWaitHandle.Set();
            }

            Task.Factory.StartNew(() =>
            {
                lock (Lock)
                {
                    if (!_pollingEnabled)
                    {
                        InternalWaitHandle.Set();
                        _pollingActive = false;
                        return;
                    }
                }

                var i = 0;
                // The flag is read here without the lock, so Disable cuts the wait short within
                // about 50 ms.
                for (;i < delay && _pollingEnabled;i += 50)
                {
                    Thread.Sleep(50);
                }

                lock (Lock)
                {
                    if (!_pollingEnabled)
                    {
                        InternalWaitHandle.Set();
                        _pollingActive = false;
                        return;
                    }
                }

                using (var result = _pollFunc.Invoke())
                {
                    // A command that failed immediately has nothing pending to wait on, so the
                    // loop backs off instead, with i continuing from the delay loop up to
                    // Math.Max(100, delay). With Throttle 0 that is two 50 ms sleeps; with 120 the
                    // delay loop already reached 150, so no extra sleep happens.
                    if (result.CompletedSynchronously && !result.CompletedSuccessfully)
                    {
                        for (; i < Math.Max(100, delay) && _pollingEnabled; i += 50)
                        {
                            Thread.Sleep(50);
                        }
                    }
                    else
                    {
                        result.CommandWaitHandle.WaitOne();
                    }

                    lock (Lock)
                    {
                        if (_pollingEnabled)
                        {
                            // Starts a new task while still holding Lock, so that task blocks on
                            // Lock until this one releases it; the current task then exits and the
                            // result is disposed.
                            PollTheFunc(Throttle);
                        }
                        else
                        {
                            InternalWaitHandle.Set();
                            _pollingActive = false;
                        }
                    }
                }
            }, CancellationToken.None, TaskCreationOptions.None, TaskScheduler.Default);
        }
    }
}
