using System;

namespace ELBELIA.Devices
{
    /// <summary>
    /// Event arguments for the collection cycle event handlers.
    /// </summary>
    /// <remarks>Includes data to show the current cycle and how many cycles have been completed.</remarks>
    public class CollectionEventArgs : EventArgs
    {
        public CollectionEventArgs(int observer, int currentCycle, int completedCycles) : this(observer, currentCycle, completedCycles, false)
        {
        }

        public CollectionEventArgs(int observer, int currentCycle, int completedCycles, bool flushCycle)
        {
            Observer = observer;
            CurrentCycle = currentCycle;
            CompletedCycles = completedCycles;
            FlushCycle = flushCycle;
        }

        public int CompletedCycles { get; private set; }

        public int CurrentCycle { get; private set; }

        public bool FlushCycle { get; private set; }

        public int Observer { get; private set; }

        public bool CanProceed { get; set; }
    }
}
