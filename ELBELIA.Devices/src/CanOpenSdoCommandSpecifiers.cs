namespace ELBELIA.Devices
{
    /// <summary>
    /// Contains command specifiers for the CAN open standard.
    /// </summary>
    public enum CanOpenSdoCommandSpecifiers
    {
        /// <summary>
        /// The command specifier for writing success response.
        /// </summary>
        WriteSuccessResponse = 96,

        /// <summary>
        /// The command specifier for reading success response.
        /// </summary>
        ReadResponse = 67,

        /// <summary>
        /// The command specifier for aborting.
        /// </summary>
        TransferAbortError = 128,

        /// <summary>
        /// The command specifier for writing request
        /// </summary>
        WriteRequest = 035,

        /// <summary>
        /// The command specifier for reading request.
        /// </summary>
        ReadRequest = 064
    }
}
