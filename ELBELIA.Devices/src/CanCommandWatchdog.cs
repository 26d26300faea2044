using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

namespace ELBELIA.Devices
{
    /// <summary>
    /// Provides a watchdog that times out a command after the specified time.
    /// </summary>
    public sealed class CanCommandWatchdog : IDisposable
    {
        private readonly object _gate = new object();
        private readonly int _timeout;
        private Timer _timer;
        private bool _waiting;

        /// <summary>
        /// Initializes a new instance of the <see cref="CanCommandWatchdog"/> class.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="timeout">The timeout.</param>
        /// <exception cref="System.ArgumentException">The timeout is invalid.</exception>
        public CanCommandWatchdog(CanCommandKey key, int timeout)
        {
            if(timeout < -1)
            {
                throw new ArgumentException("The timeout is invalid.");
            }

            _timeout = timeout;
            Key = key;
        }

        /// <summary>
        /// Fired when the watchdog has been cancelled.
        /// </summary>
        public event EventHandler Cancelled;

        /// <summary>
        /// Fired when the watchdog times out.
        /// </summary>
        public event EventHandler TimedOut;

        /// <summary>
        /// Gets a value indicating whether this watchdog has been cancelled.
        /// </summary>
        public bool IsCancelled
        {
            get; private set;
        }

        /// <summary>
        /// Gets a value indicating whether this watchdog is infinite and does not time out.
        /// </summary>
        public bool IsInfinite
        {
            get { return _timeout == -1; }
        }

        /// <summary>
        /// Gets a value indicating whether this watchdog has timed out.
        /// </summary>
        public bool IsTimedOut
        {
            get; private set;
        }

        /// <summary>
        /// Gets a value indicating whether this watchdog is waiting.
        /// </summary>
        public bool IsWaiting
        {
            get 
            { 
                lock (_gate)
                {
                    return _waiting;
                } 
            }
        }

        /// <summary>
        /// Gets the key.
        /// </summary>
        public CanCommandKey Key
        {
            get; private set;
        }

        /// <summary>
        /// Cancels this instance. The timeout values will be stopped and the <see cref="Cancelled"/> event
        /// will be called on the watchdog if it had been watching. If the watchdog is already timed out or
        /// cancelled, then nothing will happen.
        /// </summary>
        public void Cancel()
        {
            lock (_gate)
            {
                if (IsTimedOut || IsCancelled)
                {
                    return;
                }
                
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                }

                IsCancelled = true;
                _waiting = false;
            }

            var cancelled = Cancelled;
            if (cancelled == null)
            {
                return;
            }

            cancelled(this, EventArgs.Empty);
        }

        /// <summary>
        /// Cancels this instance.
        /// </summary>
        public void Dispose()
        {
            Cancel();
        }

        /// <summary>
        /// Starts the timeout timer.
        /// </summary>
        public void Start()
        {
            lock (_gate)
            {
                if (IsTimedOut || IsCancelled)
                {
                    return;
                }

                if (_timer == null && _timeout != -1)
                {
                    _timer = new Timer(WhenTimeoutOccurs, null, _timeout, -1);
                    _waiting = true;
                }
            }
        }

        private void WhenTimeoutOccurs(object state)
        {
            bool fireTimedOut = false;

            lock (_gate)
            {
                if (_timer != null)
                {
                    _timer.Dispose();
                    _timer = null;
                    _waiting = false;
                    fireTimedOut = true;
                    IsTimedOut = true;
                }
            }

            if (fireTimedOut)
            {
                var e = TimedOut;
                if (e != null)
                {
                    e(this, EventArgs.Empty);
                }
            }
        }
    }
}
