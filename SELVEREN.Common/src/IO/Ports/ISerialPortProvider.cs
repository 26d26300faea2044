using SELVEREN.Common.IO.Ports;

namespace SELVEREN.Common.IO.Ports
{
    /// <summary>
    /// Defines an interface for creating serial port instances
    /// </summary>
    public interface ISerialPortProvider
    {
        /// <summary>
        /// Gets the next available port to write to
        /// </summary>
        /// <returns>A serial port instance that can be written to</returns>
        /// <param name="useTraditionalEvents">[optional] allow serial port to provide traditional
        /// events (may increase win ce CPU usage)</param>
        ISerialPort GetPort(bool useTraditionalEvents = false);
    }
}
