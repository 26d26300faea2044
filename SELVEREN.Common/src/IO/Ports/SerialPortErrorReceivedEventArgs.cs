/*
 * Event data for an error reported by a serial port (break, buffer overrun, etc.).
 */
using System;

namespace SELVEREN.Common.IO.Ports
{
    public class SerialPortErrorReceivedEventArgs : EventArgs
    {
        public SerialError EventType { get; }

        public SerialPortErrorReceivedEventArgs(SerialError eventType)
        {
            EventType = eventType;
        }
    }
}
