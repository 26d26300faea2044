#region

using System;
using System.Text;

#endregion

namespace ELBELIA.Devices.Firmware
{
    /// <summary>
    /// The firmware version.
    /// </summary>
    public class FirmwareVersion
    {
        /// <summary>
        /// Instantiates a new instance of the <see cref="FirmwareVersion"/> class.
        /// </summary>
        /// <param name="version">The version.</param>
        public FirmwareVersion(Version version) : this(version, null)
        {
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="FirmwareVersion"/> class.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="releaseType">Type of the release.</param>
        public FirmwareVersion(Version version, FirmwareReleaseType? releaseType) : this(version, null, releaseType)
        {
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="FirmwareVersion"/> class.
        /// </summary>
        /// <param name="version">The version.</param>
        /// <param name="buildDateTime">The build date time.</param>
        /// <param name="releaseType">Type of the release.</param>
        public FirmwareVersion(Version version, DateTime? buildDateTime, FirmwareReleaseType? releaseType)
        {
            Version = version;
            ReleaseType = releaseType;
            BuildDateTime = buildDateTime;
        }

        /// <summary>
        /// Gets or sets the type of the release.
        /// </summary>
        /// <value>The type of the release.</value>
        public FirmwareReleaseType? ReleaseType { get; set; }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        public Version Version { get; set; }

        /// <summary>
        /// Gets or sets the build date time.
        /// </summary>
        /// <value>The build date time.</value>
        public DateTime? BuildDateTime { get; set; }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((FirmwareVersion) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (ReleaseType.GetHashCode()*397) ^
                       (Version != null ? Version.GetHashCode() : 0);
            }
        }

        protected bool Equals(FirmwareVersion other)
        {
            return ReleaseType == other.ReleaseType && Equals(Version, other.Version);
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append(Version);
            if (ReleaseType != null && ReleaseType != FirmwareReleaseType.Release)
            {
                builder.AppendFormat(" {0}", ReleaseType);
            }
            return builder.ToString();
        }
    }
}
