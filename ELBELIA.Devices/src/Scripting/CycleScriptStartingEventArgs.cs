namespace ELBELIA.Devices.Scripting
{
    /// <summary>
    /// Defines events arguments for when a cycle script starts.
    /// </summary>
    public class CycleScriptStartingEventArgs : ScriptStartingEventArgs
    {
        public CycleScriptStartingEventArgs(CycleScriptType cycleScriptType, int observer)
        {
            ScriptType = cycleScriptType;
            Observer = observer;
        }

        public int Observer { get; private set; }

        public CycleScriptType ScriptType { get; private set; }
    }
}
