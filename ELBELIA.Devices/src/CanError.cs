namespace ELBELIA.Devices
{
    /// <summary>
    /// Supported CAN errors.
    /// </summary>
    public enum CanError
    {
        /// <summary>
        /// Read timeout
        /// </summary>
        ReadTimeout = 0,

        /// <summary>
        /// Write timeout
        /// </summary>
        WriteTimeout = 1,

        /// <summary>
        /// Invalid packet
        /// </summary>
        InvalidPacket = 2,

        /// <summary>
        /// Unknown
        /// </summary>
        Unknown = 3,

        /// <summary>
        /// A port error occurred
        /// </summary>
        PortError = 4,

        /// <summary>
        /// The port was disconnected
        /// </summary>
        SerialDisconnect = 5,

        /// <summary>
        /// The port was reconnected
        /// </summary>
        SerialReconnect = 6,
    }
}
