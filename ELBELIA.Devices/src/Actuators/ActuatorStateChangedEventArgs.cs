namespace ELBELIA.Devices.Actuators
{
    using System;

    /// <summary>
    /// Represents the event argument type passed to registered state changed callbacks on actuator objects.
    /// </summary>
    public class ActuatorStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ActuatorStateChangedEventArgs"/> class.
        /// </summary>
        /// <param name="state">The new state of the actuator.</param>
        /// <param name="lastActuationType">The type of the last actuation.</param>
        public ActuatorStateChangedEventArgs(ActuatorState state, ActuationType? lastActuationType)
        {
            State = state;
            LastActuation = lastActuationType;
        }

        /// <summary>
        /// Gets the new state the actuator it is now in.
        /// </summary>
        public ActuatorState State { get; private set; }

        /// <summary>
        /// Gets the type of the last actuation.
        /// </summary>
        public ActuationType? LastActuation { get; private set; }
    }
}
