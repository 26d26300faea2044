namespace ELBELIA.Devices.Scripting
{
    /// <summary>
    /// Defines events arguments for when a device script starts.
    /// </summary>
    public class DeviceScriptStartingEventArgs : ScriptStartingEventArgs
    {
        #region Constructors (1) 

        /// <summary>
        /// Creates an instance of the device start event arguments.
        /// </summary>
        /// <param name="deviceScriptType">Script type.</param>
        public DeviceScriptStartingEventArgs(DeviceScriptType deviceScriptType)
        {
            DeviceScriptType = deviceScriptType;
        }

        #endregion Constructors 

        #region Public Properties (1) 

        /// <summary>
        /// Script type being starting.
        /// </summary>
        public DeviceScriptType DeviceScriptType { get; private set; }

        #endregion Public Properties 
    }
}
