/*
 * Declares what an attached device receives from a plot collector: attach and detach calls,
 * completion calls for cycles and plots, enter presses, and pre and post hooks around cycles,
 * plots and scripts, each given the observer number.
 */
using ELBELIA.Devices.DeviceProperties;
using System;

namespace ELBELIA.Devices
{
    public interface IPlotCollectorAttachment : IDevice, ICollectionAware
    {
        void AttachToCollector(IPlotCollector collector);

        void CompleteCycle(int observer, int cycle, int completedCycles, bool flush);

        void CompletePlot(int observer, int currentCycle, int completedCycles);

        void DetachFromCollector(IPlotCollector collector);

        void HandleEnterPress();

        void PostCycleHook(int observer, int cycle, int completedCycles, bool flush);

        void PostPlotHook(int observer, int currentCycle, int completedCycles);

        /// <summary>
        /// Carries the script type and status, an error code and an exception.
        /// </summary>
        void PostScriptHook(int observer, ELBELIA.Devices.Scripting.CycleScriptType scriptType, ELBELIA.Devices.Scripting.DeviceScriptStatus scriptStatus, int errorCode, Exception exception);

        void PreCycleHook(int observer, int cycle, int completedCycles, bool flush);

        void PrePlotHook(int observer, int currentCycle, int cyclesCompleted);

        void PreScriptHook(int observer, ELBELIA.Devices.Scripting.CycleScriptType scriptType);
    }
}
