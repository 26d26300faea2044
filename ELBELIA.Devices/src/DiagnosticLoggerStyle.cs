namespace ELBELIA.Devices
{
    /// <summary>
    /// Represents an enumeration of diagnostics logging options
    /// </summary>
    public enum DiagnosticLoggerStyle
    {
        /// <summary>
        /// Log all messages regardless of context.
        /// </summary>
        Always = 2,

        /// <summary>
        /// Log diagnostics messages only during diagnostics mode
        /// </summary>
        DiagnosticsModeOnly = 0,

        /// <summary>
        /// Log diagnostics messages only during data collection mode.
        /// </summary>
        DataCollectionModeOnly = 1,
    }
}
