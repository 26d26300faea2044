namespace ELBELIA.Devices
{
    /// <summary>
    /// Control methods for the ICanPort
    /// </summary>
    public interface ICanPortControl
    {
        /// <summary>
        /// Gets the can port that this object is operating off of.
        /// </summary>
        ICanPort CanPort { get; }

        /// <summary>
        /// Whether this can port is detecting modules'
        /// </summary>
        bool IsDetectingModules { get; }

        /// <summary>
        /// Gets the logger
        /// </summary>
        IDeviceLogger Logger { get; }

        /// <summary>
        /// Raise the CanDataReceived event.
        /// </summary>
        /// <param name="arg">The event args.</param>
        void RaiseCanDataReceived(CanDataReceivedEventArgs arg);

        /// <summary>
        /// Raise the CanErrorReceived event.
        /// </summary>
        /// <param name="arg">The event args.</param>
        void RaiseCanErrorReceived(CanErrorReceivedEventArgs arg);

        /// <summary>
        /// Write the frame directly.
        /// </summary>
        /// <param name="frame">The frame.</param>
        void Write(CanFrame frame);
    }
}
