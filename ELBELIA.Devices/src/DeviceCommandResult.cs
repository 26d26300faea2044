using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace ELBELIA.Devices {
    /// <summary>
    /// Represents the result of a request to execute a device command.
    /// </summary>
    public class DeviceCommandResult : IDeviceCommandResult, IDisposable {
        private readonly object _locker = new object();
        private readonly Stopwatch _stopWatch = new Stopwatch();
        private readonly List<DeviceCommandResult> _associatedResult = new List<DeviceCommandResult>();
        private bool _disposed;
        private ManualResetEvent _errorDecisionWaitHandle;
        private bool _hasErrorDecision;
        private bool _isComplete;
        private ManualResetEvent _waitHandle;
        private TimeSpan? _elapsed;
        private bool _errorDecisionPending;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceCommandResult"/> class.
        /// </summary>
        protected internal DeviceCommandResult() {
            this._stopWatch.Start();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceCommandResult"/> class.
        /// </summary>
        /// <param name="commandKey">The command key.</param>
        public DeviceCommandResult(Int32 commandKey) : this() {
            this.CommandKey = commandKey;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the command key that was queued.
        /// </summary>
        /// <value>
        /// The command key.
        /// </value>
        public Int32? CommandKey {
            get;
            set;
        }
        
        /// <summary>
        /// Gets a value indicating whether this instance is disposed.  This property is thread safe.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is disposed; otherwise, <c>false</c>.
        /// </value>
        public Boolean IsDisposed {
            get {
                return this._disposed;
            }
        }

        /// <summary>
        /// Gets the result of the retry.
        /// </summary>
        /// <value>
        /// The retry result code.
        /// </value>
        public IDeviceCommandResult RetryResult {
            get;
            set;

        }
        #endregion

        #region IDeviceCommandResult Members

        /// <summary>
        /// Gets a handle that may be used to wait for the command to complete.
        /// </summary>
        /// <value>The command wait handle.</value>
        /// <exception cref="System.ObjectDisposedException">Thrown when the instance has already been disposed.</exception>
        public WaitHandle CommandWaitHandle {
            get {
                lock (this._locker) {
                    if (this._disposed) { throw new ObjectDisposedException("The device command result has been disposed."); }
                    return this._waitHandle ?? (this._waitHandle = new ManualResetEvent(this.IsComplete));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating if the command completed successfully.
        /// </summary>
        /// <value>
        /// <c>true</c> if [completed successfully]; otherwise, <c>false</c>.
        /// </value>
        public Boolean CompletedSuccessfully {
            get;
            private set;
        }

        /// <summary>
        /// Gets a value indicating is the command executed synchronously.
        /// </summary>
        /// <value>
        /// <c>true</c> if [completed synchronously]; otherwise, <c>false</c>.
        /// </value>
        public Boolean CompletedSynchronously {
            get;
            private set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is disposed.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is disposed; otherwise, <c>false</c>.
        /// </value>
        public Boolean Disposed { get { return this._disposed; } }

        /// <summary>
        /// Gets a handle that may be used to wait for the host to make a decision regarding a device error.
        /// </summary>
        /// <value>The wait handle.</value>
        /// <exception cref="System.ObjectDisposedException">Thrown when the instance has already been disposed.</exception>
        public WaitHandle ErrorDecisionWaitHandle {
            get {
                lock (Locker)
                {
                    if (Disposed) { throw new ObjectDisposedException("The device command result has been disposed."); }
                    return _errorDecisionWaitHandle ?? (_errorDecisionWaitHandle = new ManualResetEvent(HasErrorDecision));
                }
            }
        }

        /// <summary>
        /// Gets the exception thrown while trying to execute the command.
        /// </summary>
        /// <value>
        /// The exception.
        /// </value>
        public Exception Exception {
            get;
            private set;
        }

        /// <summary>
        /// Gets a value indicating whether the host has made a decision regarding a device error.
        /// </summary>
        /// <value><c>true</c> if the host has made a decision regarding a device error; otherwise, <c>false</c>.</value>
        public Boolean HasErrorDecision {
            get {
                lock (Locker)
                {
                    return this._hasErrorDecision;
                }
            }
            private set {
                lock (Locker) {
                    if (value) {
                        this.ErrorDecisionPending = false;
                    }
                    this._hasErrorDecision = value;
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the command has completed executing.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is complete; otherwise, <c>false</c>.
        /// </value>
        public Boolean IsComplete {
            get {
                lock (this._locker) {
                    return this._isComplete;
                }
            }
            private set {
                lock (this._locker) {
                    this._isComplete = value;
                    if (value) {
                        this._associatedResult.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Gets a value indicating if the command should retry after a device error has occured (if retries are supported by the device).
        /// </summary>
        /// <value><c>true</c> if the device should retry after errors; otherwise, <c>false</c>.</value>
        public Boolean Retry {
            get;
            private set;
        }

        #endregion

        #region Identification Members

        /// <summary>
        /// Gets the locking object for thread safe operations.
        /// </summary>
        /// <value>The locker object.</value>
        protected object Locker {
            get {
                return this._locker;
            }
        }

        #endregion
        
        #region Methods

        /// <summary>
        /// Indicates that the command has been completed successfully.
        /// </summary>
        /// <param name="completedSynchronously">if set to <c>true</c> [completed synchronously].</param>
        public virtual void Complete(Boolean completedSynchronously) {
            if (!this._elapsed.HasValue) {
                this._elapsed = this._stopWatch.Elapsed;
            }
            
            lock (_locker)
            {
                this.IsComplete = true;
                this.CompletedSuccessfully = true;
                this.CompletedSynchronously = completedSynchronously;
                this.HasErrorDecision = true;

                this.SignalWaitHandle();
                this.SignalDecisionWaitHandle();
            }
        }

        /// <summary>
        /// Indicates that the command has finished (unsuccessfully).
        /// </summary>
        /// <param name="exception">The exception thrown while attempting to execute the command.</param>
        /// <param name="completedSynchronously">if set to <c>true</c> the command completed synchronously.</param>
        public void Complete(Exception exception, Boolean completedSynchronously) {
            if (!this._elapsed.HasValue)
            {
                this._elapsed = this._stopWatch.Elapsed;
            }
            lock (_locker)
            {

                this.ErrorDecisionPending = false;
                this.IsComplete = true;
                this.CompletedSuccessfully = (exception == null);
                this.CompletedSynchronously = completedSynchronously;
                this.Exception = exception;

                this.SignalWaitHandle();
            }
        }

        /// <summary>
        /// Gets the completion time for the device command.
        /// </summary>
        /// <value>
        /// The completion time.
        /// </value>
        public TimeSpan? CompletionTime {
            get {
                return this._elapsed;
            }
        }

        /// <summary>
        /// Gets the elapsed time since the command was executed.
        /// </summary>
        /// <value>
        /// The elapsed.
        /// </value>
        public TimeSpan Elapsed {
            get {
                return this._stopWatch.Elapsed;
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether this instance is pending.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is pending; otherwise, <c>false</c>.
        /// </value>
        public bool IsPending {
            get; 
            internal set;
        }

        /// <summary>
        /// A value indicating if the command execution should pause because of an error until a decision needs to be made.
        /// </summary>
        public bool ErrorDecisionPending
        {
            get
            {
                return this._errorDecisionPending;
            }
            set {
                this._errorDecisionPending = value;

                // If this device result is part of a series of coupled device result such as with multiple command statements within modules, then
                // we want to set all grouped sub-results to be in the same pending state.
                if (value) {
                    lock (this._locker) {
                        foreach (var associatedResult in this._associatedResult) {
                            associatedResult.ErrorDecisionPending = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A value indicating if the error has been handled and execution should not be further paused.
        /// </summary>
        public bool ErrorDecisionHandled {
            get;
            set;
        }

        /// <summary>
        /// Associates this result instance with another device result instance to that they can share a common pause behavior during command
        /// execution and commands can be paused together as a group.
        /// </summary>
        /// <param name="associatedResult">The associated result.</param>
        public void AddAssociatedResult(DeviceCommandResult associatedResult) {
            this._associatedResult.Add(associatedResult);
        }

        #endregion

        /// <summary>
        /// Indicates the host wishes to cancel the entire operation because of an error.
        /// </summary>
        public void DecideToAbort() {
            lock (this.Locker) {
                this.HasErrorDecision = true;
                this.Retry = false;
                this.Abort = true;
                this.SignalDecisionWaitHandle();
            }
        }


        /// <summary>
        /// A value indicating if the entire operation should be aborted because of a command error.
        /// </summary>
        public Boolean Abort {
            get;
            private set;
        }

        /// <summary>
        /// Indicates if the host wishes to ignore a device error and continue executing the operation.
        /// </summary>
        public void DecideToIgnore() {
            lock (this.Locker) {
                this.HasErrorDecision = true;
                this.Retry = false;
                this.Abort = false;
                this.SignalDecisionWaitHandle();
            }
        }

        /// <summary>
        /// Indicates if the host wishes to attempt a retry of a command after a device error.
        /// </summary>
        public void DecideToRetry() {
            lock (this.Locker) {
                this.HasErrorDecision = true;
                this.Retry = true;
                this.Abort = false;
                this.SignalDecisionWaitHandle();
            }          
        }

        #region IDisposable Members

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        public void Dispose() {
            lock (this._locker) {
                this.Dispose(true);
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(Boolean disposing) {
            lock (this._locker) {
                if (disposing && !this._disposed) {
                    this._disposed = true;

                    if (this._waitHandle != null) {
                        this._waitHandle.Dispose();
                        this._waitHandle = null;
                    }

                    if (this._errorDecisionWaitHandle != null) {
                        this._errorDecisionWaitHandle.Dispose();
                        this._errorDecisionWaitHandle = null;
                    }

                    this._stopWatch.Stop();
                    this._associatedResult.Clear();
                }
            }
        }

        private void SignalDecisionWaitHandle() {
            lock (this.Locker) {
                if (!this.Disposed && this._errorDecisionWaitHandle != null) {
                    this._errorDecisionWaitHandle.Set();
                }
            }
        }

        private void SignalWaitHandle() {
            lock (this._locker) {
                var waitHandle = this._waitHandle;
                if (waitHandle != null) {
                    if (this._disposed) {
                        waitHandle.Dispose();
                    } else {
                        waitHandle.Set();
                    }
                }
            }
        }


        #endregion
    }
}
