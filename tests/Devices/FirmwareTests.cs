/*
 * Tests firmware version requirements and installers using a fake board module, a device that
 * holds boards, and an installer that only records each install and raises the update events. A
 * MultiFirmwareInstaller built over several such installers must route validation,
 * installed-version lookups and installs to the installer owning each module and report its update
 * events once. The last test writes firmware files to a temporary folder and checks which of them
 * the installer lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ELBELIA.Devices;
using ELBELIA.Devices.DeviceProperties;
using ELBELIA.Devices.Firmware;
using Xunit;

namespace Tests.Devices
{
    public class FirmwareTests
    {
        private class Board : DeviceModule
        {
            /// <summary>
            /// The installed version is parsed once from text such as "8.0", and Version.Parse
            /// throws on text it cannot read.
            /// </summary>
            public Board(string name, string installed) { ModuleName = name; Installed = Version.Parse(installed); }
            public readonly Version Installed;
            public override string ModuleName { get; }
            public override string DisplayName => ModuleName;
            public override IDescriptionProvider DescriptionProvider => null;
            public override void SaveSettings() { }
            public override void RefreshSettings() { }
        }

        private class Rig : Device
        {
            public Rig(Board[] boards) : base(new DeviceDebugLogger()) { foreach (var board in boards) AddModule(board); }
            public override string Name => "Rig";
            public override string Version => "1";
            protected override bool EnableDevice() => true;
            protected override void DisableDevice() { }
        }

        private class BoardInstaller : FirmwareInstaller
        {
            public readonly List<string> Installs = new List<string>();

            /// <summary>
            /// The first board is prepended to the rest, which makes it the rig's first module; the
            /// requirement is a minimum version parsed from the given text.
            /// </summary>
            public BoardInstaller(Board board, string minimum, params Board[] more)
                : base(new Rig(more.Prepend(board).ToArray()), FirmwareVersionRequirement.ForMinimumVersion(new FirmwareVersion(Version.Parse(minimum)))) { }

            public override string FirmwareFileExtension => ".hex";
            public override string FirmwareFilePrefix => "dsp_";
            public override string FirmwareName => "DSP";
            public override IList<IDeviceModule> ModulesWithFirmware => ParentDevice.DeviceModules;
            /// <summary>
            /// Drops the extension and the first four characters, the length of the "dsp_" prefix,
            /// so "dsp_7.6.hex" yields release 7.6; for "dsp_bad.hex", Version.Parse throws.
            /// </summary>
            public override FirmwareVersion GetFirmwareVersion(string path) =>
                new FirmwareVersion(Version.Parse(Path.GetFileNameWithoutExtension(path).Substring(4)), FirmwareReleaseType.Release);
            public override FirmwareVersion GetInstalledVersion(IDeviceModule module) => new FirmwareVersion(((Board)module).Installed);
            public override void Install(FirmwareVersion version) => Install(version, ModulesWithFirmware);
            public override void Install(string path) => Install(GetFirmwareVersion(path));
            public override void Install(string path, IList<IDeviceModule> modules) => Install(GetFirmwareVersion(path), modules);
            public override bool ModuleHasVersion(IDeviceModule module, FirmwareVersion version) => GetInstalledVersion(module).Equals(version);

            /// <summary>
            /// Logs "version to module names" and then raises starting, updating with Updating,
            /// updating with Finished, and completed, with every module marked Finished at 100.
            /// </summary>
            public override void Install(FirmwareVersion version, IList<IDeviceModule> modules)
            {
                Installs.Add(version + " to " + string.Join(",", modules.Select(m => m.ModuleName)));
                RaiseFirmwareUpdateStarting(new System.ComponentModel.CancelEventArgs());
                var status = modules.ToDictionary(m => m, m => new FirmwareUpdateStatusChangedEventArgs(100, FirmwareUpdateStatus.Finished));
                RaiseFirmwareUpdating(new FirmwareUpdatingEventArgs(FirmwareUpdateStatus.Updating, status));
                RaiseFirmwareUpdating(new FirmwareUpdatingEventArgs(FirmwareUpdateStatus.Finished, status));
                RaiseFirmwareUpdateCompleted();
            }

            public override void ValidateFirmwareVersionRequirement(IList<IDeviceModule> ignoreIfMissing, int timeout)
            {
                // Collects every module whose installed version fails the requirement; a single
                // such module makes the check throw with that list and the required version.
                var outdated = ModulesWithFirmware.Where(m => !VersionRequirement.IsSatisfiedBy(((Board)m).Installed)).ToList();
                if (outdated.Count > 0)
                    throw new FirmwareUpdateRequiredException(this, outdated, VersionRequirement.RequiredVersion);
            }
        }

        [Fact]
        public void MinimumRequirementIsRestrictedToItsMajorUnlessReleased()
        {
            var minimum = new FirmwareVersion(new Version(7, 2));
            var restricted = FirmwareVersionRequirement.ForMinimumVersion(minimum);
            var open = FirmwareVersionRequirement.ForMinimumVersion(minimum, false);
            var exact = FirmwareVersionRequirement.ForSpecificVersion(minimum);

            // With 7.2 as minimum, 7.5 passes, 8.0 fails because the default requirement stays
            // within major 7, and 7.1 fails for being lower; passing false below lifts the major
            // restriction.
            Assert.True(restricted.IsSatisfiedBy(new Version(7, 5)));
            Assert.False(restricted.IsSatisfiedBy(new Version(8, 0)));
            Assert.False(restricted.IsSatisfiedBy(new Version(7, 1)));
            Assert.True(open.IsSatisfiedBy(new Version(8, 0)));
            Assert.False(exact.IsSatisfiedBy(new Version(7, 5)));
            Assert.True(exact.IsSatisfiedBy(new Version(7, 2)));
            Assert.Equal("7.2 Beta", new FirmwareVersion(new Version(7, 2), FirmwareReleaseType.Beta).ToString());
            // The test expects a version built with today's date and a null third argument to
            // equal one built from the version alone.
            Assert.Equal(new FirmwareVersion(new Version(7, 2), DateTime.Today, null), minimum);
        }

        [Fact]
        public void MultiInstallerDispatchesToTheInstallerOwningEachModule()
        {
            var dsp = new Board("DSP", "8.0");
            var io = new Board("IO", "8.3");
            var dspInstaller = new BoardInstaller(dsp, "7.2");
            var ioInstaller = new BoardInstaller(io, "8.1");
            var multi = new MultiFirmwareInstaller<BoardInstaller>(dspInstaller, ioInstaller);
            var statuses = new List<FirmwareUpdateStatus>();
            var starting = 0;
            var completed = 0;
            multi.FirmwareUpdateStarting += (s, e) => starting++;
            multi.FirmwareUpdating += (s, e) => statuses.Add(e.OverallStatus);
            multi.FirmwareUpdateCompleted += (s, e) => completed++;

            // The dsp installer needs at least 7.2 within major 7 and the io installer needs at
            // least 8.1; the test expects the combined requirement to be 8.1.
            Assert.Equal(new Version(8, 3), multi.GetInstalledVersion(io).Version);
            Assert.Equal(new Version(8, 1), multi.VersionRequirement.RequiredVersion.Version);
            // dsp at 8.0 is outside major 7 and below 8.1, while io at 8.3 meets 8.1, so only dsp
            // is listed, and the exception names the multi installer, not the inner one.
            var required = Assert.Throws<FirmwareUpdateRequiredException>(() => multi.ValidateFirmwareVersionRequirement(null, 100));
            Assert.Equal(new IDeviceModule[] { dsp }, required.IncompatibleModules);
            Assert.Same(multi, required.Installer);

            // The modules are given io first, yet each inner installer must receive only its own
            // board.
            multi.Install(new FirmwareVersion(new Version(8, 4)), new IDeviceModule[] { io, dsp });

            Assert.Equal(new[] { "8.4 to IO" }, ioInstaller.Installs);
            Assert.Equal(new[] { "8.4 to DSP" }, dspInstaller.Installs);
            // Both inner installs raise their own starting and completed events, but the multi
            // installer is expected to report each of them once.
            Assert.Equal(1, starting);
            Assert.Equal(1, completed);
            Assert.Equal(FirmwareUpdateStatus.Finished, statuses.Last());
            Assert.Equal(FirmwareUpdateStatus.Pending, statuses[1]);
            // No inner installer holds this board, so there is no owner to ask and the lookup
            // throws.
            Assert.Throws<InvalidOperationException>(() => multi.GetInstalledVersion(new Board("Loose", "1.0")));
        }

        [Fact]
        public void MultiInstallerInstallsOnlyTheRequestedModulesOfEveryInstaller()
        {
            Board a1 = new Board("a1", "7.0"), a2 = new Board("a2", "7.0"), b1 = new Board("b1", "7.0"), b2 = new Board("b2", "7.0");
            var a = new BoardInstaller(a1, "7.0", a2);
            var b = new BoardInstaller(b1, "7.0", b2);
            var multi = new MultiFirmwareInstaller<BoardInstaller>(a, b);

            // Only a1 and b1 are requested, so each installer gets its first board only; the path
            // overload parses 7.6 from the file name, and the version-only overload installs all
            // of each installer's modules, a1 before a2.
            multi.Install(new FirmwareVersion(new Version(7, 5)), new IDeviceModule[] { a1, b1 });
            multi.Install("dsp_7.6.hex", new IDeviceModule[] { a1, b1 });
            multi.Install(new FirmwareVersion(new Version(7, 7)));

            Assert.Equal(new[] { "7.5 to a1", "7.6 to a1", "7.7 to a1,a2" }, a.Installs);
            Assert.Equal(new[] { "7.5 to b1", "7.6 to b1", "7.7 to b1,b2" }, b.Installs);
        }

        [Fact]
        public void InstallerFindsFirmwareFilesOnItsSearchPaths()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            try
            {
                // Only the files with the dsp_ prefix, the .hex extension and a parseable version
                // are expected to be listed; io_9.0.hex, dsp_8.0.txt and dsp_bad.hex are not.
                foreach (var name in new[] { "dsp_7.2.hex", "dsp_7.5.hex", "dsp_bad.hex", "io_9.0.hex", "dsp_8.0.txt" })
                    File.WriteAllText(Path.Combine(folder, name), ":00000001FF");
                var installer = new BoardInstaller(new Board("DSP", "7.2"), "7.2");

                installer.AddSearchPath(folder);

                Assert.Equal(new[] { "7.2", "7.5" }, installer.AvailableVersions.Select(v => v.ToString()).OrderBy(v => v));
            }
            finally
            {
                // Removes the temporary folder and its files even when an assertion fails.
                Directory.Delete(folder, true);
            }
        }
    }
}
