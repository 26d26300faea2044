namespace ELBELIA.Devices
{
    /// <summary>
    /// Represents the auto manual mode state of a plot collector.
    /// </summary>
    public enum AutoManualMode
    {
        /// <summary>
        /// Represents the auto manual mode being in auto mode.
        /// </summary>
        Auto,

        /// <summary>
        /// Represents the auto manual mode being in manual mode.
        /// </summary>
        Manual
    }
}
