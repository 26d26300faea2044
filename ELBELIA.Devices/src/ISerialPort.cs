/*
 * Wraps a serial port behind an interface whose members match the names, types and event delegates
 * of System.IO.Ports.SerialPort. It adds port discovery through AvailablePortNames and
 * FindFTDIPorts, which takes a logger.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;

namespace ELBELIA.Devices
{
    public interface ISerialPort : IDisposable
    {
        string[] AvailablePortNames { get; }
        IEnumerable<string> FindFTDIPorts(IDeviceLogger logger);

        int BaudRate { get; set; }
        bool CDHolding { get; }
        bool CtsHolding { get; }
        int DataBits { get; set; }
        bool DsrHolding { get; }
        bool DtrEnable { get; set; }
        bool IsOpen { get; }
        Parity Parity { get; set; }
        string PortName { get; set; }
        int ReadTimeout { get; set; }
        bool RtsEnable { get; set; }
        StopBits StopBits { get; set; }
        int WriteTimeout { get; set; }

        void Close();
        void Open();
        /// <summary>
        /// ReadByte returns an int, as SerialPort.ReadByte does.
        /// </summary>
        int ReadByte();
        void Write(byte[] buffer, int offset, int count);
        void DiscardInBuffer();
        string ReadExisting();

        event SerialErrorReceivedEventHandler ErrorReceived;
        event SerialDataReceivedEventHandler DataReceived;
        event SerialPinChangedEventHandler PinChanged;

        int BytesToRead { get; }
        /// <summary>
        /// BaseStream gives stream access alongside the byte and string reads.
        /// </summary>
        Stream BaseStream { get; }
    }
}
