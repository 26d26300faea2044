namespace ELBELIA.Devices.Actuators
{
    using System;

    /// <summary>
    /// Represents the event argument type passed to registered ageing callbacks on an actuator.
    /// </summary>
    public class ActuatorActuatedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ActuatorActuatedEventArgs"/> class.
        /// </summary>
        /// <param name="actuator">The actuator that was was involved in the event.</param>
        /// <param name="actuationTime">The system time the actuator was actuated.</param>
        public ActuatorActuatedEventArgs(IActuator actuator, int? actuationTime)
        {
            Actuator = actuator;
            ActuationTime = actuationTime;
        }

        /// <summary>
        /// Gets the number of milliseconds since the system was last turned on or the system clock rolled over. Can be null if the actuator is not actuated.
        /// </summary>
        public int? ActuationTime { get; private set; }

        /// <summary>
        /// Gets the actuator that was involved in the event.
        /// </summary>
        public IActuator Actuator { get; private set; }
    }
}
