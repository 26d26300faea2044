/*
 * Holds a four-part version whose last component packs both a build type and a build number, and
 * presents it as a System.Version or as a semantic version string. The factories read that packed
 * value from an assembly's file, from a FileVersionInfo or from a Version. The private
 * GetBuildType and GetBuildNumber methods decode it by numeric band. The constructor clamps
 * negative parts to zero, and equality compares all five fields.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace SELVEREN.Common
{
    public class JsVersion
    {
        public JsVersion(int major, int minor, int patch, BuildType buildType, int buildNumber)
        {
            Major = major;
            Minor = minor;
            Patch = patch;
            BuildType = buildType;
            BuildNumber = buildNumber;

            // Clamping keeps every part non-negative, which the Version property relies on because
            // System.Version rejects negative components.
            if (Major < 0)
            {
                Major = 0;
            }

            if (Minor < 0)
            {
                Minor = 0;
            }

            if (Patch < 0)
            {
                Patch = 0;
            }

            if (BuildNumber < 0)
            {
                BuildNumber = 0;
            }
        }

        public int BuildNumber { get; private set; }

        public BuildType BuildType { get; private set; }

        public int Major { get; private set; }

        public int Minor { get; private set; }

        public int Patch { get; private set; }

        public Version Version
        {
            get
            {
                // The fourth component is the decoded build number, not the packed value, so 1.2.3
                // beta 12 gives 1.2.3.12.
                return new Version(Major, Minor, Patch, BuildNumber);
            }
        }

        public string SemanticVersion
        {
            get
            {
                var baseVersion = $"{Major}.{Minor}.{Patch}";
                // Example: 1, 2, 3 with Beta and build 12 gives 1.2.3-beta.12; Release drops the
                // suffix, and an undefined BuildType value throws.
                switch (BuildType)
                {
                    case BuildType.Development:
                        return baseVersion + $"-dev.{BuildNumber}";
                    case BuildType.Alpha:
                        return baseVersion + $"-alpha.{BuildNumber}";
                    case BuildType.Beta:
                        return baseVersion + $"-beta.{BuildNumber}";
                    case BuildType.Release:
                        return baseVersion;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public static JsVersion FromFileVersion(Assembly assembly)
        {
            if (assembly == null)
            {
                throw new ArgumentNullException("assembly");
            }

            // Reads the version resource of the file at the assembly's Location, not the
            // assembly's own Version.
            return FromFileVersionInfo(FileVersionInfo.GetVersionInfo(assembly.Location));
        }

        public static JsVersion FromAssemblyVersion(Version version)
        {
            // Build becomes Patch and Revision is decoded; a two-part Version(1, 2) reports -1 for
            // both, which decodes to Release with build number -1 and is clamped to 1.2.0.
            return new JsVersion(
                version.Major,
                version.Minor,
                version.Build,
                GetBuildType(version.Revision),
                GetBuildNumber(version.Revision));
        }

        public static JsVersion FromFileVersionInfo(FileVersionInfo fileVersionInfo)
        {
            return new JsVersion(
                fileVersionInfo.FileMajorPart,
                fileVersionInfo.FileMinorPart,
                fileVersionInfo.FileBuildPart,
                GetBuildType(fileVersionInfo.FilePrivatePart),
                GetBuildNumber(fileVersionInfo.FilePrivatePart));
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // Requires the exact same type, so an instance of a subclass never equals a plain
            // JsVersion.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }
            return Equals((JsVersion)obj);
        }

        public override int GetHashCode()
        {
            // Combines the same five fields that Equals compares, so equal versions produce equal
            // hashes.
            int hashCode = BuildNumber;
            hashCode = (hashCode * 397) ^ (int)BuildType;
            hashCode = (hashCode * 397) ^ Major;
            hashCode = (hashCode * 397) ^ Minor;
            hashCode = (hashCode * 397) ^ Patch;
            return hashCode;
        }

        protected bool Equals(JsVersion other)
        {
            return BuildNumber == other.BuildNumber && BuildType == other.BuildType && Major == other.Major && Minor == other.Minor && Patch == other.Patch;
        }

        /// <summary>
        /// Strips the band base: values from 20000 to 49999 lose their band, so 30012 gives 12. Any
        /// other value of 10000 or more loses 10000, so 55000 gives 45000, and values below 10000
        /// are returned unchanged.
        /// </summary>
        private static int GetBuildNumber(int assemblyBuildNumber)
        {
            if (assemblyBuildNumber >= 20000 && assemblyBuildNumber < 30000)
            {
                return assemblyBuildNumber - 20000;
            }

            if (assemblyBuildNumber >= 30000 && assemblyBuildNumber < 40000)
            {
                return assemblyBuildNumber - 30000;
            }

            if (assemblyBuildNumber >= 40000 && assemblyBuildNumber < 50000)
            {
                return assemblyBuildNumber - 40000;
            }

            if (assemblyBuildNumber >= 10000)
            {
                return assemblyBuildNumber - 10000;
            }

            return assemblyBuildNumber;
        }

        /// <summary>
        /// Bands: 20000-29999 is Alpha, 30000-39999 is Beta, 40000-49999 or any negative value is
        /// Release, and everything else is Development, so 30012 is Beta and 5 is Development.
        /// </summary>
        private static BuildType GetBuildType(int assemblyBuildNumber)
        {
            if (assemblyBuildNumber >= 20000 && assemblyBuildNumber < 30000)
            {
                return BuildType.Alpha;
            }

            if (assemblyBuildNumber >= 30000 && assemblyBuildNumber < 40000)
            {
                return BuildType.Beta;
            }

            if ((assemblyBuildNumber >= 40000 && assemblyBuildNumber < 50000) || assemblyBuildNumber < 0)
            {
                return BuildType.Release;
            }

            return BuildType.Development;
        }
    }
}
