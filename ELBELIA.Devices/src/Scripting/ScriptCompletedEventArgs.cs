using System;

namespace ELBELIA.Devices.Scripting
    {
    /// <summary>
    /// Provides information relating to the CycleScriptCompleted and DeviceScriptCompleted events.
    /// </summary>
    public class ScriptCompletedEventArgs : EventArgs
        {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptCompletedEventArgs"/> class.
        /// </summary>
        /// <param name="scriptStatus">One of the <see cref="DeviceScriptStatus"/> values.</param>
        /// <param name="errorCode">The error code returned by the script engine.</param>
        public ScriptCompletedEventArgs(DeviceScriptStatus scriptStatus, int errorCode)
            {
            this.ScriptStatus = scriptStatus;
            this.ErrorCode = errorCode;
            }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptCompletedEventArgs"/> class.
        /// </summary>
        /// <param name="scriptStatus">One of the <see cref="DeviceScriptStatus"/> values.</param>
        /// <param name="exception">The exception, if any, thrown by the script engine.</param>
        public ScriptCompletedEventArgs(DeviceScriptStatus scriptStatus, Exception exception)
            : this(scriptStatus, 0)
            {
            this.Exception = exception;
            }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptCompletedEventArgs"/> class.
        /// </summary>
        /// <param name="scriptStatus">One of the <see cref="DeviceScriptStatus"/> values.</param>
        public ScriptCompletedEventArgs(DeviceScriptStatus scriptStatus)
            : this(scriptStatus, 0)
            {
            }

        /// <summary>
        /// Gets or sets the error code returned by the script engine.
        /// </summary>
        public int ErrorCode
            {
            get;
            set;
            }

        /// <summary>
        /// Gets the exception, if any, thrown by the script engine.
        /// </summary>
        public Exception Exception
            {
            get;
            private set;
            }

        /// <summary>
        /// Gets or sets one of the <see cref="DeviceScriptStatus"/> values.
        /// </summary>
        public DeviceScriptStatus ScriptStatus
            {
            get;
            set;
            }

        /// <summary>
        /// Gets or sets an value indicating whether to abort the device functions (either dispense or move).
        /// </summary>
        public bool Abort
            {
            get;
            set;
            }
        }
    }
