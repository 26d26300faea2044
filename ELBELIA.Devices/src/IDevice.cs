/*
 * Declares a whole device: it is disposable, enableable and a component container, with a logger,
 * version, preferred units, emulator switch and its modules, plus events for errors, warnings,
 * halts and resumes.
 */
using System;
using System.Collections.ObjectModel;
using ELBELIA.Devices.DeviceProperties;

namespace ELBELIA.Devices
{
    public interface IDevice: IDisposable, IEnableable, IComponentContainer
    {
        event EventHandler<ErrorEventArgs> ErrorOccurred;
        event EventHandler<HaltedEventArgs> Halted;
        event EventHandler<WarningEventArgs> WarningOccurred;
        event EventHandler Resumed;

        bool EnableEmulator { get; set; }
        bool SupportsEmulation { get; }
        IDeviceLogger Logger { get; }
        string Name { get; }
        Units PreferredUnits { get; set; }
        string Version { get; }
        ReadOnlyCollection<IDeviceModule> DeviceModules { get; }

        /// <summary>
        /// Cycle values are looked up per data source, observer and cycle; the longer overloads add
        /// range and row.
        /// </summary>
        CycleValue GetCycleValue(IDataSourceProperty dataSource, int observer, int currentCycle);
        CycleValue GetCycleValue(IDataSourceProperty dataSource, int observer, int currentCycle, int range, int row);
        /// <summary>
        /// Plot values are keyed by the number of completed cycles instead of by the current cycle.
        /// </summary>
        PlotValue GetPlotValue(IDataSourceProperty dataSource, int observer, int completedCycles);
        PlotValue GetPlotValue(IDataSourceProperty dataSource, int observer, int completedCycles, int range, int row);
    }
}
