namespace ELBELIA.Devices
{
    /// <summary>
    /// Constants for command return codes.
    /// </summary>
    public static class CanCommandReturnCodes
    {
        /// <summary>
        /// A success response to a command.
        /// </summary>
        public const int Success = 0;

        /// <summary>
        /// A timed out response from a command.
        /// </summary>
        public const int TimedOut = 121;

        /// <summary>
        /// Command is pending.
        /// </summary>
        public const int Pending = 116;

        /// <summary>
        /// Destination board was not registered.
        /// </summary>
        public const int UnregisteredDestination = 3;

        /// <summary>
        /// The CAN Port is not currently available.
        /// </summary>
        public const int CanPortUnavailable = 4;

        public const int InavlidPacket = -1;
    }
}
