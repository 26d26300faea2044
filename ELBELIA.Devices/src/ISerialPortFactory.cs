/*
 * Produces ISerialPort instances through a single Create call.
 */
namespace ELBELIA.Devices
{
    public interface ISerialPortFactory
    {
        ISerialPort Create();
    }
}
