/*
 * Event data for a pin change reported by a serial port (carrier detect, break, DSR, etc.).
 */
using System;

namespace SELVEREN.Common.IO.Ports
{
    public class SerialPortPinChangedEventArgs : EventArgs
    {
        public SerialPinChange EventType { get; }

        public SerialPortPinChangedEventArgs(SerialPinChange eventType)
        {
            EventType = eventType;
        }
    }
}
