using System;


namespace ELBELIA.Devices.Firmware
{
    /// <summary>
    /// Represents firmware version requirements
    /// </summary>
    public class FirmwareVersionRequirement
    {
        private FirmwareVersionRequirement(FirmwareVersion requiredVersion)
        {
            RequiredVersion = requiredVersion;
            RestrictToMajor = true;
        }

        /// <summary>
        /// The required firmware version
        /// </summary>
        public FirmwareVersion RequiredVersion { get; set; }

        public bool IsSpecificVersion { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FirmwareVersionRequirement"/> class for a minimum required version.
        /// </summary>
        /// <param name="minimumVersion">The minimum required version.</param>
        /// <returns></returns>
        public static FirmwareVersionRequirement ForMinimumVersion(FirmwareVersion minimumVersion)
        {
            return ForMinimumVersion(minimumVersion, true);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FirmwareVersionRequirement"/> class for a minimum required version.
        /// </summary>
        /// <param name="minimumVersion">The minimum required version.</param>
        /// <param name="restrictToMajor">If set to false, allows for minor versions greater than the minimum specified.</param>
        /// <returns></returns>
        public static FirmwareVersionRequirement ForMinimumVersion(FirmwareVersion minimumVersion, bool restrictToMajor)
        {
            return new FirmwareVersionRequirement(minimumVersion) { RestrictToMajor = restrictToMajor };
        }

        /// <summary>
        /// If true, the firmware version can use any minor version greater than or equal to specified.
        /// </summary>
        public bool RestrictToMajor { get; set; }

        /// <summary>
        /// Creates a new Firmware Requirement for a specific version.
        /// </summary>
        /// <param name="exactVersion">The exact version.</param>
        /// <returns></returns>
        public static FirmwareVersionRequirement ForSpecificVersion(FirmwareVersion exactVersion)
        {
            return new FirmwareVersionRequirement(exactVersion) {IsSpecificVersion = true};
        }

        /// <summary>
        /// Compares the specified version to this requirement
        /// </summary>
        /// <param name="version">The version.</param>
        /// <returns></returns>
        public bool IsSatisfiedBy(Version version)
        {
            if (IsSpecificVersion)
            {
                return version == RequiredVersion.Version;
            }

            if(RestrictToMajor)
                return version >= RequiredVersion.Version && version.Major == RequiredVersion.Version.Major;

            return version >= RequiredVersion.Version;
        }

        /// <summary>
        /// Implements the &gt; operator to require a version greater than the requirement.
        /// </summary>
        /// <param name="a">Left side of the operator.</param>
        /// <param name="b">Right side of the operator.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator >(FirmwareVersionRequirement a, FirmwareVersionRequirement b)
        {
            return a.RequiredVersion.Version > b.RequiredVersion.Version;
        }

        protected bool Equals(FirmwareVersionRequirement other)
        {
            return Equals(RequiredVersion, other.RequiredVersion);
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <returns>
        /// true if the specified object  is equal to the current object; otherwise, false.
        /// </returns>
        /// <param name="obj">The object to compare with the current object.</param>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((FirmwareVersionRequirement) obj);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object"/>.
        /// </returns>
        public override int GetHashCode()
        {
            return RequiredVersion == null ? 0 : RequiredVersion.GetHashCode();
        }

        /// <summary>
        /// Implements the &lt; operator to require that the version provided is less than required.
        /// </summary>
        /// <param name="a">Left side of the operator.</param>
        /// <param name="b">Right side of the operator.</param>
        /// <returns>
        /// The result of the operator.
        /// </returns>
        public static bool operator <(FirmwareVersionRequirement a, FirmwareVersionRequirement b)
        {
            return a.RequiredVersion.Version < b.RequiredVersion.Version;
        }
    }
}
