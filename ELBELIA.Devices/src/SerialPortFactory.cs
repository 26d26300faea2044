/*
 * Hands out a new SerialPortWrapper each time a port is requested.
 */
namespace ELBELIA.Devices
{
    class SerialPortFactory : ISerialPortFactory
    {
        public ISerialPort Create()
        {
            return new SerialPortWrapper();
        }
    }
}
