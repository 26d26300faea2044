namespace SELVEREN.Common.IO.Ports
{
    /// <summary>
    /// Serial port pin change events
    /// </summary>
    public enum SerialPinChange
    {
        /// <summary>
        /// The CTS was deasserted or asserted on the serial line.
        /// </summary>
        CtsChanged = 0x8,
        /// <summary>
        /// The DSR was deasserted or asserted on the serial line.
        /// </summary>
        DsrChanged = 0x10,
        /// <summary>
        /// The carrier detect was deasserted or asserted on the serial line.
        /// </summary>
        CDChanged = 0x20,
        /// <summary>
        /// A ring indicator was received.
        /// </summary>
        Ring = 0x100,
        /// <summary>
        /// The break signal was detected on the serial line.
        /// </summary>
        Break = 0x40
    }
}
