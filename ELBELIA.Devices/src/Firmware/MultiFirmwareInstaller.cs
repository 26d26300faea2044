/*
 * Combines several firmware installers behind one IFirmwareInstaller and runs their installs one
 * member at a time. Install groups the requested modules by the member whose parent device
 * contains them, resets the tracking state, subscribes to the first member and starts it. Each
 * member's completion event then starts the next member with the same version or file path, and
 * the last one raises FirmwareUpdateCompleted. Progress reports from the members are merged into
 * one per-module status map and a single overall status. All tracking fields are shared by these
 * event handlers and guarded by one lock.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ELBELIA.Devices.Properties;

#endregion

namespace ELBELIA.Devices.Firmware
{
    public class MultiFirmwareInstaller<T> : IFirmwareInstaller where T : IFirmwareInstaller
    {
        /// <summary>
        /// Never empty, by the constructor's check; the first entry stands in for all members when
        /// giving the file extension, name, parent device and version parsing.
        /// </summary>
        private readonly List<T> _installers;
        /// <summary>
        /// Start arguments of the first member in the current run; later members copy their Cancel
        /// value.
        /// </summary>
        private CancelEventArgs _cancelArgs;
        private string _currentFirmwarePath;
        /// <summary>
        /// When a member finishes, the next one is installed with this version if it is set,
        /// otherwise with _currentFirmwarePath.
        /// </summary>
        private FirmwareVersion _currentVersion;
        /// <summary>
        /// Per-run tracking state. PrepareInstallTrackingVariables creates it and the last
        /// completion sets it back to null.
        /// </summary>
        private Dictionary<IFirmwareInstaller, Exception> _installerErrors;
        private Dictionary<IFirmwareInstaller, FirmwareUpdateStatus> _installerStatuses;
        private List<IFirmwareInstaller> _installersNotCompleted;
        private Dictionary<IDeviceModule, FirmwareUpdateStatusChangedEventArgs> _moduleStatuses;
        private readonly object _gate = new object();

        public MultiFirmwareInstaller(params T[] installers)
        {
            if(installers == null) throw new ArgumentNullException(nameof(installers));
            // Rejecting an empty list keeps every _installers[0] access valid.
            if(installers.Length == 0) throw new ArgumentException(@"There are no installers.");

            _installers = installers.ToList();
        }

        public IList<FirmwareVersion> AvailableVersions
        {
            get
            {
                // The union removes duplicates by FirmwareVersion equality, so version 1.2 offered
                // by two members appears only once.
                return _installers.Aggregate(new List<FirmwareVersion>(), 
                    (current, installer) => current.Union(installer.AvailableVersions).ToList());
            }
        }

        public event EventHandler FirmwareUpdateCompleted;
        public event EventHandler<CancelEventArgs> FirmwareUpdateStarting;
        public event EventHandler<FirmwareUpdatingEventArgs> FirmwareUpdating;

        public string FirmwareFileExtension => _installers[0].FirmwareFileExtension;

        public string FirmwareName => _installers[0].FirmwareName;

        public IList<IDeviceModule> ModulesWithFirmware
        {
            get
            {
                var modules = new List<IDeviceModule>();
                // A module reported by more than one member is listed once.
                return _installers.Aggregate(modules,
                    (current, installer) => current.Union(installer.ModulesWithFirmware).ToList());
            }
        }

        public IDevice ParentDevice => _installers[0].ParentDevice;

        public FirmwareVersionRequirement VersionRequirement
        {
            get
            {
                // Picks the requirement with the highest RequiredVersion.Version, and a tie keeps
                // the earlier one. For requirements 1.0, 2.1 and 2.0 the result is 2.1.
                var highestVersion = _installers[0].VersionRequirement;
                foreach (var installer in _installers)
                {
                    if (installer.VersionRequirement > highestVersion)
                        highestVersion = installer.VersionRequirement;
                }
                return highestVersion;
            }
        }

        /// <summary>
        /// Each member stores the path and rescans its own directories.
        /// </summary>
        public void AddSearchPath(string path)
        {
            foreach (var installer in _installers)
            {
                installer.AddSearchPath(path);
            }
        }

        /// <summary>
        /// Only the first member parses the file, whatever kind of firmware it holds.
        /// </summary>
        public FirmwareVersion GetFirmwareVersion(string firmwarePath)
        {
            return _installers[0].GetFirmwareVersion(firmwarePath);
        }

        public FirmwareVersion GetInstalledVersion(IDeviceModule module)
        {
            // The owning member is the first one whose parent device lists the module; a module no
            // member owns is an error.
            var parent = GetParent(module);
            if (parent != null)
            {
                return parent.GetInstalledVersion(module);
            }
            throw new InvalidOperationException(
                Resource.MultiFirmwareInstaller_GetInstalledVersion_The_module_does_not_belong_to_any_of_the_installers_);
        }

        /// <summary>
        /// Does not delegate to the owning member, so a member's override of GetModuleName has no
        /// effect here.
        /// </summary>
        public string GetModuleName(IDeviceModule module)
        {
            return module.DisplayName;
        }

        public void Install(FirmwareVersion version)
        {
            // Covers every module of every member.
            Install(version, ModulesWithFirmware);
        }

        public void Install(FirmwareVersion version, IList<IDeviceModule> modules)
        {
            if (modules == null || modules.Count == 0) throw new InvalidOperationException("No modules were provided to update.");
            // A module that no member owns makes GetParent return null, and the dictionary then
            // throws ArgumentNullException for that key.
            var installerMap = GetModulePairings(modules);

            if (installerMap.Count == 0) throw new InvalidOperationException("The installer list is empty.");

            // State is reset before any member is subscribed, because the handlers read these
            // fields as soon as a member raises events.
            PrepareInstallTrackingVariables(installerMap);

            // Only one member starts here; WhenFirmwareUpdateCompletes starts the rest one at a
            // time.
            var pair = installerMap.First();
            AttachInstallerEvents(pair.Key);

            // Set before Install because a member may finish synchronously, and the completion
            // handler needs this value to start the next member.
            _currentVersion = version;
            pair.Key.Install(version, pair.Value);
        }

        public void Install(string firmwarePath, IList<IDeviceModule> modules)
        {
            if (modules == null || modules.Count == 0) throw new InvalidOperationException("No modules were provided to update.");
            var installerMap = GetModulePairings(modules);

            if (installerMap.Count == 0) throw new InvalidOperationException("The installer list is empty.");

            PrepareInstallTrackingVariables(installerMap);

            var pair = installerMap.First();
            AttachInstallerEvents(pair.Key);

            // The next member uses this path only while _currentVersion is null.
            _currentFirmwarePath = firmwarePath;
            pair.Key.Install(firmwarePath, pair.Value);
        }

        public void Install(string firmwarePath)
        {
            Install(firmwarePath, ModulesWithFirmware);
        }

        public bool ModuleHasVersion(IDeviceModule module, FirmwareVersion firmwareVersion)
        {
            var parent = GetParent(module);
            if (parent != null)
            {
                return parent.ModuleHasVersion(module, firmwareVersion);
            }
            throw new InvalidOperationException(
                Resource.MultiFirmwareInstaller_GetInstalledVersion_The_module_does_not_belong_to_any_of_the_installers_);
        }

        /// <summary>
        /// Every member is checked even after one fails. Update-required results take precedence
        /// over other errors and merge into one exception that lists every incompatible module and
        /// the highest requirement's version. Failing that, the first other exception is rethrown.
        /// </summary>
        public void ValidateFirmwareVersionRequirement(IList<IDeviceModule> modulesToIgnoreIfMissing, int timeout)
        {
            var exceptions = new List<Exception>();
            var requirements = new List<FirmwareUpdateRequiredException>();

            foreach (var installer in _installers)
            {
                try
                {
                    installer.ValidateFirmwareVersionRequirement(modulesToIgnoreIfMissing, timeout);
                }
                catch (FirmwareUpdateRequiredException e)
                {
                    requirements.Add(e);
                }
                catch (Exception e)
                {
                    exceptions.Add(e);
                }
            }

            if (requirements.Count > 0)
            {
                var modules = requirements.SelectMany(e => e.IncompatibleModules).ToList();
                throw new FirmwareUpdateRequiredException(this, modules, VersionRequirement.RequiredVersion);
            }

            if (exceptions.Count > 0)
            {
                throw exceptions[0];
            }
        }

        /// <summary>
        /// Each handler unsubscribes itself once its stage is over for that member: Starting on
        /// first call, Updating on a Finished or Error status, Completed on completion.
        /// </summary>
        private void AttachInstallerEvents(IFirmwareInstaller installer)
        {
            installer.FirmwareUpdateStarting += WhenFirmwareUpdateStarts;
            installer.FirmwareUpdateCompleted += WhenFirmwareUpdateCompletes;
            installer.FirmwareUpdating += WhenFirmwareIsUpdating;
        }

        /*
         * Used to pair modules to an installer to decrease number of actual installations
         */

        private Dictionary<IFirmwareInstaller, List<IDeviceModule>> GetModulePairings(IEnumerable<IDeviceModule> modules)
        {
            // Groups modules so that each member installs once with its whole list. Modules A and
            // B on device 1 and C on device 2 give {member1: [A, B], member2: [C]}.
            var dictionary = new Dictionary<IFirmwareInstaller, List<IDeviceModule>>();
            foreach (var module in modules)
            {
                var installer = GetParent(module);
                if (!dictionary.ContainsKey(installer))
                {
                    dictionary.Add(installer, new List<IDeviceModule>());
                }
                dictionary[installer].Add(module);
            }
            return dictionary;
        }

        /// <summary>
        /// The first match wins; null means the module belongs to no member.
        /// </summary>
        private IFirmwareInstaller GetParent(IDeviceModule module)
        {
            IFirmwareInstaller parentInstaller = null;
            foreach (var installer in _installers)
            {
                if (installer.ParentDevice.DeviceModules.Contains(module))
                {
                    parentInstaller = installer;
                    break;
                }
            }
            return parentInstaller;
        }

        private void PrepareInstallTrackingVariables(
            Dictionary<IFirmwareInstaller, List<IDeviceModule>> installerMap)
        {
            _cancelArgs = null;
            _installersNotCompleted = new List<IFirmwareInstaller>();
            _moduleStatuses = new Dictionary<IDeviceModule, FirmwareUpdateStatusChangedEventArgs>();
            _installerStatuses = new Dictionary<IFirmwareInstaller, FirmwareUpdateStatus>();
            _installerErrors = new Dictionary<IFirmwareInstaller, Exception>();

            // Every module starts as Pending at 0 progress. A module listed twice makes Add throw
            // ArgumentException.
            foreach (var module in installerMap.SelectMany(pair => pair.Value))
            {
                _moduleStatuses.Add(module, new FirmwareUpdateStatusChangedEventArgs(0, FirmwareUpdateStatus.Pending));
            }

            foreach (var installer in installerMap.Keys)
            {
                _installerStatuses.Add(installer, FirmwareUpdateStatus.Pending);
                // A null entry for each member lets the handler assign by indexer and later filter
                // out members without errors.
                _installerErrors.Add(installer, null);
                _installersNotCompleted.Add(installer);
            }
        }

        /*
         * Used to raise COMPLETED event when all installers have finished.
         */

        private void RaiseFirmwareUpdateCompleted()
        {
            FirmwareUpdateCompleted?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseFirmwareUpdateStarting(CancelEventArgs args)
        {
            FirmwareUpdateStarting?.Invoke(this, args);
        }

        /*
         * Used to raise UPDATING event with instalation progress.
         * MFI exposes its own event to raise progress from all
         * underlying installers.
         */

        private void RaiseFirmwareUpdating(FirmwareUpdatingEventArgs args)
        {
            FirmwareUpdating?.Invoke(this, args);
        }

        /// <summary>
        /// Merges one member's report into the shared state and raises a combined status. Any
        /// Updating or Resetting gives Updating; otherwise any Pending or Connecting gives Pending;
        /// otherwise any Error gives an aggregate error; otherwise the status is Finished. For
        /// example, if the first member reports Error while the second is still Pending, the
        /// combined status is Pending.
        /// </summary>
        private void WhenFirmwareIsUpdating(object sender, FirmwareUpdatingEventArgs e)
        {
            lock (_gate)
            {
                var installer = sender as IFirmwareInstaller;
                if (installer == null) return;

                if (e.OverallStatus == FirmwareUpdateStatus.Finished ||
                    e.OverallStatus == FirmwareUpdateStatus.Error)
                {
                    // Finished and Error are final for this member, so its later reports are
                    // ignored.
                    installer.FirmwareUpdating -= WhenFirmwareIsUpdating;
                }

                foreach (var module in e.ModuleStatus)
                {
                    // Overwrites only the entries the member reported; other members' modules keep
                    // their last status.
                    _moduleStatuses[module.Key] = module.Value;
                }

                _installerStatuses[installer] = e.OverallStatus;
                _installerErrors[installer] = e.Error;

                if (_installerStatuses.Values.Any(
                    s => s == FirmwareUpdateStatus.Updating || s == FirmwareUpdateStatus.Resetting))
                {
                    // The shared _moduleStatuses dictionary itself is handed to listeners, not a
                    // copy, so later reports change what they hold.
                    RaiseFirmwareUpdating(new FirmwareUpdatingEventArgs(FirmwareUpdateStatus.Updating, _moduleStatuses));
                }
                else if (_installerStatuses.Values.Any(
                    s => s == FirmwareUpdateStatus.Pending || s == FirmwareUpdateStatus.Connecting))
                {
                    RaiseFirmwareUpdating(new FirmwareUpdatingEventArgs(FirmwareUpdateStatus.Pending, _moduleStatuses));
                }
                else if (_installerStatuses.Values.Any(s => s == FirmwareUpdateStatus.Error))
                {
                    // Combines only the errors that are not null, one per member that reported
                    // one.
                    var exceptions = new AggregateException(_installerErrors.Values.Where(error => error != null));
                    RaiseFirmwareUpdating(new FirmwareUpdatingEventArgs(exceptions, _moduleStatuses));
                }
                else //Everything's done
                {
                    RaiseFirmwareUpdating(new FirmwareUpdatingEventArgs(FirmwareUpdateStatus.Finished, _moduleStatuses));
                }
            }
        }

        /// <summary>
        /// Marks the member done, then starts the next member or, after the last one, clears state
        /// and raises FirmwareUpdateCompleted.
        /// </summary>
        private void WhenFirmwareUpdateCompletes(object sender, EventArgs e)
        {
            lock (_gate)
            {
                var installer = sender as IFirmwareInstaller;
                if (installer == null) return;
                installer.FirmwareUpdateCompleted -= WhenFirmwareUpdateCompletes;

                if (_installersNotCompleted.Contains(installer))
                    _installersNotCompleted.Remove(installer);

                if (_installersNotCompleted.Count == 0)
                {
                    // State is cleared before the event is raised, so a listener that starts a new
                    // Install from inside the handler keeps its new state.
                    _cancelArgs = null;
                    _installersNotCompleted = null;
                    _moduleStatuses = null;
                    _installerStatuses = null;
                    _installerErrors = null;
                    _currentFirmwarePath = null;
                    _currentVersion = null;
                    RaiseFirmwareUpdateCompleted();
                }
                else
                {
                    // The next member is the first one still pending. Regrouping the tracked
                    // modules gives it the same list it was assigned at the start.
                    var nextInstaller = _installersNotCompleted[0];
                    AttachInstallerEvents(nextInstaller);
                    var modules = GetModulePairings(_moduleStatuses.Keys)[nextInstaller];

                    if (_currentVersion != null)
                        nextInstaller.Install(_currentVersion, modules);
                    else
                        nextInstaller.Install(_currentFirmwarePath, modules);
                }
            }
        }

        /// <summary>
        /// Only the first member's start is forwarded to outside listeners. Later members in the
        /// run get that same Cancel decision without raising the event again, so setting Cancel to
        /// true on the first start cancels every later member too.
        /// </summary>
        private void WhenFirmwareUpdateStarts(object sender, CancelEventArgs e)
        {
            lock (_gate)
            {
                var installer = sender as IFirmwareInstaller;
                if (installer == null) return;
                installer.FirmwareUpdateStarting -= WhenFirmwareUpdateStarts;

                if (_cancelArgs == null)
                {
                    RaiseFirmwareUpdateStarting(e);
                    _cancelArgs = e;
                }
                else
                {
                    e.Cancel = _cancelArgs.Cancel;
                }
            }
        }
    }
}
