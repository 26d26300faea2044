namespace SELVEREN.Common.IO.Ports
{
    /// <summary>
    /// Any error that may occur while processing serial port input and output
    /// </summary>
    public enum SerialError
    {
        /// <summary>
        /// The application tried to transmit a character, but the output buffer was full.
        /// </summary>
        TXFull = 0x100,
        /// <summary>
        /// A character was received but the input buffer was full. 
        /// </summary>
        RXOver = 0x1,
        /// <summary>
        /// A character was received but not read, and the next character was received. 
        /// </summary>
        Overrun = 0x2,
        /// <summary>
        /// A character was received but a parity error was detected. 
        /// </summary>
        RXParity = 0x4,
        /// <summary>
        /// A character was received with an invalid stop bit. 
        /// </summary>
        Frame = 0x8,
        /// <summary>
        /// An error occurred when an application attempted to read data.
        /// </summary>
        ReadFail = 0x0
    }
}
