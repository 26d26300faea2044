namespace ELBELIA.Devices
{
    /// <summary>
    /// Represents an interface for detecting a can port.
    /// </summary>
    public interface ICanPortDetector
    {
        /// <summary>
        /// The required can id.
        /// </summary>
        byte? RequiredNodeId { get; }

        /// <summary>
        /// Gets the can converter ping packet.
        /// </summary>
        CanFrame CanConverterPingPacket { get; }

        /// <summary>
        /// Gets the can broadcast ping packet.
        /// </summary>
        CanFrame BroadcastPingPacket { get; }

        /// <summary>
        /// Gets the check connection sequence number for the detector. That differentiates this detector from others of the same type.
        /// </summary>
        byte CheckConnectionSequenceNumber { get; }

        /// <summary>
        /// Determines if a packet is valid.
        /// </summary>
        /// <param name="frame">The data of the ping response</param>
        /// <returns>Whether the frame is valid or not.</returns>
        bool ValidatePingPacket(CanFrame frame);
    }
}
