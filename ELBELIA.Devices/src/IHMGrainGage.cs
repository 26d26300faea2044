/*
 * Gathers a scripted, tarable, plot-collecting grain gage with actuators, grain measurement, a CAN
 * module and glean mode. It then adds auto and manual mode, moisture curve access, remote-enter
 * simulation, external trip setup and a trip cycle.
 */
using ELBELIA.Devices.Actuators;
using System;
using System.Threading.Tasks;
using ErrorEventArgs = ELBELIA.Devices.ErrorEventArgs;

namespace ELBELIA.Devices
{
    public interface IHMGrainGage : IScriptedDevice, IPlotCollector, ITarableDevice, IActuatorProvider, IGrainMeasurer, IHmCanModule, IHMGleanable
    {
        event EventHandler AutoManualModeChanged;
        event EventHandler RemoteEnterPressed;

        AutoManualMode AutoManualMode { get; }

        bool HaltOnLimitSwitchTimeout { get; }

        void SimulateRemoteEnter();

        IMoistureCurveProvider MoistureCurveProvider { get; }
        IMoistureCurveConfigurable MoistureCurveConfigurable { get; set; }
        Task SetExternalTripSource(bool isExternalTripSource);
        void RunTripCycle();
        event EventHandler<ErrorEventArgs> OnPreviewCommandFailed;
    }
}
