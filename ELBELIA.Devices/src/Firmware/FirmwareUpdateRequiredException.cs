/*
 * Thrown when modules need a firmware update before they can be used. It carries the installer
 * that made the check, the modules whose firmware failed the requirement and the version required.
 * MultiFirmwareInstaller catches these from its members and merges their module lists into a
 * single exception.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ELBELIA.Devices.Firmware
{
    [Serializable]
    public class FirmwareUpdateRequiredException : FirmwareUpdateException
    {
        public FirmwareUpdateRequiredException(IFirmwareInstaller installer, IList<IDeviceModule> incompatibleModules, FirmwareVersion requiredVersion)
        {
            Installer = installer;
            IncompatibleModules = incompatibleModules;
            RequiredVersion = requiredVersion;
        }

        public FirmwareUpdateRequiredException(IFirmwareInstaller installer, IList<IDeviceModule> incompatibleModules, FirmwareVersion requiredVersion, string message) : base(message)
        {
            Installer = installer;
            IncompatibleModules = incompatibleModules;
            RequiredVersion = requiredVersion;
        }

        public FirmwareUpdateRequiredException(IFirmwareInstaller installer, IList<IDeviceModule> incompatibleModules, FirmwareVersion requiredVersion, string message, Exception innerException) : base(message, innerException)
        {
            Installer = installer;
            IncompatibleModules = incompatibleModules;
            RequiredVersion = requiredVersion;
        }

        /// <summary>
        /// Only base exception data is restored here, so Installer, IncompatibleModules and
        /// RequiredVersion are null on a deserialized instance.
        /// </summary>
        protected FirmwareUpdateRequiredException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public IList<IDeviceModule> IncompatibleModules { get; private set; }
        public IFirmwareInstaller Installer { get; private set; }
        public FirmwareVersion RequiredVersion { get; private set; }
    }
}
