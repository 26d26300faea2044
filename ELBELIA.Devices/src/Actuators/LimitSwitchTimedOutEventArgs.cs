namespace ELBELIA.Devices.Actuators
{
    using System;

    /// <summary>
    /// Arguments for the limit switch timed out event.
    /// </summary>
    public class LimitSwitchTimedOutEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LimitSwitchTimedOutEventArgs"/> class.
        /// </summary>
        /// <param name="actuatorName">The name of the actuator that timed out.</param>
        /// <param name="type">The type of the actuation.</param>
        public LimitSwitchTimedOutEventArgs(string actuatorName, ActuationType type)
        {
            ActuatorName = actuatorName;
            ActuationType = type;
        }

        /// <summary>
        /// Gets the type of the actuation.
        /// </summary>
        public ActuationType ActuationType { get; private set; }

        /// <summary>
        /// Gets the actuator name.
        /// </summary>
        public string ActuatorName { get; private set; }
    }
}
