using System;
using System.IO;

namespace SELVEREN.Common.IO.Ports
{
    /// <summary>
    /// Represents a serial port that is capable of being written to and read from
    /// </summary>
    public interface ISerialPort : IDisposable
    {
        /// <summary>
        /// Gets the stream exposed by the serial port
        /// </summary>
        Stream BaseStream { get; }
        /// <summary>
        /// Gets/sets the name of the port
        /// </summary>
        string PortName { get; set; }

        /// <summary>
        /// Gets/sets the baud rate of the port
        /// </summary>
        int BaudRate { get; set; }

        /// <summary>
        /// Gets whether the port is open or not
        /// </summary>
        bool IsOpen { get; }

        /// <summary>
        /// Gets if a carrier is being received.
        /// </summary>
        bool CDHolding { get; }

        /// <summary>
        /// Gets a value indicating whether the serial port is in a break state.
        /// </summary>
        bool BreakState { get; }

        /// <summary>
        /// When an error occurs on the port (break, buffer overrun, etc.)
        /// </summary>
        event EventHandler<SerialPortErrorReceivedEventArgs> ErrorReceived;
        /// <summary>
        /// When the port receives any pin change events. (carrier detected, break,
        /// dsr changed, etc.)
        /// </summary>
        event EventHandler<SerialPortPinChangedEventArgs> PinChanged;

        /// <summary>
        /// Disable the serial port
        /// </summary>
        void Disable();
        /// <summary>
        /// Enable the serial port, and listen for data
        /// </summary>
        /// <param name="callback">The callback.</param>
        void Enable(Action<byte[]> callback);
        /// <summary>
        /// Writes the string followed by new line to the serial port.
        /// </summary>
        /// <param name="data">The data.</param>
        void WriteLine(string data);
        /// <summary>
        /// Writes to the serial port
        /// </summary>
        /// <param name="data">The data.</param>
        void Write(byte[] data);
        /// <summary>
        /// Writes to the serial port
        /// </summary>
        /// <param name="text">The text.</param>
        void Write(string text);
    }
}
