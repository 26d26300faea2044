/*
 * Contract for installing firmware onto a device's modules. It lists the available versions and
 * the modules that carry firmware, and reads versions from a file or from an installed module. It
 * installs either a known version or a file path, to every module or to a chosen list. Three
 * events bracket an update.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace ELBELIA.Devices.Firmware
{
    public interface IFirmwareInstaller
    {
        /// <summary>
        /// The event carries CancelEventArgs, so a handler can set Cancel to ask that the update
        /// not go ahead.
        /// </summary>
        event EventHandler<CancelEventArgs> FirmwareUpdateStarting;
        event EventHandler<FirmwareUpdatingEventArgs> FirmwareUpdating;
        event EventHandler FirmwareUpdateCompleted;

        IList<FirmwareVersion> AvailableVersions { get; }
        String FirmwareFileExtension { get; }

        string FirmwareName { get; }
        IList<IDeviceModule> ModulesWithFirmware { get; }

        IDevice ParentDevice { get; }
        FirmwareVersionRequirement VersionRequirement { get; }

        void AddSearchPath(String path);
        FirmwareVersion GetFirmwareVersion(String firmwarePath);
        FirmwareVersion GetInstalledVersion(IDeviceModule module);
        string GetModuleName(IDeviceModule module);

        void Install(FirmwareVersion version);
        void Install(FirmwareVersion version, IList<IDeviceModule> modules);

        void Install(string firmwarePath, IList<IDeviceModule> modules);
        void Install(string firmwarePath);

        bool ModuleHasVersion(IDeviceModule module, FirmwareVersion firmwareVersion);
        void ValidateFirmwareVersionRequirement(IList<IDeviceModule> modulesToIgnoreIfMissing, int timeout);
    }
}
