namespace ELBELIA.Devices
{
    using System;

    /// <summary>
    /// Represents an enumeration of locks that can be applied to the normal operation of a plot collector.
    /// </summary>
    [Flags]
    public enum CycleLock
    {
        /// <summary>
        /// No locks are applied.
        /// </summary>
        None = 0 << 0,

        /// <summary>
        /// The evacuation stage is locked.
        /// </summary>
        EvacLock = 1 << 0,

        /// <summary>
        /// The plotting stage is locked.
        /// </summary>
        CycleStartLock = 1 << 1,

        PlotStartLock = 1 << 2,

        CycleEvacLock = 1 << 3,
    }
}
