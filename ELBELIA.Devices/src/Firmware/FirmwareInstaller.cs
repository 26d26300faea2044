/*
 * Base class for a firmware installer that finds firmware files on disk and maps each firmware
 * version to a file path. Each new search directory starts a full rescan of every registered
 * directory. Each matching file's version comes from the subclass's GetFirmwareVersion. Installing
 * and validating are left to subclasses, which use the protected Raise methods to fire the public
 * events.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using ELBELIA.Devices.Properties;

#endregion

namespace ELBELIA.Devices.Firmware
{
    public abstract class FirmwareInstaller : IFirmwareInstaller
    {
        /// <summary>
        /// Search directories in the order they were added; AddSearchPath ignores a path that is
        /// already in the list.
        /// </summary>
        private readonly IList<string> _searchPaths;

        protected FirmwareInstaller(IDevice parentDevice, FirmwareVersionRequirement versionRequirement)
        {
            // A parent device is required because scanning logs its warnings through
            // ParentDevice.Logger.
            if (parentDevice == null)
                throw new ArgumentNullException(nameof(parentDevice));

            ParentDevice = parentDevice;
            VersionRequirement = versionRequirement;
            _searchPaths = new List<string>();
        }

        public IList<FirmwareVersion> AvailableVersions => new List<FirmwareVersion>(FirmwareVersions.Keys);

        public virtual event EventHandler FirmwareUpdateCompleted;

        public virtual event EventHandler<CancelEventArgs> FirmwareUpdateStarting;

        public virtual event EventHandler<FirmwareUpdatingEventArgs> FirmwareUpdating;

        public abstract string FirmwareFileExtension { get; }

        public abstract string FirmwareFilePrefix { get; }

        public abstract string FirmwareName { get; }

        public IDevice ParentDevice { get; }

        public FirmwareVersionRequirement VersionRequirement { get; protected set; }

        public abstract IList<IDeviceModule> ModulesWithFirmware { get; }

        protected internal Dictionary<FirmwareVersion, string> FirmwareVersions { get; set; }

        /// <summary>
        /// Default name for a module; subclasses may override it.
        /// </summary>
        public virtual string GetModuleName(IDeviceModule module)
        {
            return module.DisplayName;
        }

        public abstract FirmwareVersion GetFirmwareVersion(string firmwarePath);

        /// <summary>
        /// Only a new path triggers FindFirmware, and that call rescans every stored path, not just
        /// the new one.
        /// </summary>
        public void AddSearchPath(string path)
        {
            if (!_searchPaths.Contains(path))
            {
                _searchPaths.Add(path);
                FindFirmware();
            }
        }

        public abstract FirmwareVersion GetInstalledVersion(IDeviceModule module);

        public abstract void Install(FirmwareVersion version);

        public abstract void Install(FirmwareVersion version, IList<IDeviceModule> modules);

        public abstract void Install(string firmwarePath, IList<IDeviceModule> modules);

        public abstract void Install(string firmwarePath);

        public abstract bool ModuleHasVersion(IDeviceModule module, FirmwareVersion firmwareVersion);

        public abstract void ValidateFirmwareVersionRequirement(IList<IDeviceModule> modulesToIgnoreIfMissing,
            int timeout);

        /// <summary>
        /// These protected virtual raisers are how subclasses fire the events; an override can
        /// change how a notification goes out.
        /// </summary>
        protected virtual void RaiseFirmwareUpdateCompleted()
        {
            FirmwareUpdateCompleted?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void RaiseFirmwareUpdateStarting(CancelEventArgs args)
        {
            FirmwareUpdateStarting?.Invoke(this, args);
        }

        protected virtual void RaiseFirmwareUpdating(FirmwareUpdatingEventArgs args)
        {
            FirmwareUpdating?.Invoke(this, args);
        }

        protected void FindFirmware()
        {
            // The map is replaced, not updated, so files that have vanished since the last scan
            // drop out of AvailableVersions.
            FirmwareVersions = new Dictionary<FirmwareVersion, string>();
            foreach (var searchPath in _searchPaths)
            {
                if (string.IsNullOrWhiteSpace(searchPath))
                    continue;

                if (!Directory.Exists(searchPath))
                    continue;

                // With prefix "ABC" and extension ".bin" the pattern is "ABC*.bin"; with no prefix
                // it becomes "*.bin".
                var searchPattern = !string.IsNullOrEmpty(FirmwareFilePrefix)
                    ? string.Format("{0}*{1}", FirmwareFilePrefix, FirmwareFileExtension)
                    : string.Format("*{0}", FirmwareFileExtension);
                var filePaths = Directory.GetFiles(searchPath, searchPattern);
                foreach (var filePath in filePaths)
                {
                    try
                    {
                        var firmwareVersion = GetFirmwareVersion(filePath);
                        // FirmwareVersion equality compares Version and ReleaseType but not
                        // BuildDateTime. Two files with the same version therefore collide, and
                        // the file found later replaces the earlier one with a warning. Seeing the
                        // same path again changes nothing.
                        if (!FirmwareVersions.ContainsKey(firmwareVersion))
                        {
                            FirmwareVersions.Add(firmwareVersion, filePath);
                        }
                        else if (FirmwareVersions[firmwareVersion] != filePath)
                        {
                            ParentDevice.Logger.WarnFormatted("Changing firmware filepath for {0} from {1} to {2}",
                                firmwareVersion, FirmwareVersions[firmwareVersion], filePath);
                            FirmwareVersions[firmwareVersion] = filePath;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A file whose version cannot be read is logged and skipped, so one bad
                        // file does not stop the rest of the scan.
                        ParentDevice.Logger.WarnFormatted(
                            "Could not determine version from firmware file path from {0}. Reason: {1}", filePath,
                            ex.Message);
                    }
                }
            }
        }
    }
}
