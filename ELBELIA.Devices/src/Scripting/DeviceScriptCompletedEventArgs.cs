using System;

namespace ELBELIA.Devices.Scripting
{
    /// <summary>
    /// Specifics event arguments for when a device script has completed.
    /// </summary>
    public class DeviceScriptCompletedEventArgs : ScriptCompletedEventArgs
    {
        public DeviceScriptCompletedEventArgs(DeviceScriptType deviceScriptType, DeviceScriptStatus scriptStatus, int errorCode)
            : base(scriptStatus, errorCode)
        {
            ScriptStatus = scriptStatus;

            ErrorCode = errorCode;

            DeviceScriptType = deviceScriptType;
        }

        public DeviceScriptCompletedEventArgs(DeviceScriptType deviceScriptType, DeviceScriptStatus scriptStatus, Exception exception)
            : base(scriptStatus, exception)
        {
            ScriptStatus = scriptStatus;

            ErrorCode = 0;

            DeviceScriptType = deviceScriptType;
        }

        /// <summary>
        /// Defines when a device script has completed.
        /// </summary>
        /// <param name="deviceScriptType">The device script type.</param>
        /// <param name="scriptStatus">The device script status when the device script completes.</param>
        public DeviceScriptCompletedEventArgs(DeviceScriptType deviceScriptType, DeviceScriptStatus scriptStatus)
            : this(deviceScriptType, scriptStatus, 0)
        {
        }

        public DeviceScriptType DeviceScriptType { get; private set; }
    }
}
