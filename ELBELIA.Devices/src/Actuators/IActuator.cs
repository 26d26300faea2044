/*
 * Declares an actuator that can be opened, closed or cycled, with each call taking a callback and
 * returning an IDeviceCommandResult; it reports its State, open and close pending flags (cleared
 * through ResetPending), display verbs and categories, and has a StateChanged event.
 */
using System;
using System.Collections.Generic;

namespace ELBELIA.Devices.Actuators
{
    public interface IActuator
    {
        event EventHandler<ActuatorStateChangedEventArgs> StateChanged;

        IList<string> Categories { get; }
        bool ClosePending { get; }
        string CloseVerb { get; }
        bool IsClosed { get; }
        bool IsOpen { get; }
        string Name { get; }
        bool OpenPending { get; }
        string OpenVerb { get; }
        ActuatorState State { get; }

        IDeviceCommandResult Close(DeviceCommandCallback callback);
        IDeviceCommandResult Cycle(DeviceCommandCallback callback);
        IDeviceCommandResult Open(DeviceCommandCallback callback);
        void ResetPending();
    }
}
