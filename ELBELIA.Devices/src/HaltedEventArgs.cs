/*
 * Event data naming the device that halted, with an accompanying message; both are fixed at
 * construction.
 */
namespace ELBELIA.Devices
{
    using System;

    public class HaltedEventArgs : EventArgs
    {
        public HaltedEventArgs(IDevice device, string message)
        {
            Device = device;
            Message = message;
        }
        public IDevice Device { get; private set; }
        public string Message { get; private set; }
    }
}
