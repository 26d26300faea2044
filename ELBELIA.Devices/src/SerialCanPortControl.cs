/*
 * Exposes a SerialCanPort through the ICanPortControl interface, forwarding event raising, frame
 * writes and state queries straight to the wrapped port without adding logic.
 */
namespace ELBELIA.Devices
{
    public class SerialCanPortControl : ICanPortControl
    {
        private readonly SerialCanPort _canPort;

        public SerialCanPortControl(SerialCanPort canPort)
        {
            _canPort = canPort;
        }

        public void RaiseCanDataReceived(CanDataReceivedEventArgs arg)
        {
            _canPort.RaiseCanDataReceived(arg);
        }

        public void RaiseCanErrorReceived(CanErrorReceivedEventArgs arg)
        {
            _canPort.RaiseCanErrorReceived(arg);
        }

        public void Write(CanFrame frame)
        {
            _canPort.Write(frame);
        }

        /// <summary>
        /// Returns the same wrapped port, typed as ICanPort for callers that need the port itself.
        /// </summary>
        public ICanPort CanPort => _canPort;

        public bool IsDetectingModules => _canPort.IsDetectingModules;
        public IDeviceLogger Logger => _canPort.Logger;
    }
}
