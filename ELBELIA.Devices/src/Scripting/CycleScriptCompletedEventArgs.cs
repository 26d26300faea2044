using System;

namespace ELBELIA.Devices.Scripting
{
    /// <summary>
    /// Defines event arguments for when a CycleScript has completed.
    /// </summary>
    public class CycleScriptCompletedEventArgs : ScriptCompletedEventArgs
    {
        public CycleScriptCompletedEventArgs(CycleScriptType cycleScriptType, int observer, DeviceScriptStatus scriptStatus, int errorCode)
            : base(scriptStatus, errorCode)
        {
            ScriptType = cycleScriptType;

            Observer = observer;
        }

        public CycleScriptCompletedEventArgs(CycleScriptType cycleScriptType, int observer, DeviceScriptStatus scriptStatus, Exception exception)
            : base(scriptStatus, exception)
        {
            ScriptType = cycleScriptType;

            Observer = observer;
        }

        /// <summary>
        /// Creates a CycleScriptCompleted event args object from a pre-existing one.
        /// </summary>
        /// <param name="cycleScriptType"></param>
        /// <param name="observer"></param>
        /// <param name="scriptStatus"></param>
        public CycleScriptCompletedEventArgs(CycleScriptType cycleScriptType, int observer, DeviceScriptStatus scriptStatus) : base(scriptStatus)
        {
            ScriptType = cycleScriptType;

            Observer = observer;
        }

        public int Observer { get; private set; }

        public CycleScriptType ScriptType { get; private set; }
    }
}
