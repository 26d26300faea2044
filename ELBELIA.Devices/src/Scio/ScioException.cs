using System;
using ELBELIA.Devices.Scio.Api;

namespace ELBELIA.Devices.Scio
{
    public class ScioDeviceException : Exception
    {
        public ScioDeviceException()
        {
        }

        public ScioDeviceException(string message)
            : base(message)
        {
        }

        public ScioDeviceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    ///     Thrown when an attempt to connect to a scio is made, but it fails due to the scio already being connected.
    /// </summary>
    public class ScioConnectedDeviceException : ScioDeviceException
    {
        public ScioConnectedDeviceException(string message, ConnectResponse response)
            : this(message, null, response)
        {
        }

        public ScioConnectedDeviceException(string message, Exception innerException, ConnectResponse response)
            : base(message, innerException)
        {
            Response = response;
        }

        /// <summary>
        ///     Response containing the error message
        /// </summary>
        public ConnectResponse Response { get; }
    }

    public class ScioScanResultException : ScioDeviceException
    {
        public ScioScanResultException(string message, ScanResponse response)
            : base(message)
        {
            Response = response;
        }

        public ScanResponse Response { get; }
    }

    /// <summary>
    ///     Thrown when a scio license has expired and therefore cannot perform scans.
    /// </summary>
    public class ScioLicenseExpiredException : ScioDeviceException
    {
        public ScioLicenseExpiredException(DateTime expirationDate)
        {
            ExpirationDate = expirationDate;
        }

        public ScioLicenseExpiredException(string message, DateTime expirationDate)
            : base(message)
        {
            ExpirationDate = expirationDate;
        }

        public ScioLicenseExpiredException(string message, Exception innerException, DateTime expirationDate)
            : base(message, innerException)
        {
            ExpirationDate = expirationDate;
        }

        public DateTime ExpirationDate { get; }
    }
}
