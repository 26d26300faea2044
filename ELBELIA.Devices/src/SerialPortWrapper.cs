/*
 * Serial port usable through ISerialPort, adding lookup of COM port names that belong to FTDI USB
 * devices. The lookup asks WMI for every USB controller-to-device association, loads each
 * dependent device, keeps those whose manufacturer mentions FTDI, and pulls the COM name out of
 * the device caption. Any failure is logged and yields an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;

namespace ELBELIA.Devices
{
    public class SerialPortWrapper : SerialPort, ISerialPort
    {
        public string[] AvailablePortNames => GetPortNames();

        public IEnumerable<string> FindFTDIPorts(IDeviceLogger logger) => GetFTDIPorts(logger);

        public static List<string> GetFTDIPorts(IDeviceLogger logger)
        {
            var entity = "Win32_USBControllerDevice";
            var queryText = $"SELECT * FROM {entity}";
            var result = new List<string>();
            try
            {
                using (var searcher = new ManagementObjectSearcher(queryText))
                {
                    // For example, a caption such as "USB Serial Port (COM7)" matches and yields
                    // "COM7"; captions without a parenthesised COM number are dropped.
                    result = searcher.Get()
                        .Cast<ManagementBaseObject>()
                        .Select(mbo => new ManagementObject(mbo["Dependent"].ToString()))
                        .Where(mo =>
                        {
                            // The check ignores case; a missing or non-string manufacturer
                            // excludes the device.
                            if (mo["Manufacturer"] is string manufacturer &&
                                !string.IsNullOrEmpty(manufacturer) 
                                &&
                                manufacturer.ToLower().Contains("ftdi")
                            )
                                return true;
                            return false;
                        })
                        .Select(mo => Regex.Match(mo["Caption"].ToString(), @".+\((COM\d+)\).*", RegexOptions.Compiled))
                        .Where(match => match.Success)
                        .Select(match => match.Groups[1].Value)
                        .ToList();
                }
            }
            catch (Exception ex)
            {
                logger.DebugFormatted("Failed to determine FTDI port names. {0}", ex);
            }

            return result;
        }
    }
}
