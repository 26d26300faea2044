namespace ELBELIA.Devices
{
    using System;

    /// <summary>
    /// Represents the base interface for all advanced plot collector presenters.
    /// </summary>
    public interface IAdvancedPlotCollector : IPlotCollector
    {
        /// <summary>
        /// Gets or sets a value indicating whether the Dev UI is active or not.
        /// </summary>
        bool IsDeveloperModeActive { get; set; }

        /// <summary>
        /// Event fired when the Dev UI activation is changed.
        /// </summary>
        event EventHandler DeveloperModeActiveChanged;
    }
}
