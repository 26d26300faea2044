/*
 * Fixed byte codes for firmware release kinds; zero, the default value, is Unknown.
 */
namespace ELBELIA.Devices.Firmware
{
    public enum FirmwareReleaseType
    {
        Development = 0xff,
        Alpha = 0x02,
        Beta = 0x03,
        Release = 0x01,
        Unknown = 0x00
    }
}
