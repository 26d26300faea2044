/*
 * Extends IActuator for hardware addressed by module and actuator number, adding limit-switch
 * status with change events, transition, cycle and open-state times, a unipolar setting, a
 * LimitSwitchTimedOut event and a Pulse command that takes its own drive, end and transition
 * values.
 */
using System;

namespace ELBELIA.Devices.Actuators
{
    public interface IGateActuator : IActuator
    {
        int ModuleNumber { get; }
        int AbsoluteActuatorNumber { get; }

        /// <summary>
        /// IsUnipolar is the only settable member in this interface.
        /// </summary>
        bool IsUnipolar { get; set; }
        bool CloseLimitSwitchActive { get; }
        int CloseTransitionTime { get; }
        bool LimitSwitchOnClose { get; }
        bool LimitSwitchOnOpen { get; }
        bool OpenLimitSwitchActive { get; }
        int OpenTransitionTime { get; }
        int RelativeModuleActuatorNumber { get; }
        int CycleTime { get; }
        int OpenStateTime { get; }
                
        event EventHandler CloseLimitSwitchChanged;
        event EventHandler OpenLimitSwitchChanged;

        IDeviceCommandResult Pulse(int drive, int end, int transitionTime, DeviceCommandCallback callback);

        event EventHandler<LimitSwitchTimedOutEventArgs> LimitSwitchTimedOut;
    }
}
