using System;

namespace ELBELIA.Devices.Scripting
    {
    /// <summary>
    /// Provides information relating to the DeviceScriptStarting and CycleScriptStarting events.
    /// </summary>
    /// <remarks>
    /// When a <see cref="DeviceScriptRunner"/> is about to begin executing a device or cycle script,
    /// it raises the DeviceScriptStarting (or CycleScriptStarting event) on its host device or on
    /// the active service. If the client sets the <b>Cancel</b> property of the event's
    /// <b>DeviceScriptStartingEventArgs</b> or <b>CycleScriptStartingEventArgs</b> argument to
    /// <b>True</b> in its event handler, the function terminates immediately.
    /// </remarks>
    public class ScriptStartingEventArgs : EventArgs
        {
        /// <summary>
        /// Gets or sets whether the current cycle or device function should proceed.
        /// </summary>
        /// <value><see langword="true"/> if the current cycle or device function is cancelled; otherwise, <see langword="false"/>.</value>
        public bool Cancel
            {
            get;
            set;
            }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptStartingEventArgs"/> class
        /// </summary>
        public ScriptStartingEventArgs()
            {
            }
        }
    }
